/*
 * Reads the TERMINAL_CURRENCY_DETAILS rows for one terminal currency and one cash direction, using
 * the caller's transaction and its connection. Each row becomes a TerminalCurrencyDetailsInfo
 * stamped with the caller's currency id. The list is handed out only after the whole reader has
 * been read, so partial results never escape. Errors are logged and reported as false, not thrown.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Collections.Generic;

namespace WELVOLIA.Common
{
  class TerminalCurrencyDetailsInfoDAO
  {
    /// <summary>
    /// A SqlException with this number is swallowed without a log entry in the catch below.
    /// </summary>
    private const Int32 CONNECTION_EXCEPTION_TIME_OUT = -2;  // http://technet.microsoft.com/en-us/library/cc645600.aspx 

    /// <summary>
    /// Get the details (table TERMINAL_CURRENCY_DETAILS) of a terminal currency for the given direction
    /// </summary>
    /// <param name="TerminalCurrencyInfo"></param>
    /// <param name="TerminalCashDirection"></param>
    /// <param name="TerminalCurrencyDetailInfoList"></param>
    /// <param name="Trx"></param>
    /// <returns>True or False if found</returns>
    public Boolean DB_GetTerminalCurrencyDetailsList(TerminalCurrencyInfo TerminalCurrencyInfo, TerminalCashDirection TerminalCashDirection, out List<TerminalCurrencyDetailsInfo> TerminalCurrencyDetailInfoList, SqlTransaction Trx)
    {
      // Set to null first, so every failure path leaves the out list null. Success with no
      // matching rows gives an empty list.
      TerminalCurrencyDetailInfoList = null;

      List<TerminalCurrencyDetailsInfo> _terminal_curremcy_details_info_list = new List<TerminalCurrencyDetailsInfo>();

      try
      {

        StringBuilder _sb = new StringBuilder();

        _sb.AppendLine("SELECT   TCD_ISO_CODE");
        _sb.AppendLine("       , TCD_DENOMINATION");
        _sb.AppendLine("       , TCD_CURRENCY_TYPE");
        _sb.AppendLine("       , TCD_DIRECTION");
        _sb.AppendLine("  FROM   TERMINAL_CURRENCY_DETAILS");
        _sb.AppendLine(" WHERE   TCD_TERMNAL_CURRENCY_ID = @pTerminalCurrencyId");
        _sb.AppendLine("         AND  TCD_DIRECTION = @pDirection");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          // A null TerminalCurrencyInfo throws here, inside the try, and ends as a logged false.
          _sql_cmd.Parameters.Add("@pTerminalCurrencyId", SqlDbType.Int).Value = TerminalCurrencyInfo.Id;

          _sql_cmd.Parameters.Add("@pDirection", SqlDbType.Int).Value = (int)TerminalCashDirection;

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {

            while (_reader.Read())
            {
              // Columns are read by position and cast directly, so a NULL or a differently typed
              // column throws, and the whole call returns false.
              TerminalCurrencyDetailsInfo _terminal_currency_details_info = new TerminalCurrencyDetailsInfo() { TerminalCurrencyId = TerminalCurrencyInfo.Id, IsoCode = (string)_reader[0], Denomination = (decimal)_reader[1], CurrencyType = (CageCurrencyType)_reader[2], TerminalCashDirection = (TerminalCashDirection)_reader[3] };
              _terminal_curremcy_details_info_list.Add(_terminal_currency_details_info);
            }

            TerminalCurrencyDetailInfoList = _terminal_curremcy_details_info_list;
            return true;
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

      return false;
    }
  }
}
