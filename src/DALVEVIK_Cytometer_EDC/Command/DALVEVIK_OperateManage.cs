/*
 * The instrument's command set file: its version, the fluidic self-checking settings and the list
 * of command sets. Load and Save read and write the whole file as XML.
 */
using System.Collections.Generic;

namespace DALVEVIK_Cytometer_EDC.Command
{
    public class DALVEVIK_OperateManage
    {
        public const string OperCmdListFile = "Steps_CtrlMsgTable.xml";

        public string Version { get; set; }

        public bool IsFluidicModuleSelfCheckingEnabled { get; set; }

        public int FluidicModuleSelfChecking_WashPPReverseDelta_Prime_ms { get; set; }

        public int FluidicModuleSelfChecking_WashPPRunDelta_Prime_And_DeepClean_ms { get; set; }

        public List<DALVEVIK_Operate> ListOperate { get; set; } = new List<DALVEVIK_Operate>();

        /// <summary>
        /// Replaces this object's values with the file's; throws when the file is missing or
        /// malformed.
        /// </summary>
        public void Load(string path)
        {
            DALVEVIK_OperateManage file = DALVEVIK_XmlFile.Read<DALVEVIK_OperateManage>(path);
            Version = file.Version;
            IsFluidicModuleSelfCheckingEnabled = file.IsFluidicModuleSelfCheckingEnabled;
            FluidicModuleSelfChecking_WashPPReverseDelta_Prime_ms = file.FluidicModuleSelfChecking_WashPPReverseDelta_Prime_ms;
            FluidicModuleSelfChecking_WashPPRunDelta_Prime_And_DeepClean_ms = file.FluidicModuleSelfChecking_WashPPRunDelta_Prime_And_DeepClean_ms;
            ListOperate = file.ListOperate;
        }

        public void Save(string path)
        {
            DALVEVIK_XmlFile.Write(path, this);
        }

        /// <summary>
        /// The first command set with that OperateID, or null.
        /// </summary>
        public DALVEVIK_Operate GetOperate(ECommand operateID)
        {
            return ListOperate.Find(oper => oper.OperateID == operateID);
        }
    }
}
