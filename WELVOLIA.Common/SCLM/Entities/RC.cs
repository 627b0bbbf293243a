/*
 * Per-contract block: contrato and codigoLocal strings, an RD array and one RE.
 */
namespace WELVOLIA.Common.SCLM.Entities
{
    public class RC
    {
        public string contrato { get; set; }
        public string codigoLocal { get; set; }
        public RD[] rd { get; set; }
        public RE re { get; set; }
    }
}
