/*
 * A command's ID as an ECommand value.
 */
namespace DALVEVIK_Cytometer_EDC.Command
{
    public class DALVEVIK_CommandType
    {
        public ECommand CmdID { get; set; }
    }
}
