/*
 * The universal loader's settings. A new loader is blank until its settings are filled in.
 */
namespace DALVEVIK_Cytometer_RDC
{
    public class DALVEVIK_UniversalLoader
    {
        public bool IsBlank { get; set; } = true;
    }
}
