/*
 * Report data service: one call returns report data for a request, and another answers whether a
 * PDF is created.
 */
using System.Data.SqlClient;

namespace WELVOLIA.Common.GenericReport
{
  public interface IReportToolGetDataService
  {
    ReportToolGetDataResponse GetDataBaseReport(GetDataBaseReportRequest request);

    bool IsCreatePDF(CreatePDFRequest request);
  }
}
