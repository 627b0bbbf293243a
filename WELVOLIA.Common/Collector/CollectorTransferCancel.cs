/*
 * Cancels a cash transfer that involves a collector cashier session. It loads a
 * CASHIER_SESSION_TRANSFER row by id, and on update it undoes the original operation, writes
 * cancel movements, saves a cancellation voucher, updates the gaming table session and marks the
 * transfer cancelled, all inside the caller's SqlTransaction. DB_Read must run before DB_Update,
 * since it fills the session ids, the denominations in FillAmounts and the opened source and
 * target sessions that the cancel steps use. The id constructors read at once, while the
 * parameterless one leaves the object unloaded. A static helper lists a target session's pending
 * transfers.
 */
#region Using

using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Collections.ObjectModel;
using Bralavia.Database;
using Bralavia.Logger;
using Bralavia.Enums;
using Bralavia.Constants;
using WELVOLIA.Common;
using WELVOLIA.Common.Domain.DTO;
using WELVOLIA.Common.VoucherBusinessLogic;
using WELVOLIA.Common.Domain;
using WELVOLIA.Common.VoucherBusinessLogic.Mappers;

#endregion

namespace WELVOLIA.Common.Collector
{
  public sealed class CollectorTransferCancel : CashierTransfer
  {
    #region Constructor

    /// <summary>
    /// Empty Constructor
    /// </summary>
    public CollectorTransferCancel()
      : base(false)
    {
    }

    /// <summary>
    /// Loads the transfer in a transaction that is opened and disposed here.
    /// </summary>
    public CollectorTransferCancel(Int64 TransferId)
      : base(false)
    {
      this.Id = TransferId;

      using (DB_TRX _sql_trx = new DB_TRX())
      {
        DB_Read(_sql_trx.SqlTransaction);
      }
    }

    /// <summary>
    /// Reads inside the caller's transaction and passes the kiosk redemption flag to the base
    /// class, while the other constructors pass false.
    /// </summary>
    public CollectorTransferCancel(Int64 TransferId, SqlTransaction SqlTrx, Boolean IsKioskRedemptionTransfer = false)
      : base(IsKioskRedemptionTransfer)
    {
      this.Id = TransferId;

      DB_Read(SqlTrx);
    }

    #endregion  // # Constructor

    #region PUBLIC METHODS

    /// <summary>
    /// Get pending transfers
    /// </summary>
    /// <param name="IdCashierSession"></param>
    /// <returns></returns>
    public static Collection<CashierTransferReceive> GetPendingTransfers(Int64 IdCashierSession)
    {
      // Callers get null rather than an empty collection when no pending transfer exists or the
      // query fails.
      using (DB_TRX _sql_trx = new DB_TRX())
      {
        return GetPendingTransfersInternal(IdCashierSession, _sql_trx.SqlTransaction);
      }
    }

    /// <summary>
    /// Gets the concept of the transfer
    /// </summary>
    /// <returns></returns>
    public static string Concept()
    {
      // Gaming hall mode selects a different resource string for the transfer concept.
      if (WELVOLIA.Common.Misc.IsGamingHallModeEnabled())
      {
        return Resource.String("STR_GH_TRANSFER_INPUT");
      }

      return Resource.String("STR_TRANSFER_RECEIVE_CONCEPT");
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// saves the transfer on the database
    /// </summary>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    internal override Boolean DB_Update(SqlTransaction SqlTrx)
    {
      CashierSessionTransferInfo _cashier_session_transfer_info;

      // Transfer info is fetched once and then reused, so a value set earlier is not reloaded.
      if (CashierTransferInfo == null)
      {
        CashierTransferInfo = GetCashierSessionTransferInfo();
      }
      _cashier_session_transfer_info = CashierTransferInfo;

      // The original operation is undone before any cancel step, and only the cancel steps decide
      // the return value.
      UndoOperation(_cashier_session_transfer_info);

      // No gaming table id is given here, so the cancel runs with a null GamingTableId.
      if (!CancelTransferFromCollectorSession(TargetCashierSession, _cashier_session_transfer_info, new Nullable<Int32>(), SqlTrx))
      {
        return false;
      }
      return true;
    }

    private Boolean CancelTransferFromCollectorSession(CashierSessionInfo SessionInfo, CashierSessionTransferInfo SessionTransferInfo, Int32? GamingTableId, SqlTransaction SqlTrx)
    {
      CASHIER_MOVEMENT _movement_type;
      Int64 _operation_id;

      // If the current session is the transfer's source, the cancel is booked as
      // collector-to-terminal-or-other, and otherwise as collector-to-collector. For example,
      // session 7 with source 7 gives the first type, and session 7 with source 9 gives the
      // second.
      _movement_type = SessionInfo.CashierSessionId == SessionTransferInfo.SessionSourceId ?
                                  CASHIER_MOVEMENT.CANCEL_TRANSFER_COLLECTOR_TO_TERMINAL_OR_OTHER :
                                  CASHIER_MOVEMENT.CANCEL_TRANSFER_COLLECTOR_TO_COLLECTOR;
      try
      {
        // The voucher is set up with the undo operation and both session ids before any movement
        // is written.
        InitCancelTransferCollectorVoucher(SessionTransferInfo.OperationIdForUndo, SessionTransferInfo.SessionSourceId, SessionTransferInfo.SessionTargetId, SqlTrx);

        // Movements go from the source session to the current session and are tagged with the undo
        // operation id, and the new operation id returned here is not used afterwards.
        if (!InsertMovements(_movement_type, SessionTransferInfo.OperationIdForUndo, SessionInfo, SessionTransferInfo.SessionSourceId, SessionInfo.CashierSessionId, 
                             SessionTransferInfo.DenominationDetail, GamingTableId, out _operation_id, SqlTrx))
        {
          Log.Message("CancelTransferFromCashierSession(): Failed to insert the movements or movements to the cashier movements table.");
          return false;
        }
        // The denominations read from CST_DENOMINATION_DETAIL are mapped into the voucher before
        // it is saved.
        var currencyDenominationListMapper = new CurrencyDenominationListMapper();
        VoucherCollectorCancel.LoadDenominations(currencyDenominationListMapper.Map(FillAmounts));

        if (!SaveVoucher(_movement_type, SessionTransferInfo.OperationIdForUndo, SqlTrx))
        {
          Log.Message("ReceiveCreditFromCashierSession(): Failed to save the voucher in the vouchers table");
          return false;
        }

        if (!UpdateGamingTableSession(_movement_type, SessionInfo, SessionTransferInfo.DenominationDetail, GamingTableId, SqlTrx ))
        {
          Log.Message("CancelTransferFromCashierSession(): Failed to update total chips and collected for a Gaming table session");
          return false;
        }

        // Marking the transfer cancelled comes last, so any earlier failure returns before its
        // status changes.
        if (!CashierTransfer.SetTransferWithStatusCancelled(SessionTransferInfo, SqlTrx))
        {
          Log.Message("CancelTransferFromCashierSession(): Failed to update the transfer.");
          return false;
        }

        return true;
      }
      catch (Exception _exception)
      {
        // Exceptions are logged and turned into a false result, so the caller sees false rather
        // than an exception.
        Log.Exception(_exception);
      }

      Log.Error("CancelTransferFromCashierSession(): Has not been completed.");

      return false;
    }

    protected override bool SaveVoucher(CASHIER_MOVEMENT MovementType, Int64 OperationId, SqlTransaction SqlTrx, Boolean IsKioskTransfer = false)
    {
      string _voucher_inputs;
      Bralavia.Vouchers.Application.VoucherBusinessLogics.Voucher _voucher;

      try
      {
        _voucher_inputs = "";
        _voucher = new Bralavia.Vouchers.Application.VoucherBusinessLogics.Voucher();

        // Only the two cancel movement types save a voucher, and any other type saves nothing and
        // still reports success.
        switch (MovementType)
        {
          case CASHIER_MOVEMENT.CANCEL_TRANSFER_COLLECTOR_TO_TERMINAL_OR_OTHER:
          case CASHIER_MOVEMENT.CANCEL_TRANSFER_COLLECTOR_TO_COLLECTOR:
            // The fresh voucher is replaced by VoucherCollectorCancel, which already holds the
            // loaded denominations.
            _voucher = VoucherCollectorCancel;

            if (!_voucher.Save(OperationId, SqlTrx))
            {
              Log.Error("SaveVoucher(): Error on recording the voucher in the table.");

              return false;
            }

            return true;

          default:
            return true;
        }
      }
      catch (Exception _exception)
      {
        Log.Exception(_exception);
      }

      return false;
    }

    /// <summary>
    /// read the transfer from the database
    /// </summary>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    internal override Boolean DB_Read(SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      // Reads one transfer by its id, and CST_TRANSFER_ID is selected but not read back because Id
      // is already set.
      _sb.AppendLine(" SELECT   CST_TRANSFER_ID                   ");
      _sb.AppendLine("        , CST_SESSION_SOURCE_ID             ");
      _sb.AppendLine("        , CST_SESSION_TARGET_ID             ");
      _sb.AppendLine("        , CST_STATUS                        ");
      _sb.AppendLine("        , CST_OPERATION_SOURCE_ID           ");
      _sb.AppendLine("        , CST_OPERATION_TARGET_ID           ");
      _sb.AppendLine("        , CST_DATE                          ");
      _sb.AppendLine("        , CST_AMOUNT                        ");
      _sb.AppendLine("        , CST_DENOMINATION_DETAIL           ");
      _sb.AppendLine("   FROM   CASHIER_SESSION_TRANSFER          ");
      _sb.AppendLine("   WHERE  CST_TRANSFER_ID  =  @pTransferId  ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pTransferId", SqlDbType.BigInt).Value = Id;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            // If no row matches, the method returns false and leaves every field unchanged.
            if (!_reader.Read())
            {
              return false;
            }

            this.IdSourceCashierSession = (Int64)_reader["CST_SESSION_SOURCE_ID"];
            this.IdTargetCashierSession = (Int64)_reader["CST_SESSION_TARGET_ID"];
            this.IdSourceCashierOperation = (Int64)_reader["CST_OPERATION_SOURCE_ID"];
            // Only the target operation may be NULL, and it becomes 0. The other columns are cast
            // directly, so a NULL there throws and the read returns false.
            this.IdTargetCashierOperation = _reader["CST_OPERATION_TARGET_ID"].Equals(DBNull.Value) ? 0 : (Int64)_reader["CST_OPERATION_TARGET_ID"];
            this.Date = (DateTime)_reader["CST_DATE"];
            this.Amount = (Decimal)_reader["CST_AMOUNT"];
            this.State = (CashierSessionTransferStatus)_reader["CST_STATUS"];
            // The XML denomination detail becomes the list that is later mapped into the cancel
            // voucher.
            FillAmounts = XMLList.XMLToList<CurrencyDenomination>((String)_reader["CST_DENOMINATION_DETAIL"]);
          }
        }

        // Both sessions are loaded only after the reader is closed, so their queries do not run
        // while it is open on the shared connection.
        this.SourceCashierSession = GetOpenedCashierSessionById(this.IdSourceCashierSession, SqlTrx);
        this.TargetCashierSession = GetOpenedCashierSessionById(this.IdTargetCashierSession, SqlTrx);

        // Both sessions record the target session's user as the authorizing user. For example, a
        // target opened by user 12 marks both source and target as authorized by 12. If either
        // lookup returns null, this line throws and the read returns false.
        this.SourceCashierSession.AuthorizedByUserId = this.TargetCashierSession.UserId;
        this.SourceCashierSession.AuthorizedByUserName = this.TargetCashierSession.UserName;
        this.TargetCashierSession.AuthorizedByUserId = this.TargetCashierSession.UserId;
        this.TargetCashierSession.AuthorizedByUserName = this.TargetCashierSession.UserName;

        return true;
      }
      catch (Exception _exception)
      {
        Log.Warning(String.Format("DB_Read(): Error reading Cashier Session. TransferId: {0}", Id));
        Log.Exception(_exception);
      }

      return false;
    }

    /// <summary>
    /// Gets the pending transfers given the cashier session
    /// </summary>
    /// <param name="IdCashierSession"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    private static Collection<CashierTransferReceive> GetPendingTransfersInternal(Int64 IdCashierSession, SqlTransaction SqlTrx)
    {
      CashierTransferReceive _transfer;
      Collection<CashierTransferReceive> _transfer_list;
      _transfer_list = null;

      try
      {
        StringBuilder _sb = new StringBuilder();

        // Selects only ids, and each pending transfer is then loaded through the
        // CashierTransferReceive id constructor.
        _sb.AppendLine("  SELECT   CST_TRANSFER_ID                          ");
        _sb.AppendLine("    FROM   CASHIER_SESSION_TRANSFER                 ");
        _sb.AppendLine("   WHERE   CST_SESSION_TARGET_ID  = @pTargetSession ");
        _sb.AppendLine("     AND   CST_STATUS             = @pStatus        ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pTargetSession", SqlDbType.BigInt).Value = IdCashierSession;
          _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = (Int32)CashierSessionTransferStatus.PENDING;

          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {
            while (_sql_reader.Read())
            {
              _transfer = new CashierTransferReceive((Int64)_sql_reader[0]);

              // The list is created on the first row, so a query with no rows returns null.
              if (_transfer_list == null)
              {
                _transfer_list = new Collection<CashierTransferReceive>();
              }
              _transfer_list.Add(_transfer);
            }
          }
        }
      }
      catch (Exception _ex)
      {
        // On error, the transfers gathered so far are returned, or null if there are none.
        Log.Exception(_ex);
        Log.Warning("Exception throw: Error reading pending transfer collection. CST_SESSION_TARGET_ID: " + IdCashierSession.ToString());
      }

      return _transfer_list;
    }

    #endregion 
  }
}
