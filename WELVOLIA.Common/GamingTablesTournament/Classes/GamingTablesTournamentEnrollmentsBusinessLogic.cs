//--------------------------------------------------------------------
//
// MODULE NAME:    GamingTablesTournamentEnrollmentsBusinessLogic.cs
//
// DESCRIPTION:    Gaming tables tournament enrollment entity project
//
//------------------------------------------------------------------------------

using System;
using System.Collections;
using System.Collections.Generic;
using WELVOLIA.Common.GamingTablesTournament.Entities;
using WELVOLIA.Common.GamingTablesTournament.Enums;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.Common.GamingTablesTournament;
using WELVOLIA.Common.PinPad;
using Bralavia.Enums;
using Bralavia.Logger;
using Bralavia.Constants.Legacy.GamingTablesTournament;
using Bralavia.Database;
using Bralavia.Operations.Application.BusinessLayer.Operations.Dtos;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using Currency = WELVOLIA.Common.Currency;
using WELVOLIA.Common.VoucherBusinessLogic.Factories;
using Bralavia.Vouchers.Application.GamingTablesTournament.Classes;
using Bralavia.Vouchers.Application.Interfaces.GamingTablesTournament;
using WELVOLIA.Common.OperationsBusiness;

namespace WELVOLIA.Common.GamingTablesTournament.Classes
{
  /// <summary>
  /// Runs the money and database side of enrolling a player in a gaming tables tournament, buying
  /// back in, withdrawing, and undoing an enrollment or a rebuy. Public entry points work on the
  /// inherited DB_Trx and commit or roll it back themselves. Private helpers only write inside the
  /// transaction they are handed and report failure through a Boolean and an error string, leaving
  /// the rollback to the caller. Tournament, movement and enrollment data are reached through
  /// TournamentBusinessLogicManager.
  /// </summary>
  public class GamingTablesTournamentEnrollmentsBusinessLogic : GamingTablesTournamentsBusinessLogicBase
  {
    #region "Methods"

    /// <summary>
    /// Gets enrolled accounts
    /// </summary>
    /// <param name="TournamentId"></param>
    /// <param name="EnrolledAccounts"></param>
    /// <returns></returns>
    public bool ReadEnrollments(Int64 TournamentId, out List<eGamingTablesTournamentEnrollament> EnrolledAccounts)
    {
      // Passing null as the account list asks the DAO for every enrollment of the tournament. The
      // read runs inside DB_Trx, so it sees rows this same transaction has written but not yet
      // committed.
      return EnrollmentsDAO.ReadEnrollments(TournamentId, null, DB_Trx.SqlTransaction, out EnrolledAccounts);
    }

    /// <summary>
    /// Gets enrolled accounts
    /// </summary>
    /// <param name="TournamentId"></param>
    /// <param name="ListAccountId"></param>
    /// <param name="EnrolledAccounts"></param>
    /// <returns></returns>
    public bool ReadEnrollments(Int64 TournamentId, string ListAccountId, out List<eGamingTablesTournamentEnrollament> EnrolledAccounts)
    {
      // ListAccountId reaches the DAO unchanged; this class does not parse or check the list, so
      // its format is whatever EnrollmentsDAO expects.
      return EnrollmentsDAO.ReadEnrollments(TournamentId, ListAccountId, DB_Trx.SqlTransaction, out EnrolledAccounts);
    }

    /// <summary>
    /// Saves an enrollment
    /// </summary>
    /// <param name="Enrollment"></param>
    /// <param name="SqlTrx"></param>
    /// <param name="MessageError"></param>
    /// <returns></returns>
    public bool SaveEnrollment(eGamingTablesTournamentEnrollament Enrollment, SqlTransaction SqlTrx, out String MessageError)
    {
      // Nothing is committed here. The enrollment row becomes durable only when the owner of
      // SqlTrx commits, and it disappears if that owner rolls back.
      return EnrollmentsDAO.SaveEnrollment(Enrollment, SqlTrx, out MessageError);
    }

    /// <summary>
    /// Saves an enrollment
    /// </summary>
    /// <param name="Enrollment"></param>
    /// <param name="MessageError"></param>
    /// <returns></returns>
    public bool SaveEnrollment(eGamingTablesTournamentEnrollament Enrollment, out String MessageError)
    {
      // Convenience overload that writes the enrollment inside this object's own DB_Trx, so it is
      // committed or rolled back together with the rest of the current operation.
      return SaveEnrollment(Enrollment, DB_Trx.SqlTransaction, out MessageError);
    }

    public bool GetUndoOperationID(Int64 OperationId, OperationCode Code, SqlTransaction SqlTrx, out Int64 UndoOperationID)
    {
      // Looks up the operation id that the undo step recorded for OperationId under the given
      // operation code. The result comes back through UndoOperationID, and false means the DAO
      // could not resolve it.
      return EnrollmentsDAO.GetUndoOperationID(OperationId, Code, SqlTrx, out UndoOperationID);
    }

    public bool GetUndoOperationID(Int64 OperationId, OperationCode Code, out Int64 UndoOperationID)
    {
      // Same lookup as the overload above, run inside DB_Trx, so it can see an undo operation
      // inserted earlier in the same uncommitted transaction.
      return GetUndoOperationID(OperationId, Code, DB_Trx.SqlTransaction, out UndoOperationID);
    }

    /// <summary>
    /// Enroll/rebuy an account
    /// </summary>
    /// <param name="Operation"></param>
    /// <param name="TournamentInfo"></param>
    /// <param name="TournamentPlayer"></param>
    /// <param name="MovsInputParams"></param>
    /// <param name="PinPadOutput"></param>
    /// <param name="MessageError"></param>
    /// <param name="MovsOutputParams"></param>
    /// <returns></returns>
    public GAMING_TABLES_TOURNAMENT_ACTION_RESULT EnrollRebuyInTournament(GAMING_TABLES_TOURNAMENT_OPERATION Operation,
                                                                          eGamingTablesTournament TournamentInfo,
                                                                          GamingTablesTournamentPlayer TournamentPlayer,
                                                                          eGamingTablesTournamentCashierMovementInputParameters MovsInputParams,
                                                                          PinPadOutput PinPadOutput,
                                                                          out String MessageError,
                                                                          out eGamingTablesTournamentCashierMovementOutputParameters MovsOutputParams)
    {

      // The out parameter is assigned first because C# requires it to be set before any return,
      // including the return that follows the catch block.
      MessageError = String.Empty;

      try
      {

        // The generic enroll or rebuy text is set before any step runs, so every failure path
        // carries at least this message. It is not cleared on success, so callers must read the
        // returned result, not this string, to tell whether the call worked.
        MessageError = GetGenericEnrollRebuyErrorMessage(Operation, false);

        // Initialize 
        MovsOutputParams = new eGamingTablesTournamentCashierMovementOutputParameters();
        // These starting values only cover the time before the helper call, because the helper's
        // out parameter replaces this object with the one it creates itself.
        MovsOutputParams.OperationId = 0;
        MovsOutputParams.ErrorMessage = MessageError;

        // Does the operation to insert at operation and movements DB
        if (!EnrollOrRebuyAndInsertMovements(Operation,
                                             MovsInputParams,
                                             TournamentInfo,
                                             TournamentPlayer,
                                             PinPadOutput,
                                             out MovsOutputParams,
                                             DB_Trx))
        {
          // The helper leaves its most specific error in its output parameters, so that text
          // replaces the generic message before the transaction is abandoned.
          MessageError = MovsOutputParams.ErrorMessage;

          // Rolling back discards the operation row, the account and cashier movements and the
          // enrollment changes the helper wrote, because all of them went through DB_Trx.
          DB_Trx.SqlTransaction.Rollback();
          return GAMING_TABLES_TOURNAMENT_ACTION_RESULT.ERROR;
        }

        Boolean IsCopyOwner;
        GAMING_TABLES_TOURNAMENT_VOUCHER_TYPE VoucherType;
        GamingTablesTournamentVoucher Voucher;

        // The voucher is generated only after the operation row exists, because it needs
        // MovsOutputParams.OperationId. GenerateVoucher also decides the voucher type and whether
        // this is the owner's copy.
        if (!TournamentBusinessLogicManager.TournamentsBusinessLogic.GenerateVoucher(Operation, TournamentInfo, TournamentPlayer, MovsOutputParams.OperationId, MovsInputParams.CurrencyExchangeType, DB_Trx.SqlTransaction, out Voucher, out VoucherType, out IsCopyOwner))
        {
          DB_Trx.SqlTransaction.Rollback();
          return GAMING_TABLES_TOURNAMENT_ACTION_RESULT.ERROR;
        }

        // The factory turns the operation id, voucher type, tournament, copy flag, account and
        // currency exchange type into the DTO that Voucher.Get needs to render the printable
        // voucher.
        GamingTablesTournamentVoucherGetDto voucherGetDto = new VoucherGamingTableTournamentFactory()
          .Create(MovsOutputParams.OperationId, PrintMode.Print, (GamingTablesTournamentVoucherType)VoucherType, TournamentInfo, IsCopyOwner, TournamentPlayer.AccountId, DB_Trx.SqlTransaction, MovsInputParams.CurrencyExchangeType);

        //Cashier Vouchers List
        MovsOutputParams.VoucherList.Add(Voucher.Get(voucherGetDto,DB_Trx.SqlTransaction));

        // The commit comes only after the voucher has been built. A failure while generating or
        // rendering the voucher therefore undoes the whole enrollment or rebuy instead of leaving
        // a paid operation without a voucher.
        DB_Trx.SqlTransaction.Commit();

        return GAMING_TABLES_TOURNAMENT_ACTION_RESULT.OK;

      }
      catch (Exception ex)
      {
        // Any exception from the steps above also abandons the transaction, so a partial
        // enrollment or rebuy is never committed.
        DB_Trx.SqlTransaction.Rollback();
        Log.Exception(ex);
      }

      // Default Value
      MovsOutputParams = null;

      // After an exception MovsOutputParams is null. The other ERROR returns leave it holding the
      // helper's output and error message, so callers must check for null before reading it.
      return GAMING_TABLES_TOURNAMENT_ACTION_RESULT.ERROR;

    }

    /// <summary>
    /// Reverses an enrollment in one transaction. It finds the original operation, undoes it with
    /// OperationUndo, looks up the resulting undo operation, reverses the tournament movements, and
    /// finally updates the enrollment record through ProcessOperation. On success it commits and
    /// stores the refunded amount on TournamentInfo.
    /// </summary>
    public GAMING_TABLES_TOURNAMENT_ACTION_RESULT UndoEnrollment(GAMING_TABLES_TOURNAMENT_OPERATION Operation,
                                                                 eGamingTablesTournament TournamentInfo,
                                                                 GamingTablesTournamentPlayer TournamentPlayer,
                                                                 OperationUndo.InputUndoOperation InputParams,
                                                                 out String MessageError)
    {
      MessageError = String.Empty;

      try
      {
        Currency FinalRefundCash;
        Int64 AccountId;

        // Only the account id is needed from the player to find the operation and the movements
        // that belong to it.
        AccountId = TournamentPlayer.AccountId;

        // Undo wording is selected (IsUndo = true), so failures report an undo-enroll message
        // rather than an enroll message.
        MessageError = GetGenericEnrollRebuyErrorMessage(Operation, true);

        Int64 OperationId;

        // Resolves which recorded operation of this kind belongs to this tournament and account;
        // that operation is the one reversed below.
        if (!TournamentBusinessLogicManager.MovementsBusinessLogic.GetOperationID(TournamentInfo.TournamentId, AccountId, Operation, out OperationId))
        {
          return GAMING_TABLES_TOURNAMENT_ACTION_RESULT.ERROR;
        }

        // OperationUndo reads OperationIdForUndo to know which operation to reverse, so it must be
        // set before the UndoOperation call.
        InputParams.OperationIdForUndo = OperationId;

        // Reverses the original cashier operation inside DB_Trx and writes any vouchers it
        // produces straight into InputParams.VoucherList through the out argument.
        if (!OperationUndo.UndoOperation(InputParams, false, out InputParams.VoucherList, DB_Trx.SqlTransaction))
        {
          DB_Trx.SqlTransaction.Rollback();

          return GAMING_TABLES_TOURNAMENT_ACTION_RESULT.ERROR;
        }

        Int64 UndoOperationId;

        // The undo operation is found under the enrollment operation code. UndoRebuy uses the
        // rebuy code for the same lookup.
        if (!GetUndoOperationID(OperationId, OperationCode.GAMING_TABLES_TOURNAMENT_ENROLLMENT, out UndoOperationId))
        {
          DB_Trx.SqlTransaction.Rollback();

          return GAMING_TABLES_TOURNAMENT_ACTION_RESULT.ERROR;
        }

        // The id of the new undo operation is recorded in InputParams so that it can be read later
        // as the operation this undo created.
        InputParams.OperationId = UndoOperationId;

        // Reverses the tournament movements of the original operation under the undo operation id,
        // using the undo-enrollment movement type, and returns the cash to refund in
        // FinalRefundCash.
        if (!TournamentBusinessLogicManager.MovementsBusinessLogic.UndoTournamentMovements(OperationId, AccountId, UndoOperationId, true, GAMING_TABLES_TOURNAMENT_MOVEMENT.TOURNAMENT_UNDO_ENROLLMENT, DB_Trx.SqlTransaction, out FinalRefundCash))
        {
          DB_Trx.SqlTransaction.Rollback();

          return GAMING_TABLES_TOURNAMENT_ACTION_RESULT.ERROR;
        }


        String ErrorMsg;

        // InputParams is null here, and UndoOperationId becomes the operation id written by the
        // handler. For UNENROLL and ENROLL_AND_REBUY the handler is UnenrollPlayer, which marks
        // the enrollment WITHDRAWN and does not read InputParams.
        if (!ProcessOperation(Operation, UndoOperationId, TournamentInfo, TournamentPlayer, null, out ErrorMsg, DB_Trx.SqlTransaction))
        {
          DB_Trx.SqlTransaction.Rollback();
          return GAMING_TABLES_TOURNAMENT_ACTION_RESULT.ERROR;
        }

        // Update tournament RefundAmount
        TournamentInfo.RefundAmount = FinalRefundCash;

        // TournamentInfo.RefundAmount has just been set in memory from the movement undo. The
        // commit then makes all database changes of the undo durable together.
        DB_Trx.SqlTransaction.Commit();
        return GAMING_TABLES_TOURNAMENT_ACTION_RESULT.OK;

      }
      catch (Exception ex)
      {
        DB_Trx.SqlTransaction.Rollback();
        Log.Exception(ex);
      }

      return GAMING_TABLES_TOURNAMENT_ACTION_RESULT.ERROR;
    }

    /// <summary>
    /// Processes the enroll, rebuy and unenroll operations
    /// </summary>
    /// <param name="Operation"></param>
    /// <param name="OperationId"></param>
    /// <param name="TournamentInfo"></param>
    /// <param name="Player"></param>
    /// <param name="InputParams"></param>
    /// <param name="MessageError"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public bool ProcessOperation(GAMING_TABLES_TOURNAMENT_OPERATION Operation,
                                Int64 OperationId,
                                eGamingTablesTournament TournamentInfo,
                                GamingTablesTournamentPlayer Player,
                                eGamingTablesTournamentCashierMovementInputParameters InputParams,
                                out String MessageError,
                                SqlTransaction Trx)
    {

      // Routes the operation to the handler that writes the enrollment record and its tournament
      // movements. All handlers use the given transaction and commit nothing themselves.
      switch (Operation)
      {
        case GAMING_TABLES_TOURNAMENT_OPERATION.ENROLL:

          // Enrollment validates the player, inserts a new enrollment row and creates the
          // enrollment movements.
          return EnrollPlayer(OperationId, TournamentInfo, Player, InputParams, out MessageError, Trx);

        case GAMING_TABLES_TOURNAMENT_OPERATION.REBUY:

          // Rebuy validates the rebuy limits, adds one to NumRebuys and creates the rebuy
          // movements.
          return RebuyPlayer(OperationId, TournamentInfo, Player, InputParams, out MessageError, Trx);

        case GAMING_TABLES_TOURNAMENT_OPERATION.ENROLL_AND_REBUY:
        // ENROLL_AND_REBUY and UNENROLL both go to UnenrollPlayer, which sets the enrollment to
        // WITHDRAWN under OperationId and does not take InputParams.
        case GAMING_TABLES_TOURNAMENT_OPERATION.UNENROLL:

          return UnenrollPlayer(OperationId, TournamentInfo, Player, out MessageError, Trx);

        default:
          // Other operation values, such as REFUND, PRIZE_PAYMENT or RESERVE, do not throw here;
          // they return false with a not-found message.
          MessageError = Resource.String("STR_TOURNAMENT_ERROR_OPERATION_NOT_FOUND");
          return false;
      }
    }

    /// <summary>
    /// Gets generic error message for enroll/rebuy
    /// </summary>
    /// <param name="Operation"></param>
    /// <param name="IsUndo"></param>
    /// <returns></returns>
    public string GetGenericEnrollRebuyErrorMessage(GAMING_TABLES_TOURNAMENT_OPERATION Operation, bool IsUndo)
    {

      // ENROLL, ENROLL_AND_REBUY and UNENROLL share the enroll wording. Every other value falls
      // through to REBUY, so the lookup below is never asked for a value that makes it throw.
      if (Operation == GAMING_TABLES_TOURNAMENT_OPERATION.ENROLL || 
        Operation == GAMING_TABLES_TOURNAMENT_OPERATION.ENROLL_AND_REBUY || 
        Operation == GAMING_TABLES_TOURNAMENT_OPERATION.UNENROLL)
      {
        return GetGenericErrorOperationMessage(GAMING_TABLES_TOURNAMENT_OPERATION.ENROLL, IsUndo);
      }

      // Rebuy
      return GetGenericErrorOperationMessage(GAMING_TABLES_TOURNAMENT_OPERATION.REBUY, IsUndo);

    } // GetGenericEnrollRebuyErrorMessage

    /// <summary>
    /// Reverses one rebuy in one transaction: it finds the rebuy operation, undoes it with
    /// OperationUndo, looks up the undo operation, reverses the rebuy movements, then takes one
    /// rebuy off the player's enrollment. It commits only when every step succeeds.
    /// </summary>
    public GAMING_TABLES_TOURNAMENT_ACTION_RESULT UndoRebuy(GAMING_TABLES_TOURNAMENT_OPERATION Operation,
                                                            eGamingTablesTournament TournamentInfo,
                                                            GamingTablesTournamentPlayer TournamentPlayer,
                                                            OperationUndo.InputUndoOperation InputParams,
                                                            out String MessageError)
    {

      MessageError = String.Empty;

      try
      {
        Int64 AccountId;
        Int64 TournamentId;
        Int64 OperationId;
        Int64 UndoOperationId;
        Currency FinalRefundCash;

        // Account and tournament ids are copied once because they are reused by the operation
        // lookup and the movement undo.
        AccountId            = TournamentPlayer.AccountId;
        TournamentId         = TournamentInfo.TournamentId;

        // The manager's enrollment logic supplies the undo-rebuy wording; with Operation REBUY and
        // IsUndo true this is the generic undo-rebuy message.
        MessageError = TournamentBusinessLogicManager.EnrollmentsBusinessLogic.GetGenericEnrollRebuyErrorMessage(Operation, true);

        // Finds the rebuy operation to reverse for this tournament and account.
        if (!TournamentBusinessLogicManager.MovementsBusinessLogic.GetOperationID(TournamentId, AccountId, Operation, out OperationId))
        {
          return GAMING_TABLES_TOURNAMENT_ACTION_RESULT.ERROR;
        }

        // OperationUndo reads OperationIdForUndo, so it is set before the undo call.
        InputParams.OperationIdForUndo = OperationId;

        OperationUndo.UndoError UndoError;

        // This overload also returns an UndoError, which is used below to give the cashier a more
        // specific reason when the reversal is refused.
        if (!OperationUndo.UndoOperation(InputParams, false, out InputParams.VoucherList, out UndoError, DB_Trx.SqlTransaction))
        {

          // Only these UndoError values replace the message. Any other error keeps the generic
          // undo-rebuy text set earlier.
          if (UndoError == OperationUndo.UndoError.NoReversibleOperations)
          {
            MessageError = Resource.String("STR_UNDO_OPERATION_NO_REVERSIBLE");
          }
          else if (UndoError == OperationUndo.UndoError.NotEnoughCardBalance || UndoError == OperationUndo.UndoError.NotEnoughTaxProvidersBalance)
          {
            // Both a short card balance and a short tax provider balance map to the same
            // amount-exceeds-bank message.
            MessageError = Resource.String("STR_FRM_AMOUNT_INPUT_MSG_AMOUNT_EXCEED_BANK");
          }
          DB_Trx.SqlTransaction.Rollback();
          return GAMING_TABLES_TOURNAMENT_ACTION_RESULT.ERROR;
        }

        // The undo operation is looked up under the rebuy operation code, inside DB_Trx, because
        // it was inserted in this same uncommitted transaction.
        if (!TournamentBusinessLogicManager.EnrollmentsBusinessLogic.GetUndoOperationID(OperationId, OperationCode.GAMING_TABLES_TOURNAMENT_REBUY, DB_Trx.SqlTransaction, out UndoOperationId))
        {
          DB_Trx.SqlTransaction.Rollback();
          return GAMING_TABLES_TOURNAMENT_ACTION_RESULT.ERROR;
        }
        
        // Tournament movements of the rebuy are reversed under the undo operation id with the
        // undo-rebuy movement type. The refunded cash comes back in FinalRefundCash.
        if (!TournamentBusinessLogicManager.MovementsBusinessLogic.UndoTournamentMovements(OperationId, AccountId, UndoOperationId, true, GAMING_TABLES_TOURNAMENT_MOVEMENT.TOURNAMENT_UNDO_REBUY_EIC, DB_Trx.SqlTransaction, out FinalRefundCash))
        {
          DB_Trx.SqlTransaction.Rollback();
          return GAMING_TABLES_TOURNAMENT_ACTION_RESULT.ERROR;
        }
        
        // get the player
        eGamingTablesTournamentEnrollament Enrollment;
        // The enrollment is fetched again so its rebuy counter can be lowered after the money side
        // has been reversed.
        Enrollment = TournamentBusinessLogicManager.TournamentsBusinessLogic.GetPlayerEnrollmentInfo(TournamentInfo, TournamentPlayer);

        if (Enrollment == null)
        {
          // A player with no enrollment record cannot have a rebuy to reverse, so the
          // non-reversible message is reported.
          MessageError = Resource.String("STR_UNDO_OPERATION_NO_REVERSIBLE");
          return GAMING_TABLES_TOURNAMENT_ACTION_RESULT.ERROR;
        }

        // Update the quantity
        Enrollment.NumRebuys -= 1;
        // The counter drops by one (for example 2 rebuys become 1) and the status is set back to
        // ENROLLED whatever it was before.
        Enrollment.Status = GAMING_TABLES_TOURNAMENT_ENROLLMENT_STATUS.ENROLLED;

        // The updated enrollment is written inside DB_Trx, so it is committed or discarded
        // together with the reversal above.
        if (!TournamentBusinessLogicManager.EnrollmentsBusinessLogic.SaveEnrollment(Enrollment, DB_Trx.SqlTransaction, out MessageError))
        {
          DB_Trx.SqlTransaction.Rollback();
          return GAMING_TABLES_TOURNAMENT_ACTION_RESULT.ERROR;
        }

        // Every step has succeeded, so the reversal, the movement changes and the enrollment
        // update are committed together.
        DB_Trx.SqlTransaction.Commit();
        return GAMING_TABLES_TOURNAMENT_ACTION_RESULT.OK;
      }
      catch (Exception ex)
      {
        DB_Trx.SqlTransaction.Rollback();
        Log.Exception(ex);
      }

      return GAMING_TABLES_TOURNAMENT_ACTION_RESULT.ERROR;
    }

    /// <summary>
    /// Validates data for operation
    /// </summary>
    /// <param name="Operation"></param>
    /// <param name="TournamentInfo"></param>
    /// <param name="Player"></param>
    /// <param name="OperationDate"></param>
    /// <param name="ErrorMessage"></param>
    /// <returns></returns>
    public bool ValidateOperationData(GAMING_TABLES_TOURNAMENT_OPERATION Operation,
                                      eGamingTablesTournament TournamentInfo,
                                      GamingTablesTournamentPlayer Player,
                                      DateTime OperationDate,
                                      out string ErrorMessage)
    {
      // Picks the pre-operation checks for each operation. Only ENROLL uses the enrollment rules;
      // the branches below decide the rest.
      if (Operation == GAMING_TABLES_TOURNAMENT_OPERATION.ENROLL)
      {
        return ValidateEnrollmentData(TournamentInfo, Player, OperationDate, out ErrorMessage, DB_Trx.SqlTransaction);
      }
      else if (Operation == GAMING_TABLES_TOURNAMENT_OPERATION.ENROLL_AND_REBUY)
      {
        // With a null tournament ENROLL_AND_REBUY passes without any check. With a tournament it
        // uses the unenroll rules: the tournament must be enabled and the player must already be
        // enrolled.
        if (TournamentInfo != null)
        {
          return ValidateUnEnrollmentData(TournamentInfo, Player, OperationDate, out ErrorMessage, DB_Trx.SqlTransaction);
        }
        else
        {
          ErrorMessage = "";
          return true;
        }
      }
      else if (Operation == GAMING_TABLES_TOURNAMENT_OPERATION.UNENROLL)
      {
        // UNENROLL follows the same rule as ENROLL_AND_REBUY: no checks without a tournament, and
        // the unenroll checks when there is one.
        if (TournamentInfo != null)
        {
          return ValidateUnEnrollmentData(TournamentInfo, Player, OperationDate, out ErrorMessage, DB_Trx.SqlTransaction);
        }
        else
        {
          ErrorMessage = "";
          return true;
        }
      }
      else if (Operation == GAMING_TABLES_TOURNAMENT_OPERATION.REFUND)
      {
        // REFUND is not validated here and always passes with an empty message.
        ErrorMessage = "";
        return true;
      }
      else
      {
        // REBUY and any operation not matched above, for example PRIZE_PAYMENT or RESERVE, go
        // through the rebuy checks.
        return ValidateRebuyData(TournamentInfo, Player, OperationDate, out ErrorMessage, DB_Trx.SqlTransaction);
      }
    } // ValidateOperationData

    /// <summary>
    /// Quick pre-check on the tournament alone, without a player. ENROLL uses the enrollment rules
    /// and every other operation uses the rebuy rules.
    /// </summary>
    public bool CheckTournamentInfo(GAMING_TABLES_TOURNAMENT_OPERATION Operation,
                                    eGamingTablesTournament TournamentInfo,
                                    out string MessageError)
    {
      if (Operation == GAMING_TABLES_TOURNAMENT_OPERATION.ENROLL)
      {

        // Checks that the tournament is enabled and that the clock is inside the inscription
        // window.
        return CheckEnroll(TournamentInfo, out MessageError);

      } // if        
      else
      {
        // Checks that the tournament is enabled, allows rebuys, and that the clock is inside the
        // event window.
        return CheckRebuy(TournamentInfo, out MessageError);

      } // else

    } // CheckTournamentInfo

    /// <summary>
    /// Returns enrolled accounts
    /// </summary>
    /// <param name="TournamentId"></param>
    /// <param name="ListAccountId">Null if we want all</param>
    /// <param name="Enrollments"></param>
    /// <returns></returns>
    public bool GetEnrolledAccounts(Int64 TournamentId, string ListAccountId, out DataTable Enrollments)
    {
      // Same DAO query as ReadEnrollments but returned as a DataTable and run inside DB_Trx.
      return EnrollmentsDAO.GetEnrolledAccounts(TournamentId, ListAccountId, DB_Trx.SqlTransaction, out Enrollments);
    }

    /// <summary>
    /// Checks enroll possibility
    /// </summary>
    /// <param name="TournamentInfo"></param>
    /// <param name="MessageError"></param>
    /// <returns></returns>
    private Boolean CheckEnroll(eGamingTablesTournament TournamentInfo, out String MessageError)
    {

      // A thin wrapper: it runs the detailed checks and only supplies a message when they fail
      // without one.
      if (!CheckEnrollData(TournamentInfo, out MessageError))
      {

        // Generic terminal error message
        if (String.IsNullOrEmpty(MessageError))
        {
          // Fallback used when the specific check failed but left the message empty, so the caller
          // never shows a blank error.
          MessageError = Resource.String("STR_GENERIC_ERROR_TOURNAMENT_ENROLL");
        }

        return false;

      }

      return true;

    } // CheckEnroll

    /// <summary>
    /// Checks enroll data
    /// </summary>
    /// <param name="TournamentInfo"></param>
    /// <param name="MessageError"></param>
    /// <returns></returns>
    private Boolean CheckEnrollData(eGamingTablesTournament TournamentInfo, out String MessageError)
    {

      MessageError = String.Empty;

      // The enabled flag is checked before the dates, so a disabled tournament reports being
      // disabled even when its dates are also out of range.
      if (!TournamentInfo.Enabled)
      {
        MessageError = Resource.String("STR_TOURNAMENT_ERROR_ENROLL_IN_DISABLED_TOURNAMENT");
        return false;
      }

      // Uses the database clock at the time of the call. Both ends are inclusive: a call at
      // exactly InscriptionStartDate or InscriptionFinishDate passes.
      if (WGDB.Now < TournamentInfo.InscriptionStartDate ||
          WGDB.Now > TournamentInfo.InscriptionFinishDate)
      {
        MessageError = Resource.String("STR_TOURNAMENT_ERROR_ENROLL_DATE_NOT_IN_RANGE");
        return false;
      }

      return true;

    } // CheckEnrollData

    /// <summary>
    /// Checks rebuy data
    /// </summary>
    /// <param name="TournamentInfo"></param>
    /// <param name="MessageError"></param>
    /// <returns></returns>
    private Boolean CheckRebuyData(eGamingTablesTournament TournamentInfo, out String MessageError)
    {

      MessageError = String.Empty;

      if (!TournamentInfo.Enabled)
      {
        MessageError = Resource.String("STR_TOURNAMENT_ERROR_REBUY_IN_DISABLED_TOURNAMENT");
        return false;
      }

      // A Rebuy limit of zero forbids rebuys completely and is reported before the date check.
      if (TournamentInfo.Rebuy == 0)
      {
        MessageError = Resource.String("STR_GENERIC_ERROR_TOURNAMENT_REBUY_FORBIDDEN");
        return false;
      }

      // Rebuys are checked against the event window, not the inscription window used for
      // enrollment; both ends are inclusive.
      if (WGDB.Now < TournamentInfo.EventStartDate ||
          WGDB.Now > TournamentInfo.EventFinishDate)
      {
        MessageError = Resource.String("STR_TOURNAMENT_ERROR_REBUY_DATE_NOT_IN_RANGE");
        return false;
      }

      return true;

    } // CheckRebuyData

    /// <summary>
    /// Checks rebuy possibility
    /// </summary>
    /// <param name="TournamentInfo"></param>
    /// <param name="MessageError"></param>
    /// <returns></returns>
    private Boolean CheckRebuy(eGamingTablesTournament TournamentInfo, out String MessageError)
    {

      // Check data
      if (!CheckRebuyData(TournamentInfo, out MessageError))
      {

        // Generic terminal error message
        if (String.IsNullOrEmpty(MessageError))
        {
          // Fallback message for a failed rebuy check that produced no text of its own.
          MessageError = Resource.String("STR_GENERIC_ERROR_TOURNAMENT_REBUY");
        }

        return false;

      }

      return true;

    } // CheckRebuy

    /// <summary>
    /// Does the operation to insert at operation and movements DB
    /// </summary>
    /// <param name="Operation"></param>
    /// <param name="InputParams"></param>
    /// <param name="TournamentInfo"></param>
    /// <param name="TournamentPlayer"></param>
    /// <param name="PinPadOutput"></param>
    /// <param name="OutputParams"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    private Boolean EnrollOrRebuyAndInsertMovements(GAMING_TABLES_TOURNAMENT_OPERATION Operation,
                                                    eGamingTablesTournamentCashierMovementInputParameters InputParams,
                                                    eGamingTablesTournament TournamentInfo,
                                                    GamingTablesTournamentPlayer TournamentPlayer,
                                                    PinPadOutput PinPadOutput,
                                                    out eGamingTablesTournamentCashierMovementOutputParameters OutputParams,
                                                    DB_TRX SqlTrx)
    {
      // The output object is created first, so every return path, the exception path included,
      // hands the caller a non-null object carrying an OperationId and an ErrorMessage.
      OutputParams = new eGamingTablesTournamentCashierMovementOutputParameters();

      try
      {
        OutputParams.OperationId = 0;
        // Starts with the generic message, so an early return or an exception still leaves a
        // meaningful error for the caller.
        OutputParams.ErrorMessage = GetGenericEnrollRebuyErrorMessage(Operation, false);

        MultiPromos.AccountBalance FinalBalance;
        Decimal OperationAmount;
        Decimal CurrentPoints;
        Boolean IsPinPadOperation;
        ArrayList VoucherList = new ArrayList();

        // The amount charged depends on how the player pays (see GetOperationAmount). It drives
        // the balance check, the operation row and the cashier movements.
        OperationAmount = GetOperationAmount(InputParams);

        // Tells whether the exchange went through a PIN pad; the movement saver uses it together
        // with PinPadOutput.
        IsPinPadOperation = WELVOLIA.CommonA.Misc.IsOperationWithPinPad(InputParams.ExchangeResult);

        // A zero delta makes this call a balance read inside the transaction. The balance it
        // returns is the snapshot that later steps compare against.
        if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance(InputParams.CardData.AccountId,
                                                  MultiPromos.AccountBalance.Zero, // Calculate diff. final - previous
                                                  0,
                                                  out FinalBalance,
                                                  out CurrentPoints,
                                                  SqlTrx.SqlTransaction))
        {
          WELVOLIA.CommonA.Misc.WriteLog("EnrollRebuyPlayerInTournamentInsertMovements. Invalid operation in Trx_UpdateAccountBalance", Log.Type.Error);
          return false;
        }

        // RegisterWithAccountBalance reads the balance again later and subtracts this snapshot to
        // see how much changed in between.
        InputParams.AccountBalanceBeforeOperation = FinalBalance;

        // For TITO the account must already hold the full amount as redeemable credit. The other
        // currency types pass this check unconditionally.
        if (!CheckAccountHasEnoughRedeemableCreditForOperation(InputParams , OperationAmount, ref OutputParams))
        {
          WELVOLIA.CommonA.Misc.WriteLog(String.Format("EnrollRebuyPlayerInTournamentInsertMovements. CheckAccountHasEnoughRedeemableCreditForOperation: {0}" ,OutputParams.ErrorMessage), Log.Type.Error);
          return false;
        }

        Int64 OperationId;
        String ErrMsg;
        // ENROLL is recorded under the enrollment operation code. Every other operation that
        // reaches here, ENROLL_AND_REBUY and UNENROLL included, is recorded as a rebuy.
        OperationCode OperCode = Operation == GAMING_TABLES_TOURNAMENT_OPERATION.ENROLL
                                ? OperationCode.GAMING_TABLES_TOURNAMENT_ENROLLMENT
                                : OperationCode.GAMING_TABLES_TOURNAMENT_REBUY;
        
        // Builds the insert request for the cashier operation, tying it to the player's account
        // and the current cashier session and recording the operation amount.
        InsertOperationRequestDto request = CommonOperationsFactory.Create(InputParams.CashierSession.CashierSessionId).Create(OperCode, InputParams.CardData.AccountId,
          InputParams.CashierSession.CashierSessionId, 0, 0, (Currency)OperationAmount, (Currency)0, 0, 0, String.Empty);

        // Inserts the operation row within SqlTrx; DataOut carries the new operation id and
        // Message any error text.
        var response = InsertOperationFactory.GetOperationsController(Log.GetLogger()).OperationsBusinessLogic.InsertOperation(request, SqlTrx.SqlTransaction);

        OperationId = response.DataOut;
        ErrMsg = response.Message;

        // Even on failure the returned id and message are copied out, so the caller can report
        // what the operations layer said.
        if (!response.Success)
        {
          WELVOLIA.CommonA.Misc.WriteLog("EnrollRebuyPlayerInTournamentInsertMovements. Invalid operation in DB_InsertOperation", Log.Type.Error);
          OutputParams.OperationId = OperationId;
          OutputParams.ErrorMessage = ErrMsg;

          return false;
        }

        // The new operation id is published here because the movement, balance and enrollment
        // steps below and the voucher step in the caller all key on it.
        OutputParams.OperationId = OperationId;
        OutputParams.ErrorMessage = ErrMsg;

        // When currency TITO the enrollment or re-buy is not calculated by the operation amount
        // It will be associated at PlayerEnrollment/RebuyPlayer (FinalBalance)
        if (InputParams.CurrencyExchangeType != CurrencyExchangeType.TITO
            && InputParams.CurrencyExchangeType != CurrencyExchangeType.CARD)
        {
          // The && stops early, so a zero or negative amount skips the movement save entirely and
          // counts as success. For example, an amount of 0 writes no account or cashier movements
          // here.
          if (OperationAmount > 0 &&
             !TournamentBusinessLogicManager.MovementsBusinessLogic.SaveAccountAndCashierMovements(OperationAmount,
                                                                                                   InputParams,
                                                                                                   OutputParams.OperationId,
                                                                                                   OperCode,
                                                                                                   IsPinPadOperation,
                                                                                                   PinPadOutput,
                                                                                                   out ErrMsg,
                                                                                                   out VoucherList,
                                                                                                   SqlTrx))
          {
            WELVOLIA.CommonA.Misc.WriteLog(String.Format("EnrollRebuyPlayerInTournamentInsertMovements. Invalid operation in SaveAccountAndCashierMovements. {0}", OutputParams.ErrorMessage), Log.Type.Error);
            OutputParams.ErrorMessage = ErrMsg;

            return false;
          }

          OutputParams.ErrorMessage = ErrMsg;
          // Vouchers from the movement save are collected first; EnrollRebuyInTournament appends
          // the tournament voucher after them.
          OutputParams.VoucherList.AddRange(VoucherList);
        }

        // Writes the account movement and the cashier movement for this operation and takes the
        // change in balance off the account (see RegisterWithAccountBalance).
        if (!RegisterWithAccountBalance(Operation, InputParams, OutputParams.OperationId, ref OutputParams, SqlTrx.SqlTransaction))
        {
          WELVOLIA.CommonA.Misc.WriteLog(String.Format("EnrollRebuyPlayerInTournamentInsertMovements. Invalid operation in RegisterWithAccountBalance. {0}", OutputParams.ErrorMessage), Log.Type.Error);
          return false;
        }

        // The enrollment record and the tournament movements are written last, after the money
        // side has succeeded, all in the same transaction.
        if (!ProcessOperation(Operation, OutputParams.OperationId, TournamentInfo, TournamentPlayer, InputParams, out ErrMsg, SqlTrx.SqlTransaction))
        {
          OutputParams.ErrorMessage = ErrMsg;
          return false;
        }

        // Cleared so a successful call reports no error through the output parameters.
        OutputParams.ErrorMessage = String.Empty;
        return true;
      }
      catch (Exception ex)
      {
        // After an exception the method returns false with whatever message was last stored, which
        // is the generic text unless a later step had replaced it.
        Log.Exception(ex);
      }

      return false;

    } // EnrollOrRebuyAndInsertMovements

    /// <summary>
    /// Verifies if enrolment is possible, inserts a new enrollment record and updates class 
    /// </summary>
    /// <param name="OperationId"></param>
    /// <param name="TournamentInfo"></param>
    /// <param name="Player"></param>
    /// <param name="InputParams"></param>
    /// <param name="MessageError"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    private Boolean EnrollPlayer(Int64 OperationId,
                                 eGamingTablesTournament TournamentInfo,
                                 GamingTablesTournamentPlayer Player,
                                 eGamingTablesTournamentCashierMovementInputParameters InputParams,
                                 out String MessageError,
                                 SqlTransaction Trx)
    {

      MessageError = String.Empty;

      try
      {

        DateTime OperationDate;

        // One timestamp is used both for the eligibility checks and for the tournament movements,
        // so they agree even if the clock moves between the two steps.
        OperationDate = WGDB.Now;

        // Runs the enrollment rules again inside the transaction against the current state: basic
        // data, not already enrolled, and inside the inscription window.
        if (!ValidateEnrollmentData(TournamentInfo, Player, OperationDate, out MessageError, Trx))
        {
          return false;
        }

        // Insert in enrollments table
        eGamingTablesTournamentEnrollament Enrollment;

        // A new enrollment starts ENROLLED with zero rebuys and is linked to the cashier operation
        // that paid for it.
        Enrollment = new eGamingTablesTournamentEnrollament();
        Enrollment.TournamentId = TournamentInfo.TournamentId;
        Enrollment.AccountId = Player.AccountId;
        Enrollment.Status = GAMING_TABLES_TOURNAMENT_ENROLLMENT_STATUS.ENROLLED;
        Enrollment.NumRebuys = 0;
        Enrollment.OperationId = OperationId;
        Enrollment.LastUpdate = WGDB.Now;

        // Inserts the enrollment within Trx; nothing is committed here.
        if (!TournamentBusinessLogicManager.EnrollmentsBusinessLogic.SaveEnrollment(Enrollment, Trx, out MessageError))
        {
          return false;
        }

        // Keeps the in-memory tournament's enrollment list in step with the row just saved.
        TournamentInfo.Enrollments.Add(Enrollment);

        // Creates the tournament movements for the enrollment from the saved record, the operation
        // id, the shared timestamp and the payment parameters.
        if (!TournamentBusinessLogicManager.MovementsBusinessLogic.CreateTournamentMovementsForOperation(GAMING_TABLES_TOURNAMENT_OPERATION.ENROLL, TournamentInfo, Enrollment, OperationId, OperationDate, InputParams, out MessageError, Trx))
        {
          return false;
        }

        return true;

      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;

    } // EnrollPlayer

    /// <summary>
    /// Verifies if rebuy is possible, updates enrollment record and updates class
    /// </summary>
    /// <param name="OperationId"></param>
    /// <param name="TournamentInfo"></param>
    /// <param name="Player"></param>
    /// <param name="InputParams"></param>
    /// <param name="MessageError"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    private Boolean RebuyPlayer(Int64 OperationId,
                                eGamingTablesTournament TournamentInfo,
                                GamingTablesTournamentPlayer Player,
                                eGamingTablesTournamentCashierMovementInputParameters InputParams,
                                out String MessageError,
                                SqlTransaction SqlTrx)
    {

      MessageError = String.Empty;

      try
      {
        DateTime OperationDate;

        // A single timestamp is shared by the rebuy checks and the rebuy movements.
        OperationDate = WGDB.Now;

        // Checks basic data, that rebuys are allowed, that the player is enrolled, that the limit
        // is not reached and that the event window is open.
        if (!ValidateRebuyData(TournamentInfo, Player, OperationDate, out MessageError, SqlTrx))
        {
          return false;
        }

        // Update in enrollments table
        eGamingTablesTournamentEnrollament Enrollment;

        // The validation above has just confirmed through the same lookup that an enrollment
        // exists for this player.
        Enrollment = TournamentBusinessLogicManager.TournamentsBusinessLogic.GetPlayerEnrollmentInfo(TournamentInfo, Player);
        // One more rebuy is counted, for example 1 becomes 2, and the status is set to ENROLLED
        // whatever it was before.
        Enrollment.NumRebuys += 1;
        Enrollment.Status = GAMING_TABLES_TOURNAMENT_ENROLLMENT_STATUS.ENROLLED;

        // Updates the enrollment row within SqlTrx; committing is the caller's job.
        if (!TournamentBusinessLogicManager.EnrollmentsBusinessLogic.SaveEnrollment(Enrollment, SqlTrx, out MessageError))
        {
          return false;
        }

        // Creates the rebuy tournament movements linked to the updated enrollment and the rebuy
        // operation.
        if (!TournamentBusinessLogicManager.MovementsBusinessLogic.CreateTournamentMovementsForOperation(GAMING_TABLES_TOURNAMENT_OPERATION.REBUY, TournamentInfo, Enrollment, OperationId, OperationDate, InputParams, out MessageError, SqlTrx))
        {
          return false;
        }

        return true;

      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;

    } // RebuyPlayer

    /// <summary>
    /// Withdrawal needs the basic player checks and an existing enrollment. Unlike enrollment, it
    /// imposes no date window.
    /// </summary>
    private Boolean ValidateUnEnrollmentData( eGamingTablesTournament TournamentInfo,
                              GamingTablesTournamentPlayer Player,
                              DateTime OperationDate,
                              out String MessageError,
                              SqlTransaction Trx)
    {
      MessageError = String.Empty;
  
      try
      {
        // IsEnroll is false, so a null tournament fails here and a disabled tournament reports the
        // rebuy-disabled message.
        if (!ValidateBasicData(false, TournamentInfo, Player, out MessageError))
        {
          return false;
        }

        // The only withdrawal-specific rule is that the player must already be enrolled.
        if (!this.CanPlayerUnEnrollInTournament(TournamentInfo, Player, OperationDate, out MessageError, Trx))
        {
          return false;
        }

        return true;

      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Rebuy eligibility is the basic player checks followed by the rebuy terms.
    /// </summary>
    private Boolean ValidateRebuyData( eGamingTablesTournament TournamentInfo,
                                      GamingTablesTournamentPlayer Player,
                                      DateTime OperationDate,
                                      out String MessageError,
                                      SqlTransaction Trx)
    {
      MessageError = String.Empty;

      try
      {
        // IsEnroll is false, so a missing tournament is rejected before the rebuy terms
        // dereference it.
        if (!ValidateBasicData(false, TournamentInfo, Player, out MessageError))
        {
          return false;
        }

        if (!CanPlayerRebuyInTournament(TournamentInfo, Player, OperationDate, out MessageError, Trx))
        {
          return false;
        }

        return true;

      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;

    } // ValidateRebuyData

    /// <summary>
    /// The checks run in a fixed order: tournament present, tournament enabled, player selected,
    /// account id positive. The first failure sets the message and returns false.
    /// </summary>
    private Boolean ValidateBasicData(Boolean IsEnroll,
                                      eGamingTablesTournament Tournament,
                                      GamingTablesTournamentPlayer Player,
                                      out String MessageError)
    {
      MessageError = String.Empty;

      try
      {

        // Tournament exists
        if (Tournament == null && !IsEnroll)
        {
          // A missing tournament is an error only when IsEnroll is false. For an enrollment a null
          // tournament passes this check, and ValidateEnrollmentData then skips the enrollment
          // conditions.
          MessageError = Resource.String("STR_TOURNAMENT_ERROR_TOURNAMENT_NOT_FOUND");
          return false;
        }

        // Tournament enabled
        if (Tournament != null && !Tournament.Enabled)
        {
          // The message depends only on IsEnroll, so unenroll validation, which passes false, also
          // reports the rebuy-disabled text.
          MessageError = (IsEnroll ? Resource.String("STR_TOURNAMENT_ERROR_ENROLL_IN_DISABLED_TOURNAMENT") :
                                      Resource.String("STR_TOURNAMENT_ERROR_REBUY_IN_DISABLED_TOURNAMENT"));
          return false;
        }

        // Player 
        if (Player == null)
        {
          MessageError = Resource.String("STR_TOURNAMENT_ERROR_PLAYER_NOT_SELECTED");
          return false;
        }

        // AccountId
        if (Player.AccountId <= 0)
        {
          // Zero and negative account ids are both treated as no player found.
          MessageError = Resource.String("STR_TOURNAMENT_ERROR_PLAYER_NOT_FOUND");
          return false;
        }

        return true;

      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;

    } // ValidateBasicData

    /// <summary>
    /// Rebuy terms and conditions
    /// </summary>
    /// <param name="TournamentInfo"></param>
    /// <param name="Player"></param>
    /// <param name="OperationDate"></param>
    /// <param name="MessageError"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    private Boolean CanPlayerRebuyInTournament(eGamingTablesTournament TournamentInfo,
                                            GamingTablesTournamentPlayer Player,
                                            DateTime OperationDate,
                                            out String MessageError,
                                            SqlTransaction Trx)
    {

      MessageError = String.Empty;

      try
      {
        // Rebuy is the maximum number of rebuys per player; zero means none are allowed.
        if (TournamentInfo.Rebuy == 0)
        {

          MessageError = Resource.String("STR_TOURNAMENT_ERROR_REBUY_NOT_ALLOWED");
          return false;
        }

        int numRebuys;
        bool isRegistered;

        // Any exception inside this lookup is logged and leaves the player counted as not
        // registered with zero rebuys.
        GetPlayerInfoInTournament(TournamentInfo, Player, out isRegistered, out numRebuys, Trx);

        if (!isRegistered)
        {
          // Only an enrolled player can buy back in.
          MessageError = Resource.String("STR_TOURNAMENT_ERROR_REBUY_PLAYER_IS_NOT_ENROLLED");
          return false;
        }

        // The check is >=, so with Rebuy = 2 a player with 0 or 1 rebuys may buy back in and a
        // player with 2 may not.
        if (numRebuys >= TournamentInfo.Rebuy)
        {
          MessageError = Resource.String("STR_TOURNAMENT_ERROR_REBUY_PLAYER_EXCEDED_MAXIMUM_NUMBER");
          return false;
        }

        // OperationDate must lie inside the event window, both ends inclusive.
        if (OperationDate < TournamentInfo.EventStartDate ||
            OperationDate > TournamentInfo.EventFinishDate)
        {
          MessageError = Resource.String("STR_TOURNAMENT_ERROR_REBUY_DATE_NOT_IN_RANGE");
          return false;
        }

        return true;

      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;

    } // CanPlayerRebuyInTournament

    /// <summary>
    /// Gets quantity of current rebuys
    /// </summary>
    /// <param name="TournamentInfo"></param>
    /// <param name="Player"></param>
    /// <param name="IsRegistered"></param>
    /// <param name="NumRebuys"></param>
    /// <param name="Trx"></param>
    private void GetPlayerInfoInTournament(eGamingTablesTournament TournamentInfo,
                                           GamingTablesTournamentPlayer Player,
                                           out Boolean IsRegistered,
                                           out Int32 NumRebuys,
                                           SqlTransaction Trx)
    {

      // Defaults mean not registered with no rebuys, and they remain in place if the lookup
      // throws.
      IsRegistered = false;
      NumRebuys = 0;

      try
      {
        eGamingTablesTournamentEnrollament Enrollment;

        // The enrollment lookup is delegated to the tournament logic; a null result means the
        // player has no enrollment for this tournament.
        Enrollment = TournamentBusinessLogicManager.TournamentsBusinessLogic.GetPlayerEnrollmentInfo(TournamentInfo, Player);

        // Any record returned counts as registered. This method does not look at the enrollment
        // Status.
        if (Enrollment != null)
        {
          IsRegistered = true;
          NumRebuys = Enrollment.NumRebuys;
        }

      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

    } // GetPlayerInfoInTournament

    /// <summary>
    /// Unenrolls player
    /// </summary>
    /// <param name="OperationId"></param>
    /// <param name="TournamentInfo"></param>
    /// <param name="Player"></param>
    /// <param name="MessageError"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    private Boolean UnenrollPlayer(Int64 OperationId,
                                   eGamingTablesTournament TournamentInfo,
                                   GamingTablesTournamentPlayer Player,
                                   out String MessageError,
                                   SqlTransaction Trx)
    {

      MessageError = String.Empty;

      try
      {
        DateTime OperationDate;

        OperationDate = WGDB.Now;

        eGamingTablesTournamentEnrollament Enrollment;

        // The enrollment is updated in place rather than deleted, so its rebuy count and history
        // stay on the row.
        Enrollment = TournamentBusinessLogicManager.TournamentsBusinessLogic.GetPlayerEnrollmentInfo(TournamentInfo, Player);

        // The record now points at the operation that withdrew the player, replacing the id of the
        // enrollment operation.
        Enrollment.OperationId = OperationId;
        Enrollment.Status = GAMING_TABLES_TOURNAMENT_ENROLLMENT_STATUS.WITHDRAWN;

        // The WITHDRAWN status is written within Trx and becomes durable only when the caller
        // commits.
        if (!TournamentBusinessLogicManager.EnrollmentsBusinessLogic.SaveEnrollment(Enrollment, Trx, out MessageError))
        {
          return false;
        }

        return true;

      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;

    } // UnenrollPlayer

    /// <summary>
    /// Validates data before enroll operation
    /// </summary>
    /// <param name="TournamentInfo"></param>
    /// <param name="Player"></param>
    /// <param name="OperationDate"></param>
    /// <param name="MessageError"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    private Boolean ValidateEnrollmentData(eGamingTablesTournament TournamentInfo,
                                           GamingTablesTournamentPlayer Player,
                                           DateTime OperationDate,
                                           out String MessageError,
                                           SqlTransaction Trx)
    {
      MessageError = String.Empty;

      try
      {
        // IsEnroll is true, so a null tournament is accepted by the basic checks.
        if (!ValidateBasicData(true, TournamentInfo, Player, out MessageError))
        {
          return false;
        }

        // Without a tournament there is nothing to check the player against, and validation
        // succeeds after the basic checks alone.
        if (TournamentInfo != null)
        {

          // Enrollment terms and conditions
          if (!CanPlayerEnrollInTournament(TournamentInfo, Player, OperationDate, out MessageError, Trx))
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

    } // ValidateEnrollmentData

    /// <summary>
    /// Enrollment terms and conditions
    /// </summary>
    /// <param name="TournamentInfo"></param>
    /// <param name="Player"></param>
    /// <param name="OperationDate"></param>
    /// <param name="MessageError"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    private Boolean CanPlayerEnrollInTournament(eGamingTablesTournament TournamentInfo,
                                                GamingTablesTournamentPlayer Player,
                                                DateTime OperationDate,
                                                out String MessageError,
                                                SqlTransaction Trx)
    {
      MessageError = String.Empty;

      try
      {
        int numRebuys;
        bool isRegistered;

        // Only the registered flag matters here; the rebuy count is ignored.
        GetPlayerInfoInTournament(TournamentInfo, Player, out isRegistered, out numRebuys, Trx);

        // Is registered
        if (isRegistered)
        {
          // A player who already has an enrollment record cannot enroll a second time in the same
          // tournament.
          MessageError = Resource.String("STR_TOURNAMENT_ERROR_PLAYER_ALREADY_ENROLLED");
          return false;
        }

        // OperationDate must fall inside the inscription window, both ends inclusive.
        if (OperationDate < TournamentInfo.InscriptionStartDate ||
            OperationDate > TournamentInfo.InscriptionFinishDate)
        {
          MessageError = Resource.String("STR_TOURNAMENT_ERROR_ENROLL_DATE_NOT_IN_RANGE");
          return false;
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;

    } // CanPlayerEnrollInTournament

    /// <summary>
    /// Unrollment terms and conditions
    /// </summary>
    /// <param name="TournamentInfo"></param>
    /// <param name="Player"></param>
    /// <param name="OperationDate"></param>
    /// <param name="MessageError"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    private Boolean CanPlayerUnEnrollInTournament(eGamingTablesTournament TournamentInfo,
                                                GamingTablesTournamentPlayer Player,
                                                DateTime OperationDate,
                                                out String MessageError,
                                                SqlTransaction Trx)
    {
      MessageError = String.Empty;

      try
      {
        int numRebuys;
        bool isRegistered;

        // Withdrawal is allowed whenever an enrollment record is found, whatever its status.
        GetPlayerInfoInTournament(TournamentInfo, Player, out isRegistered, out numRebuys, Trx);

        if (!isRegistered)
        {
          // No enrollment record means there is nothing to withdraw.
          MessageError = Resource.String("STR_TOURNAMENT_ENROLLMENT_STATUS_NOT_ENROLLED");
          return false;
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;

    } // CanPlayerUnEnrollInTournament

    /// <summary>
    /// Gets generic error operation message
    /// </summary>
    /// <param name="Operation"></param>
    /// <param name="IsUndo"></param>
    /// <returns></returns>
    private string GetGenericErrorOperationMessage(GAMING_TABLES_TOURNAMENT_OPERATION Operation, bool IsUndo)
    {

      // Picks a localized generic failure text per operation, in a normal and an undo form.
      switch (Operation)
      {
        case GAMING_TABLES_TOURNAMENT_OPERATION.ENROLL:
          if (IsUndo)
          {
            return Resource.String("STR_GENERIC_ERROR_TOURNAMENT_UNDO_ENROLL");
          }
          return Resource.String("STR_GENERIC_ERROR_TOURNAMENT_ENROLL");
          
        
        // UNENROLL and ENROLL_AND_REBUY reuse the enroll texts, so all three enrollment-type
        // operations show the same generic message.
        case GAMING_TABLES_TOURNAMENT_OPERATION.UNENROLL:
          if (IsUndo)
          {
            return Resource.String("STR_GENERIC_ERROR_TOURNAMENT_UNDO_ENROLL");
          }
          return Resource.String("STR_GENERIC_ERROR_TOURNAMENT_ENROLL");

        case GAMING_TABLES_TOURNAMENT_OPERATION.ENROLL_AND_REBUY:
          if (IsUndo)
          {
            return Resource.String("STR_GENERIC_ERROR_TOURNAMENT_UNDO_ENROLL");
          }
          return Resource.String("STR_GENERIC_ERROR_TOURNAMENT_ENROLL");

        case GAMING_TABLES_TOURNAMENT_OPERATION.REBUY:
          if (IsUndo)
          {
            return Resource.String("STR_GENERIC_ERROR_TOURNAMENT_UNDO_REBUY");
          }
          return Resource.String("STR_GENERIC_ERROR_TOURNAMENT_REBUY");

        case GAMING_TABLES_TOURNAMENT_OPERATION.PRIZE_PAYMENT:
          if (IsUndo)
          {
            return Resource.String("STR_GENERIC_ERROR_TOURNAMENT_UNDO_PRIZE_PAYMENT");
          }
          return Resource.String("STR_GENERIC_ERROR_TOURNAMENT_PRIZE_PAYMENT");
        
        case GAMING_TABLES_TOURNAMENT_OPERATION.RESERVE:
          // RESERVE uses the prize-award wording rather than a reserve-specific text.
          if (IsUndo)
          {
            return Resource.String("STR_GENERIC_ERROR_TOURNAMENT_UNDO_PRIZE_AWARD");
          }
          return Resource.String("STR_GENERIC_ERROR_TOURNAMENT_PRIZE_AWARD");
          
        default:
          // Any other operation throws instead of returning a message;
          // GetGenericEnrollRebuyErrorMessage only ever passes ENROLL or REBUY, so it never
          // reaches this branch.
          throw new ArgumentException("GetGenericErrorMessage: Invalid Operation.InType : '" + Operation.ToString() + "'.");
      }

    } // GetGenericErrorOperationMessage

    #endregion

    #region "private functions"

    private Decimal GetOperationAmount(eGamingTablesTournamentCashierMovementInputParameters InputParams)
    {
      Decimal OperationAmount;

      // The choice is made on ExchangeResult.InType, not on InputParams.CurrencyExchangeType,
      // which the other steps use.
      if (InputParams.ExchangeResult.InType == CurrencyExchangeType.CARD)
      {
        // Card payments are charged the amount entered before deductions, for example an InAmount
        // of 100 even if NetAmount is lower. Every other type is charged NetAmount.
        OperationAmount = InputParams.ExchangeResult.InAmount;
      }
      else
      {
        OperationAmount = InputParams.ExchangeResult.NetAmount;
      }

      return OperationAmount;
    }

    /// <summary>
    /// Checks account balance before operation
    /// Only with currency TITO verifies if the account has the necessary redemeable balance
    /// It must have all the requested amount
    /// </summary>
    /// <param name="InputParams"></param>
    /// <param name="OperationAmount"></param>
    /// <param name="OutputParams"></param>
    /// <returns></returns>
    private Boolean CheckAccountHasEnoughRedeemableCreditForOperation(eGamingTablesTournamentCashierMovementInputParameters InputParams,
                                         Decimal OperationAmount,
                                         ref eGamingTablesTournamentCashierMovementOutputParameters OutputParams)
    {
      try
      {

        // Cleared first, so a successful check returns an empty message.
        OutputParams.ErrorMessage = String.Empty;

        // Only TITO payments take the money from the account's redeemable credit, so only they
        // need this check.
        if (InputParams.CurrencyExchangeType == CurrencyExchangeType.TITO)
        {
          // The whole amount must be covered: with 80 redeemable and an amount of 100 the check
          // fails, while exactly 100 passes.
          if (InputParams.AccountBalanceBeforeOperation.Redeemable < OperationAmount)
          {
            // The resource text holds literal backslash sequences, which Replace turns into real
            // line breaks before the message is shown.
            OutputParams.ErrorMessage = Resource.String("STR_GENERIC_ERROR_TOURNAMENT_ACCOUNT_NOT_ENOUGH_REDEEMABLE_CREDIT", (Currency)OperationAmount).Replace(@"\r\n", "\r\n");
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
    }

    /// <summary>
    /// Reads the current balance, works out the delta to take off the account for the currency
    /// type, applies it, then buffers and saves one account movement and one cashier movement for
    /// the operation, both within SqlTrx.
    /// </summary>
    private Boolean RegisterWithAccountBalance(GAMING_TABLES_TOURNAMENT_OPERATION Operation, eGamingTablesTournamentCashierMovementInputParameters InputParams, Int64 OperationId, ref eGamingTablesTournamentCashierMovementOutputParameters OutputParams, SqlTransaction SqlTrx)
    {
      AccountMovementsTable MovementsTable;
      CashierMovementsTable CashierMovementsTable;
      Currency CurrentCashAmount;
      Currency CurrentCashCommission;
      CashierSessionInfo CashierSessionInfo;
      MultiPromos.AccountBalance FinalBalance;
      MultiPromos.AccountBalance SubtractedBalance;
      MultiPromos.AccountBalance AccountBalanceOutDelta;
      MultiPromos.AccountBalance PrevBalance;
      Decimal PrevPoints;
      Decimal FinalTotalBalance;
      Decimal CurrentNrOfCents = -1;
      Bralavia.Enums.CASHIER_MOVEMENT CashierMovement;

      try
      {
        // Both movement tables are bound to the cashier session; their rows are only buffered
        // until Save is called.
        CashierSessionInfo       = InputParams.CashierSession;

        MovementsTable        = new AccountMovementsTable(CashierSessionInfo);
        CashierMovementsTable = new CashierMovementsTable(CashierSessionInfo);

        // Starts with the generic message so every early return leaves a meaningful error.
        OutputParams.ErrorMessage = GetGenericEnrollRebuyErrorMessage(Operation, false);

        // A zero delta turns this call into a read of the balance as it stands after the earlier
        // steps of the same transaction.
        if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance(InputParams.CardData.AccountId,
                                                  MultiPromos.AccountBalance.Zero, // Calculate diff. final - previous
                                                  0,
                                                  out PrevBalance,
                                                  out PrevPoints,
                                                  SqlTrx))
        {
          WELVOLIA.CommonA.Misc.WriteLog("RegisterWithAccountBalance. Invalid operation reading balance in Trx_UpdateAccountBalance", Log.Type.Error);
          return false;
        }

        if (InputParams.CurrencyExchangeType == CurrencyExchangeType.TITO)
        {
          //Field AccountBalanceBeforeOperation is used to store value when cash is silenced
          AccountBalanceOutDelta = new MultiPromos.AccountBalance(InputParams.ExchangeResult.GrossAmount, 0, 0);
        }
        else if (InputParams.CurrencyExchangeType == CurrencyExchangeType.CARD)
        {
          // For card payments the account balance is left untouched, so the delta is all zeros.
          AccountBalanceOutDelta = new MultiPromos.AccountBalance(0, 0, 0);
        }
        else
        {
          // Takes off whatever was added to each bucket since the snapshot stored in
          // AccountBalanceBeforeOperation. For example, a redeemable balance of 100 at the
          // snapshot and 150 now gives a redeemable delta of 50.
          AccountBalanceOutDelta = new MultiPromos.AccountBalance(PrevBalance.Redeemable - InputParams.AccountBalanceBeforeOperation.Redeemable,
                                                                  PrevBalance.PromoRedeemable - InputParams.AccountBalanceBeforeOperation.PromoRedeemable,
                                                                  PrevBalance.PromoNotRedeemable - InputParams.AccountBalanceBeforeOperation.PromoNotRedeemable);


        }
        // Subtracts the delta from the account within SqlTrx and reports the final and the
        // subtracted balances.
        if (!WELVOLIA.CommonA.TITO.Utils.AccountBalanceOut(InputParams.CardData.AccountId,
                                          AccountBalanceOutDelta,
                                          0,
                                          out FinalBalance,
                                          out SubtractedBalance,
                                          SqlTrx))
        {
          WELVOLIA.CommonA.Misc.WriteLog("RegisterWithAccountBalance. TITO.Utils.AccountBalanceOut", Log.Type.Error);
          
          return false;
        }

        // Account movement
        FinalTotalBalance = PrevBalance.TotalBalance - AccountBalanceOutDelta.TotalBalance;


        // The account movement records the total balance before, the amount taken off and the
        // balance after. For example, a total of 200 minus a delta of 50 is recorded as a final
        // balance of 150. ENROLL is typed as enrollment and every other operation as rebuy.
        if (!MovementsTable.Add(OperationId,
                                InputParams.CardData.AccountId,
                                // Typified tournament enrollment
                                Operation == GAMING_TABLES_TOURNAMENT_OPERATION.ENROLL ? MovementType.TournamentEnrollment : MovementType.TournamentRebuy,
                                PrevBalance.TotalBalance,
                                AccountBalanceOutDelta.TotalBalance,
                                0,
                                FinalTotalBalance,
                                null,
                                null))
        {
          WELVOLIA.CommonA.Misc.WriteLog("RegisterWithAccountBalance. Invalid operation in account_movements.Add", Log.Type.Error);
          return false;
        }

        // Cashier movement
        CashierMovement = GetCashierMovementTournament(Operation, InputParams);

        // Same rule as GetOperationAmount: card payments record the amount entered, all others the
        // net amount. The commission is taken from the exchange in both cases.
        if (InputParams.ExchangeResult.InType == CurrencyExchangeType.CARD)
        {
          CurrentCashAmount = InputParams.ExchangeResult.InAmount;
          CurrentCashCommission = InputParams.ExchangeResult.Comission;
        }
        else
        {
          CurrentCashAmount = InputParams.ExchangeResult.NetAmount;
          CurrentCashCommission = InputParams.ExchangeResult.Comission;
        }

        // Adds one cashier movement for the operation with the amount, account, track data and
        // currency exchange type.
        if (!CashierMovementsTable.Add(OperationId,
                                       CashierMovement,
                                       CurrentCashAmount,
                                       InputParams.CardData.AccountId,
                                       InputParams.CardData.TrackData,
                                       "",
                                       "",
                                       0,
                                       0,
                                       0,
                                       CurrentNrOfCents,
                                       InputParams.CurrencyExchangeType))
        {
          WELVOLIA.CommonA.Misc.WriteLog("RegisterWithAccountBalance. Invalid operation in cashier_movements.Add", Log.Type.Error);

          return false;
        }

        // The commission is attached to the row added last, so this call must follow the cashier
        // movement Add above.
        CashierMovementsTable.AddSubAmountInLastMov(CurrentCashCommission);
     
        // Account movements are saved before cashier movements. A failure in either returns false
        // and leaves the rollback to the caller.
        if (!MovementsTable.Save(SqlTrx))
        {
          WELVOLIA.CommonA.Misc.WriteLog("RegisterWithAccountBalance. Invalid operation in account_movements.Save", Log.Type.Error);
          return false;
        }

        if (!CashierMovementsTable.Save(SqlTrx))
        {
          WELVOLIA.CommonA.Misc.WriteLog("RegisterWithAccountBalance. Invalid operation in cashier_movements.Save", Log.Type.Error);
          return false;
        }

        // Cleared so success reports no error.
        OutputParams.ErrorMessage = String.Empty;

        return true;

      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;

    } // RegisterWithAccountBalance

    /// <summary>
    /// Associates cashier movement with currency and operation
    /// </summary>
    /// <param name="Operation"></param>
    /// <param name="InputParams"></param>
    /// <returns></returns>
    private Bralavia.Enums.CASHIER_MOVEMENT GetCashierMovementTournament(GAMING_TABLES_TOURNAMENT_OPERATION Operation, eGamingTablesTournamentCashierMovementInputParameters InputParams)
    {
      // ENROLL picks from the enrollment movement types; every other operation falls to the rebuy
      // types in the else branch.
      if (Operation == GAMING_TABLES_TOURNAMENT_OPERATION.ENROLL)
      {
        switch (InputParams.CurrencyExchangeType)
        {
          case CurrencyExchangeType.CURRENCY:
            return Bralavia.Enums.CASHIER_MOVEMENT.TOURNAMENT_ENROLLMENT;
          case CurrencyExchangeType.TITO:
            return Bralavia.Enums.CASHIER_MOVEMENT.TOURNAMENT_ENROLLMENT_TITO_TICKET;
          case CurrencyExchangeType.CARD:
            return Bralavia.Enums.CASHIER_MOVEMENT.TOURNAMENT_ENROLLMENT_WIN_PLAY_CARD;
          // Chip payments are refined by sub type: chips sale, dealer copy, or plain chips for any
          // other sub type.
          case CurrencyExchangeType.CHIPS:
            {
              if (InputParams.ExchangeResult.SubType == CurrencyExchangeSubType.CHIPS_SALE)
              {
                return Bralavia.Enums.CASHIER_MOVEMENT.TOURNAMENT_ENROLLMENT_GC;
              }
              else if (InputParams.ExchangeResult.SubType == CurrencyExchangeSubType.CHIPS_SALE_DEALER_COPY)
              {
                return Bralavia.Enums.CASHIER_MOVEMENT.TOURNAMENT_ENROLLMENT_GC_DEALER_COPY;
              }
              else
              {
                return Bralavia.Enums.CASHIER_MOVEMENT.TOURNAMENT_ENROLLMENT_CHIPS;
              }
            }
          case CurrencyExchangeType.CHECK:                     
            return Bralavia.Enums.CASHIER_MOVEMENT.TOURNAMENT_ENROLLMENT_CHECK;
          case CurrencyExchangeType.APPLE_PAY:
            return Bralavia.Enums.CASHIER_MOVEMENT.TOURNAMENT_ENROLLMENT_APPLE_PAY;
          default:
            break; 
        }
      }
      else
      {
        // Rebuy movements mirror the enrollment mapping, one movement type per payment method.
        switch (InputParams.CurrencyExchangeType)
        {
          case CurrencyExchangeType.CURRENCY:
            return Bralavia.Enums.CASHIER_MOVEMENT.TOURNAMENT_REBUY;
          case CurrencyExchangeType.TITO:
            return Bralavia.Enums.CASHIER_MOVEMENT.TOURNAMENT_REBUY_TITO_TICKET;
          case CurrencyExchangeType.CARD:
            return Bralavia.Enums.CASHIER_MOVEMENT.TOURNAMENT_REBUY_WIN_PLAY_CARD;
          case CurrencyExchangeType.CHIPS:
            {
              if (InputParams.ExchangeResult.SubType == CurrencyExchangeSubType.CHIPS_SALE)
              {
                return Bralavia.Enums.CASHIER_MOVEMENT.TOURNAMENT_REBUY_GC;
              }
              else if (InputParams.ExchangeResult.SubType == CurrencyExchangeSubType.CHIPS_SALE_DEALER_COPY)
              {
                return Bralavia.Enums.CASHIER_MOVEMENT.TOURNAMENT_REBUY_GC_DEALER_COPY;
              }
              else
              {
                return Bralavia.Enums.CASHIER_MOVEMENT.TOURNAMENT_REBUY_CHIPS;
              }
            }
          case CurrencyExchangeType.CHECK:            
            return Bralavia.Enums.CASHIER_MOVEMENT.TOURNAMENT_REBUY_CHECK;
          case CurrencyExchangeType.APPLE_PAY:
            return Bralavia.Enums.CASHIER_MOVEMENT.TOURNAMENT_REBUY_APPLE_PAY;
          default:
            // An unmapped exchange type leaves the switch and reaches the ArgumentException below;
            // its message names ExchangeResult.InType and the operation.
            break;
        }
      }

      // If not found any option, it throws an exception
      throw new ArgumentException(String.Format(@"Invalid CurrencyExchangeType [{0}] for a Bralavia.Enums.CASHIER_MOVEMENT (Operation: {1})", InputParams.ExchangeResult.InType.ToString(), Operation.ToString()));
    }

    #endregion

  } // GamingTablesTournamentEnrollmentsBusinessLogic
} 
