using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Logger;

namespace WELVOLIA.Common.GenericReport.Factories
{
  /// <summary>
  /// This class create a response to return the Reports
  /// </summary>
  internal static class ReportToolConfigResponseFactory
  {
    /// <summary>
    /// This class create responses
    /// </summary>
    /// <param name="request">ReportToolConfigRequest</param>
    /// <param name="_list_reports">List of reports </param>
    /// <returns></returns>
    public static ReportToolConfigResponse Create
      (ReportToolConfigRequest request, List<ReportToolConfigDTO> _list_reports, bool IsMultiSite = false)
    {
      ReportToolConfigResponse reportToolConfigResponse = new ReportToolConfigResponse();
      List<ReportToolConfigDTO> listReport = new List<ReportToolConfigDTO>();

      try
      {

        // Keeps only reports for the requested menu; multisite compares the multisite location,
        // otherwise the local one.
        foreach (ReportToolConfigDTO item in _list_reports)
        {
          if (IsMultiSite)
          {
            if (item.LocationMenuMultiSite == request.LocationMenuMultiSite)
              listReport.Add(item);
          }else if (item.LocationMenu == request.LocationMenu)
            listReport.Add(item);


        }
        reportToolConfigResponse.ReportToolConfigs = listReport;
        // This success path reports code 0 while the DataTable overload reports code 1.
        reportToolConfigResponse.Code = 0;
        reportToolConfigResponse.Message = "ok";
        reportToolConfigResponse.Success = true;


      }
      catch (Exception ex)
      {
        // On failure the reports matched so far are still returned alongside Success = false.
        reportToolConfigResponse.ReportToolConfigs = listReport;
        reportToolConfigResponse.Code = -1;
        reportToolConfigResponse.Message = ex.Message;
        reportToolConfigResponse.Success = false;
        Log.Exception(ex);
      }

        return reportToolConfigResponse;

    }

    /// <summary>
    ///  This class create responses
    /// </summary>
    /// <param name="dataTable">DataTable with the reports from database</param>
    /// <returns></returns>
    internal static ReportToolConfigResponse Create(DataTable dataTable)
    {
      // The multisite mode comes from the running installation, not from the caller.
      IList<ReportToolConfigDTO> dtoList = ReportToolConfigDTOFactory.Create(dataTable, WELVOLIA.CommonA.Misc.IsMultisiteCenter());

      return new ReportToolConfigResponse()
      {
        ReportToolConfigs = dtoList,
        Code = 1,
        Message = "Transaction complete!",
        Success = true
      };
    }

    /// <summary>
    ///  This class create error responses
    /// </summary>
    /// <param name="code"></param>
    /// <param name="success"></param>
    /// <param name="message"></param>
    /// <returns></returns>
    internal static ReportToolConfigResponse Create(int code, bool success, string message)
    {
      return new ReportToolConfigResponse()
      {
        ReportToolConfigs = new List<ReportToolConfigDTO>(),
        Code = code,
        Message = message,
        Success = success
      };
    }
  }
}
