/*
 * Keeps an account's balance buckets and its promotion rows in step during play, and updates
 * play-session records inside a caller's SQL transaction. The in-session methods share one
 * InSessionParameters object as mutable state. They take amounts out of the remaining DeltaPlayed
 * or DeltaWon, or out of DeltaBalanceFoundInSession. They move those amounts into the balance
 * buckets, the per-bucket totals and the AccountPromotion rows. Rows that were played are flagged
 * with PENDING_UPDATE_TOTAL_PLAYS_AND_RE_PLAYED, which PlayRedeemable and UpdatePlayedCount read
 * later, so the play methods must run before them. The session methods change status, record final
 * balances, queue a row for historification, and release an inactive session through a fixed chain
 * of steps that stops at the first failure.
 */
using System; 
using System.Data;
using System.Text;
using System.Data.SqlClient;
using WELVOLIA.Common;
using Log = Bralavia.Logger.Log;

namespace WELVOLIA.CommonA
{
  public static partial class MultiPromos
  {
    #region Methods
    //------------------------------------------------------------------------------
    // PURPOSE : Get the initial balance truncated to the account denomination
    //
    //  PARAMS :
    //      - INPUT: 
    //          - AccountBalance      Balance
    //          - Provider            Provider
    //          - SqlTransaction      Trx
    //
    //      - OUTPUT:
    //          - AccountBalance    BalanceOut
    //
    // RETURNS : Boolean result
    //      
    private static Boolean Trx_GetInitialBalance(WELVOLIA.Common.MultiPromos.AccountBalance Balance, String Provider, SqlTransaction Trx, out WELVOLIA.Common.MultiPromos.AccountBalance BalanceOut)
    {
      Int32 _is_listener_enabled;
      Int32 _account_denomination;
      String _fbm_provider;

      // BalanceOut starts as the input balance, so the caller gets the untruncated balance when
      // truncation does not apply. On a failure it is also still the input, because the new
      // balance is only assigned after all four buckets succeed.
      BalanceOut = Balance;

      try
      {
        Decimal _redeemable;
        Decimal _promo_redeemable;
        Decimal _promo_not_redeemable;
        Decimal _reserved;

        // TryParse leaves 0 when a parameter is missing or not numeric. A missing listener flag or
        // denomination therefore fails the test below and the balance is returned unchanged with
        // true.
        Int32.TryParse(ReadGeneralParams("WS2S", "Listener.Enabled", Trx), out _is_listener_enabled);
        Int32.TryParse(ReadGeneralParams("WS2S", "AccountDenomination", Trx), out _account_denomination);
        _fbm_provider = ReadGeneralParams("FBM", "Provider", Trx);

        // Truncation needs three things: the listener flag must be exactly 1, the FBM provider
        // must equal Provider by case-sensitive string equality, and the denomination must be
        // above 1. A denomination of 0 would divide by zero in Trx_GetAmountWithoutCents, and 1
        // would change nothing.
        if (_is_listener_enabled == 1 && _fbm_provider == Provider && (1 < _account_denomination))
        {
          // The four buckets are truncated one by one with the same denomination. The first
          // failure returns false and throws away the buckets already computed.
          if (!Trx_GetAmountWithoutCents(Balance.Redeemable, Provider, _account_denomination, Trx, out _redeemable))
          {
            return false;
          }
          if (!Trx_GetAmountWithoutCents(Balance.PromoRedeemable, Provider, _account_denomination, Trx, out _promo_redeemable))
          {
            return false;
          }
          if (!Trx_GetAmountWithoutCents(Balance.PromoNotRedeemable, Provider, _account_denomination, Trx, out _promo_not_redeemable))
          {
            return false;
          }
          if (!Trx_GetAmountWithoutCents(Balance.Reserved, Provider, _account_denomination, Trx, out _reserved))
          {
            return false;
          }

          // Only the four amounts are truncated. ModeReserved, the two bucket credits and
          // CustodyProvision are copied over unchanged.
          BalanceOut = new WELVOLIA.Common.MultiPromos.AccountBalance(_redeemable, _promo_redeemable, _promo_not_redeemable
                                                    , _reserved, Balance.ModeReserved, Balance.BucketNRCredit, Balance.BucketRECredit,
                                                      Balance.CustodyProvision);
        }

        return true;
      }
      catch (Exception)
      {

      }

      // Reached only when an exception was caught. BalanceOut then holds whatever it had before
      // the failure.
      return false;
    } //Trx_GetInitialBalance
    
    //------------------------------------------------------------------------------
    // PURPOSE : Truncate an amount to a multiple of the account denomination (in cents)
    //
    //  PARAMS :
    //      - INPUT:
    //            - Decimal           Amount
    //            - String            Provider
    //            - Int32             AccountDenomination
    //            - SqlTransaction    Trx
    //
    //      - OUTPUT:
    //            - Decimal     AmountWithoutCents
    //
    // RETURNS : Boolean result
    //      
    private static Boolean Trx_GetAmountWithoutCents(Decimal Amount
                                                   , String Provider
                                                   , Int32 AccountDenomination
                                                   , SqlTransaction Trx, out Decimal AmountWithoutCents)
    {
      // Preset so that a caught exception still leaves the caller with the original amount.
      AmountWithoutCents = Amount;

      try
      {
        // Works in cents so the denomination is applied to whole cents. For example, 12.37 with
        // denomination 5 gives 1237, then 1237 % 5 = 2, then 1235, which gives 12.35.
        AmountWithoutCents = AmountWithoutCents * 100;
        // Decimal % keeps the sign of the dividend, so a negative amount moves toward zero. For
        // example, -1237 % 5 = -2, giving -1235. A zero denomination throws DivideByZeroException,
        // which is caught and turned into false.
        AmountWithoutCents = AmountWithoutCents - (AmountWithoutCents % AccountDenomination);
        AmountWithoutCents = AmountWithoutCents / 100;

        return true;
      }
      catch (Exception)
      {

      }

      return false;
    }

    #endregion Methods

    //------------------------------------------------------------------------------
    // PURPOSE : The promo not redeemable won, so balance and won are incremented
    //           
    //
    //  PARAMS :
    //      - INPUT: 
    //         - MultiPromos.InSessionParameters
    //         - Boolean SimulateWonLock
    //
    private static void WonPromoNotRedeemable(WELVOLIA.Common.MultiPromos.InSessionParameters Params, Boolean SimulateWonLock)
    {
      Decimal _account_add;
      Decimal _account_available_balance;

      AddLog(String.Format("==> WonPromoNotRedeemable: SimulateWonLock={0}", SimulateWonLock));

      // Rows are visited in table order, so earlier NR1 rows absorb the win before later ones.
      foreach (DataRow _account_promo_row in Params.AccountPromotion.Rows)
      {
        AddLog(String.Format("  AccountPromotion.UniqueId: {0}", _account_promo_row["ACP_UNIQUE_ID"]));
        // Stops once the whole win has been placed. A zero or negative DeltaWon at entry changes
        // nothing.
        if (Params.DeltaWon <= 0)
        {
          AddLog("  - break -> Params.DeltaWon <= 0");
          break;
        }
        if ((ACCOUNT_PROMO_CREDIT_TYPE)_account_promo_row["ACP_CREDIT_TYPE"] != ACCOUNT_PROMO_CREDIT_TYPE.NR1)
        {
          // Only NR1 promotions
          AddLog(String.Format("  - continue -> ACP_CREDIT_TYPE != NR1"));
          continue;
        }

        // A row with a won-lock, or any row when SimulateWonLock is set, takes all of the
        // remaining win. Other rows are capped at the room left below their withhold.
        if (!_account_promo_row.IsNull("ACP_WONLOCK") || SimulateWonLock)
        {
          _account_add = Params.DeltaWon;
        }
        else
        {
          // The room is WITHHOLD minus the smaller of BALANCE and WITHHOLD. For example, WITHHOLD
          // 50 and BALANCE 30 give 20 of room, so a DeltaWon of 40 adds 20 here and leaves 20 for
          // later rows. A balance at or above the withhold gives 0 room.
          _account_available_balance = ((Decimal)_account_promo_row["ACP_WITHHOLD"] - Math.Min((Decimal)_account_promo_row["ACP_BALANCE"], (Decimal)_account_promo_row["ACP_WITHHOLD"]));
          _account_add = Math.Min(_account_available_balance, Params.DeltaWon);
        }

        // Rows with no room are skipped and keep the remaining win for the next row.
        if (_account_add <= 0)
        {
          AddLog(String.Format("  - continue -> Promo.DeltaWon <= 0"));
          continue;
        }

        _account_promo_row["ACP_BALANCE"] = (Decimal)_account_promo_row["ACP_BALANCE"] + _account_add;
        _account_promo_row["ACP_WON"] = (Decimal)_account_promo_row["ACP_WON"] + _account_add;

        AddLog(String.Format("  - ACP_BALANCE:            {0}", _account_promo_row["ACP_BALANCE"]));
        AddLog(String.Format("  - ACP_WON:                {0}", _account_promo_row["ACP_WON"]));

        // Moves the amount from the unplaced win into the NR total and the aggregate
        // PromoNotRedeemable bucket. Whatever DeltaWon is left stays for the caller, for example
        // for WonRedeemable.
        Params.DeltaWon -= _account_add;
        Params.DeltaWonNr += _account_add;
        Params.Balance.PromoNotRedeemable += _account_add;
        AddLog("---");
      }

      AddLog("===");
    } // WonPromoNotRedeemable

    //------------------------------------------------------------------------------
    // PURPOSE : Write a message to the log
    //           
    //
    //  PARAMS :
    //      - INPUT: 
    //         - String Message
    //
    private static void AddLog(String Message)
    {
      // All step tracing in these methods goes through this as message-type log entries.
      Misc.WriteLog(Message, Log.Type.Message);
    } // AddLog

    //------------------------------------------------------------------------------
    // PURPOSE : The 'RE' bucket won, so balance and won are incrementes
    //           
    //
    //  PARAMS :
    //      - INPUT: 
    //         - MultiPromos.InSessionParameters
    //
    private static void WonRedeemable(WELVOLIA.Common.MultiPromos.InSessionParameters Params)
    {
      Decimal _add;

      AddLog("==> WonRedeemable");

      // Nothing to credit, so all counters are left untouched.
      if (Params.DeltaWon <= 0)
      {
        AddLog(String.Format("  - break -> Params.DeltaWon <= 0"));

        return;
      }

      // The whole remaining win goes to the Redeemable bucket and to DeltaWonRe, and DeltaWon
      // drops to exactly 0.
      _add = Params.DeltaWon;
      Params.Balance.Redeemable += _add;
      Params.DeltaWonRe += _add;
      Params.DeltaWon -= _add;

      AddLog("===");
    } // WonRedeemable

    //------------------------------------------------------------------------------
    // PURPOSE : Play from the 'PNR' bucket each NR promo 
    //           
    //
    //  PARAMS :
    //      - INPUT: 
    //         - ACCOUNT_PROMO_CREDIT_TYPE    CreditType
    //         - MultiPromos.InSessionParameters
    //
    private static void PlayPromoNotRedeemableBalance(ACCOUNT_PROMO_CREDIT_TYPE CreditType, WELVOLIA.Common.MultiPromos.InSessionParameters Params)
    {
      Decimal _play;

      AddLog(String.Format("==> PlayPromoNotRedeemableBalance: Only promos with CreditType={0}", CreditType));
      // Spends the remaining bet over the rows of the given credit type in table order. Each row
      // pays from its own balance.
      foreach (DataRow _account_promo_row in Params.AccountPromotion.Rows)
      {
        AddLog(String.Format("  AccountPromotion.UniqueId: {0}", _account_promo_row["ACP_UNIQUE_ID"]));

        // Stops once the bet is fully covered. Any leftover DeltaPlayed stays for the next play
        // method.
        if (Params.DeltaPlayed <= 0)
        {
          AddLog(String.Format("  - break -> Params.DeltaPlayed <= 0"));
          break;
        }

        if ((ACCOUNT_PROMO_CREDIT_TYPE)_account_promo_row["ACP_CREDIT_TYPE"] != CreditType)
        {
          AddLog(String.Format("  - continue -> differs CreditType"));
          continue;
        }

        // DeltaPlayed is the current user bet / total of user bet

        // Balance to play in this promotion
        _play = Math.Min((Decimal)_account_promo_row["ACP_BALANCE"], Params.DeltaPlayed);
        // Ensure NRpromo balance wont be overflow
        _play = Math.Min(_play, Params.Balance.PromoNotRedeemable);

        // The amount is the smallest of three values: the row balance, the remaining bet and the
        // aggregate PromoNotRedeemable bucket. For example, a row balance of 30, DeltaPlayed of 50
        // and a bucket of 25 give 25, so the bucket cannot go below zero.
        if (_play <= 0)
        {
          AddLog(String.Format("  - continue -> _promo_delta_played <= 0"));
          continue;
        }

        // Update promotion
        _account_promo_row["ACP_BALANCE"] = (Decimal)_account_promo_row["ACP_BALANCE"] - _play;
        _account_promo_row["ACP_PLAYED"] = (Decimal)_account_promo_row["ACP_PLAYED"] + _play;
        if (_play > 0)
        {
          // The flag tells PlayRedeemable to add the redeemable play to this row, and
          // UpdatePlayedCount to add the play count to it.
          _account_promo_row["PENDING_UPDATE_TOTAL_PLAYS_AND_RE_PLAYED"] = true;
        }

        // The weighted total changes only on rows whose lock is enabled.
        CalculateWithWeightOnPromotionsWithLock(_account_promo_row, Params.TerminalId, "ACP_TOTAL_PLAYED_WEIGHTED", _play);

        AddLog(String.Format("  - ACP_BALANCE:                {0}", _account_promo_row["ACP_BALANCE"]));
        AddLog(String.Format("  - ACP_PLAYED:                 {0}", _account_promo_row["ACP_PLAYED"]));
        AddLog(String.Format("  - ACP_TOTAL_PLAYED_WEIGHTED:  {0}", _account_promo_row["ACP_TOTAL_PLAYED_WEIGHTED"]));

        // The three counters move together: the NR play total goes up and both the remaining bet
        // and the NR bucket go down by the same amount.
        Params.DeltaPlayedNr += _play;
        Params.DeltaPlayed -= _play;
        Params.Balance.PromoNotRedeemable -= _play;

        AddLog(String.Format("  - Params.DeltaPlayedNr:               {0}", Params.DeltaPlayedNr));
        AddLog(String.Format("  - Params.DeltaPlayed:                 {0}", Params.DeltaPlayed));
        AddLog(String.Format("  - Params.Balance.PromoNotRedeemable:  {0}", Params.Balance.PromoNotRedeemable));
        AddLog("---");
      }

      AddLog("===");
    } // PlayPromoNotRedeemableBalance

    //------------------------------------------------------------------------------
    // PURPOSE : Calculate ACP_TOTAL_PLAYED_WEIGHTED As Total played * weight
    #region CalculateWithWeightOnPromotionsWithLock
    /// <summary>
    /// Calculate ACP_TOTAL_PLAYED_WEIGHTED As Total played * weight
    /// </summary>
    /// <param name="Promo">The Promotion to work on it</param>
    /// <param name="TerminalId">Id of the Terminal</param>
    /// <param name="ColumnName">The column to add the played amount to</param>
    /// <param name="Played">To process</param>
    private static void CalculateWithWeightOnPromotionsWithLock(DataRow Promo, Int64 TerminalId
                                                              , String ColumnName
                                                              , Decimal Played)
    {
      bool _is_lock_enabled;
      int _weights_id;

      // A null or non-positive ACP_LOCK_ENABLED means no lock. The cast requires the column to
      // hold an Int32.
      _is_lock_enabled = !Promo.IsNull("ACP_LOCK_ENABLED") && (int)Promo["ACP_LOCK_ENABLED"] > 0;
      // A null weights id becomes 0, which means no weight is applied.
      _weights_id = Promo.IsNull("ACP_WEIGHTS_ID") ? 0 : (int)Promo["ACP_WEIGHTS_ID"];

      AddLog("  * Calculate Weight *");
      AddLog(String.Format("  *  - LockEnabled={0}", _is_lock_enabled.ToString()));

      // With the lock disabled the target column is not written at all.
      if (_is_lock_enabled)
      {
        decimal _played_with_weight;

        // Defaults to the unweighted amount, which is used when no weights id is set.
        _played_with_weight = Played;
        AddLog(String.Format("  *  - WeightId={0}", _weights_id));

        // Apply Weight
        if (_weights_id > 0)
        {
          Decimal _weight;

          // The weight comes from a MachineWeight built from this terminal and the row's weights
          // id. For example, Played 10 with a weight of 1.5 adds 15.
          _weight = new MachineWeight(TerminalId, _weights_id).Weight;
          // After this, the weighted amount is added to ColumnName. A null value in the column
          // counts as 0.
          _played_with_weight = Played * _weight;

          AddLog(String.Format("  *  - Played={0} --> PlayedWithWeight={1}", Played, _played_with_weight));
        }

        // Add the Played
        UpdatePromotionColumnDecimal(Promo, ColumnName, _played_with_weight);
      }
    } // CalculateWithWeightOnPromotionsWithLock
    #endregion

    //------------------------------------------------------------------------------
    // PURPOSE : Play from the 'PNR' bucket each NR promo 
    //           
    //
    //  PARAMS :
    //      - INPUT: 
    //         - ACCOUNT_PROMO_CREDIT_TYPE    CreditType
    //         - MultiPromos.InSessionParameters
    //
    private static void SpentRemainingInSessionPromoNR(ACCOUNT_PROMO_CREDIT_TYPE CreditType, WELVOLIA.Common.MultiPromos.InSessionParameters Params)
    {
      Decimal _delta;

      AddLog(String.Format("==> SpentRemainingInSessionPromoNR: Only promos with CreditType={0}", CreditType));

      // Spends the promo-NR amount found in the session over the matching rows in table order. It
      // changes only DeltaBalanceFoundInSession, not DeltaPlayed or the Balance buckets.
      foreach (DataRow _account_promo_row in Params.AccountPromotion.Rows)
      {
        AddLog(String.Format("  AccountPromotion.UniqueId: {0}", _account_promo_row["ACP_UNIQUE_ID"]));

        if (Params.DeltaBalanceFoundInSession.PromoNotRedeemable <= 0)
        {
          AddLog(String.Format("  - break -> Params.PromoRedeemable <= 0"));
          break;
        }

        if ((ACCOUNT_PROMO_CREDIT_TYPE)_account_promo_row["ACP_CREDIT_TYPE"] != CreditType)
        {
          AddLog(String.Format("  - continue -> differs CreditType"));
          continue;
        }

        // Each row gives at most its own balance. For example, a row balance of 10 with 25
        // remaining takes 10 and leaves 15 for the next matching row.
        _delta = Math.Min((Decimal)_account_promo_row["ACP_BALANCE"], Params.DeltaBalanceFoundInSession.PromoNotRedeemable);

        if (_delta <= 0)
        {
          AddLog(String.Format("  - continue -> _promo_delta <= 0"));
          continue;
        }

        _account_promo_row["ACP_BALANCE"] = (Decimal)_account_promo_row["ACP_BALANCE"] - _delta;
        _account_promo_row["ACP_PLAYED"] = (Decimal)_account_promo_row["ACP_PLAYED"] + _delta;

        if (_delta > 0)
        {
          // The row is flagged like the play methods flag theirs, so the later count and
          // redeemable-played updates include it.
          _account_promo_row["PENDING_UPDATE_TOTAL_PLAYS_AND_RE_PLAYED"] = true;
        }
        CalculateWithWeightOnPromotionsWithLock(_account_promo_row, Params.TerminalId, "ACP_TOTAL_PLAYED_WEIGHTED", _delta);

        AddLog(String.Format("  - ACP_BALANCE:  {0}", _account_promo_row["ACP_BALANCE"]));
        AddLog(String.Format("  - ACP_PLAYED:   {0}", _account_promo_row["ACP_PLAYED"]));

        // Once this reaches zero, the check at the top of the loop ends the walk.
        Params.DeltaBalanceFoundInSession.PromoNotRedeemable -= _delta;

        AddLog("---");
      }

      AddLog("===");
    } // SpentRemainingInSessionPromoNR

    //------------------------------------------------------------------------------
    // PURPOSE : Play from the 'PRE' bucket each RE promo 
    //           
    //
    //  PARAMS :
    //      - INPUT: 
    //         - ACCOUNT_PROMO_CREDIT_TYPE    CreditType
    //         - MultiPromos.InSessionParameters
    //
    private static void SpentRemainingInSessionPromoRE(ACCOUNT_PROMO_CREDIT_TYPE CreditType, WELVOLIA.Common.MultiPromos.InSessionParameters Params)
    {
      Decimal _delta;

      AddLog(String.Format("==> SpentRemainingInSessionPromoRE: Only promos with CreditType={0}", CreditType));

      // Works like SpentRemainingInSessionPromoNR, but draws on the found promo-RE amount.
      foreach (DataRow _account_promo_row in Params.AccountPromotion.Rows)
      {
        AddLog(String.Format("  AccountPromotion.UniqueId: {0}", _account_promo_row["ACP_UNIQUE_ID"]));

        if (Params.DeltaBalanceFoundInSession.PromoRedeemable <= 0)
        {
          AddLog(String.Format("  - break -> Params.PromoRedeemable <= 0"));
          break;
        }

        if ((ACCOUNT_PROMO_CREDIT_TYPE)_account_promo_row["ACP_CREDIT_TYPE"] != CreditType)
        {
          AddLog(String.Format("  - continue -> differs CreditType"));
          continue;
        }

        // For example, a row balance of 12 with 8 remaining takes 8, which ends the loop on the
        // next row.
        _delta = Math.Min((Decimal)_account_promo_row["ACP_BALANCE"], Params.DeltaBalanceFoundInSession.PromoRedeemable);

        if (_delta <= 0)
        {
          AddLog(String.Format("  - continue -> DeltaPromoRE <= 0"));
          continue;
        }

        _account_promo_row["ACP_BALANCE"] = (Decimal)_account_promo_row["ACP_BALANCE"] - _delta;
        _account_promo_row["ACP_PLAYED"] = (Decimal)_account_promo_row["ACP_PLAYED"] + _delta;

        // Unlike the NR variant, the amount is also added to ACP_REDEEMABLE_PLAYED, where a null
        // value counts as 0.
        UpdatePromotionColumnDecimal(_account_promo_row, "ACP_REDEEMABLE_PLAYED", _delta);

        if (_delta > 0)
        {
          _account_promo_row["PENDING_UPDATE_TOTAL_PLAYS_AND_RE_PLAYED"] = true;
        }
        CalculateWithWeightOnPromotionsWithLock(_account_promo_row, Params.TerminalId, "ACP_TOTAL_PLAYED_WEIGHTED", _delta);

        AddLog(String.Format("  - ACP_BALANCE:  {0}", _account_promo_row["ACP_BALANCE"]));
        AddLog(String.Format("  - ACP_PLAYED:   {0}", _account_promo_row["ACP_PLAYED"]));

        // The remaining found amount shrinks by the part this row absorbed.
        Params.DeltaBalanceFoundInSession.PromoRedeemable -= _delta;

        AddLog("---");
      }

      AddLog("===");
    }//SpentRemainingInSessionPromoRE

    //------------------------------------------------------------------------------
    // PURPOSE : Play from the 'PNR' bucket each 
    //           "Prize only awarded by the win" promo when lose
    //
    //  PARAMS :
    //      - INPUT: 
    //         - ACCOUNT_PROMO_CREDIT_TYPE    CreditType
    //         - MultiPromos.InSessionParameters
    //
    private static void PlayPromoPrizeOnly(ACCOUNT_PROMO_CREDIT_TYPE CreditType, WELVOLIA.Common.MultiPromos.InSessionParameters Params)
    {
      Decimal _delta;
      Decimal _max_play_in_promo;

      AddLog(String.Format("==> PlayPromoPrizeOnly: Only promos with CreditType={0}", CreditType));

      foreach (DataRow _account_promo_row in Params.AccountPromotion.Rows)
      {
        AddLog(String.Format("  AccountPromotion.UniqueId : {0}", _account_promo_row["ACP_UNIQUE_ID"]));

        if (Params.DeltaPlayed <= 0)
        {
          AddLog(String.Format("  - break -> Params.DeltaPlayed <= 0"));
          break;
        }

        if ((ACCOUNT_PROMO_CREDIT_TYPE)_account_promo_row["ACP_CREDIT_TYPE"] != CreditType)
        {
          AddLog(String.Format("  - continue -> differs CreditType"));
          continue;
        }

        // Only rows with a won-lock take part in this play path.
        if (_account_promo_row.IsNull("ACP_WONLOCK"))
        {
          AddLog(String.Format("  - continue -> ACP_WONLOCK is Null"));
          continue;
        }

        // Only the part of the balance above the withhold can be played. A balance at or below the
        // withhold gives 0, and the row is skipped.
        _max_play_in_promo = Math.Max(0, (Decimal)_account_promo_row["ACP_BALANCE"] - (Decimal)_account_promo_row["ACP_WITHHOLD"]);

        // DeltaPlayed is the current user bet / total of user bet

        // Balance to play in this promotion
        _delta = Math.Min(Params.DeltaPlayed, _max_play_in_promo);
        // Ensure NRpromo balance wont be overflow
        _delta = Math.Min(Params.Balance.PromoNotRedeemable, _delta);

        // The amount is the smallest of the remaining bet, the room above the withhold and the NR
        // bucket. For example, a balance of 80 and a withhold of 50 give 30; with DeltaPlayed 40
        // and a bucket of 100 the row plays 30.
        if (_delta <= 0)
        {
          AddLog(String.Format("  - continue -> Promo.DeltaPlayed <= 0"));
          continue;
        }

        // Update promotion
        _account_promo_row["ACP_BALANCE"] = (Decimal)_account_promo_row["ACP_BALANCE"] - _delta;
        _account_promo_row["ACP_PLAYED"] = (Decimal)_account_promo_row["ACP_PLAYED"] + _delta;
        if (_delta > 0)
        {
          _account_promo_row["PENDING_UPDATE_TOTAL_PLAYS_AND_RE_PLAYED"] = true;
        }

        CalculateWithWeightOnPromotionsWithLock(_account_promo_row, Params.TerminalId, "ACP_TOTAL_PLAYED_WEIGHTED", _delta);

        // The counters move the same way as in PlayPromoNotRedeemableBalance, so the NR total and
        // the bucket stay in step.
        Params.DeltaPlayedNr += _delta;
        Params.DeltaPlayed -= _delta;
        Params.Balance.PromoNotRedeemable -= _delta;

        AddLog(String.Format("  - ACP_BALANCE:                        {0}", _account_promo_row["ACP_BALANCE"]));
        AddLog(String.Format("  - ACP_PLAYED:                         {0}", _account_promo_row["ACP_PLAYED"]));
        AddLog(String.Format("  - Params.DeltaPlayedNr:               {0}", Params.DeltaPlayedNr));
        AddLog(String.Format("  - Params.DeltaPlayed:                 {0}", Params.DeltaPlayed));
        AddLog(String.Format("  - Params.Balance.PromoNotRedeemable:  {0}", Params.Balance.PromoNotRedeemable));
        AddLog("---");
      }

      AddLog("===");
    }//PlayPromoPrizeOnly

    //------------------------------------------------------------------------------
    // PURPOSE : Update Decimal Promotion Column 
    //           
    //
    //  PARAMS :
    //      - INPUT: 
    //          - DataRow
    //          - ColumnName
    //          - Delta
    //
    private static void UpdatePromotionColumnDecimal(DataRow Row, String ColumnName, Decimal Delta)
    {
      // A null column is treated as 0, so the first delta becomes the stored value.
      Row[ColumnName] = Row.IsNull(ColumnName) ? Delta : ((Decimal)Row[ColumnName] + Delta);
    }//UpdatePromotionColumnDecimal

    //------------------------------------------------------------------------------
    // PURPOSE : Update Int Promotion Column 
    //           
    //
    //  PARAMS :
    //      - INPUT: 
    //          - DataRow
    //          - ColumnName
    //          - Delta
    //
    private static void UpdatePromotionColumnInt(DataRow Row, String ColumnName, Decimal Delta)
    {
      // The stored value is read as Int32 and the decimal delta is added to it. A null column
      // takes the delta as it is.
      Row[ColumnName] = Row.IsNull(ColumnName) ? Delta : ((Int32)Row[ColumnName] + Delta);
    }//UpdatePromotionColumnInt


    private static void PlayRedeemable(WELVOLIA.Common.MultiPromos.InSessionParameters Params)
    {
      Decimal _delta;
      Decimal _delta_re;
      Decimal _promo_delta;

      AddLog("==> PlayRedeemable");

      // Play 'PromoRE' (bucket)
      _delta = Math.Min(Params.Balance.PromoRedeemable, Params.DeltaPlayed);

      if (_delta > 0)
      {
        AddLog(String.Format("--> Params.DeltaPlayedRe > 0 ({0}). Added DeltaPlayedRe:", _delta));

        Params.Balance.PromoRedeemable -= _delta;
        Params.DeltaPlayedRe += _delta;
        Params.DeltaPlayed -= _delta;

        AddLog(String.Format("  - Params.Balance.PromoRedeemable: {0}", Params.Balance.PromoRedeemable));
        AddLog(String.Format("  - Params.DeltaPlayedRe:           {0}", Params.DeltaPlayedRe));
        AddLog(String.Format("  - Params.DeltaPlayed:             {0}", Params.DeltaPlayed));
      }

      // Play 'MainRE' (bucket)
      _delta_re = Math.Min(Params.Balance.Redeemable, Params.DeltaPlayed);

      if (_delta_re > 0)
      {
        AddLog(String.Format("--> Promo.DeltaPlayedRe > 0 ({0}). Added DeltaPlayedRe:", _delta_re));

        Params.Balance.Redeemable -= _delta_re;
        Params.DeltaPlayedRe += _delta_re;
        Params.DeltaPlayed -= _delta_re;

        AddLog(String.Format("  - Params.Balance.Redeemable:  {0}", Params.Balance.Redeemable));
        AddLog(String.Format("  - Params.DeltaPlayedRe:       {0}", Params.DeltaPlayedRe));
        AddLog(String.Format("  - Params.DeltaPlayed:         {0}", Params.DeltaPlayed));
      }

      // The total taken from both redeemable buckets. This one figure is added to every flagged
      // row below.
      _promo_delta = _delta + _delta_re;

      foreach (DataRow _account_promo_row in Params.AccountPromotion.Rows)
      {
        // Rows with a positive won-lock are flagged whenever any redeemable amount was played,
        // even if no NR play touched them.
        if (_promo_delta > 0 && !_account_promo_row.IsNull("ACP_WONLOCK") && (Decimal)_account_promo_row["ACP_WONLOCK"] > 0)
        {
          _account_promo_row["PENDING_UPDATE_TOTAL_PLAYS_AND_RE_PLAYED"] = true;
        }

        // Each flagged row, including rows flagged earlier by the NR play methods, receives the
        // full redeemable total. The flag is not cleared here, so UpdatePlayedCount still sees it.
        if (!_account_promo_row.IsNull("PENDING_UPDATE_TOTAL_PLAYS_AND_RE_PLAYED")
             && (Boolean)_account_promo_row["PENDING_UPDATE_TOTAL_PLAYS_AND_RE_PLAYED"])
        {
          AddLog(String.Format("  AccountPromotion.UniqueId: {0}", _account_promo_row["ACP_UNIQUE_ID"]));

          UpdatePromotionColumnDecimal(_account_promo_row, "ACP_REDEEMABLE_PLAYED", _promo_delta);
          CalculateWithWeightOnPromotionsWithLock(_account_promo_row, Params.TerminalId, "ACP_TOTAL_PLAYED_WEIGHTED", _promo_delta);

          AddLog(String.Format("  - ACP_REDEEMABLE_PLAYED:      {0}", _account_promo_row["ACP_REDEEMABLE_PLAYED"]));
          AddLog(String.Format("  - ACP_TOTAL_PLAYED_WEIGHTED:  {0}", _account_promo_row["ACP_TOTAL_PLAYED_WEIGHTED"]));
          AddLog("---");
        }
      }

      AddLog("===");
    } // PlayRedeemable
    
    /// <summary>
    /// Update the total played count (ACP_TOTAL_PLAYS)
    /// </summary>
    /// <param name="Params"></param>
    private static void UpdatePlayedCount(WELVOLIA.Common.MultiPromos.InSessionParameters Params)
    {
      AddLog("==> UpdatePlayedCount");

      // Adds the pending game count to every row flagged by the play methods in this pass.
      foreach (DataRow _account_promo_row in Params.AccountPromotion.Rows)
      {
        if (!_account_promo_row.IsNull("PENDING_UPDATE_TOTAL_PLAYS_AND_RE_PLAYED")
            && (Boolean)_account_promo_row["PENDING_UPDATE_TOTAL_PLAYS_AND_RE_PLAYED"])
        {
          // Only increment the number of played games
          UpdatePromotionColumnInt(_account_promo_row, "ACP_TOTAL_PLAYS", Params.DeltaPlayedCount);
          AddLog(String.Format("  AccountPromotion.UniqueId: {0}", _account_promo_row["ACP_UNIQUE_ID"]));
          AddLog(String.Format("  - ACP_TOTAL_PLAYS: {0}", _account_promo_row["ACP_TOTAL_PLAYS"]));
          AddLog("---");
        }
      }

      // Reset so the same games are not counted again on a later call.
      Params.DeltaPlayedCount = 0;

      AddLog("===");
    }//UpdatePlayedCount

    /// <summary>
    /// Update the lock percentage (ACP_LOCK_PERCENTAGE)
    /// </summary>
    /// <param name="Params"></param>
    private static void UpdateLockPercentage(WELVOLIA.Common.MultiPromos.InSessionParameters Params)
    {
      AddLog("==> UpdateLockPercentage");

      foreach (DataRow _account_promo_row in Params.AccountPromotion.Rows)
      {
        // A DBNull lock flag counts as false. Rows without a lock
        // are left as they are.
        if (!_account_promo_row.IsNull("ACP_LOCK_ENABLED") && Convert.ToBoolean(_account_promo_row["ACP_LOCK_ENABLED"]))
        {
          decimal _average_bet;

          _average_bet = 0;

          // The average bet is (ACP_REDEEMABLE_PLAYED + ACP_PLAYED) / ACP_TOTAL_PLAYS. For
          // example, 40 + 60 over 20 plays gives 5. With no plays the average stays 0, which
          // avoids dividing by zero.
          if (Convert.ToInt32(_account_promo_row["ACP_TOTAL_PLAYS"]) > 0)
          {
            _average_bet = (Convert.ToDecimal(_account_promo_row["ACP_REDEEMABLE_PLAYED"])
                           + Convert.ToDecimal(_account_promo_row["ACP_PLAYED"])) /
                           Convert.ToInt32(_account_promo_row["ACP_TOTAL_PLAYS"]);
          }

          // The new percentage comes from an AccountPromotionLock for this row's unique id, fed
          // with the row's balance, play count, weighted total and average bet.
          _account_promo_row["ACP_LOCK_PERCENTAGE"] =
            GetLockPercentage(
              Convert.ToInt64(_account_promo_row["ACP_UNIQUE_ID"]),
              Convert.ToDecimal(_account_promo_row["ACP_BALANCE"]),
              Convert.ToInt32(_account_promo_row["ACP_TOTAL_PLAYS"]),
              Convert.ToDecimal(_account_promo_row["ACP_TOTAL_PLAYED_WEIGHTED"]),
               _average_bet);
          AddLog(String.Format("  AccountPromotion.UniqueId: {0}", _account_promo_row["ACP_UNIQUE_ID"]));
          AddLog(String.Format("  - ACP_LOCK_PERCENTAGE: {0}", _account_promo_row["ACP_LOCK_PERCENTAGE"]));
          AddLog("---");
        }
      }

      // This also clears DeltaPlayedCount. If UpdatePlayedCount ran after this method, it would
      // add 0 plays.
      Params.DeltaPlayedCount = 0;

      AddLog("===");
    }//UpdateLockPercentage

    /// <summary>
    /// The decimal amounts are cast to Currency for AccountPromotionLock. Its result is returned
    /// unchanged.
    /// </summary>
    private static decimal GetLockPercentage(long UniqueId
                                       , decimal Balance
                                       , int TotalPlays
                                       , decimal TotalPlayedWeighted
                                       , decimal AverageBet)
    {
      decimal _new_lock_percentage;
      AccountPromotionLock _lock;

      _lock = new AccountPromotionLock(UniqueId);

      _new_lock_percentage = _lock.SetAndCalculateLockPercentage((Currency)Balance, TotalPlays, (Currency)TotalPlayedWeighted, (Currency)AverageBet);

      return _new_lock_percentage;
    }


    #region TITOMethods
    private static bool Trx_PlaySessionChangeStatus(PlaySessionStatus DesiredStatus, Int64 PlaySessionId, out PlaySessionStatus OldStatus, out PlaySessionStatus NewStatus,
    out TimeSpan PlayTimeSpan, SqlTransaction Trx)
    {
      // The outputs get defaults first, so every return path leaves them defined. The span stays
      // zero unless an end time is read.
      OldStatus = PlaySessionStatus.Opened;
      NewStatus = PlaySessionStatus.Opened;
      DateTime _date_start;
      DateTime _date_end;
      _date_start = new DateTime();
      _date_end = new DateTime();
      PlayTimeSpan = new TimeSpan();

      try
      {
        // The stored procedure runs on the caller's connection and transaction and returns one row
        // describing the change.
        using (SqlCommand _cmd = new SqlCommand("SP_PlaySessionChangeStatus", Trx.Connection, Trx))
        {
          _cmd.CommandType = CommandType.StoredProcedure;
          _cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = PlaySessionId;
          _cmd.Parameters.Add("@pNewStatus", SqlDbType.Int).Value = DesiredStatus;

          using (SqlDataReader _sql_reader = _cmd.ExecuteReader())
          {
            // No row back means the status was not changed, which is logged as a warning.
            if (!_sql_reader.Read())
            {
              Log.Warning("Trx_PlaySessionChangeStatus: Status not changed. Desired: " + DesiredStatus + ", PlaySessionId: " + PlaySessionId);

              return false;
            }

            // The columns are read in a fixed order: old status, new status, start time, and an
            // end time that may be null.
            OldStatus = (PlaySessionStatus)_sql_reader.GetInt32(0);
            NewStatus = (PlaySessionStatus)_sql_reader.GetInt32(1);
            _date_start = _sql_reader.GetDateTime(2);

            // The span is computed only when an end time exists. For example, an end 90 minutes
            // after the start gives 90 minutes.
            if (!_sql_reader.IsDBNull(3))
            {
              _date_end = _sql_reader.GetDateTime(3);
              PlayTimeSpan = _date_end.Subtract(_date_start);
            }

            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        // On an exception the outputs may already hold the values read before the failure.
        Log.Error("Trx_PlaySessionChangeStatus: Status not changed. Desired: " + DesiredStatus + ", PlaySessionId: " + PlaySessionId);
        Log.Exception(_ex);
      }

      return false;
    }

    public static bool Trx_InsertPlaySessionToTheoWinHistorification(Int64 PlaySessionId, Int64 AccountID, SqlTransaction Trx, 
      Int32 PlaySessionType)
    {
      String _str_sql_insert;

      // The theoretical-win columns are inserted as NULL, and the finished time is the database
      // server's GETDATE.
      _str_sql_insert = "";
      _str_sql_insert += "INSERT INTO PLAY_SESSIONS_THEO_WIN_TO_HISTORIFY ";
      _str_sql_insert += "  (PSTH_PLAY_SESSION_ID, ";
      _str_sql_insert += "   PSTH_THEO_WIN_EGM, ";
      _str_sql_insert += "   PSTH_THEO_WIN_GT, ";
      _str_sql_insert += "   PSTH_PATRON_ID, ";
      _str_sql_insert += "   PSTH_FINISHED_DATETIME, ";
      _str_sql_insert += "   PSTH_PLAY_SESSION_TYPE) ";
      _str_sql_insert += "                                VALUES ";
      _str_sql_insert += "		(@pPlaySessionID, ";
      _str_sql_insert += "    NULL, ";
      _str_sql_insert += "    NULL, ";
      _str_sql_insert += "    @pAccountID, ";
      _str_sql_insert += "    GETDATE(), ";
      _str_sql_insert += "    @pPlaySessionType) ";

      // Nothing is caught here, so a failed insert throws to the caller. A normal return is always
      // true.
      using (SqlCommand _insert = new SqlCommand(_str_sql_insert, Trx.Connection, Trx))
      {
        _insert.Parameters.Add("@pPlaySessionID", SqlDbType.BigInt).Value = PlaySessionId;
        _insert.Parameters.Add("@pAccountID", SqlDbType.BigInt).Value = AccountID;
        _insert.Parameters.Add("@pPlaySessionType", SqlDbType.Int).Value = PlaySessionType;

        _insert.ExecuteNonQuery();
      }

      return true;
    }

    public static Boolean Trx_PlaySessionSetFinalBalance(Int64 PlaySessionId,
                                                         Decimal EfectiveFinalBalance,
                                                         Decimal ReportedFinalBalance,
                                                         Boolean BalanceMismatch,
                                                         MovementType MovementType,
                                                         SqlTransaction Trx)
    {
      // Negative balances are stored as 0.
      EfectiveFinalBalance = Math.Max(0, EfectiveFinalBalance);
      ReportedFinalBalance = Math.Max(0, ReportedFinalBalance);

      String _str_sql;

      _str_sql = " UPDATE   PLAY_SESSIONS";
      // The reported balance overwrites the mismatch column only when BalanceMismatch is true.
      // Otherwise the old value stays.
      _str_sql += "   SET   PS_REPORTED_BALANCE_MISMATCH = CASE WHEN (@pBalanceMismatch = 1) THEN @pReportedBalance ELSE PS_REPORTED_BALANCE_MISMATCH END ";
      _str_sql += "       , PS_FINAL_BALANCE             = @pFinalBalance ";
      _str_sql += "       , PS_BALANCE_MISMATCH          = @pBalanceMismatch ";
      _str_sql += " WHERE   PS_PLAY_SESSION_ID           = @pPlaySessionID ";

      // Logout needs to be able to end an Abandoned session 
      if (MovementType == MovementType.PlaySessionEndByLogout)
      {
        // A logout may also close a session that is already Abandoned. Every other movement type
        // needs the session to be Opened.
        _str_sql += "   AND   PS_STATUS                    IN ( @pStatusOpened, @pStatusAbandoned ) ";
      }
      else
      {
        _str_sql += "   AND   PS_STATUS                    = @pStatusOpened ";
      }

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_str_sql, Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pPlaySessionID", SqlDbType.BigInt).Value = PlaySessionId;
          _sql_cmd.Parameters.Add("@pFinalBalance", SqlDbType.Money).Value = EfectiveFinalBalance;
          _sql_cmd.Parameters.Add("@pReportedBalance", SqlDbType.Money).Value = ReportedFinalBalance;
          _sql_cmd.Parameters.Add("@pBalanceMismatch", SqlDbType.Bit).Value = BalanceMismatch;
          _sql_cmd.Parameters.Add("@pStatusOpened", SqlDbType.Int).Value = (Int32)PlaySessionStatus.Opened;
          _sql_cmd.Parameters.Add("@pStatusAbandoned", SqlDbType.Int).Value = (Int32)PlaySessionStatus.Abandoned;

          // Returns true only when exactly one row changed. A wrong id or a session in another
          // status gives false.
          return _sql_cmd.ExecuteNonQuery() == 1;
        }
      }
      catch { }

      // Any exception is swallowed and reported as false.
      return false;
    }

    private static Boolean Trx_PlaySessionMarkAsAbandoned(Int64 PlaySessionId, StringBuilder ErrorMsg, SqlTransaction Trx)
    {
      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();

        // The status and finished time are set whatever the session's current status is.
        _sb.AppendLine("   UPDATE   PLAY_SESSIONS                          ");
        _sb.AppendLine("      SET   PS_STATUS          = @pStatusAbandoned ");
        _sb.AppendLine("          , PS_FINISHED        = GETDATE()         ");
        _sb.AppendLine("    WHERE   PS_PLAY_SESSION_ID = @pPlaySessionId   ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pStatusAbandoned", SqlDbType.Int).Value = PlaySessionStatus.Abandoned;
          _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = PlaySessionId;

          // Returns false without a message when no row matches. Only exceptions add text to
          // ErrorMsg.
          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        ErrorMsg.AppendLine(_ex.Message);
      }

      return false;
    }

    public static Boolean Trx_ReleaseInactivePlaySession(Int64 PlaySessionId, Decimal FinalBalance
      , Int64 AccountId, Int32 TerminalId, TerminalTypes TerminalType, String TerminalName, String SystemCashierName
      , out StringBuilder ErrorMsg, SqlTransaction Trx)
    {
      // Created before the try block, so the caller always gets a non-null builder.
      ErrorMsg = new StringBuilder();
      try
      {
        WELVOLIA.Common.MultiPromos.EndSessionInput _end_params;
        WELVOLIA.Common.MultiPromos.EndSessionOutput _end_session_output;
        AccountMovementsTable _am;

        _end_params = new WELVOLIA.Common.MultiPromos.EndSessionInput();
        // The session is ended as a logout, with the GM balance taken as final, meters present and
        // no transaction id.
        _end_params.MovementType = MovementType.PlaySessionEndByLogout; // LOGOUT
        _end_params.AccountId = AccountId;
        _end_params.CashierName = SystemCashierName;
        _end_params.BalanceFromGM = FinalBalance;
        _end_params.HasMeters = true;
        _end_params.PlaySessionId = PlaySessionId;
        _end_params.TransactionId = 0;
        _end_params.IsMico2 = Misc.IsMico2Mode();
        _end_params.IsTITO = WELVOLIA.Common.TITO.Utils.IsTitoMode();

        // Get Virtual Account ID for this terminal
        if (_end_params.IsTITO)
        {
          // In TITO mode the terminal's virtual account and the session's TITO meters are loaded
          // first. A meter failure returns false without a message.
          _end_params.VirtualAccountId = Accounts.GetOrCreateVirtualAccount(TerminalId, Trx);

          if (!Trx_GetPlaySessionTITOSessionMeters(PlaySessionId, _end_params, Trx))
          {
            return false;
          }
        }

        // End session metters
        if (!Trx_OnEndCardSession(TerminalId
                            , TerminalType
                            , TerminalName
                            , _end_params
                            , out _end_session_output
                            , Trx))
        {
          // The steps run in a fixed order: end the card session, mark it abandoned, block the
          // account as inactive, reset the high-roller bitmask, then record the movement. The
          // first failure stops the chain, and the earlier changes stay in Trx for the caller to
          // commit or roll back.
          ErrorMsg.AppendLine(_end_session_output.Message);
          ErrorMsg.AppendLine("Trx_OnEndCardSession failed.");

          return false;
        }

        // This runs after the session has ended. It sets the Abandoned status and the finished
        // time whatever status the end step left.
        if (!Trx_PlaySessionMarkAsAbandoned(PlaySessionId, ErrorMsg, Trx))
        {
          ErrorMsg.AppendLine("Trx_PlaySessionMarkAsAbandoned failed.");

          return false;
        }

        // Blocking account
        if (!Trx_SetAccountBlocked(AccountId, AccountBlockReason.INACTIVE, Trx))
        {
          ErrorMsg.AppendLine("Trx_SetAccountBlocked failed.");

          return false;
        }

        // Clean all bitmask
        if (!Trx_ResetStatusBitmaskHighRoller(Trx, TerminalId))
        {
          ErrorMsg.AppendLine("Trx_ResetStatusBitmaskHighRoller failed.");

          return false;
        }

        // Register Movement
        _am = new AccountMovementsTable(TerminalId, TerminalName, PlaySessionId);

        // The movement records FinalBalance both as the resulting balance and as the operation
        // amount, with nothing added or subtracted.
        _am.Add(0                                    // TransactionId
              , AccountId                            // AccountId
              , MovementType.PlaySessionReleasedInactive  // Moviment Type
              , FinalBalance                         // Final Balance
              , 0                   // Add or Substract, 0: Nothing to Add or Substract
              , 0                   // Add or Substract, 0: Nothing to Add or Substract
              , FinalBalance                         // Operation Amount
              , string.Empty);

        // A failed save returns false without adding text to ErrorMsg.
        if (!_am.Save(Trx) )
        {
          return false;
        }

        return true;
      }
      catch (Exception _ex)
      {
        // Exception messages from any step end up in ErrorMsg, and the method returns false.
        ErrorMsg.AppendLine(_ex.Message);
      }

      return false;
    }
    #endregion
  }


}
