using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Common.OperationsBusiness;
using Bralavia.Database;
using Bralavia.Enums;
using Bralavia.Logger;
using Bralavia.Vouchers.Application;
using WELVOLIA.Common.OperationsBusiness;
using WELVOLIA.Common.TITO;
using Enums = Bralavia.Enums;
using WELVOLIA.Common.GamingHall;

namespace WELVOLIA.Common.MexicoRoute
{
  public class TerminalCashierCollection
  {
    #region Properties

    /// <summary>
    /// Maximum time in seconds to check the changeStacker process in TerminalsChangeStacker
    /// </summary>
    private const Int32 MAX_TIME_SECONDS_TO_VALIDATE_CHANGE_STACKER = 10;

    CashierSessionInfo m_cashier_session;

    Boolean m_is_collect_to_cashier;

    Boolean m_is_refill_to_cashier;

    private Bralavia.Operations.Application.Controllers.Interfaces.IOperationsController operationsController = Common.OperationsBusiness.InsertOperationFactory.GetOperationsController(Bralavia.Logger.Log.GetLogger());

    #endregion Properties

    #region Builder
    /// <param name="CashierSessionInfo"></param>
    public TerminalCashierCollection(CashierSessionInfo CashierSessionInfo)
    {
      // A null session or an id below 1 is refused.
      if (CashierSessionInfo == null || CashierSessionInfo.CashierSessionId < 1)
      {
        throw new Exception("The CashierSessionInfo object is invalid");
      }

      // A copy is stored, so later changes to the caller's object do not reach this instance.
      m_cashier_session = CashierSessionInfo.Copy();

      // These flags are read once here. They decide whether a collect or a refill goes through the
      // cashier or through the cage, for the whole life of the instance.
      m_is_collect_to_cashier       = GeneralParam.GetBoolean("GamingHall", "Collection.ToCashier.Enabled");
      m_is_refill_to_cashier        = GeneralParam.GetBoolean("GamingHall", "Refill.ToCashier.Enabled");
    }
    #endregion Builder

    #region Pulbic_Methods

    /// <summary>
    /// This method has the required steps necessary to collect money on a list of defined terminals. This method is a party of the Mexico Route integration.
    /// </summary>
    /// <param name="Terminals">List of terminals</param>
    /// <param name="TerminalsWithError">List of terminals with error</param>
    /// <returns>Returns if the Terminals are processed OK</returns>
    public Boolean TerminalsChangeStacker (ref List<TerminalCollectRefill> Terminals, out List<TerminalCollectRefill> TerminalsWithError)
    {
      TerminalsWithError = new List<TerminalCollectRefill>();

      try
      {
        Int64 _operation_id;
        using (DB_TRX _db_trx = new DB_TRX())
        {
          var _insert_operation_to_collect_request = CommonOperationsFactory.Create(m_cashier_session.CashierSessionId).Create(OperationCode.TERMINALS_CHANGE_STACKER, 0, m_cashier_session.CashierSessionId);
          var _result_operation_id = operationsController.OperationsBusinessLogic.InsertOperation(_insert_operation_to_collect_request, _db_trx.SqlTransaction);
          // DataOut is read before Success is checked. It may only be used after the check below
          // passes.
          _operation_id = _result_operation_id.DataOut;
          if (!_result_operation_id.Success)
          {
            Log.Message("Error on TerminalsChangeStacker: Could not create a valid operation id");

            return false;
          }

          // Send a WCP command to each terminal to sent a ChangeStacker
          foreach (TerminalCollectRefill _terminal in Terminals)
          {
            // Send the Command to each terminal
            // Don't wait for the response
            ChangeStackerGamingHall(_terminal.TerminalId, _operation_id, _db_trx.SqlTransaction);
          }

          // The WCP commands and the operation are committed before polling starts. Other
          // connections can only see and act on the commands after this commit, and the status
          // changes they make are read later in a separate transaction.
          _db_trx.SqlTransaction.Commit();
        }

        using (DB_TRX _db_trx = new DB_TRX())
        {
          // Check if a terminal has done the ChangeStacker. It has a range of 10 seconds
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
    /// This method has the required steps necessary to collect money on a list of defined terminals. This method is a party of the Mexico Route integration.
    /// </summary>
    /// <param name="TerminalsToCollect">List of the terminals to collect</param>
    /// <param name="Trx">SqlTransaction to make the queries that need</param>
    /// <returns></returns>
    public Boolean TerminalsCollect(TerminalCollectRefill TerminalToCollect, SqlTransaction Trx)
    {
      try
      {
        MoneyCollectionInfo _money_collect_pending;
        Boolean _success;
        SessionOperation _session_operations;

        _success = true;
        _session_operations = new SessionOperation();

        // The result starts as false, so any path that never reaches CollectTerminal, including
        // the default case and every failed step, returns false.
        TerminalToCollect.SetCollectOK = false;     // The default behavior is to false

        // Check if the Collectino on the Terminal is OK. Is the mini "Uploader" and in the same time is a quality control. We must do the collect only if the CurrentcollectionId has status = 1 (CollectionPendingToClose)
        MoneyCollection.GetMoneyCollection(TerminalToCollect.MoneyCollectionId.Value, out _money_collect_pending, Trx);

        switch (_money_collect_pending.Status.Value)
        {
          case TITO_MONEY_COLLECTION_STATUS.PENDING_TO_CLOSE:
          case TITO_MONEY_COLLECTION_STATUS.CLOSED_IN_IMBALANCE:
          case TITO_MONEY_COLLECTION_STATUS.CLOSED:

            // Only PENDING_TO_CLOSE goes on to the collect. CLOSED and CLOSED_IN_IMBALANCE are
            // accepted without an error log, but they set the change-stacker flag to false, so
            // nothing is collected and the method returns false.
            TerminalToCollect.SetChangeStackerOK = (_money_collect_pending.Status.Value == TITO_MONEY_COLLECTION_STATUS.PENDING_TO_CLOSE);

            if (TerminalToCollect.IsStackerChangedOK)
            {
              // The stacker is initialized before the sessions are built and the meters are
              // closed. Each later step runs only if all earlier steps succeeded.
              if (!TITO_ChangeStacker.InitializeStacker(TerminalToCollect.TerminalId, null, 0, Trx))
              {
                _success = false;
                Log.Error(String.Format("The call to InitializeStacker for the Terminal [{0}] has returned an error", TerminalToCollect.TerminalId));
              }
              // Build the Cashier Sessions and rquests and the money that must be collected and refilled in the Terminal and in the Cashier
              // For the terminal and for the cashier. Everything is in different tables
              if (_success)
              {
                _success = _session_operations.BuildCollect(m_cashier_session, TerminalToCollect, m_is_collect_to_cashier, Trx);
              }

              //Close the Meters of the terminal to the Cashier. Action neccesary to avoid errors when the cashier return the money collected
              if (_success && !MoneyCollectionMeter.CloseMoneyCollectionMeter(_session_operations.TerminalCashierSessionCollect.CashierSessionId, Trx))
              {
                _success = false;
                Log.Error(String.Format("The call to CloseMoneyCollectionMeter (SessionId={0}) has returned error", _session_operations.TerminalCashierSessionCollect.CashierSessionId));
              }

              if (_success && !MoneyCollectionMeter.CloseMoneyCollectionMeterOut(_session_operations.TerminalCashierSessionCollect.CashierSessionId, Trx))
              {
                _success = false;
                Log.Error(String.Format("The call to CloseMoneyCollectionMeterOut (SessionId={0}) has returned error", _session_operations.TerminalCashierSessionCollect.CashierSessionId));
              }

              if (_success)
              {
                TerminalToCollect.SetCollectOK = CollectTerminal(TerminalToCollect, _session_operations, _money_collect_pending, Trx);
              }
            }
            break;

          default:
            Log.Error(String.Format("The MoneyCollection for the Terminal [{0}] is in a invalid status [status: {1}]", TerminalToCollect.TerminalId, _money_collect_pending.Status.Value.ToString()));
            break;
        }

        if (!TerminalToCollect.IsCollectedOK)
        {
          return false;
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }
    }

    /// <summary>
    /// Make the movements necessaries to send a refill for the hopper TITO and update its terminal system mystery balance accordingly in one operation
    /// </summary>
    /// <param name="TerminalsToRefill"></param>
    /// <param name="TerminalsWithError"></param>
    /// <param name="Voucher"></param>
    /// <returns></returns>
    public Boolean TerminalsRefillHopper(ref List<TerminalCollectRefill> TerminalsToRefill, out List<TerminalCollectRefill> TerminalsWithError, out VoucherTerminalsRefill Voucher)
    {
      Voucher = null;
      TerminalsWithError = new List<TerminalCollectRefill>();

      try
      {
        List<TerminalCollectRefill> _terminals_to_refill;

        _terminals_to_refill = new List<TerminalCollectRefill>();

        // Each terminal gets its own transaction. A failure rolls back only that terminal, and the
        // terminals refilled before it stay committed.
        foreach (TerminalCollectRefill _terminal_to_refill in TerminalsToRefill)
        {
          using (DB_TRX _db_trx = new DB_TRX())
          {
            SessionOperation _session_operations;

            _session_operations = new SessionOperation();

            Boolean _built = _session_operations.BuildRefill(m_cashier_session, _terminal_to_refill, m_is_refill_to_cashier, _db_trx.SqlTransaction);

            _terminal_to_refill.SetRefillOK = _built && RefillTerminal(_terminal_to_refill, _session_operations, _db_trx.SqlTransaction);

            if (_terminal_to_refill.IsRefilledOK)
            {
              _terminals_to_refill.Add(_terminal_to_refill);

              _db_trx.SqlTransaction.Commit();
            }
            else
            {
              TerminalsWithError.Add(_terminal_to_refill);

              _db_trx.SqlTransaction.Rollback();
            }
          }
        }

        // The method returns false only when every terminal failed. A partial success returns
        // true, with the failures listed in TerminalsWithError.
        if (TerminalsWithError.Count == TerminalsToRefill.Count)
        {
          Log.Error("TerminalsRefillHopper failed beacuse all terminals failed in the operation to refill");

          return false;
        }

        // This commit runs on a transaction that holds no statements. Each terminal's work was
        // already committed inside the loop.
        using (DB_TRX _db_trx = new DB_TRX())
        {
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

    public Boolean TerminalCancelCollect(Int64 TerminalCashierSessionId, Int32 TerminalId, Int64 MoneyCollectionId, TerminalDenominations DenominationsCollected, TerminalCashierCollection TerminalCollection)
    {
      try
      {
        SessionOperationCollectInfo _session_and_operations;
        CageMovement _cage_movement;
        CageStock _cage_stock;
        Int64 _cage_movement_id;

        using (DB_TRX _db_trx = new DB_TRX())
        {
          _cage_stock = new CageStock();
          _cage_movement = new CageMovement();

          UndoCollect _undo_collect = new UndoCollect();

          if (!_undo_collect.GetSessionAndOperationsCollected(MoneyCollectionId, out _session_and_operations, _db_trx.SqlTransaction))
          {
            Log.Error(String.Format("There was an error getting the CashierSessions and AccountOperations used in the Collected. MoneyCollectionId {0}", MoneyCollectionId));

            return false;
          }

          // SALE_CHIPS takes the collected denominations back out of cage stock. When the cage
          // does not hold enough, the whole cancel stops before any movement is changed.
          if (!_cage_stock.CheckAndUpdateCageStock(DenominationsCollected, Bralavia.Enums.CASHIER_MOVEMENT.SALE_CHIPS, _db_trx.SqlTransaction))
          {
            Log.Error(String.Format("There is not enought stock in the Cage to Cancel the Collect in the Terminal {0}", TerminalId));

            return false;
          }

          // This lookup takes no transaction. It reads the cage movement that was linked to the
          // collection when the collect was made.
          if (!Cage.GetCageMovement(MoneyCollectionId, out _cage_movement_id))
          {
            Log.Error(String.Format("There is not a valid cage_movement for the TerminalId {0} and MoneyCollection {1}", TerminalId, MoneyCollectionId));

            return false;
          }

          // Update the cage.movements for the CancelCollect
          if (!_cage_movement.UpdateMovement(_cage_movement_id, TerminalCashierSessionId, true, null, null, Bralavia.Constants.Legacy.Cages.CageStatus.Sent, _db_trx.SqlTransaction))
          {
            Log.Error(String.Format("Error on UpdateMovement for the cage_movement to change the status to 0. TerminalId {0} and CageMovementId {1}", TerminalId, _cage_movement_id));

            return false;
          }

          // DELETE details
          if (!_cage_movement.DeleteMovementDetails(_cage_movement_id, _db_trx.SqlTransaction))
          {
            Log.Error(String.Format("Error on DeleteMovementDetails deleting cage movement details. TerminalId {0} and CageMovementId {1}", TerminalId, _cage_movement_id));

            return false;
          }

          // The cashier session that is recorded comes from the TerminalCollection argument, not
          // from this instance.
          if (!MoneyCollection.CancelMoneyCollectionFromTerminal(TerminalId, TerminalCashierSessionId, DenominationsCollected.IsoCode, DenominationsCollected.Total, MoneyCollectionId, _cage_movement_id, TerminalCollection.m_cashier_session, _db_trx.SqlTransaction))
          {
            Log.Error(String.Format("Error on DeleteMovementDetails deleting cage movement details. TerminalId {0} and CageMovementId {1}", TerminalId, _cage_movement_id));

            return false;
          }

          // Commit is reached only when every step succeeded. Each earlier return leaves the
          // transaction uncommitted.
          _db_trx.Commit();

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }
    #endregion Public_Methods
    #region Private_Methods

    /// <summary>
    /// Returns 0 when no collection matches or the query throws. Callers see 0 both when nothing
    /// was found and when an error occurred.
    /// </summary>
    public static Int64 GetCashierSessionFromMoneyCollection(Int64 MoneyCollection, SqlTransaction Trx)
    {
      StringBuilder _sql_sb;
      Int64 _cashier_session_id = 0;

      _sql_sb = new StringBuilder();

      try
      {

        _sql_sb.AppendLine("   SELECT MC.MC_CASHIER_SESSION_ID                                       ");
        _sql_sb.AppendLine("   FROM   MONEY_COLLECTIONS MC                                           ");
        _sql_sb.AppendLine("   WHERE MC.MC_COLLECTION_ID = @pMoneyCollectionId                       ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sql_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pMoneyCollectionId", SqlDbType.Int).Value = MoneyCollection;

          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {
            if (_sql_reader.Read())
            {
              return _sql_reader.GetInt64(0);
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return _cashier_session_id;
    }
    /// <summary>
    /// This method has the required steps necessary to collect money on a defined terminal
    /// This method generates:
    ///     - Cashier tables: 
    ///         -> cashier.cashier_sessions, 
    ///         -> cashier.cashier_movements, 
    ///         -> cashier.cashier_movement_curencies
    ///         - Two new money collections records
    ///             - One to depict the collection process that originated the stacker refilled cash.
    ///             - One to depict the hopper refilled cash.
    ///         - One to relate the money collection with the incommings.
    /// </summary>
    /// <param name="TerminalToCollect">TerminalCollectRefill with the information needed to make a collect (denominatios collect and to refill)</param>
    /// <param name="Trx">SqlTransaction to make the queries that need</param>
    /// <returns></returns>
    private Boolean CollectTerminal(TerminalCollectRefill TerminalToCollect, SessionOperation SessionsAndOperations, MoneyCollectionInfo MoneyCollectionPending, SqlTransaction SqlTrx)
    {
      MoneyCollectionInfo _money_collection_collected;
      CashierSessionInfo _cashier_session;

      if (TerminalToCollect == null)
      {
        Log.Message(String.Format("Error on CollectTerminal: The TerminalToCollect parameter is invalid because is NULL"));

        return false;
      }

      if (TerminalToCollect.DenominationsCollect.DenominationsWithQuantity.Count == 0)
      {
        Log.Message(String.Format("Error on CollectTerminal: There are not denominations with quantities for to collect"));

        return false;
      }

      if (TerminalToCollect.TerminalId < 1)
      {
        Log.Message(String.Format("Error on CollectTerminal: The TerminalId in the TerminalToCollect parameter is invalid"));

        return false;
      }

      // Backup Settlement_id information before SetMoneyCollectionInfoCollect
      // Because it will be changed when we call to SetMoneyCollectionInfoCollect
      //
      Int64? _original_settlement_id = TerminalToCollect.MoneyCollectionInfoCollect.SettlementId;
      Int32 _original_venue_id =TerminalToCollect.MoneyCollectionInfoCollect.VenueId;

      TerminalToCollect.SetCashierSessionCollect = SessionsAndOperations.TerminalCashierSessionCollect;

      // Backup the TerminalId befor the validation of collect to avoid the using of null objects
      Int32 _terminal_id = TerminalToCollect.CashierSessionCollect.TerminalId;

      // Set the money collection pending with the expected collect infomation
      TerminalToCollect.SetMoneyCollectionInfoCollect = MoneyCollectionPending;

      // Restore SettlementId after SetMoneyCollectionInfoCollect
      //
      TerminalToCollect.MoneyCollectionInfoCollect.SettlementId = _original_settlement_id;
      TerminalToCollect.MoneyCollectionInfoCollect.VenueId = _original_venue_id;

      // Send a collect to the terminal
      if (!MovementsToCollectTerminal(TerminalToCollect, SessionsAndOperations, out _money_collection_collected, SqlTrx))
      {
        Log.Message(String.Format("Error on CollectATerminal: Could not complete the collect in the TerminalId {0}", _terminal_id));

        return false;
      }

      // Update the MoneyCollectionCollection after the collected
      TerminalToCollect.SetMoneyCollectionInfoCollect = _money_collection_collected;

      // Check if the terminal has a pending Cashier Session to close
      long _cashier_session_id = MoneyCollectionPending.CashierSessionId.Value;
      if (Cashier.IsSessionOpenOrPending(_cashier_session_id, SqlTrx))
      {
        Cashier.GetCashierSessionById(_cashier_session_id, out _cashier_session, SqlTrx);
        // The authorizing user is set to the session's own user, so the closing movement is
        // attributed to that user.
        _cashier_session.AuthorizedByUserId = _cashier_session.UserId;  
        _cashier_session.AuthorizedByUserName = _cashier_session.UserName;        
        // Pending to close (cashier funcitonality)
        if (!AddMovementToCloseCashierSession(_terminal_id, 0, _cashier_session, SqlTrx))
        {
          Log.Message(String.Format("Error on AddMovementToCloseCashierSession: Could not complete the task to close the cashier session in the TerminalId {0}", _terminal_id));

          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// This method has the required steps necessary to refill hopper money on a defined terminal
    /// This method generates:
    ///     - Cashier tables: 
    ///         -> cashier.cashier_sessions, 
    ///         -> cashier.cashier_movements, 
    ///         -> cashier.cashier_movement_curencies
    /// </summary>
    /// <param name="TerminalToRefill">Terminal refill with the informatio needed to make a refill (denominations to refill)</param>
    /// <param name="Trx">SqlTransaction to make the queries that need</param>
    /// <returns></returns>
    private Boolean RefillTerminal(TerminalCollectRefill TerminalToRefill, SessionOperation SessionsAndOperations, SqlTransaction SqlTrx)
    {
      if (TerminalToRefill == null)
      {
        Log.Message(String.Format("Error on RefillTerminal: The TerminalToRefill parameter is invalid because is NULL"));

        return false;
      }

      if (TerminalToRefill.DenominationsRefill.IsEmpty)
      {
        Log.Message(String.Format("Error on RefillTerminal: There are not denominations with quantities for to refill Hoppers"));

        return false;
      }

      if (TerminalToRefill.TerminalId < 1)
      {
        Log.Message(String.Format("Error on RefillTerminal: The TerminalId in the TerminalToRefill parameter is invalid"));

        return false;
      }

      if (!Cashier.IsSessionOpen(SessionsAndOperations.TerminalCashierSessionRefill.CashierSessionId, SqlTrx))
      {
        Log.Message(String.Format("Error on RefillTerminal: The CashierSession of the Terminal is not open"));

        return false;
      }

      Int32 _terminal_id = TerminalToRefill.TerminalId;

      TerminalToRefill.SetCashierSessionRefill = SessionsAndOperations.TerminalCashierSessionRefill;

      // Send a refill to the terminal
      if (!MovementsToRefillTerminal(_terminal_id, SessionsAndOperations, TerminalToRefill.DenominationsRefill, null, SqlTrx))
      {
        Log.Message(String.Format("Error on RefillTerminal: Could not complete the refill in Hopper for the TerminalId {0}", _terminal_id));

        return false;
      }

      return true;
    }

    /// <summary>
    /// This method has the required steps necessarison a defined terminal to collect money between cashier and stacker
    /// </summary>
    /// <param name="TerminalToCollect">TerminalCollectRefill with the information needed to make a collect (denominatios collect)</param>
    /// <param name="NewMoneyCollection">Information of the new MoneyCollection</param>
    /// <param name="Trx">SqlTransaction to make the queries that need</param>
    /// <returns></returns>
    private Boolean MovementsToCollectTerminal(TerminalCollectRefill TerminalToCollect, SessionOperation SessionsAndOperations, out MoneyCollectionInfo NewMoneyCollection, SqlTransaction SqlTrx)
    {
      Int64 _cage_movement_id = 0;

      NewMoneyCollection = null;
      List<MoneyCollectionDetailsInfo> _money_collection_details;
      List<CashierTerminalMoneyInfo> _money_before_collection;
      Int32 _terminal_id = TerminalToCollect.TerminalId;
      Int64 _money_collection_id;

      // Check if the TerminalId is in Pending Status to close = 1
      // because the movements to collect and refill are done 
      // in the same transaction and have the same money collection_id
      // to avoid process a terminal twice.
      // If the terminal is not in pending at to close, set an error message.H
      if (TerminalToCollect.MoneyCollectionInfoCollect != null && TerminalToCollect.MoneyCollectionInfoCollect.Status != TITO_MONEY_COLLECTION_STATUS.PENDING_TO_CLOSE)
      {
        Log.Message(String.Format("Error on MovementsToCollectAndRefillTerminal: The TerminalId {0} is not in Pending status to collect", _terminal_id));

        return false;
      }

      /// Check if the TerminalId has a Money Collection Open = 0
      // If the terminal do not have one, set an error message.
      if (TerminalToCollect.MoneyCollectionInfoRefill != null && TerminalToCollect.MoneyCollectionInfoRefill.Status != TITO_MONEY_COLLECTION_STATUS.OPEN)
      {
        Log.Message(String.Format("Error on MovementsToCollectAndRefillTerminal: The TerminalId {0} has not a money collection in open status", _terminal_id));

        return false;
      }

      _money_collection_id = TerminalToCollect.MoneyCollectionInfoCollect.CollectionId;

      // Update Meters on money_collections table
      // Only for collect movement we update data.
      if (!MoneyCollection.UpdateMetersInMoneyCollections(_money_collection_id, TerminalToCollect.CurrentMeters, SqlTrx))
      {
        Log.Message(String.Format("Error on MovementsToCollectAndRefillTerminal: Could update meters on money collection for the TerminalId {0}", _terminal_id));

        return false;
      }

      // Make a money collection info
      if (!MoneyCollection.ChangeStatusPendingToClose(_terminal_id, (WELVOLIA.Common.Misc.IsMexicoRouteEnabled()) ? SessionsAndOperations.TerminalCashierSessionCollect.AuthorizedByUserId : SessionsAndOperations.TerminalCashierSessionCollect.UserId, TerminalToCollect.DenominationsCollect, TerminalToCollect.DenominationsRefill, TerminalToCollect.MoneyCollectionInfoCollect, SqlTrx))
      {
        Log.Message(String.Format("Error on MovementsToCollectAndRefillTerminal: Could not do a collect for the TerminalId {0}", _terminal_id));

        return false;
      }

      // The money the cashier and terminal held before the collect is read after the status
      // change. It feeds the detail rows, so this step has to come before
      // InsertMoneyCollectionDetails.
      if (!CashierTerminalMoney.GetCashierTerminalMoneyList(_money_collection_id, out _money_before_collection, SqlTrx))
      {
        Log.Message(String.Format("Error on MovementsToCollectAndRefillTerminal: Could not get a valid CashierTerminalMoney for the TerminalId {0} and MoneyCollectionId {1}", _terminal_id, _money_collection_id));

        return false;
      }

      // Insert money collection detail record
      if (!MoneyCollection.InsertMoneyCollectionDetails(TerminalToCollect.MoneyCollectionInfoCollect, TerminalToCollect.DenominationsCollect, _money_before_collection, out _money_collection_details, SqlTrx))
      {
        Log.Message(String.Format("Error on MovementsToCollectAndRefillTerminal: Could not add money collection details for the TerminalId {0}", _terminal_id));

        return false;
      }

      // This either reuses the cage movement already linked to the collection or creates a new
      // one. A failure is logged inside that method.
      if (!UpdateOrInsertCageMovementsCollected(TerminalToCollect, SessionsAndOperations, out _cage_movement_id, SqlTrx))
      {
        return false;
      }

      // INSERT the cashiers.cashier_movements and cashier_movement_currencies
      if (!InsertCashierMovements(Bralavia.Enums.CASHIER_MOVEMENT.TITO_DELIVERY_FROM_TERMINAL, SessionsAndOperations.OperationIdTerminalCollect, SessionsAndOperations.TerminalCashierSessionCollect, TerminalToCollect.DenominationsCollect, _money_collection_id, SqlTrx))
      {
        Log.Error(String.Format("Error on MovementsToCollectAndRefillTerminal: Could not insert cashiers movements for the Terminal in its CashierSessionId {0}", SessionsAndOperations.TerminalCashierSessionCollect.CashierSessionId));

        return false;
      }

      // Relate monye collection wit settlement neded by Mexico Route sasQueue.
      if (!MoneyCollection.InsertSettlementMoneyCollection(TerminalToCollect.MoneyCollectionInfoCollect, SqlTrx))
      {
        Log.Message(String.Format("Error on InsertSettlementMoneyCollection: Could not relate money collection {0}, with settlement {01", TerminalToCollect.MoneyCollectionInfoCollect.CollectionId, TerminalToCollect.MoneyCollectionInfoCollect.SettlementId));

        return false;
      }

      // GET the NewMoneyCollection based on new balance and counters after a commit
      if (!MoneyCollection.GetMoneyCollection(_money_collection_id, out NewMoneyCollection, SqlTrx))
      {
        Log.Message(String.Format("Error on MovementsToCollectAndRefillTerminal: Could not Get the Money collection with the updated information in the CashierSessionId {0}", SessionsAndOperations.TerminalCashierSessionCollect.CashierSessionId));

        return false;
      }

      // Update de stock in the CAGE for the collect from the terminal
      CageStock _cage_stock = new CageStock();
      // RECEIVE_CHIPS adds the collected denominations to cage stock. The stock is updated last,
      // after every movement has been recorded.
      if (!_cage_stock.CheckAndUpdateCageStock(TerminalToCollect.DenominationsCollect, Bralavia.Enums.CASHIER_MOVEMENT.RECEIVE_CHIPS, SqlTrx))
      {
        Log.Error(String.Format("Error on MovementsToCollectAndRefillTerminal: Error updating the stock in the Cage for the Collect in the Terminal {0}", _terminal_id));

        return false;
      }

      return true;
    }

    /// <summary>
    /// This method has the required steps necessary to refill hopper with 
    /// money collectioneds on a defined terminal
    /// </summary>
    /// <param name="TerminalId"></param>
    /// <param name="TerminalDenominations"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    private Boolean MovementsToRefillTerminal(Int32 TerminalId, SessionOperation SessionsAndOperations, TerminalDenominations DenominationsRefill, Int64? RelatedId, SqlTransaction SqlTrx)
    {
      Int64 _cage_movement_id = 0;

      // Exist refill for the terminal
      if (DenominationsRefill != null && DenominationsRefill.DenominationsWithQuantity.Count == 0)
      {
        return true;
      }

      // Check if the collection has the MoneyCollectionInfo field filled
      MoneyCollectionInfo _money_collection;

      // Get information of Money Collection created by the terminal
      if (!MoneyCollection.GetMoneyCollection(TerminalId, SessionsAndOperations.TerminalCashierSessionRefill.CashierSessionId, TITO_MONEY_COLLECTION_STATUS.OPEN, out _money_collection, SqlTrx))
      {
        Log.Message(String.Format("Error on GetMoneyCollection: Could not Find and open money collection for the terminal"));

        return false;
      }

      // INSERT a new register on the cage_movements.movements
      if (!m_is_refill_to_cashier)
      {
        if (!InsertCageMovements(SessionsAndOperations.TerminalCashierSessionRefill, DenominationsRefill, Bralavia.Constants.Legacy.Cages.CageOperationType.RequestChipsSale, null, out _cage_movement_id, SqlTrx))
        {
          Log.Message(String.Format("Could not insert cage movements to a refill. Terminal CashierSessionId {0}", SessionsAndOperations.TerminalCashierSessionRefill.CashierSessionId));

          return false;
        }
      }

      Bralavia.Enums.CASHIER_MOVEMENT _cashier_movement;
      if (m_is_refill_to_cashier)
      {
        _cashier_movement = Bralavia.Enums.CASHIER_MOVEMENT.TITO_REQUEST_TO_CASHIER;

        // there is no enough balance in the cashier SS to deliver the needed cash to satisfy the refill
        if ((Decimal)Cashier.UpdateSessionBalance(SqlTrx, m_cashier_session.CashierSessionId, 0) <  DenominationsRefill.Total)
        {
          Log.Message(String.Format("Error on MovementsToRefillTerminal: There is insufficient cash balance in the CashierSessionId {0}", m_cashier_session.CashierSessionId));

          return false;
        }
      }
      else
      {
        _cashier_movement = Bralavia.Enums.CASHIER_MOVEMENT.TITO_REQUEST_TO_TERMINAL;
      }

      // INSERT cashiers.cashier_movements and cashier_movement_currencies RECORDS for the Cage Source of the terminal_refill request
      if (!InsertCashierMovements(_cashier_movement, SessionsAndOperations.OperationIdCashier, m_cashier_session, DenominationsRefill, RelatedId ?? SessionsAndOperations.OperationIdTerminalRefill, SqlTrx))
      {
        Log.Error(String.Format("Error on InsertCashierMovements: Could not insert request movements in the CashierSessionId {0}", m_cashier_session.CashierSessionId));

        return false;
      }

      // INSERT cashiers.cashier_movement_currencies RECORDS for the Cage source in the cashiers table for Mico2        
      if (!InsertCageCurrenciesIntoCashierMovements(DenominationsRefill, Bralavia.Enums.CASHIER_MOVEMENT.MB_CASHIN, _cage_movement_id, m_cashier_session, SessionsAndOperations.OperationIdCashier, SqlTrx))
      {
        Log.Message(String.Format("Error on InsertCageCurrenciesIntoCashierMovements: Could not insert request movements in the CashierSessionId {0}", m_cashier_session.CashierSessionId));

        return false;
      }

      // INSERT the cashiers.cashier_movements and cashier_movement_currencies for the Terminal hopper refilled
      if (!InsertCashierMovements(Bralavia.Enums.CASHIER_MOVEMENT.TITO_HOPPER_REFILL, SessionsAndOperations.OperationIdTerminalRefill, SessionsAndOperations.TerminalCashierSessionRefill, DenominationsRefill, RelatedId ?? SessionsAndOperations.OperationIdCashier, SqlTrx))
      {
        Log.Error(String.Format("Error on InsertCashierMovements: Could not insert cashiers movements for the Terminal in its CashierSessionId {0}", SessionsAndOperations.TerminalCashierSessionRefill.CashierSessionId));

        return false;
      }

      // Update de stock in the CAGE for the collect from the terminal
      if (!m_is_refill_to_cashier)
      {
        CageStock _cage_stock = new CageStock();
        // A total of zero skips the stock update. Otherwise SALE_CHIPS takes the refilled
        // denominations out of cage stock.
        if (DenominationsRefill.Total > 0 && !_cage_stock.CheckAndUpdateCageStock(DenominationsRefill, Bralavia.Enums.CASHIER_MOVEMENT.SALE_CHIPS, SqlTrx))
        {
          Log.Error(String.Format("There is not enought stock in the Cage to refill the hopper in the Terminal {0}", TerminalId));

          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// This method has the required steps necessary insert a new movement on the cage movements
    /// </summary>
    /// <param name="TerminalCashierSession"></param>
    /// <param name="TerminalDenominations"></param>
    /// <param name="OperationType"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    private Boolean InsertCageMovements(CashierSessionInfo TerminalCashierSession, TerminalDenominations TerminalDenominations, Bralavia.Constants.Legacy.Cages.CageOperationType OperationType, Int64? MoneyCollectionId, out Int64 CageMovementId, SqlTransaction SqlTrx)
    {
      CageMovementId = 0;

      try
      {
        if (Misc_Database.IsCageEnabled())
        {
          // Cage movements are written only when the cage is enabled and is either in auto mode or
          // the Mexico route is on.
          if (Cage.IsCageAutoMode() || WELVOLIA.Common.Misc.IsMexicoRouteEnabled())
          {
            CageMovement _cage_mov;

            if (MoneyCollectionId.HasValue)
            {
              // When a collection id is given, this overwrites CashierSessionId on the caller's
              // session object with the collection's session. The change stays visible to the
              // caller after the call, and the value can be 0 if the lookup found nothing.
              TerminalCashierSession.CashierSessionId = GetCashierSessionFromMoneyCollection(MoneyCollectionId.Value, SqlTrx);
            }

            _cage_mov = new CageMovement();

            return _cage_mov.InsertCageMovements(TerminalCashierSession, TerminalDenominations, OperationType, Bralavia.Constants.Legacy.Cages.CageStatus.Pending, Bralavia.Constants.Legacy.Cages.PendingMovementType.TITO, MoneyCollectionId, out CageMovementId, SqlTrx);
          }
          else
          {
            Log.Message(String.Format("Error on InsertCageMovements: The cage is not in Automode"));

            return false;
          }
        }
        else
        {
          Log.Message(String.Format("Error on InsertCageMovements: The cage is not enabled"));

          return false;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// This method has the required steps necessary update a movement on the cage movements
    /// </summary>
    /// <param name="CageMovementId">Cage Movement Id to update the status to Pending</param>
    /// <returns></returns>
    private Boolean UpdateCageMovements(Int64 CageMovementId, CashierSessionInfo TerminalCashierSession, Int64 MoneyCollectionId, SqlTransaction SqlTrx)
    {
      try
      {
        if (Misc_Database.IsCageEnabled())
        {
          if (Cage.IsCageAutoMode() || WELVOLIA.Common.Misc.IsMexicoRouteEnabled())
          {
            CageMovement _cage_mov = new CageMovement();

            // An existing movement is moved back to Pending and attached to the given collection
            // and session.
            return _cage_mov.UpdateMovement(CageMovementId, TerminalCashierSession.CashierSessionId, false, null, MoneyCollectionId, Bralavia.Constants.Legacy.Cages.CageStatus.Pending, SqlTrx);
          }
          else
          {
            throw new ApplicationException("The cage is not in Automode");
          }
        }
        else
        {
          throw new ApplicationException("The cage is not enabled");
        }
      }
      catch (ApplicationException _ex)
      {
        Log.Error(_ex.Message);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// This method has the required steps necessary to insert the currencies used in a Collect/Refill in the cashier movements
    /// </summary>
    /// <param name="TerminalDenominations"></param>
    /// <param name="CageMovementId"></param>
    /// <param name="CashierSessionInfo"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    private Boolean InsertCageCurrenciesIntoCashierMovements(TerminalDenominations TerminalDenominations, Bralavia.Enums.CASHIER_MOVEMENT CashierMovement, Int64 CageMovementId, CashierSessionInfo CashierSessionInfo, Int64 OperationId, SqlTransaction SqlTrx)
    {
      CashierMovementsTable _cashier_movement_table = new CashierMovementsTable(CashierSessionInfo);

      Decimal _exchange;
      foreach (TerminalCurrencyItem _denomination_wuantity in TerminalDenominations.DenominationsWithQuantity)
      {
        // -1 is passed as the exchange for every denomination row.
        _exchange = -1;
        _cashier_movement_table.Add(
          OperationId,
          CashierMovement,
          _denomination_wuantity.Total,
          0,
          "",
          "",
          _denomination_wuantity.IsoCode,
          _denomination_wuantity.Denomination,
          CageMovementId,
          0L,
          _exchange,
          _denomination_wuantity.CurrencyExchangeType,
          _denomination_wuantity.CageCurrencyType,
          null,
          false);
      }

      return _cashier_movement_table.Save(SqlTrx);
    }

    /// <summary>
    /// This method has the required steps necessary insert a new movement on the cashier movements and movement currencies table
    /// </summary>
    /// <param name="MovementType">Constant with the cashier move code</param>
    /// <param name="OperationId">Operation ID</param>
    /// <param name="MovementCashierSession">Cashier Session ID</param>
    /// <param name="TerminalDenominations">Denominations to move in the cashier</param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    private Boolean InsertCashierMovements(Bralavia.Enums.CASHIER_MOVEMENT MovementType, Int64 OperationId, CashierSessionInfo MovementCashierSession, TerminalDenominations TerminalDenominations, Int64? RelatedId, SqlTransaction SqlTrx, Boolean IsCancel = false)
    {
      Decimal _exchange = -1;
      CashierMovementsTable _cashier_movement_table;
      String _national_currency_code = CurrencyExchange.GetNationalCurrency();

      _cashier_movement_table = new CashierMovementsTable(MovementCashierSession);

      // An exchange is read only for currencies that are neither national nor "X01". For all other
      // currencies the exchange stays -1.
      if (TerminalDenominations.IsoCode != _national_currency_code && TerminalDenominations.IsoCode != "X01")
      {
        // Get the exchange from the currency object
        CurrencyExchange _foreign_currency_exchange;
        CurrencyExchangeResult _out_exchange;

        CurrencyExchange.ReadCurrencyExchange(CurrencyExchangeType.CURRENCY, TerminalDenominations.IsoCode, out _foreign_currency_exchange, SqlTrx);
        _foreign_currency_exchange.ApplyExchange(TerminalDenominations.Total, out _out_exchange);
        _exchange = _out_exchange.GrossAmount;
      }

      // National currency rows are stored without an ISO code or exchange. Every other currency,
      // including "X01", gets the full currency row.
      if (TerminalDenominations.IsoCode == _national_currency_code)
      {
        _cashier_movement_table.Add(OperationId,
                                    MovementType,
                                    (IsCancel ? TerminalDenominations.Total * -1 : TerminalDenominations.Total),
                                    0,
                                    "");
      }
      else
      {
        _cashier_movement_table.Add(OperationId,
                                    MovementType,
                                    (IsCancel ? TerminalDenominations.Total * -1 : TerminalDenominations.Total),
                                    0,
                                    "",
                                    "",
                                    TerminalDenominations.IsoCode,
                                    Decimal.Zero,
                                    0,
                                    0,
                                    _exchange,
                                    CurrencyExchangeType.CURRENCY,
                                    null,
                                    null,
                                    false);
      }
      // A related id is attached only when it is positive. Null and 0 both leave the movement
      // unlinked.
      if (RelatedId.HasValue && RelatedId > 0)
      {
        _cashier_movement_table.AddRelatedIdInLastMov(RelatedId.Value);
      }

      return _cashier_movement_table.Save(SqlTrx);
    }

    private Boolean InsertCashierMovements(Bralavia.Enums.CASHIER_MOVEMENT MovementType, Int64 OperationId, CashierSessionInfo MovementCashierSession, SqlTransaction SqlTrx)
    {
      CashierMovementsTable _cashier_movement_table;

      _cashier_movement_table = new CashierMovementsTable(MovementCashierSession);

      // This records a movement with an amount of 0, used where only the movement type matters.
      _cashier_movement_table.Add(OperationId,
                                    MovementType,
                                    0,
                                    0,
                                    "");

      return _cashier_movement_table.Save(SqlTrx);
    }

    private Boolean AddMovementToCloseCashierSession(Int32 TerminalId, Int64 OperationId, CashierSessionInfo CashierSessionTerminal, SqlTransaction SqlTrx)
    {
      // INSERT their cashiers.cashier_movements and cashier_movement_currencies for the Terminal that send the terminal_collections request
      if (!InsertCashierMovements(Bralavia.Enums.CASHIER_MOVEMENT.CASHIER_OPEN, OperationId, CashierSessionTerminal, SqlTrx))
      {
        return false;  // Control error
      }

      // Close the session and call the stored procedure p_close_cash
      if (!Cashier.CashierSessionCloseById(CashierSessionTerminal.CashierSessionId, TerminalId, CashierSessionTerminal.TerminalName, SqlTrx, true))
      {
        return false;
      }
      return true;
    }

    private Boolean UpdateOrInsertCageMovementsCollected(TerminalCollectRefill TerminalToCollectoAndRefill, SessionOperation SessionOperation, out Int64 CageMovementId, SqlTransaction SqlTrx)
    {
      CageMovementId = 0;

      Int64 _money_collection_collect_id = TerminalToCollectoAndRefill.MoneyCollectionInfoCollect.CollectionId;

      // This lookup takes no transaction. A result of 0 means no cage movement is linked to the
      // collection yet, so one is inserted. Otherwise the existing movement is updated.
      Cage.GetCageMovement(_money_collection_collect_id, out CageMovementId);

      if (CageMovementId == 0)
      {
        if (!InsertCageMovements(SessionOperation.TerminalCashierSessionCollect, TerminalToCollectoAndRefill.DenominationsCollect, Bralavia.Constants.Legacy.Cages.CageOperationType.GiveChipsSale, _money_collection_collect_id, out  CageMovementId, SqlTrx))
        {
          Log.Message(String.Format("Could not insert cage movements for the Terminal in its CashierSessionId {0}", SessionOperation.TerminalCashierSessionCollect.CashierSessionId));

          return false;
        }
      }
      else
      {
        if (!UpdateCageMovements(CageMovementId, SessionOperation.TerminalCashierSessionCollect, _money_collection_collect_id, SqlTrx))
        {
          Log.Message(String.Format("Could not update cage movements for the Terminal in its CashierSessionId {0}", SessionOperation.TerminalCashierSessionCollect.CashierSessionId));

          return false;
        }
      }

      return true;
    }

    private Boolean UpdateOrInsertCageMovementsRefilled(TerminalCollectRefill TerminalToCollectoAndRefill, SessionOperation SessionOperation, out Int64 CageMovementId, SqlTransaction SqlTrx)
    {
      CageMovementId = 0;

      Int64 _money_collection_refill_id = TerminalToCollectoAndRefill.MoneyCollectionInfoRefill.CollectionId;

      // This works the same way as the collected variant, but uses the refill collection and the
      // refill session.
      Cage.GetCageMovement(_money_collection_refill_id, out CageMovementId);

      if (CageMovementId == 0)
      {
        if (!InsertCageMovements(SessionOperation.TerminalCashierSessionRefill, TerminalToCollectoAndRefill.DenominationsRefill, Bralavia.Constants.Legacy.Cages.CageOperationType.GiveChipsSale, _money_collection_refill_id, out CageMovementId, SqlTrx))
        {
          Log.Message(String.Format("Could not insert cage movements for the Terminal in its CashierSessionId {0}", SessionOperation.TerminalCashierSessionRefill.CashierSessionId));

          return false;
        }
      }
      else
      {
        if (!UpdateCageMovements(CageMovementId, SessionOperation.TerminalCashierSessionRefill, _money_collection_refill_id, SqlTrx))
        {
          Log.Message(String.Format("Could not update cage movements for the Terminal in its CashierSessionId {0}", SessionOperation.TerminalCashierSessionRefill.CashierSessionId));

          return false;
        }
      }

      return true;
    }

    private void ChangeStackerGamingHall(Int32 TerminalId, Int64 OperationId, SqlTransaction SqlTrx)
    {
      // The command is only queued. A failure is logged and not returned, so the loop that calls
      // this keeps going for the other terminals.
      if (!WcpCommands.InsertWcpCommand(TerminalId, WCP_CommandCode.WCP_CMD_TERMINAL_CHANGE_STACKER, "", SqlTrx))
      {
        Log.Error("The call to InsertWcpCommand has answered with an error");
      }
    }

    private Boolean ChangeStackerGamingHallOffline(Int32 TerminalId, SqlTransaction SqlTrx)
    {
      Boolean _stacker_changed;

      _stacker_changed = false;

      // Get the status of the terminal and check if is in close perdning
      // If is in closing pending then the change stacker is allowed, else is must be revoked.
      if (Cashier.WCPCashierSessionPendingClosing(TerminalId, SqlTrx) != Bralavia.Constants.Legacy.MB_CASHIER_SESSION_CLOSE_STATUS.ErrorCloseSessionPendingClosing)
      {
        // Do Not enqueues the command False
        // Log is done in function
        if (TITO_ChangeStacker.ChangeStackerInTitoMode(TerminalId, null, 0, false, SqlTrx))
        {
          // Inserts the event to send the bill
          _stacker_changed = TerminalStatusFlags.SetTerminalStatus(TerminalId, TerminalStatusFlags.WCP_TerminalEvent.ChangeStacker, SqlTrx);

        }
      }

      // This always resets the shared cashier information to this instance's session, whatever the
      // result of the change.
      CommonCashierInformation.SetCashierInformation(m_cashier_session.CashierSessionId, m_cashier_session.UserId, m_cashier_session.UserName, m_cashier_session.TerminalId, m_cashier_session.TerminalName, m_cashier_session.GamingDay);

      return _stacker_changed;
    }

    private void ValidateChangeStacker(ref List<TerminalCollectRefill> Terminals, ref List<TerminalCollectRefill> TerminalsWithError, Int64 OperationId, SqlTransaction SqlTrx)
    {
      DateTime _dt_now;
      DateTime _dt_limit;

      _dt_now = DateTime.Now;
      _dt_limit = _dt_now.AddSeconds(MAX_TIME_SECONDS_TO_VALIDATE_CHANGE_STACKER);

      List<TerminalCollectRefill> _confirmed;
      _confirmed = new List<TerminalCollectRefill>();

      // Polls for at most MAX_TIME_SECONDS_TO_VALIDATE_CHANGE_STACKER seconds, about one pass per
      // second, so with 10 seconds there are roughly ten passes. The loop ends early when every
      // terminal has been confirmed, in this pass or an earlier one.
      while (_dt_limit > _dt_now)
      {
        Int32 _terminals_processed;

        _terminals_processed = 0;

        foreach (TerminalCollectRefill _terminal in Terminals)
        {
          // A terminal counts as changed only while its money collection is in PENDING_TO_CLOSE.
          // A terminal confirmed in an earlier pass is counted and not processed again.
          if (_confirmed.Contains(_terminal))
          {
            ++_terminals_processed;
            continue;
          }

          _terminal.SetChangeStackerOK = IsProcesed(_terminal.MoneyCollectionId, SqlTrx);

          if (_terminal.IsStackerChangedOK)
          {
            _confirmed.Add(_terminal);

            InsertCashierMovements(Bralavia.Enums.CASHIER_MOVEMENT.TITO_CHANGE_STACKER, OperationId, m_cashier_session, SqlTrx);

            ++_terminals_processed;

            // The meters are read only for terminals whose stacker change is confirmed. If the
            // meter read fails, the flag is set back to false, so the terminal can still end up in
            // the error list.
            SetTerminalCurrentMeters(_terminal, SqlTrx);

            SaveTerminalMetersOnMoneyCollection(_terminal, SqlTrx);
          }
        }

        if (Terminals.Count == _terminals_processed)
        {
          //All terminals processed, exit
          break;
        }

        System.Threading.Thread.Sleep(1000);

        _dt_now = DateTime.Now;
      }

      // Any terminal still not confirmed when the time runs out goes to TerminalsWithError. The
      // caller still gets true, so it must look at this list to find the failures.
      foreach (TerminalCollectRefill _terminal in Terminals)
      {
        if (!_terminal.IsStackerChangedOK)
          TerminalsWithError.Add(_terminal);
      }
    }

    private static void SetTerminalCurrentMeters(TerminalCollectRefill _terminal, SqlTransaction SqlTrx)
    {
      String _req_meters;
      List<TerminalMeter> _terminal_meters; // Contains all attached SMIBs

      // These meter ids are read from general params and default to 0 when a param is not set.
      Int32 _cents_meter_id = GeneralParam.GetInt32("GamingHall.SasMeter", "Meter.OutCents", 0);
      Int32 _bills_meter_id = GeneralParam.GetInt32("GamingHall.SasMeter", "Meter.OutBills", 0);
      Int32 _coins_meter_id = GeneralParam.GetInt32("GamingHall.SasMeter", "Meter.OutCoins", 0);

      SMIB_COMMUNICATION_TYPE _smib_pmt_protocol;
      long _sas_accounting_denom;
      Terminal.Trx_GetTerminalSmibProtocol((int)_terminal.TerminalId, Common.TerminalTypes.T3GS_PARKING_ASSISTANT, SqlTrx, out _smib_pmt_protocol, out _sas_accounting_denom);

      _req_meters = string.Empty;
      // Terminals using MGS_NEW_HOST_COMMANDS ask for the output meters listed in the PCD
      // configuration. All other terminals ask for the bills, coins and cents meters, in that
      // order.
      if (_smib_pmt_protocol == SMIB_COMMUNICATION_TYPE.MGS_NEW_HOST_COMMANDS)
      {
        DataRow[] _meters_config = WELVOLIA.Common.TerminalMetersInfo.ReadPCDConfiguration(SqlTrx, _sas_accounting_denom).Tables[1].Select("PMT_PCD_IO_TYPE = 1");
        // The last row is kept so no comma is added after it. For rows 5, 6 and 7 the request is
        // "5,6,7". An empty selection leaves the request empty, so the meters can't be read.
        DataRow dr_last = _meters_config.Length > 0 ? _meters_config[_meters_config.Length - 1] : null;

        foreach (DataRow _drow in _meters_config)
        {
          Int64 _meter_id = (Int64)_drow["PMT_EGM_NUMBER"];
          _req_meters += _meter_id.ToString();  // Sas meter code
          if (!_drow.Equals(dr_last))
          {
            _req_meters += ",";
          }
        }
      } else
      {
        _req_meters = _bills_meter_id.ToString() + "," + _coins_meter_id.ToString() + "," + _cents_meter_id.ToString();
      }

      if (!TerminalMetersInfo.ReadTerminalMeters(_terminal.TerminalId, _req_meters, out _terminal_meters, SqlTrx))
      {
        //Stacker could not be changed
        _terminal.SetChangeStackerOK = false;
        Log.Message(String.Format("Error on ReadTerminalMeters: Could not read meters on terminal {0}", _terminal.TerminalId));

        return;
      }

      _terminal.CurrentMeters = TerminalMetersInfo.GetMetersXml(_terminal_meters);
    }

    private void SaveTerminalMetersOnMoneyCollection(TerminalCollectRefill _terminal, SqlTransaction SqlTrx)
    {
      MoneyCollectionDAO _mc_dao = new MoneyCollectionDAO();

      if (!_mc_dao.DB_UpdateFinalMetersById(_terminal.MoneyCollectionId.Value, _terminal.CurrentMeters, SqlTrx))
      {
        Log.Message(String.Format("Error on SaveTerminalMetersOnMoneyCollection: Could not save meters on terminal {0}, MoneyCollection {1} ", _terminal.TerminalId, _terminal.MoneyCollectionId.Value));
      }
    }

    private Boolean IsProcesed(Int64? Collection_id, SqlTransaction SqlTrx)
    {
      StringBuilder _sb_sql;
      Boolean _pending;

      _pending = false;

      _sb_sql = new StringBuilder();

      _sb_sql.AppendLine(" SELECT MC_STATUS FROM MONEY_COLLECTIONS              ");
      // The query already filters on PENDING_TO_CLOSE, so any row returned means the collection is
      // pending. No row gives false.
      _sb_sql.AppendLine(" WHERE MC_COLLECTION_ID = @pCollectionId AND MC_STATUS = @pStatus ");

      using (SqlCommand _sql_command = new SqlCommand(_sb_sql.ToString(), SqlTrx.Connection, SqlTrx))
      {
        // The collection id is sent as an Int parameter.
        _sql_command.Parameters.Add("@pCollectionId", SqlDbType.Int).Value = Collection_id;
        _sql_command.Parameters.Add("@pStatus", SqlDbType.Int).Value = (Int32)TITO_MONEY_COLLECTION_STATUS.PENDING_TO_CLOSE;
        using (SqlDataReader _reader = _sql_command.ExecuteReader())
        {
          if (_reader.Read())
          {
            _pending = (_reader.GetInt32(0) == (Int32)TITO_MONEY_COLLECTION_STATUS.PENDING_TO_CLOSE);
          }
        }
      }
      return _pending;
    }

    /// <summary>
    /// Do the rollback of the operation for a given code
    /// </summary>
    /// <param name="OperationCode"></param>
    /// <param name="CashierSessionInfo"></param>
    /// <param name="OperationId"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    private Boolean UndoOperationAndMovements(OperationCode OperationCode, CashierSessionInfo CashierSessionInfo, Int64 OperationId, out ArrayList VoucherList, SqlTransaction SqlTrx)
    {
      OperationUndo.InputUndoOperation _input_undo_operation;

      _input_undo_operation = new OperationUndo.InputUndoOperation();

      _input_undo_operation.CodeOperation = OperationCode;
      _input_undo_operation.CardData = new CardData();
      // The undo runs in the caller's transaction and is asked to generate vouchers, which come
      // back in VoucherList.
      _input_undo_operation.GenerateVoucherForUndo = true;
      _input_undo_operation.CashierSessionInfo = CashierSessionInfo;
      _input_undo_operation.OperationIdForUndo = OperationId;

      return OperationUndo.UndoOperation(_input_undo_operation, false, out VoucherList, SqlTrx);
    }

    private Boolean GetCashierSessionFromTerminal(Int32 TerminalId, Bralavia.Enums.CASHIER_SESSION_STATUS Status, out CashierSessionInfo CashierSessionInTerminal, SqlTransaction SqlTrx)
    {
      CashierSessionInTerminal = null;

      try
      {
        Int32 _user_id;
        String _user_name;

        if (!Cashier.GetSystemUser(GU_USER_TYPE.TITO, SqlTrx, out _user_id, out _user_name))
        {
          Log.Message(String.Format("Error on GetSystemUser: Error getting the user (SYS_TITO) for the Terminal"));

          return false;
        }

        if (!Cashier.GetCashierSessionFromTerminal(TerminalId, _user_id, Status, out CashierSessionInTerminal, SqlTrx))
        {
          return false;
        }

        // A session with id 0 is treated as not found.
        if (CashierSessionInTerminal.CashierSessionId == 0)
        {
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
    #endregion Private_Methods

    #region Classes
    /// <summary>
    /// Holds the terminal's cashier sessions and the operation ids made for a single collect or
    /// refill. BuildCollect fills only the two sessions. BuildRefill creates the operations, finds
    /// the open session and clears the collect side.
    /// </summary>
    public class SessionOperation
    {
      #region Properties

      private CashierSessionInfo m_terminal_session_collect;
      private CashierSessionInfo m_terminal_session_refill;
      private CashierSessionInfo m_terminal_session_dispute;

      private Int64 m_operation_id_cashier;
      private Int64 m_operation_id_terminal_collect;
      private Int64 m_operation_id_terminal_refill;

      private Bralavia.Operations.Application.Controllers.Interfaces.IOperationsController operationsController = Common.OperationsBusiness.InsertOperationFactory.GetOperationsController(Bralavia.Logger.Log.GetLogger());
      #endregion Properties

      #region Public_Methods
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
      public Int64 OperationIdCashier { get { return m_operation_id_cashier; } }
      public Int64 OperationIdTerminalCollect { get { return m_operation_id_terminal_collect; } }
      public Int64 OperationIdTerminalRefill { get { return m_operation_id_terminal_refill; } }
      public Boolean BuildCollect(CashierSessionInfo CashierSession, TerminalCollectRefill TerminalCollectRefill, Boolean IsCollectToCashier, SqlTransaction SqlTrx)
      {
          // Search for the cashier session in the terminal in STATUS_PENDING_CLOSING
          if (!GetCashierSessionFromTerminal(CashierSession, TerminalCollectRefill.TerminalId, Bralavia.Enums.CASHIER_SESSION_STATUS.PENDING_CLOSING, out m_terminal_session_collect, SqlTrx))
          {
            Log.Message(String.Format("There is not a cashier's session in Pending_Closing status for the TerminalId {0}", TerminalCollectRefill.TerminalId));

            return false;
          }

        // Search for the cashier session in the terminal in STATUS_OPEN
        if (!GetCashierSessionFromTerminal(CashierSession, TerminalCollectRefill.TerminalId, Bralavia.Enums.CASHIER_SESSION_STATUS.OPEN, out m_terminal_session_refill, SqlTrx))
        {
          Log.Message(String.Format("There is not a cashier's session in Open status for the TerminalId {0}", TerminalCollectRefill.TerminalId));

          return false;
        }

        return true;
      }  // BuildCollect
      public Boolean BuildRefill(CashierSessionInfo CashierSession, TerminalCollectRefill TerminalCollectRefill, Boolean IsRefillToCashier, SqlTransaction SqlTrx)
      {

        // INSERT a DB_Operation in CashierSession for sending a terminals_collection from Cashier to Terminal
        var _insert_operation_or_refill_request = CommonOperationsFactory.Create(CashierSession.CashierSessionId).Create(IsRefillToCashier ? WELVOLIA.Common.OperationCode.CASHIER_REFILL_TERMINALS : WELVOLIA.Common.OperationCode.CASHIER_COLLECT_TERMINALS, 0, CashierSession.CashierSessionId, 0, 0, TerminalCollectRefill.DenominationsRefill.TotalCurrency);
        var _operation_id = operationsController.OperationsBusinessLogic.InsertOperation(_insert_operation_or_refill_request, SqlTrx);
        m_operation_id_cashier = _operation_id.DataOut;
        if (!_operation_id.Success)
        {
          Log.Message(String.Format("Error on DB_InsertOperation: Error getting an OperationId for the CashierSessionId {0}", CashierSession.CashierSessionId));

          return false;
        }

        // The collect side is cleared, so a SessionOperation built for a refill never carries a
        // collect session.
        m_terminal_session_collect = null;
        m_operation_id_terminal_collect = 0;

        // Search for the cashier session in the terminal in STATUS_OPEN
        if (!GetCashierSessionFromTerminal(CashierSession, TerminalCollectRefill.TerminalId, Bralavia.Enums.CASHIER_SESSION_STATUS.OPEN, out m_terminal_session_refill, SqlTrx))
        {
          // The Terminal has not a open cashier session (status open)
          Log.Message(String.Format("There is not a cashier's session in Open status for the TerminalId {0}", TerminalCollectRefill.TerminalId));

          return false;
        }

        // INSERT a DB_Operation in TerminalCashierSession for sending a terminals_collection from Cashier to Terminal
        var _insert_operation_of_refill_request_to_terminal = CommonOperationsFactory.Create(m_terminal_session_refill.CashierSessionId).Create(OperationCode.HOPPER_REFILL, 0, m_terminal_session_refill.CashierSessionId, 0, 0, TerminalCollectRefill.DenominationsRefill.TotalCurrency);
        var _operation_id_hopper = operationsController.OperationsBusinessLogic.InsertOperation(_insert_operation_of_refill_request_to_terminal, SqlTrx);
        m_operation_id_terminal_refill = _operation_id_hopper.DataOut;
        if (!_operation_id_hopper.Success)
        {
          Log.Message(String.Format("Error on DB_InsertOperation: Error getting an OperationId for the TerminalId {0}", TerminalCollectRefill.TerminalId));

          return false;
        }

        return true;
      }  //BuildRefill
      #endregion Public_metodos

      #region Private_Methods
      private Boolean GetCashierSessionFromTerminal(CashierSessionInfo CashierSession, Int32 TerminalId, Bralavia.Enums.CASHIER_SESSION_STATUS Status, out CashierSessionInfo CashierSessionInTerminal, SqlTransaction SqlTrx)
      {
        CashierSessionInTerminal = null;

        try
        {
          Int32 _user_id;
          String _user_name;

          if (!Cashier.GetSystemUser(GU_USER_TYPE.TITO, SqlTrx, out _user_id, out _user_name))
          {
            Log.Message(String.Format("Error on GetSystemUser: Error getting the user (SYS_TITO) for the Terminal"));

            return false;
          }

          if (Cashier.GetCashierSessionFromTerminal(TerminalId, _user_id, Status, out CashierSessionInTerminal, SqlTrx))
          {
            // A session is accepted only when its id is positive. It then takes the authorizing
            // user from the back-office session, so the movements are attributed to that user.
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
      #endregion Private
    }
    #endregion Classes
  }
}
