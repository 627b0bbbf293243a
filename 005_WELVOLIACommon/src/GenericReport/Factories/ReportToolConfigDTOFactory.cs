/*
 * Converts rows read from REPORT_TOOL_CONFIG into ReportToolConfigDTO objects. Numeric columns are
 * parsed from their text form, and the XML columns holding the filter design, sheet design and
 * report names are deserialized. The multisite flag decides whether the menu location is also read
 * as a LocationMenuMultiSite value. A failure on any row is logged and ends the loop, so the
 * caller receives only the rows converted before it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using WELVOLIA.Common.Utilities;
using WELVOLIA.Common;

namespace WELVOLIA.Common.GenericReport.Factories
{
    /// <summary>
    /// Contructor de la Entidad ReportToolConfigDTO a partir de un DataSet
    /// </summary>
    static class ReportToolConfigDTOFactory
    {
        public static List<ReportToolConfigDTO> Create(DataTable dtReportTool, bool IsMultiSite = false)
        {
            List<ReportToolConfigDTO> _reports = new List<ReportToolConfigDTO>();

            try
            {
                foreach (DataRow _report in dtReportTool.Rows)
                {
                    ReportToolConfigDTO _mr = new ReportToolConfigDTO();
                    // int.Parse on ToString throws for NULL or non-numeric values, and the catch
                    // below then ends the loop.
                    _mr.ReportID = int.Parse(_report["RTC_REPORT_TOOL_ID"].ToString());
                    _mr.FormID = int.Parse(_report["RTC_FORM_ID"].ToString());
                    _mr.LocationMenu = (LocationMenu)int.Parse(_report["RTC_LOCATION_MENU"].ToString());
                    // LocationMenu is set from the column in both branches. In multisite mode the
                    // same integer is also cast to LocationMenuMultiSite, which otherwise keeps
                    // its default.
                    if (IsMultiSite)
                    {
                        _mr.LocationMenuMultiSite = (LocationMenuMultiSite)int.Parse(_report["RTC_LOCATION_MENU"].ToString());
                    }
                    else
                    {
                        _mr.LocationMenu = (LocationMenu)int.Parse(_report["RTC_LOCATION_MENU"].ToString());
                    }
                    _mr.StoreName = _report["RTC_STORE_NAME"].ToString(); 
                    _mr.Filters = XmlSerializationHelper.Deserialize<ReportToolDesignFilterDTO>(_report["RTC_DESIGN_FILTER"].ToString()); 
                    _mr.Sheets = XmlSerializationHelper.Deserialize<ReportToolDesignSheetsDTO[]>(_report["RTC_DESIGN_SHEETS"].ToString());
                    _mr.Language = XmlSerializationHelper.Deserialize<LanguageResources>(_report["RTC_REPORT_NAME"].ToString()); 
                    _mr.ModeType = (ENUM_FEATURES)_report["RTC_MODE_TYPE"]; 
                    // These unboxing casts require RTC_MODE_TYPE to arrive as the enum's matching
                    // integer type and RTC_IS_EXECUTE as a boolean. Both queries in the service
                    // cast the latter to BIT.
                    _mr.IsExecute = (bool)_report["RTC_IS_EXECUTE"];
                    _mr.Header = _report["RTC_HTML_HEADER"] == null ? string.Empty : _report["RTC_HTML_HEADER"].ToString();
                    _mr.Footer = _report["RTC_HTML_FOOTER"] == null ? string.Empty : _report["RTC_HTML_FOOTER"].ToString();

                    _reports.Add(_mr);
                }
            }
            catch (Exception exception)
            {
                Log.Exception(exception);
            }

            return _reports;
        }
    }
}
