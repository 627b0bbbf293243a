/*
 * Bundles one RI, an RC array and one RF for SCLM.f18Data.
 */
namespace WELVOLIA.Common.SCLM.Entities
{
    public class F18Data
    {
        public RI ri { get; set; }
        public RC[] rc { get; set; }
        public RF rf { get; set; }
    }
}
