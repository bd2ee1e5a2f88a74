/*
 * Carries user-tuned values from the installed command set file into the newer standard one, then
 * makes the merged result the installed file. DALVEVIK_CommandSetMerger does all its work in its
 * constructor. It loads both files and walks a fixed list of DALVEVIK_CommandParamInfo entries.
 * For each entry it reads the value from the old set through FindCommand and GetParamOfCommand and
 * writes it into the new set with SetParamOfCommand. It then copies the fluidic self-checking
 * settings and wash pump delays, saves the new set over the target path, deletes the source file
 * and logs each step to DALVEVIK_MergeLog.
 */
using DALVEVIK_Cytometer_EDC.Command;
using System.IO;
using System.Collections.Generic;
using System;

namespace DalbeVel
{
    /// <summary>
    /// Names one value to carry across: the command set holding it, the command inside that set,
    /// and which value it is. ParamNo 0 means the command's CmdDelay and n of 1 or more means
    /// ListPara[n-1]. Param1 is the first parameter a command must have to match, unless ParamNo is
    /// 1.
    /// </summary>
    internal class DALVEVIK_CommandParamInfo
    {
        public ECommand CommandSetID { get; set; }

        public int ParamNo { get; set; }

        public ECommand CmdID { get; set; }

        public int Param1 { get; set; }
    }

    internal class DALVEVIK_CommandSetMerger
    {

        /// <summary>
        /// filePathTarget is the installed file, whose values are kept and which receives the
        /// merged result; filePathSource is the newer file. Whenever the source exists, it is moved
        /// or deleted by the end of a completed call.
        /// </summary>
        public DALVEVIK_CommandSetMerger(string filePathTarget, string filePathSource)
        {
            if(!File.Exists(filePathTarget) && !File.Exists(filePathSource))
            {
                DALVEVIK_MergeLog.Log(filePathTarget + " does not exist.");
                DALVEVIK_MergeLog.Log(filePathSource + " does not exist.");
                return;
            }
            // With no installed file there are no user values to keep, so the newer file simply
            // becomes the installed one; read-only is cleared first so the moved file stays
            // writable.
            if (!File.Exists(filePathTarget) && File.Exists(filePathSource))
            {
                DALVEVIK_MergeLog.Log(filePathTarget + " does not exist.");
                FileInfo infoSource = new FileInfo(filePathSource);
                if (infoSource.IsReadOnly)
                {
                    infoSource.IsReadOnly = false;
                }
                File.Move(filePathSource, filePathTarget);
                DALVEVIK_MergeLog.Log("Move: " + filePathSource + " to " + filePathTarget);
                return;
            }
            if (!File.Exists(filePathSource))
            {
                DALVEVIK_MergeLog.Log(filePathSource + " does not exist.");
                return;
            }

            // "old" is loaded from the target path and "new" from the source path; values flow
            // from old into new, and only new is saved.
            DALVEVIK_OperateManage oldCommandSets = new DALVEVIK_OperateManage();
            oldCommandSets.Load( filePathTarget );
            DALVEVIK_OperateManage newCommandSets = new DALVEVIK_OperateManage();
            newCommandSets.Load( filePathSource );

            List<DALVEVIK_CommandParamInfo> reserveList = InitReserveCommandSet();
            int param;
            foreach (DALVEVIK_CommandParamInfo info in reserveList)
            {
                param = 0;
                // A value is copied only when the old set has the command; otherwise the new set
                // keeps its shipped value. SetParamOfCommand's result is ignored, so a command
                // missing from the new set is skipped silently.
                if (this.GetParamOfCommand(info, oldCommandSets, ref param))
                {
                    this.SetParamOfCommand(info, newCommandSets, param);
                }
                else if (info.CommandSetID == ECommand.DALVEVIK_COMMAND_UNCODEDPRIME_250UL)
                {
                    // When the old file has no 250UL uncoded prime command, the value is read from
                    // the plain UNCODEDPRIME set instead and written into the new 250UL set.
                    // CommandSetID is switched only because FindCommand matches on it, and it is
                    // set back to 250UL whether or not the lookup succeeds.
                    info.CommandSetID = ECommand.DALVEVIK_COMMAND_UNCODEDPRIME;
                    if (this.GetParamOfCommand(info, oldCommandSets, ref param))
                    {
                        info.CommandSetID = ECommand.DALVEVIK_COMMAND_UNCODEDPRIME_250UL;
                        this.SetParamOfCommand(info, newCommandSets, param);
                    }
                    info.CommandSetID = ECommand.DALVEVIK_COMMAND_UNCODEDPRIME_250UL;
                }
            }
            // Both sets get a fresh DALVEVIK_CommandType per command, built from its numeric
            // CmdID, so each command's type agrees with its ID before the self-checking update and
            // Save run.
            foreach(DALVEVIK_Operate opera in newCommandSets.ListOperate)
            {
                foreach(DALVEVIK_Command cmd in opera.CmdList.ListCommand)
                {
                    DALVEVIK_CommandType cmdType = new DALVEVIK_CommandType();
                    cmdType.CmdID = (ECommand)cmd.CmdID;
                    cmd.CmdType = cmdType;
                }
            }


            foreach (DALVEVIK_Operate opera in oldCommandSets.ListOperate)
            {
                foreach (DALVEVIK_Command cmd in opera.CmdList.ListCommand)
                {
                    DALVEVIK_CommandType cmdType = new DALVEVIK_CommandType();
                    cmdType.CmdID = (ECommand)cmd.CmdID;
                    cmd.CmdType = cmdType;
                }
            }


            // The self-checking enable flag and both wash pump delta times are taken wholesale
            // from the old file, overriding the shipped values.
            newCommandSets.IsFluidicModuleSelfCheckingEnabled = oldCommandSets.IsFluidicModuleSelfCheckingEnabled;
            newCommandSets.FluidicModuleSelfChecking_WashPPReverseDelta_Prime_ms = oldCommandSets.FluidicModuleSelfChecking_WashPPReverseDelta_Prime_ms;
            newCommandSets.FluidicModuleSelfChecking_WashPPRunDelta_Prime_And_DeepClean_ms = oldCommandSets.FluidicModuleSelfChecking_WashPPRunDelta_Prime_And_DeepClean_ms;

            // Runs for both the six-step and the five-step self-checking sets; each call changes
            // nothing if the new file lacks that set.
            UpdateFluidicModuleSelfCheckingCommandSet(ECommand.DALVEVIK_COMMAND_FLUIDIC_MODULE_SELF_CHECKING_SIX_STEPS, newCommandSets, oldCommandSets);
            UpdateFluidicModuleSelfCheckingCommandSet(ECommand.DALVEVIK_COMMAND_FLUIDIC_MODULE_SELF_CHECKING_FIVE_STEPS, newCommandSets, oldCommandSets);

            // Source deletion follows the save, so an exception thrown by Save leaves both files
            // in place.
            newCommandSets.Save( filePathTarget );
            DALVEVIK_MergeLog.Log("Save:" + filePathTarget);
            FileInfo filesource = new FileInfo(filePathSource);
            if (filesource.IsReadOnly)
            {
                filesource.IsReadOnly = false;
            }
            filesource.Delete();
            DALVEVIK_MergeLog.Log("Delete:" + filePathSource);
        }

        /// <summary>
        /// read the parameter of the target command
        /// </summary>
        /// <param name="info">commadset info</param>
        /// <param name="oper">operate</param>
        /// <returns>true if the parameter was found, else false</returns>
        private bool GetParamOfCommand(DALVEVIK_CommandParamInfo info, DALVEVIK_OperateManage oper, ref int value)
        {
            // Example: info6 has ParamNo 2, so the value comes from ListPara[1] of the
            // UNCODEDPRIME BubbleCheckMode command whose first parameter is 3. A ParamNo larger
            // than the parameter count returns false and leaves value unchanged.
            DALVEVIK_Command cmd = this.FindCommand(info, oper);
            if (cmd != null)
            {
                if (info.ParamNo == 0)
                {
                    value = cmd.CmdDelay;
                    return true;
                }
                if (info.ParamNo <= cmd.ListPara.Count)
                {
                    value = cmd.ListPara[info.ParamNo - 1];
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same lookup and index rule as GetParamOfCommand, but writes value; returns false and
        /// changes nothing when the command or parameter slot is missing.
        /// </summary>
        private bool SetParamOfCommand(DALVEVIK_CommandParamInfo info, DALVEVIK_OperateManage oper, int value)
        {
            DALVEVIK_Command cmd = this.FindCommand(info, oper);
            if (cmd != null)
            {
                if (info.ParamNo == 0)
                {
                    cmd.CmdDelay = value;
                    return true;
                }
                if (info.ParamNo <= cmd.ListPara.Count)
                {
                    cmd.ListPara[info.ParamNo - 1] = value;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// find the command in target commandset
        /// </summary>
        private DALVEVIK_Command FindCommand(DALVEVIK_CommandParamInfo info, DALVEVIK_OperateManage operManage)
        {
            foreach (DALVEVIK_Operate oper in operManage.ListOperate)
            {
                if (info.CommandSetID == oper.OperateID)
                {
                    foreach (DALVEVIK_Command command in oper.CmdList.ListCommand)
                    {
                        // Commands without parameters are never considered, even for ParamNo 0,
                        // because the first parameter is what tells same-ID commands apart.
                        if (command.ListPara.Count != 0)
                        {
                            ECommand cmdID = (ECommand)command.CmdID;
                            if (info.CmdID == cmdID)
                            {
                                // When ParamNo is 1, the carried value is the first parameter
                                // itself and cannot act as a key, so any command with that ID
                                // matches. Otherwise ListPara[0] must equal Param1, which is how
                                // the PRIME DelayOffset commands with first parameter 1 and 2 are
                                // told apart. The first match in list order wins.
                                if (info.ParamNo == 1 || info.Param1 == command.ListPara[0])
                                {
                                    return command;
                                }
                            }
                        }

                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Here Tgt is the new set being saved and Src is the old installed set, the reverse of the
        /// constructor's path names. All five target commands must be found before anything
        /// changes, so an incomplete target set is left as shipped.
        /// </summary>
        private void UpdateFluidicModuleSelfCheckingCommandSet
        (
            ECommand cmdID,
            DALVEVIK_OperateManage operMgr_Tgt,
            DALVEVIK_OperateManage operMgr_Src
        )
        {
            DALVEVIK_Operate oper_Tgt = operMgr_Tgt.GetOperate( cmdID );
            if( null == oper_Tgt )
            {
                return;
            }

            DALVEVIK_Command cmdWashPPAcquiring_Tgt = null;
            DALVEVIK_Command cmdWashPPWaiting_Tgt = null;
            DALVEVIK_Command cmdWashPPDraining_Tgt = null;
            if( !DALVEVIK_CommandList_Utilities.GetWashPPCmdsFromFluidicModuleSelfChecking(
                oper_Tgt.CmdList.ListCommand,
                ref cmdWashPPAcquiring_Tgt,
                ref cmdWashPPWaiting_Tgt,
                ref cmdWashPPDraining_Tgt ) )
            {
                return;
            }

            DALVEVIK_Command cmdWashPPRun_Tgt = null;
            DALVEVIK_Command cmdWashPPReverse_Tgt = null;
            if( !DALVEVIK_CommandList_Utilities.GetPrimeWashPPRunAndReverseCommandInFluidicModuleSelfChecking(
                oper_Tgt.CmdList,
                ref cmdWashPPRun_Tgt,
                ref cmdWashPPReverse_Tgt ) )
            {
                return;
            }

            // The acquiring, waiting and draining delays come from the same self-checking set in
            // the old file, and only when all three commands are found there.
            DALVEVIK_Operate oper_Src = operMgr_Src.GetOperate(cmdID);
            if( null != oper_Src )
            {
                DALVEVIK_Command cmdWashPPAcquiring_Src = null;
                DALVEVIK_Command cmdWashPPWaiting_Src = null;
                DALVEVIK_Command cmdWashPPDraining_Src = null;
                if (DALVEVIK_CommandList_Utilities.GetWashPPCmdsFromFluidicModuleSelfChecking(
                    oper_Src.CmdList.ListCommand,
                    ref cmdWashPPAcquiring_Src,
                    ref cmdWashPPWaiting_Src,
                    ref cmdWashPPDraining_Src))
                {
                    cmdWashPPAcquiring_Tgt.CmdDelay = cmdWashPPAcquiring_Src.CmdDelay;
                    cmdWashPPWaiting_Tgt.CmdDelay = cmdWashPPWaiting_Src.CmdDelay;
                    cmdWashPPDraining_Tgt.CmdDelay = cmdWashPPDraining_Src.CmdDelay;
                }
            }

            DALVEVIK_Command cmdWashPPRun_Src = null;
            DALVEVIK_Command cmdWashPPReverse_Src = null;
            // The run and reverse delays come from the old PRIME command set, not the old
            // self-checking set, and are applied even when the old file has no self-checking set
            // with this ID.
            DALVEVIK_Operate oper_Src_Prime = operMgr_Src.GetOperate(ECommand.DALVEVIK_COMMAND_PRIME);
            if( null != oper_Src_Prime )
            {
                if( DALVEVIK_CommandList_Utilities.GetWashPPRunAndReverseCommandInPrime(
                    oper_Src_Prime.CmdList,
                    ref cmdWashPPRun_Src,
                    ref cmdWashPPReverse_Src ))
                {
                    cmdWashPPRun_Tgt.CmdDelay = cmdWashPPRun_Src.CmdDelay;
                    cmdWashPPReverse_Tgt.CmdDelay = cmdWashPPReverse_Src.CmdDelay;
                }
            }
        }

        /// <summary>
        /// Builds the fixed list of values to preserve. It covers DelayOffset delays (ParamNo 0) in
        /// prime, inner clean, deep clean and discard volume, keyed by first parameter 1 or 2. It
        /// also covers the second parameter of BubbleCheckMode in the uncoded prime sets, keyed by
        /// 3 or 16, and the first parameter of WaitMoment. A new list is built on every call.
        /// </summary>
        private List<DALVEVIK_CommandParamInfo> InitReserveCommandSet()
        {
            List<DALVEVIK_CommandParamInfo> list = new List<DALVEVIK_CommandParamInfo>();
            DALVEVIK_CommandParamInfo info = new DALVEVIK_CommandParamInfo();
            info.CommandSetID = ECommand.DALVEVIK_COMMAND_PRIME;
            info.ParamNo = 0;
            info.CmdID = ECommand.DALVEVIK_COMMAND_DelayOffset;
            info.Param1 = 1;
            list.Add(info);

            DALVEVIK_CommandParamInfo info1 = new DALVEVIK_CommandParamInfo();
            info1.CommandSetID = ECommand.DALVEVIK_COMMAND_PRIME;
            info1.ParamNo = 0;
            info1.CmdID = ECommand.DALVEVIK_COMMAND_DelayOffset;
            info1.Param1 = 2;
            list.Add(info1);

            DALVEVIK_CommandParamInfo info2 = new DALVEVIK_CommandParamInfo();
            info2.CommandSetID = ECommand.DALVEVIK_COMMAND_INNERCLEAN;
            info2.ParamNo = 0;
            info2.CmdID = ECommand.DALVEVIK_COMMAND_DelayOffset;
            info2.Param1 = 1;
            list.Add(info2);

            DALVEVIK_CommandParamInfo info3 = new DALVEVIK_CommandParamInfo();
            info3.CommandSetID = ECommand.DALVEVIK_COMMAND_INNERCLEAN;
            info3.ParamNo = 0;
            info3.CmdID = ECommand.DALVEVIK_COMMAND_DelayOffset;
            info3.Param1 = 2;
            list.Add(info3);

            DALVEVIK_CommandParamInfo info4 = new DALVEVIK_CommandParamInfo();
            info4.CommandSetID = ECommand.DALVEVIK_COMMAND_DEEPCLEAN;
            info4.ParamNo = 0;
            info4.CmdID = ECommand.DALVEVIK_COMMAND_DelayOffset;
            info4.Param1 = 1;
            list.Add(info4);

            DALVEVIK_CommandParamInfo info5 = new DALVEVIK_CommandParamInfo();
            info5.CommandSetID = ECommand.DALVEVIK_COMMAND_DISCARDVOLUME;
            info5.ParamNo = 0;
            info5.CmdID = ECommand.DALVEVIK_COMMAND_DelayOffset;
            info5.Param1 = 1;
            list.Add(info5);

            DALVEVIK_CommandParamInfo info6 = new DALVEVIK_CommandParamInfo();
            info6.CommandSetID = ECommand.DALVEVIK_COMMAND_UNCODEDPRIME;
            info6.ParamNo = 2;
            info6.CmdID = ECommand.DALVEVIK_COMMAND_BubbleCheckMode;
            info6.Param1 = 3;
            list.Add(info6);

            DALVEVIK_CommandParamInfo info7 = new DALVEVIK_CommandParamInfo();
            info7.CommandSetID = ECommand.DALVEVIK_COMMAND_UNCODEDPRIME_20UL;
            info7.ParamNo = 2;
            info7.CmdID = ECommand.DALVEVIK_COMMAND_BubbleCheckMode;
            info7.Param1 = 3;
            list.Add(info7);

            DALVEVIK_CommandParamInfo info8 = new DALVEVIK_CommandParamInfo();
            info8.CommandSetID = ECommand.DALVEVIK_COMMAND_UNCODEDPRIME_SAMPLEPORT_51UL;
            info8.ParamNo = 2;
            info8.CmdID = ECommand.DALVEVIK_COMMAND_BubbleCheckMode;
            info8.Param1 = 16;
            list.Add(info8);

            DALVEVIK_CommandParamInfo info9 = new DALVEVIK_CommandParamInfo();
            info9.CommandSetID = ECommand.DALVEVIK_COMMAND_UNCODEDPRIME_250UL;
            info9.ParamNo = 2;
            info9.CmdID = ECommand.DALVEVIK_COMMAND_BubbleCheckMode;
            info9.Param1 = 3;
            list.Add(info9);

            // Param1 stays 0 for the WaitMoment entries; with ParamNo 1, FindCommand takes the
            // first WaitMoment command whatever its first parameter.
            DALVEVIK_CommandParamInfo info10 = new DALVEVIK_CommandParamInfo();
            info10.CommandSetID = ECommand.DALVEVIK_COMMAND_UNCODEDPRIME;
            info10.ParamNo = 1;
            info10.CmdID = ECommand.DALVEVIK_COMMAND_WaitMoment;
            list.Add(info10);

            DALVEVIK_CommandParamInfo info11 = new DALVEVIK_CommandParamInfo();
            info11.CommandSetID = ECommand.DALVEVIK_COMMAND_UNCODEDPRIME_SAMPLEPORT_51UL;
            info11.ParamNo = 1;
            info11.CmdID = ECommand.DALVEVIK_COMMAND_WaitMoment;
            list.Add(info11);

            DALVEVIK_CommandParamInfo info12 = new DALVEVIK_CommandParamInfo();
            info12.CommandSetID = ECommand.DALVEVIK_COMMAND_UNCODEDPRIME_SAMPLEPORT_250UL;
            info12.ParamNo = 1;
            info12.CmdID = ECommand.DALVEVIK_COMMAND_WaitMoment;
            list.Add(info12);

            DALVEVIK_CommandParamInfo info13 = new DALVEVIK_CommandParamInfo();
            info13.CommandSetID = ECommand.DALVEVIK_COMMAND_UNCODEDPRIME_250UL;
            info13.ParamNo = 1;
            info13.CmdID = ECommand.DALVEVIK_COMMAND_WaitMoment;
            list.Add(info13);

            DALVEVIK_CommandParamInfo info14 = new DALVEVIK_CommandParamInfo();
            info14.CommandSetID = ECommand.DALVEVIK_COMMAND_UNCODEDPRIME_1000UL;
            info14.ParamNo = 1;
            info14.CmdID = ECommand.DALVEVIK_COMMAND_WaitMoment;
            list.Add(info14);

            return list;
        }
    }
}
