/*
 * Menu location used to pick reports; multisite mode decides which property is compared.
 */
using WELVOLIA.Common;

namespace WELVOLIA.Common.GenericReport
{
    public class ReportToolConfigRequest
    {
        public LocationMenu LocationMenu { get; set; }
        public LocationMenuMultiSite LocationMenuMultiSite { get; set; }
    }
}
