/*
 * One command: its numeric ID, its delay and its parameters. CmdType is not stored in the file;
 * whoever needs it builds it from CmdID.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DALVEVIK_Cytometer_EDC.Command
{
    public class DALVEVIK_Command
    {
        public int CmdID { get; set; }

        public int CmdDelay { get; set; }

        public List<int> ListPara { get; set; } = new List<int>();

        [XmlIgnore]
        public DALVEVIK_CommandType CmdType { get; set; }
    }
}
