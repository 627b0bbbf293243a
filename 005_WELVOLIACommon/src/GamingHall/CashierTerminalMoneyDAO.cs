/*
 * Loads the CASHIER_TERMINAL_MONEY rows of one money collection into a list of
 * CashierTerminalMoneyInfo objects, inside the caller's transaction. The public static entry point
 * only creates the internal DAO and forwards to it, so both return the same out list and Boolean
 * result.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;


namespace WELVOLIA.Common.GamingHall
{
  public static class CashierTerminalMoney
  {
    /// <summary>
    /// Get cashier terminal money list.
    /// </summary>
    /// <param name="MoneyCollectionId"></param>
    /// <param name="CashierTerminalMoneyInfoList"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public static bool GetCashierTerminalMoneyList(Int64 MoneyCollectionId, out List<CashierTerminalMoneyInfo> CashierTerminalMoneyInfoList, SqlTransaction Trx)
    {
      var _cashier_terminal_money = new CashierTerminalMoneyDAO();

      return _cashier_terminal_money.DB_GetCashierTerminalMoneyList(MoneyCollectionId, out CashierTerminalMoneyInfoList, Trx);
    }
  }

  public class CashierTerminalMoneyInfo
  {
    public Int64 SessionId { get; set; }
    public Int32 TerminaId { get; set; }
    public Decimal Denomination { get; set; }
    public Int32 Quantity { get; set; }
    public Int64 MoneyCollectionId { get; set; }
  }

  internal class CashierTerminalMoneyDAO
  {
    /// <summary>
    /// SQL error number for which DB_GetCashierTerminalMoneyList returns false without writing a
    /// log entry.
    /// </summary>
    private const Int32 CONNECTION_EXCEPTION_TIME_OUT = -2;

    /// <summary>
    /// Get CashierTerminalMoney List
    /// </summary>
    /// <param name="MoneyCollectionId"></param>
    /// <param name="CashierTerminalMoneyInfoList"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public Boolean DB_GetCashierTerminalMoneyList(Int64 MoneyCollectionId, out List<CashierTerminalMoneyInfo> CashierTerminalMoneyInfoList, SqlTransaction Trx)
    {
      // Assigned before the try, so the out list is never null. After a failure it holds whatever
      // rows were read before the error, possibly none.
      CashierTerminalMoneyInfoList = new List<CashierTerminalMoneyInfo>();

      try
      {
        StringBuilder _sql_sb = new StringBuilder();
        _sql_sb.AppendLine("SELECT		CTM_SESSION_ID                                                     ");
        _sql_sb.AppendLine("			  , CTM_TERMINAL_ID                                                    ");
        _sql_sb.AppendLine("			  , CTM_DENOMINATION                                                   ");
        _sql_sb.AppendLine("			  , CTM_QUANTITY                                                       ");
        _sql_sb.AppendLine("			  , CTM_MONEY_COLLECTION_ID                                            ");
        // The index hint makes the server read through IX_ctm_money_collection_id; the query fails
        // if that index does not exist.
        _sql_sb.AppendLine("  FROM		CASHIER_TERMINAL_MONEY    WITH(INDEX(IX_ctm_money_collection_id))  ");
        _sql_sb.AppendLine(" WHERE		CTM_MONEY_COLLECTION_ID = @pMoneyCollectionId                      ");

        using (SqlCommand _sql_command = new SqlCommand(_sql_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_command.Parameters.Add("@pMoneyCollectionId", SqlDbType.BigInt).Value = MoneyCollectionId;

          using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
          {
            while (_sql_reader.Read())
            {
              // Columns are read by position and cast directly, so they must come back as bigint,
              // int, decimal, int and bigint, and never NULL. Anything else throws
              // InvalidCastException, which is logged and becomes false.
              CashierTerminalMoneyInfo _cashier_terminal_temp = new CashierTerminalMoneyInfo
                                                                 {
                                                                   SessionId = (Int64)_sql_reader[0],
                                                                   TerminaId = (Int32)_sql_reader[1],
                                                                   Denomination = (Decimal)_sql_reader[2],
                                                                   Quantity = (Int32)_sql_reader[3],
                                                                   MoneyCollectionId = (Int64)_sql_reader[4]
                                                                 };

              CashierTerminalMoneyInfoList.Add(_cashier_terminal_temp);
            }

            // An empty result still returns true, with an empty list.
            return true;
          }
        }
      }
      catch (SqlException _ex)
      {
        if (_ex.Number != CONNECTION_EXCEPTION_TIME_OUT)
        {
          Log.Warning(" *** Sql Exception: Number: " + _ex.Number + ". " + _ex.Message + " *** Details: \r\n" + _ex.StackTrace + "\r\n");
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DB_GetCashierTerminalMoneyList

  }
}
