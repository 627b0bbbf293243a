/*
 * Runs a report's stored procedure and wraps the result sets for display, while IsCreatePDF hands
 * a finished report to ToolPDF. GetDataBaseReport dispatches on the filter type to one of three
 * runners. The runners differ only in how they supply procedure parameters: month and year, a
 * from-to date range, or a prebuilt parameter list. Each runner opens its own DB_TRX and collects
 * the server's informational messages into _sbMessages while the procedure runs. It then passes
 * the DataSet to ReportToolGetDataResponseFactory. _sbMessages is an instance field reset on each
 * call, so concurrent calls on one instance would share it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common;
using WELVOLIA.Common.GenericReport.Factories;

namespace WELVOLIA.Common.GenericReport
{
    public class ReportToolGetDataService : IReportToolGetDataService
    {
        /// <summary>
        /// Messages raised by the server during the current call; each runner recreates it at its
        /// start.
        /// </summary>
        private StringBuilder _sbMessages = null;        

        /// <summary>
        /// retrieves the data that will be displayed in the report
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public ReportToolGetDataResponse GetDataBaseReport(GetDataBaseReportRequest request)
        {
            ReportToolGetDataResponse _response = null;

            // A filter type other than these three leaves the response null. A null Report or
            // Filters throws here.
            switch (request.Report.Filters.FilterType)
            {
                case ReportToolFilterType.MonthYear:
                    _response = this.GetDataBaseMonthYearReport(request);
                    break;
                case ReportToolFilterType.FromToDate:
                    _response = this.GetDataBaseFromToDateReport(request);
                    break;
                case ReportToolFilterType.CustomFilters:
                    _response = this.GetDataBaseCustomReport(request);
                    break;
            }

            return _response;
        }

        /// <summary>
        /// create a PDF with report data
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public bool IsCreatePDF(CreatePDFRequest request)
        {
            // Returns whatever ToolPDF.Create reports; no database work happens here.
            return ToolPDF.Create(request);
        }

        #region private methods        
        /// <summary>
        /// data of the selected filter by months
        /// </summary>
        /// <param name="request"></param>
        private ReportToolGetDataResponse GetDataBaseMonthYearReport(GetDataBaseReportRequest request) 
        {
            ReportToolGetDataResponse _response = null;
            // The cast throws if Filters is not a month-year filter. Only SqlException is caught
            // below, so that exception and the factory's sheet-count exception both reach the
            // caller.
            ReportToolMonthYearFilter _monthYearFilter = (ReportToolMonthYearFilter)request.Report.Filters;
            this._sbMessages = new StringBuilder();

            try
            {
                using (DB_TRX _database = new DB_TRX(null))
                {
                    // Subscribing before execution lets PRINT output and low-severity errors from
                    // the procedure accumulate in _sbMessages.
                    _database.SqlTransaction.Connection.InfoMessage += Connection_InfoMessage;

                    using (SqlCommand _command = new SqlCommand())
                    {
                        _command.Connection = _database.SqlTransaction.Connection;
                        _command.Transaction = _database.SqlTransaction;
                        _command.CommandType = CommandType.StoredProcedure;
                        // StoreName is the procedure name, and CommandType.StoredProcedure makes
                        // SQL Server call it directly with named parameters.
                        _command.CommandText = request.Report.StoreName;
                        _command.Parameters.Add("@pMonth", SqlDbType.Int).Value = _monthYearFilter.Month;
                        _command.Parameters.Add("@pYear", SqlDbType.Int).Value = _monthYearFilter.Year;

                        using (SqlDataAdapter _adapter = new SqlDataAdapter(_command))
                        {
                            using (DataSet _ds_results = new DataSet())
                            {
                                _adapter.Fill(_ds_results);
                                // A procedure that returns no result sets becomes a failure
                                // response carrying the collected messages.
                                if (_ds_results.Tables.Count > 0)
                                {
                                    _response = ReportToolGetDataResponseFactory.Create(request, _ds_results);
                                }
                                else
                                {
                                    _response = ReportToolGetDataResponseFactory.Create(this._sbMessages.ToString());
                                }
                            }
                        }
                    }
                }
            }
            catch (SqlException _ex)
            {
                // Database errors become the fixed failure response and are logged; the using
                // blocks have already released the command and the DB_TRX.
                _response = ReportToolGetDataResponseFactory.Create();
                Log.Exception(_ex);      
            }

            return _response;
        }

        /// <summary>
        /// data of the selected filter by date range
        /// </summary>
        /// <param name="request"></param>
        private ReportToolGetDataResponse GetDataBaseFromToDateReport(GetDataBaseReportRequest request)
        {
            ReportToolGetDataResponse _response = null;
            // Same flow as the month-year runner; only the cast and the two date parameters
            // differ.
            ReportToolFromToDateFilter _fromToDate = (ReportToolFromToDateFilter)request.Report.Filters;
            this._sbMessages = new StringBuilder();
            try
            {
                using (DB_TRX _database = new DB_TRX(null))
                {
                    _database.SqlTransaction.Connection.InfoMessage += Connection_InfoMessage;

                    using (SqlCommand _command = new SqlCommand())
                    {
                        _command.Connection = _database.SqlTransaction.Connection;
                        _command.Transaction = _database.SqlTransaction;
                        _command.CommandType = CommandType.StoredProcedure;
                        _command.CommandText = request.Report.StoreName;
                        _command.Parameters.Add("@pFrom", SqlDbType.DateTime).Value = _fromToDate.From;
                        _command.Parameters.Add("@pTo", SqlDbType.DateTime).Value = _fromToDate.To;

                        using (SqlDataAdapter _adapter = new SqlDataAdapter(_command))
                        {
                            using (DataSet _ds_results = new DataSet())
                            {
                                _adapter.Fill(_ds_results);
                                if (_ds_results.Tables.Count > 0)
                                {
                                    _response = ReportToolGetDataResponseFactory.Create(request, _ds_results);
                                }
                                else
                                {
                                    _response = ReportToolGetDataResponseFactory.Create(this._sbMessages.ToString());
                                }
                            }
                        }
                    }
                }
            }
            catch (SqlException _ex)
            {
                _response = ReportToolGetDataResponseFactory.Create();
                Log.Exception(_ex);            
            }

            return _response;
        }

        /// <summary>
        /// data of the selected custom filters
        /// </summary>
        /// <param name="request"></param>
        private ReportToolGetDataResponse GetDataBaseCustomReport(GetDataBaseReportRequest request)
        {
            ReportToolGetDataResponse _response = null;
            // Same flow again, but the parameter list comes ready-made from the custom filter.
            ReportToolCustomFilter _FilterCustom = (ReportToolCustomFilter)request.Report.Filters;
            this._sbMessages = new StringBuilder();

            try
            {
                using (DB_TRX _database = new DB_TRX(null))
                {
                    _database.SqlTransaction.Connection.InfoMessage += Connection_InfoMessage;

                    using (SqlCommand _command = new SqlCommand())
                    {
                        _command.Connection = _database.SqlTransaction.Connection;
                        _command.Transaction = _database.SqlTransaction;
                        _command.CommandType = CommandType.StoredProcedure;
                        _command.CommandText = request.Report.StoreName;
                        // The filter's parameters are added unchanged, so their names, types and
                        // values must already match what the procedure expects.
                        _command.Parameters.AddRange(_FilterCustom.dbParameters);

                        using (SqlDataAdapter _adapter = new SqlDataAdapter(_command))
                        {
                            using (DataSet _ds_results = new DataSet())
                            {
                                _adapter.Fill(_ds_results);
                                if (_ds_results.Tables.Count > 0)
                                {
                                    _response = ReportToolGetDataResponseFactory.Create(request, _ds_results);
                                }
                                else
                                {
                                    _response = ReportToolGetDataResponseFactory.Create(this._sbMessages.ToString());
                                }
                            }
                        }
                    }
                }
            }
            catch (SqlException _ex)
            {
                _response = ReportToolGetDataResponseFactory.Create();
                Log.Exception(_ex);    
            }

            return _response;
        }

        /// <summary>
        /// Obtains the mesages of store procedure
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Connection_InfoMessage(object sender, SqlInfoMessageEventArgs e)
        {
            // Runs on the connection's InfoMessage event and adds each message as one line.
            this._sbMessages.AppendLine(e.Message);
        }        

        #endregion
    }
}
