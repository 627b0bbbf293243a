/*
 * Contract that fetches report data and answers whether a PDF is created for a request.
 */
namespace WELVOLIA.Common.GenericReport
{
  public interface IReportToolGetDataService
  {
    ReportToolGetDataResponse GetDataBaseReport(GetDataBaseReportRequest request);

    bool IsCreatePDF(CreatePDFRequest request);
  }
}
