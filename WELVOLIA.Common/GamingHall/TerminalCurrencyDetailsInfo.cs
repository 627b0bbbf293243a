/*
 * Defines the detail row of a terminal currency (ISO code, denomination, currency type and cash
 * direction) and an internal DAO that loads those rows from TERMINAL_CURRENCY_DETAILS. The DAO
 * filters by currency id and direction, maps each row into a new info object, and hands the list
 * back through an out parameter. On error it returns false and leaves the list null. It logs every
 * SQL error except timeouts, and logs all other exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Enums;
using Bralavia.Logger;

namespace WELVOLIA.Common.GamingHall
{
  public class TerminalCurrencyDetailsInfo
  {
    #region Properties
    public Int32 TerminalCurrencyId { get; set; }
    public String IsoCode { get; set; }
    public Decimal Denomination { get; set; }
    public CageCurrencyType CurrencyType { get; set; }
    public TerminalCashDirection TerminalCashDirection { get; set; }

    #endregion
  }

  internal class TerminalCurrencyDetailsInfoDAO
  {
    #region Const

    /// <summary>
    /// SqlClient reports a client timeout as SqlException number -2. Errors with that number are
    /// not logged.
    /// </summary>
    private const Int32 CONNECTION_EXCEPTION_TIME_OUT = -2;

    #endregion

    #region Public methods

    /// <summary>
    /// This will be the common method for obtain the list of terminal currency detail info
    /// </summary>
    public Boolean DB_GetTerminalCurrencyDetailsList(TerminalCurrencyInfo TerminalCurrencyInfo, TerminalCashDirection TerminalCashDirection, out List<TerminalCurrencyDetailsInfo> TerminalCurrencyDetailInfoList, SqlTransaction Trx)
    {
      // The out list is set to null first so that every failure path returns null. The filled list
      // is assigned only after all rows are read, so a partly read list is never exposed.
      TerminalCurrencyDetailInfoList = null;
      List<TerminalCurrencyDetailsInfo> _terminalCurrencydetailInfoList = new List<TerminalCurrencyDetailsInfo>();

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
          // Only Id is read from the passed TerminalCurrencyInfo, so it must not be null.
          _sql_cmd.Parameters.Add("@pTerminalCurrencyId", SqlDbType.Int).Value = TerminalCurrencyInfo.Id;
          _sql_cmd.Parameters.Add("@pDirection", SqlDbType.Int).Value = TerminalCashDirection;

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              // The casts are direct, so a NULL column or a different column type throws. That
              // exception is caught below and the method returns false. TerminalCurrencyId is
              // copied from the argument, not read from the row.
              TerminalCurrencyDetailsInfo _terminalCurrencyDetailInfo = new TerminalCurrencyDetailsInfo
              {
                TerminalCurrencyId = TerminalCurrencyInfo.Id,
                IsoCode = (String)_reader["TCD_ISO_CODE"],
                Denomination = (Decimal)_reader["TCD_DENOMINATION"],
                CurrencyType = (CageCurrencyType)_reader["TCD_CURRENCY_TYPE"],
                TerminalCashDirection = (TerminalCashDirection)_reader["TCD_DIRECTION"],
              };

              _terminalCurrencydetailInfoList.Add(_terminalCurrencyDetailInfo);
            }
            // When no rows match, the caller gets an empty list and true.
            TerminalCurrencyDetailInfoList = _terminalCurrencydetailInfoList;
            return true;
          }
        }
      }
      catch (SqlException _ex)
      {
        // TIMEOUT
        if (_ex.Number != CONNECTION_EXCEPTION_TIME_OUT)
        {
          // The log includes the error number, the message and the stack trace.
          Log.Warning(" *** Sql Exception: Number: " + _ex.Number + ". " + _ex.Message + " *** Details: \r\n" + _ex.StackTrace + "\r\n");
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    #endregion
  }
}
