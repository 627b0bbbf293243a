/*
 * Runs a report's stored procedure with parameters chosen by the report's filter type. It then
 * turns the returned result sets into a response through ReportToolGetDataResponseFactory.
 * Month/year and date-range filters bind two fixed parameters each, while custom filters pass
 * their own parameter array. Informational messages raised by the procedure are collected in a
 * per-instance builder and become the response message when no result set comes back. A
 * SqlException yields the generic error response; other exceptions are not caught here.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Database;
using Bralavia.Logger;
using WELVOLIA.Common.GenericReport.Factories;
using WELVOLIA.Common.Utilities;

namespace WELVOLIA.Common.GenericReport
{
  /// <summary>
  /// This service allows to get the Geniric Report 
  /// </summary>
  public class ReportToolGetDataService : IReportToolGetDataService
  {
    /// <summary>
    /// Shared instance state: each query method replaces the builder before running, and
    /// Connection_InfoMessage appends to whichever builder is current. Overlapping calls on one
    /// instance would therefore mix their messages.
    /// </summary>
    private StringBuilder _sbMessages;

    /// <summary>
    /// This method allows to obtain information from the database
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    public ReportToolGetDataResponse GetDataBaseReport(GetDataBaseReportRequest request)
    {
      ReportToolGetDataResponse response = null;
      // The filter type selects the query method. An unrecognized type leaves response null, and
      // the caller receives that null as is.
      switch (request.Report.Filters.FilterType)
      {
        case ReportToolFilterType.MonthYear:
          response = GetDataBaseMonthYearReport(request);
          break;
        case ReportToolFilterType.FromToDate:
          response = GetDataBaseFromToDateReport(request);
          break;
        case ReportToolFilterType.CustomFilters:
          response = GetDataBaseCustomReport(request);
          break;
        default:
          break;
      }
      return response;
    }

    /// <summary>
    /// This method allows to create a PDF
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    public bool IsCreatePDF(CreatePDFRequest request)
    {
      return ToolPDF.Create(request);
    }


    #region "Private methods"

    /// <summary>
    /// This method allows to obtain information from the database.
    /// For filters: year and month.
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    private ReportToolGetDataResponse GetDataBaseMonthYearReport(GetDataBaseReportRequest request)
    {
      ReportToolGetDataResponse response = null;
      // The cast requires Filters to be a ReportToolMonthYearFilter. A mismatched FilterType
      // raises InvalidCastException, which the SqlException handler does not catch.
      ReportToolMonthYearFilter dbFilter = (ReportToolMonthYearFilter)request.Report.Filters;

      _sbMessages = new StringBuilder();

      try
      {
        using (DB_TRX m_db_trx = new DB_TRX())
        {
          // Subscribed before execution so that PRINT and low-severity messages from the procedure
          // reach _sbMessages.
          m_db_trx.SqlTransaction.Connection.InfoMessage += Connection_InfoMessage;
          using (SqlCommand sqlCommand = new SqlCommand())
          {
            sqlCommand.Connection = m_db_trx.SqlTransaction.Connection;
            sqlCommand.Transaction = m_db_trx.SqlTransaction;
            sqlCommand.CommandType = System.Data.CommandType.StoredProcedure;
            sqlCommand.CommandText = request.Report.StoreName;
            // The timeout is 600 seconds here and 900 for date ranges. The custom-filter path sets
            // none and keeps the SqlCommand default of 30.
            sqlCommand.CommandTimeout = 600;
            sqlCommand.Parameters.Add("@pMonth", SqlDbType.Int).Value = dbFilter.Month ;
            sqlCommand.Parameters.Add("@pYear", SqlDbType.Int).Value = dbFilter.Year;

            using (SqlDataAdapter sqlda = new SqlDataAdapter(sqlCommand))
            {
              using (DataSet dts = new DataSet())
              {
                // Fill adds one DataTable per result set. Zero tables means the procedure returned
                // no result set, and the collected messages are reported instead.
                sqlda.Fill(dts);
                if (dts.Tables.Count > 0)
                {
                  // The factory throws IndexOutOfRangeException when the table count differs from
                  // the configured sheet count, and that exception propagates out of this method.
                  response = ReportToolGetDataResponseFactory.Create(request, dts);
                }
                else
                {
                  response = ReportToolGetDataResponseFactory.Create(_sbMessages.ToString());
                }

              }
            }
          }
        }
      }
      catch(SqlException ex)
      {
        // Any SqlException, including a command timeout, produces the fixed error response.
        response = ReportToolGetDataResponseFactory.Create();
        Log.Exception(ex);
      }

      return response;
    }

    /// <summary>
    /// This method allows to obtain information from the database.
    /// For filters: From Date and To Date
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    private ReportToolGetDataResponse GetDataBaseFromToDateReport(GetDataBaseReportRequest request)
    {
      ReportToolGetDataResponse response = null;
      ReportToolFromToDateFilter dbFilter = (ReportToolFromToDateFilter)request.Report.Filters;

      _sbMessages = new StringBuilder();

      try
      {
        using (DB_TRX m_db_trx = new DB_TRX())
        {
          m_db_trx.SqlTransaction.Connection.InfoMessage += Connection_InfoMessage;
          using (SqlCommand sqlCommand = new SqlCommand())
          {
            sqlCommand.Connection = m_db_trx.SqlTransaction.Connection;
            sqlCommand.Transaction = m_db_trx.SqlTransaction;
            sqlCommand.CommandType = CommandType.StoredProcedure;
            sqlCommand.CommandText = request.Report.StoreName;
            sqlCommand.CommandTimeout = 900;
            sqlCommand.Parameters.Add("@pFrom", SqlDbType.DateTime).Value = dbFilter.From;
            sqlCommand.Parameters.Add("@pTo", SqlDbType.DateTime).Value = dbFilter.To;

            using (SqlDataAdapter sqlda = new SqlDataAdapter(sqlCommand))
            {
              using (DataSet dts = new DataSet())
              {
                sqlda.Fill(dts);
                if (dts.Tables.Count > 0)
                {
                  response = ReportToolGetDataResponseFactory.Create(request, dts);
                }
                else
                {
                  response = ReportToolGetDataResponseFactory.Create(_sbMessages.ToString());
                }

              }
            }
          }
        }
      }
      catch (SqlException ex)
      {
        response = ReportToolGetDataResponseFactory.Create();
        Log.Exception(ex);
      }



      return response;
    }

    /// <summary>
    /// This method allows to obtain information from the database.
    /// For filters: custom filters.
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    private ReportToolGetDataResponse GetDataBaseCustomReport(GetDataBaseReportRequest request)
    {
      ReportToolGetDataResponse response = null;
      ReportToolCustomFilter dbFilter = (ReportToolCustomFilter)request.Report.Filters;

      _sbMessages = new StringBuilder();

      try
      {
        using (DB_TRX m_db_trx = new DB_TRX())
        {
          m_db_trx.SqlTransaction.Connection.InfoMessage += Connection_InfoMessage;
          using (SqlCommand sqlCommand = new SqlCommand())
          {
            sqlCommand.Connection = m_db_trx.SqlTransaction.Connection;
            sqlCommand.Transaction = m_db_trx.SqlTransaction;
            sqlCommand.CommandType = CommandType.StoredProcedure;
            sqlCommand.CommandText = request.Report.StoreName;
            // The filter's own SqlParameter objects are attached, so their names and types must
            // match what the procedure expects.
            sqlCommand.Parameters.AddRange(dbFilter.dbParameters);

            using (SqlDataAdapter sqlda = new SqlDataAdapter(sqlCommand))
            {
              using (DataSet dts = new DataSet())
              {
                sqlda.Fill(dts);
                if (dts.Tables.Count > 0)
                {
                  response = ReportToolGetDataResponseFactory.Create(request, dts);
                }
                else
                {
                  response = ReportToolGetDataResponseFactory.Create(_sbMessages.ToString());
                }

              }
            }
          }
        }
      }
      catch (SqlException ex)
      {
        response = ReportToolGetDataResponseFactory.Create();
        Log.Exception(ex);
      }
      return response;
    }

    /// <summary>
    ///  This method allows to read messages the stored procedure 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Connection_InfoMessage(object sender, SqlInfoMessageEventArgs e)
    {
      // Each message is appended on its own line; for example, two PRINT statements give a
      // two-line error message.
      _sbMessages.AppendLine(e.Message);
    }
    #endregion
  }
}
