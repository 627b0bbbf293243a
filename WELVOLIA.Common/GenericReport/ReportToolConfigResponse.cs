/*
 * Success responses that carry either a list of report configurations or a list of sheet designs
 * together with their data tables.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace WELVOLIA.Common.GenericReport
{
  public class ReportToolConfigResponse : ReportToolSuccessResponse
  {
    public IList<ReportToolConfigDTO> ReportToolConfigs { get; set; }
  }

  public class ReportToolGetDataResponse : ReportToolSuccessResponse
  {
    public IList<ReportToolDesignSheetsDataDTO> MetaDatas { get; set; }
  }
}
