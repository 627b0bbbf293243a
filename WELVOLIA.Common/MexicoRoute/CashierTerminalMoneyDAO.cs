/*
 * Reads the CASHIER_TERMINAL_MONEY rows of one money collection into CashierTerminalMoneyInfo
 * objects inside the caller's transaction. The query forces the index on the collection id, and
 * each row is copied by column position. The list is returned through an out parameter, together
 * with a flag that is true only when the read finished.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using Bralavia.Logger;

namespace WELVOLIA.Common.MexicoRoute
{
  class CashierTerminalMoneyDAO
  {
    #region CONSTANTS
    /// <summary>
    /// SQL Server's error number for a client timeout; such errors return false without a log
    /// entry.
    /// </summary>
    private const Int32 CONNECTION_EXCEPTION_TIME_OUT = -2;

    #endregion
    #region DB_QUERIES

    /// <summary>
    /// Gets the list of CashierTerminalMoneys by MoneyCollectionId
    /// </summary>
    /// <param name="MoneyCollectionId"></param>
    /// <param name="CashierTerminalMoneyInfoList"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public Boolean DB_GetCashierTerminalMoneyList(Int64 MoneyCollectionId, out List<CashierTerminalMoneyInfo> CashierTerminalMoneyInfoList, SqlTransaction Trx)
    {
      // The list is created before the query, so callers always receive a non-null list. After a
      // failure it holds whatever rows were read before the error.
      CashierTerminalMoneyInfoList = new List<CashierTerminalMoneyInfo>();
      try
      {
        StringBuilder _sb = new StringBuilder();

        _sb.AppendLine("SELECT\t\tCTM_SESSION_ID                                                     ");
        _sb.AppendLine("\t\t\t  , CTM_TERMINAL_ID                                                    ");
        _sb.AppendLine("\t\t\t  , CTM_DENOMINATION                                                   ");
        _sb.AppendLine("\t\t\t  , CTM_QUANTITY                                                       ");
        _sb.AppendLine("\t\t\t  , CTM_MONEY_COLLECTION_ID                                            ");
        _sb.AppendLine("  FROM\t\tCASHIER_TERMINAL_MONEY    WITH(INDEX(IX_ctm_money_collection_id))  ");
        _sb.AppendLine(" WHERE\t\tCTM_MONEY_COLLECTION_ID = @pMoneyCollectionId                      ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pMoneyCollectionId", SqlDbType.BigInt).Value = MoneyCollectionId;

          using (SqlDataReader _rdr = _sql_cmd.ExecuteReader())
          {
            while (_rdr.Read())
            {
              CashierTerminalMoneyInfo _cashier_terminal_money = new CashierTerminalMoneyInfo();

              // Values are read by position and must be non-NULL and of exactly these types. A
              // NULL or any other type throws, and the generic catch logs it before the method
              // returns false.
              _cashier_terminal_money.SessionId = (Int64)_rdr[0];
              _cashier_terminal_money.TerminaId = (Int32)_rdr[1];
              _cashier_terminal_money.Denomination = (Decimal)_rdr[2];
              _cashier_terminal_money.Quantity = (Int32)_rdr[3];
              _cashier_terminal_money.MoneyCollectionId = (Int64)_rdr[4];

              CashierTerminalMoneyInfoList.Add(_cashier_terminal_money);
            }

            return true;
          }
        }
      }

      catch (SqlException _sql_ex)
      {
        //  Timeout
        if (_sql_ex.Number != CONNECTION_EXCEPTION_TIME_OUT)
        {
          Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number + ". " + _sql_ex.Message.ToString() + " *** Details: \r\n" + _sql_ex.StackTrace + "\r\n");
        }
      }

      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      // Reached only after an exception.
      return false;

    }


    #endregion
  }
}
