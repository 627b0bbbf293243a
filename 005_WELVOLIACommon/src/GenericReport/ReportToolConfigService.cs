/*
 * Loads report tool configurations from REPORT_TOOL_CONFIG and answers menu and permission
 * questions about them. The constructor that takes a ConstructorRequest runs one query, which can
 * be restricted by the profile's form permissions, the mode types and the mailing flag. It caches
 * the converted rows in _list_reports, and the later lookups and GetMenuConfiguration work only on
 * that cached list. GetReportToolConfig runs a separate query for a single report and touches the
 * cache only to empty it on error. Every instance opens a DB_TRX when constructed, and Dispose
 * releases it.
 */
using System;
using System.Data;
using System.Text;
using WELVOLIA.Common;
using System.Linq;
using System.Collections.Generic;
using System.Data.SqlClient;
using WELVOLIA.Common.GenericReport.Factories;

namespace WELVOLIA.Common.GenericReport
{
    public class ReportToolConfigService : IReportToolConfigService, IDisposable
    {
        /// <summary>
        /// Raw query result; each query replaces it and Dispose disposes it.
        /// </summary>
        private DataTable _dt_res;
        private DB_TRX _connection = null;
        /// <summary>
        /// Cache filled by the request constructor. It stays null when the parameterless
        /// constructor is used.
        /// </summary>
        private List<ReportToolConfigDTO> _list_reports = null;
        private ConstructorRequest _request = null;
        public List<ReportToolConfigDTO> List_reports { get { return _list_reports; } }

        /// <summary>
        /// No query runs here and _request stays null, so the location and permission lookups
        /// return false. GetMenuConfiguration then passes a null list, which the factory turns into
        /// a failure response.
        /// </summary>
        public ReportToolConfigService()
        {
            this._connection = new DB_TRX(null);
        }

        public ReportToolConfigService(ConstructorRequest request)
        {           
            this._request = request;
            this._connection = new DB_TRX(null);            
            this._dt_res = new DataTable();

            // A query failure is only logged. The empty table then yields an empty cache, so
            // construction still succeeds.
            try
            {
                SqlCommand command;
                using (command = GetAllSqlCommand(request))
                {
                    using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                    {
                        adapter.Fill(this._dt_res);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);               
            }
            
            this._list_reports = ReportToolConfigDTOFactory.Create(this._dt_res, Misc.IsMultisiteCenter());
        }

        /// <summary>
        /// True if any cached report sits at this plain menu location, whatever its execute
        /// permission.
        /// </summary>
        public bool ExistLocationMenu(LocationMenu location) 
        {
            if (_request == null) { return false; }
            foreach (ReportToolConfigDTO row in _list_reports)
            {
                if (row.LocationMenu == location) { return true; }
            }
            return false;
        }

        public bool ExistLocationMenu(LocationMenuMultiSite location)
        {
            if (_request == null) { return false; }
            foreach (ReportToolConfigDTO row in _list_reports)
            {
                if (row.LocationMenuMultiSite == location) { return true; }
            }
            return false;
        }

        /// <summary>
        /// True only if a report at this location also has the execute flag, which is forced to
        /// true when ShowAll was set.
        /// </summary>
        public bool GetChildReportsPermissions(LocationMenu location)
        {
            if (_request == null) { return false; }
            foreach (ReportToolConfigDTO row in _list_reports)
            {
                if (row.LocationMenu == location && row.IsExecute) { return true; }
            }
            return false;
        }

        public bool GetChildReportsPermissions(LocationMenuMultiSite location)
        {
            if (_request == null) { return false; }
            foreach (ReportToolConfigDTO row in _list_reports)
            {
                if (row.LocationMenuMultiSite == location && row.IsExecute) { return true; }
            }
            return false;
        }

        /// <summary>
        /// Gets reports associated with a menu
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public ReportToolConfigResponse GetMenuConfiguration(ReportToolConfigRequest request)
        {
            return ReportToolConfigResponseFactory.Create(request, _list_reports, Misc.IsMultisiteCenter());
        }

        /// <summary>
        /// Get data base report tool config
        /// </summary>
        /// <param name="reportToolConfigID"></param>
        /// <returns></returns>
        public ReportToolConfigResponse GetReportToolConfig(int reportToolConfigID)
        {
            // The result goes into a new table; on success the cached list is not updated.
            this._dt_res = new DataTable();            
                        
            try
            {
                StringBuilder _builder = new StringBuilder();
                // Execute permission is fixed to 1 and no permission join is made, so the report
                // is returned whatever the caller's profile.
                _builder.AppendLine(" SELECT RTC_REPORT_TOOL_ID, RTC_FORM_ID, RTC_LOCATION_MENU, RTC_REPORT_NAME, RTC_STORE_NAME, RTC_DESIGN_FILTER, RTC_DESIGN_SHEETS, RTC_MODE_TYPE, CAST(1 AS BIT) AS RTC_IS_EXECUTE, RTC_HTML_HEADER, RTC_HTML_FOOTER ");
                _builder.AppendLine(" FROM REPORT_TOOL_CONFIG ");
                _builder.AppendLine(" WHERE RTC_REPORT_TOOL_ID = @pReportToolID");
                using (var command = new SqlCommand(_builder.ToString(), this._connection.SqlTransaction.Connection, this._connection.SqlTransaction))
                {
                    command.Parameters.Add("@pReportToolID", SqlDbType.Int).Value = reportToolConfigID;
                    using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                    {
                        adapter.Fill(this._dt_res);
                    }
                }

                // A matching row gives one DTO. An unknown id gives an empty list inside a
                // successful response.
                return ReportToolConfigResponseFactory.Create(this._dt_res);
            }
            catch (Exception ex)
            {
                // On failure the cache is replaced with an empty list, so later lookups on this
                // instance return false.
                _list_reports = new List<ReportToolConfigDTO>();

                ReportToolConfigResponse _error_response = ReportToolConfigResponseFactory.Create(-1, false, ex.Message);
                Log.Exception(ex);
                return _error_response;
            }
        }

        /// <summary>
        /// The transaction wrapper is released only once, because the field is then set to null.
        /// The cached list is cleared in place, so a list obtained earlier through List_reports
        /// becomes empty too.
        /// </summary>
        public void Dispose()
        {
            if (_connection != null)
            {
                _connection.Dispose();
                _connection = null;
            }

            if (_dt_res != null) { _dt_res.Dispose(); }
            if (_list_reports != null) { _list_reports.Clear(); }
        }
        #region private methods

        ///<summary>
        /// Gets all reports (SQLCommand)
        ///</summary>
        ///<param name="request"></param>
        ///<returns>SqlCommand</returns>
        private SqlCommand GetAllSqlCommand(ConstructorRequest request)
        {
            // Builds the query piece by piece. Without ShowAll, reports are joined to
            // GUI_PROFILE_FORMS and kept only where the profile has read permission, and the
            // execute flag comes from that row, or 0 when no row matches. With ShowAll there is no
            // join, and every report with status 1 is marked executable.
            StringBuilder _builder = new StringBuilder();

            _builder.AppendLine("SELECT                                                         ");
            _builder.AppendLine("    RTC_REPORT_TOOL_ID                                         ");
            _builder.AppendLine("   ,RTC_FORM_ID                                                ");
            _builder.AppendLine("   ,RTC_LOCATION_MENU                                          ");
            _builder.AppendLine("   ,RTC_REPORT_NAME                                            ");
            _builder.AppendLine("   ,RTC_STORE_NAME                                             ");
            _builder.AppendLine("   ,RTC_DESIGN_FILTER                                          ");
            _builder.AppendLine("   ,RTC_DESIGN_SHEETS                                          ");
            _builder.AppendLine("   ,RTC_MODE_TYPE                                              ");
            _builder.AppendLine("   ,RTC_HTML_HEADER                                            ");
            _builder.AppendLine("   ,RTC_HTML_FOOTER                                            ");            
            if (request.ShowAll)
            {
                _builder.AppendLine(" ,CAST(1 AS BIT) AS RTC_IS_EXECUTE                           ");
            }
            else
            {
                _builder.AppendLine(" ,CAST(ISNULL(GPF_EXECUTE_PERM, 0) AS BIT) AS RTC_IS_EXECUTE ");
            }
            _builder.AppendLine("FROM REPORT_TOOL_CONFIG                                        ");        
            if (!request.ShowAll)
            {
                _builder.AppendLine("LEFT JOIN GUI_PROFILE_FORMS ON RTC_FORM_ID = GPF_FORM_ID     ");
            }
            // @pStatus is 1, and it also serves as the required read-permission value.
            _builder.AppendLine("WHERE RTC_STATUS = @pStatus                                    ");
            if (!request.ShowAll)
            {
                _builder.AppendLine("AND GPF_READ_PERM = @pStatus                                   ");
            }
            if (_request != null && _request.ModeType != null && _request.ModeType.Count > 0)
            {
                // Mode types are embedded as integer literals taken from the enum, so values 2 and
                // 5 give IN (2,5). A null or empty list adds no restriction.
                _builder.AppendLine("      AND RTC_MODE_TYPE IN (" + this.EnumFeaturesToString(request.ModeType) + ")          ");
            }            
            if (!request.ShowAll)
            {
                _builder.AppendLine("AND GPF_PROFILE_ID = @pProfileID                             ");
            }
            // Mailing-only restricts to RTC_MAILING = 1 and, when permissions apply, also to rows
            // with execute permission.
            if(request.OnlyReportsMailing)
            {
                _builder.AppendLine("AND RTC_MAILING = @pOnlyMailing                              ");
            }
            if(request.OnlyReportsMailing && !request.ShowAll)
            {
                _builder.AppendLine("AND GPF_EXECUTE_PERM = @pExecutePerm                         ");
            }
            SqlCommand _sql_command;

            // The command is bound to this instance's transaction; the constructor disposes it
            // after filling.
            _sql_command = new SqlCommand(_builder.ToString(), this._connection.SqlTransaction.Connection, this._connection.SqlTransaction);
            _sql_command.Parameters.Add("@pStatus", SqlDbType.Int).Value = 1;
            if (!request.ShowAll)
            {
                _sql_command.Parameters.Add("@pProfileID ", SqlDbType.Int).Value = request.ProfileID;
            }            
            if (request.OnlyReportsMailing)
            {
                _sql_command.Parameters.Add("@pOnlyMailing", SqlDbType.Int).Value = 1;
            }
            if(request.OnlyReportsMailing && !request.ShowAll)
            {
                _sql_command.Parameters.Add("@pExecutePerm", SqlDbType.Int).Value = true;
            }
            return _sql_command;
        }

        /// <summary>
        /// Lista de enumerador de ENUM_FEATURES
        /// </summary>
        /// <param name="Enum_Features"></param>
        /// <returns></returns>
        private string EnumFeaturesToString(List<ENUM_FEATURES> Enum_Features)
        {
            // Appends each value's integer and then a comma unless IndexOf places the value last,
            // so values 2 and 5 produce "2,5".
            StringBuilder _str_result = new StringBuilder();
            string feature_num;
            foreach (ENUM_FEATURES feature in Enum_Features)
            {
                feature_num = ((int)feature).ToString();
                _str_result.Append(feature_num);
                if (Enum_Features.IndexOf(feature) != Enum_Features.Count - 1)
                {
                    _str_result.Append(",");
                }
            }
            return _str_result.ToString();
        }

        #endregion
    }
}
