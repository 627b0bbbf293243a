// -----------------------------------------------------------------------
// 
// MODULE NAME:   PinPadTransactions.cs
// 
// DESCRIPTION:  List to manage pin-pad transactions
// 
//-------------------------------------------------------------------------

using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common;
using Bralavia.Database;
using Bralavia.Logger;
using static WELVOLIA.Common.CommonGeneralParams.PinPad_Configuration;
using static WELVOLIA.Common.PinPad.PinPadCommon;

namespace WELVOLIA.Common.PinPad
{
  public partial class PinPadTransactions : MetaTransaction
  {
    #region " Constructor "

    public PinPadTransactions()
    {
      this.Id = -1;
      this.Transaction = String.Empty;
      this.CardNumber = String.Empty;
      this.CardHolder = String.Empty;
      this.ErrorMessage = String.Empty;
    } //Constructor

    #endregion

    /// <summary>
    /// Saves this object as an upsert in one SQL batch inside the caller's transaction. It returns
    /// true only when the batch reports exactly one affected row and the output id comes back, and
    /// Id then holds the row key. On an exception it logs the Transaction value and returns false,
    /// and Id keeps its old value. Both branches write PT_CREATED and PT_LAST_MODIFIED from
    /// WGDB.Now at the moment of the call, so an update also replaces the stored creation time.
    /// </summary>
    public Boolean DB_Insert(SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _str_bld;
        _str_bld = new StringBuilder();
        // The existence check on @pOldId picks the branch. With no row, a new row is inserted and
        // its identity is returned; with a row, that row is overwritten column by column and keeps
        // its key. Example: a fresh object with Id -1 inserts and gets, say, 57 back; saving the
        // same object again sends 57 and takes the UPDATE branch.
        _str_bld.AppendLine("IF NOT EXISTS (SELECT PT_ID  FROM PINPAD_TRANSACTIONS WHERE PT_ID = @pOldId)  ");
        _str_bld.AppendLine("  BEGIN                                                                                               ");
        _str_bld.AppendLine("  INSERT INTO  PINPAD_TRANSACTIONS                                                                    ");
        _str_bld.AppendLine("             ( PT_TRANSACTION                                                                         ");
        _str_bld.AppendLine("             , PT_USER_ID                                                                             ");
        _str_bld.AppendLine("             , PT_ACCOUNT_ID                                                                          ");
        _str_bld.AppendLine("             , PT_CREATED                                                                             ");
        _str_bld.AppendLine("             , PT_BANK_NAME                                                                           ");
        _str_bld.AppendLine("             , PT_CARD_NUMBER                                                                         ");
        _str_bld.AppendLine("             , PT_CARD_TYPE                                                                           ");
        _str_bld.AppendLine("             , PT_CARD_ISO_CODE                                                                       ");
        _str_bld.AppendLine("             , PT_CARD_HOLDER                                                                         ");
        _str_bld.AppendLine("             , PT_TRANSACTION_AMOUNT                                                                  ");
        _str_bld.AppendLine("             , PT_COMMISSION_AMOUNT                                                                   ");
        _str_bld.AppendLine("             , PT_TOTAL_AMOUNT                                                                        ");
        _str_bld.AppendLine("             , PT_STATUS                                                                              ");
        _str_bld.AppendLine("             , PT_ERROR_MESSAGE                                                                       ");
        _str_bld.AppendLine("             , PT_CONTROL_NUMBER                                                                      ");
        _str_bld.AppendLine("             , PT_REFERENCE                                                                           ");
        _str_bld.AppendLine("             , PT_RETRY                                                                               ");
        _str_bld.AppendLine("             , PT_OPERATION_ID                                                                        ");
        _str_bld.AppendLine("             , PT_MERCHANT_ID                                                                         ");
        _str_bld.AppendLine("             , PT_AUTH_CODE                                                                           ");
        _str_bld.AppendLine("             , PT_COLLECTED                                                                           ");
        _str_bld.AppendLine("             , PT_CASHIER_NAME                                                                        ");
        _str_bld.AppendLine("             , PT_PINPAD_ID                                                                           ");
        _str_bld.AppendLine("             , PT_LAST_MODIFIED )                                                                     ");
        _str_bld.AppendLine("      VALUES                                                                                          ");
        _str_bld.AppendLine("             ( @pTransaction                                                                          ");
        _str_bld.AppendLine("             , @pUserId                                                                               ");
        _str_bld.AppendLine("             , @pAccountId                                                                            ");
        _str_bld.AppendLine("             , @pCreated                                                                              ");
        _str_bld.AppendLine("             , @pBankName                                                                             ");
        _str_bld.AppendLine("             , @pCardNumber                                                                           ");
        _str_bld.AppendLine("             , @pCardType                                                                             ");
        _str_bld.AppendLine("             , @pCardIsoCode                                                                          ");
        _str_bld.AppendLine("             , @pCardHolder                                                                           ");
        _str_bld.AppendLine("             , @pTransactionAmount                                                                    ");
        _str_bld.AppendLine("             , @pCommissionAmount                                                                     ");
        _str_bld.AppendLine("             , @pTotalAmount                                                                          ");
        _str_bld.AppendLine("             , @pStatus                                                                               ");
        _str_bld.AppendLine("             , @pErrorMessage                                                                         ");
        _str_bld.AppendLine("             , @pControlNumber                                                                        ");
        _str_bld.AppendLine("             , @pReference                                                                            ");
        _str_bld.AppendLine("             , @pRetry                                                                                ");
        _str_bld.AppendLine("             , @pOperationId                                                                          ");
        _str_bld.AppendLine("             , @pMerchantId                                                                           ");
        _str_bld.AppendLine("             , @pAuthCode                                                                             ");
        _str_bld.AppendLine("             , @pCollected                                                                            ");
        _str_bld.AppendLine("             , @pCashierName                                                                          ");
        _str_bld.AppendLine("             , @pPinPadId                                                                             ");
        _str_bld.AppendLine("             , @pLastModified )                                                                       ");
        // SCOPE_IDENTITY returns the identity produced in this batch's own scope, so identities
        // created by triggers on other tables do not leak into @pId.
        _str_bld.AppendLine("   SET  @pId = SCOPE_IDENTITY()                                                                       ");
        _str_bld.AppendLine("   END                                                                                                ");
        _str_bld.AppendLine("ELSE                                                                                                  ");
        _str_bld.AppendLine("  BEGIN                                                                                               ");
        _str_bld.AppendLine("    UPDATE pinpad_transactions                                                                        ");
        _str_bld.AppendLine("     SET       PT_TRANSACTION          = @pTransaction                                                ");
        _str_bld.AppendLine("             , PT_USER_ID              = @pUserId                                                     ");
        _str_bld.AppendLine("             , PT_ACCOUNT_ID           = @pAccountId                                                  ");
        _str_bld.AppendLine("             , PT_CREATED              = @pCreated                                                    ");
        _str_bld.AppendLine("             , PT_BANK_NAME            = @pBankName                                                   ");
        _str_bld.AppendLine("             , PT_CARD_NUMBER          = @pCardNumber                                                 ");
        _str_bld.AppendLine("             , PT_CARD_TYPE            = @pCardType                                                   ");
        _str_bld.AppendLine("             , PT_CARD_ISO_CODE        = @pCardIsoCode                                                ");
        _str_bld.AppendLine("             , PT_CARD_HOLDER          = @pCardHolder                                                 ");
        _str_bld.AppendLine("             , PT_TRANSACTION_AMOUNT   = @pTransactionAmount                                          ");
        _str_bld.AppendLine("             , PT_COMMISSION_AMOUNT    = @pCommissionAmount                                           ");
        _str_bld.AppendLine("             , PT_TOTAL_AMOUNT         = @pTotalAmount                                                ");
        _str_bld.AppendLine("             , PT_STATUS               = @pStatus                                                     ");
        _str_bld.AppendLine("             , PT_ERROR_MESSAGE        = @pErrorMessage                                               ");
        _str_bld.AppendLine("             , PT_CONTROL_NUMBER       = @pControlNumber                                              ");
        _str_bld.AppendLine("             , PT_REFERENCE            = @pReference                                                  ");
        _str_bld.AppendLine("             , PT_RETRY                = @pRetry                                                      ");
        _str_bld.AppendLine("             , PT_OPERATION_ID         = @pOperationId                                                ");
        _str_bld.AppendLine("             , PT_MERCHANT_ID          = @pMerchantId                                                 ");
        _str_bld.AppendLine("             , PT_AUTH_CODE            = @pAuthCode                                                   ");
        _str_bld.AppendLine("             , PT_COLLECTED            = @pCollected                                                  ");
        _str_bld.AppendLine("             , PT_CASHIER_NAME         = @pCashierName                                                ");
        _str_bld.AppendLine("             , PT_PINPAD_ID            = @pPinPadId                                                   ");
        _str_bld.AppendLine("             , PT_LAST_MODIFIED        = @pLastModified                                               ");
        _str_bld.AppendLine("        WHERE  PT_ID = @pOldId                                                                        ");
        // Echoing the old key fills the output parameter in both branches, so the C# side reads Id
        // the same way after an insert or an update.
        _str_bld.AppendLine("   SET  @pId = @pOldId                                                                                ");
        _str_bld.AppendLine("  END                                                                                                 ");

        SqlParameter _sql_prm_last_id;

        // The command runs on the caller's connection and transaction. Commit or rollback of the
        // upsert stays with the caller.
        using (SqlCommand _sql_cmd = new SqlCommand(_str_bld.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pTransaction", SqlDbType.NVarChar, 50).Value = this.Transaction;
          _sql_cmd.Parameters.Add("@pOldId", SqlDbType.NVarChar, 50).Value = this.Id;
          _sql_cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = this.UserId;
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = this.AccountId;
          _sql_cmd.Parameters.Add("@pCreated", SqlDbType.DateTime).Value = WGDB.Now;
          // Null bank name, card number and card holder are stored as empty strings. An empty or
          // null error message, a null reference or auth code, and missing operation or merchant
          // ids are stored as database NULL instead.
          _sql_cmd.Parameters.Add("@pBankName", SqlDbType.NVarChar, 20).Value = this.BankName == null ? String.Empty : BankName;
          _sql_cmd.Parameters.Add("@pCardNumber", SqlDbType.NVarChar, 16).Value = this.CardNumber == null ? String.Empty : CardNumber;
          _sql_cmd.Parameters.Add("@pCardType", SqlDbType.Int).Value = this.CardType.card_type;
          _sql_cmd.Parameters.Add("@pCardIsoCode", SqlDbType.NVarChar, 3).Value = this.CardIsoCode;
          _sql_cmd.Parameters.Add("@pCardHolder", SqlDbType.NVarChar, 50).Value = this.CardHolder == null ? String.Empty : this.CardHolder;
          // The Currency amounts are cast to Decimal to fit the Money parameters. DB_GetById
          // converts them back the other way.
          _sql_cmd.Parameters.Add("@pTransactionAmount", SqlDbType.Money).Value = (Decimal)this.TransactionAmount;
          _sql_cmd.Parameters.Add("@pCommissionAmount", SqlDbType.Money).Value = (Decimal)this.CommissionAmount;
          _sql_cmd.Parameters.Add("@pTotalAmount", SqlDbType.Money).Value = (Decimal)this.TotalAmount;
          _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = this.StatusCode;
          _sql_cmd.Parameters.Add("@pErrorMessage", SqlDbType.NVarChar, 200).Value = string.IsNullOrEmpty(this.ErrorMessage) ? (object)DBNull.Value : this.ErrorMessage;
          _sql_cmd.Parameters.Add("@pReference", SqlDbType.NVarChar, 50).Value = this.Reference ?? (object)DBNull.Value;
          _sql_cmd.Parameters.Add("@pControlNumber", SqlDbType.NVarChar, 50).Value = this.ControlNumber;
          _sql_cmd.Parameters.Add("@pRetry", SqlDbType.BigInt).Value = this.Retry;
          _sql_cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = !this.OperationId.HasValue ? (object)DBNull.Value : this.OperationId;
          _sql_cmd.Parameters.Add("@pMerchantId", SqlDbType.BigInt).Value = !this.MerchantId.HasValue ? (object)DBNull.Value : this.MerchantId;
          _sql_cmd.Parameters.Add("@pAuthCode", SqlDbType.NVarChar, 10).Value = this.AuthCode ?? (object)DBNull.Value;
          _sql_cmd.Parameters.Add("@pCollected", SqlDbType.Bit).Value = this.Collected;
          // The cashier name column is filled from TerminalName, and DB_GetById reads it back into
          // the same member.
          _sql_cmd.Parameters.Add("@pCashierName", SqlDbType.NVarChar).Value = this.TerminalName;
          _sql_cmd.Parameters.Add("@pPinPadId", SqlDbType.BigInt).Value = this.PinPadId;
          _sql_cmd.Parameters.Add("@pLastModified", SqlDbType.DateTime).Value = WGDB.Now;

          // @pId is an output-only parameter. The batch assigns it in both branches, and its value
          // is read only after ExecuteNonQuery returns.
          _sql_prm_last_id = _sql_cmd.Parameters.Add("@pId", SqlDbType.BigInt);
          _sql_prm_last_id.Direction = ParameterDirection.Output;

          // ExecuteNonQuery counts only rows changed by the INSERT or the UPDATE. The EXISTS check
          // and the SET statements add nothing, so a successful upsert yields 1.
          if (_sql_cmd.ExecuteNonQuery() == 1 && _sql_prm_last_id.Value != null)
          {
            // Id is assigned only on this success path; after an update it gets back the same key
            // it already had.
            Id = (Int64)_sql_prm_last_id.Value;

            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        // Only the Transaction text is logged with the exception, and the caller sees nothing more
        // than false.
        Log.Error(String.Format("PinPadTransactions.DB_Insert -> Transaction: {0}", Transaction));
        Log.Exception(_ex);
      }

      return false;
    } //DB_Insert

    //------------------------------------------------------------------------------
    //  PURPOSE: Update Cashier session to indicate it has pin-pad operations
    //
    //  PARAMS:
    //     - INPUT:
    //        - Int64 CashierSessionId
    //        - SqlTransaction Trx
    //     - OUTPUT:
    //
    //  RETURNS: Boolean

    public Boolean UpdateCashierSessionHasPinPadOperation(Int64 CashierSessionId, SqlTransaction Trx)
    {
      // Runs in the caller's transaction. A failure leaves the flag change for the caller to roll
      // back or commit along with everything else.
      try
      {

        StringBuilder _sb;

        _sb = new StringBuilder();

        _sb.AppendLine("UPDATE   CASHIER_SESSIONS                       ");
        _sb.AppendLine("   SET   CS_HAS_PINPAD_OPERATIONS = 1           ");
        _sb.AppendLine(" WHERE   CS_SESSION_ID            = @pSessionId ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {

          _sql_cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = CashierSessionId;

          // Exactly one row must change. An unknown session id affects no rows and gives false
          // without an exception. Flagging a session that is already flagged still counts its
          // matched row, so repeated calls return true.
          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            return false;
          }
        }

        return true;
      }
      catch (Exception ex)
      {
        // Exceptions are logged with no session id and reported as false, the same result as a
        // missing session.
        Log.Exception(ex);
      }

      return false;
    } //UpdateCashierSessionHasPinPadOperation

    /// <summary>
    /// Checks whether one session, or a set of sessions, has pin-pad operations by taking MAX of
    /// CS_HAS_PINPAD_OPERATIONS over the matching rows. It runs in the caller's transaction, and
    /// any exception is logged and returns false.
    /// </summary>
    public static Boolean GetCashierSessionHasPinPadOperation(Int64 CashierSessionId, String SessionQuery, SqlTransaction Trx)
    {
      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();

        _sb.AppendLine("SELECT   MAX(CS_HAS_PINPAD_OPERATIONS)             ");
        _sb.AppendLine("  FROM   CASHIER_SESSIONS                          ");
        // List mode applies only when SessionQuery is non-empty and CashierSessionId is 0.
        // SessionQuery is placed verbatim inside IN ( ... ), so it must be SQL that yields session
        // ids. Any nonzero id takes priority over SessionQuery.
        if (!string.IsNullOrEmpty(SessionQuery) && CashierSessionId == 0)
        {
          _sb.AppendLine(" WHERE   CS_SESSION_ID               IN ( " + SessionQuery + ") ");
        }
        else
        {
          _sb.AppendLine(" WHERE   CS_SESSION_ID               = @pSessionId ");
        }

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          // This test is the exact opposite of the list-mode test, so @pSessionId is added exactly
          // when the single-session WHERE clause refers to it. Example: id 0 with an empty
          // SessionQuery still takes this path and looks up session 0.
          if (CashierSessionId != 0 || String.IsNullOrEmpty(SessionQuery))
          {
            _sql_cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = CashierSessionId;
          }

          Object _ret;
          _ret = _sql_cmd.ExecuteScalar();
          // MAX over no rows returns NULL, so an unknown session or a list that matches nothing
          // gives false. Any non-null MAX gives true.
          if (_ret == null || _ret == System.DBNull.Value)
          {
            return false;
          }
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    } // GetCashierSessionHasPinPadOperation

    /// <summary>
    /// Reloads every column that DB_Insert writes from the row whose PT_ID equals this.Id. It
    /// returns false when no row matches or a read throws; in the second case, fields assigned
    /// before the failure keep their new values.
    /// </summary>
    public Boolean DB_GetById(SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _str_bld;
        _str_bld = new StringBuilder();
        _str_bld.AppendLine("  SELECT   PT_TRANSACTION        ");
        _str_bld.AppendLine("         , PT_USER_ID            ");
        _str_bld.AppendLine("         , PT_ACCOUNT_ID         ");
        _str_bld.AppendLine("         , PT_CREATED            ");
        _str_bld.AppendLine("         , PT_BANK_NAME          ");
        _str_bld.AppendLine("         , PT_CARD_NUMBER        ");
        _str_bld.AppendLine("         , PT_CARD_ISO_CODE      ");
        _str_bld.AppendLine("         , PT_CARD_TYPE          ");
        _str_bld.AppendLine("         , PT_CARD_HOLDER        ");
        _str_bld.AppendLine("         , PT_TRANSACTION_AMOUNT ");
        _str_bld.AppendLine("         , PT_COMMISSION_AMOUNT  ");
        _str_bld.AppendLine("         , PT_TOTAL_AMOUNT       ");
        _str_bld.AppendLine("         , PT_STATUS             ");
        _str_bld.AppendLine("         , PT_ERROR_MESSAGE      ");
        _str_bld.AppendLine("         , PT_CONTROL_NUMBER     ");
        _str_bld.AppendLine("         , PT_REFERENCE          ");
        _str_bld.AppendLine("         , PT_OPERATION_ID       ");
        _str_bld.AppendLine("         , PT_RETRY              ");
        _str_bld.AppendLine("         , PT_MERCHANT_ID        ");
        _str_bld.AppendLine("         , PT_AUTH_CODE          ");
        _str_bld.AppendLine("         , PT_COLLECTED          ");
        _str_bld.AppendLine("         , PT_LAST_MODIFIED      ");
        _str_bld.AppendLine("         , PT_CASHIER_NAME       ");
        _str_bld.AppendLine("         , PT_PINPAD_ID          ");
        _str_bld.AppendLine("    FROM   PINPAD_TRANSACTIONS   ");
        _str_bld.AppendLine("   WHERE   PT_ID = @pId          ");

        using (SqlCommand _sql_cmd = new SqlCommand(_str_bld.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pId", SqlDbType.BigInt).Value = this.Id;

          using (SqlDataReader _sql_dr = _sql_cmd.ExecuteReader())
          {
            if (_sql_dr.Read())
            {
              // Columns are read by ordinal, so each index must follow the SELECT list above;
              // adding or reordering a column there shifts every later index. Columns read without
              // an IsDBNull check (transaction, user, account, created, amounts, status, retry,
              // collected, last modified) are cast directly, so a NULL in any of them throws, and
              // the exception is logged and returned as false.
              this.Transaction = (String)_sql_dr[0];
              this.UserId = (Int32)_sql_dr[1];
              this.AccountId = (Int64)_sql_dr[2];
              this.Created = (DateTime)_sql_dr[3];
              this.BankName = _sql_dr.IsDBNull(4) ? String.Empty : (String)_sql_dr[4];
              this.CardNumber = _sql_dr.IsDBNull(5) ? String.Empty : (String)_sql_dr[5];
              this.CardIsoCode = _sql_dr.IsDBNull(6) ? String.Empty : (String)_sql_dr[6];
              // Card scope is derived here, not stored. An ISO code equal to the national currency
              // gives NATIONAL; anything else, including the empty string that a NULL column
              // becomes, gives INTERNATIONAL.
              this.CardType.Initialize((CARD_TYPE)_sql_dr[7], this.CardIsoCode == CurrencyExchange.GetNationalCurrency() ? CARD_SCOPE.NATIONAL : CARD_SCOPE.INTERNATIONAL);
              this.CardHolder = _sql_dr.IsDBNull(8) ? String.Empty : (String)_sql_dr[8];
              // Money columns come back as Decimal and are converted to Currency, reversing the
              // casts in DB_Insert.
              this.TransactionAmount = (Currency)((Decimal)_sql_dr[9]);
              this.CommissionAmount = (Currency)((Decimal)_sql_dr[10]);
              this.TotalAmount = (Currency)((Decimal)_sql_dr[11]);
              this.StatusCode = (MetaTransaction.STATUS)_sql_dr[12];
              this.ErrorMessage = _sql_dr.IsDBNull(13) ? String.Empty : (String)_sql_dr[13];
              this.ControlNumber = _sql_dr.IsDBNull(14) ? String.Empty : (String)_sql_dr[14];
              this.Reference = _sql_dr.IsDBNull(15) ? String.Empty : (String)_sql_dr[15];
              // Retry is read from ordinal 17 and OperationId from ordinal 16 because the SELECT
              // lists PT_OPERATION_ID before PT_RETRY, even though the assignments here appear in
              // the other order.
              this.Retry = (Int64)_sql_dr[17];
              // Missing operation and merchant ids become empty nullables, matching the NULLs
              // written by DB_Insert. A NULL reference or auth code, however, comes back as an
              // empty string, not null.
              this.OperationId = _sql_dr.IsDBNull(16) ? new Int64?() : (Int64)_sql_dr[16];
              this.MerchantId = _sql_dr.IsDBNull(18) ? new Int64?() : (Int64)_sql_dr[18];
              this.AuthCode = _sql_dr.IsDBNull(19) ? String.Empty : (String)_sql_dr[19];
              this.Collected = (Boolean)_sql_dr[20];
              this.LastModified = (DateTime)_sql_dr[21];
              this.TerminalName = _sql_dr.IsDBNull(22) ? String.Empty : (String)_sql_dr[22];
              // A NULL pin-pad id is loaded as 0.
              this.PinPadId = _sql_dr.IsDBNull(23) ? 0 : (Int64)_sql_dr[23];

              return true;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("PinPadTransactions.DB_GetById -> Id: {0}", Id));
        Log.Exception(_ex);
      }

      return false;
    } //DB_GetById

    /// <summary>
    /// Writes only the collected flag and a fresh last-modified time for the row at this.Id,
    /// leaving every other column as stored. It returns true only when exactly one row is updated,
    /// so an unsaved object with Id -1 normally gets false.
    /// </summary>
    public Boolean DB_UpdateCollectedById(SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _str_bld;
        _str_bld = new StringBuilder();
        _str_bld.AppendLine(" UPDATE   PINPAD_TRANSACTIONS               ");
        _str_bld.AppendLine("    SET   PT_COLLECTED     = @pCollected    ");
        _str_bld.AppendLine("        , PT_LAST_MODIFIED = @pLastModified ");
        _str_bld.AppendLine("  WHERE   PT_ID            = @pId           ");

        using (SqlCommand _sql_cmd = new SqlCommand(_str_bld.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pCollected", SqlDbType.Bit).Value = this.Collected;
          _sql_cmd.Parameters.Add("@pLastModified", SqlDbType.DateTime).Value = WGDB.Now;
          _sql_cmd.Parameters.Add("@pId", SqlDbType.BigInt).Value = this.Id;

          // Zero affected rows means no row has this Id, and the method then falls through to
          // false without logging anything.
          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("PinPadTransactions.DB_UpdateCollectedById -> Id: {0}", Id));
        Log.Exception(_ex);
      }

      return false;
    } //DB_UpdateCollectedById

    /// <summary>
    /// Refreshes only Retry from the row at this.Id. It returns false, leaving Retry unchanged,
    /// when the row is missing or PT_RETRY is NULL; exceptions are logged and also return false.
    /// </summary>
    public Boolean DB_GetRetryById(SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _str_bld;
        _str_bld = new StringBuilder();
        _str_bld.AppendLine("  SELECT   PT_RETRY AS   Retry             ");
        _str_bld.AppendLine("    FROM   PINPAD_TRANSACTIONS             ");
        _str_bld.AppendLine("   WHERE   PT_ID = @pID ");

        using (SqlCommand _sql_cmd = new SqlCommand(_str_bld.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pId", SqlDbType.BigInt).Value = this.Id;

          using (SqlDataReader _sql_dr = _sql_cmd.ExecuteReader())
          {
            if (_sql_dr.Read())
            {
              if (!_sql_dr.IsDBNull(0))
              {
                this.Retry = (Int64)_sql_dr[0];
                return true;
              }
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("PinPadTransactions.DB_GetRetryByOperationId -> OperationId: {0}", OperationId));
        Log.Exception(_ex);
      }

      return false;
    } //DB_GetRetryById

    /// <summary>
    /// Queues a control number in UNDO_PIN_PAD_TRANSACTION with zero cancel retries, storing the
    /// pin-pad model as its integer enum value together with the terminal id. It returns true only
    /// when one row is inserted; an exception is logged with the control number and gives false.
    /// </summary>
    public static Boolean InsertToUndoPinPad(String ControlNumber, PinPadType PinPadModel, String TerminalID, Int32 MinutesToAdd, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      DateTime _limit_date;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("INSERT INTO   UNDO_PIN_PAD_TRANSACTION   ");
        _sb.AppendLine("            ( UPPT_CONTROL_NUMBER        ");
        _sb.AppendLine("            , UPPT_PINPADMODEL           ");
        _sb.AppendLine("            , UPPT_TERMINAL_ID           ");
        _sb.AppendLine("            , UPPT_CANCEL_RETRIES        ");
        _sb.AppendLine("            , UPPT_LAST_UPDATE    )      ");
        _sb.AppendLine("     VALUES (  @pControlNumber           ");
        _sb.AppendLine("             , @pType                    ");
        _sb.AppendLine("             , @pTerminalId              ");
        _sb.AppendLine("             , 0                         ");
        _sb.AppendLine("             , @pNow      )              ");

        // The last-update column is given WGDB.Now shifted by MinutesToAdd, not the current time.
        // Example: MinutesToAdd 5 at 10:00 stores 10:05, 0 stores the current time, and a negative
        // value stores a past time.
        _limit_date = WGDB.Now.AddMinutes(MinutesToAdd);

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pControlNumber", SqlDbType.NVarChar).Value = ControlNumber;
          _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = (Int32)PinPadModel;
          _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.NVarChar).Value = TerminalID;
          _sql_cmd.Parameters.Add("@pNow", SqlDbType.DateTime).Value = _limit_date;

          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            return true;
          }
        }
      }
      catch (Exception ex)
      {
        Log.Error("InsertToUndoPinPad not saved Control Number = " + ControlNumber);
        Log.Exception(ex);
      }

      return false;
    } // InsertToUndoPinPad

    /// <summary>
    /// Deletes every undo entry with this control number, but returns true only when exactly one
    /// row was removed. No match gives false, and so do several rows with the same number, even
    /// though those rows are still deleted within the caller's transaction.
    /// </summary>
    public static Boolean DeleteFromUndoPinPad(String ControlNumber, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("DELETE FROM  UNDO_PIN_PAD_TRANSACTION                 ");
        _sb.AppendLine("      WHERE  UPPT_CONTROL_NUMBER  =  @pControlNumber  ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pControlNumber", SqlDbType.NVarChar).Value = ControlNumber;

          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            return true;
          }
        }
      }
      catch (Exception ex)
      {
        Log.Error("DeleteFromUndoPinPad not saved Control Number = " + ControlNumber);
        Log.Exception(ex);
      }

      return false;
    } // DeleteFromUndoPinPad

    /// <summary>
    /// Sets the undo entry's last update to the current WGDB.Now, without the minute offset that
    /// InsertToUndoPinPad applies. It returns true only when exactly one row matches the control
    /// number.
    /// </summary>
    public static Boolean UpdateDateUndoPinPad(String ControlNumber, SqlTransaction SQLTrans)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("UPDATE  UNDO_PIN_PAD_TRANSACTION                       ");
        _sb.AppendLine("   SET  UPPT_LAST_UPDATE = @pNow   ");
        _sb.AppendLine(" WHERE  UPPT_CONTROL_NUMBER    =  @pControlNumber      ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SQLTrans.Connection, SQLTrans))
        {
          _sql_cmd.Parameters.Add("@pControlNumber", SqlDbType.NVarChar).Value = ControlNumber;
          _sql_cmd.Parameters.Add("@pNow", SqlDbType.DateTime).Value = WGDB.Now;

          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            return true;
          }
        }
      }
      catch (Exception ex)
      {
        Log.Error("UpdateUndoPinPad not saved Control Number = " + ControlNumber);
        Log.Exception(ex);
      }

      return false;
    } // UpdateDateUndoPinPad

    /// <summary>
    /// Builds the pin-pad vouchers for this transaction, saves them under OperationId and returns
    /// them in VoucherList, which is always a new list, even on failure. Without an OperationId,
    /// nothing is created and the result is false. When the general parameter Cashier.Voucher /
    /// PaymentMethod.BankCard.HideVoucher is true, the result is true with an empty list.
    /// </summary>
    public Boolean CreateVoucher(CurrencyExchangeResult ExchangeResult, PinPadOutput VoucherData, SqlTransaction Trx, out ArrayList VoucherList)
    {
      VoucherList = new ArrayList();
      VoucherCardAddPinPadTransaction _voucher;

      try
      {
        if (!this.OperationId.HasValue)
        {
          return false;
        }
        if (GeneralParam.GetBoolean("Cashier.Voucher", "PaymentMethod.BankCard.HideVoucher", false))
        {
          return true;
        }

        // The company copy is built first and the customer copy second. Both use the same exchange
        // result, pin-pad output, transaction and national currency code, and differ only in the
        // copy type.
        _voucher = new VoucherCardAddPinPadTransaction(ExchangeResult,
                                             CurrencyExchange.GetNationalCurrency(),
                                             PrintMode.Print,
                                             false,
                                             VoucherData,
                                             Trx,
                                             VoucherCardAddPinPadTransaction.VoucherPinPadCopyType.COMPANY);
        // Each voucher is added to the list before it is saved. If a Save throws, the list already
        // holds that voucher, the error is logged with the control number, and the method returns
        // false.
        VoucherList.Add(_voucher);
        _voucher.Save(this.OperationId.Value, Trx);

        _voucher = new VoucherCardAddPinPadTransaction(ExchangeResult,
                                                       CurrencyExchange.GetNationalCurrency(),
                                                       PrintMode.Print,
                                                       false,
                                                       VoucherData,
                                                       Trx,
                                                       VoucherCardAddPinPadTransaction.VoucherPinPadCopyType.COSTUMER);
        VoucherList.Add(_voucher);
        _voucher.Save(this.OperationId.Value, Trx);

        return true;
      }
      catch (Exception ex)
      {
        Log.Error("PinPadTransactions.CreateVoucher = " + ControlNumber);
        Log.Exception(ex);

      }

      return false;
    }

    /// <summary>
    /// Copies each listed MetaTransaction member into a new PinPadTransactions so the database
    /// methods above can work on it. The object initializer runs after the constructor, so Id and
    /// the text fields take the source's values instead of the -1 and empty defaults, and nullable
    /// OperationId and MerchantId are copied as they are.
    /// </summary>
    public static PinPadTransactions Create(MetaTransaction metaTransaction)
    {

      return new PinPadTransactions
      {
        AccountId = metaTransaction.AccountId,
        AuthCode = metaTransaction.AuthCode,
        BankName = metaTransaction.BankName,
        CardHolder = metaTransaction.CardHolder,
        CardIsoCode = metaTransaction.CardIsoCode,
        CardNumber = metaTransaction.CardNumber,
        CardType = metaTransaction.CardType,
        Collected = metaTransaction.Collected,
        CommissionAmount = metaTransaction.CommissionAmount,
        ControlNumber = metaTransaction.ControlNumber,
        Created = metaTransaction.Created,
        ErrorMessage = metaTransaction.ErrorMessage,
        Id = metaTransaction.Id,
        LastModified = metaTransaction.LastModified,
        MerchantId = metaTransaction.MerchantId,
        OperationId = metaTransaction.OperationId,
        PinPadId = metaTransaction.PinPadId,
        Reference = metaTransaction.Reference,
        Retry = metaTransaction.Retry,
        StatusCode = metaTransaction.StatusCode,
        TerminalName = metaTransaction.TerminalName,
        TotalAmount = metaTransaction.TotalAmount,
        Transaction = metaTransaction.Transaction,
        TransactionAmount = metaTransaction.TransactionAmount,
        UserId = metaTransaction.UserId
      };
    }
  }
}
