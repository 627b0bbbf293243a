/*
 * Changes the stacker linked to a terminal inside a caller-owned SqlTransaction, closing the old
 * money collection and opening a new one. The core ChangeStackerInTitoMode closes the current
 * collection and its in and out meters, detaches the old stacker, checks the new stacker's status
 * and assigns it. It then calls InitializeStacker, which opens a new collection and its meters
 * under the terminal's system cashier session. The shorter overloads only fill in defaults, while
 * OfflineChangeStackerInTitoMode adds a cashier-session check, a terminal status flag and an audit
 * entry around the core call. InsertCageMovement separately records a cage movement for a cashier
 * session. No method here commits, so the caller decides what to keep after a false result.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Constants.Legacy;
using Bralavia.Constants.Legacy.Cages;
using Bralavia.Database;
using Bralavia.Enums;
using Bralavia.Logger;
using WELVOLIA.Common;
using static WELVOLIA.Common.CageMeters;
using WELVOLIA.CommonA;

namespace WELVOLIA.Common.TITO
{
  public static class TITO_ChangeStacker
  {
    #region Constants

    /// <summary>
    /// Audit code given to the Auditor that records a stacker change in
    /// OfflineChangeStackerInTitoMode.
    /// </summary>
    public const int AUDIT_CODE_TERMINALS = 9;
    public const int AUDIT_CODE_VENUE_OPERATIONS = 72;

    #endregion

    /// <summary>
    /// Changes Stacker on a Terminal in TITO mode
    /// </summary>
    /// <param name="TerminalId">unique.</param>
    /// <param name="NewStacker">Stacker</param>
    /// <param name="Trx">SQL Transaction</param>
    public static Boolean ChangeStackerInTitoMode(Int32 TerminalId, Stacker NewStacker, Int64 TransactionId, SqlTransaction Trx)
    {
      // Passes StackerMustBeInserted as false, so a refused stacker still lets the change finish
      // with a blank stacker.
      return ChangeStackerInTitoMode(TerminalId, NewStacker, TransactionId, false, Trx);
    } // ChangeStackerInTitoMode

    /// <summary>
    /// Changes Stacker on a Terminal in TITO mode
    /// </summary>
    /// <param name="TerminalId">unique.</param>
    /// <param name="NewStacker">Stacker</param>
    /// <param name="Trx">SQL Transaction</param>
    public static Boolean ChangeStackerInTitoMode(Int32 TerminalId, Stacker NewStacker, Int64 TransactionId, Boolean StackerMustBeInserted, SqlTransaction Trx)
    {
      String _error_description;

      // The error text is discarded; only the bool reaches the caller.
      return ChangeStackerInTitoMode(TerminalId, NewStacker, TransactionId, StackerMustBeInserted, out _error_description, Trx);
    } // ChangeStackerInTitoMode

    /// <summary>
    /// Changes Stacker on a Terminal in TITO mode
    /// </summary>
    /// <param name="TerminalId">unique.</param>
    /// <param name="NewStacker">Stacker</param>
    /// <param name="Trx">SQL Transaction</param>
    public static Boolean ChangeStackerInTitoMode(Int32 TerminalId, Stacker NewStacker, Int64 TransactionId, Boolean StackerMustBeInserted, out String ErrorDescription, SqlTransaction Trx)
    {
      // The meter wraps the whole change, every return path included.
      using (Bralavia.Logger.PerformanceLog.PerformanceMeter perf = new Bralavia.Logger.PerformanceLog.PerformanceMeter("changeStackerInTitoMode", false, true))
      {
        String _msg;
        Terminal.TerminalInfo _terminal_info;
        MoneyCollection _money_collection;
        Boolean _stacker_to_installer;

        // Generic error text set in advance, so every early false return below carries it unless a
        // later branch replaces it.
        ErrorDescription = Resource.String("STR_ERROR_CHANGE_STACKER");

        // Non-positive terminal ids fail before any database access.
        if (TerminalId <= 0)
        {
          return false;
        }

        // If the terminal info cannot be read, false is returned and nothing has been changed.
        if(!Terminal.Trx_GetTerminalInfo(TerminalId, out _terminal_info, Trx))
        {
          return false;
        }

        try
        {
          // Close old money Collection
          {
            // A missing open collection is not treated as an error: an info alarm is raised and
            // the method goes on to assign the new stacker and open a new collection.
            _money_collection = MoneyCollection.DB_ReadCurrentMoneyCollection(TerminalId, Trx);
            // Log error if no open money_collection
            if (_money_collection == null)
            {
              ErrorDescription = Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_TERMINAL_EMPTY");
              Alarm.Register(AlarmSourceCode.TerminalUser
                           , TerminalId, "TITO_WCP"
                           , (UInt32)AlarmCode.TerminalUser_ContainerNotInserted
                           , ErrorDescription
                           , AlarmSeverity.Info);
            }

            if (_money_collection != null)
            {
              // Steps run in this order: close the in meters, close the out meters, then mark the
              // collection pending closing. A failure at any step returns false, and the earlier
              // writes remain in Trx.
              if (!MoneyCollectionMeter.CloseMoneyCollectionMeter(_money_collection.CashierSessionId, Trx))
              {
                Log.Error(String.Format("MoneyCollectionMeter.CloseMoneyCollectionMeter SessionId={0}", _money_collection.CashierSessionId));
                return false;
              }
              if (!MoneyCollectionMeter.CloseMoneyCollectionMeterOut(_money_collection.CashierSessionId, Trx))
              {
                Log.Error(String.Format("MoneyCollectionMeter.CloseMoneyCollectionMeterOut SessionId={0}", _money_collection.CashierSessionId));
                return false;
              }
              if (!_money_collection.DB_ChangeStatusToPendingClosing(Trx))
              {
                Log.Error(String.Format("DB_ChangeStatusToPendingClosing Collection={0}", _money_collection.CollectionId));
                return false;
              }
              // remove old stacker from terminal
              if (_money_collection.StackerId != 0)
              {
                // The old stacker is detached only when it differs from the new one, so
                // reinserting the same stacker keeps its link. A collection StackerId of 0 means
                // there is nothing to detach.
                if (NewStacker == null || _money_collection.StackerId != NewStacker.StackerId)
                {
                  if (!Stacker.DB_RemoveFromTerminal(_money_collection.StackerId, Trx))
                  {
                    Log.Error(String.Format("DB_RemoveFromTerminal OldStacker={0}", _money_collection.StackerId));
                    return false;
                  }
                }
              }
            }
          }

          //Assign New Stacker
          if (NewStacker != null && _terminal_info.Status == TerminalStatus.ACTIVE)
          {
            // Cleared so that only a refusal below leaves text in ErrorDescription.
            ErrorDescription = null;
            _stacker_to_installer = true;

            // DEACTIVATED and AVAILABLE stackers are refused. INSERTED_TERMINAL is refused only
            // when the stacker is already inserted in another terminal; a preassignment to another
            // terminal only raises a warning alarm. Every other status is assigned as it is.
            switch (NewStacker.Status)
            {
              case TITO_STACKER_STATUS.DEACTIVATED:
              case TITO_STACKER_STATUS.AVAILABLE:
                _stacker_to_installer = false;
                Log.Warning(String.Format("Stacker {0} has not a valid status. No stacker will be assigned.", NewStacker.StackerId));
                ErrorDescription = Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_INSERT_STACKER_ERROR", NewStacker.StackerId.ToString());
                Alarm.Register(AlarmSourceCode.TerminalUser
                                        , TerminalId
                                        , "TITO_WCP"
                                        , (UInt32)AlarmCode.TerminalUser_ContainerInWrongStatus
                                        , ErrorDescription
                                        , AlarmSeverity.Error);
                // The refused stacker is replaced by a blank one, so InitializeStacker opens the
                // new collection with the blank stacker.
                NewStacker = new Stacker();
                break;

              case TITO_STACKER_STATUS.INSERTED_TERMINAL:
                // Example: a stacker preassigned to terminal 12 but inserted in terminal 15 raises
                // a warning alarm and is still assigned to 15. It is refused only if its
                // InsertedTerminalId also points to a terminal other than 15.
                if (NewStacker.TerminalPreassigned > 0 && NewStacker.TerminalPreassigned != TerminalId)
                {
                  Log.Warning(String.Format("Stacker {0} is preassigned to terminal {1} but was inserted in terminal {2}.", NewStacker.StackerId, NewStacker.TerminalPreassigned, TerminalId));

                  _msg = Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_INSERT_STACKER_WITH_WRONG_TERMINAL_PREASSIGNED", NewStacker.StackerId, NewStacker.TerminalPreassigned, TerminalId);
                  Alarm.Register(AlarmSourceCode.TerminalUser
                                         , TerminalId
                                         , "TITO_WCP"
                                         , (UInt32)AlarmCode.TerminalUser_ContainerIsPreassigned
                                         , _msg
                                         , AlarmSeverity.Warning);
                }

                // An InsertedTerminalId of zero passes this check.
                if (NewStacker.InsertedTerminalId > 0 && NewStacker.InsertedTerminalId != TerminalId)
                {
                  Log.Error(String.Format("Inserted stacker was assigned to another terminal. Stacker: {0}. Terminal: {1}.", NewStacker.StackerId, NewStacker.InsertedTerminalId));

                  ErrorDescription = Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_INSERT_STACKER_WITH_WRONG_TERMINAL_ASSIGNED", NewStacker.StackerId, NewStacker.InsertedTerminalId);
                  Alarm.Register(AlarmSourceCode.TerminalUser
                                       , TerminalId
                                       , "TITO_WCP"
                                       , (UInt32)AlarmCode.TerminalUser_ContainerIsAssignedInAnotherTerminal
                                       , ErrorDescription
                                       , AlarmSeverity.Error);
                  NewStacker = new Stacker();
                  _stacker_to_installer = false;
                }
                break;
              default:
                break;
            }

            // When StackerMustBeInserted is true, a refusal fails the whole call after the old
            // collection has already been closed within Trx; ErrorDescription then holds the
            // refusal text.
            if (StackerMustBeInserted && !_stacker_to_installer)
            {
              return false;
            }

            // Only an accepted stacker is linked to the terminal; a refused one skips this step
            // and the method continues with the blank stacker.
            if (_stacker_to_installer)
            {
              if (!NewStacker.DB_AssignToTerminal(TerminalId, Trx))
              {
                Log.Error(String.Format("DB_AssignToTerminal Terminal={0}, NewStacker={1}", TerminalId, NewStacker.StackerId));
                return false;
              }
            }
          }
          else if (_terminal_info.Status == TerminalStatus.ACTIVE)
          {
            NewStacker = new Stacker();
          }
          else
          {
            // Cleared so the caller sees no error even if a missing open collection was reported
            // earlier.
            ErrorDescription = String.Empty;
            return true;
          }


          // Opens the new collection and its meters; reached only for ACTIVE terminals.
          if (!InitializeStacker(TerminalId, NewStacker, TransactionId, Trx))
          {
            Log.Error("ChangeStacker error (TITO mode): InitializeStacker. Terminal Id=" + TerminalId);

            return false;
          }

          ErrorDescription = String.Empty;

          return true;
        }
        catch (Exception _ex)
        {
          // The exception is logged and false returned; ErrorDescription keeps whatever value was
          // last set, such as the generic text or a refusal message.
          Log.Exception(_ex);
          Log.Warning("ChangeStacker error (TITO mode)");

          return false;
        }
      }
    } // ChangeStackerInTitoMode

    /// <summary>
    /// Initialize cashier stacker session
    /// </summary>
    /// <param name="NewStacker">Stacker</param>
    /// <param name="TerminalId">Int32</param>
    /// <param name="TransactionId">Int64</param>
    /// <param name="Trx">SqlTransaction</param>
    public static Boolean InitializeStacker(Int32 TerminalId, Stacker NewStacker, Int64 TransactionId, SqlTransaction Trx)
    {
      // The measurement label includes the terminal id.
      using (Bralavia.Logger.PerformanceLog.PerformanceMeter _perf = new Bralavia.Logger.PerformanceLog.PerformanceMeter(String.Format("initializeStacker - GetTerminalName Terminal={0}", TerminalId), true, true))
      {
        string _terminal_name;
        CashierSessionInfo _cashier_session_info;
        Int64 _money_collection_id;
        Boolean _cashier_is_open;

        // A null stacker is replaced so its StackerId can be read when the collection is created.
        if (NewStacker == null)
        {
          NewStacker = new Stacker();
        }

        // The terminal name is the key used to find this terminal's SYS_TITA system cashier
        // session.
        if (!WELVOLIA.CommonA.Misc.GetTerminalName(TerminalId, out _terminal_name, Trx))
        {
          Log.Error(String.Format("GetTerminalName Terminal={0}, TerminalName={1}", TerminalId, _terminal_name));
          return false;
        }

        _cashier_session_info = Cashier.GetSystemCashierSessionInfo(GU_USER_TYPE.SYS_TITA, Trx, _terminal_name, out _cashier_is_open);
        if (_cashier_session_info == null)
        {
          Log.Error(String.Format("Cashier.GetSystemCashierSessionInfo: TerminalName={0}", _terminal_name));
          return false;
        }

        // A closed cashier session counts as success: no collection or meters are created, and the
        // terminal is left without an open collection.
        if (!_cashier_is_open)
        {
          return true;
        }

        // Insert new money_collection
        if (!MoneyCollection.DB_CreateTerminalMoneyCollection(TerminalId
                                                            , TransactionId
                                                            , NewStacker.StackerId
                                                            , _cashier_session_info.CashierSessionId
                                                            , out _money_collection_id
                                                            , Trx))
        {
          Log.Error(String.Format("MoneyCollection.DB_CreateMoneyCollection: Terminal={0}, NewStacker={1}, CashierSession={2}, MoneyCollection={3}"
                                        , TerminalId
                                        , NewStacker.StackerId
                                        , _cashier_session_info.CashierSessionId
                                        , _money_collection_id));
          return false;
        }

        // Add open meter for MoneyCollection
        if (!MoneyCollectionMeter.InitializeMoneyCollectionMeter(_cashier_session_info.CashierSessionId, _money_collection_id, TerminalId, Trx))
        {
          Log.Error(String.Format("MoneyCollectionMeter.InitializeMoneyCollectionMeter: CashierSession={0}, MoneyCollection={1}, Terminal={2}"
                                          , _cashier_session_info.CashierSessionId
                                          , _money_collection_id
                                          , TerminalId));
          return false;
        }
        if (!MoneyCollectionMeter.InitializeMoneyCollectionMeterOut(_cashier_session_info.CashierSessionId, _money_collection_id, TerminalId, Trx))
        {
          Log.Error(String.Format("MoneyCollectionMeter.InitializeMoneyCollectionMeterOut: CashierSession={0}, MoneyCollection={1}, Terminal={2}"
                                          , _cashier_session_info.CashierSessionId
                                          , _money_collection_id
                                          , TerminalId));
          return false;
        }

        // Records the live operations session; this call takes no Trx argument, and true is
        // returned after it.
        LiveOperation.DB_SaveLiveOperationsSessions(_cashier_session_info.TerminalId, _cashier_session_info.UserId, _cashier_session_info.CashierSessionId);
        return true;
      }
    } // InitializeStacker

    /// <summary>
    /// Changes Stacker on a Funcionario Terminal in TITO mode
    /// </summary>
    /// <param name="TerminalId">unique.</param>
    /// <param name="NewStacker">Stacker</param>
    /// <param name="Trx">SQL Transaction</param>
    public static Boolean OfflineChangeStackerInTitoMode(Int32 TerminalId, Stacker NewStacker, SqlTransaction Trx
                                                        , Int32 UserId, String UserName)
    {
      // Defaults: the stacker need not be inserted, and the change is audited.
      return OfflineChangeStackerInTitoMode(TerminalId, NewStacker, Trx, UserId, UserName, false, true);
    }

    /// <summary>
    /// Changes Stacker on a Funcionario Terminal in TITO mode
    /// </summary>
    /// <param name="TerminalId">unique.</param>
    /// <param name="NewStacker">Stacker</param>
    /// <param name="Trx">SQL Transaction</param>
    public static Boolean OfflineChangeStackerInTitoMode(Int32 TerminalId, Stacker NewStacker, SqlTransaction Trx
                                                        , Int32 UserId, String UserName
                                                        , Boolean StackerMustBeInserted, Boolean AuditStackerChange)
    {
      String _error_description = String.Empty;
      // Uses CASHIER as the GUI and discards the error text.
      return OfflineChangeStackerInTitoMode(TerminalId, NewStacker, Trx
                                                         , UserId, UserName, StackerMustBeInserted, AuditStackerChange
                                                         , ENUM_GUI.CASHIER, out _error_description);
    }

    /// <summary>
    /// Changes Stacker on a Funcionario Terminal in TITO mode
    /// </summary>
    /// <param name="TerminalId">unique.</param>
    /// <param name="NewStacker">Stacker</param>
    /// <param name="Trx">SQL Transaction</param>
    public static Boolean OfflineChangeStackerInTitoMode(Int32 TerminalId, Stacker NewStacker, SqlTransaction Trx
                                                        , Int32 UserId, String UserName
                                                        , Boolean StackerMustBeInserted, Boolean AuditStackerChange, ENUM_GUI SysUser, out String ErrorDescription)
    {
      String _audit_event;
      String _terminal_name;
      Auditor _auditor;
      Int64 _account_id;
      String _trackdata;

      _audit_event = Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_STACKER_CHANGED", 0);
      ErrorDescription = String.Empty;
      _terminal_name = String.Empty;
      _trackdata = String.Empty;

      try
      {
        // Refuses the change while the terminal's cashier session status is NOT_CLOSED, returning
        // false with an empty error text.
        if (MB_CASHIER_SESSION_CLOSE_STATUS.NOT_CLOSED == Cashier.WCPCashierSessionPendingClosing(TerminalId, Trx, 0))
        {
          return false;
        }

        // Transaction id 0 is passed to the core method, which fills ErrorDescription.
        if (!ChangeStackerInTitoMode(TerminalId, NewStacker, 0, StackerMustBeInserted, out ErrorDescription, Trx))
        {
          return false;
        }

        // The ChangeStacker flag is set only after a successful change; if setting it fails, the
        // change already made in Trx is left for the caller to handle.
        if (!TerminalStatusFlags.SetTerminalStatus(TerminalId, TerminalStatusFlags.WCP_TerminalEvent.ChangeStacker, Trx))
        {
          return false;
        }

        // The audit entry holds the event text and the terminal name under the STR_EGM label. It
        // is sent as PLAYER_TRACKING with the given user and this machine's name.
        if (AuditStackerChange)
        {
          _audit_event = Resource.String("STR_UC_MEXICOROUTE_AUDIT_STACKER_CHANGE", 0);

          // Provides the terminal name written into the audit field.
          WELVOLIA.CommonA.Misc.GetTerminalNameAndVirtualAccount(TerminalId, out _terminal_name, out _account_id, out _trackdata, Trx);

          _auditor = new Auditor(AUDIT_CODE_TERMINALS);
          _auditor.SetName(6506, _audit_event, "", "", "", "");
          _auditor.SetField(6501, Resource.String("STR_EGM", 0), _terminal_name, "", "", "");
          _auditor.Notify(ENUM_GUI.PLAYER_TRACKING, UserId, UserName, Environment.MachineName, null, null);
        }

        return true;
      }
      catch (Exception _ex)
      {
        // Any exception, including one raised while auditing, is logged and gives false, even when
        // the stacker change itself already succeeded inside Trx.
        Log.Exception(_ex);
      }

      return false;
    } // OfflineChangeStackerInTitoMode

    //------------------------------------------------------------------------------
    // PURPOSE : An insert will be made at cash_desk_operations
    //
    //  PARAMS :
    //     - INPUT:
    //          - CSInfo Cashier System Session
    //
    //     - OUTPUT :
    //
    // RETURNS :
    //      - true: successfully.
    //      - false: otherwise.
    public static Boolean InsertCageMovement(CashierSessionInfo CSInfo, SqlTransaction Trx)
    {
      Int64 _money_collection_id;
      Int64 _cage_session_id;

      // A cashier session with no cage session is not an error: true is returned and nothing is
      // written.
      if (!Cage.GetCageSessionIdFromCashierSessionId(CSInfo.CashierSessionId, out _cage_session_id, Trx))
      {
        return true;
      }

      // Get Money Collection Id
      if (!MoneyCollection.GetOrCreateTerminalMoneyCollectionId(CSInfo.CashierSessionId, CSInfo.TerminalId, out _money_collection_id, Trx))
      {
        Log.Error("TITOChangeStacker.InsertCageMovement: Error getting money collection id. Cashier session id -> " + CSInfo.CashierSessionId);

        return false;
      }

      // Create Cage Movement
      Int64 _cage_movement_id;
      // The movement is typed TitaTerminalCashOpened with status OK and linked to that collection.
      if (!Cage.CreateCageMovement(_cage_session_id, CSInfo, CageOperationType.TitaTerminalCashOpened, CageStatus.OK, _money_collection_id, out _cage_movement_id, Trx))
      {
        Log.Error("TITOChangeStacker.InsertCageMovement: Error creating cage movement. Cashier session id -> " + CSInfo.CashierSessionId);

        return false;
      }

      // Create Cage Pending Movement
      if (!Cage.CreateCagePendingMovement(_cage_movement_id, Trx))
      {
        Log.Error("TITOChangeStacker.InsertCageMovement: Error creating pending cage movement. Cashier session id -> " + CSInfo.CashierSessionId);

        return false;
      }

      // Success means both movement rows were written in Trx, not that they were committed.
      return true;
    }
  }
}
