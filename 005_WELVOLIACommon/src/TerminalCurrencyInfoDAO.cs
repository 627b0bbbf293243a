/*
 * Looks up terminal currency data inside the caller's transaction. It reads a currency header from
 * TERMINAL_CURRENCY and completes it with that currency's details for one cash direction through
 * TerminalCurrencyDetailsInfoDAO, on the same transaction. It also reads a terminal's currency id
 * from TERMINALS. Both methods catch their exceptions, log them, and report failure as false or
 * null.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Collections.Generic;

namespace WELVOLIA.Common
{
  class TerminalCurrencyInfoDAO
  {
    private const Int32 CONNECTION_EXCEPTION_TIME_OUT = -2;  // http://technet.microsoft.com/en-us/library/cc645600.aspx

    /// <summary>
    /// Get all terminal currency (table TERMINAL_CURRENCY) by id
    /// </summary>
    /// <param name="TerminalCurrencyId"></param>
    /// <param name="TerminalCashDirection"></param>
    /// <param name="TerminalCurrencyInfo"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public Boolean DB_GetTerminalCurrencyById(int TerminalCurrencyId, TerminalCashDirection TerminalCashDirection, out TerminalCurrencyInfo TerminalCurrencyInfo, SqlTransaction Trx)
    {
      List<TerminalCurrencyDetailsInfo> _terminal_currency_details_info_list;

      // Stays null unless a TERMINAL_CURRENCY row is found. The direction argument only filters
      // the detail rows.
      TerminalCurrencyInfo = null;

      try
      {

        StringBuilder _sb = new StringBuilder();


        _sb.AppendLine("SELECT   TC_ID");
        _sb.AppendLine("       , TC_NAME");
        _sb.AppendLine("  FROM   TERMINAL_CURRENCY");
        _sb.AppendLine(" WHERE   TC_ID = @pTerminalCurrencyId");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pTerminalCurrencyId", SqlDbType.Int).Value = TerminalCurrencyId;
          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            TerminalCurrencyDetailsInfoDAO _terminal_currency_details_info = new TerminalCurrencyDetailsInfoDAO();

            if (_reader.Read())
            {
              TerminalCurrencyInfo = new TerminalCurrencyInfo() {Id = (int)_reader[0], Name = (string)_reader[1]};

              // The detail call's own result is ignored. If that call fails, the header is still
              // returned with true and a null TerminalCurrencyDetailsList.
              _terminal_currency_details_info.DB_GetTerminalCurrencyDetailsList(TerminalCurrencyInfo, TerminalCashDirection, out _terminal_currency_details_info_list, Trx);

              TerminalCurrencyInfo.TerminalCurrencyDetailsList = _terminal_currency_details_info_list;

              return true;
            }
          }
        }
      }
      catch (SqlException _ex)
      {
        if (_ex.Number != CONNECTION_EXCEPTION_TIME_OUT)
        {
          Log.Warning(" *** Sql Exception: Number: " + _ex.Number.ToString() + ". "
            + _ex.Message.ToString() + " *** Details: \r\n" + _ex.StackTrace + "\r\n");
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      // Reached when no row matches the id or when an exception was caught.
      return false;
    }

    /// <summary>
    /// Get Terminal currency Id (table TERMINALS) by terminal id
    /// </summary>
    /// <param name="TerminalId"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public Int32? GetTerminalCurrencyIdByTerminalId(int TerminalId, SqlTransaction Trx)
    {
      try
      {
        StringBuilder _sql_txt;
        Object _result;

        _sql_txt = new StringBuilder();

        _sql_txt.AppendLine("SELECT   TE_TERMINAL_CURRENCY_ID");
        _sql_txt.AppendLine("  FROM   TERMINALS");
        _sql_txt.AppendLine(" WHERE   TE_TERMINAL_ID = @pTerminalId");

        using (SqlCommand _sql_cmd = new SqlCommand(_sql_txt.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
          // ExecuteScalar returns null when the terminal does not exist, and DBNull.Value when its
          // currency column is NULL. The unboxing cast below rejects DBNull, so that case is
          // logged by the catch and also ends as null.
          _result = _sql_cmd.ExecuteScalar();

          if (_result != null)
            return (Int32?)_result;
        }
      }
      catch (Exception ex)
      {
        // Unlike DB_GetTerminalCurrencyById, this catch logs every exception, timeouts included.
        Log.Exception(ex);
      }

      return null;
    }
  }
}
