/*
 * Runs gaming-hall cashier operations on terminals inside SQL transactions: stacker changes,
 * collection with hopper refill, hopper refills with or without cashier-side movements, cancelling
 * a collection, and withdrawing money. Most public methods first insert an operation record. They
 * then write, per terminal, cashier movements and money collection updates, plus cage movements
 * and cage stock changes when the collect or refill setting read in the constructor is off. The
 * collect, refill and withdraw batches end by saving a voucher under the operation id. The nested
 * SessionOperation keeps the terminal sessions and operation ids that its Build and Insert methods
 * fill and the movement helpers later read, so those methods must run first for each terminal.
 * Steps report failure by returning false, and callers then stop before committing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using WELVOLIA.Common.OperationsBusiness;
using WELVOLIA.Common.VoucherBusinessLogic.Factories;
using Bralavia.Constants.Legacy;
using Bralavia.Constants.Legacy.Cages;
using Bralavia.Database;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Enums;
using Bralavia.Logger;
using Bralavia.Logger.PerformanceLog;
using Bralavia.Operations.Application.BusinessLayer.Operations.Dtos;
using Bralavia.Operations.Application.Controllers.Interfaces;
using Bralavia.Vouchers.Application.Common.Enums;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;
using SharedDefinitions = Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.Common.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using WELVOLIA.Common.MexicoRoute;
using VoucherTerminalsWithdrawMoney = WELVOLIA.CommonA.VoucherTerminalsWithdrawMoney;
using VoucherTerminalsWithdrawMoneyDetail = WELVOLIA.CommonA.VoucherTerminalsWithdrawMoneyDetail;
using VoucherTerminalsWithdrawMoneyDetailHeader = WELVOLIA.CommonA.VoucherTerminalsWithdrawMoneyDetailHeader;
using VoucherTerminalsWithdrawMoneyTotalAmount = WELVOLIA.CommonA.VoucherTerminalsWithdrawMoneyTotalAmount;

namespace WELVOLIA.Common.GamingHall
{
  public partial class TerminalCashierCollection
  {
    #region Members

    /// <summary>
    /// Limits how long TerminalsChangeStacker blocks in its second transaction; raising it gives
    /// slow terminals more time but keeps the caller waiting longer before unconfirmed terminals
    /// are reported in the error list.
    /// </summary>
    private const Int32 MAX_TIME_SECONDS_TO_VALIDATE_CHANGE_STACKER = 10;

    /// <summary>
    /// Session of the operating cashier, taken from the constructor argument's Copy. It is the
    /// session that gets the cashier-side movements, closes voucher cashier information and
    /// supplies the authorizing user that is copied onto terminal sessions.
    /// </summary>
    private CashierSessionInfo m_cashier_session = null;
    /// <summary>
    /// Controller used by this class's own operation inserts (stacker change and money withdraw);
    /// SessionOperation builds its own instance for the operations it creates.
    /// </summary>
    private IOperationsController operationsController = WELVOLIA.Common.OperationsBusiness.InsertOperationFactory.GetOperationsController(Log.GetLogger());

    /// <summary>
    /// When false, a collect goes to the cage: MovementsToCollectAndRefillTerminal writes cage
    /// movements and updates cage stock, and TerminalCancelCollect checks cage stock and undoes
    /// CASHIER_COLLECT_REFILL_CAGE instead of CASHIER_COLLECT_REFILL.
    /// </summary>
    private Boolean m_is_collect_to_cashier = false;
    /// <summary>
    /// When false, every refill writes a ToTerminal cage movement and, for active terminals, takes
    /// the denominations from cage stock; it also picks CASHIER_REFILL_CAGE over CASHIER_REFILL for
    /// the refill operation and voucher.
    /// </summary>
    private Boolean m_is_refill_to_cashier = false;
    #endregion // Members

    #region Constructor
    /// <summary>
    /// Rejects a null session or one whose id is below 1 by throwing, so every later method can use
    /// m_cashier_session.CashierSessionId without checks.
    /// </summary>
    public TerminalCashierCollection(CashierSessionInfo CashierSessionInfo)
    {
      if (CashierSessionInfo == null || CashierSessionInfo.CashierSessionId < 1)
      {
        throw new Exception("The CashierSessionInfo object is invalid");
      }

      m_cashier_session = CashierSessionInfo.Copy();
      // Both settings are read once here; a change made after construction is not seen by this
      // instance.
      m_is_collect_to_cashier = WELVOLIA.CommonA.GamingHall.GamingHallBL.IsCollectToCashier();
      m_is_refill_to_cashier = WELVOLIA.CommonA.GamingHall.GamingHallBL.IsRefillToCashier();
    }
    #endregion

    #region Members
    /// <summary>
    /// Runs in two separate transactions. The first inserts one TERMINAL_CHANGE_STACKER operation
    /// and queues a change-stacker command for each terminal. The second polls until the money
    /// collections turn PENDING. Returns true once polling ends even if some terminals landed in
    /// TerminalsWithError, and false only when the operation insert fails or an exception is
    /// thrown.
    /// </summary>
    public bool TerminalsChangeStacker(ref List<GamingHallTerminalCollect> Terminals, out List<GamingHallTerminalCollect> TerminalsWithError)
    {
      long _operation_id = 0;
      TerminalsWithError = new List<GamingHallTerminalCollect>();

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          // All numeric arguments except the session id are zero, so this operation carries no
          // amount; it only groups the movements written later by ValidateChangeStacker.
          InsertOperationRequestDto _request = CommonOperationsFactory.Create(m_cashier_session.CashierSessionId).Create(OperationCode.TERMINAL_CHANGE_STACKER, 0, m_cashier_session.CashierSessionId, 0, 0, 0, 0, 0, 0, string.Empty);
          ResponseDto<long> _result = operationsController.OperationsBusinessLogic.InsertOperation(_request, _db_trx.SqlTransaction);
          _operation_id = _result.DataOut;

          // DataOut is read before this check; on failure the method returns inside the using
          // block without committing, so no command is queued.
          if (!_result.Success)
          {
            Log.Message("Error on TerminalsChangeStacker: Could not create a valid operation id");
            return false;
          }

          // ChangeStackerGamingHall only logs a failed command insert, so one terminal's failure
          // does not stop the loop; that terminal simply never reaches PENDING and ends in the
          // error list.
          foreach (GamingHallTerminalCollect _terminal in Terminals)
          {
            ChangeStackerGamingHall(_terminal.TerminalId, _operation_id, _db_trx.SqlTransaction);
          }

          // Committing here makes the queued commands visible to other connections before polling
          // starts; polling in the same transaction would hold them back.
          _db_trx.SqlTransaction.Commit();
        }

        // Polling gets its own transaction so the movements and meters it writes are committed
        // together once the wait ends.
        using (DB_TRX _db_trx = new DB_TRX())
        {
          ValidateChangeStacker(ref Terminals, ref TerminalsWithError, _operation_id, _db_trx.SqlTransaction);
          _db_trx.SqlTransaction.Commit();
          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Opens its own transaction around the main overload. It commits only when that overload
    /// returns true; otherwise the transaction is left uncommitted.
    /// </summary>
    public bool TerminalsCollectAndRefill(ref List<GamingHallTerminalCollect> TerminalsToCollectoAndRefill, Currency AddCashToCollectFromCashier, out List<GamingHallTerminalCollect> TerminalsWithError, out VoucherTerminalsCollect Voucher)
    {
      bool _result = false;

      using(DB_TRX _db_trx = new DB_TRX())
      {
        _result = TerminalsCollectAndRefill(ref TerminalsToCollectoAndRefill, AddCashToCollectFromCashier, out TerminalsWithError, out Voucher, _db_trx.SqlTransaction);

        if (_result)
        {
          // The method's result becomes the commit's result, so a failed commit turns a successful
          // collection into false.
          _result = _db_trx.Commit();
        }
      }

      return _result;
    }

    /// <summary>
    /// Works in the caller's transaction. It inserts the cashier collect/refill operation and then
    /// handles the terminals in order. For each terminal it confirms the stacker change, forcing it
    /// when the money collection is still OPEN. It then builds the terminal sessions, closes meters
    /// and runs CollectAndRefillTerminal. The first terminal that is not collected ends the method
    /// with false, and the caller must not commit. On success it saves one voucher for all
    /// processed terminals.
    /// </summary>
    public bool TerminalsCollectAndRefill(ref List<GamingHallTerminalCollect> TerminalsToCollectoAndRefill, Currency AddCashToCollectFromCashier, out List<GamingHallTerminalCollect> TerminalsWithError, out VoucherTerminalsCollect Voucher, SqlTransaction Trx)
    {
      using (PerformanceMeter _PerfomanceCounterMethod = new PerformanceMeter("terminalsCollectAndRefill", true, true))
      {
        Voucher = null;
        TerminalsWithError = new List<GamingHallTerminalCollect>();
        List<GamingHallTerminalCollect> _terminals_processed = new List<GamingHallTerminalCollect>();
        CashierSession _cs = new CashierSession();
        CASHIER_SESSION_STATUS _cs_status;
        Int64 _operation_id = 0;
        try
        {
          var _session_operation = new SessionOperation();

          // Sets SessionOperation.OperationIdCashier, which every later cashier movement and the
          // voucher use; no later call in this method changes it.
          if (!_session_operation.InsertCashierCollectRefillMovement(TerminalsToCollectoAndRefill, m_cashier_session, m_is_collect_to_cashier, AddCashToCollectFromCashier.Decimal, Trx))
          {
            return false;
          }

          // Cash the cashier adds to the collection is booked as a CASH_IN_DIVISA movement under
          // that operation. It is also counted in the operation's total.
          if (AddCashToCollectFromCashier > 0)
          {
            InsertCashierMovements(CASHIER_MOVEMENT.CASH_IN_DIVISA,
                                   _session_operation.OperationIdCashier,
                                   m_cashier_session,
                                   AddCashToCollectFromCashier.Decimal,
                                   Trx);
          }

          foreach (GamingHallTerminalCollect _terminal in TerminalsToCollectoAndRefill)
          {
            using (PerformanceMeter _PerfomanceCounterTerminal = new PerformanceMeter(string.Format("terminalCollectAndRefill - {0}-{1}", _terminal.TerminalId, _terminal.TerminalName), true, true))
            {
              bool _terminal_with_operations_pending = false;
              bool _terminal_ok = true;
              bool _terminal_collected = false;
              MoneyCollectionInfo _money_collection_info_pending;

              // The return value is not checked; Status and CashierSessionId are read through
              // Value, so an empty result throws and the outer catch returns false.
              MoneyCollection.GetMoneyCollection(_terminal.MoneyCollectionId, out _money_collection_info_pending, Trx);
              TITO_MONEY_COLLECTION_STATUS _mc_status = _money_collection_info_pending.Status.Value;
              _cs.GetCashierSessionStatusById(_money_collection_info_pending.CashierSessionId.Value, Trx, out _cs_status);
              // A terminal session already in PENDING_CLOSING is left as is; any other status is
              // moved to the collect state before the collection starts.
              if (_cs_status != CASHIER_SESSION_STATUS.PENDING_CLOSING)
              {
                _cs.UpdateCashierSessionToCollect(_money_collection_info_pending.CashierSessionId.Value, Trx);
              }

              // Only OPEN or PENDING collections can be collected. Any other status is logged,
              // _terminal_collected stays false, and the terminal fails the batch.
              if (_mc_status == TITO_MONEY_COLLECTION_STATUS.OPEN || _mc_status == TITO_MONEY_COLLECTION_STATUS.PENDING)
              {
                // PENDING means the stacker change was already confirmed, for example by
                // TerminalsChangeStacker; OPEN means it was not, and the offline path below forces
                // it.
                _terminal.IsStackerChangedOK = _mc_status == TITO_MONEY_COLLECTION_STATUS.PENDING;

                if (!_terminal.IsStackerChangedOK)
                {
                  ChangeStackerGamingHallOffline(_terminal.TerminalId, Trx);

                  // Re-reads the collection after the forced change, because only its new status
                  // shows whether the change took effect.
                  MoneyCollection.GetMoneyCollection(_terminal.MoneyCollectionId, out _money_collection_info_pending, Trx);
                  _terminal.IsStackerChangedOK = _money_collection_info_pending.Status.Value == TITO_MONEY_COLLECTION_STATUS.PENDING;

                  if (_terminal.IsStackerChangedOK && !Cashier.SetCashierSessionToPending(_terminal.CashierSessionId, Trx))
                  {
                    Log.Warning(string.Format("Cashier Session: {0} ,can't update to pending status", _terminal.MoneyCollectionId));
                  }

                  // Written for every forced attempt, whether or not the re-read showed PENDING,
                  // and without checking the insert's result.
                  InsertCashierMovements(CASHIER_MOVEMENT.MONEY_COLLECTION_FORCED_CASHIER_SESSION_CLOSED,
                                 _session_operation.OperationIdCashier,
                                 m_cashier_session,
                                 Trx);

                  // Set for every forced attempt. It makes this terminal skip InitializeStacker
                  // and both meter closes further down.
                  _terminal_with_operations_pending = true;
                }

                // If the forced change did not reach PENDING, nothing else runs for the terminal,
                // _terminal_collected stays false, and the batch ends with false.
                if (_terminal.IsStackerChangedOK)
                {
                  if (!Cashier.SetCashierSessionToPending(_terminal.CashierSessionId, Trx))
                  {
                    Log.Warning(string.Format("Cashier Session: {0} ,can't update to pending status", _terminal.MoneyCollectionId));
                  }

                  if (!_terminal_with_operations_pending)
                  {
                    // Only ACTIVE terminals without a forced change reinitialise the stacker; for
                    // other terminals _terminal_ok stays true and processing continues.
                    if (_terminal.TerminalStatus.Equals(TerminalStatus.ACTIVE) && TITO.TITO_ChangeStacker.InitializeStacker(_terminal.TerminalId, null, 0, Trx) == false)
                    {
                      _terminal_ok = false;
                      Log.Error(string.Format("The call to InitializeStacker for the Terminal [{0}] has returned an error", _terminal.TerminalId));
                    }
                  }

                  if (_terminal_ok)
                  {
                    // Fills SessionOperation with this terminal's PENDING_CLOSING collect session
                    // and, for active terminals, its OPEN refill session, plus both operation ids;
                    // the meter closes and CollectAndRefillTerminal read them.
                    _terminal_ok = _session_operation.BuildCollect(m_cashier_session, _terminal, m_is_collect_to_cashier, Trx);
                  }

                  // Both meter closes use the collect session id that BuildCollect just set, so
                  // they must run after it.
                  if (_terminal_ok && !_terminal_with_operations_pending && !TITO.MoneyCollectionMeter.CloseMoneyCollectionMeter(_session_operation.TerminalCashierSessionCollect.CashierSessionId, Trx))
                  {
                    _terminal_ok = false;
                    Log.Error(string.Format("The call to CloseMoneyCollectionMeter (SessionId={0}) has returned error", _session_operation.TerminalCashierSessionCollect.CashierSessionId));
                  }

                  if (_terminal_ok && !_terminal_with_operations_pending && !TITO.MoneyCollectionMeter.CloseMoneyCollectionMeterOut(_session_operation.TerminalCashierSessionCollect.CashierSessionId, Trx))
                  {
                    _terminal_ok = false;
                    Log.Error(string.Format("The call to CloseMoneyCollectionMeterOut (SessionId={0}) has returned error", _session_operation.TerminalCashierSessionCollect.CashierSessionId));
                  }

                  if (_terminal_ok)
                  {
                    // _operation_id takes the same OperationIdCashier for every terminal, because
                    // only InsertCashierCollectRefillMovement sets it; the voucher is saved under
                    // that id.
                    _terminal_collected = CollectAndRefillTerminal(_terminal, _session_operation, _money_collection_info_pending, Trx);
                    _operation_id = _session_operation.OperationIdCashier;
                  }
                }
              }
              else
              {
                Log.Error(string.Format("The MoneyCollection for the Terminal [{0}] is in a invalid status [status: {1}]", _terminal.TerminalId, _mc_status));
              }

              // Only collected terminals go into the voucher list and get the end-of-collection
              // audit record, written in the same transaction.
              if (_terminal_collected)
              {
                _terminals_processed.Add(_terminal);
                WELVOLIA.CommonA.GamingHall.GamingHallLocalCollectionBL.AuditEndCollection(_terminal.TerminalId, _terminal.TerminalName, m_cashier_session, Trx);
              }
              else
              {
                // Any uncollected terminal ends the whole batch here; later terminals are not
                // attempted and the caller must not commit.
                TerminalsWithError.Add(_terminal);
                return false;
              }
            }
          }

          if (TerminalsWithError.Count == TerminalsToCollectoAndRefill.Count)
          {
            Log.Error("TerminalsCollectAndRefill failed beacuse all terminals failed in the operation to collect");
            return false;
          }

          // The voucher sums only the processed terminals. A voucher failure also returns false,
          // so even fully collected terminals are not committed by the wrapper overload.
          if (!GenerateCollectedVoucher(_terminals_processed, _operation_id, AddCashToCollectFromCashier, out Voucher, Trx))
          {
            Log.Message("Error on GenerateCollectedVoucher: It failed to generate the voucher");
            return false;
          }
          return true;
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }
        return false;
      }
    }

    /// <summary>
    /// Works in its own transaction. The cashier refill operation is created first with the sum of
    /// all terminal amounts. Each terminal then gets its own refill operation and movements, and
    /// the voucher is saved before commit. Result carries the last refill outcome: OK after a
    /// successful terminal, or a validation code such as AMOUNT_GREATER_THAT_MAXIMUM_ALLOWED.
    /// </summary>
    public bool TerminalsRefillHopperThroughCashier(ref List<GamingHallTerminalRefill> TerminalsToRefill, out List<GamingHallTerminalRefill> TerminalsWithError, out VoucherTerminalsRefill Voucher, out ProcessResult Result)
    {
      List<GamingHallTerminalRefill> TerminalsProcessed;
      Int64 _operation_id = 0;
      Result = ProcessResult.GENERIC_ERROR;
      Voucher = null;
      TerminalsWithError = new List<GamingHallTerminalRefill>();

      try
      {
        TerminalsProcessed = new List<GamingHallTerminalRefill>();

        using (DB_TRX _db_trx = new DB_TRX())
        {
          SessionOperation _session_operation = new SessionOperation();

          // For example, terminals refilled with 200 and 300 give a single cashier operation of
          // 500; the per-terminal operations created later hold 200 and 300.
          Currency _total_refill = 0;
          foreach (GamingHallTerminalRefill _terminal in TerminalsToRefill)
          {
            _total_refill += _terminal.DenominationsCollect.TotalCurrency;
          }

          // A failed operation insert returns before any terminal is touched; nothing is
          // committed.
          if (!_session_operation.BuildRefillCashier(m_cashier_session, _total_refill, m_is_refill_to_cashier, _db_trx.SqlTransaction))
          {
            return false;
          }

          foreach (GamingHallTerminalRefill _terminal in TerminalsToRefill)
          {

            // The && skips RefillTerminalThroughCashier when BuildRefillTerminal fails; Result
            // then keeps its previous value, GENERIC_ERROR on the first terminal or the prior
            // terminal's OK later.
            _terminal.SetRefillOK = _session_operation.BuildRefillTerminal(m_cashier_session, _terminal, m_is_refill_to_cashier, _db_trx.SqlTransaction)
                                    && RefillTerminalThroughCashier(_terminal, _session_operation, _db_trx.SqlTransaction, out Result);

            if (_terminal.IsRefilledOK)
            {
              TerminalsProcessed.Add(_terminal);
              // Every processed terminal stores the same cashier operation id, which the voucher
              // is saved under.
              _operation_id = _session_operation.OperationIdCashier;
            }
            else
            {
              TerminalsWithError.Add(_terminal);

              // The cashier refill above was booked for every terminal's amount, so one failed
              // terminal rolls back and ends the whole batch.
              _db_trx.SqlTransaction.Rollback();
              return false;
            }
          }

          if (TerminalsWithError.Count == TerminalsToRefill.Count)
          {
            Log.Error("TerminalsRefillHopper failed beacuse all terminals failed in the operation to refill");
            return false;
          }

          // The voucher is written in the same transaction before commit; a voucher failure
          // returns without committing, so no refill is kept.
          if (!GenerateRefilledVoucher(TerminalsProcessed, out Voucher, _operation_id, _db_trx.SqlTransaction))
          {
            Log.Message("Error on GenerateRefilledVoucher: It failed to generate the voucher");
            return false;
          }

          _db_trx.SqlTransaction.Commit();
          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    }

    /// <summary>
    /// Refills a single terminal in the caller's transaction without a cashier-side operation.
    /// Because BuildRefillCashier is not called, OperationIdCashier stays 0. RelatedId null then
    /// falls back to that 0, and the terminal movement gets no related id. The caller commits or
    /// rolls back.
    /// </summary>
    public bool TerminalsRefillHopperWithoutCashierMovements(GamingHallTerminalRefill TerminalToRefill, SqlTransaction SqlTrx, out ProcessResult Result)
    {
      Result = ProcessResult.GENERIC_ERROR;

      try
      {
        SessionOperation _session_operation = new SessionOperation();
        Currency _total_refill = 0;
        _total_refill += TerminalToRefill.DenominationsCollect.TotalCurrency;

        // BuildRefillTerminal must run first, since it sets the OPEN refill session and
        // TERMINAL_REFILL_HOPPER operation id that RefillTerminalThroughKiosk validates and uses.
        TerminalToRefill.SetRefillOK = _session_operation.BuildRefillTerminal(m_cashier_session, TerminalToRefill, m_is_refill_to_cashier, SqlTrx)
                                       && RefillTerminalThroughKiosk(TerminalToRefill, _session_operation, SqlTrx, out Result);

        if (!TerminalToRefill.IsRefilledOK)
        {
          Log.Error("TerminalsRefillHopper failed beacuse all terminals failed in the operation to refill");
          return false;
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    }

    /// <summary>
    /// Reverses a finished collection in its own transaction. It finds the sessions and operations
    /// the collection used and refuses to continue if the terminal has had activity since. It then
    /// resets the cage movement and cancels the money collection, and undoes the terminal collect,
    /// terminal refill and cashier operations in that order. Any failure returns false before
    /// commit.
    /// </summary>
    public bool TerminalCancelCollect(long TerminalCashierSessionId, int TerminalId, Int64 MoneyCollectionId, TerminalDenominations DenominationsCollected)
    {
      SessionOperationCollectInfo _session_op_info;
      CageStock _cage_stock;
      CageMovement _cage_mov;
      Int64 _cage_movement_id;
      ArrayList _voucher_list;
      MoneyCollectionInfo _money_collection;

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          _cage_stock = new CageStock();
          _cage_mov = new CageMovement();

          UndoCollect _undo_collect = new UndoCollect();
          // Supplies the collect, refill and cashier sessions and their operation ids that the
          // later lookups and undo calls need.
          if (!_undo_collect.GetSessionAndOperationsCollected(MoneyCollectionId, out _session_op_info, _db_trx.SqlTransaction))
          {
            Log.Error(String.Format("There was an error getting the CashierSessions and AccountOperations used in the Collected. MoneyCollectionId {0}",
                                     MoneyCollectionId));
            return false;
          }

          // The refill session's collection must still be OPEN; if the terminal has moved to
          // another collection the cancel is refused.
          if (!MoneyCollection.GetMoneyCollection(TerminalId, _session_op_info.CashierSessionTerminalRefill.CashierSessionId,
                                                  TITO_MONEY_COLLECTION_STATUS.OPEN, out _money_collection, _db_trx.SqlTransaction))
          {
            Log.Error(String.Format("The CashierSessionId {0} of the Terminal {1} is not open. Is impossible to cancel the collected",
                                    _session_op_info.CashierSessionTerminalRefill.CashierSessionId,
                                    TerminalId));
            return false;
          }

          // Any nonzero out or expected counter means the terminal was used after the refill. For
          // example, OutBills 0 but ExpectedCoinCount 3 still refuses the cancel.
          if (_money_collection.OutBills > 0 || _money_collection.OutCents > 0 || _money_collection.OutCoins > 0
             || _money_collection.ExpectedBillAmount > 0 || _money_collection.ExpectedBillCount > 0
             || _money_collection.ExpectedCoinAmount > 0 || _money_collection.ExpectedCoinCount > 0)
          {
            Log.Error(String.Format("The cancel operation of the collect selected is impossible because exists operations in the Terminal {0}, MoneyCollectionId {1}",
                                    TerminalId,
                                    MoneyCollectionId));
            return false;
          }

          // Only a collect that went to the cage changed cage stock, so only then is stock checked
          // and updated with UNDO_OPERATION before the movements are touched.
          if (!m_is_collect_to_cashier)
          {
            if (!_cage_stock.CheckAndUpdateCageStock(DenominationsCollected, CASHIER_MOVEMENT.UNDO_OPERATION, _db_trx.SqlTransaction))
            {
              Log.Error(String.Format("There is not enought stock in the Cage to Cancel the Collect in the Terminal {0}",
                                      TerminalId));
              return false;
            }
          }

          // Unlike the other lookups here, this one takes no transaction argument.
          if (!Cage.GetCageMovement(MoneyCollectionId, out _cage_movement_id))
          {
            Log.Error(String.Format("There is not a valid cage_movement for the TerminalId {0} and MoneyCollection {1}",
                                    TerminalId, MoneyCollectionId));
            return false;
          }

          // Puts the cage movement back to Sent and clears its details, so the cage sees the
          // collected money as not yet received.
          if (!_cage_mov.UpdateMovement(_cage_movement_id, TerminalCashierSessionId, true, null, null, CageStatus.Sent,
                                        _db_trx.SqlTransaction))
          {
            Log.Error(String.Format("Error on UpdateMovement for the cage_movement to change the status to 0. TerminalId {0} and CageMovementId {1}",
                                    TerminalId, _cage_movement_id));
            return false;
          }

          if (!_cage_mov.DeleteMovementDetails(_cage_movement_id, _db_trx.SqlTransaction))
          {
            Log.Error(String.Format("Error on DeleteMovementDetails deleting cage movement details. TerminalId {0} and CageMovementId {1}",
                                    TerminalId, _cage_movement_id));
            return false;
          }

          if (!MoneyCollection.CancelMoneyCollectionFromTerminal(TerminalCashierSessionId, MoneyCollectionId, _cage_movement_id,
                                                                 _db_trx.SqlTransaction))
          {
            Log.Error(String.Format("Error on DeleteMovementDetails deleting cage movement details. TerminalId {0} and CageMovementId {1}",
                                    TerminalId, _cage_movement_id));
            return false;
          }

          // Undo order is terminal collect, terminal refill, then the cashier operation. Each call
          // overwrites _voucher_list, so only the last call's vouchers remain in it.
          if (!UndoOperationAndMovements(OperationCode.TERMINAL_COLLECT_DROPBOX, _session_op_info.CashierSessionTerminalCollect,
                                        _session_op_info.OperationIdTerminalCollect, out _voucher_list, _db_trx.SqlTransaction))
          {
            Log.Error(String.Format("The UndoOperation for OperationCode.TERMINAL_COLLECT_DROPBOX has been failed. TerminalId {0}", TerminalId));
            return false;
          }

          if (!UndoOperationAndMovements(OperationCode.TERMINAL_REFILL_HOPPER, _session_op_info.CashierSessionTerminalRefill,
                      _session_op_info.OperationIdTerminalRefill, out _voucher_list, _db_trx.SqlTransaction))
          {
            Log.Error(String.Format("The UndoOperation for OperationCode.TERMINAL_REFILL_HOPPER has been failed. TerminalId {0}", TerminalId));
            return false;
          }

          // Chooses the same operation code that InsertCashierCollectRefillMovement used for this
          // flag value; undoing with the other code would not match the recorded operation.
          if (m_is_collect_to_cashier)
          {
            if (!UndoOperationAndMovements(OperationCode.CASHIER_COLLECT_REFILL, _session_op_info.CashierSessionCashier,
                _session_op_info.OperationIdCashier, out _voucher_list, _db_trx.SqlTransaction))
            {
              Log.Error(String.Format("The UndoOperation for OperationCode.CASHIER_COLLECT_REFILL has been failed. TerminalId {0}",
                                      TerminalId));
              return false;
            }
          }
          else
          {
            if (!UndoOperationAndMovements(OperationCode.CASHIER_COLLECT_REFILL_CAGE, _session_op_info.CashierSessionCashier,
                                      _session_op_info.OperationIdCashier, out _voucher_list, _db_trx.SqlTransaction))
            {
              Log.Error(String.Format("The UndoOperation for OperationCode.CASHIER_COLLECT_REFILL_CAGE has been failed. TerminalId {0}",
                                      TerminalId));
              return false;
            }
          }

          // Returns the commit result, so a failed commit reports false even after every step
          // succeeded.
          return _db_trx.Commit();
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Moves money out of terminals in its own transaction, under one MONEY_WITHDRAW operation
    /// opened in the session passed in. For each terminal it needs an OPEN terminal session and an
    /// OPEN money collection. It then writes a withdraw movement in the given session and a
    /// received movement in the terminal session, and links the amount to the collection. There is
    /// no catch, so exceptions reach the caller uncommitted.
    /// </summary>
    public bool TerminalsWithdrawMoneyProcess(List<GamingHallTerminalWithdrawMoney> TerminalsToProcess, CashierSessionInfo CashierSessionInfo, out VoucherTerminalsWithdrawMoney Voucher)
    {
      Voucher = null;
      Int64 _operation_id = 0;

      CashierSessionInfo _cashier_session_for_terminal;
      MoneyCollectionInfo _money_collection;
      Int64 _cashier_movement_id_last = 0;

      using (DB_TRX _db_trx = new DB_TRX())
      {
        Currency _total_out = 0;
        foreach (GamingHallTerminalWithdrawMoney _terminal in TerminalsToProcess)
        {
          _total_out += _terminal.DenominationsCollect.TotalCurrency;
        }

        // The operation amount is the sum over all terminals. For example, withdrawals of 120 and
        // 80 give 200.
        InsertOperationRequestDto _request = CommonOperationsFactory.Create(CashierSessionInfo.CashierSessionId).Create(OperationCode.MONEY_WITHDRAW, 0, CashierSessionInfo.CashierSessionId, 0, 0, _total_out, 0, 0, 0, string.Empty);
        ResponseDto<long> _result = operationsController.OperationsBusinessLogic.InsertOperation(_request, _db_trx.SqlTransaction);
        _operation_id = _result.DataOut;

        if (!_result.Success)
        {
          Log.Message(String.Format("Error on InsertCashierCollectRefillMovement: Error getting an OperationId for the CashierSessionId {0}", CashierSessionInfo.CashierSessionId));
          return false;
        }

        foreach (GamingHallTerminalWithdrawMoney _terminal in TerminalsToProcess)
        {

          // Terminal sessions are looked up under the SYS_TITO system user; a terminal without an
          // OPEN session ends the batch with false.
          if (!GetCashierSessionFromTerminal(_terminal.TerminalId, CASHIER_SESSION_STATUS.OPEN, out _cashier_session_for_terminal, _db_trx.SqlTransaction))
          {
            Log.Message(String.Format("There is not a cashier's session in Open status for the TerminalId {0}", _terminal.TerminalId));
            return false;
          }

          if ((GetCashierSessionFromTerminal(_terminal.TerminalId, CASHIER_SESSION_STATUS.OPEN, out _cashier_session_for_terminal, _db_trx.SqlTransaction)) && _cashier_session_for_terminal.CashierSessionId > 0)
          {
            // The terminal session gets the authorizing user of the session passed in, so both
            // movements below record the same authorizer.
            _cashier_session_for_terminal.AuthorizedByUserId = CashierSessionInfo.AuthorizedByUserId;
            _cashier_session_for_terminal.AuthorizedByUserName = CashierSessionInfo.AuthorizedByUserName;
          }

          if (!MoneyCollection.GetMoneyCollection(_terminal.TerminalId, _cashier_session_for_terminal.CashierSessionId,
                                                  TITO_MONEY_COLLECTION_STATUS.OPEN, out _money_collection, _db_trx.SqlTransaction))
          {
            Log.Message("Error on GetMoneyCollection: Could not Find and open money collection for the terminal");
            return false;
          }

          Cashier.UpdateSessionBalance(_db_trx.SqlTransaction, m_cashier_session.CashierSessionId, 0, "", null, GU_USER_TYPE.SYS_GAMING_HALL);

          // The withdraw movement goes into the session passed in, while the balance update just
          // above uses m_cashier_session; the two are not required to be the same session.
          if (!InsertCashierMovements(CASHIER_MOVEMENT.MONEY_WITHDRAW_FROM_TERMINAL, _operation_id, CashierSessionInfo, _terminal.DenominationsCollect, 0, _db_trx.SqlTransaction))
          {
            Log.Error(String.Format("Error on InsertCashierMovements: Could not insert request movements in the CashierSessionId {0}", m_cashier_session.CashierSessionId));
            return false;
          }

          // The received movement is linked to the terminal's OPEN collection id, which ties it to
          // that collection.
          if (!InsertCashierMovements(CASHIER_MOVEMENT.MONEY_WITHDRAW_RECEIVED_FROM_CASHIER, _operation_id, _cashier_session_for_terminal, _terminal.DenominationsCollect, _money_collection.CollectionId, _db_trx.SqlTransaction))
          {
            Log.Error(String.Format("Error on InsertCashierMovements: Could not insert cashiers movements for the Terminal in its CashierSessionId {0}", m_cashier_session.CashierSessionId));
            return false;
          }
          // Picks the highest id of that type in the terminal session. Right after the insert in
          // this transaction, that is the movement just written, which the add/sub record below
          // links to.
          _cashier_movement_id_last = GetLastCashierMovementByType(_cashier_session_for_terminal.CashierSessionId, CASHIER_MOVEMENT.MONEY_WITHDRAW_RECEIVED_FROM_CASHIER, _db_trx.SqlTransaction);

          WELVOLIA.CommonA.GamingHall.GamingHallBL.InsertMoneyCollectionsAddSubAmount(
                      new MoneyCollectionAddSubAmount
                      {
                        MoneyCollectionId = _money_collection.CollectionId,
                        CashierMovementId = _cashier_movement_id_last,
                        AddSubAmountType = MoneyCollectionAddSubAmountType.FROM_TERMINAL,
                        Amount = _terminal.DenominationsCollect.TotalCurrency,
                        Details = _terminal.DenominationsCollect.DenominationsWithQuantity
                      }, _db_trx.SqlTransaction);

        }

        // The voucher is written in the same transaction, so a voucher failure leaves every
        // withdrawal uncommitted.
        if (!GenerateTerminalsWithdrawMoneyVoucher(TerminalsToProcess, out Voucher, _operation_id, _db_trx.SqlTransaction))
        {
          Log.Message("Error on GenerateRefilledVoucher: It failed to generate the voucher");
          return false;
        }

        _db_trx.Commit();
        return true;
      }
    }



    #endregion // Members

    #region Methods

    /// <summary>
    /// Runs after BuildCollect and the meter closes. It attaches the sessions and collections to
    /// the terminal object and closes the old collection through
    /// MovementsToCollectAndRefillTerminal. It then closes the terminal's collect session.
    /// Depending on settings it also records the refill on the new collection and marks the
    /// session's tickets as collected. Any failure returns false and the batch stops.
    /// </summary>
    private bool CollectAndRefillTerminal(GamingHallTerminalCollect GamingHallTerminalCollect, SessionOperation SessionsAndOperations, MoneyCollectionInfo MoneyCollectionPending, SqlTransaction SqlTrx)
    {
      using (PerformanceMeter _PerfomanceCounterMethod = new PerformanceMeter("collectAndRefillTerminal", true, true))
      {
        List<Int64> _tickets_in_terminal_session;
        decimal _total_amount_ticket_in;

        _tickets_in_terminal_session = null;
        _total_amount_ticket_in = 0;

        if (GamingHallTerminalCollect == null)
        {
          Log.Message("Error on CollectAndRefillTerminal: The TerminalToCollectoAndRefill parameter is invalid because is NULL");
          return false;
        }

        if (GamingHallTerminalCollect.TerminalId < 1)
        {
          Log.Message("Error on CollectAndRefillTerminal: The TerminalId in the TerminalToCollectoAndRefill parameter is invalid");
          return false;
        }

        Int32 _terminal_id = GamingHallTerminalCollect.TerminalId;

        // Stored on the terminal object because later calls, such as ChangeStatusPendingToClose
        // and the ticket lookup, receive the terminal whole.
        GamingHallTerminalCollect.CashierSessionCollect = SessionsAndOperations.TerminalCashierSessionCollect;
        GamingHallTerminalCollect.CashierSessionRefill = SessionsAndOperations.TerminalCashierSessionRefill;
        GamingHallTerminalCollect.CashierSessionDispute = SessionsAndOperations.TerminalCashierSessionDispute;

        GamingHallTerminalCollect.MoneyCollectionInfoCollect = MoneyCollectionPending;
        MoneyCollectionInfo _money_refill_pendings;
        // An ACTIVE terminal must already have an OPEN collection on its refill session, which
        // BuildCollect set; without it the collect cannot go on.
        if (GamingHallTerminalCollect.TerminalStatus.Equals(TerminalStatus.ACTIVE))
        {
          using (PerformanceMeter _PerfomanceCounterMovement = new PerformanceMeter("getMoneyCollectionOpened", false, true))
          {
            if (!MoneyCollection.GetMoneyCollection(_terminal_id, SessionsAndOperations.TerminalCashierSessionRefill.CashierSessionId, TITO_MONEY_COLLECTION_STATUS.OPEN, out _money_refill_pendings, SqlTrx))
            {
              Log.Message(string.Format("There is not a valid MoneyCollection in status opened. Terminal {0}", _terminal_id));
              return false;
            }
          }
        }
        else
        {
          // Non-active terminals get an empty info object so that MoneyCollectionInfoRefill is
          // never null; MovementsToCollectAndRefillTerminal reads its CollectionId without a null
          // check.
          _money_refill_pendings = new MoneyCollectionInfo();
        }

        GamingHallTerminalCollect.MoneyCollectionInfoRefill = _money_refill_pendings;

        MoneyCollectionInfo _new_money_collection;

        if (!MovementsToCollectAndRefillTerminal(GamingHallTerminalCollect, SessionsAndOperations, out _new_money_collection, SqlTrx))
        {
          Log.Message(string.Format("Error on CollectAndRefillTerminal: Could not complete the collect in the TerminalId {0}", _terminal_id));
          return false;
        }

        // The collection object is replaced by the re-read one, so the ticket and user updates
        // below use the post-close state.
        GamingHallTerminalCollect.MoneyCollectionInfoCollect = _new_money_collection;

        using (PerformanceMeter _PerfomanceCounterMovement = new PerformanceMeter("addMovementToCloseCashierSession", true, true))
        {
          // Operation id 0 is passed, so the CLOSE_SESSION movement is not tied to any of this
          // batch's operations.
          if (!AddMovementToCloseCashierSession(_terminal_id, 0, SessionsAndOperations.TerminalCashierSessionCollect, SqlTrx))
          {
            Log.Message(string.Format("Error on AddMovementToCloseCashierSession: Could not complete the task to close the cashier session in the TerminalId {0}", _terminal_id));
            return false;
          }
        }

        // With Mexico route or local collection on, this second refill step and the hopper field
        // update are skipped. The refill movements written inside
        // MovementsToCollectAndRefillTerminal still happen.
        if (!WELVOLIA.CommonA.Misc.IsMexicoRouteEnabled() && !WELVOLIA.CommonA.Misc.IsLocalCollection())
        {
          using (PerformanceMeter _PerfomanceCounterMovement = new PerformanceMeter("movementsToRefillTerminal", false, true))
          {
            if (!MovementsToRefillTerminal(_terminal_id,
                                       SessionsAndOperations,
                                       GamingHallTerminalCollect.DenominationsRefill,
                                       GamingHallTerminalCollect.MoneyCollectionId,
                                       GamingHallTerminalCollect.TerminalStatus.Equals(TerminalStatus.ACTIVE),
                                       SqlTrx))
            {
              Log.Message(String.Format("Error on CollectAndRefillTerminal: Could not complete the refill in Hopper for the TerminalId {0}", _terminal_id));
              return false;
            }
          }

          using (PerformanceMeter _PerfomanceCounterMovement = new PerformanceMeter("updateRefilledHopperFieldOnMoneyCollection", false, true))
          {
            // Records the refill denominations on the OPEN refill collection. For non-active
            // terminals this uses the CollectionId of the empty info object.
            if(!MoneyCollection.UpdateRefilledHopperFieldOnMoneyCollection(_money_refill_pendings.CollectionId, 
                                                                        TITO_MONEY_COLLECTION_STATUS.OPEN, 
                                                                        GamingHallTerminalCollect.DenominationsRefill, 
                                                                        SqlTrx))
            {
              Log.Message(String.Format("Error on UpdateRefillInHopperOnMoneyCollection to update the information about the refill for the next collect. Terminal Id {0}", _terminal_id));
              return false;
            }
          }
        }

        if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled())
        {
          using (PerformanceMeter _PerfomanceCounterMovement = new PerformanceMeter("getTicketsByCashierSessionId", false, true))
          {
            if (!WELVOLIA.CommonA.Ticket.GetTicketsByCashierSessionId(GamingHallTerminalCollect.CashierSessionCollect, out _tickets_in_terminal_session, SqlTrx))
            {
              Log.Message(string.Format("Error on GetTicketsByCashierSessionId get tickets TITO from terminal. Terminal Id {0}", _terminal_id));
              return false;
            }
          }

          // With no tickets, _total_amount_ticket_in stays 0 and UpdateMoneyCollectionUserId below
          // still runs with that zero.
          if (_tickets_in_terminal_session.Count > 0)
          {
            foreach (Int64 ticket in _tickets_in_terminal_session)
            {
              if (!WELVOLIA.CommonA.Ticket.DB_UpdateCollectedTickets(ticket, SqlTrx))
              {
                Log.Message(string.Format("Error on DB_UpdateCollectedTickets set collected ticket in money_collection. Terminal Id {0} - TicketID {1}", _terminal_id, ticket));
                return false;
              }
            }

            // The ticket total is read after all tickets are marked, so it covers the tickets just
            // linked to the collection.
            if (!WELVOLIA.CommonA.Ticket.GetAmountTicketsCollectedByMoneyCollectionId(GamingHallTerminalCollect.MoneyCollectionInfoCollect.CollectionId, out _total_amount_ticket_in, SqlTrx))
            {
              Log.Message(string.Format("Error on GetAmountTicketsCollectedByMoneyCollectionId - MoneyCollectionId {0}", GamingHallTerminalCollect.MoneyCollectionInfoCollect.CollectionId));
              return false;
            }
          }

          using (PerformanceMeter _PerfomanceCounterMovement = new PerformanceMeter("updateMoneyCollectionUserId", false, true))
          {
            if (!MoneyCollection.UpdateMoneyCollectionUserId(GamingHallTerminalCollect.MoneyCollectionInfoCollect.CollectionId, GamingHallTerminalCollect.CashierSessionCollect.AuthorizedByUserId, _total_amount_ticket_in, SqlTrx))
            {
              Log.Message(string.Format("Error on UpdateMoneyCollectionUserId to update the user from collected. Terminal Id {0}", _terminal_id));
              return false;
            }
          }
        }

        return true;
      }
    }

    /// <summary>
    /// Checks the terminal, then writes the refill movements with type NORMAL, which keeps
    /// TERMINAL_REFILL_HOPPER as the movement type. Result is set to OK only here, because
    /// MovementsToRefillTerminal never sets it to anything other than GENERIC_ERROR.
    /// </summary>
    private bool RefillTerminalThroughCashier(GamingHallTerminalRefill TerminalToRefill, SessionOperation SessionsAndOperations, SqlTransaction SqlTrx, out ProcessResult Result)
    {
      if (!ValidateRefillTerminal(TerminalToRefill, SessionsAndOperations, SqlTrx, out Result))
      {
        return false;
      }

      Int32 _terminal_id = TerminalToRefill.TerminalId;

      // Stores the refill session on the terminal before the movements; it comes from the
      // BuildRefillTerminal call made for this terminal.
      TerminalToRefill.SetTerminalCashierSession = SessionsAndOperations.TerminalCashierSessionRefill;
      if (!MovementsToRefillTerminal(_terminal_id,
                                    SessionsAndOperations,
                                    TerminalToRefill.DenominationsCollect,
                                    null,
                                    MoneyCollectionAddSubAmountType.NORMAL,
                                    TerminalToRefill.TerminalStatus.Equals(TerminalStatus.ACTIVE),
                                    SqlTrx,
                                    out Result))
      {
        Log.Message(String.Format("Error on RefillTerminal: Could not complete the refill in Hopper for the TerminalId {0}", _terminal_id));
        return false;
      }

      Result = ProcessResult.OK;

      return true;
    }

    /// <summary>
    /// Same checks as the cashier path, but the kiosk movement helper writes only terminal-side
    /// movements: no cage movement, cashier-session movement or cage stock change.
    /// </summary>
    private bool RefillTerminalThroughKiosk(GamingHallTerminalRefill TerminalToRefill, SessionOperation SessionsAndOperations, SqlTransaction SqlTrx, out ProcessResult Result)
    {
      if (!ValidateRefillTerminal(TerminalToRefill, SessionsAndOperations, SqlTrx, out Result))
      {
        return false;
      }

      Int32 _terminal_id = TerminalToRefill.TerminalId;

      TerminalToRefill.SetTerminalCashierSession = SessionsAndOperations.TerminalCashierSessionRefill;

      if (!MovementsToRefillTerminalThroughKiosk(_terminal_id,
                                      SessionsAndOperations,
                                      TerminalToRefill.DenominationsCollect,
                                      null,
                                      MoneyCollectionAddSubAmountType.NORMAL,
                                      TerminalToRefill.TerminalStatus.Equals(TerminalStatus.ACTIVE),
                                      SqlTrx,
                                      out Result))
      {
        Log.Message(String.Format("Error on RefillTerminalThroughKiosk: Could not complete the refill in Hopper for the TerminalId {0}", _terminal_id));
        return false;
      }

      return true;
    }

    /// <summary>
    /// Checks run in order: the terminal object, its denominations, its id, then whether the refill
    /// session is still open. That last check reads TerminalCashierSessionRefill, so
    /// BuildRefillTerminal must have run first.
    /// </summary>
    private bool ValidateRefillTerminal(GamingHallTerminalRefill TerminalToRefill, SessionOperation SessionsAndOperations, SqlTransaction SqlTrx, out ProcessResult Result)
    {

      Result = ProcessResult.GENERIC_ERROR;

      if (TerminalToRefill == null)
      {
        Log.Message("Error on RefillTerminal: The TerminalToRefill parameter is invalid because is NULL");
        return false;
      }

      // The only check that sets a specific Result, so the caller can tell an empty or zero refill
      // from other failures.
      if (TerminalToRefill.DenominationsCollect.IsEmpty || TerminalToRefill.DenominationsCollect.Total == 0)
      {
        Log.Message("Error on RefillTerminal: There are not denominations with quantities for to refill Hoppers");
        Result = ProcessResult.AMOUNT_GREATER_THAT_MAXIMUM_ALLOWED;

        return false;
      }

      if (TerminalToRefill.TerminalId < 1)
      {
        Log.Message("Error on RefillTerminal: The TerminalId in the TerminalToRefill parameter is invalid");
        return false;
      }

      if (!Cashier.IsSessionOpen(SessionsAndOperations.TerminalCashierSessionRefill.CashierSessionId, SqlTrx))
      {
        Log.Message("Error on RefillTerminal: The CashierSession of the Terminal is not open");
        return false;
      }

      return true;
    }

    #region Internal Methods

    /// <summary>
    /// Closes the PENDING collection of one terminal inside the caller's transaction. In order it
    /// updates meters, closes the collection and stores its details, then writes cage movements
    /// when collecting to cage. Next come the cashier movements on both sides, the refill and
    /// dispute movements, and the UNDO currency rows. It finishes by re-reading the collection and
    /// updating cage stock. Any failure or exception returns false with NewMoneyCollection null.
    /// </summary>
    private bool MovementsToCollectAndRefillTerminal(GamingHallTerminalCollect GamingHallTerminalCollect, SessionOperation SessionsAndOperations, out MoneyCollectionInfo NewMoneyCollection, SqlTransaction SqlTrx)
    {
      Int64 _cage_movement_id = 0;
      List<MoneyCollectionDetailsInfo> _money_collection_details;
      List<CashierTerminalMoneyInfo> _cashier_terminal_money;
      Int32 _terminal_id;
      Int64 _money_collection_id;
      Int64 _cashier_movement_id;
      Int64 _money_colection_id_refill;
      // One timestamp taken before any write is used as the start time of the status change.
      DateTime _collect_stsrt_time = WGDB.Now;
      ProcessResult _result;

      try
      {
        using (PerformanceMeter _PerfomanceCounterMethod = new PerformanceMeter("movementsToCollectAndRefillTerminal", true, true))
        {
          NewMoneyCollection = null;

          _terminal_id = GamingHallTerminalCollect.TerminalId;

          if (GamingHallTerminalCollect.MoneyCollectionInfoCollect != null
             && GamingHallTerminalCollect.MoneyCollectionInfoCollect.Status != TITO_MONEY_COLLECTION_STATUS.PENDING)
          {
            Log.Message(String.Format("Error on MovementsToCollectAndRefillTerminal: The TerminalId {0} is not in Pending status to collect", _terminal_id));
            return false;
          }

          // Only ACTIVE terminals need an OPEN refill collection; the empty info object made for
          // other terminals passes this check.
          if (GamingHallTerminalCollect.TerminalStatus.Equals(TerminalStatus.ACTIVE)
              && (GamingHallTerminalCollect.MoneyCollectionInfoRefill != null
                  && GamingHallTerminalCollect.MoneyCollectionInfoRefill.Status != TITO_MONEY_COLLECTION_STATUS.OPEN))
          {
            Log.Message(String.Format("Error on MovementsToCollectAndRefillTerminal: The TerminalId {0} has not a money collection in open status", _terminal_id));
            return false;
          }

          // Both ids are read here; the refill id comes from the empty info object for non-active
          // terminals.
          _money_collection_id = GamingHallTerminalCollect.MoneyCollectionInfoCollect.CollectionId;
          _money_colection_id_refill = GamingHallTerminalCollect.MoneyCollectionInfoRefill.CollectionId;

          // Writes the final meters to the closing collection and, for active terminals, to the
          // refill collection as well.
          if (!MoneyCollection.UpdateMetersInMoneyCollections(_money_collection_id, _money_colection_id_refill, GamingHallTerminalCollect.MoneyCollectionInfoCollect.FinalMeters, GamingHallTerminalCollect.TerminalStatus.Equals(TerminalStatus.ACTIVE), GamingHallTerminalCollect.MeterStatus, SqlTrx, GamingHallTerminalCollect.TerminalId))
          {
            Log.Message(String.Format("Error on MovementsToCollectAndRefillTerminal: Could update meters on money collection for the TerminalId {0}", _terminal_id));
            return false;
          }

          // Must run after the meter update, because the collection leaves PENDING here and the
          // status check above would fail on a retry.
          if (!MoneyCollection.ChangeStatusPendingToClose(SessionsAndOperations.TerminalCashierSessionCollect.UserId,
                                                          GamingHallTerminalCollect,
                                                          _collect_stsrt_time,
                                                          SqlTrx))
          {
            Log.Message(String.Format("Error on MovementsToCollectAndRefillTerminal: Could not do a collect for the TerminalId {0}", _terminal_id));
            return false;
          }

          // Reads the terminal money rows of the closing collection; InsertMoneyCollectionDetails
          // needs them to build the details it returns.
          if (!CashierTerminalMoney.GetCashierTerminalMoneyList(_money_collection_id, out _cashier_terminal_money, SqlTrx))
          {
            Log.Message(String.Format("Error on MovementsToCollectAndRefillTerminal: Could not get a valid CashierTerminalMoney for the TerminalId {0} and MoneyCollectionId {1}",
                                      _terminal_id, _money_collection_id));
            return false;
          }

          if (!MoneyCollection.InsertMoneyCollectionDetails(GamingHallTerminalCollect, _cashier_terminal_money, out _money_collection_details, SqlTrx))
          {
            Log.Message(String.Format("Error on MovementsToCollectAndRefillTerminal: Could not add money collection details for the TerminalId {0}", _terminal_id));
            return false;
          }

          // Both cage helpers return the id through the same variable, so after the second call
          // _cage_movement_id holds the refilled call's id. That id is what the UNDO currency rows
          // below link to.
          if (!m_is_collect_to_cashier)
          {
            if (!UpdateOrInsertCageMovementsCollected(GamingHallTerminalCollect, SessionsAndOperations, out _cage_movement_id, SqlTrx))
            {
              Log.Error(String.Format("Error on MovementsToCollectAndRefillTerminal.UpdateOrInsertCageMovementsCollected: TerminalId: {0}", GamingHallTerminalCollect.TerminalId));
              return false;
            }

            if (!UpdateOrInsertCageMovementsRefilled(GamingHallTerminalCollect, SessionsAndOperations, out _cage_movement_id, SqlTrx))
            {
              Log.Error(String.Format("Error on MovementsToCollectAndRefillTerminal.UpdateOrInsertCageMovementsRefilled: TerminalId: {0}", GamingHallTerminalCollect.TerminalId));
              return false;
            }
          }

          // The cashier side gets a forced-close movement in the operating cashier's session,
          // while the dropbox and win/loss movements go into the terminal's collect session. All
          // three share OperationIdCashier and the collection id.
          if (!InsertCashierMovements(CASHIER_MOVEMENT.TERMINAL_COLLECT_REFILL_FORCED_CASHIER_SESSION_CLOSED,
                                      SessionsAndOperations.OperationIdCashier,
                                      m_cashier_session,
                                      GamingHallTerminalCollect.DenominationsCollect,
                                      _money_collection_id,
                                      SqlTrx))
          {
            Log.Error(String.Format("Error on MovementsToCollectAndRefillTerminal: Could not insert request movements collect in the CashierSessionId {0}", m_cashier_session.CashierSessionId));
            return false;
          }

          if (!InsertCashierMovements(CASHIER_MOVEMENT.TERMINAL_COLLECT_DROPBOX,
                                      SessionsAndOperations.OperationIdCashier,
                                      SessionsAndOperations.TerminalCashierSessionCollect,
                                      GamingHallTerminalCollect.DenominationsCollect,
                                      _money_collection_id,
                                      SqlTrx))
          {
            Log.Error(String.Format("Error on MovementsToCollectAndRefillTerminal: Could not insert request movements collect in the CashierSessionId {0}", m_cashier_session.CashierSessionId));
            return false;
          }
          if (!InsertCashierMovements(CASHIER_MOVEMENT.TERMINAL_COLLECT_WIN_LOSS,
                                      SessionsAndOperations.OperationIdCashier,
                                      SessionsAndOperations.TerminalCashierSessionCollect,
                                      GamingHallTerminalCollect.DisputeAmount,
                                      _money_collection_id,
                                      SqlTrx))
          {
            Log.Error(String.Format("Error on MovementsToCollectAndRefillTerminal: Could not insert request movements collect in the CashierSessionId {0}", m_cashier_session.CashierSessionId));
            return false;
          }
          // Picks the highest DROPBOX movement id in the collect session, which is the one just
          // inserted in this transaction; the RESTORE_COLLECT record is tied to it.
          _cashier_movement_id = GetLastCashierMovementByType(SessionsAndOperations.TerminalCashierSessionCollect.CashierSessionId, CASHIER_MOVEMENT.TERMINAL_COLLECT_DROPBOX, SqlTrx);
          WELVOLIA.CommonA.GamingHall.GamingHallBL.InsertMoneyCollectionsAddSubAmount(
            new MoneyCollectionAddSubAmount
            {
              MoneyCollectionId = GamingHallTerminalCollect.MoneyCollectionId,
              CashierMovementId = _cashier_movement_id,
              AddSubAmountType = MoneyCollectionAddSubAmountType.RESTORE_COLLECT,
              Amount = GamingHallTerminalCollect.DenominationsCollect.TotalCurrency,
              Details = GamingHallTerminalCollect.DenominationsCollect.DenominationsWithQuantity
            }, SqlTrx);

          // The 6-argument overload uses REFILL_CASHIER, so the cashier movement becomes
          // TERMINAL_REFILL_AFTER_COLLECT and the terminal one
          // TERMINAL_REFILL_FORCED_CASHIER_SESSION_CLOSED.
          if (!MovementsToRefillTerminal(GamingHallTerminalCollect.TerminalId, SessionsAndOperations,
                                        GamingHallTerminalCollect.DenominationsRefill, null, GamingHallTerminalCollect.TerminalStatus.Equals(TerminalStatus.ACTIVE), SqlTrx))
          {
            Log.Error(String.Format("Error on MovementsToCollectAndRefillTerminal: Could not insert request movements refill in the CashierSessionId {0}", m_cashier_session.CashierSessionId));
            return false;
          }

          // An empty dispute list makes MovementsToRefillTerminal return true at once, so
          // terminals with no dispute write nothing here.
          if (!MovementsToRefillTerminal(GamingHallTerminalCollect.TerminalId, SessionsAndOperations,
                                        GamingHallTerminalCollect.DenominationsDispute, null, MoneyCollectionAddSubAmountType.WIN_LOSS, GamingHallTerminalCollect.TerminalStatus.Equals(TerminalStatus.ACTIVE), SqlTrx, out _result))
          {
            Log.Error(String.Format("Error on MovementsToCollectAndRefillTerminal: Could not insert request movements refill in the CashierSessionId {0}", m_cashier_session.CashierSessionId));
            return false;
          }

          // Cage path only: one UNDO_OPERATION row per collected denomination, each linked to the
          // cage movement id left by the two cage helpers above.
          if (!m_is_collect_to_cashier && !InsertCageCurrenciesIntoCashierMovements(GamingHallTerminalCollect.DenominationsCollect, CASHIER_MOVEMENT.UNDO_OPERATION, _cage_movement_id, m_cashier_session, SessionsAndOperations.OperationIdCashier, SqlTrx))
          {
            Log.Error(String.Format("Error on MovementsToCollectAndRefillTerminal: Could not insert request movements in the CashierSessionId {0}", m_cashier_session.CashierSessionId));
            return false;
          }

          // Recorded under the terminal collect operation rather than the cashier one, so it
          // belongs to the TERMINAL_COLLECT_DROPBOX operation that TerminalCancelCollect undoes.
          if (!InsertCashierMovements(CASHIER_MOVEMENT.EDIT_CASHIER_TERMINAL_COLLECTION,
                                         SessionsAndOperations.OperationIdTerminalCollect,
                                         SessionsAndOperations.TerminalCashierSessionCollect,
                                         GamingHallTerminalCollect.DenominationsCollect,
                                         _money_collection_id, SqlTrx))
          {
            Log.Error(String.Format("Error on MovementsToCollectAndRefillTerminal: Could not insert cashiers movements for the Terminal in its CashierSessionId {0}", SessionsAndOperations.TerminalCashierSessionCollect.CashierSessionId));
            return false;
          }

          // The re-read info reflects the closing just done; CollectAndRefillTerminal stores it on
          // the terminal for the ticket and user updates.
          if (!MoneyCollection.GetMoneyCollection(_money_collection_id, out NewMoneyCollection, SqlTrx))
          {
            Log.Message(string.Format("Error on MovementsToCollectAndRefillTerminal: Could not Get the Money collection with the updated information in the CashierSessionId {0}", SessionsAndOperations.TerminalCashierSessionCollect.CashierSessionId));
            return false;
          }

          // Cage stock is updated last. A shortage fails the terminal after every movement was
          // written, which leaves them uncommitted along with the rest of the batch.
          if (!m_is_collect_to_cashier)
          {
            CageStock _cage_stock = new CageStock();

            if (!_cage_stock.CheckAndUpdateCageStock(GamingHallTerminalCollect.DenominationsCollect, CASHIER_MOVEMENT.TERMINAL_COLLECT_REFILL, SqlTrx))
            {
              Log.Error(String.Format("Error on MovementsToCollectAndRefillTerminal: Error updating the stock in the Cage for the Collect in the Terminal {0}",
                                      _terminal_id));
              return false;
            }
          }

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      // Reset on the exception path so callers never see a partially loaded collection.
      NewMoneyCollection = null;
      return false;
    }

    /// <summary>
    /// Defaults the type to REFILL_CASHIER and discards Result; used by the collect path, where
    /// only the boolean matters.
    /// </summary>
    private bool MovementsToRefillTerminal(Int32 TerminalId, SessionOperation SessionsAndOperations, TerminalDenominations DenominationsRefill, Int64? RelatedId, Boolean IsActiveTerminal, SqlTransaction SqlTrx)
    {
      ProcessResult _result;

      return MovementsToRefillTerminal(TerminalId, SessionsAndOperations, DenominationsRefill, RelatedId, MoneyCollectionAddSubAmountType.REFILL_CASHIER, IsActiveTerminal, SqlTrx, out _result);

    }

    /// <summary>
    /// An empty denomination list returns true without writing anything. Otherwise cage-path
    /// refills always insert a ToTerminal cage movement, even for non-active terminals. Active
    /// terminals also get the cashier-session movement, the cage stock change and the terminal-side
    /// movements, with the movement type, operation and session chosen by the add/sub type.
    /// </summary>
    private bool MovementsToRefillTerminal(Int32 TerminalId, SessionOperation SessionsAndOperations, TerminalDenominations DenominationsRefill, Int64? RelatedId, MoneyCollectionAddSubAmountType MoneyCollectionAddSubAmountType, Boolean IsActiveTerminal, SqlTransaction SqlTrx, out ProcessResult Result)
    {
      Int64 _cage_movement_id = 0;
      MoneyCollectionInfo _money_collection_pending = null;
      MoneyCollectionInfo _money_collection_winloss = null;
      Result = ProcessResult.GENERIC_ERROR;

      // Only an empty list returns early; a null DenominationsRefill skips this check and
      // continues.
      if (DenominationsRefill != null && DenominationsRefill.DenominationsWithQuantity.Count == 0)
      {
        return true;
      }

      if (IsActiveTerminal && !MoneyCollection.GetMoneyCollection(TerminalId, SessionsAndOperations.TerminalCashierSessionRefill.CashierSessionId, TITO_MONEY_COLLECTION_STATUS.OPEN, out _money_collection_pending, SqlTrx))
      {
        Log.Message(String.Format("Error on GetMoneyCollection: Could not Find and open money collection for the terminal"));
        return false;
      }

      // When a dispute session is present and the terminal is active, its collection must be
      // CLOSED or else LOCKED. CLOSED is tried first, and the check passes if either lookup
      // succeeds.
      if ((SessionsAndOperations.TerminalCashierSessionDispute != null && IsActiveTerminal) &&
          !MoneyCollection.GetMoneyCollection(TerminalId, SessionsAndOperations.TerminalCashierSessionDispute.CashierSessionId, TITO_MONEY_COLLECTION_STATUS.CLOSED, out _money_collection_winloss, SqlTrx) &&
          !MoneyCollection.GetMoneyCollection(TerminalId, SessionsAndOperations.TerminalCashierSessionDispute.CashierSessionId, TITO_MONEY_COLLECTION_STATUS.LOCKED, out _money_collection_winloss, SqlTrx))
      {
        Log.Message(String.Format("Error on GetMoneyCollection: Could not Find and open money collection for the terminal"));
        return false;
      }

      if (!m_is_refill_to_cashier)
      {
        if (!InsertCageMovements(SessionsAndOperations.TerminalCashierSessionRefill, DenominationsRefill,
                                  CageOperationType.ToTerminal,
                null, out _cage_movement_id, SqlTrx))
        {
          Log.Message(String.Format("Could not insert cage movements to a refill. Terminal CashierSessionId {0}", SessionsAndOperations.TerminalCashierSessionRefill.CashierSessionId));
          return false;
        }
      }

      if (IsActiveTerminal)
      {
        Int64 _operation_id = SessionsAndOperations.OperationIdTerminalRefill;
        CASHIER_MOVEMENT _cashier_movement_type = CASHIER_MOVEMENT.TERMINAL_REFILL_HOPPER;
        CashierSessionInfo _cashier_info = SessionsAndOperations.TerminalCashierSessionRefill;
        MoneyCollectionInfo _money_info = _money_collection_pending;

        // REFILL_CASHIER keeps the refill session and operation but changes the movement to
        // TERMINAL_REFILL_AFTER_COLLECT. WIN_LOSS switches to the dispute collection, operation
        // and session. NORMAL, FROM_TERMINAL and any other value keep TERMINAL_REFILL_HOPPER with
        // the refill session.
        switch (MoneyCollectionAddSubAmountType)
        {
          case MoneyCollectionAddSubAmountType.REFILL_CASHIER:
            _operation_id = SessionsAndOperations.OperationIdTerminalRefill;
            _cashier_movement_type = CASHIER_MOVEMENT.TERMINAL_REFILL_AFTER_COLLECT;
            break;

          case MoneyCollectionAddSubAmountType.WIN_LOSS:
            _money_info = _money_collection_winloss;
            _operation_id = SessionsAndOperations.OperationIdTerminalDispute;
            _cashier_movement_type = CASHIER_MOVEMENT.TERMINAL_COLLECT_WIN_LOSS;
            _cashier_info = SessionsAndOperations.TerminalCashierSessionDispute;
            break;

          case MoneyCollectionAddSubAmountType.NORMAL:
          case MoneyCollectionAddSubAmountType.FROM_TERMINAL:
          default:
            break;
        }

        Cashier.UpdateSessionBalance(SqlTrx, m_cashier_session.CashierSessionId, 0, "", null, GU_USER_TYPE.SYS_GAMING_HALL);
        // The movement goes into the operating cashier's session. A null RelatedId falls back to
        // the chosen operation id; for example, REFILL_CASHIER with RelatedId null links the
        // movement to OperationIdTerminalRefill.
        if (!InsertCashierMovements(_cashier_movement_type, SessionsAndOperations.OperationIdCashier, m_cashier_session, DenominationsRefill, RelatedId ?? _operation_id, SqlTrx))
        {
          Log.Error(String.Format("Error on InsertCashierMovements: Could not insert request movements in the CashierSessionId {0}", m_cashier_session.CashierSessionId));
          return false;
        }

        if (!m_is_refill_to_cashier)
        {
          CageStock _cage_stock = new CageStock();

          // A zero total skips the stock check, so an all-zero refill still passes when collecting
          // to cage.
          if (DenominationsRefill.Total > 0 && !_cage_stock.CheckAndUpdateCageStock(DenominationsRefill, CASHIER_MOVEMENT.CASH_IN, SqlTrx))
          {
            Log.Error(String.Format("There is not enough stock in the Cage to refill the hopper in the Terminal {0}", TerminalId));
            return false;
          }
        }

        // The terminal side falls back to OperationIdCashier instead, so with RelatedId null the
        // two sides link to different operations.
        if (!InsertRefillMovementsForTerminal(SessionsAndOperations, DenominationsRefill, RelatedId ?? SessionsAndOperations.OperationIdCashier,
            MoneyCollectionAddSubAmountType, _money_info, SqlTrx))
        {
          Log.Error(String.Format("Error on InsertRefillMovementsForTerminal: Could not insert movements for the Terminal in its CashierSessionId {0}",
                                   _cashier_info.CashierSessionId));
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Same opening checks as MovementsToRefillTerminal, but it writes only the terminal-side
    /// movements and the add/sub record; nothing goes to the cage, cage stock or the operating
    /// cashier's session.
    /// </summary>
    private bool MovementsToRefillTerminalThroughKiosk(Int32 TerminalId, SessionOperation SessionsAndOperations, TerminalDenominations DenominationsRefill, Int64? RelatedId, MoneyCollectionAddSubAmountType MoneyCollectionAddSubAmountType, Boolean IsActiveTerminal, SqlTransaction SqlTrx, out ProcessResult Result)
    {
      MoneyCollectionInfo _money_collection_pending = null;

      Result = ProcessResult.GENERIC_ERROR;


      if (DenominationsRefill != null && DenominationsRefill.DenominationsWithQuantity.Count == 0)
      {
        return true;
      }

      if (IsActiveTerminal && !MoneyCollection.GetMoneyCollection(TerminalId, SessionsAndOperations.TerminalCashierSessionRefill.CashierSessionId, TITO_MONEY_COLLECTION_STATUS.OPEN, out _money_collection_pending, SqlTrx))
      {
        Log.Message(String.Format("Error on GetMoneyCollection: Could not Find and open money collection for the terminal"));
        return false;
      }

      // Non-active terminals pass through with nothing written and true returned.
      if (IsActiveTerminal)
      {
        if (!InsertRefillMovementsForTerminal(SessionsAndOperations, DenominationsRefill, RelatedId ?? SessionsAndOperations.OperationIdCashier,
            MoneyCollectionAddSubAmountType, _money_collection_pending, SqlTrx))
        {
          Log.Error(String.Format("Error on InsertRefillMovementsForTerminal: Could not insert movements for the Terminal in its CashierSessionId {0}",
                                   SessionsAndOperations.TerminalCashierSessionRefill.CashierSessionId));
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Writes the terminal-side refill movement and the matching add/sub amount on the given
    /// collection. Callers reach it only for active terminals after that collection was found, so
    /// the collection is never null here.
    /// </summary>
    private bool InsertRefillMovementsForTerminal(SessionOperation SessionsAndOperations, TerminalDenominations DenominationsRefill,
                                                  Int64? RelatedId, MoneyCollectionAddSubAmountType MoneyCollectionAddSubAmountType,
                                                  MoneyCollectionInfo MoneyCollectionINfo, SqlTransaction SqlTrx)
    {
      Int64 _operation_id = SessionsAndOperations.OperationIdTerminalRefill;
      CASHIER_MOVEMENT _cashier_movement_type = CASHIER_MOVEMENT.TERMINAL_HANDPAY;
      CashierSessionInfo _cashier_info = SessionsAndOperations.TerminalCashierSessionRefill;

      // With no match the movement stays TERMINAL_HANDPAY, which covers NORMAL and FROM_TERMINAL.
      // REFILL_CASHIER uses TERMINAL_REFILL_FORCED_CASHIER_SESSION_CLOSED, and WIN_LOSS moves to
      // the dispute session and operation.
      switch (MoneyCollectionAddSubAmountType)
      {
        case MoneyCollectionAddSubAmountType.REFILL_CASHIER:
          _operation_id = SessionsAndOperations.OperationIdTerminalRefill;
          _cashier_movement_type = CASHIER_MOVEMENT.TERMINAL_REFILL_FORCED_CASHIER_SESSION_CLOSED;
          break;

        case MoneyCollectionAddSubAmountType.WIN_LOSS:
          _operation_id = SessionsAndOperations.OperationIdTerminalDispute;
          _cashier_movement_type = CASHIER_MOVEMENT.TERMINAL_COLLECT_WIN_LOSS;
          _cashier_info = SessionsAndOperations.TerminalCashierSessionDispute;
          break;

        case MoneyCollectionAddSubAmountType.NORMAL:
        case MoneyCollectionAddSubAmountType.FROM_TERMINAL:
        default:
          break;
      }

      if (!InsertCashierMovements(_cashier_movement_type, _operation_id, _cashier_info, DenominationsRefill, RelatedId, SqlTrx))
      {
        Log.Error(String.Format("Error on InsertCashierMovements: Could not insert cashiers movements for the Terminal in its CashierSessionId {0}",
                                 _cashier_info.CashierSessionId));
        return false;
      }

      // The movement id is the highest of the chosen type in the chosen session, which is the
      // movement just inserted above in this transaction; the add/sub record is linked to it.
      if (!WELVOLIA.CommonA.GamingHall.GamingHallBL.InsertMoneyCollectionsAddSubAmount(
                  new MoneyCollectionAddSubAmount
                  {
                    MoneyCollectionId = MoneyCollectionINfo.CollectionId,
                    CashierMovementId = GetLastCashierMovementByType(_cashier_info.CashierSessionId, _cashier_movement_type, SqlTrx),
                    AddSubAmountType = MoneyCollectionAddSubAmountType,
                    Amount = DenominationsRefill.Total,
                    Details = DenominationsRefill.DenominationsWithQuantity
                  }, SqlTrx))
      {
        Log.Error(String.Format("Error on GamingHallBL.InsertMoneyCollectionsAddSubAmount: Could not insert money collections for the Terminal in its CashierSessionId {0}",
                                 _cashier_info.CashierSessionId));
        return false;
      }

      return true;
    }

    /// <summary>
    /// Inserts a cage movement with status OK and pending type ToCage, but only when the cage is
    /// enabled and is in auto mode, Mexico route or local collection. Otherwise it logs and returns
    /// false, which fails the refill or collect that called it.
    /// </summary>
    private bool InsertCageMovements(CashierSessionInfo TerminalCashierSession, TerminalDenominations TerminalDenominations, CageOperationType OperationType
                                      , Int64? MoneyCollectionId, out Int64 CageMovementId, SqlTransaction SqlTrx)
    {
      CageMovementId = 0;
      try
      {
        if (Misc_Database.IsCageEnabled())
        {
          if (Cage.IsCageAutoMode() || WELVOLIA.CommonA.Misc.IsMexicoRouteEnabled() || WELVOLIA.CommonA.Misc.IsLocalCollection())
          {
            CageMovement _cage_movement = new CageMovement();

            return _cage_movement.InsertCageMovements(TerminalCashierSession, TerminalDenominations, OperationType, CageStatus.OK,
                                                     PendingMovementType.ToCage, MoneyCollectionId, out CageMovementId, SqlTrx);
          }

          Log.Message("Error on InsertCageMovements: The cage is not in Automode");
          return false;
        }

        Log.Message("Error on InsertCageMovements: The cage is not enabled");
        return false;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Same gate as InsertCageMovements, but a closed gate throws ApplicationException, which is
    /// logged as an error message; other exceptions go through Log.Exception. Both paths return
    /// false.
    /// </summary>
    private Boolean UpdateCageMovements(Int64 CageMovementId, CashierSessionInfo TerminalCashierSession, Int64 MoneyCollectionId, SqlTransaction SqlTrx)
    {
      try
      {
        if (Misc_Database.IsCageEnabled())
        {
          if (Cage.IsCageAutoMode() || WELVOLIA.CommonA.Misc.IsMexicoRouteEnabled() || WELVOLIA.CommonA.Misc.IsLocalCollection())
          {
            CageMovement _cage_movement = new CageMovement();
            // Sets the status back to OK and attaches the collection id to the existing movement.
            return _cage_movement.UpdateMovement(CageMovementId, TerminalCashierSession.CashierSessionId, false, null, MoneyCollectionId, CageStatus.OK, SqlTrx);
          }

          throw new ApplicationException("The cage is not in Automode");
        }

        throw new ApplicationException("The cage is not enabled");

      }
      catch (ApplicationException _app_ex)
      {
        Log.Error(_app_ex.Message);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    }

    /// <summary>
    /// Adds one movement per denomination entry, each with that entry's Total, ISO code,
    /// denomination and currency types. Every row is linked to CageMovementId, and all rows are
    /// saved in one call.
    /// </summary>
    private Boolean InsertCageCurrenciesIntoCashierMovements(TerminalDenominations TerminalDenominations, CASHIER_MOVEMENT CashierMovement,
                                                              Int64 CageMovementId, CashierSessionInfo CashierSessionInfo,
                                                              Int64 OperationId, SqlTransaction SqlTrx)
    {
      CashierMovementsTable _cashier_movements;

      _cashier_movements = new CashierMovementsTable(CashierSessionInfo);
      TerminalDenominations.DenominationsWithQuantity.ForEach(x =>
        _cashier_movements.Add(OperationId, CashierMovement, x.Total, 0, string.Empty, string.Empty, x.IsoCode,
          x.Denomination, CageMovementId, 0, -1, x.CurrencyExchangeType, x.CageCurrencyType));

      return _cashier_movements.Save(SqlTrx);
    }

    /// <summary>
    /// Writes one movement for the given denominations in the given session. National currency gets
    /// a plain movement. Any other code gets a movement carrying the ISO code and a change amount:
    /// the exchanged gross amount, or -1 for X01, where no exchange is read. RelatedId is attached
    /// only when it is above 0, so null and 0 leave the movement unlinked.
    /// </summary>
    private Boolean InsertCashierMovements(CASHIER_MOVEMENT MovementType, Int64 OperationId, CashierSessionInfo MovementCashierSession, TerminalDenominations TerminalDenominations,
                                      Int64? RelatedId, SqlTransaction SqlTrx)
    {
      Decimal _change_amount = -1;

      using (PerformanceMeter _PerfomanceCounterMovement = new PerformanceMeter(string.Format("insertCashierMovements - Type: {0}-{1}", (Int32)MovementType, MovementType.ToString()), false, true))
      {
        String _national_currency = CurrencyExchange.GetNationalCurrency();

        CashierMovementsTable _cashier_movements;

        _cashier_movements = new CashierMovementsTable(MovementCashierSession);

        // Only foreign codes other than X01 read an exchange rate; the gross amount of converting
        // Total is stored as the movement's change amount.
        if (TerminalDenominations.IsoCode != _national_currency && TerminalDenominations.IsoCode != "X01")
        {
          WELVOLIA.CommonA.CurrencyExchange _currency_exchange_to_divisa;
          CurrencyExchangeResult _exchange_result_to_divisa;

          WELVOLIA.CommonA.CurrencyExchange.ReadCurrencyExchange(CurrencyExchangeType.CURRENCY, TerminalDenominations.IsoCode, out _currency_exchange_to_divisa, SqlTrx);
          _currency_exchange_to_divisa.ApplyExchange(TerminalDenominations.Total, out _exchange_result_to_divisa);
          _change_amount = _exchange_result_to_divisa.GrossAmount;
        }

        if (TerminalDenominations.IsoCode == _national_currency)
        {
          _cashier_movements.Add(OperationId, MovementType, TerminalDenominations.Total, 0, "");
        }
        else
        {
          _cashier_movements.Add(OperationId, MovementType, TerminalDenominations.Total, 0, "", "", TerminalDenominations.IsoCode, 
                                  0, 0, 0, _change_amount, CurrencyExchangeType.CURRENCY);
        }

        // Attaches the id to the last added row; this method adds exactly one.
        if (RelatedId != null && RelatedId > 0)
        {
          _cashier_movements.AddRelatedIdInLastMov(RelatedId.Value);
        }

        return _cashier_movements.Save(SqlTrx);
      }
    }

    /// <summary>
    /// Zero-amount movement, used for markers such as CLOSE_SESSION and the forced-close movements.
    /// </summary>
    private Boolean InsertCashierMovements(CASHIER_MOVEMENT MovementType, Int64 OperationId, CashierSessionInfo MovementCashierSession, SqlTransaction SqlTrx)
    {
      return InsertCashierMovements(MovementType, OperationId, MovementCashierSession, 0, SqlTrx);
    }


    private Boolean InsertCashierMovements(CASHIER_MOVEMENT MovementType, Int64 OperationId, CashierSessionInfo MovementCashierSession, Decimal Amount, SqlTransaction SqlTrx)
    {
      using (PerformanceMeter _PerfomanceCounterMovement = new PerformanceMeter("insertCashierMovements", false, true))
      {
        CashierMovementsTable _cashier_movements;

        _cashier_movements = new CashierMovementsTable(MovementCashierSession);
        _cashier_movements.Add(OperationId, MovementType, Amount, 0, "");
        return _cashier_movements.Save(SqlTrx);
      }
    }

    /// <summary>
    /// Writes a CLOSE_SESSION movement and then closes the terminal session. When the movement
    /// insert fails, the close is not attempted and false is returned.
    /// </summary>
    private Boolean AddMovementToCloseCashierSession(Int32 TerminalId, Int64 OperationId, CashierSessionInfo CashierSessionTerminal, SqlTransaction SqlTrx)
    {
      Boolean _bool_result;

      if (InsertCashierMovements(CASHIER_MOVEMENT.CLOSE_SESSION, OperationId, CashierSessionTerminal, SqlTrx))
      {
        using (PerformanceMeter _PerfomanceCounterMovement = new PerformanceMeter("cashierSessionCloseById", true, true))
        {
          _bool_result = Cashier.CashierSessionCloseById(CashierSessionTerminal.CashierSessionId,
                                                      TerminalId, CashierSessionTerminal.TerminalName, SqlTrx, false);
        }
      }
      else
      {
        return false;
      }

      return _bool_result;
    }

    /// <summary>
    /// Builds and saves the collect voucher under OperationId in the given transaction. The shared
    /// cashier information is set first, from m_cashier_session, before the voucher data is
    /// created. For a collector user, venue details come from the first terminal's collect session.
    /// Totals of collect, refill and dispute are summed over the processed terminals.
    /// </summary>
    private Boolean GenerateCollectedVoucher(List<GamingHallTerminalCollect> TerminalsToCollect, Int64 OperationId, Currency AddCashToCollectFromCashier, out VoucherTerminalsCollect Voucher, SqlTransaction SqlTrx)
    {
      Voucher = null;
      VoucherTerminalsCollect _voucher;
      VoucherTerminalsCollectDetail _voucher_collect_detail;
      Boolean _is_user_collector;

      using (PerformanceMeter _PerfomanceCounterMethod = new PerformanceMeter("generateCollectedVoucher", true, true))
      {
        try
        {   
          CommonCashierInformation.SetCashierInformation(m_cashier_session.CashierSessionId, m_cashier_session.UserId, m_cashier_session.UserName, 
                                                         m_cashier_session.TerminalId, m_cashier_session.TerminalName, m_cashier_session.GamingDay, m_cashier_session.VenueId);

          var _voucher_dto = new VoucherTerminalsCollectFactory().Create(OperationId, PrintMode.Print, SharedDefinitions.CashierVoucherType.TERMINAL_COLLECT_REFILL, SqlTrx);

          _is_user_collector = WELVOLIA.CommonA.GamingHall.GamingHallBL.isCollectorByOperationId(OperationId, SqlTrx);
          _voucher_dto.UserInfo.IsCollectorUser = _is_user_collector;

          // Needs at least one terminal, because the venue is read from TerminalsToCollect[0];
          // when no venue info comes back, the cashier venue id is kept.
          if (_is_user_collector && TerminalsToCollect.Count > 0)
          {
            _voucher_dto.VenueInfo = WELVOLIA.CommonA.GamingHall.GamingHallBL.GetVenueInfoByVenueId(TerminalsToCollect[0].CashierSessionCollect.VenueId, SqlTrx);
            _voucher_dto.CashierInformation.VenueId = _voucher_dto.VenueInfo != null ? _voucher_dto.VenueInfo.Id : _voucher_dto.CashierInformation.VenueId;
          }
          
          _voucher = new VoucherTerminalsCollect(_voucher_dto, SqlTrx);

          // For example, two terminals collecting 500 and 300 with refills of 100 and 0 and no
          // dispute give 800, 100 and 0 for a count of 2.
          decimal _total_to_collect = 0;
          decimal _total_to_refill = 0;
          decimal _total_dispute = 0;

          foreach (GamingHallTerminalCollect _terminal in TerminalsToCollect)
          {
            _total_to_collect += _terminal.DenominationsCollect.Total;
            _total_to_refill += _terminal.DenominationsRefill.Total;
            _total_dispute += _terminal.DenominationsDispute.Total;
          }

          _voucher_collect_detail = new VoucherTerminalsCollectDetail(new VoucherTerminalsCollectDetailFactory().Create(_total_to_collect, _total_to_refill, _total_dispute, TerminalsToCollect.Count, AddCashToCollectFromCashier, _is_user_collector));
                
          _voucher.SetParameterValue("@VOUCHER_TERMINALS_COLLECT_DETAIL", _voucher_collect_detail.VoucherHTML);
          _voucher.AddString("VOUCHER_TERMINALS_COLLECT_DETAIL", "");

          if (!_voucher.Save(OperationId, SqlTrx))
          {
            Log.Message(String.Format("Error on GenerateCollectedVoucher _voucher.Save: There was an exception recording the voucher in the table"));
            return false;
          }

          Voucher = _voucher;
          return true;
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }
        return false;
      }
    }

    /// <summary>
    /// Saves the refill voucher under OperationId. The operation code follows the refill setting,
    /// matching the code BuildRefillCashier used. The detail header is added only when there are
    /// terminals, and the total is summed from each terminal's refill amount.
    /// </summary>
    private Boolean GenerateRefilledVoucher(List<GamingHallTerminalRefill> TerminalsToRefill, out VoucherTerminalsRefill Voucher, Int64 OperationId, SqlTransaction SqlTrx)
    {
      Voucher = null;

      VoucherTerminalsRefill _voucher;
      VoucherTerminalsRefillDetail _voucher_detail;
      VoucherTerminalsRefillDetailHeader _voucher_detail_header_refill;
      VoucherTerminalsRefillTotalAmount _voucher_total_amount_refill;
      decimal _total_amount = 0;

      try
      {
        _voucher = new VoucherTerminalsRefill(new VoucherTerminalsRefillFactory().Create(OperationId, PrintMode.Print, 
                                              m_is_refill_to_cashier ? OperationCode.CASHIER_REFILL : OperationCode.CASHIER_REFILL_CAGE, 
                                              SharedDefinitions.CashierVoucherType.TERMINAL_FILLER, SqlTrx), SqlTrx);

        if (TerminalsToRefill.Count > 0)
        {
          _voucher_detail_header_refill = new VoucherTerminalsRefillDetailHeader();
          _voucher.SetParameterValue("@VOUCHER_TERMINALS_REFILL_DETAIL_HEADER", _voucher_detail_header_refill.VoucherHTML);
        }

        foreach (GamingHallTerminalRefill _terminal in TerminalsToRefill)
        {
          _voucher_detail = new VoucherTerminalsRefillDetail(new VoucherTerminalsRefillDetailFactory().Create(_terminal.TerminalName, _terminal.DenominationsCollect.Total));

          _voucher.SetParameterValue("@VOUCHER_TERMINALS_REFILL_DETAIL", _voucher_detail.VoucherHTML);

          _total_amount += _terminal.DenominationsCollect.Total;
        }

        _voucher_total_amount_refill = new VoucherTerminalsRefillTotalAmount(new VoucherTerminalsRefillTotalAmountFactory().Create(_total_amount));

        _voucher.SetParameterValue("@VOUCHER_TERMINALS_REFILL_TOTAL_AMOUNT", _voucher_total_amount_refill.VoucherHTML);

        _voucher.AddString("VOUCHER_TERMINALS_REFILL_DETAIL", "");

        if (!_voucher.Save(OperationId, SqlTrx))
        {
          Log.Message(String.Format("Error on GenerateRefilledVoucher _voucher.Save: There was an exception recording the voucher in the tabl"));
          return false;
        }

        Voucher = _voucher;
        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    }

    /// <summary>
    /// Same layout as the refill voucher, but always with MONEY_WITHDRAW and the move-money voucher
    /// type. The total is the sum of each terminal's withdrawn amount.
    /// </summary>
    private Boolean GenerateTerminalsWithdrawMoneyVoucher(List<GamingHallTerminalWithdrawMoney> TerminalsToProcess, out VoucherTerminalsWithdrawMoney Voucher, Int64 OperationId, SqlTransaction SqlTrx)
    {
      Voucher = null;

      VoucherTerminalsWithdrawMoney _voucher;
      VoucherTerminalsWithdrawMoneyDetail _voucher_detail;
      VoucherTerminalsWithdrawMoneyDetailHeader _voucher_detail_header;
      VoucherTerminalsWithdrawMoneyTotalAmount _voucher_total_amount;
      decimal _total_amount = 0;

      try
      {
        VoucherTerminalsWithdrawMoneyFactory _voucher_factory = new VoucherTerminalsWithdrawMoneyFactory();

        _voucher = new VoucherTerminalsWithdrawMoney(_voucher_factory.Create(OperationId, PrintMode.Print, OperationCode.MONEY_WITHDRAW, SharedDefinitions.CashierVoucherType.MOVE_MONEY, SqlTrx), SqlTrx);

        if (TerminalsToProcess.Count > 0)
        {
          _voucher_detail_header = new VoucherTerminalsWithdrawMoneyDetailHeader();
          _voucher.SetParameterValue("@VOUCHER_TERMINALS_WITHDRAW_MONEY_DETAIL_HEADER", _voucher_detail_header.VoucherHTML);
        }

        foreach (GamingHallTerminalWithdrawMoney _terminal in TerminalsToProcess)
        {
          _voucher_detail = new VoucherTerminalsWithdrawMoneyDetail(new VoucherTerminalsWithdrawMoneyDetailFactory().Create(_terminal.TerminalName, _terminal.DenominationsCollect.Total));

          _voucher.SetParameterValue("@VOUCHER_TERMINALS_WITHDRAW_MONEY_DETAIL", _voucher_detail.VoucherHTML);

          _total_amount += _terminal.DenominationsCollect.Total;
        }

        _voucher_total_amount = new VoucherTerminalsWithdrawMoneyTotalAmount(new VoucherTerminalsWithdrawMoneyTotalAmountFactory().Create(_total_amount));

        _voucher.SetParameterValue("@VOUCHER_TERMINALS_WITHDRAW_MONEY_TOTAL_AMOUNT", _voucher_total_amount.VoucherHTML);

        _voucher.AddString("VOUCHER_TERMINALS_WITHDRAW_MONEY_DETAIL", "");

        if (!_voucher.Save(OperationId, SqlTrx))
        {
          Log.Message(String.Format("Error on GenerateRefilledVoucher _voucher.Save: There was an exception recording the voucher in the table"));
          return false;
        }

        Voucher = _voucher;
        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    }

    /// <summary>
    /// Looks up the cage movement of the closing collection. If none exists (id 0) it inserts a
    /// FromTerminal movement for the collected denominations on the collect session; otherwise it
    /// updates the existing one. Either way the id comes back in CageMovementId.
    /// </summary>
    private Boolean UpdateOrInsertCageMovementsCollected(GamingHallTerminalCollect TerminalToCollectoAndRefill, SessionOperation SessionOperation, out Int64 CageMovementId, SqlTransaction SqlTrx)
    {
      CageMovementId = 0;
      using (PerformanceMeter _PerfomanceCounterUpdateOrInsertCageMovementsCollected = new PerformanceMeter("updateOrInsertCageMovementsCollected", true, true))
      {
        Int64 _money_collection_id = TerminalToCollectoAndRefill.MoneyCollectionInfoCollect.CollectionId;
        // The lookup's result is ignored and no transaction is passed; only the id it returns
        // decides insert versus update.
        Cage.GetCageMovement(_money_collection_id, out CageMovementId);

        if (CageMovementId == 0)
        {
          if (!InsertCageMovements(SessionOperation.TerminalCashierSessionCollect, TerminalToCollectoAndRefill.DenominationsCollect,
                                  CageOperationType.FromTerminal, _money_collection_id, out CageMovementId, SqlTrx))
          {
            Log.Message(string.Format("Could not insert cage movements for the Terminal in its CashierSessionId {0}",
                                      SessionOperation.TerminalCashierSessionCollect.CashierSessionId));
            return false;
          }
        }
        else
        {
          if (!UpdateCageMovements(CageMovementId, SessionOperation.TerminalCashierSessionCollect, _money_collection_id,
                                   SqlTrx))
          {
            Log.Message(string.Format("Could not update cage movements for the Terminal in its CashierSessionId {0}",
                                      SessionOperation.TerminalCashierSessionCollect.CashierSessionId));
            return false;
          }
        }

        return true;
      }
    }

    /// <summary>
    /// Mirrors the collected variant with the refill session and refill denominations, and uses the
    /// same closing collection id and FromTerminal type. A movement the collected call just
    /// inserted may therefore be found here and updated instead of inserted.
    /// </summary>
    private Boolean UpdateOrInsertCageMovementsRefilled(GamingHallTerminalCollect TerminalToCollectoAndRefill, SessionOperation SessionOperation, out Int64 CageMovementId, SqlTransaction SqlTrx)
    {
      CageMovementId = 0;
      using (PerformanceMeter _PerfomanceCounterUpdateOrInsertCageMovementsRefilled = new PerformanceMeter("updateOrInsertCageMovementsRefilled", true, true))
      {
        Int64 _money_collection_id = TerminalToCollectoAndRefill.MoneyCollectionInfoCollect.CollectionId;
        Cage.GetCageMovement(_money_collection_id, out CageMovementId);

        if (CageMovementId == 0)
        {
          if (!InsertCageMovements(SessionOperation.TerminalCashierSessionRefill, TerminalToCollectoAndRefill.DenominationsRefill,
                                  CageOperationType.FromTerminal, _money_collection_id, out CageMovementId, SqlTrx))
          {
            Log.Message(string.Format("Could not insert cage movements for the Terminal in its CashierSessionId {0}",
                                      SessionOperation.TerminalCashierSessionRefill.CashierSessionId));
            return false;
          }
        }
        else
        {
          if (!UpdateCageMovements(CageMovementId, SessionOperation.TerminalCashierSessionRefill, _money_collection_id,
                                   SqlTrx))
          {
            Log.Message(string.Format("Could not update cage movements for the Terminal in its CashierSessionId {0}",
                                      SessionOperation.TerminalCashierSessionRefill.CashierSessionId));
            return false;
          }
        }

        return true;
      }
    }

    #region TITO_ChangeStacker
    /// <summary>
    /// Queues a change-stacker command for the terminal with an empty parameter string. A failed
    /// insert is only logged, so the caller cannot tell it apart from success.
    /// </summary>
    private void ChangeStackerGamingHall(int TerminalId, long OperationId, SqlTransaction SqlTrx)
    {
      if (!WcpCommands.InsertWcpCommand(TerminalId, WCP_CommandCode.SmibChangeStacker, "", SqlTrx))
      {
        Log.Error("The call to InsertWcpCommand has answered with an error");
      }
    }

    /// <summary>
    /// Forces a stacker change while the terminal is offline, but only when its session is not
    /// already PENDING_CLOSE and the TITO change succeeds; then the terminal's change-stacker
    /// status flag is set. The shared cashier information is reset to this cashier's session
    /// afterwards on every path.
    /// </summary>
    private bool ChangeStackerGamingHallOffline(int TerminalId, SqlTransaction SqlTrx)
    {
      using (PerformanceMeter _PerfomanceCounterMovement = new PerformanceMeter("changeStackerGamingHallOffline", true, true))
      {
        bool _return = false;

        if (MB_CASHIER_SESSION_CLOSE_STATUS.PENDING_CLOSE !=
          Cashier.WCPCashierSessionPendingClosing(TerminalId, SqlTrx, 0)
          && TITO.TITO_ChangeStacker.ChangeStackerInTitoMode(TerminalId, null, 0, false, SqlTrx))
        {
          _return = TerminalStatusFlags.SetTerminalStatus(TerminalId, TerminalStatusFlags.WCP_TerminalEvent.ChangeStacker,
                                                        SqlTrx);
        }
        CommonCashierInformation.SetCashierInformation(m_cashier_session.CashierSessionId, m_cashier_session.UserId, m_cashier_session.UserName, m_cashier_session.TerminalId, m_cashier_session.TerminalName, m_cashier_session.GamingDay);

        return _return;
      }
    }

    /// <summary>
    /// Polls for up to MAX_TIME_SECONDS_TO_VALIDATE_CHANGE_STACKER seconds, about once per second,
    /// until every terminal's money collection reaches PENDING. The window is measured from the
    /// first pass: with the 10-second limit, the deadline is start + 10 s and each pass refreshes
    /// only the current time. A terminal that becomes PENDING gets its cashier movement, meters and
    /// meter deltas written on that pass only, and is counted as processed on later passes.
    /// </summary>
    private void ValidateChangeStacker(ref List<GamingHallTerminalCollect> Terminals, ref List<GamingHallTerminalCollect> TerminalsWithError, long OperationId, SqlTransaction SqlTrx)
    {
      DateTime _start_datetime = DateTime.Now;
      DateTime _diff_datetime = _start_datetime.AddSeconds(MAX_TIME_SECONDS_TO_VALIDATE_CHANGE_STACKER);
      List<GamingHallTerminalCollect> _confirmed = new List<GamingHallTerminalCollect>();
      while (_diff_datetime > _start_datetime)
      {
        int _processed_terminals = 0;
        foreach (GamingHallTerminalCollect _terminal in Terminals)
        {
          // Already confirmed terminals are counted without another query, so their movement,
          // meters and deltas are never written twice.
          if (_confirmed.Contains(_terminal))
          {
            _processed_terminals++;
            continue;
          }

          _terminal.IsStackerChangedOK = IsProcesed(_terminal.MoneyCollectionId, SqlTrx);

          if (_terminal.IsStackerChangedOK)
          {
            _confirmed.Add(_terminal);
            // The movement is tied to the stacker-change operation, one per confirmed terminal;
            // the insert result is not checked.
            InsertCashierMovements(CASHIER_MOVEMENT.MONEY_COLLECTION_FORCED_CASHIER_SESSION_CLOSED, OperationId, m_cashier_session, SqlTrx);
            _processed_terminals++;

            // If reading meters fails, IsStackerChangedOK turns false while the terminal stays
            // confirmed, so it is not retried and ends up in the error list. The save below still
            // runs with the unchanged FinalMeters.
            SetTerminalCurrentMeters(_terminal, SqlTrx);
            SaveTerminalMetersOnMoneyCollection(_terminal, SqlTrx);
          }
        }

        // Counts the terminals processed in this pass or an earlier one. With 3 terminals of which
        // 2 are PENDING, the loop sleeps and checks the third again.
        if (Terminals.Count == _processed_terminals)
        {
          break;
        }

        System.Threading.Thread.Sleep(1000);
        _start_datetime = DateTime.Now;
      }

      // The error list follows each terminal's final flag, which covers both terminals that never
      // reached PENDING and those whose meter read failed.
      foreach (GamingHallTerminalCollect _terminal in Terminals)
      {
        if (!_terminal.IsStackerChangedOK)
        {
          TerminalsWithError.Add(_terminal);
        }
      }
    }

    /// <summary>
    /// Builds a comma-separated meter code list, reads those meters from the terminal and stores
    /// them as XML in FinalMeters. PCD terminals take their codes from the PCD configuration;
    /// others take three codes from general params, which default to 0. For example, codes 11, 12
    /// and 13 give "11,12,13".
    /// </summary>
    private static void SetTerminalCurrentMeters(GamingHallTerminalCollect _terminal, SqlTransaction SqlTrx)
    {
      int _out_bills = GeneralParam.GetInt32("GamingHall.SasMeter", "Meter.OutBills", 0);
      int _out_coins = GeneralParam.GetInt32("GamingHall.SasMeter", "Meter.OutCoins", 0);
      int _out_cents = GeneralParam.GetInt32("GamingHall.SasMeter", "Meter.OutCents", 0);

      long pcd_id = 0;

      SMIB_COMMUNICATION_TYPE _protocol_type;
      Terminal.Trx_GetTerminalSmibProtocol(_terminal.TerminalId, TerminalTypes.GAMING_HALL, SqlTrx, out _protocol_type, out pcd_id);

      string _meter_code_list = "";
      if (_protocol_type == SMIB_COMMUNICATION_TYPE.PCD)
      {
        // Uses the second table of the PCD configuration and keeps only rows whose IO type is 1.
        DataRow[] drs = TerminalMetersInfo.ReadPCDConfiguration(SqlTrx, pcd_id).Tables[1].Select("PMT_PCD_IO_TYPE = 1");

        // Marks the last row so that no comma is written after the final code. With no rows the
        // list stays empty, the meters can't be read and the terminal is marked as not changed.
        DataRow last = drs.Length > 0 ? drs[drs.Length - 1] : null;

        foreach (DataRow dr in drs)
        {
          // The column is cast straight to long, so it must hold a 64-bit integer.
          _meter_code_list += ((long)dr["PMT_EGM_NUMBER"]).ToString();
          if (!dr.Equals(last))
          {
            _meter_code_list += ",";
          }
        }
      }
      else
      {
        _meter_code_list = _out_bills.ToString() + "," +
                           _out_coins.ToString() + "," +
                           _out_cents.ToString();
      }

      List<TerminalMeter> _terminal_meters;
      if (!TerminalMetersInfo.ReadTerminalMeters(_terminal.TerminalId, _meter_code_list, out _terminal_meters, SqlTrx))
      {
        _terminal.IsStackerChangedOK = false;
        Log.Message(string.Format("Error on ReadTerminalMeters: Could not read meters on terminal {0}", _terminal.TerminalId));
        return;
      }
      // FinalMeters is later saved by SaveTerminalMetersOnMoneyCollection and compared with
      // InitialMeters to get the deltas.
      _terminal.MoneyCollectionInfoCollect.FinalMeters = TerminalMetersInfo.GetMetersXml(_terminal_meters);
    }

    /// <summary>
    /// Saves the final meters and then the meter deltas on the collection. Both failures are only
    /// logged and do not change IsStackerChangedOK, so the terminal still counts as confirmed.
    /// </summary>
    private void SaveTerminalMetersOnMoneyCollection(GamingHallTerminalCollect _terminal, SqlTransaction SqlTrx)
    {
      var _money_col_DAO = new MoneyCollectionDAO();

      var _success = _money_col_DAO.DB_UpdateFinalMetersById(_terminal.MoneyCollectionId, _terminal.MoneyCollectionInfoCollect.FinalMeters, _terminal.MeterStatus, SqlTrx, 0);
      if (!_success)
      {
        Log.Message(string.Format("Error on SaveTerminalMetersOnMoneyCollection: Could not save meters on Terminal {0}, MoneyCollection {1} ", _terminal.TerminalId, _terminal.MoneyCollectionId));
      }

      var _meterDeltaValues = GetMeterDeltaValuesForMoneyCollection(_terminal.MoneyCollectionInfoCollect);
      _success = _money_col_DAO.Db_UpdateMeterDeltasInMoneyCollectionById(_terminal.MoneyCollectionId, _meterDeltaValues, SqlTrx);
      if (!_success)
      {
        Log.Message(string.Format("Error on SaveTerminalMetersOnMoneyCollection: Could not update meter deltas on Terminal {0}, MoneyCollection {1} ", _terminal.TerminalId, _terminal.MoneyCollectionId));
      }
    }

    /// <summary>
    /// Both InitialMeters and FinalMeters must be valid XML. Every code in the final set must also
    /// be in the initial set, or the lookup throws. Only positive deltas are kept: for example,
    /// code 5 going from 100 to 130 stores 30, while 100 to 90 gives -10 and is dropped.
    /// </summary>
    private Dictionary<int,decimal> GetMeterDeltaValuesForMoneyCollection(MoneyCollectionInfo _moneyCollectionInfo)
    {
      XmlDocument _initial = new XmlDocument();
      XmlDocument _final = new XmlDocument();
      _initial.LoadXml(_moneyCollectionInfo.InitialMeters);
      _final.LoadXml(_moneyCollectionInfo.FinalMeters);
      var _initialMeters = GetMeterValuesAsDictionary(_initial);
      var _finalMeters = GetMeterValuesAsDictionary(_final);

      Dictionary<int, decimal> _meterDeltaValues = new Dictionary<int, decimal>();
      foreach (var _meter in _finalMeters)
      {
        var _meterDelta = _meter.Value - _initialMeters[_meter.Key];
        if (_meterDelta > 0)
        {
          _meterDeltaValues.Add(_meter.Key, (decimal)_meterDelta);
        }
      }
      return _meterDeltaValues;
    }

    /// <summary>
    /// Reads every Meter element's Code and Value attributes into a dictionary. A missing attribute
    /// throws, and a repeated Code makes Add throw.
    /// </summary>
    private Dictionary<int, long> GetMeterValuesAsDictionary(XmlDocument xmlDocument)
    {
      Dictionary<int, long> _meterValues = new Dictionary<int, long>();
      XmlNodeList _meterNodes = xmlDocument.GetElementsByTagName("Meter");
      foreach (XmlNode _meter in _meterNodes)
      {
        _meterValues.Add(Convert.ToInt32(_meter.Attributes["Code"].Value), Convert.ToInt64(_meter.Attributes["Value"].Value));
      }
      return _meterValues;
    }


    private bool IsProcesed(Int64? Collection_id, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      // The status filter is in the WHERE clause, so any row returned is already PENDING; no row
      // means another status or an unknown id, and the method returns false.
      _sb.AppendLine(" SELECT MC_STATUS FROM MONEY_COLLECTIONS              ");
      _sb.AppendLine(" WHERE MC_COLLECTION_ID = @pCollectionId AND MC_STATUS = @pStatus ");

      using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
      {
        _sql_cmd.Parameters.Add("@pCollectionId", SqlDbType.Int).Value = Collection_id;
        _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = (int)TITO_MONEY_COLLECTION_STATUS.PENDING;
        using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
        {
          if (_reader.Read())
          {
            return (_reader.GetInt32(0) == (int)TITO_MONEY_COLLECTION_STATUS.PENDING);
          }
        }
      }
      return false;
    }
    #endregion

    /// <summary>
    /// Undoes one operation in the given session through OperationUndo, with an empty CardData and
    /// voucher generation turned on for the undo.
    /// </summary>
    private Boolean UndoOperationAndMovements(OperationCode OperationCode, CashierSessionInfo CashierSessionInfo, Int64 OperationId,
                                                out ArrayList VoucherList, SqlTransaction SqlTrx)
    {
      OperationUndo.InputUndoOperation _undo_operation_data;

      _undo_operation_data = new OperationUndo.InputUndoOperation();
      _undo_operation_data.CodeOperation = OperationCode;
      _undo_operation_data.CardData = new CardData();
      _undo_operation_data.GenerateVoucherForUndo = true;

      _undo_operation_data.CashierSessionInfo = CashierSessionInfo;
      _undo_operation_data.OperationIdForUndo = OperationId;

      return OperationUndo.UndoOperation(_undo_operation_data, false, out VoucherList, SqlTrx, 0);
    }


    /// <summary>
    /// Finds the terminal's session in the given status under the SYS_TITO system user. It succeeds
    /// only when the session id is above 0. Unlike SessionOperation's version it does not copy the
    /// authorizing user, so the caller sets that itself.
    /// </summary>
    private Boolean GetCashierSessionFromTerminal(Int32 TerminalId, CASHIER_SESSION_STATUS Status, out CashierSessionInfo CashierSessionInTerminal, SqlTransaction SqlTrx)
    {
      CashierSessionInTerminal = null;

      try
      {
        int _gamingHallUserId;
        string _gamingHallUserName;

        if (!Cashier.GetSystemUser(GU_USER_TYPE.SYS_TITO, SqlTrx, out _gamingHallUserId, out _gamingHallUserName))
        {
          Log.Message("Error on GetSystemUser: Error getting the user (SYS_TITO) for the Terminal");
          return false;
        }

        if (Cashier.GetCashierSessionFromTerminal(TerminalId, _gamingHallUserId, Status, out CashierSessionInTerminal, SqlTrx))
        {
          if (CashierSessionInTerminal.CashierSessionId > 0)
          {
            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    }

    /// <summary>
    /// Returns the highest movement id of a type in a session. Callers use it right after inserting
    /// such a movement in the same transaction to get that movement's id for linking.
    /// </summary>
    private Int64 GetLastCashierMovementByType(Int64 SessionId, CASHIER_MOVEMENT CashierMovement, SqlTransaction SqlTrx)
    {
      StringBuilder _sb = new StringBuilder();

      _sb.AppendLine(" SELECT   MAX(CM_MOVEMENT_ID)            ");
      _sb.AppendLine("   FROM   CASHIER_MOVEMENTS              ");
      _sb.AppendLine("  WHERE   CM_TYPE = @pCashierMovement    ");
      _sb.AppendLine("    AND   CM_SESSION_ID = @pSessionId    ");

      using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
      {
        _cmd.Parameters.Add("@pCashierMovement", SqlDbType.Int).Value = (int)CashierMovement;
        _cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = SessionId;
        using (SqlDataReader _reader = _cmd.ExecuteReader())
        {
          if (_reader.Read())
          {
            return _reader.GetInt64(0);
          }
        }
      }

      return 0;
    }

    #endregion // Internal Methods

    #endregion // Methods

    #region InnerClasses
    /// <summary>
    /// Per-batch holder of the terminal sessions and operation ids.
    /// InsertCashierCollectRefillMovement or BuildRefillCashier set the cashier operation once per
    /// batch, while BuildCollect and BuildRefillTerminal overwrite the terminal sessions and their
    /// operation ids for each terminal in turn. The movement helpers then read the current
    /// terminal's values.
    /// </summary>
    public class SessionOperation
    {
      private CashierSessionInfo m_terminal_session_collect;
      private CashierSessionInfo m_terminal_session_refill;
      private CashierSessionInfo m_terminal_session_dispute;

      /// <summary>
      /// Set once per batch by InsertCashierCollectRefillMovement or BuildRefillCashier, and shared
      /// by every terminal's cashier-side movements.
      /// </summary>
      private Int64 m_operation_id_cashier;
      private Int64 m_operation_id_terminal_collect;
      private Int64 m_operation_id_terminal_refill;
      private Int64 m_operation_id_terminal_dispute;
      private IOperationsController operationsController = WELVOLIA.Common.OperationsBusiness.InsertOperationFactory.GetOperationsController(Log.GetLogger());

      public SessionOperation()
      {
      }

      public CashierSessionInfo TerminalCashierSessionCollect
      {
        get
        {
          return m_terminal_session_collect;
        }
      }

      public CashierSessionInfo TerminalCashierSessionRefill
      {
        get
        {
          return m_terminal_session_refill;
        }
      }

      public CashierSessionInfo TerminalCashierSessionDispute
      {
        get
        {
          return m_terminal_session_collect;
        }
      }

      public Int64 OperationIdCashier
      {
        get
        {
          return m_operation_id_cashier;
        }
      }

      public Int64 OperationIdTerminalCollect
      {
        get
        {
          return m_operation_id_terminal_collect;
        }
      }

      public Int64 OperationIdTerminalRefill
      {
        get
        {
          return m_operation_id_terminal_refill;
        }
      }

      public Int64 OperationIdTerminalDispute
      {
        get
        {
          return m_operation_id_terminal_refill;
        }
      }

      /// <summary>
      /// Gets the terminal's PENDING_CLOSING session as the collect session and creates a
      /// TERMINAL_COLLECT_DROPBOX operation for the collected total. ACTIVE terminals also get
      /// their OPEN session as the refill session and a TERMINAL_REFILL_HOPPER operation for the
      /// refill total. Refill fields are set only for ACTIVE terminals.
      /// </summary>
      public Boolean BuildCollect(CashierSessionInfo CashierSession, GamingHallTerminalCollect GamingHallTerminalCollect, Boolean IsCollectToCashier, SqlTransaction SqlTrx)
      {
        using (PerformanceMeter _PerfomanceCounterMethod = new PerformanceMeter("buildCollect", true, true))
        {
          if (!GetCashierSessionFromTerminal(CashierSession, GamingHallTerminalCollect.TerminalId,
                                            CASHIER_SESSION_STATUS.PENDING_CLOSING, out m_terminal_session_collect, SqlTrx))
          {
            Log.Message(String.Format("There is not a cashier's session in Pending_Closing status for the TerminalId {0}",
                                       GamingHallTerminalCollect.TerminalId));
            return false;
          }

          // The operation lives in the terminal's collect session, not the cashier's, and carries
          // that terminal's collected total.
          InsertOperationRequestDto _request = CommonOperationsFactory.Create(m_terminal_session_collect.CashierSessionId).Create(OperationCode.TERMINAL_COLLECT_DROPBOX, 0, m_terminal_session_collect.CashierSessionId, 0, 0, GamingHallTerminalCollect.DenominationsCollect.TotalCurrency, 0, 0, 0, string.Empty);
          ResponseDto<long> _result = operationsController.OperationsBusinessLogic.InsertOperation(_request, SqlTrx);
          m_operation_id_terminal_collect = _result.DataOut;

          if (!_result.Success)
          {
            Log.Message(String.Format("Error on DB_InsertOperation: Error getting an OperationId for the TerminalId {0}",
                                        GamingHallTerminalCollect.TerminalId));
            return false;
          }

          if (GamingHallTerminalCollect.TerminalStatus.Equals(TerminalStatus.ACTIVE))
          {
            if (!GetCashierSessionFromTerminal(CashierSession, GamingHallTerminalCollect.TerminalId,
                                              CASHIER_SESSION_STATUS.OPEN, out m_terminal_session_refill, SqlTrx))
            {
              Log.Message(String.Format("There is not a cashier's session in Open status for the TerminalId {0}",
                                        GamingHallTerminalCollect.TerminalId));
              return false;
            }

            InsertOperationRequestDto request = CommonOperationsFactory.Create(m_terminal_session_refill.CashierSessionId).Create(OperationCode.TERMINAL_REFILL_HOPPER, 0, m_terminal_session_refill.CashierSessionId, 0, 0, GamingHallTerminalCollect.DenominationsRefill.TotalCurrency, 0, 0, 0, string.Empty);
            ResponseDto<long> result = WELVOLIA.Common.OperationsBusiness.InsertOperationFactory.GetOperationsController(Log.GetLogger()).OperationsBusinessLogic.InsertOperation(request, SqlTrx);
            m_operation_id_terminal_refill = result.DataOut;

            if (!result.Success)
            {
              Log.Message(String.Format("Error on DB_InsertOperation: Error getting an OperationId for the TerminalId {0}",
                                      GamingHallTerminalCollect.TerminalId));
              return false;
            }
          }

          return true;
        }
      }

      /// <summary>
      /// Creates the cashier refill operation for the summed amount, with CASHIER_REFILL or
      /// CASHIER_REFILL_CAGE depending on the setting. It then clears the collect session and
      /// collect operation id, since a refill-only batch has no collect side.
      /// </summary>
      public Boolean BuildRefillCashier(CashierSessionInfo CashierSession, Currency Amount, Boolean IsRefillToCashier, SqlTransaction SqlTrx)
      {
        InsertOperationRequestDto _request = CommonOperationsFactory.Create(CashierSession.CashierSessionId).Create(IsRefillToCashier ? OperationCode.CASHIER_REFILL : OperationCode.CASHIER_REFILL_CAGE, 0, CashierSession.CashierSessionId, 0, 0, Amount, 0, 0, 0, string.Empty);
        ResponseDto<long> _result = operationsController.OperationsBusinessLogic.InsertOperation(_request, SqlTrx);
        m_operation_id_cashier = _result.DataOut;

        if (!_result.Success)
        {
          Log.Message(String.Format("Error on DB_InsertOperation: Error getting an OperationId for the CashierSessionId {0}",
                                    CashierSession.CashierSessionId));
          return false;
        }

        m_terminal_session_collect = null;
        m_operation_id_terminal_collect = 0;

        return true;
      }

      /// <summary>
      /// The operation amount is the net of collect minus refill over all terminals, plus any added
      /// cash. For example, collect 800, refill 150 and 50 added give 700. A failed insert is
      /// logged and returns false.
      /// </summary>
      public Boolean InsertCashierCollectRefillMovement(List<GamingHallTerminalCollect> TerminalsToCollectoAndRefill
                                                        , CashierSessionInfo CashierSession, Boolean IsCollectToCashier, decimal AddCashToCollectFromCashier, SqlTransaction Trx)
      {
        Currency _total_movement = 0;
        foreach (GamingHallTerminalCollect _terminal in TerminalsToCollectoAndRefill)
        {
          _total_movement += _terminal.DenominationsCollect.TotalCurrency - _terminal.DenominationsRefill.TotalCurrency;
        }

        if (AddCashToCollectFromCashier > 0) _total_movement = _total_movement + AddCashToCollectFromCashier;

        // The code chosen here must match the one TerminalCancelCollect undoes for the same
        // collect setting.
        InsertOperationRequestDto _request = CommonOperationsFactory.Create(CashierSession.CashierSessionId).Create(IsCollectToCashier ? OperationCode.CASHIER_COLLECT_REFILL : OperationCode.CASHIER_COLLECT_REFILL_CAGE, 0, CashierSession.CashierSessionId, 0, 0, _total_movement, 0, 0, 0, string.Empty);
        ResponseDto<long> _result = operationsController.OperationsBusinessLogic.InsertOperation(_request, Trx);
        m_operation_id_cashier = _result.DataOut;

        if (!_result.Success)
        {
          Log.Message(String.Format("Error on InsertCashierCollectRefillMovement: Error getting an OperationId for the CashierSessionId {0}",
              CashierSession.CashierSessionId));
          return false;
        }

        return true;
      }

      /// <summary>
      /// Called once per terminal: gets the terminal's OPEN session as the refill session and
      /// creates a TERMINAL_REFILL_HOPPER operation for that terminal's refill amount, replacing
      /// the previous terminal's values.
      /// </summary>
      public Boolean BuildRefillTerminal(CashierSessionInfo CashierSession, GamingHallTerminalRefill TerminalCollectRefill, Boolean IsRefillToCashier, SqlTransaction SqlTrx)
      {
        if (!GetCashierSessionFromTerminal(CashierSession, TerminalCollectRefill.TerminalId,
                                          CASHIER_SESSION_STATUS.OPEN, out m_terminal_session_refill, SqlTrx))
        {
          Log.Message(String.Format("There is not a cashier's session in Open status for the TerminalId {0}",
                                     TerminalCollectRefill.TerminalId));
          return false;
        }

        InsertOperationRequestDto _request = CommonOperationsFactory.Create(m_terminal_session_refill.CashierSessionId).Create(OperationCode.TERMINAL_REFILL_HOPPER, 0, m_terminal_session_refill.CashierSessionId, 0, 0, TerminalCollectRefill.DenominationsCollect.TotalCurrency, 0, 0, 0, string.Empty);
        ResponseDto<long> _result = operationsController.OperationsBusinessLogic.InsertOperation(_request, SqlTrx);
        m_operation_id_terminal_refill = _result.DataOut;

        if (!_result.Success)
        {
          Log.Message(String.Format("Error on DB_InsertOperation: Error getting an OperationId for the TerminalId {0}",
                                   TerminalCollectRefill.TerminalId));
          return false;
        }

        return true;
      }

      #region InnerMethods

      /// <summary>
      /// Same lookup as the outer class's helper under the SYS_TITO user, but on success it also
      /// copies the authorizing user from the given cashier session onto the terminal session, so
      /// movements in that session record who authorized them.
      /// </summary>
      private Boolean GetCashierSessionFromTerminal(CashierSessionInfo CashierSession, Int32 TerminalId, CASHIER_SESSION_STATUS Status, out CashierSessionInfo CashierSessionInTerminal, SqlTransaction SqlTrx)
      {
        using (PerformanceMeter _PerfomanceCounterMethod = new PerformanceMeter("getCashierSessionFromTerminal", false, true))
        {
          CashierSessionInTerminal = null;

          try
          {
            int _gamingHallUserId;
            string _gamingHallUserName;

            if (!Cashier.GetSystemUser(GU_USER_TYPE.SYS_TITO, SqlTrx, out _gamingHallUserId, out _gamingHallUserName))
            {
              Log.Message("Error on GetSystemUser: Error getting the user (SYS_TITO) for the Terminal");
              return false;
            }

            if (Cashier.GetCashierSessionFromTerminal(TerminalId, _gamingHallUserId, Status, out CashierSessionInTerminal, SqlTrx))
            {
              if (CashierSessionInTerminal.CashierSessionId > 0)
              {
                CashierSessionInTerminal.AuthorizedByUserId = CashierSession.AuthorizedByUserId;
                CashierSessionInTerminal.AuthorizedByUserName = CashierSession.AuthorizedByUserName;

                return true;
              }
            }
          }
          catch (Exception _ex)
          {
            Log.Exception(_ex);
          }
          return false;
        }
      }
      #endregion
    }


    #endregion
  }
}
