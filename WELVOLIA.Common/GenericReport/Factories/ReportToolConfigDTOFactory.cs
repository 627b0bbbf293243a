/*
 * Converts report configuration rows from a DataTable into ReportToolConfigDTO objects. Numeric
 * columns are parsed from their text, and the filter, sheet and name columns are deserialized from
 * XML. The same location column fills either the multi-site or the single-site menu field,
 * depending on the flag. Any failure is logged and ends the loop, so the caller receives only the
 * rows converted before the failing one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Logger;
using WELVOLIA.Common.Utilities;

namespace WELVOLIA.Common.GenericReport.Factories
{
  internal static class ReportToolConfigDTOFactory
  {
    /// <summary>
    /// convert from DataTable to ReportToolConfigDTO
    /// </summary>
    /// <param name="dtReportTool"></param>
    /// <param name="IsMultiSite">Indicate if the application is for multiSite</param>
    /// <returns></returns>
    public static List<ReportToolConfigDTO> Create(DataTable dtReportTool, bool IsMultiSite = false)
    {
      List<ReportToolConfigDTO> lsReportTool = new List<ReportToolConfigDTO>();

      try
      {

        foreach (DataRow row in dtReportTool.Rows)
        {
          ReportToolConfigDTO reportTool = new ReportToolConfigDTO();

          // int.Parse on ToString fails for DBNull (empty text) or non-numeric values; the
          // exception is caught below and conversion stops at this row.
          reportTool.ReportID = int.Parse(row["RTC_REPORT_TOOL_ID"].ToString());
          reportTool.FormID = int.Parse(row["RTC_FORM_ID"].ToString());

          reportTool.LocationMenu = (LocationMenu)int.Parse(row["RTC_LOCATION_MENU"].ToString());
          // Both enums are cast from the same RTC_LOCATION_MENU number; with IsMultiSite that
          // number is read as a LocationMenuMultiSite.
          if (IsMultiSite)
          {
            reportTool.LocationMenuMultiSite = (LocationMenuMultiSite)int.Parse(row["RTC_LOCATION_MENU"].ToString());
          }
          else
          {
            reportTool.LocationMenu = (LocationMenu)int.Parse(row["RTC_LOCATION_MENU"].ToString());
          }

          reportTool.StoreName = row["RTC_STORE_NAME"].ToString();
          reportTool.Filters = XmlSerializationHelper.Deserialize<ReportToolDesignFilterDTO>(row["RTC_DESIGN_FILTER"].ToString());
          reportTool.Sheets = XmlSerializationHelper.Deserialize<ReportToolDesignSheetsDTO[]>(row["RTC_DESIGN_SHEETS"].ToString());
          reportTool.Language = XmlSerializationHelper.Deserialize<LanguageResources>(row["RTC_REPORT_NAME"].ToString());
          reportTool.ModeType = (Bralavia.Constants.Legacy.ENUM_FEATURES)row["RTC_MODE_TYPE"];
          reportTool.IsExecute = (bool)row["RTC_IS_EXECUTE"];
          reportTool.Header = row["RTC_HTML_HEADER"] == null ? string.Empty : row["RTC_HTML_HEADER"].ToString();
          reportTool.Footer = row["RTC_HTML_FOOTER"] == null ? string.Empty : row["RTC_HTML_FOOTER"].ToString();

          lsReportTool.Add(reportTool);
        }
      }
      catch (Exception ex)
      {

        // The exception is logged and not rethrown, so the caller cannot tell a partial list from
        // a complete one.
        Log.Exception(ex);
      }


      return lsReportTool;
    }
  }
}
