/*
 * One laser: its name, the power range its QC accepts and its photodiode gain.
 */
namespace DALVEVIK_Cytometer_RDC.HardWare
{
    public class DALVEVIK_Laser
    {
        public string Name { get; set; }

        public int QCPowerRange_From { get; set; }

        public int QCPowerRange_To { get; set; }

        public double PDGain { get; set; }
    }
}
