/*
 * Wraps the report configuration whose stored procedure and filters ReportToolGetDataService runs.
 */
using WELVOLIA.Common;

namespace WELVOLIA.Common.GenericReport
{
    public class GetDataBaseReportRequest
    {
        public ReportToolConfigDTO Report { get; set; }
    }
}
