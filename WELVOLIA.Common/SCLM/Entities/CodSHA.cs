/*
 * Holds one string, codigoSHA, carried in the SCLM report's codigoSHA array.
 */
namespace WELVOLIA.Common.SCLM.Entities
{
    public class CodSHA
    {
        public string codigoSHA { get; set; }
    }
}
