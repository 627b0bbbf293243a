/*
 * Options ReportToolConfigService uses to build its report query: profile, allowed mode types,
 * permission bypass and mailing-only filter.
 */
using WELVOLIA.Common;
using System.Collections.Generic;

namespace WELVOLIA.Common.GenericReport
{
    public class ConstructorRequest
    {
        public int ProfileID { get; set; }
        public List<ENUM_FEATURES> ModeType { get; set; }
        public bool ShowAll { get; set; }        
        public bool OnlyReportsMailing { get; set; }
    }
}
