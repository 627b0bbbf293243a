/*
 * Strings fechaReporte, nit, totalGlogalRegistrosListaRD and correoFabricante; formato is a string
 * array here but a single string in RI.
 */
namespace WELVOLIA.Common.SCLM.Entities
{
    public class RF
    {
        public string fechaReporte { get; set; }
        public string nit { get; set; }
        public string[] formato { get; set; }
        public string totalGlogalRegistrosListaRD { get; set; }
        public string correoFabricante { get; set; }
    }
}
