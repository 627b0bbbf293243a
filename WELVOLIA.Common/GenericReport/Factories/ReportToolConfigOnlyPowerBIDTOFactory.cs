/*
 * Converts rows describing Power BI reports into ReportToolConfigOnlyPowerBIDTO objects, one per
 * row in table order. Ids and menu ordering are parsed from text, and the report name is
 * deserialized from XML. A failing row is logged and stops conversion, so the returned list holds
 * only the rows before it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Logger;
using WELVOLIA.Common.Utilities;

namespace WELVOLIA.Common.GenericReport.Factories
{
  internal static class ReportToolConfigOnlyPowerBIDTOFactory
  {
    /// <summary>
    /// convert from DataTable to ReportToolConfigOnlyPowerBIDTO.
    /// This object table is just to easy insert PowerBI records
    /// </summary>
    /// <param name="dtReportTool">database table</param>
    /// <param name="IsMultiSite"> This parameter is not use </param>
    /// <returns></returns>
    public static List<ReportToolConfigOnlyPowerBIDTO> Create(DataTable dtReportTool, bool IsMultiSite = false)
    {
      List<ReportToolConfigOnlyPowerBIDTO> list = new List<ReportToolConfigOnlyPowerBIDTO>();

      try
      {

        foreach (DataRow row in dtReportTool.Rows)
        {
          ReportToolConfigOnlyPowerBIDTO reportTool = new ReportToolConfigOnlyPowerBIDTO();

          reportTool.ReportID = int.Parse(row["RTCOB_REPORT_TOOL_ONLY_BI_ID"].ToString());
          reportTool.Language = XmlSerializationHelper.Deserialize<LanguageResources>(row["RTCOB_REPORT_NAME"].ToString());
          // RTCOB_IDREPORT is stored unchanged as the Url string.
          reportTool.Url = row["RTCOB_IDREPORT"].ToString();
          reportTool.MenuOrder = int.Parse(row["RTCOB_MENU_ORDER"].ToString());
          reportTool.SubmenuOrder = int.Parse(row["RTCOB_SUBMENU_ORDER"].ToString());
          reportTool.MenuNLS = int.Parse(row["RTCOB_MENU_NLS"].ToString());
          reportTool.FormId = int.Parse(row["RTCOB_FORM_ID"].ToString());

          list.Add(reportTool);
        }
      }
      catch (Exception ex)
      {

        // The exception is logged and not rethrown, so an empty list can mean either an empty
        // table or a failure on the first row.
        Log.Exception(ex);
      }


      return list;
    }
  }
}
