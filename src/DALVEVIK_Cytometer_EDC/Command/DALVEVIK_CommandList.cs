/*
 * The commands of one command set, in order.
 */
using System.Collections.Generic;

namespace DALVEVIK_Cytometer_EDC.Command
{
    public class DALVEVIK_CommandList
    {
        public List<DALVEVIK_Command> ListCommand { get; set; } = new List<DALVEVIK_Command>();
    }
}
