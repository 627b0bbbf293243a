/*
 * Response carrying the report configurations that were selected or loaded, plus the shared status
 * fields.
 */
using WELVOLIA.Common;
using System.Collections.Generic;

namespace WELVOLIA.Common.GenericReport
{
    public class ReportToolConfigResponse : ReportToolSuccessResponse
    {
        public IList<ReportToolConfigDTO> ReportToolConfigs { get; set; }
    }
}
