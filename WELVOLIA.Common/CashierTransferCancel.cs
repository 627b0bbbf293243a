/*
 * Cancels a cash transfer between two cashier sessions in two steps. CancelTransfer first undoes
 * the cashier operation on the source session and commits that undo in a transaction of its own.
 * It then uses a second transaction to mark the transfer row cancelled and close the cancel
 * through CancelTransferFromCashierSession, committing only when both report success. DB_Read
 * loads the transfer row and both opened sessions by Id, and DB_Update runs the same close step
 * from the object's own state.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using Bralavia.Database;
using Bralavia.Logger;
using Bralavia.Enums;
using Bralavia.Accounts.Application;
using WELVOLIA.Common;
using WELVOLIA.Common.Domain;
using WELVOLIA.Common.Domain.Repository;
using Bralavia.Operations.Application.Interfaces.Operations;
using Bralavia.Buckets.Application.Interfaces.Buckets;

namespace WELVOLIA.Common
{
  public class CashierTransferCancel : CashierTransfer
  {
    #region "Constructors"

    public CashierTransferCancel() : base(false)
    {
    }

    /// <summary>
    /// Loads the transfer in a transaction that is never committed, so it only reads. The DB_Read
    /// result is discarded, so when no row matches or the read fails, the fields keep the values
    /// they already had.
    /// </summary>
    public CashierTransferCancel(Int64 TransferId) : base(false)
    {
      Id = TransferId;
      using (DB_TRX _db_trx = new DB_TRX())
      {
        DB_Read(_db_trx.SqlTransaction);
      }
    }

    #endregion

    #region "Public Methods"

    /// <summary>
    /// 
    /// CancelTransfer (UI handled: Cashier-Cage) -  Cancel transfer between cashier sessions and close cancel session.
    /// 
    /// </summary>
    public void CancelTransfer(CashierSessionTransferInfo Transfer, CashierSessionInfo CashierSessionInfo)
    {
      //First undo the operation
      try
      {
        // The undo runs and commits before the status change below. Any failure inside it is
        // logged and replaced by a generic message, so the original exception is seen only in the
        // log.
        UndoOperation(Transfer);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        throw new Exception("The transfer could not be cancelled");
      }

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          //Change Status Transfer row 
          if (!CashierTransfer.SetTransferWithStatusCancelled(Transfer, _db_trx.SqlTransaction))
          {
            throw new Exception("The transfer could not be cancelled");
          }

          //Close the cashier session cancel
          if (CancelTransferFromCashierSession(CashierSessionInfo, Transfer, null, _db_trx.SqlTransaction))
          {
            _db_trx.Commit();
          }
          else
          {
            throw new Exception("The transfer could not be cancelled");
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error("Error trying to cancel tha last transaction");
        // Logs and rethrows the same exception object, so callers receive the messages thrown
        // above.
        throw _ex;
      }
    } // CancelTransfer

    /// <summary>
    /// Concept description.
    /// </summary>
    /// <returns>string</returns>
    public static String Concept()
    {
      // Looks up the resource string stored under the receive concept key.
      return Resource.String("STR_TRANSFER_RECEIVE_CONCEPT");  
    } // Concept

    #endregion

    #region "Private methods"

    /// <summary>
    /// Undo operation
    /// </summary>
    /// <param name="Transfer"></param>
    private void UndoOperation(CashierSessionTransferInfo Transfer)
    {
      SqlTransaction _sql_trx;
      ArrayList _voucher_list;
      OperationUndo.InputUndoOperation _input_for_undo_prom;
      CashierSessionInfo _cash_modify = null;
      DB_TRX LocalR_db_trx;
      Boolean _undone;

      // If the source session cannot be read, the method throws without undoing, so the caller
      // does not cancel the transfer.
      using (LocalR_db_trx= new DB_TRX())
      {
        // Read the source cashier session
        if (!Cashier.GetCashierSessionById(Transfer.SessionSourceId, out _cash_modify, LocalR_db_trx.SqlTransaction))
        {
          throw new Exception("The transfer could not be cancelled");
        }
        // The undo is recorded on the source session but authorised by the user in
        // CommonCashierInformation, not by that session's own user.
        _cash_modify.AuthorizedByUserId = CommonCashierInformation.UserId;
        _cash_modify.AuthorizedByUserName = CommonCashierInformation.UserName;

        // The input carries an empty CardData, the undo operation code, no voucher and zero for
        // all three operation ids. OperationIdOfUndo is read back after the call.
        _input_for_undo_prom = new OperationUndo.InputUndoOperation();
        _input_for_undo_prom.CardData = new CardData();
        _input_for_undo_prom.CashierSessionInfo = _cash_modify;
        _input_for_undo_prom.CodeOperation = OperationCode.CASHIER_OPERATION_UNDO;
        _input_for_undo_prom.GenerateVoucherForUndo = false;
        _input_for_undo_prom.OperationId = 0;
        _input_for_undo_prom.OperationIdForUndo = 0;
        _input_for_undo_prom.OperationIdOfUndo = 0;

        _sql_trx = LocalR_db_trx.SqlTransaction;
        _undone = OperationUndo.UndoOperation(_input_for_undo_prom, false, out _voucher_list, _sql_trx);
        // Copied before the result is checked, so Transfer.OperationIdForUndo is updated even when
        // the undo reports false and the method then throws.
        Transfer.OperationIdForUndo = _input_for_undo_prom.OperationIdOfUndo;
        if (_undone)
        {
          LocalR_db_trx.Commit();
        }
        else
        {
          throw new Exception("The transfer could not be cancelled");
        }
      }
    } // UndoOperation

    /// <summary>
    /// Reads the CASHIER_SESSION_TRANSFER row for Id and returns false when no row matches. Any
    /// exception, including one from the casts or the session lookups, is logged and also yields
    /// false.
    /// </summary>
    internal override bool DB_Read(SqlTransaction SqlTrx)
    {
      StringBuilder _txt;

      try
      {
        _txt = new StringBuilder();

        _txt.AppendLine(" SELECT   CST_TRANSFER_ID                   ");
        _txt.AppendLine("        , CST_SESSION_SOURCE_ID             ");
        _txt.AppendLine("        , CST_SESSION_TARGET_ID             ");
        _txt.AppendLine("        , CST_STATUS                        ");
        _txt.AppendLine("        , CST_OPERATION_SOURCE_ID           ");
        _txt.AppendLine("        , CST_OPERATION_TARGET_ID           ");
        _txt.AppendLine("        , CST_DATE                          ");
        _txt.AppendLine("        , CST_AMOUNT                        ");
        _txt.AppendLine("        , CST_DENOMINATION_DETAIL           ");
        _txt.AppendLine("   FROM   CASHIER_SESSION_TRANSFER          ");
        _txt.AppendLine("   WHERE  CST_TRANSFER_ID  =  @pTransferId  ");

        using (SqlCommand _command = new SqlCommand(_txt.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _command.Parameters.Add("@pTransferId", SqlDbType.BigInt).Value = Id;

          using (SqlDataReader _reader = _command.ExecuteReader())
          {
            if (!_reader.Read())
            {
              return false;
            }
            IdSourceCashierSession = (Int64)_reader["CST_SESSION_SOURCE_ID"];
            IdTargetCashierSession = (Int64)_reader["CST_SESSION_TARGET_ID"];
            IdSourceCashierOperation = (Int64)_reader["CST_OPERATION_SOURCE_ID"];
            // A NULL target operation is stored as 0. The other columns are cast directly and must
            // hold non-NULL values of the matching type.
            IdTargetCashierOperation = _reader["CST_OPERATION_TARGET_ID"].Equals(DBNull.Value) ? 0 : (Int64)_reader["CST_OPERATION_TARGET_ID"];
            Date = (DateTime)_reader["CST_DATE"];
            Amount = (Decimal)_reader["CST_AMOUNT"];
            State = (CashierSessionTransferStatus)_reader["CST_STATUS"];
            // The denomination detail column holds XML, which is parsed into the list of currency
            // denominations.
            FillAmounts = XMLList.XMLToList<Domain.DTO.CurrencyDenomination>((String)_reader["CST_DENOMINATION_DETAIL"]);
          }
        }

        // The lookups run after the reader is disposed, on the same connection and transaction.
        SourceCashierSession = GetOpenedCashierSessionById(IdSourceCashierSession, SqlTrx);
        TargetCashierSession = GetOpenedCashierSessionById(IdTargetCashierSession, SqlTrx);
        // Both sessions are marked as authorised by the target session's user.
        SourceCashierSession.AuthorizedByUserId = TargetCashierSession.UserId;
        SourceCashierSession.AuthorizedByUserName = TargetCashierSession.UserName;
        TargetCashierSession.AuthorizedByUserId = TargetCashierSession.UserId;
        TargetCashierSession.AuthorizedByUserName = TargetCashierSession.UserName;

        return true;
      }
      catch (Exception _ex)
      {
        Log.Warning(String.Format("DB_Read(): Error reading Cashier Session. TransferId: {0}", this.Id.ToString()));
        Log.Exception(_ex);
      }

      return false;
    } //DB_Read


    /// <summary>
    /// Builds CashierTransferInfo from the object's state on first use. It then closes the cancel
    /// against the target session in the caller's transaction and returns whether that close
    /// succeeded.
    /// </summary>
    internal override Boolean DB_Update(SqlTransaction SqlTrx)
    {

      if (this.CashierTransferInfo == null)
      {
        this.CashierTransferInfo = this.GetCashierSessionTransferInfo();
      }
      if (!CancelTransferFromCashierSession(this.TargetCashierSession, this.CashierTransferInfo, null, SqlTrx))
      {
        return false;
      }

      return true;
    }

    #endregion
    
  } // CashierTransferCancel
}
