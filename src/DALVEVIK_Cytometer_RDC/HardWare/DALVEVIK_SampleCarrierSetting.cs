/*
 * The positions of a sample carrier's four corner wells. A well at (0, 0) is unset.
 */
namespace DALVEVIK_Cytometer_RDC.HardWare
{
    public class DALVEVIK_SampleCarrierSetting
    {
        public DALVEVIK_WellSetting BottomLeft { get; set; }

        public DALVEVIK_WellSetting BottomRight { get; set; }

        public DALVEVIK_WellSetting TopLeft { get; set; }

        public DALVEVIK_WellSetting TopRight { get; set; }
    }

    public class DALVEVIK_WellSetting
    {
        public int X { get; set; }

        public int Y { get; set; }
    }
}
