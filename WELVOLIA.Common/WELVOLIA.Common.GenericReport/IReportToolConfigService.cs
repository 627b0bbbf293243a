// Reads the report tool configurations (ReportToolConfigService); MailingInstance reads one
// report's configuration through it.
using System;

namespace WELVOLIA.Common.GenericReport
{
  public interface IReportToolConfigService
  {
    ReportToolConfigResponse GetReportToolConfig(Int32 reportToolConfigID);
  } // IReportToolConfigService
}
