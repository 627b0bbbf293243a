/*
 * Two request types: one picks a standard or multisite menu location, the other wraps one report
 * configuration.
 */
namespace WELVOLIA.Common.GenericReport
{
  public class ReportToolConfigRequest
  {
    
    public LocationMenu LocationMenu { get; set; }
    public LocationMenuMultiSite LocationMenuMultiSite { get; set; }
  }

  public class GetDataBaseReportRequest
  {
    public ReportToolConfigDTO Report { get; set; }
  }
}
