// CashierTransfer: base of the transfers of cash between two cashier sessions (send, receive,
// cancel, and their collector variants): the CASHIER_SESSION_TRANSFER row, its operations, the
// cashier movements of both sessions and the voucher.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Database;
using Bralavia.Enums;
using Bralavia.Logger;
using Bralavia.Operations.Application.BusinessLayer.Operations.Dtos;
using Bralavia.Operations.Application.BusinessLayer.Operations.Factory;
using Bralavia.Operations.Application.Controllers.Interfaces;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using WELVOLIA.Common.Domain;
using WELVOLIA.Common.Domain.DTO;
using WELVOLIA.Common.OperationsBusiness;
using WELVOLIA.Common.VoucherBusinessLogic.Factories;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Keeps the state of one transfer between cashier sessions. A send fills Id,
  /// IdSourceCashierOperation, Amount, Date, CashierTransferInfo and sets State to Sent. A receive
  /// fills IdTargetCashierOperation and sets State to Received. Every database step runs on the
  /// SqlTransaction passed in, except UndoOperation, and no method here commits or rolls back that
  /// transaction, so the caller must roll it back when a step returns false.
  /// </summary>
  public class CashierTransfer : ClassBase
  {
    #region Members

    /// <summary>
    /// Shared by every instance; it is built on the first read of OperationsController and then
    /// reused.
    /// </summary>
    private static IOperationsController m_operations_controller;

    #endregion

    #region Properties

    public Int64 IdSourceCashierSession { get; set; }
    public Int64 IdTargetCashierSession { get; set; }
    public Int64 IdSourceCashierOperation { get; set; }
    public Int64 IdTargetCashierOperation { get; set; }
    public DateTime Date { get; set; }
    public Decimal Amount { get; set; }
    public CashierSessionTransferStatus State { get; set; }
    /// <summary>
    /// SaveVoucher reads this list rather than the amounts passed to a send, so a caller that wants
    /// the voucher to list the denominations must fill it.
    /// </summary>
    public List<CurrencyDenomination> FillAmounts { get; set; }
    public List<VoucherTerminalsRefillWithdrawReasonDto> Reasons { get; set; }
    /// <summary>
    /// SaveVoucher writes no voucher unless both this and TargetCashierSession are set, and it
    /// still reports success in that case.
    /// </summary>
    public CashierSessionInfo SourceCashierSession { get; set; }
    public CashierSessionInfo TargetCashierSession { get; set; }
    public Boolean IsKioskTransfer { get; set; }
    /// <summary>
    /// Can be set only by the constructor or by a derived class.
    /// </summary>
    public Boolean IsKioskRedemptionTransfer { get; protected set; }
    public OperationCode KioskOperationCode { get; set; }
    public CASHIER_MOVEMENT KioskCashierMovement { get; set; }
    public CashierSessionTransferInfo CashierTransferInfo { get; set; }
    /// <summary>
    /// Filled by InitCancelTransferCollectorVoucher; nothing in this class saves it.
    /// </summary>
    internal VoucherTransferCollectorCancel VoucherCollectorCancel { get; set; }

    /// <summary>
    /// Lazily builds the controller on first use; InsertOperation reaches the operations business
    /// logic through it.
    /// </summary>
    private static IOperationsController OperationsController
    {
      get
      {
        if (m_operations_controller == null)
        {
          m_operations_controller = InsertOperationFactory.GetOperationsController(Log.GetLogger());
        }

        return m_operations_controller;
      }
    } // OperationsController

    #endregion

    #region Constructors

    /// <summary>
    /// FillAmounts starts as an empty list and not null, so GetCashierSessionTransferInfo and
    /// SaveVoucher can read it before any amounts are loaded. State starts as None until a send,
    /// receive or cancel changes it.
    /// </summary>
    public CashierTransfer(Boolean IsKioskRedemptionTransfer)
    {
      Initialize();
      this.IsKioskRedemptionTransfer = IsKioskRedemptionTransfer;
      this.FillAmounts = new List<CurrencyDenomination>();
      this.State = CashierSessionTransferStatus.None;
    } // CashierTransfer

    #endregion

    #region Public Methods

    //------------------------------------------------------------------------------
    // PURPOSE: Transfers between cashier sessions are offered when the general param allows them
    //          or in gaming hall mode (collector transfers).
    //
    public static Boolean IsEnabled()
    {
      // The general param is read first; gaming hall mode turns transfers on even when the param
      // is false or missing, since false is passed as the fallback value.
      return GeneralParam.GetBoolean("Cashier", "CashierTransfer.Enabled", false) || Misc.IsGamingHallModeEnabled();
    } // IsEnabled

    //------------------------------------------------------------------------------
    // PURPOSE: The cashier session, only when it is open (CS_STATUS OPEN); null otherwise.
    //
    public CashierSessionInfo GetOpenedCashierSessionById(Int64 CashierSessionId, SqlTransaction SqlTrx)
    {
      CashierSessionInfo _session;

      // The status is read inside the caller's transaction before the full session is loaded. A
      // closed session, a missing session and a failed load all return null, so callers can't tell
      // these cases apart.
      if (!IsCashierSessionOpen(CashierSessionId, SqlTrx))
      {
        return null;
      }

      if (!Cashier.GetCashierSessionById(CashierSessionId, out _session, SqlTrx))
      {
        return null;
      }

      return _session;
    } // GetOpenedCashierSessionById

    //------------------------------------------------------------------------------
    // PURPOSE: Marks the transfer cancelled (CST_STATUS); a transfer already received can't be.
    //
    public static Boolean SetTransferWithStatusCancelled(CashierSessionTransferInfo Transfer, SqlTransaction SqlTrx)
    {
      // The in-memory status is checked first. DB_SetTransferStatus checks it again in SQL
      // (CST_STATUS <> Received), so a stale object can't cancel a row that another session has
      // already received; in that case the update matches 0 rows and false is returned.
      if (Transfer == null || Transfer.Status == CashierSessionTransferStatus.Received)
      {
        return false;
      }

      if (!DB_SetTransferStatus(Transfer.Id, CashierSessionTransferStatus.Cancelled, SqlTrx))
      {
        return false;
      }

      // The object changes only after the row is updated, so on failure Transfer keeps its
      // previous status.
      Transfer.Status = CashierSessionTransferStatus.Cancelled;

      return true;
    } // SetTransferWithStatusCancelled

    #endregion

    #region Internal Methods

    //------------------------------------------------------------------------------
    // PURPOSE: The transfer row as loaded in this object.
    //
    internal CashierSessionTransferInfo GetCashierSessionTransferInfo()
    {
      // Builds a fresh DTO from the current properties, so it shows whatever this object holds at
      // the time of the call, not what is stored in the table.
      CashierSessionTransferInfo _info;

      _info = new CashierSessionTransferInfo();
      _info.Id = this.Id;
      _info.SessionSourceId = this.IdSourceCashierSession;
      _info.SessionTargetId = this.IdTargetCashierSession;
      _info.Status = this.State;
      _info.OperationSourceId = this.IdSourceCashierOperation;
      // A target operation id of 0 means "not received yet" and is mapped to null, which matches
      // the NULL that DB_InsertTransfer writes to CST_OPERATION_TARGET_ID.
      _info.OperationTargetId = this.IdTargetCashierOperation == 0 ? (Int64?)null : this.IdTargetCashierOperation;
      _info.DateTime = this.Date;
      _info.Amount = this.Amount;
      _info.DenominationDetail = this.FillAmounts;
      // A null list gives an empty string instead of serialized XML.
      _info.DenominationDetailXML = this.FillAmounts == null ? String.Empty : XMLList.ListToXML(this.FillAmounts);

      return _info;
    } // GetCashierSessionTransferInfo

    //------------------------------------------------------------------------------
    // PURPOSE: Rules of a send: two different sessions, the target open, and something to send
    //          (every denomination with a positive total).
    //
    internal Boolean RuleValidationsSend(List<CurrencyDenomination> FillAmounts, CashierSessionInfo SourceSession, Int64 IdTargetCashierSession, SqlTransaction SqlTrx)
    {
      // The checks run in this order and the first failure is logged and returns false. The only
      // database read is the last check, on the target session.
      if (SourceSession == null)
      {
        Log.Message("RuleValidationsSend(): No source session.");
        return false;
      }

      if (SourceSession.CashierSessionId == IdTargetCashierSession)
      {
        Log.Message("RuleValidationsSend(): Source and target sessions are the same.");
        return false;
      }

      // TotalAmount returns 0 for a null list, so a null FillAmounts stops here before the foreach
      // below could throw. TotalAmount skips null items, so this check alone doesn't catch them.
      // Example: totals 100 and -20 sum to 80 and pass this check, but the loop then rejects the
      // -20.
      if (TotalAmount(FillAmounts) <= 0)
      {
        Log.Message("RuleValidationsSend(): Nothing to transfer.");
        return false;
      }

      foreach (CurrencyDenomination _item in FillAmounts)
      {
        // Only negative totals are rejected; a denomination with a total of 0 passes and is
        // skipped later when the movements are written. Example: 100, 0 and 50 give 150 and are
        // accepted.
        if (_item == null || _item.Denomination == null || _item.Denomination.Total < 0)
        {
          Log.Message("RuleValidationsSend(): Invalid denomination.");
          return false;
        }
      }

      if (!IsCashierSessionOpen(IdTargetCashierSession, SqlTrx))
      {
        Log.Message("RuleValidationsSend(): Target session is not open.");
        return false;
      }

      return true;
    } // RuleValidationsSend

    //------------------------------------------------------------------------------
    // PURPOSE: Sends the amounts from the source session: its operation, the movements that take
    //          the amounts out of the source session, the transfer row (Sent) and the voucher.
    //
    internal Boolean TransferCreditToCashierSession(CashierSessionInfo SourceSession, Int64 IdTargetCashierSession, List<CurrencyDenomination> FillAmounts,
                                                    SqlTransaction SqlTrx, Int32? GamingTableId, Boolean IsKioskTransfer, OperationCode KioskOperationCode,
                                                    CASHIER_MOVEMENT KioskCashierMovement, Boolean IsCollector)
    {
      // Steps, all on SqlTrx: validate, insert the source operation, write movements that take the
      // amounts out, insert the transfer row as Sent, copy its data into this object, save the
      // voucher, then update the gaming table session. The first step that fails ends the method
      // with false, and the steps already done stay in the caller's uncommitted transaction.
      CashierSessionTransferInfo _transfer;
      CASHIER_MOVEMENT _movement;
      Int64 _operation_id;
      Int64 _transfer_id;

      try
      {
        if (!RuleValidationsSend(FillAmounts, SourceSession, IdTargetCashierSession, SqlTrx))
        {
          return false;
        }

        // A kiosk transfer uses the movement type and operation code supplied by the caller; any
        // other send uses FILLER_OUT and TRANSFER_CREDIT_OUT.
        _movement = IsKioskTransfer ? KioskCashierMovement : CASHIER_MOVEMENT.FILLER_OUT;

        if (!InsertOperation(IsKioskTransfer ? KioskOperationCode : OperationCode.TRANSFER_CREDIT_OUT, SourceSession, TotalAmount(FillAmounts), out _operation_id, SqlTrx))
        {
          Log.Message("TransferCreditToCashierSession(): Failed to insert the operation.");
          return false;
        }

        // Passing true as IsOutput makes every movement amount negative in the source session,
        // each one related to the target session id.
        if (!InsertMovements(_movement, _operation_id, SourceSession, IdTargetCashierSession, FillAmounts, GamingTableId, true, SqlTrx))
        {
          Log.Message("TransferCreditToCashierSession(): Failed to insert the cashier movements.");
          return false;
        }

        _transfer = new CashierSessionTransferInfo();
        _transfer.SessionSourceId = SourceSession.CashierSessionId;
        _transfer.SessionTargetId = IdTargetCashierSession;
        _transfer.Status = CashierSessionTransferStatus.Sent;
        _transfer.OperationSourceId = _operation_id;
        // Stays null until ReceiveCreditFromCashierSession sets it.
        _transfer.OperationTargetId = null;
        _transfer.DateTime = WGDB.Now;
        _transfer.Amount = TotalAmount(FillAmounts);
        _transfer.DenominationDetail = FillAmounts;
        _transfer.DenominationDetailXML = XMLList.ListToXML(FillAmounts);

        if (!DB_InsertTransfer(_transfer, out _transfer_id, SqlTrx))
        {
          Log.Message("TransferCreditToCashierSession(): Failed to insert the transfer.");
          return false;
        }

        _transfer.Id = _transfer_id;
        // These properties are set before SaveVoucher because the voucher code reads the instance
        // state, not the local transfer.
        this.Id = _transfer_id;
        this.IdSourceCashierOperation = _operation_id;
        this.Amount = _transfer.Amount;
        this.Date = _transfer.DateTime;
        this.State = CashierSessionTransferStatus.Sent;
        this.CashierTransferInfo = _transfer;

        if (!SaveVoucher(_movement, _operation_id, SqlTrx, IsKioskTransfer))
        {
          Log.Message("TransferCreditToCashierSession(): Failed to save the voucher.");
          return false;
        }

        // The send succeeds only if the gaming table step succeeds too; that step returns true
        // when there is no table or no chips.
        return UpdateGamingTableSession(_movement, SourceSession, FillAmounts, GamingTableId, SqlTrx);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // TransferCreditToCashierSession

    //------------------------------------------------------------------------------
    // PURPOSE: Receives a sent transfer into the target session: its operation, the movements that
    //          bring the amounts in, the transfer row (Received, target operation) and the voucher.
    //
    internal Boolean ReceiveCreditFromCashierSession(CashierSessionInfo TargetSession, CashierSessionTransferInfo Transfer, Int32? GamingTableId, SqlTransaction SqlTrx,
                                                     Boolean IsKioskTransfer, OperationCode KioskOperationCode, CASHIER_MOVEMENT KioskCashierMovement, Boolean IsCollector)
    {
      // Mirrors the send: check the transfer, insert the target operation, write movements that
      // bring the amounts in, mark the row Received, save the voucher, then update the gaming
      // table session. All of it runs on SqlTrx, and a false result leaves the earlier steps for
      // the caller to roll back.
      CASHIER_MOVEMENT _movement;
      Int64 _operation_id;

      try
      {
        if (TargetSession == null || Transfer == null)
        {
          return false;
        }

        // Only a transfer still in Sent status and addressed to this session can be received.
        // Example: a transfer whose SessionTargetId is 20 fails here when TargetSession is 21.
        if (Transfer.Status != CashierSessionTransferStatus.Sent || Transfer.SessionTargetId != TargetSession.CashierSessionId)
        {
          Log.Message("ReceiveCreditFromCashierSession(): The transfer is not pending for this session.");
          return false;
        }

        _movement = IsKioskTransfer ? KioskCashierMovement : CASHIER_MOVEMENT.FILLER_IN;

        if (!InsertOperation(IsKioskTransfer ? KioskOperationCode : OperationCode.TRANSFER_CREDIT_IN, TargetSession, Transfer.Amount, out _operation_id, SqlTrx))
        {
          Log.Message("ReceiveCreditFromCashierSession(): Failed to insert the operation.");
          return false;
        }

        // The movements come from the stored DenominationDetail, not from FillAmounts. IsOutput is
        // false, so the amounts stay positive, and each movement is related back to the source
        // session.
        if (!InsertMovements(_movement, _operation_id, TargetSession, Transfer.SessionSourceId, Transfer.DenominationDetail, GamingTableId, false, SqlTrx))
        {
          Log.Message("ReceiveCreditFromCashierSession(): Failed to insert the cashier movements.");
          return false;
        }

        // Set before the update because DB_SetTransferReceived writes OperationTargetId from this
        // object.
        Transfer.Status = CashierSessionTransferStatus.Received;
        Transfer.OperationTargetId = _operation_id;

        // The SQL also requires the stored status to be Sent, so a row that was cancelled or
        // received in the meantime updates 0 rows and this returns false.
        if (!DB_SetTransferReceived(Transfer, SqlTrx))
        {
          Log.Message("ReceiveCreditFromCashierSession(): Failed to update the transfer.");
          return false;
        }

        this.IdTargetCashierOperation = _operation_id;
        // State must be Received before SaveVoucher so that a kiosk receive gets the received
        // voucher instead of the sent one.
        this.State = CashierSessionTransferStatus.Received;

        if (!SaveVoucher(_movement, _operation_id, SqlTrx, IsKioskTransfer))
        {
          Log.Message("ReceiveCreditFromCashierSession(): Failed to save the voucher.");
          return false;
        }

        return UpdateGamingTableSession(_movement, TargetSession, Transfer.DenominationDetail, GamingTableId, SqlTrx);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // ReceiveCreditFromCashierSession

    //------------------------------------------------------------------------------
    // PURPOSE: Cancels a transfer not yet received (its source operation is undone by the
    //          caller): the row gets the Cancelled status.
    //
    internal Boolean CancelTransferFromCashierSession(CashierSessionInfo SessionInfo, CashierSessionTransferInfo Transfer, Int32? GamingTableId, SqlTransaction SqlTrx)
    {
      // Only the status of the row changes here; this method writes no movements, operations or
      // vouchers. SessionInfo is checked only for null.
      try
      {
        if (SessionInfo == null || Transfer == null)
        {
          return false;
        }

        // A Cancelled or Sent transfer passes this check. DB_SetTransferStatus repeats the
        // Received check in SQL.
        if (Transfer.Status == CashierSessionTransferStatus.Received)
        {
          Log.Message("CancelTransferFromCashierSession(): A received transfer can't be cancelled.");
          return false;
        }

        if (!DB_SetTransferStatus(Transfer.Id, CashierSessionTransferStatus.Cancelled, SqlTrx))
        {
          return false;
        }

        Transfer.Status = CashierSessionTransferStatus.Cancelled;
        this.State = CashierSessionTransferStatus.Cancelled;

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // CancelTransferFromCashierSession

    #endregion

    #region Protected Methods

    //------------------------------------------------------------------------------
    // PURPOSE: Undoes the source operation of the transfer in its own transaction, committed only
    //          when undone; the undo operation id is kept in the transfer.
    //
    protected void UndoOperation(CashierSessionTransferInfo Transfer)
    {
      // Uses its own DB_TRX instead of the caller's transaction, so the undo is committed
      // independently of any transaction the caller has open. The method returns nothing; the only
      // sign of success is that Transfer.OperationIdForUndo is set.
      OperationUndo.InputUndoOperation _input;
      CashierSessionInfo _source_session;
      ArrayList _voucher_list;

      using (DB_TRX _db_trx = new DB_TRX())
      {
        if (!Cashier.GetCashierSessionById(Transfer.SessionSourceId, out _source_session, _db_trx.SqlTransaction))
        {
          // If the source session can't be loaded, the method returns without undoing anything and
          // without committing.
          return;
        }

        _input = new OperationUndo.InputUndoOperation();
        _input.CardData = new CardData();
        _input.CashierSessionInfo = _source_session;
        _input.CodeOperation = OperationCode.CASHIER_OPERATION_UNDO;
        // No undo voucher is requested here. OperationIdOfUndo starts at 0 and is read back after
        // the call, holding the id of the undo operation.
        _input.GenerateVoucherForUndo = false;
        _input.OperationId = 0;
        _input.OperationIdForUndo = Transfer.OperationSourceId;
        _input.OperationIdOfUndo = 0;

        if (OperationUndo.UndoOperation(_input, false, out _voucher_list, _db_trx.SqlTransaction))
        {
          Transfer.OperationIdForUndo = _input.OperationIdOfUndo;
          // The commit happens only when the undo succeeds; otherwise the DB_TRX is disposed
          // without a commit.
          _db_trx.Commit();
        }
      }
    } // UndoOperation

    //------------------------------------------------------------------------------
    // PURPOSE: The voucher of a collector cancel, for both sessions of the transfer.
    //
    protected void InitCancelTransferCollectorVoucher(Int64 OperationId, Int64 SourceCashierSessionId, Int64 TargetCashierSessionId, SqlTransaction SqlTrx)
    {
      VoucherTransferCollectorCancelDto _voucher_information;

      // The factory builds the voucher data for both sessions and the operation id is added
      // afterwards. The voucher is only kept in VoucherCollectorCancel; saving it is left to other
      // code.
      _voucher_information = new VoucherTransferCollectorCancelFactory().Create(PrintMode.Print, SourceCashierSessionId, TargetCashierSessionId, SqlTrx);
      _voucher_information.OperationId = OperationId;

      VoucherCollectorCancel = new VoucherTransferCollectorCancel(_voucher_information, SqlTrx);
    } // InitCancelTransferCollectorVoucher

    //------------------------------------------------------------------------------
    // PURPOSE: The cashier movements of a collector cancel in a session (a new operation when
    //          OperationId is 0): cancelling a received transfer (collector to collector) takes
    //          the amounts out of the session, any other cancel gives them back.
    //
    protected Boolean InsertMovements(CASHIER_MOVEMENT MovementType, Int64 OperationId, CashierSessionInfo SessionInfo, Int64 SourceCashierSessionId,
                                      Int64 CashierSessionId, List<CurrencyDenomination> Denominations, Int32? GamingTableId, out Int64 MovementsOperationId,
                                      SqlTransaction SqlTrx)
    {
      Int64 _related_session_id;

      // An OperationId of 0 means no operation exists yet, so a CASHIER_OPERATION_UNDO operation
      // for the total is inserted and its id is returned through MovementsOperationId.
      MovementsOperationId = OperationId;

      if (MovementsOperationId == 0)
      {
        if (!InsertOperation(OperationCode.CASHIER_OPERATION_UNDO, SessionInfo, TotalAmount(Denominations), out MovementsOperationId, SqlTrx))
        {
          return false;
        }
      }

      // The related session is the other side of the transfer. Example: with source 10 and
      // CashierSessionId 20, movements in session 10 are related to 20, and movements in session
      // 20 are related to 10.
      _related_session_id = SessionInfo.CashierSessionId == SourceCashierSessionId ? CashierSessionId : SourceCashierSessionId;

      // Only CANCEL_TRANSFER_COLLECTOR_TO_COLLECTOR writes negative amounts; every other movement
      // type adds the amounts to the session.
      return InsertMovements(MovementType, MovementsOperationId, SessionInfo, _related_session_id, Denominations, GamingTableId,
                             MovementType == CASHIER_MOVEMENT.CANCEL_TRANSFER_COLLECTOR_TO_COLLECTOR, SqlTrx);
    } // InsertMovements

    //------------------------------------------------------------------------------
    // PURPOSE: The voucher of a send or a receive, with its denominations, saved with the
    //          operation.
    //
    protected virtual Boolean SaveVoucher(CASHIER_MOVEMENT MovementType, Int64 OperationId, SqlTransaction SqlTrx, Boolean IsKioskTransfer = false)
    {
      // Virtual so that derived transfers can replace the voucher.
      WELVOLIA.CommonA.Voucher _voucher;

      try
      {
        // Missing session info skips the voucher and still counts as success, so the send or
        // receive goes on.
        if (SourceCashierSession == null || TargetCashierSession == null)
        {
          return true;
        }

        // FILLER_IN, or a kiosk transfer whose State is already Received, gets the received
        // voucher; every other case, including a kiosk send, gets the sent voucher.
        if (MovementType == CASHIER_MOVEMENT.FILLER_IN || (IsKioskTransfer && this.State == CashierSessionTransferStatus.Received))
        {
          _voucher = new VoucherTransferCashiersReceived(OperationId, CashierVoucherType.NotSet, SourceCashierSession, TargetCashierSession, PrintMode.Print, SqlTrx);
        }
        else
        {
          _voucher = new VoucherTransferCashiersSent(OperationId, CashierVoucherType.NotSet, SourceCashierSession, TargetCashierSession, PrintMode.Print, SqlTrx);
        }

        // Loads the FillAmounts property of this object, not the denominations of the Transfer
        // that was received.
        _voucher.LoadDenominations(FillAmounts);

        if (!_voucher.Save(OperationId, SqlTrx))
        {
          Log.Error("SaveVoucher(): Error on recording the voucher in the table.");
          return false;
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // SaveVoucher

    //------------------------------------------------------------------------------
    // PURPOSE: The chips of the transfer on the open session of the gaming table: chips coming
    //          in are fills (GTS_FILLS_CHIPS_AMOUNT), chips going out credits
    //          (GTS_CREDITS_CHIPS_AMOUNT). Nothing to do without a gaming table or chips.
    //
    protected Boolean UpdateGamingTableSession(CASHIER_MOVEMENT MovementType, CashierSessionInfo SessionInfo, List<CurrencyDenomination> Denominations,
                                               Int32? GamingTableId, SqlTransaction SqlTrx)
    {
      // Only casino chip denominations count here. Both directions add a positive sum; the
      // movement type only decides which column the sum goes to.
      GamingTablesSessions _session;
      StringBuilder _sb;
      Decimal _chips;
      Boolean _is_output;

      // With no table or no denomination list, there is nothing to update and the method reports
      // success.
      if (!GamingTableId.HasValue || Denominations == null)
      {
        return true;
      }

      _chips = 0;
      foreach (CurrencyDenomination _item in Denominations)
      {
        // Items are skipped when the currency, its ISO code or the denomination is missing, or
        // when the currency isn't a casino chip. Example: chips of 500 and 200 plus 1000 in cash
        // give 700.
        if (_item != null && _item.Currency != null && _item.Denomination != null && _item.Currency.IsoCode != null && _item.Currency.IsCasinoChip)
        {
          _chips += _item.Denomination.Total;
        }
      }

      // No chips counts as success, so a cash-only transfer doesn't need an open table session.
      if (_chips == 0)
      {
        return true;
      }

      try
      {
        // Once there are chips, the table must have an open session, or the whole transfer step
        // fails.
        if (!GamingTablesSessions.GetOpenedSession(GamingTableId.Value, out _session, SqlTrx) || _session == null)
        {
          return false;
        }

        // FILLER_OUT and a collector-to-collector cancel count as chips leaving; every other
        // movement, including any kiosk movement, counts as a fill.
        _is_output = MovementType == CASHIER_MOVEMENT.FILLER_OUT || MovementType == CASHIER_MOVEMENT.CANCEL_TRANSFER_COLLECTOR_TO_COLLECTOR;

        _sb = new StringBuilder();
        _sb.AppendLine(" UPDATE   GAMING_TABLES_SESSIONS ");
        if (_is_output)
        {
          // ISNULL makes a NULL column behave as 0, so the first addition stores the chip sum
          // itself.
          _sb.AppendLine("    SET   GTS_CREDITS_CHIPS_AMOUNT = ISNULL(GTS_CREDITS_CHIPS_AMOUNT, 0) + @pChips ");
        }
        else
        {
          _sb.AppendLine("    SET   GTS_FILLS_CHIPS_AMOUNT = ISNULL(GTS_FILLS_CHIPS_AMOUNT, 0) + @pChips ");
        }
        _sb.AppendLine("  WHERE   GTS_GAMING_TABLE_SESSION_ID = @pSessionId ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pChips", SqlDbType.Money).Value = _chips;
          _cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = _session.GamingTableSessionId;

          // Exactly one table session row must be updated for this to succeed.
          return _cmd.ExecuteNonQuery() == 1;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // UpdateGamingTableSession

    #endregion

    #region Private Methods

    // Inserts the transfer row (CASHIER_SESSION_TRANSFER); its id is the new CST_TRANSFER_ID.
    private static Boolean DB_InsertTransfer(CashierSessionTransferInfo Transfer, out Int64 TransferId, SqlTransaction SqlTrx)
    {
      // The insert and SCOPE_IDENTITY run in one batch, so the output parameter gets the identity
      // created by this insert. CST_OPERATION_TARGET_ID is always inserted as NULL, whatever the
      // DTO holds.
      StringBuilder _sb;
      SqlParameter _param_id;

      TransferId = 0;

      _sb = new StringBuilder();
      _sb.AppendLine(" INSERT INTO   CASHIER_SESSION_TRANSFER    ");
      _sb.AppendLine("             ( CST_SESSION_SOURCE_ID       ");
      _sb.AppendLine("             , CST_SESSION_TARGET_ID       ");
      _sb.AppendLine("             , CST_STATUS                  ");
      _sb.AppendLine("             , CST_OPERATION_SOURCE_ID     ");
      _sb.AppendLine("             , CST_OPERATION_TARGET_ID     ");
      _sb.AppendLine("             , CST_DATE                    ");
      _sb.AppendLine("             , CST_AMOUNT                  ");
      _sb.AppendLine("             , CST_DENOMINATION_DETAIL )   ");
      _sb.AppendLine("      VALUES ( @pSourceId                  ");
      _sb.AppendLine("             , @pTargetId                  ");
      _sb.AppendLine("             , @pStatus                    ");
      _sb.AppendLine("             , @pSourceOperationId         ");
      _sb.AppendLine("             , NULL                        ");
      _sb.AppendLine("             , @pDate                      ");
      _sb.AppendLine("             , @pAmount                    ");
      _sb.AppendLine("             , @pDetail )                  ");
      _sb.AppendLine("         SET   @pTransferId = SCOPE_IDENTITY() ");

      using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
      {
        _cmd.Parameters.Add("@pSourceId", SqlDbType.BigInt).Value = Transfer.SessionSourceId;
        _cmd.Parameters.Add("@pTargetId", SqlDbType.BigInt).Value = Transfer.SessionTargetId;
        _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = (Int32)Transfer.Status;
        _cmd.Parameters.Add("@pSourceOperationId", SqlDbType.BigInt).Value = Transfer.OperationSourceId;
        _cmd.Parameters.Add("@pDate", SqlDbType.DateTime).Value = Transfer.DateTime;
        _cmd.Parameters.Add("@pAmount", SqlDbType.Money).Value = Transfer.Amount;
        // A null XML is stored as an empty string.
        _cmd.Parameters.Add("@pDetail", SqlDbType.NVarChar).Value = Transfer.DenominationDetailXML ?? String.Empty;
        _param_id = _cmd.Parameters.Add("@pTransferId", SqlDbType.BigInt);
        _param_id.Direction = ParameterDirection.Output;

        if (_cmd.ExecuteNonQuery() != 1)
        {
          return false;
        }

        TransferId = Convert.ToInt64(_param_id.Value);
      }

      // An id of 0 or less counts as failure even when the insert reported one row.
      return TransferId > 0;
    } // DB_InsertTransfer

    // A sent transfer becomes received, with the operation of the target session.
    private static Boolean DB_SetTransferReceived(CashierSessionTransferInfo Transfer, SqlTransaction SqlTrx)
    {
      // Updates exactly one row only when the id exists and the stored status is still Sent; any
      // other case returns false.
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine(" UPDATE   CASHIER_SESSION_TRANSFER                   ");
      _sb.AppendLine("    SET   CST_STATUS              = @pReceived       ");
      _sb.AppendLine("        , CST_OPERATION_TARGET_ID = @pTargetOperationId ");
      _sb.AppendLine("  WHERE   CST_TRANSFER_ID         = @pTransferId     ");
      _sb.AppendLine("    AND   CST_STATUS              = @pSent           ");

      using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
      {
        _cmd.Parameters.Add("@pReceived", SqlDbType.Int).Value = (Int32)CashierSessionTransferStatus.Received;
        _cmd.Parameters.Add("@pSent", SqlDbType.Int).Value = (Int32)CashierSessionTransferStatus.Sent;
        // A null OperationTargetId is sent as DBNull, so the column stays NULL.
        _cmd.Parameters.Add("@pTargetOperationId", SqlDbType.BigInt).Value = Transfer.OperationTargetId.HasValue ? (Object)Transfer.OperationTargetId.Value : DBNull.Value;
        _cmd.Parameters.Add("@pTransferId", SqlDbType.BigInt).Value = Transfer.Id;

        return _cmd.ExecuteNonQuery() == 1;
      }
    } // DB_SetTransferReceived

    // Only a transfer not yet received changes its status.
    private static Boolean DB_SetTransferStatus(Int64 TransferId, CashierSessionTransferStatus Status, SqlTransaction SqlTrx)
    {
      // Exceptions are logged and turned into false, unlike DB_InsertTransfer and
      // DB_SetTransferReceived, which let them reach their callers.
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine(" UPDATE   CASHIER_SESSION_TRANSFER       ");
      _sb.AppendLine("    SET   CST_STATUS      = @pStatus     ");
      _sb.AppendLine("  WHERE   CST_TRANSFER_ID = @pTransferId ");
      _sb.AppendLine("    AND   CST_STATUS     <> @pReceived   ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = (Int32)Status;
          _cmd.Parameters.Add("@pReceived", SqlDbType.Int).Value = (Int32)CashierSessionTransferStatus.Received;
          _cmd.Parameters.Add("@pTransferId", SqlDbType.BigInt).Value = TransferId;

          return _cmd.ExecuteNonQuery() == 1;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DB_SetTransferStatus

    /// <summary>
    /// A null list totals 0, and null items or items without a denomination are skipped. Example:
    /// 100, null and 50 give 150.
    /// </summary>
    private static Decimal TotalAmount(List<CurrencyDenomination> Denominations)
    {
      Decimal _total;

      _total = 0;
      if (Denominations == null)
      {
        return _total;
      }

      foreach (CurrencyDenomination _item in Denominations)
      {
        if (_item != null && _item.Denomination != null)
        {
          _total += _item.Denomination.Total;
        }
      }

      return _total;
    } // TotalAmount

    /// <summary>
    /// A missing session row makes ExecuteScalar return null, and a NULL status gives DBNull; both
    /// count as not open.
    /// </summary>
    private static Boolean IsCashierSessionOpen(Int64 CashierSessionId, SqlTransaction SqlTrx)
    {
      Object _status;

      using (SqlCommand _cmd = new SqlCommand("SELECT CS_STATUS FROM CASHIER_SESSIONS WHERE CS_SESSION_ID = @pSessionId", SqlTrx.Connection, SqlTrx))
      {
        _cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = CashierSessionId;
        _status = _cmd.ExecuteScalar();
      }

      return _status != null && _status != DBNull.Value && (CASHIER_SESSION_STATUS)Convert.ToInt32(_status) == CASHIER_SESSION_STATUS.OPEN;
    } // IsCashierSessionOpen

    private static Boolean InsertOperation(OperationCode Code, CashierSessionInfo Session, Decimal Amount, out Int64 OperationId, SqlTransaction SqlTrx)
    {
      InsertOperationRequestDto _request;
      Bralavia.Domain.BusinessLayer.Dtos.ResponseDto<Int64> _response;

      OperationId = 0;
      // Only the code, the session id and the amount come from the caller; the other arguments are
      // fixed zeros.
      _request = new InsertOperationsFactory().Create(Code, 0, Session.CashierSessionId, 0, Amount, 0);
      _response = OperationsController.OperationsBusinessLogic.InsertOperation(_request, SqlTrx);

      // A null response, a failed response, or a returned id of 0 all count as failure.
      if (_response == null || !_response.Success)
      {
        return false;
      }

      OperationId = _response.DataOut;

      return OperationId != 0;
    } // InsertOperation

    // One movement for each denomination, related to the other session of the transfer.
    private static Boolean InsertMovements(CASHIER_MOVEMENT MovementType, Int64 OperationId, CashierSessionInfo Session, Int64 RelatedSessionId,
                                           List<CurrencyDenomination> Denominations, Int32? GamingTableId, Boolean IsOutput, SqlTransaction SqlTrx)
    {
      // Writes one movement for each denomination and saves them all with a single Save call on
      // the caller's transaction.
      CashierMovementsTable _movements;
      Decimal _amount;

      // A null or empty list fails, so a receive whose DenominationDetail is empty stops here.
      if (Denominations == null || Denominations.Count == 0)
      {
        return false;
      }

      _movements = new CashierMovementsTable(Session);

      foreach (CurrencyDenomination _item in Denominations)
      {
        // Items with a total of 0 write no movement.
        if (_item == null || _item.Denomination == null || _item.Denomination.Total == 0)
        {
          continue;
        }

        // Outgoing amounts are negated. Example: a 100 denomination sent out is written as -100.
        _amount = IsOutput ? -_item.Denomination.Total : _item.Denomination.Total;

        // A denomination without a currency gets an empty ISO code and the CURRENCY type.
        _movements.Add(OperationId, MovementType, _amount, 0,
                       iSOCode: _item.Currency != null ? _item.Currency.IsoCode : String.Empty,
                       denomination: _item.Denomination.Denominacion,
                       related_id: RelatedSessionId,
                       currency_type: _item.Currency != null ? _item.Currency.Type : CurrencyExchangeType.CURRENCY,
                       cage_currency_type: _item.Denomination.Type);
      }

      return _movements.Save(SqlTrx);
    } // InsertMovements

    #endregion
  } // CashierTransfer
}
