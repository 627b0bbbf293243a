/*
 * Turns tournament status, prize status and tournament operation enum values into localized texts
 * or resource keys, as stateless static switches. The status methods look the text up through
 * Resource.String and fall back to an UNKNOWN text for any value they do not list. The two
 * operation methods instead throw ArgumentException for operations they do not list.
 * GetCompletedSuccessfullyResourceNameFromOperation returns the key itself and leaves the lookup
 * to the caller.
 */
using System;

namespace WELVOLIA.Common.GamingTablesTournament.Classes
{
  public class GamingTablesTournamentsManageResources
  {
    #region Tournament Status

    /// <summary>
    /// Gets the description of the Tournament Status by the passed Status Id
    /// </summary>
    /// <param name="StatusId"></param>
    /// <returns></returns>
    public static String GetTournamentStatusDescription(Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_STATUS StatusId)
    {
      // The keys do not follow the status names one to one: Pending gives the READY text, Ready
      // gives the INSCRIPTION text, and Aborted shares the STARTED text with InProgress, so
      // changing a key means checking which status actually uses it.
      switch (StatusId)
      {
        case Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_STATUS.Pending:
          return Resource.String("STR_TOURNAMENT_STATUS_READY");

        case Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_STATUS.Ready:
          return Resource.String("STR_TOURNAMENT_STATUS_INSCRIPTION");

        case Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_STATUS.Waiting:
          return Resource.String("STR_TOURNAMENT_STATUS_WAITING");

        case Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_STATUS.Aborted:
        case Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_STATUS.InProgress:
          return Resource.String("STR_TOURNAMENT_STATUS_STARTED");

        case Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_STATUS.Finished:
          return Resource.String("STR_TOURNAMENT_STATUS_FINISHED");

        // Any value not listed, including an integer cast to the enum that matches no member,
        // yields the UNKNOWN text instead of an exception.
        default:
          return Resource.String("STR_TOURNAMENT_STATUS_UNKNOWN");
      }
    } // GetTournamentStatusDescription

    #endregion

    #region Prize Status

    /// <summary>
    /// Gets the description of the Prize Status by the the passed Status Id
    /// </summary>
    /// <param name="StatusId"></param>
    /// <returns></returns>
    public static String GetTournamentPrizeStatusDescription(Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_PRIZE_STATUS StatusId)
    {
      // Returns the same key for every prize status as GetPrizeStatusDescription, but the two
      // switches are separate copies, so a key change made in one is not seen by callers of the
      // other.
      switch (StatusId)
      {
        case Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_PRIZE_STATUS.NotAwarded:
          return Resource.String("STR_TOURNAMENT_PRIZE_STATUS_NOT_AWARDED");

        case Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_PRIZE_STATUS.Awarded:
          return Resource.String("STR_TOURNAMENT_PRIZE_STATUS_AWARDED");

        case Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_PRIZE_STATUS.Paid:
          return Resource.String("STR_TOURNAMENT_PRIZE_STATUS_PAID");

        case Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_PRIZE_STATUS.Expired:
          return Resource.String("STR_TOURNAMENT_PRIZE_STATUS_EXPIRED");

        case Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_PRIZE_STATUS.Cancelled:
          return Resource.String("STR_TOURNAMENT_PRIZE_STATUS_CANCELLED");

        default:
          return Resource.String("STR_TOURNAMENT_PRIZE_STATUS_UNKNOWN");
      }
    } // GetTournamentPrizeStatusDescription
    
    #endregion

    #region Operation Description

    /// <summary>
    /// Gets the generic error message of the operation.
    /// </summary>
    /// <param name="Operation"></param>
    /// <param name="IsUndo"></param>
    /// <returns></returns>
    public static String GetGenericErrorOperationMessage(Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION Operation, Boolean IsUndo)
    {
      // IsUndo picks between the UNDO and the plain variant of each key, independent of whether
      // the operation itself is an undo: PlayerUndoEnroll with IsUndo false returns the plain
      // ENROLL error text.
      switch (Operation)
      {
        case Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION.PlayerEnroll:
          if (IsUndo)
          {
            return Resource.String("STR_GENERIC_ERROR_TOURNAMENT_UNDO_ENROLL");
          }
          else
          {
            return Resource.String("STR_GENERIC_ERROR_TOURNAMENT_ENROLL");
          }

        // All three enroll operations share the same pair of enroll keys, so their error texts
        // cannot be told apart.
        case Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION.PlayerUndoEnroll:
          if (IsUndo)
          {
            return Resource.String("STR_GENERIC_ERROR_TOURNAMENT_UNDO_ENROLL");
          }
          else
          {
            return Resource.String("STR_GENERIC_ERROR_TOURNAMENT_ENROLL");
          }

        case Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION.PlayerUndoEnrollFromEditWindow:
          if (IsUndo)
          {
            return Resource.String("STR_GENERIC_ERROR_TOURNAMENT_UNDO_ENROLL");
          }
          else
          {
            return Resource.String("STR_GENERIC_ERROR_TOURNAMENT_ENROLL");
          }

        case Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION.PlayerRebuy:
          if (IsUndo)
          {
            return Resource.String("STR_GENERIC_ERROR_TOURNAMENT_UNDO_REBUY");
          }
          else
          {
            return Resource.String("STR_GENERIC_ERROR_TOURNAMENT_REBUY");
          }

        // PrizePaymentToPlayer maps to the PRIZE_PAYMENT keys, whereas PrizePayment below maps to
        // the PRIZE_AWARD keys.
        case Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION.PrizePaymentToPlayer:
          if (IsUndo)
          {
            return Resource.String("STR_GENERIC_ERROR_TOURNAMENT_UNDO_PRIZE_PAYMENT");
          }
          else
          {
            return Resource.String("STR_GENERIC_ERROR_TOURNAMENT_PRIZE_PAYMENT");
          }

        case Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION.PrizePayment:
          if (IsUndo)
          {
            return Resource.String("STR_GENERIC_ERROR_TOURNAMENT_UNDO_PRIZE_AWARD");
          }
          else
          {
            return Resource.String("STR_GENERIC_ERROR_TOURNAMENT_PRIZE_AWARD");
          }        

        // Operations without a case here, such as PlayerUndoRebuy, PrizeAwarded, ManualStart and
        // ManualFinish, which the next method does handle, throw instead of getting a fallback
        // text.
        default:
          // The message embeds the enum's ToString, which is the member name for a defined value
          // and the number for an undefined one.
          throw new ArgumentException("GetGenericErrorMessage: Invalid Operation.InType : '" + Operation.ToString() + "'.");
      }
    } // GetGenericErrorOperationMessage

    /// <summary>
    /// Get the Name of resource based on the Operation
    /// </summary>
    /// <param name="Operation"></param>
    /// <returns></returns>
    public static String GetCompletedSuccessfullyResourceNameFromOperation(Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION Operation)
    {
      // Returns the resource key rather than the text, so the caller performs the lookup; both
      // undo-enroll operations share one key.
      switch (Operation)
      {
        case Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION.PlayerEnroll:
          return "STR_TOURNAMENT_PLAYER_ENROLL_SUCCESS";

        case Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION.PlayerUndoEnroll:
        case Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION.PlayerUndoEnrollFromEditWindow:
          return "STR_TOURNAMENT_PLAYER_UNDO_ENROLL_SUCCESS";

        case Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION.PlayerRebuy:
          return "STR_TOURNAMENT_PLAYER_REBUY_SUCCESS";

        case Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION.PlayerUndoRebuy:
          return "STR_TOURNAMENT_PLAYER_UNDO_REBUY_SUCCESS";

        case Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION.PrizeAwarded:
          return "STR_TOURNAMENT_WINNER_ASSIGNMENT";

        case Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION.ManualStart:
          return "STR_TOURNAMENT_MANUAL_START";

        case Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION.ManualFinish:
          return "STR_TOURNAMENT_MANUAL_FINISH";

        // PrizePaymentToPlayer and PrizePayment have no case here and throw, even though
        // GetGenericErrorOperationMessage accepts them, so the two methods handle different sets
        // of operations.
        default:
          throw new ArgumentException("GetCompletedSuccessfullyResourceNameFromOperation: Invalid Operation.Type : '" + Operation.ToString() + "'.");
      }
    } // GetCompletedSuccessfullyResourceNameFromOperation

    /// <summary>
    /// Gets the description of the Prize Status by the the passed Status Id
    /// </summary>
    /// <param name="StatusId"></param>
    /// <returns></returns>
    public static String GetPrizeStatusDescription(Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_PRIZE_STATUS StatusId)
    {
      // Same mapping as GetTournamentPrizeStatusDescription, value for value, including the
      // UNKNOWN fallback for unlisted values.
      switch (StatusId)
      {
        case Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_PRIZE_STATUS.NotAwarded:
          return Resource.String("STR_TOURNAMENT_PRIZE_STATUS_NOT_AWARDED");

        case Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_PRIZE_STATUS.Awarded:
          return Resource.String("STR_TOURNAMENT_PRIZE_STATUS_AWARDED");

        case Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_PRIZE_STATUS.Paid:
          return Resource.String("STR_TOURNAMENT_PRIZE_STATUS_PAID");

        case Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_PRIZE_STATUS.Expired:
          return Resource.String("STR_TOURNAMENT_PRIZE_STATUS_EXPIRED");

        case Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_PRIZE_STATUS.Cancelled:
          return Resource.String("STR_TOURNAMENT_PRIZE_STATUS_CANCELLED");

        default:
          return Resource.String("STR_TOURNAMENT_PRIZE_STATUS_UNKNOWN");
      }
    } // GetPrizeStatusDescription

    #endregion

  } // GamingTablesTournamentsManageResources

} // WELVOLIA.Common.GamingTablesTournament.Classes
