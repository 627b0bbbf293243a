/*
 * Loads report configuration rows from REPORT_TOOL_CONFIG, optionally limited by a profile's form
 * permissions, and answers menu questions from that list. The ConstructorRequest overload builds
 * the query in GetAllSqlCommand, fills a DataTable through the DB_TRX transaction's connection,
 * and turns the rows into _list_reports with ReportToolConfigDTOFactory. The location, permission
 * and multisite lookups then only scan that list and run no further query. The parameterless
 * overload leaves the request null, so the location and permission checks return false.
 * GetReportToolConfig runs its own query for a single ID, and Dispose releases the connection and
 * empties the lists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using WELVOLIA.Common.GenericReport.Factories;
using Bralavia.Database;
using Bralavia.Constants.Legacy;
using Bralavia.Logger;

namespace WELVOLIA.Common.GenericReport
{
  public class ReportToolConfigService : IReportToolConfigService, IDisposable
  {
    /// <summary>
    /// Holds the rows from the last query. GetReportToolConfig replaces it and Dispose disposes it;
    /// it stays null after the parameterless constructor.
    /// </summary>
    private DataTable _dt_res;
    /// <summary>
    /// Every command in this class runs on this object's SqlTransaction connection and inside that
    /// transaction.
    /// </summary>
    private DB_TRX _connection;
    /// <summary>
    /// Filled once by the request constructor; the menu, permission and multisite lookups scan this
    /// list instead of querying again.
    /// </summary>
    private List<ReportToolConfigDTO> _list_reports;
    /// <summary>
    /// Null when the parameterless constructor ran, and the lookup methods return false in that
    /// case.
    /// </summary>
    private ConstructorRequest _request;
    /// <summary>
    /// Returns the live list rather than a copy, so callers share it and see it emptied by Dispose.
    /// </summary>
    public List<ReportToolConfigDTO> List_reports { get { return this._list_reports; } }

    #region MSITE
    public List<String> GetListTerminalReportsNotInMsite { get { return this._list_terminal_reports_not_in_msite; } }
    public List<String> GetListMonitorReportsNotInMsite { get { return this._list_monitor_reports_not_in_msite; } }
    /// <summary>
    /// Unlike GetListReportsMsite, this ignores each report's location: every loaded report whose
    /// StoreName isn't in the monitor exclusion list is returned. For example, StoreNames A and
    /// GetCageMovementType_GR give just [A].
    /// </summary>
    public List<String> GetListMonitorReportsMsite
    {
      get
      {
        List<String> list_monitor_msite = new List<string>();

        foreach (ReportToolConfigDTO _list_report in this._list_reports)
        {
          if (!this._list_monitor_reports_not_in_msite.Contains(_list_report.StoreName))
          {
            list_monitor_msite.Add(_list_report.StoreName);
          }
        }

        return list_monitor_msite;
      }
    }

    /// <summary>
    /// StoreNames that GetListReportsMsite leaves out of the multisite Terminals menu; the match is
    /// exact and case-sensitive.
    /// </summary>
    readonly List<String> _list_terminal_reports_not_in_msite = new List<String>
    {
      "GetMonthlyNetwin",
      "sp_GetTablesActivityFormatted",
      "GetMetersCollectionToCollection_GR",
      "GetProfitReport"
    };

    /// <summary>
    /// StoreNames left out of the multisite Monitor menu, both by GetListReportsMsite and by
    /// GetListMonitorReportsMsite.
    /// </summary>
    readonly List<String> _list_monitor_reports_not_in_msite = new List<String>
    {
      "GetCageMovementType_GR"
    };
    #endregion

    /// <summary>
    /// Config Report Service Contructor
    /// </summary>
    public ReportToolConfigService()
    {
      // No query runs here, so _list_reports starts empty and _dt_res stays null.
      _connection = new DB_TRX();
      _list_reports = new List<ReportToolConfigDTO>();
    }

    public ReportToolConfigService(ConstructorRequest request)
    {
      // Stored before the command is built, because GetAllSqlCommand reads this._request for the
      // mode-type filter.
      _request = request;

      this._connection = new DB_TRX();
      this._dt_res = new DataTable();

      try
      {
        using (SqlCommand _command = GetAllSqlCommand(request))
        using (SqlDataAdapter _adapter = new SqlDataAdapter(_command))
        {
          _adapter.Fill(this._dt_res);
        }
      }
      catch (Exception _exception)
      {
        // A failed query is only logged: _dt_res keeps whatever rows were filled, possibly none,
        // and the list below is still built from it.
        Log.Error(_exception.Message);
      }

      this._list_reports = ReportToolConfigDTOFactory.Create(this._dt_res, WELVOLIA.CommonA.Misc.IsMultisiteCenter());
    }

    // MSITE: Filters the list of reports of the given multisite menu location
    public List<String> GetListReportsMsite(LocationMenuMultiSite Location)
    {
      List<String> _reports_menu_msite = null;
      List<String> _reports_no_included_msite;

      // Only TerminalsMenu and MonitorMenu have exclusion lists; any other location returns null
      // rather than an empty list, so callers must test for null.
      _reports_no_included_msite = Location == LocationMenuMultiSite.TerminalsMenu   ? this._list_terminal_reports_not_in_msite :
                                   Location == LocationMenuMultiSite.MonitorMenu     ? this._list_monitor_reports_not_in_msite   : null;

      if (_reports_no_included_msite != null)
      {
        _reports_menu_msite = new List<String>();

        foreach (ReportToolConfigDTO _list_report in this._list_reports)
        {
          // A report qualifies when its multisite location matches exactly and its StoreName isn't
          // excluded. For example, a TerminalsMenu report named GetProfitReport is dropped.
          if (_list_report.LocationMenuMultiSite == Location && !_reports_no_included_msite.Contains(_list_report.StoreName))
          {
            _reports_menu_msite.Add(_list_report.StoreName);
          }
        }
      }

      return _reports_menu_msite;
    }

    /// <summary>
    /// Adds only the parameters whose clauses were appended, keeping text and parameters in step.
    /// With ShowAll every active report is returned with RTC_IS_EXECUTE forced to 1. Otherwise rows
    /// are joined to GUI_PROFILE_FORMS and RTC_IS_EXECUTE comes from GPF_EXECUTE_PERM, or 0 when
    /// that is NULL.
    /// </summary>
    private SqlCommand GetAllSqlCommand(ConstructorRequest request)
    {
      StringBuilder _query;

      _query = new StringBuilder();
      _query.AppendLine("SELECT                                                         ");
      _query.AppendLine("    RTC_REPORT_TOOL_ID                                         ");
      _query.AppendLine("   ,RTC_FORM_ID                                                ");
      _query.AppendLine("   ,RTC_LOCATION_MENU                                          ");
      _query.AppendLine("   ,RTC_REPORT_NAME                                            ");
      _query.AppendLine("   ,RTC_STORE_NAME                                             ");
      _query.AppendLine("   ,RTC_DESIGN_FILTER                                          ");
      _query.AppendLine("   ,RTC_DESIGN_SHEETS                                          ");
      _query.AppendLine("   ,RTC_MODE_TYPE                                              ");
      _query.AppendLine("   ,RTC_HTML_HEADER                                            ");
      _query.AppendLine("   ,RTC_HTML_FOOTER                                            ");

      if (request.ShowAll)
      {
        _query.AppendLine(" ,CAST(1 AS BIT) AS RTC_IS_EXECUTE                           ");
      }
      else
      {
        _query.AppendLine(" ,CAST(ISNULL(GPF_EXECUTE_PERM, 0) AS BIT) AS RTC_IS_EXECUTE ");
      }

      _query.AppendLine("FROM REPORT_TOOL_CONFIG                                        ");

      if (!request.ShowAll)
      {
        // The join supplies the GPF_ columns that the select list and the read-permission, profile
        // and execute conditions refer to.
        _query.AppendLine("LEFT JOIN GUI_PROFILE_FORMS ON RTC_FORM_ID = GPF_FORM_ID     ");
      }

      // @pStatus is bound to 1, so only rows with RTC_STATUS 1 are kept; the same parameter is
      // reused for the read-permission test below.
      _query.AppendLine("WHERE RTC_STATUS = @pStatus                                    ");

      if (!request.ShowAll)
      {
        // Testing a left-joined column in WHERE drops forms that have no GUI_PROFILE_FORMS row,
        // since NULL = 1 is not true.
        _query.AppendLine("AND GPF_READ_PERM = @pStatus                                   ");
      }

      // Mode types are written into the SQL as integer literals. For example, modes with values 3
      // and 7 add AND RTC_MODE_TYPE IN (3,7), while a null or empty list adds no filter.
      if (this._request != null && this._request.ModeType != null && this._request.ModeType.Count > 0)
      {
        _query.AppendLine("      AND RTC_MODE_TYPE IN (" + EnumFeaturesToString(request.ModeType) + ")          ");
      }
      if (!request.ShowAll)
      {
        _query.AppendLine("AND GPF_PROFILE_ID = @pProfileID                             ");
      }

      // Mailing-only requests keep rows whose RTC_MAILING is 1; without ShowAll they also require
      // execute permission for the profile.
      if (request.OnlyReportsMailing)
      {
        _query.AppendLine("AND RTC_MAILING = @pOnlyMailing                              ");
      }
      if (request.OnlyReportsMailing && !request.ShowAll)
      {
        _query.AppendLine("AND GPF_EXECUTE_PERM = @pExecutePerm                         ");
      }

      SqlCommand _command;

      // The command is given the pending transaction as well as its connection, because SqlClient
      // refuses to run a command on a connection with an open local transaction unless that
      // transaction is set.
      _command = new SqlCommand(_query.ToString(), this._connection.SqlTransaction.Connection, this._connection.SqlTransaction);
      _command.Parameters.Add("@pStatus", SqlDbType.Int).Value = 1;

      if (!request.ShowAll)
      {
        _command.Parameters.Add("@pProfileID ", SqlDbType.Int).Value = request.ProfileID;
      }

      if (request.OnlyReportsMailing)
      {
        _command.Parameters.Add("@pOnlyMailing", SqlDbType.Int).Value = 1;
      }
      if (request.OnlyReportsMailing && !request.ShowAll)
      {
        _command.Parameters.Add("@pExecutePerm", SqlDbType.Int).Value = true;
      }

      return _command;
    }

    /// <summary>
    /// Joins the numeric values of the enum items with commas and no spaces. For example, items
    /// with values 2, 5 and 9 give "2,5,9"; an empty list gives an empty string.
    /// </summary>
    private String EnumFeaturesToString(List<ENUM_FEATURES> Enum_Features)
    {
      StringBuilder _sql_str = new StringBuilder();
      String _value;
      foreach (ENUM_FEATURES _enum_feature in Enum_Features)
      {
        _value = ((int)_enum_feature).ToString();
        _sql_str.Append(_value);

        if (Enum_Features.IndexOf(_enum_feature) != (Enum_Features.Count - 1))
        {
          _sql_str.Append(",");
        }
      }

      return _sql_str.ToString();
    }

    /// <summary>
    /// Returns true as soon as any loaded report sits at the given standard menu location, and
    /// false when none does or no request was given.
    /// </summary>
    public Boolean ExistLocationMenu(LocationMenu location)
    {
      if (_request == null)
      {
        return false;
      }

      foreach (ReportToolConfigDTO _list_report in _list_reports)
      {
        if (_list_report.LocationMenu == location)
        {
          return true;
        }
      }

      return false;
    }
    /// <summary>
    /// Same test, made against each report's LocationMenuMultiSite.
    /// </summary>
    public Boolean ExistLocationMenu(LocationMenuMultiSite location)
    {
      if (_request == null)
      {
        return false;
      }

      foreach (ReportToolConfigDTO _list_report in _list_reports)
      {
        if (_list_report.LocationMenuMultiSite == location)
        {
          return true;
        }
      }

      return false;
    }


    /// <summary>
    /// Returns true when at least one loaded report at the location also has IsExecute set; false
    /// when none has it or no request was given.
    /// </summary>
    public Boolean GetChildReportsPermissions(LocationMenu location)
    {
      if (_request == null)
      {
        return false;
      }
      foreach (ReportToolConfigDTO _list_report in _list_reports)
      {
        if (_list_report.LocationMenu == location && _list_report.IsExecute)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Multisite-location counterpart of the execute check above.
    /// </summary>
    public Boolean GetChildReportsPermissions(LocationMenuMultiSite location)
    {
      if (_request == null)
      {
        return false;
      }
      foreach (ReportToolConfigDTO _list_report in _list_reports)
      {
        if (_list_report.LocationMenuMultiSite == location && _list_report.IsExecute)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Builds the response from the list already loaded, so it reflects the database as it was at
    /// construction.
    /// </summary>
    public ReportToolConfigResponse GetMenuConfiguration(ReportToolConfigRequest request)
    {
      return ReportToolConfigResponseFactory.Create(request, this._list_reports, WELVOLIA.CommonA.Misc.IsMultisiteCenter());
    }

    #region PUBLIC
    /// <summary>
    /// Gets the Report Tool Config
    /// </summary>
    /// <returns>Report Configuration.</returns>
    public ReportToolConfigResponse GetReportToolConfig(Int32 reportToolConfigID)
    {
      // A fresh table ensures the response holds only this report's row.
      this._dt_res = new DataTable();

      ReportToolConfigResponse _report_tool;
      StringBuilder _query;

      try
      {
        _query = new StringBuilder();
        // Selects the same columns as GetAllSqlCommand but has no status or permission condition
        // and forces RTC_IS_EXECUTE to 1, so a report of any status can be fetched by its ID.
        _query.AppendLine(" SELECT RTC_REPORT_TOOL_ID, RTC_FORM_ID, RTC_LOCATION_MENU, RTC_REPORT_NAME, RTC_STORE_NAME, RTC_DESIGN_FILTER, RTC_DESIGN_SHEETS, RTC_MODE_TYPE, CAST(1 AS BIT) AS RTC_IS_EXECUTE, RTC_HTML_HEADER, RTC_HTML_FOOTER "); 
        _query.AppendLine(" FROM REPORT_TOOL_CONFIG ");
        _query.AppendLine(" WHERE RTC_REPORT_TOOL_ID = @pReportToolID");

        using (SqlCommand _sql_command = new SqlCommand(_query.ToString(), this._connection.SqlTransaction.Connection, this._connection.SqlTransaction))
        {
          _sql_command.Parameters.Add("@pReportToolID", SqlDbType.Int).Value = reportToolConfigID;

          using (SqlDataAdapter _sql_adapter = new SqlDataAdapter(_sql_command))
          {
            _sql_adapter.Fill(this._dt_res);
          }
        }

        // An unknown ID gives an empty table, which is passed to the factory unchanged.
        _report_tool = ReportToolConfigResponseFactory.Create(this._dt_res);
      }
      catch (Exception _ex)
      {
        // On failure the loaded list is emptied too, so later lookups on this instance find no
        // reports; the response carries -1, false and the exception message.
        this._list_reports = new List<ReportToolConfigDTO>();
        _report_tool = ReportToolConfigResponseFactory.Create(-1, false, _ex.Message);

        Log.Exception(_ex);
      }

      return _report_tool;
    }
    #endregion
    /// <summary>
    /// Disposes the connection and sets it to null, so a second call skips it. It also disposes the
    /// table and clears every list, including both exclusion lists, which leaves the list-based
    /// members with nothing to return.
    /// </summary>
    public void Dispose()
    {
      if (this._connection != null)
      {
        this._connection.Dispose();
        this._connection = null;
      }

      if (this._dt_res != null)
      {
        this._dt_res.Dispose();
      }

      if (this._list_reports != null)
      {
        this._list_reports.Clear();
      }

      if (this._list_terminal_reports_not_in_msite != null)
      {
        this._list_terminal_reports_not_in_msite.Clear();
      }

      if (this._list_monitor_reports_not_in_msite != null)
      {
        this._list_monitor_reports_not_in_msite.Clear();
      }
    }

  }
}
