/*
 * Holds four string properties: fechaReporte, nit, formato (a single string) and clave.
 */
namespace WELVOLIA.Common.SCLM.Entities
{
    public class RI
    {
        public string fechaReporte { get; set; }
        public string nit { get; set; }
        public string formato { get; set; }
        public string clave { get; set; }
    }
}
