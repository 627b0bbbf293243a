/*
 * Works out which promotions an account can receive and why the others are refused, and holds
 * related date, name and data-lookup helpers. GetAccountAvailablePromos takes the candidate
 * promotions, reads each one's data, spend and recent recharges, and calls
 * CheckPromotionApplicable to fill in the reward. It keeps only rewarding rows, sorted by reward.
 * ProcessPromotions builds account-wide context (non-redeemable permission, per-terminal spend,
 * active flags, account data) and hands it to CheckAllPromotionsBlocks. That method runs
 * CheckPromotionBlockByPromoId on each candidate row, which puts the row either in the accepted
 * table or in the blocked table with a status, and raises the shared overall Status by precedence.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Text;
using Bralavia.Constants;
using Bralavia.Database;
using Bralavia.Logger;
using WELVOLIA.Common.InTouch;
#endregion

namespace WELVOLIA.Common
{
  public partial class Promotion
  {
    #region Public Methods
    /// <summary>
    /// Returns null when the account is blocked by email validation, when its active flags can't be
    /// read, or when any exception is thrown. A promotion counts as available when
    /// CheckPromotionApplicable gives a non-zero reward. Timings for every step are gathered in a
    /// StringBuilder and written out only when the performance-log general parameter is on.
    /// </summary>
    public static DataRow[] GetAccountAvailablePromos(int terminalId, long accountId, int numHours, SqlTransaction transaction, Legacy.PROMOTION_AWARD_TARGET? flagPromotionAward = null, DateTime? dateTarget = null)
    {
      DataTable dt_active_flags;

      // Taken once so that every promotion in the loop is checked against the same instant, passed
      // as both date bounds.
      DateTime _now = WGDB.Now;

      // Passed by ref to every CheckPromotionApplicable call and never reset, so whatever a call
      // leaves in it carries over to the next promotion.
      int ticket_in_numItems;
      StringBuilder stringBuilder;
      Stopwatch stopwatch_total_time;

      ticket_in_numItems = 0;

      stringBuilder = new StringBuilder();
      stringBuilder.AppendLine("###############################################################");
      stopwatch_total_time = Stopwatch.StartNew();
      stringBuilder.AppendLine("--> BEGIN GetAccountAvailablePromos()");
      stringBuilder.AppendLine("####################");
      try
      {
        if (PromotionBlockedForEmailValidation(transaction, accountId))
        {
          return null;
        }

        if (!GetActiveFlags(accountId, transaction, out dt_active_flags))
        {
          return null;
        }

        // The *_temp copies hold the starting value (0). Each loop pass resets the working amounts
        // from them, because GetLastUnpromotionedRecharges and the second CheckPromotionApplicable
        // call change the working amounts by ref.
        Currency promotion_recharges1_available;
        Currency promotion_recharges2_available;
        Currency promotion_recharges1_available_temp;
        Currency promotion_recharges2_available_temp;

        promotion_recharges1_available = 0;
        promotion_recharges2_available = 0;
        promotion_recharges1_available_temp = promotion_recharges1_available;
        promotion_recharges2_available_temp = promotion_recharges2_available;

        //Get promotions the patron can exchange
        stringBuilder.AppendLine("# Start GetCandidatePromotions()");
        var stopwatch_step = Stopwatch.StartNew();
        // Rows of this table are updated in place (PM_REWARD, PM_RECHARGES_REWARD, PM_NAME) or
        // marked deleted, and the same table is what gets returned.
        DataTable AvailablePromos = GetCandidatePromotions(accountId, terminalId, transaction, flagPromotionAward, dateTarget);
        stringBuilder.AppendLine("# End GetCandidatePromotions(): " + stopwatch_step.ElapsedMilliseconds + "ms");


        stringBuilder.AppendLine("###### Begin foreach ######");
        foreach (DataRow PromoRow in AvailablePromos.Rows)
        {
          var stopwatch = Stopwatch.StartNew();
          // Resets the recharge amounts so one promotion's recharges are not counted again for the
          // next.
          promotion_recharges1_available = promotion_recharges1_available_temp;
          promotion_recharges2_available = promotion_recharges2_available_temp;

          Currency recharges_reward = 0;
          Currency promo_reward = 0;
          Currency no_recharges = 0;

          Int64 promo_id = (Int64)PromoRow["PM_PROMOTION_ID"];
          Promotion.TYPE_PROMOTION_DATA promo_data = new Promotion.TYPE_PROMOTION_DATA();
          stringBuilder.AppendLine("###-START PROMO-### ");

          stringBuilder.AppendLine("Start ReadPromotionData()");
          stopwatch_step = Stopwatch.StartNew();
          // A promotion whose data can't be read is logged and its row is marked deleted. The row
          // stays in Rows until AcceptChanges, so the enumeration goes on.
          if (!ReadPromotionData(transaction, promo_id, promo_data))
          {
            Log.Error("GetAvailableRechargesPromotions. Promotion not found: " + promo_id + ".");
            AvailablePromos.Select("PM_PROMOTION_ID = " + promo_id)[0].Delete();

            continue;
          }
          stringBuilder.AppendLine("End ReadPromotionData(): " + stopwatch_step.ElapsedMilliseconds + "ms");

          stringBuilder.AppendLine("-----------");
          stringBuilder.AppendLine($"--- Promo: {promo_data.Name} ({promo_id}) ---");
          stringBuilder.AppendLine("-----------");

          stringBuilder.AppendLine("Start AccountRemainingDataPerTerminal()");
          stopwatch_step = Stopwatch.StartNew();
          DataTable DtDataTerminal = AccountRemainingDataPerTerminal(accountId, transaction, promo_id);
          stringBuilder.AppendLine("End AccountRemainingDataPerTerminal(): " + stopwatch_step.ElapsedMilliseconds + "ms");

          stringBuilder.AppendLine("Start GetLastUnpromotionedRecharges()");
          stopwatch_step = Stopwatch.StartNew();
          // Fills the two recharge amounts by ref for this promotion within the last numHours. The
          // returned ticket list is used only by the second applicability check.
          DataTable _ticket_in_list = GetLastUnpromotionedRecharges(accountId, numHours, promo_id, transaction,
                                                                   ref promotion_recharges1_available, ref promotion_recharges2_available, 0);
          stringBuilder.AppendLine("End GetLastUnpromotionedRecharges(): " + stopwatch_step.ElapsedMilliseconds + "ms");

          // Gives the spent amount, previous spent reward, spent index and minimum cash-in for
          // this promotion from the per-terminal data. Both applicability checks below use them.
          CaculateDataByTerminal(DtDataTerminal, promo_data, promo_id, out Currency promo_spent_temp, out Currency spent_reward_previous, out Currency spent_index, out Currency spent_min_cash_in, transaction);

          stringBuilder.AppendLine("Start Promotion.CheckPromotionApplicable()");
          stopwatch_step = Stopwatch.StartNew();
          // First pass: the same zeroed no_recharges variable is passed for both recharge amounts
          // and no ticket list is passed, so promo_reward is the reward the account earns without
          // any recharge.
          Promotion.CheckPromotionApplicable(transaction,
                                            promo_id,
                                            accountId,
                                            true,
                                            dt_active_flags,
                                            ref no_recharges,
                                            ref no_recharges,
                                            promo_spent_temp,
                                            spent_reward_previous,
                                            spent_index,
                                            spent_min_cash_in,
                                            ref ticket_in_numItems,
                                            ref promo_data,
                                            out promo_reward,
                                            out Currency recharges_amount,
                                            out Currency not_recharges_limit,
                                            out Currency promotion_recharges_limit,
                                            _now,
                                            _now,
                                            null,
                                            true);
          stringBuilder.AppendLine("End Promotion.CheckPromotionApplicable(): " + stopwatch_step.ElapsedMilliseconds + "ms");

          // The reward without recharges is stored first. The block below overwrites it when
          // recharges are available.
          PromoRow["PM_REWARD"] = (decimal)promo_reward;
          if ((int)PromoRow["PM_TYPE"] == (int)Legacy.Promotions.PROMOTION_TYPE.MB_MULTISITE_PROMOTION)
          {
            PromoRow["PM_NAME"] = GetMultiSitePromotionName(transaction, promo_id, accountId);
          }

          // Second pass, only when recharges exist: it checks the promotion again with the real
          // recharge amounts and tickets. PM_RECHARGES_REWARD keeps the part due to recharges. For
          // example, a total of 50 minus 20 without recharges gives 30.
          if (promotion_recharges1_available > 0 || promotion_recharges2_available > 0)
          {
            stringBuilder.AppendLine("Start CheckPromotionApplicable()");
            stopwatch_step = Stopwatch.StartNew();
            Promotion.CheckPromotionApplicable(transaction, promo_id, accountId, true, dt_active_flags, ref promotion_recharges1_available, ref promotion_recharges2_available,
                                             promo_spent_temp, spent_reward_previous, spent_index, spent_min_cash_in, ref ticket_in_numItems, ref promo_data, out recharges_reward,
                                             out recharges_amount, out not_recharges_limit, out promotion_recharges_limit, _now, _now, _ticket_in_list, true);
            stringBuilder.AppendLine("End CheckPromotionApplicable(): " + stopwatch_step.ElapsedMilliseconds + "ms");
            PromoRow["PM_REWARD"] = (decimal)recharges_reward;
            PromoRow["PM_RECHARGES_REWARD"] = (decimal)recharges_reward - (decimal)promo_reward;
          }

          // Drops promotions that give nothing from either pass. When dateTarget is given,
          // zero-reward rows are kept.
          if (recharges_reward == 0 && promo_reward == 0 && !dateTarget.HasValue)
          {
            PromoRow.Delete();
          }

          stringBuilder.AppendLine("-----------------------");
          stringBuilder.AppendLine("Time to process Promotion: " + stopwatch.ElapsedMilliseconds + "ms");
          stringBuilder.AppendLine("-----------------------");
          stringBuilder.AppendLine("###-END PROMO-### ");
        }

        stringBuilder.AppendLine("####################");
        stringBuilder.AppendLine("Total Time: " + stopwatch_total_time.ElapsedMilliseconds + "ms");
        stringBuilder.AppendLine("###############################################################");

        // The gathered timing text is written only when this general parameter is true (default
        // false). Otherwise it is thrown away.
        if (GeneralParam.GetBoolean("Log", "WriteLog.PerformanceLog", false))
        {
          WELVOLIA.CommonA.Misc.WriteLog(stringBuilder.ToString(), Log.Type.Message);
        }

        // Commits the row deletions so that deleted rows are removed from the table and left out
        // of the Select below.
        AvailablePromos.AcceptChanges();

        // An empty filter selects every remaining row. The sort is highest reward first, with ties
        // ordered by PM_TEXT_ON_PROMOBOX.
        return AvailablePromos.Select(String.Empty, "PM_REWARD DESC, PM_TEXT_ON_PROMOBOX");
      }
      catch (Exception _ex)
      {
        // Errors are logged and end in the null return below, the same result the early exits
        // give.
        Log.Exception(_ex);
      }

      return null;
    } // GetAccountAvailablePromos

    /// <summary>
    /// Joins the play cash and play reward promotions. When the account does not satisfy
    /// the non redeemable credit limit, the non redeemable promotions are left out.
    /// </summary>
    /// <param name="accountId"></param>
    /// <param name="playCashPromos"></param>
    /// <param name="playRewardPromos"></param>
    /// <param name="sqlTrx"></param>
    /// <returns></returns>
    public static List<InTouchListItem> GetAccountPromoGamePromos(long accountId, List<InTouchListItem> playCashPromos, List<InTouchListItem> playRewardPromos, SqlTransaction sqlTrx)
    {
      // Builds a new list, cash promotions first and then reward promotions, so the caller's lists
      // are not changed. A null list adds nothing.
      List<InTouchListItem> promogamesPromos = new List<InTouchListItem>();
      AddPromotionsToList(ref promogamesPromos, playCashPromos);
      AddPromotionsToList(ref promogamesPromos, playRewardPromos);
      // When the limit check fails, items whose ReturnUnits equals the NR1 or NR2 credit type are
      // removed, and only redeemable promotions stay.
      if (!CheckAccountNonRedeemCreditLimit(accountId, sqlTrx))
      {
        promogamesPromos = promogamesPromos.FindAll(x => x.ReturnUnits != Convert.ToInt64(ACCOUNT_PROMO_CREDIT_TYPE.NR1) &&
                                                         x.ReturnUnits != Convert.ToInt64(ACCOUNT_PROMO_CREDIT_TYPE.NR2));
      }

      return promogamesPromos;
    } // GetAccountPromoGamePromos

    /// <summary>
    /// Adds each item of promosToAdd to the target list in order. A null source is ignored.
    /// </summary>
    private static void AddPromotionsToList(ref List<InTouchListItem> promogamesPromos, List<InTouchListItem> promosToAdd)
    {
      if (promosToAdd == null)
      {
        return;
      }

      foreach (InTouchListItem promo in promosToAdd)
      {
        promogamesPromos.Add(promo);
      }

    } // AddPromotionsToList

    /// <summary>
    /// Returns true when the account's total non-redeemable balance (spent used + played used + won
    /// locked) is within what is allowed. With the zero-balance parameter on, the limit stays 0, so
    /// only a total of 0 or less passes. With it off and a limit of 0, no limit applies and no
    /// balance is read. For example, a limit of 100 with parts 40+30+20=90 returns true, and
    /// 40+50+20=110 returns false.
    /// </summary>
    public static bool CheckAccountNonRedeemCreditLimit(long accountId, SqlTransaction sqlTrx)
    {
      Decimal not_redeemable_spent_used;
      Decimal not_redeemable_played_used;
      Decimal not_redeemable_won_locked;

      bool only_when_total_not_redeemable_balance_zero;
      int nonRedeemLimit;

      only_when_total_not_redeemable_balance_zero = GeneralParam.GetBoolean("ManualPromotions", "OnlyWhenTotalNotRedeemableBalanceIsZero");
      nonRedeemLimit = 0;
      if (!only_when_total_not_redeemable_balance_zero)
      {
        nonRedeemLimit = PromotionNonRedeemLimit();
      }

      if (!only_when_total_not_redeemable_balance_zero && nonRedeemLimit == 0)
      {
        return true;
      }


      // If the balance parts can't be read, the result is false, so promotions are refused rather
      // than granted.
      if (!CardData.NotRedeemableParts(accountId, out not_redeemable_spent_used, out not_redeemable_played_used, out not_redeemable_won_locked, sqlTrx))
      {
        Log.Error(String.Format("Error on CheckAccountNonRedeemCreditLimit(): Can't get NotRedeemableParts. AccountId={0}", accountId));
        //promo not allowed due to error
        return false;
      }

      decimal not_redeemable_total;
      not_redeemable_total = not_redeemable_spent_used + not_redeemable_played_used + not_redeemable_won_locked;


      if (only_when_total_not_redeemable_balance_zero && not_redeemable_total > 0)
      {
        return false;//promotion not allowed because criteria "Solo cuando el saldo total no redimible es cero" not satisfied
      }


      return not_redeemable_total <= nonRedeemLimit;

    } // CheckAccountNonRedeemCreditLimit

    /// <summary>
    /// Convenience overload that passes OnlyPromotionsBySpentAndPreassigned as false.
    /// </summary>
    private static DataTable ProcessPromotions(Int64 AccountId, String NoPromotionStr, ref PROMOTION_STATUS Status, SqlTransaction SqlTransaction, DataSet Promotions, DateTime DateFrom, DateTime DateTo, ref DataTable DtPromoBlocked, Int64 PromoId = 0)
    {
      return ProcessPromotions(AccountId, NoPromotionStr, ref Status, SqlTransaction, Promotions, DateFrom, DateTo, false, ref DtPromoBlocked, PromoId);
    } //ProcessPromotions

    /// <summary> 
    /// Process promotions received from a stored procedure.
    /// For each promotion in PromoDataSet some checks are done:
    /// * The patron is a VIP
    /// * The patron can receive the reward
    /// * The patron has spent enough
    /// * The promo is active in this time
    /// </summary> 
    /// <param name="AccountId">Account</param> 
    /// <param name="NoPromotionStr">String to show in list like "No promotion"</param> 
    /// <param name="Status">Final Status</param> 
    /// <param name="Promotions">Candidate promotions</param> 
    /// <returns>Accepted promotions.</returns> 

    private static DataTable ProcessPromotions(Int64 AccountId, String NoPromotionStr, ref PROMOTION_STATUS Status, SqlTransaction SqlTransaction, DataSet Promotions, DateTime DateFrom, DateTime DateTo, Boolean OnlyPromotionsBySpentAndPreassigned, ref DataTable DtPromoBlocked, Int64 PromoId)
    {
      // Status is changed only by the per-promotion checks and by the final row count. When
      // account data can't be read, it is returned unchanged.
      using (PerformanceLog.PerformanceMeter _pm = new PerformanceLog.PerformanceMeter("Promotion.ProcessPromotions", true, true))
      {
        TYPE_ACCOUNT_DATA AccountData;
        Boolean notRedeemableAllowed;
        Boolean isVirtualAcccount;
        DataTable dt_AcceptedPromos;
        Boolean rewardRequested;
        Currency Spent;
        DataTable dt_DataTerminal;
        DataTable dt_accountFlags;

        notRedeemableAllowed = true;
        isVirtualAcccount = WELVOLIA.CommonA.TITO.Utils.IsVirtualAccountById(AccountId);
        dt_AcceptedPromos = new DataTable();
        // DtPromoBlocked is always replaced with a fresh table of four untyped columns, which is
        // filled with one row for each refused promotion.
        DtPromoBlocked = new DataTable();
        DtPromoBlocked.Columns.Add("PROMOTION_ID");
        DtPromoBlocked.Columns.Add("PROMOTION_NAME");
        DtPromoBlocked.Columns.Add("ACCOUNT_ID");
        DtPromoBlocked.Columns.Add("BLOCK_REASON");


        //Verify if the account can get not redeemable  
        if (!TITO.Utils.IsTitoMode() || !isVirtualAcccount)
        {
          Gift.GIFT_MSG _msg = Gift.GIFT_MSG.UNKNOWN;
          if (!Accounts.CheckAddNotRedeemable(AccountId, out _msg))
          {
            notRedeemableAllowed = false;
          }
        }

        // Check if table contains warnings columns
        rewardRequested = Promotions.Tables[0].Columns.Contains("PM_REWARD") && Promotions.Tables[0].Columns.Contains("PM_AVAILABLE_LIMIT");

        Spent = 0;
        dt_DataTerminal = null;
        dt_accountFlags = null;
        if (!TITO.Utils.IsTitoMode() || !isVirtualAcccount)
        {
          // Per-terminal data is read only when there is at least one candidate row.
          if (Promotions.Tables[0].Rows.Count > 0)
          {
            dt_DataTerminal = AccountRemainingDataPerTerminal(AccountId, SqlTransaction);
          }

          // Failing to read the flags is only logged. Processing goes on with whatever table the
          // call returned.
          if (!GetActiveFlags(AccountId, SqlTransaction, out dt_accountFlags))
          {
            Log.Warning("ProcessPromotions.GetActiveFlags  Error ocurred in reading from account_flags. AccountId:" + AccountId + ".");
          }
        }

        // Without account data, an empty two-column table is returned, and the blocked table stays
        // empty.
        if (!ReadAccountData(SqlTransaction, AccountId, out AccountData))
        {
          // Create empty table
          return new DataTable()
          {
            Columns =
                    {
                        {"PM_PROMOTION_ID"},
                        {"PM_NAME"},
                    }
          };
        }

        CheckAllPromotionsBlocks(AccountId, NoPromotionStr, ref Status, SqlTransaction, Promotions, DateFrom, DateTo, OnlyPromotionsBySpentAndPreassigned, ref DtPromoBlocked, AccountData, notRedeemableAllowed, isVirtualAcccount, ref dt_AcceptedPromos, rewardRequested, ref Spent, dt_DataTerminal, dt_accountFlags, PromoId);

        // More than one accepted row is needed, because a single row may be just the
        // promotion-id-0 placeholder, which is accepted unconditionally.
        if (dt_AcceptedPromos.Rows.Count > 1)
        {
          Status = PROMOTION_STATUS.PROMOTION_OK;
        }

        return dt_AcceptedPromos;
      }
    } // ProcessPromotions

    /// <summary>
    /// Selects the promotions that can be awarded to the patron and checks all needed restriction. 
    /// </summary>
    /// <param name="AccountId"></param>
    /// <param name="NoPromotionStr"></param>
    /// <param name="Status"></param>
    /// <param name="SqlTransaction"></param>
    /// <param name="Promotions"></param>
    /// <param name="DateFrom">Allows to establish a new DateTime if we want to select candidate promotions in a specific date</param>
    /// <param name="DateTo">Allows to establish a new DateTime if we want to select candidate promotions in a specific date</param>
    /// <returns></returns>
    private static void CheckAllPromotionsBlocks(Int64 AccountId, String NoPromotionStr, ref PROMOTION_STATUS Status, SqlTransaction SqlTransaction,
       DataSet Promotions, DateTime DateFrom, DateTime DateTo, Boolean OnlyPromotionsBySpentAndPreassigned,
       ref DataTable Dt_PromoBlocked, TYPE_ACCOUNT_DATA AccountData, Boolean NotRedeemableAllowed, Boolean IsVirtualAcccount, ref DataTable _dt_accepted_promotions,
       Boolean RewardRequested, ref Currency _spent, DataTable dt_dataTerminal, DataTable dt_accountFlags, Int64 PromotionId = 0)
    {
      // _dt_accepted_promotions is replaced by an empty copy of the candidate schema, so rows can
      // be imported into it with the same columns.
      using (PerformanceLog.PerformanceMeter _pm = new PerformanceLog.PerformanceMeter("Promotion.CheckAllPromotionsBlocks", true, true))
      {

        _dt_accepted_promotions = Promotions.Tables[0].Clone();

        // _spent is shared by ref across iterations, and each promotion's check may overwrite it.
        foreach (DataRow _promo_row in Promotions.Tables[0].Rows)
        {
          DataRow _row = null;
          Int64 _promo_id = Convert.ToInt64(_promo_row["PM_PROMOTION_ID"]);

          // Id 0 is the "no promotion" entry. Its name is set to NoPromotionStr on the source row,
          // and it is accepted without any check.
          if (_promo_id == 0)
          {
            _promo_row["PM_NAME"] = NoPromotionStr;

            _row = _promo_row;
            _dt_accepted_promotions.ImportRow(_row);

            continue;
          }

          // When PromotionId is non-zero, only that promotion (plus the id-0 entry) is checked.
          // Every other row is skipped without being recorded as blocked.
          if (PromotionId != _promo_id && PromotionId != 0)
          {
            continue;
          }


          CheckPromotionBlockByPromoId(SqlTransaction,
                                        AccountId,
                                        _promo_id,
                                        AccountData,
                                        NotRedeemableAllowed,
                                        OnlyPromotionsBySpentAndPreassigned,
                                        IsVirtualAcccount,
                                        dt_dataTerminal,
                                        ref _spent,
                                        RewardRequested,
                                        dt_accountFlags,
                                        DateFrom,
                                        DateTo,
                                        _promo_row,
                                        ref Status,
                                        ref _dt_accepted_promotions,
                                        ref Dt_PromoBlocked);

        }
      }
    } // CheckAllPromotionsBlocks

    /// <summary>
    /// Decides whether one candidate row is accepted or blocked. _isApplicable starts true and each
    /// failing rule clears it. _curStatus comes from CheckPromotionApplicable, or is set directly
    /// when the promotion is missing or needs non-redeemable credit the account can't hold. The
    /// switch then raises the shared Status and may refuse the promotion further, and the row goes
    /// to exactly one of the two tables.
    /// </summary>
    private static void CheckPromotionBlockByPromoId(SqlTransaction SqlTransaction,
                                                     Int64 AccountId,
                                                     Int64 promoId, 
                                                     TYPE_ACCOUNT_DATA AccountData,
                                                     Boolean NotRedeemableAllowed,
                                                     Boolean OnlyPromotionsBySpentAndPreassigned,
                                                     Boolean IsVirtualAcccount,
                                                     DataTable dt_DataTerminal,
                                                     ref Currency Spent,
                                                     Boolean RewardRequested,
                                                     DataTable dt_accountFlags,
                                                     DateTime DateFrom,
                                                     DateTime DateTo,
                                                     DataRow _promo_row,
                                                     ref PROMOTION_STATUS Status,
                                                     ref DataTable _dt_accepted_promotions,
                                                     ref DataTable Dt_PromoBlocked)
    {
      using (PerformanceLog.PerformanceMeter _pm = new PerformanceLog.PerformanceMeter("Promotion.CheckPromotionBlockByPromoId. promotionId:" + promoId.ToString(), true, true))
      {

        TYPE_PROMOTION_DATA PromoData;
        PROMOTION_STATUS _curStatus;
        Boolean _isApplicable;
        Currency promotion_recharges1_available;
        Currency promotion_recharges2_available;
        Int32 _dummy;

        promotion_recharges1_available = 0;
        promotion_recharges2_available = 0;
        _dummy = 0;

        PromoData = new Promotion.TYPE_PROMOTION_DATA();
        // Reads the promotion in the context of this account, with unique id 0.
        Boolean b = ReadPromotionData(SqlTransaction, promoId, PromoData, AccountId, 0);
        _isApplicable = true;

        if (!b)
        {
          // A missing promotion is logged only when there is no account and both general
          // parameters are false. It is always given PROMOTION_NOT_FOUND, which the default case
          // below blocks.
          if (AccountId == 0 && !GeneralParam.GetBoolean("Features", "PromotionMode", false) &&
                                !GeneralParam.GetBoolean("Cashier", "AutomaticallyAssignPromotion", false))
          {
            Log.Error("PopulatePromotionsGrid. Promotion not found: " + promoId + ".");
          }
          _curStatus = PROMOTION_STATUS.PROMOTION_NOT_FOUND;
        }
        else
        {
          // VIP and won-lock refusals only clear _isApplicable. The check goes on, so the blocked
          // row is recorded with whatever status CheckPromotionApplicable returns, even
          // PROMOTION_OK.
          if (!WELVOLIA.CommonA.Misc.IsVIP(AccountData.is_vip, PromoData.is_vip))
          {
            _isApplicable = false;
          }

          // No promotions for anonymous in won_lock_enabled promotions
          if (PromoData.won_lock_enabled && TITO.Utils.IsTitoMode() && IsVirtualAcccount)
          {
            _isApplicable = false;
          }

          // NR1 promotions for an account that can't take non-redeemable credit skip the
          // applicability check completely.
          if (PromoData.credit_type == ACCOUNT_PROMO_CREDIT_TYPE.NR1 && !NotRedeemableAllowed)
          {
            _curStatus = PROMOTION_STATUS.PROMOTION_ACCT_NO_REDEEMABLE;
          }
          else
          {
            if (OnlyPromotionsBySpentAndPreassigned)
            {
              // (For MPO promotions) only can select promotions and preassigned promotions that are based on spending
              if (PromoData.min_cash_in != 0)
              {
                _isApplicable = false;
              }
            }

            Currency maxAllowedSpentReward = 0;
            Currency individualSpentReward = 0;
            Currency _spent_criteria = 0;
            // For virtual accounts in TITO mode this is skipped: Spent keeps the value it already
            // holds, and the other three amounts stay 0.
            if (!TITO.Utils.IsTitoMode() || !IsVirtualAcccount)
            {
              CaculateDataByTerminal(dt_DataTerminal, PromoData, promoId, out Spent, out maxAllowedSpentReward, out individualSpentReward, out _spent_criteria, SqlTransaction);
            }

            Int32 _tmpDummy;
            _tmpDummy = 1;
            // Check promotion applicable

            Currency _promotion_recharges_limit;
            Currency _recharges_1_amount;
            Currency _recharges_2_amount;
            Currency _not_recharges_limit;


            _curStatus = CheckPromotionApplicable(SqlTransaction,
                                                  promoId,
                                                  AccountId,
                                                  RewardRequested,
                                                  dt_accountFlags,
                                                  ref promotion_recharges1_available,
                                                  ref promotion_recharges2_available,
                                                  Spent,
                                                  maxAllowedSpentReward,
                                                  individualSpentReward,
                                                  _spent_criteria,
                                                  ref _dummy,
                                                  ref PromoData,
                                                  out _recharges_1_amount,
                                                  out _recharges_2_amount,
                                                  out _not_recharges_limit,
                                                  out _promotion_recharges_limit,
                                                  DateFrom,
                                                  DateTo,
                                                  ref _tmpDummy,
                                                  AccountData,
                                                  null,
                                                  true);

            // If the procedure is invoked to calculate the applicable reward.
            if (RewardRequested)
            {
              // @rewardGiven: Reward to give.
              _promo_row.BeginEdit();
              // In this call the first out amount is what gets written as the row's reward, and
              // the recharges limit as its available limit. A zero reward refuses the promotion.
              _promo_row["PM_REWARD"] = (Decimal)_recharges_1_amount;
              _promo_row["PM_AVAILABLE_LIMIT"] = (Decimal)_promotion_recharges_limit;
              _promo_row.EndEdit();

              if (_recharges_1_amount == 0)
              {
                _isApplicable = false;
              }
            }
          }
        }

        // Status is raised by precedence: OK can become HAS_PRIZE, and OK or HAS_PRIZE can become
        // ANONYMOUS or NO_REDEEMABLE. For example, with OK, then HAS_PRIZE, then ANONYMOUS, then
        // HAS_PRIZE, the final status is ANONYMOUS.
        switch (_curStatus)
        {
          case PROMOTION_STATUS.PROMOTION_ACCT_HAS_PRIZE:
            if (Status == PROMOTION_STATUS.PROMOTION_OK)
            {
              Status = _curStatus;
            }
            _isApplicable = false;
            break;

          case PROMOTION_STATUS.PROMOTION_ACCT_ANONYMOUS:
            if (Status == PROMOTION_STATUS.PROMOTION_OK ||
                 Status == PROMOTION_STATUS.PROMOTION_ACCT_HAS_PRIZE)
            {
              Status = _curStatus;
            }
            _isApplicable = false;
            break;

          // A blocked account refuses this promotion but leaves the overall Status as it is.
          case PROMOTION_STATUS.PROMOTION_ACCT_BLOCKED:
            _isApplicable = false;
            break;

          case PROMOTION_STATUS.PROMOTION_ACCT_NO_REDEEMABLE:
            if (Status == PROMOTION_STATUS.PROMOTION_OK ||
                 Status == PROMOTION_STATUS.PROMOTION_ACCT_HAS_PRIZE)
            {
              Status = _curStatus;
            }
            _isApplicable = false;
            break;

          // A reduced reward is acceptable only when rewards are being calculated, that is, when
          // the row carries the reward columns.
          case PROMOTION_STATUS.PROMOTION_REDUCED_REWARD:
            if (!RewardRequested)
            {
              _isApplicable = false;
            }
            break;

          // These statuses keep whatever _isApplicable the earlier rules left.
          case PROMOTION_STATUS.PROMOTION_OK:
          case PROMOTION_STATUS.PROMOTION_NO_LAST_DATE:
            break;

          default:
            _isApplicable = false;
            break;
        }

        if (_isApplicable)
        {

          // For multisite promotions, the candidate's name is replaced with the name read from the
          // promotion data before the row is copied.
          if (PromoData.type == Legacy.Promotions.PROMOTION_TYPE.MB_MULTISITE_PROMOTION)
          {
            _promo_row.BeginEdit();
            _promo_row["PM_NAME"] = PromoData.Name;
            _promo_row.EndEdit();
          }

          DataRow row = _promo_row;
          _dt_accepted_promotions.ImportRow(row);
        }
        else
        {
          // Uses the candidate row's second and third columns by position, so the candidate
          // schema's column order decides what goes into PROMOTION_ID and PROMOTION_NAME.
          Dt_PromoBlocked.Rows.Add(new object[] { _promo_row[1], _promo_row[2], AccountId, _curStatus });
        }
      }
    } // CheckPromotionBlockByPromoId

    /// <summary>
    /// Classifies how two periods relate. It returns 0 when either period is reversed or the
    /// periods don't overlap. It returns 1 when period 1 starts first (or together) and ends inside
    /// period 2, and 3 when period 1 covers period 2. It returns 2 when period 2 starts first and
    /// ends inside period 1, and 4 when period 2 covers period 1. For example, with days P1=1..5
    /// and P2=3..8 the result is 1, with P1=1..10 and P2=3..8 it is 3, and with P1=1..2 and P2=3..8
    /// it is 0.
    /// </summary>
    public static Int32 CheckDatePeriods(DateTime Period1Start,
                          DateTime Period1End,
                          DateTime Period2Start,
                          DateTime Period2End)
    {
      if (Period1Start > Period1End || Period2Start > Period2End)
      {
        return 0;
      }

      // Equal end dates in this branch give 1, not 3, because the first test is checked first.
      if (Period1Start <= Period2Start)
      {
        if (Period1End >= Period2Start && Period1End <= Period2End)
        {
          return 1;
        }
        else if (Period1End >= Period2End)
        {
          return 3;
        }
      }
      else
      {
        if (Period2End >= Period1Start && Period2End <= Period1End)
        {
          // Period 2 ends inside Period 1
          return 2;
        }
        else if (Period2End >= Period1End)
        {
          // Period 1 included in Period 2
          return 4;
        }
      }

      return 0;
    } // CheckDatePeriods

    #endregion

    #region Private Methods
    /// <summary>
    /// Calculate promotion expiration date
    /// </summary>
    /// <param name="transaction"></param>
    /// <param name="promotionId"></param>
    /// <param name="expirationDate"></param>
    /// <returns></returns>
    public static Boolean GetExpirationDate(SqlTransaction transaction, Int64 promotionId, out DateTime expirationDate)
    {
      EXPIRATION_TYPE _expiration_type;
      int _expiration_time;
      DateTime _now;
      int _closing_hour;

      _now = WGDB.Now;

      // On any false return the output keeps the current time.
      expirationDate = _now;

      if (!ReadExpirationData(transaction, promotionId, out _expiration_type, out _expiration_time))
      {
        return false;
      }

      switch (_expiration_type)
      {
        case EXPIRATION_TYPE.EXPIRATION_TYPE_DAYS:
          // For day-based expiry, the start is the latest closing hour not after now. For example,
          // with a closing hour of 8 at 06:30 the start is yesterday at 08:00, and at 09:00 it is
          // today at 08:00. The expiry time in days is then added to that start.
          if (!Int32.TryParse(Misc.ReadGeneralParams("BralaviaGUI", "ClosingTime"), out _closing_hour))
          {
            return false;
          }

          // Set closing hour for the date
          expirationDate = new DateTime(_now.Year, _now.Month, _now.Day, _closing_hour, 0, 0);

          if (_now.Hour < _closing_hour)
          {
            // Day before
            expirationDate = expirationDate.AddDays(-1);
          }


          expirationDate = expirationDate.AddDays(_expiration_time);

          break;

        case EXPIRATION_TYPE.EXPIRATION_TYPE_HOURS:
          // Hour-based expiry counts from now, not from the closing hour.
          expirationDate = expirationDate.AddHours(_expiration_time);
          break;

        // Any other expiration type counts as a failure.
        default:
          return false;
      }

      return true;
    } // GetExpirationDate

    /// <summary>
    /// Get promotion name from account_promotions table.
    /// </summary>
    /// <param name="UniqueId"></param>
    /// <param name="PromoId"></param>
    /// <param name="PromoName"></param>
    /// <returns></returns>
    public static Boolean GetPromoNameByUniqueId(Int64 UniqueId, out Int64 PromoId, out String PromoName)
    {
      // Runs the lookup in its own DB_TRX, disposed when the call ends.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return GetPromoNameByUniqueId(UniqueId, out PromoId, out PromoName, _db_trx.SqlTransaction);
      }
    } // GetPromoNameByUniqueId

    /// <summary>
    /// Get promotion name from account_promotions table.
    /// </summary>
    /// <param name="UniqueId"></param>
    /// <param name="PromoId"></param>
    /// <param name="PromoName"></param>
    /// <returns></returns>
    public static Boolean GetPromoNameByUniqueId(Int64 UniqueId, out Int64 PromoId, out String PromoName, SqlTransaction SqlTrx)
    {
      // Returns true when an ACCOUNT_PROMOTIONS row with this unique id exists. The LEFT JOIN and
      // ISNULL give id 0 and an empty name when the promotion or its name is missing. False means
      // no row or an exception; the outputs then stay 0 and empty.
      StringBuilder _sb;

      PromoId = 0;
      PromoName = String.Empty;

      _sb = new StringBuilder();
      _sb.AppendLine("SELECT  ISNULL(ACP_PROMO_ID, 0)                         ");
      _sb.AppendLine("      , ISNULL(PM_NAME, '')                             ");
      _sb.AppendLine("FROM ACCOUNT_PROMOTIONS                                 ");
      _sb.AppendLine("LEFT JOIN PROMOTIONS ON PM_PROMOTION_ID = ACP_PROMO_ID  ");
      _sb.AppendLine("WHERE ACP_UNIQUE_ID = @pUniqueId                        ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pUniqueId", SqlDbType.BigInt).Value = UniqueId;

          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {
            if (_sql_reader.Read())
            {
              PromoId = Convert.ToInt64(_sql_reader[0]);
              PromoName = Convert.ToString(_sql_reader[1]);

              return true;
            }
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;

    } // GetPromoNameByUniqueId


    /// <summary>
    /// Get whole row for given promotion.
    /// </summary>
    /// <param name="PromotionId"></param>
    /// <param name="PromotionData"></param>
    public static Boolean ReadPromotionData(SqlTransaction SqlTrx, Int64 PromotionId, TYPE_PROMOTION_DATA PromotionData)
    {
      // Id 0 is refused without a query. The type-based overloads below use id 0 on purpose to
      // look up by type.
      if (PromotionId == 0)
      {
        return false;
      }

      return ReadPromotionData(SqlTrx, Legacy.Promotions.PROMOTION_TYPE.UNKNOWN, PromotionId, PromotionData);
    } // ReadPromotionData

    /// <summary>
    /// Get whole row for given promotion.
    /// </summary>
    /// <param name="PromotionId"></param>
    /// <param name="PromotionData"></param>
    /// <param name="AccountId"></param>
    public static Boolean ReadPromotionData(SqlTransaction SqlTrx, Int64 PromotionId, TYPE_PROMOTION_DATA PromotionData, Int64 AccountId, Int64 UniqueId)
    {
      // The points bet is passed as 0, and UniqueId is passed through.
      if (PromotionId == 0)
      {
        return false;
      }

      return ReadPromotionData(SqlTrx, Legacy.Promotions.PROMOTION_TYPE.UNKNOWN, PromotionId, PromotionData, AccountId, 0, UniqueId);
    } // ReadPromotionData

    /// <summary>
    /// Looks the promotion up by type alone: the promotion id, account id, points bet and unique id
    /// are all passed as 0, and the result is filled into a new AccountPromotion.
    /// </summary>
    public static Boolean ReadPromotionData(SqlTransaction SqlTrx, Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE Type, out AccountPromotion PromotionData)
    {
      PromotionData = new AccountPromotion();

      return ReadPromotionData(SqlTrx, Type, 0, (TYPE_PROMOTION_DATA)PromotionData, 0, 0, 0);
    }

    /// <summary>
    /// Looks up by id with the account, points bet and unique id, and fills a new AccountPromotion.
    /// Unlike the other id overloads, this one does not refuse an id of 0 here.
    /// </summary>
    public static Boolean ReadPromotionData(SqlTransaction SqlTrx, Int64 PromotionId, Int64 AccountId, Decimal PointsBet, Int64 UniqueId, out AccountPromotion PromotionData)
    {
      PromotionData = new AccountPromotion();

      return ReadPromotionData(SqlTrx, Legacy.Promotions.PROMOTION_TYPE.UNKNOWN, PromotionId, PromotionData, AccountId, PointsBet, UniqueId);
    }

    /// <summary>
    /// Get promotion data.
    /// </summary>
    /// <param name="PromotionId"></param>
    /// <param name="PromotionData"></param>
    private static Boolean ReadPromotionData(SqlTransaction SqlTrx, Legacy.Promotions.PROMOTION_TYPE PromoType, Int64 PromotionId, TYPE_PROMOTION_DATA PromotionData)
    {
      // Passes 0 for the account, the points bet and the unique id.
      return ReadPromotionData(SqlTrx, PromoType, PromotionId, PromotionData, 0, 0, 0);
    } // ReadPromotionData
    #endregion
  } // Promotion
}
