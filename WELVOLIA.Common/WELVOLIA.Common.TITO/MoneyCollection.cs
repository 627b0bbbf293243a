// MoneyCollection (TITO): the open money collection of a terminal in a cashier session, read from
// MONEY_COLLECTIONS (the columns the MexicoRoute DAO reads), or opened when there is none yet.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common.TITO
{
  public static class MoneyCollection
  {
    //------------------------------------------------------------------------------
    // PURPOSE : The id of the OPEN money collection of a terminal in a cashier session; when there is
    //           none, a new OPEN collection is inserted for them and its id returned.
    //
    // RETURNS : True: MoneyCollectionId found or created. False: database error.
    //
    public static Boolean GetOrCreateTerminalMoneyCollectionId(Int64 CashierSessionId, Int32 TerminalId, out Int64 MoneyCollectionId, SqlTransaction Trx)
    {
      StringBuilder _sb;
      Object _obj;

      MoneyCollectionId = 0;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("SELECT   TOP 1 MC_COLLECTION_ID                    ");
        _sb.AppendLine("  FROM   MONEY_COLLECTIONS                         ");
        _sb.AppendLine(" WHERE   MC_CASHIER_SESSION_ID = @pCashierSessionId ");
        _sb.AppendLine("   AND   MC_TERMINAL_ID        = @pTerminalId       ");
        _sb.AppendLine("   AND   MC_STATUS             = @pStatus           ");
        _sb.AppendLine(" ORDER BY MC_COLLECTION_ID DESC                    ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = CashierSessionId;
          _cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
          _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = (Int32)TITO_MONEY_COLLECTION_STATUS.OPEN;

          _obj = _cmd.ExecuteScalar();
        }

        if (_obj != null && _obj != DBNull.Value)
        {
          MoneyCollectionId = Convert.ToInt64(_obj);

          return true;
        }

        _sb = new StringBuilder();
        _sb.AppendLine("INSERT INTO   MONEY_COLLECTIONS       ");
        _sb.AppendLine("            ( MC_TERMINAL_ID          ");
        _sb.AppendLine("            , MC_CASHIER_SESSION_ID   ");
        _sb.AppendLine("            , MC_DATETIME             ");
        _sb.AppendLine("            , MC_STATUS )             ");
        _sb.AppendLine("     VALUES ( @pTerminalId            ");
        _sb.AppendLine("            , @pCashierSessionId      ");
        _sb.AppendLine("            , GETDATE()               ");
        _sb.AppendLine("            , @pStatus )              ");
        _sb.AppendLine("SET @pMoneyCollectionId = SCOPE_IDENTITY() ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          SqlParameter _param_id;

          _cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
          _cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = CashierSessionId;
          _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = (Int32)TITO_MONEY_COLLECTION_STATUS.OPEN;
          _param_id = _cmd.Parameters.Add("@pMoneyCollectionId", SqlDbType.BigInt);
          _param_id.Direction = ParameterDirection.Output;

          if (_cmd.ExecuteNonQuery() != 1 || _param_id.Value == null || _param_id.Value == DBNull.Value)
          {
            Log.Error(String.Format("MoneyCollection.GetOrCreateTerminalMoneyCollectionId: not inserted. CashierSession={0}, Terminal={1}", CashierSessionId, TerminalId));

            return false;
          }

          MoneyCollectionId = (Int64)_param_id.Value;
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // GetOrCreateTerminalMoneyCollectionId

  } // MoneyCollection
}
