/*
 * One detector channel of a WDM, with its delay and delta.
 */
namespace DALVEVIK_Cytometer_RDC.HardWare
{
    public class DALVEVIK_WDMChannel
    {
        public EnumWDM_ID WDM_ID { get; set; }

        public bool Use { get; set; }

        public float Delay { get; set; }

        public int Delta { get; set; }
    }
}
