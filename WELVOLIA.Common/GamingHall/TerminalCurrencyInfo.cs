/*
 * Defines a terminal currency (id, name and detail list) and an internal DAO over
 * TERMINAL_CURRENCY and TERMINALS. DB_GetTerminalCurrencyById reads the header row and then calls
 * TerminalCurrencyDetailsInfoDAO for the details of one direction on the same transaction. It
 * makes that call while its own reader is still open. GetTerminalCurrencyIdByTerminalId maps a
 * terminal to its configured currency id, and returns null when none is set or the query fails.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common.GamingHall
{
  public class TerminalCurrencyInfo
  {
    #region "Properties"

    public Int32 Id { get; set; }
    public String Name { get; set; }
    public List<TerminalCurrencyDetailsInfo> TerminalCurrencyDetailsList { get; set; }

    #endregion
  }

  internal class TerminalCurrencyInfoDAO
  {
    #region CONST

    /// <summary>
    /// Number -2 marks a client timeout, which the SqlException handler does not log.
    /// </summary>
    private const Int32 CONNECTION_EXCEPTION_TIME_OUT = -2;

    #endregion

    #region Public methods

    /// <summary>
    /// This will be the common method for obtain TerminalCurrencyInfo
    /// </summary>
    public Boolean DB_GetTerminalCurrencyById(Int32 TerminalCurrencyId, TerminalCashDirection TerminalCashDirection, out TerminalCurrencyInfo TerminalCurrencyInfo, SqlTransaction Trx)
    {
      List<TerminalCurrencyDetailsInfo> _list_terminal_currency_details= null;
      // Null is set first so that a missing row or any exception leaves the caller with null.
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
            TerminalCurrencyDetailsInfoDAO _terminalCurrentDetailsInfoDAO = new TerminalCurrencyDetailsInfoDAO();

            // Only the first row is used. When no row matches, the method returns false and the
            // out value stays null.
            if (_reader.Read())
            {
              TerminalCurrencyInfo = new TerminalCurrencyInfo
              {
                Id = (Int32)_reader["TC_ID"],
                Name = (String)_reader["TC_NAME"]
              };

              // The details result is not checked. If the details query fails, the header is still
              // returned with true and a null TerminalCurrencyDetailsList.
              _terminalCurrentDetailsInfoDAO.DB_GetTerminalCurrencyDetailsList(TerminalCurrencyInfo, TerminalCashDirection, out _list_terminal_currency_details, Trx);

              TerminalCurrencyInfo.TerminalCurrencyDetailsList = _list_terminal_currency_details;

              return true;
            }
          }
        }
      }
      catch (SqlException _ex)
      {
        // TIMEOUT
        if (_ex.Number != CONNECTION_EXCEPTION_TIME_OUT)
        {
          // Timeouts are skipped in this log, just as in the details DAO.
          Log.Warning(" *** Sql Exception: Number: " + _ex.Number + ". " + _ex.Message + " *** Details: \r\n" + _ex.StackTrace + "\r\n");
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    }


    /// <summary>
    /// This will be the common method for obtain the terminal currency identifier
    /// </summary>
    public Int32? GetTerminalCurrencyIdByTerminalId(Int32 TerminalId, SqlTransaction Trx)
    {

      // The value stays unset unless a usable value is found. Every other path falls through to
      // return null.
      Int32? _terminal_currency_id;

      try
      {
        StringBuilder _sb = new StringBuilder();
        _sb.AppendLine("SELECT   TE_TERMINAL_CURRENCY_ID");
        _sb.AppendLine("  FROM   TERMINALS");
        _sb.AppendLine(" WHERE   TE_TERMINAL_ID = @pTerminalId");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;

          Object _obj = _sql_cmd.ExecuteScalar();

          // ExecuteScalar gives null when the terminal has no row and DBNull when the column is
          // NULL, and both lead to null. The unboxing cast expects an int column.
          if (_obj != null && _obj != DBNull.Value)
          {
            _terminal_currency_id = (Int32)_obj;
            return _terminal_currency_id;
          }

        }
      }
      catch (Exception _exp)
      {
        // Unlike DB_GetTerminalCurrencyById, this method logs every exception, timeouts included.
        Log.Exception(_exp);
      }

      return null;
    }

    #endregion
  }
}
