/*
 * Holds contrato, codigoLocal and a totalRD count stored as a string.
 */
namespace WELVOLIA.Common.SCLM.Entities
{
    public class RE
    {
        public string contrato { get; set; }
        public string codigoLocal { get; set; }
        public string totalRD { get; set; }
    }
}
