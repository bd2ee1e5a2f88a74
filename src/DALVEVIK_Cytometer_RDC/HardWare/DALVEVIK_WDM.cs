/*
 * A WDM (wavelength division module) and the IDs that name one.
 */
namespace DALVEVIK_Cytometer_RDC.HardWare
{
    public enum EnumWDM_ID
    {
        None = -1,
        WDM1 = 1,
        WDM2 = 2,
        WDM3 = 3,
        WDM4 = 4,
        WDM5 = 5,
        WDM6 = 6,
    }

    public class DALVEVIK_WDM
    {
        public EnumWDM_ID ID { get; set; }

        public bool Use { get; set; }

        /// <summary>
        /// Marks the WDM whose channel delays the others are measured against.
        /// </summary>
        public bool ReferenceFSC { get; set; }
    }
}
