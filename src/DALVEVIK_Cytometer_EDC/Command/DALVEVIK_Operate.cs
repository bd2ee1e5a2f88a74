/*
 * One command set: its ID and its commands in the order they run.
 */
namespace DALVEVIK_Cytometer_EDC.Command
{
    public class DALVEVIK_Operate
    {
        public ECommand OperateID { get; set; }

        public DALVEVIK_CommandList CmdList { get; set; } = new DALVEVIK_CommandList();
    }
}
