/*
 * Saves edited customer notices from a DataTable inside one database transaction.
 * customerNoticeModification inserts one CUSTOMER_NOTICE operation. Then, for each row whose text
 * or status changed, it adds cashier movements (a header once, then one item per row), refreshes
 * the account balance and adds an account movement, and updates the notice guarded by its
 * timestamp, which also writes a history row. Both movement tables are saved and the transaction
 * committed only after every row succeeds. Any failure or exception returns false before Commit,
 * and the DB_TRX is disposed in every case.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.Common;
using Bralavia.Database;
using Bralavia.Logger;
using Bralavia.Enums;
using Bralavia.Constants.Legacy.CustomerNotices;
using Bralavia.Operations.Application.BusinessLayer.Operations.Dtos;
using Bralavia.Domain.BusinessLayer.Dtos;

namespace WELVOLIA.Common.CustomerNotices
{
  public static class CustomerNoticesPersistenceLogic
  {
    /// <summary>
    /// Rows must hold CN_NOTICE_ID, CN_CUSTOMER_ID, CN_TEXT, CN_STATUS and CN_TIMESTAMP with their
    /// Original versions kept, as rows loaded by GetActiveNoticesForCustomer and then edited do.
    /// </summary>
    public static Boolean customerNoticeModification(DataTable Dt_customer_notices)
    {
      try
      {
        Boolean _row_modified;
        Boolean _control_box;
        DB_TRX _db_trx;
        CashierMovementsTable _cashier_movs;
        AccountMovementsTable _account_movs;
        String _customer_notice_id;
        Int64 _customer_id;
        String _customer_notice_text;
        Byte[] _customer_time_stamp;
        CustomerNoticesStatus _customer_notice_status;

        _db_trx = new DB_TRX();

        try
        {
          InsertOperationRequestDto insertOperation = OperationsBusiness.CommonOperationsFactory
            .Create()
            .Create(
              OperationCode.CUSTOMER_NOTICE,
              CommonCashierInformation.UserId,
              0,
              0,
              0,
              decimal.Zero,
              decimal.Zero);

          ResponseDto<Int64> _operation_id = OperationsBusiness
            .InsertOperationFactory
            .GetOperationsController(Log.GetLogger())
            .OperationsBusinessLogic
            .InsertOperation(insertOperation, _db_trx.SqlTransaction);

          // A failed operation insert stops everything before any row is read.
          if (!_operation_id.Success)
          {
            Log.Error("Customer notices persistence error -> db operation error");
            return false;
          }

            // _control_box starts false and is passed by reference, so only the first modified row
            // adds the header cashier movement.
            _control_box = false;
          _row_modified = false;
          _cashier_movs = new CashierMovementsTable(CommonCashierInformation.CashierSessionInfo());
          _account_movs = new AccountMovementsTable(CommonCashierInformation.CashierSessionInfo());

          foreach (DataRow _row in Dt_customer_notices.Rows)
          {
            // Rows whose text and status match their originals get no movement, update or history.
            if (!IsRowModified(_row))
            {
              continue;
            }
            _row_modified = true;
            _customer_notice_id = _row["CN_NOTICE_ID"].ToString();
            // A non-numeric value, including DBNull turned into an empty string, makes Parse
            // throw; the outer catch logs it and the method returns false.
            _customer_id = Int64.Parse(_row["CN_CUSTOMER_ID"].ToString());
            _customer_notice_text = _row["CN_TEXT"].ToString();
            _customer_notice_status = (CustomerNoticesStatus)Int32.Parse(_row["CN_STATUS"].ToString());
            // The timestamp read with the row guards the update below: if the notice has been
            // saved since loading, its rowversion differs and the update touches no row.
            _customer_time_stamp = (Byte[])_row["CN_TIMESTAMP"];

            //cashier movements
            if (!AddCashierMovs(_operation_id.DataOut, _customer_id, _customer_notice_id, ref _control_box, _cashier_movs, _db_trx.SqlTransaction))
            {
              Log.Error("Customer notices persistence error -> cashier movements");
              return false;
            }
            //account movements
            if (!AddAccountMovs(_operation_id.DataOut, _customer_id, _account_movs, _db_trx.SqlTransaction))
            {
              Log.Error("Customer notices persistence error -> account movements");
              return false;
            }
            //change customer notice
            if (!customerNoticeUpdate(Int32.Parse(_customer_notice_id), _customer_notice_text, _customer_notice_status, _customer_time_stamp, CommonCashierInformation.UserId, _db_trx.SqlTransaction))
            {
              Log.Error("Customer notices persistence error -> change notice");
              return false;
            }
          }

          // Nothing edited returns true without saving movements or reaching Commit, so the
          // operation inserted above is not committed.
          if (!_row_modified)
          {
            return true; // if no rows were modified do not insert anything
          }

          // Movement tables are saved only after every modified row has updated, so a row failure
          // returns before either table is saved.
          if (!_cashier_movs.Save(_db_trx.SqlTransaction))
          {
            Log.Error("Could not insert the cashier movements");

            return false;
          }

          if (!_account_movs.Save(_db_trx.SqlTransaction))
          {
            Log.Error("Could not insert the account movements");

            return false;
          }

          // Commit is reached only when the operation, every row update and history insert, and
          // both movement saves succeeded.
          _db_trx.Commit();

          return true;

        }
        finally
        {
          if (_db_trx != null)
          {
            _db_trx.Dispose();
          }
        }

      }
      catch (Exception _ex)
      {
        // Only the exception message is logged; the method then returns false.
        Log.Message(_ex.Message);
      }

      return false;
    }

    /// <summary>
    /// Add Row Cashier Movements
    /// </summary>
    /// <param name="OperationId">operation identifier</param>
    /// <param name="CustomerId">customer identifier</param>
    /// <param name="NoticeId">notice identifier</param>
    /// <param name="IsGeneratedMasterRow">whether the header movement was already added</param>
    /// <param name="CashierMovsTable">cashier movements table</param>
    /// <param name="Trx">sql transaction</param>
    private static Boolean AddCashierMovs(Int64 OperationId, Int64 CustomerId, String NoticeId, ref Boolean IsGeneratedMasterRow, CashierMovementsTable CashierMovsTable, SqlTransaction Trx)
    {
      // Example: three modified rows in one save add four cashier movements, one header carrying
      // the first modified row's customer id and three items each carrying its notice id. The
      // method itself always returns true.
      if (!IsGeneratedMasterRow)
      {
        // Add movement for modification's header
        CashierMovsTable.Add(OperationId, CASHIER_MOVEMENT.CUSTOMER_NOTICE_MODIFICATION_HEADER, 0, CustomerId, string.Empty, CustomerId.ToString());
        IsGeneratedMasterRow = true;
      }
      // Add movement for each row modified (even if there are no text changes)
      CashierMovsTable.Add(OperationId, CASHIER_MOVEMENT.CUSTOMER_NOTICE_MODIFICATION_ITEM, 0, CustomerId, string.Empty, NoticeId);

      return true;
    }

    /// <summary>
    /// Add Row to Account Movements
    /// </summary>
    /// <param name="OperationId">operation identifier</param>
    /// <param name="CustomerId">customer identifier</param>
    /// <param name="AccountMovsTable">account movements table</param>
    /// <param name="Trx">sql transaction</param>
    private static Boolean AddAccountMovs(Int64 OperationId, Int64 CustomerId, AccountMovementsTable AccountMovsTable, SqlTransaction Trx)
    {
      MultiPromos.AccountBalance _out_balance;

      // Applies MultiPromos.AccountBalance.Zero to the account inside the same transaction and
      // reads the resulting balance back into _out_balance; a false result ends the save.
      if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance(CustomerId, MultiPromos.AccountBalance.Zero, out _out_balance, Trx))
      {
        return false;
      }

      // The returned total balance fills both balance positions with zeros between them, and one
      // account movement is added per modified row, so two edited notices of one customer add two.
      AccountMovsTable.Add(OperationId, CustomerId, MovementType.NoticeModification, _out_balance.TotalBalance,0,0, _out_balance.TotalBalance);

      return true;
    }

    /// <summary>
    /// Compares string forms of the current and Original values of CN_TEXT and CN_STATUS only;
    /// edits to other columns do not count. A row added to the table has no Original version, so
    /// reading it throws and the save ends with false.
    /// </summary>
    private static Boolean IsRowModified(DataRow row)
    {
      return (
        (!row["CN_TEXT"].ToString().Equals(row["CN_TEXT", DataRowVersion.Original].ToString()) // rows were modified
        || !row["CN_STATUS"].ToString().Equals(row["CN_STATUS", DataRowVersion.Original].ToString()))); // rows were modified
    }

    /// <summary>
    /// Updates text and status only when CN_NOTICE_ID and CN_TIMESTAMP both match, then copies the
    /// row into history. Zero or several affected rows, a failed history insert or an exception all
    /// give false, and the caller then returns before Commit.
    /// </summary>
    private static Boolean customerNoticeUpdate(Int32 customerNoticeID, String text, CustomerNoticesStatus Status, Byte[] timeStamp, Int32 updateUserID, SqlTransaction Trx)
    {
      try
      {
        StringBuilder sb = new StringBuilder();

        sb.AppendLine("UPDATE   CUSTOMER_NOTICES                                 ");
        sb.AppendLine("   SET   CN_TEXT  = @pText                                ");
        sb.AppendLine("       , CN_STATUS  = @pStatus                            ");
        sb.AppendLine("       , CN_LAST_UPDATE_DATE  = GETDATE()                 ");  // Casino Time
        sb.AppendLine("       , CN_LAST_UPDATE_USER_ID  = @pUserModificationID   ");
        sb.AppendLine(" WHERE   CN_NOTICE_ID = @pCustomerNoticeID                ");
        sb.AppendLine("   AND   CN_TIMESTAMP = @pTimestamp                       ");
        //parameters update to customer notices
        using (SqlCommand cmd = new SqlCommand(sb.ToString(), Trx.Connection, Trx))
        {

          cmd.Parameters.Add("@pText", SqlDbType.NVarChar).Value = text;
          cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = Status;
          cmd.Parameters.Add("@pUserModificationID", SqlDbType.Int).Value = updateUserID;
          cmd.Parameters.Add("@pCustomerNoticeID", SqlDbType.BigInt).Value = customerNoticeID;
          cmd.Parameters.Add("@pTimestamp", SqlDbType.Timestamp).Value = timeStamp;

          int _rows_affected = cmd.ExecuteNonQuery();

          if (_rows_affected != 1)
          {
            return false;
          }
        }

        // History is written after the update so the copy carries the new text and status and, via
        // the ISNULL fallbacks, this update's date and user.
        return InsertCustomerNoticeHistory(customerNoticeID, Trx);
      }
      catch (Exception _ex)
      {
        Log.Message(_ex.Message);
      }

      return false;
    }

    /// <summary>
    /// Copies the notice's current row into CUSTOMER_NOTICES_HISTORY and returns true only when
    /// exactly one row is inserted. Exceptions are not caught here and fall to
    /// customerNoticeUpdate's catch.
    /// </summary>
    private static Boolean InsertCustomerNoticeHistory(int customerNoticeID, SqlTransaction Trx)
    {
      StringBuilder _sb = new StringBuilder();
      _sb.AppendLine("INSERT INTO CUSTOMER_NOTICES_HISTORY                             ");
      _sb.AppendLine("(                                                                ");
      _sb.AppendLine("           CNH_NOTICE_ID                                         ");
      _sb.AppendLine("         , CNH_PRIORITY_ID                                       ");
      _sb.AppendLine("         , CNH_HEADER                                            ");
      _sb.AppendLine("         , CNH_TEXT                                              ");
      _sb.AppendLine("         , CNH_STATUS                                            ");
      _sb.AppendLine("         , CNH_DATETIME                                          ");
      _sb.AppendLine("         , CNH_USER_ID                                           ");
      _sb.AppendLine(")                                                                ");
      _sb.AppendLine(" SELECT    CN_NOTICE_ID                                          ");
      _sb.AppendLine("         , CN_PRIORITY_ID                                        ");
      _sb.AppendLine("         , CN_HEADER                                             ");
      _sb.AppendLine("         , CN_TEXT                                               ");
      _sb.AppendLine("         , CN_STATUS                                             ");
      _sb.AppendLine("         , ISNULL(CN_LAST_UPDATE_DATE, CN_CREATION_DATE)         ");
      _sb.AppendLine("         , ISNULL(CN_LAST_UPDATE_USER_ID, CN_CREATION_USER_ID)   ");
      _sb.AppendLine("   FROM    CUSTOMER_NOTICES                                      ");
      _sb.AppendLine("  WHERE    CN_NOTICE_ID = @pCustomerNoticeID                     ");

      using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
      {
        _cmd.Parameters.Add("@pCustomerNoticeID", SqlDbType.BigInt).Value = customerNoticeID;

        return (_cmd.ExecuteNonQuery() == 1);
      }
    }

    /// <summary>
    /// Recover the time stamp of a customer notice
    /// </summary>
    /// <param name="customerNoticeID">customer notice identifier</param>
    /// <param name="Trx">sql transaction</param>
    public static byte[] recoverCurrentTimeStamp(Int32 customerNoticeID, SqlTransaction Trx)
    {
      try
      {
        StringBuilder sb = new StringBuilder();

        sb.AppendLine(" SELECT   CN_TIMESTAMP                         ");
        sb.AppendLine("   FROM   CUSTOMER_NOTICES                     ");
        sb.AppendLine("  WHERE   CN_NOTICE_ID  = @pCustomerNoticeID   ");


        using (SqlCommand cmd = new SqlCommand(sb.ToString(), Trx.Connection, Trx))
        {
          cmd.Parameters.Add("@pCustomerNoticeID", SqlDbType.BigInt).Value = customerNoticeID;

          using (SqlDataReader _rd = cmd.ExecuteReader())
          {
            while (_rd.Read())
            {
              return (byte[])_rd.GetValue(0);
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Message(_ex.Message);
      }

      return null;
    }
  }
}
