// MoneyCollection (TITO): the money collections of MONEY_COLLECTIONS (the columns the MexicoRoute DAO and the
// cage read): a terminal's open one in a cashier session, read or opened, and a cashier session's own one.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common.TITO
{
  public partial class MoneyCollection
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

        return DB_CreateTerminalMoneyCollection(TerminalId, 0, 0, CashierSessionId, out MoneyCollectionId, Trx);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // GetOrCreateTerminalMoneyCollectionId

    //------------------------------------------------------------------------------
    // PURPOSE : Inserts a new OPEN money collection of a terminal in a cashier session, with the stacker
    //           it collects (none when StackerId is 0: MC_STACKER_ID stays NULL, as the cage reads it).
    //           TransactionId (the terminal's transaction that changed the stacker) has no column of
    //           MONEY_COLLECTIONS in the code's SQL: it is only named in the log of a failure.
    //
    // RETURNS : True: inserted, MoneyCollectionId is its id. False: not inserted or database error.
    //
    public static Boolean DB_CreateTerminalMoneyCollection(Int32 TerminalId, Int64 TransactionId, Int64 StackerId, Int64 CashierSessionId,
                                                           out Int64 MoneyCollectionId, SqlTransaction Trx)
    {
      StringBuilder _sb;
      SqlParameter _param_id;

      MoneyCollectionId = 0;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("INSERT INTO   MONEY_COLLECTIONS       ");
        _sb.AppendLine("            ( MC_TERMINAL_ID          ");
        _sb.AppendLine("            , MC_CASHIER_SESSION_ID   ");
        _sb.AppendLine("            , MC_STACKER_ID           ");
        _sb.AppendLine("            , MC_DATETIME             ");
        _sb.AppendLine("            , MC_STATUS )             ");
        _sb.AppendLine("     VALUES ( @pTerminalId            ");
        _sb.AppendLine("            , @pCashierSessionId      ");
        _sb.AppendLine("            , @pStackerId             ");
        _sb.AppendLine("            , GETDATE()               ");
        _sb.AppendLine("            , @pStatus )              ");
        _sb.AppendLine("SET @pMoneyCollectionId = SCOPE_IDENTITY() ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
          _cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = CashierSessionId;
          _cmd.Parameters.Add("@pStackerId", SqlDbType.BigInt).Value = StackerId == 0 ? (Object)DBNull.Value : StackerId;
          _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = (Int32)TITO_MONEY_COLLECTION_STATUS.OPEN;
          _param_id = _cmd.Parameters.Add("@pMoneyCollectionId", SqlDbType.BigInt);
          _param_id.Direction = ParameterDirection.Output;

          if (_cmd.ExecuteNonQuery() != 1 || _param_id.Value == null || _param_id.Value == DBNull.Value)
          {
            Log.Error(String.Format("MoneyCollection.DB_CreateTerminalMoneyCollection: not inserted. Terminal={0}, Transaction={1}, Stacker={2}, CashierSession={3}",
                                    TerminalId, TransactionId, StackerId, CashierSessionId));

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
    } // DB_CreateTerminalMoneyCollection

    //------------------------------------------------------------------------------
    // PURPOSE : Inserts the OPEN money collection of a cashier session opened on a cashier terminal: the
    //           row the cage reads through MC_CASHIER_ID = CT_CASHIER_ID and MC_CASHIER_SESSION_ID.
    //
    // RETURNS : True: inserted, MoneyCollectionId is its id. False: not inserted or database error.
    //
    public static Boolean DB_CreateCashierMoneyCollection(Int32 CashierTerminalId, Int64 CashierSessionId, out Int64 MoneyCollectionId, SqlTransaction Trx)
    {
      StringBuilder _sb;
      SqlParameter _param_id;

      MoneyCollectionId = 0;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("INSERT INTO   MONEY_COLLECTIONS       ");
        _sb.AppendLine("            ( MC_CASHIER_ID           ");
        _sb.AppendLine("            , MC_CASHIER_SESSION_ID   ");
        _sb.AppendLine("            , MC_DATETIME             ");
        _sb.AppendLine("            , MC_STATUS )             ");
        _sb.AppendLine("     VALUES ( @pCashierId             ");
        _sb.AppendLine("            , @pCashierSessionId      ");
        _sb.AppendLine("            , GETDATE()               ");
        _sb.AppendLine("            , @pStatus )              ");
        _sb.AppendLine("SET @pMoneyCollectionId = SCOPE_IDENTITY() ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pCashierId", SqlDbType.Int).Value = CashierTerminalId;
          _cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = CashierSessionId;
          _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = (Int32)TITO_MONEY_COLLECTION_STATUS.OPEN;
          _param_id = _cmd.Parameters.Add("@pMoneyCollectionId", SqlDbType.BigInt);
          _param_id.Direction = ParameterDirection.Output;

          if (_cmd.ExecuteNonQuery() != 1 || _param_id.Value == null || _param_id.Value == DBNull.Value)
          {
            Log.Error(String.Format("MoneyCollection.DB_CreateCashierMoneyCollection: not inserted. Cashier={0}, CashierSession={1}", CashierTerminalId, CashierSessionId));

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
    } // DB_CreateCashierMoneyCollection

    //------------------------------------------------------------------------------
    // PURPOSE : The money collection of a cashier session (its cashier terminal's row, MC_CASHIER_ID set).
    //
    // RETURNS : True: found, MoneyCollectionId is its id. False: none or database error.
    //
    public static Boolean GetCashierMoneyCollectionId(Int64 CashierSessionId, out Int64 MoneyCollectionId, SqlTransaction Trx)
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
        _sb.AppendLine("   AND   MC_CASHIER_ID IS NOT NULL                 ");
        _sb.AppendLine(" ORDER BY MC_COLLECTION_ID DESC                    ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = CashierSessionId;

          _obj = _cmd.ExecuteScalar();
        }

        if (_obj == null || _obj == DBNull.Value)
        {
          Log.Error(String.Format("MoneyCollection.GetCashierMoneyCollectionId: none for CashierSession={0}", CashierSessionId));

          return false;
        }

        MoneyCollectionId = Convert.ToInt64(_obj);

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // GetCashierMoneyCollectionId

  } // MoneyCollection
}
