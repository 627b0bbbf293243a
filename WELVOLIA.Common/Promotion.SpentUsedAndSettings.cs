/*
 * Partial `Promotion` members that read and write promotion data inside a caller's
 * `SqlTransaction`, plus readers for promotion-related settings. Every database method here runs
 * its command on `SqlTrx.Connection` within that transaction, so it sees the caller's uncommitted
 * changes, and commit or rollback stays with the caller. One method spreads a spent amount across
 * terminal rows and then persists them. Another totals the credit and grant counts of a promotion
 * and its child promotions, for the day, week, month and all time. The rest handle
 * email-validation blocking, account restriction rows and image resources.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Enums;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class Promotion
  {
    /// <summary>
    /// Walks `remainingData` in row order: column 0 is the terminal id, column 1 is the amount
    /// available and column 4 receives the share applied. Example: `spentUsed` 50 with eligible
    /// rows of 30 and 40 puts 30 in the first row and 20 in the second, then stops. The rows reach
    /// `AccountUpdateSpentUsed` only when the whole amount was covered.
    /// </summary>
    static public Boolean UpdateSpentUsedInPromotion(Currency spentUsed,
                                                     Int64 accountId,
                                                     TYPE_PROMOTION_DATA promoData,
                                                     DataTable remainingData,
                                                     SqlTransaction SqlTrx,
                                                     out String strMessage)
    {
      strMessage = "";
      // Running remainder, reduced by each row's share until it reaches zero.
      Decimal _remaining_spent_used = spentUsed;
      StringBuilder _sb;
      _sb = new StringBuilder();
      // The existence query is built once and reused for every row; only whether a row comes back
      // matters.
      _sb.AppendLine(" SELECT   1                              ");
      _sb.AppendLine("   FROM   TERMINAL_GROUPS                ");
      _sb.AppendLine("  WHERE   TG_TERMINAL_ID = @TerminalId   ");
      _sb.AppendLine("    AND   TG_ELEMENT_ID = @PromotionId   ");
      _sb.AppendLine("    AND   TG_ELEMENT_TYPE = @ElementType ");

      foreach (DataRow _dr in remainingData.Rows)
      {
        String _terminal_id;
        Currency _to_apply;

        _terminal_id = (String)_dr[0];

        // With an `ALL_TERMINALS` list no lookup is made and every row takes part.
        if (promoData.terminal_list.ListType != TerminalList.TerminalListType.ALL_TERMINALS)
        {
          Object _obj;
          // A new command is created per row, so a table with many rows issues one query per row
          // on the caller's transaction.
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
          {
            _cmd.Parameters.Add("@TerminalId", SqlDbType.Int).Value = _terminal_id;
            _cmd.Parameters.Add("@PromotionId", SqlDbType.BigInt).Value = promoData.Id;
            _cmd.Parameters.Add("@ElementType", SqlDbType.Int).Value = EXPLOIT_ELEMENT_TYPE.BANK_GROUPS_PROMO;
            _obj = _cmd.ExecuteScalar();
          }

          // No match means the terminal is not in this promotion's terminal group, so the row is
          // skipped and its column 4 is left as it was.
          if (_obj == null || _obj == DBNull.Value)
          {
            continue;
          }
        }

        // Takes the smaller of the row's amount and what is still owed, so no row gets more than
        // it holds.
        _to_apply = Math.Min((Decimal)_dr[1], _remaining_spent_used);
        _dr[4] = (Decimal)_to_apply;

        _remaining_spent_used -= _to_apply;
        // After the break, later rows keep their previous column 4 values.
        if (_remaining_spent_used <= 0)
        {
          break;
        }
      }

      // Reached when eligible rows sum to less than `spentUsed`; column 4 of the rows already
      // visited has been changed in memory, but nothing was written to the database.
      if (_remaining_spent_used > 0)
      {
        strMessage = "The Play Sessions spent used is not enough.";

        return false;
      }

      // The table, now carrying the applied shares, is persisted only after the full amount has
      // been allocated.
      if (!AccountUpdateSpentUsed(accountId,
                                  remainingData,
                                  promoData,
                                  SqlTrx))
      {
        strMessage = "Update Play Sessions fails.";

        return false;
      }

      return true;
    }

    // PURPOSE: get the credit used of the promotion
    //
    //  PARAMS:
    //     - INPUT:
    //               - promotionId
    //               - accountId
    //               - SqlTrx
    //     - OUTPUT:
    //               - usedCreditInfo
    //               
    // RETURNS: bool
    static public bool GetUsedCreditPromotion(long promotionId, long accountId, bool isVirtual, out TYPE_PROMO_CREDIT_USED usedCreditInfo, SqlTransaction SqlTrx)
    {
      // The performance meter wraps the whole body, including the early returns.
      using (new PerformanceLog.PerformanceMeter("Promotion.GetUsedCreditPromotion. promotionId:" + promotionId, true, true))
      {
        // Every counter starts at zero, so the out value is defined even when the method returns
        // false, and the account fields stay zero for virtual calls.
        usedCreditInfo = new TYPE_PROMO_CREDIT_USED();

        usedCreditInfo.global_daily_credit_used = 0;
        usedCreditInfo.global_weekly_credit_used = 0;
        usedCreditInfo.global_monthly_credit_used = 0;
        usedCreditInfo.global_credit_used = 0;
        usedCreditInfo.global_daily_times_used = 0;
        usedCreditInfo.global_weekly_times_used = 0;
        usedCreditInfo.global_monthly_times_used = 0;
        usedCreditInfo.global_times_used = 0;

        usedCreditInfo.account_daily_credit_used = 0;
        usedCreditInfo.account_weekly_credit_used = 0;
        usedCreditInfo.account_monthly_credit_used = 0;
        usedCreditInfo.account_credit_used = 0;
        usedCreditInfo.account_daily_times_used = 0;
        usedCreditInfo.account_monthly_times_used = 0;
        usedCreditInfo.account_weekly_times_used = 0;
        usedCreditInfo.account_times_used = 0;

        DateTime _time_now;
        StringBuilder _sb;

        // The opening of the current day is the daily boundary; the monthly boundary is derived
        // from it inside the SQL.
        _time_now = WELVOLIA.CommonA.Misc.TodayOpening();

        _sb = new StringBuilder();


        // Credit columns sum `ACP_INI_BALANCE`, but a row whose credit type equals the gift type
        // counts as 1. Example: today a row with balance 20 plus one gift row gives DAILY = 21.
        _sb.AppendLine(" SELECT   ISNULL(SUM(CASE WHEN ACP_PROMO_DATE >= @pTodayOpening                                                                                                                             ");
        _sb.AppendLine("                          THEN CASE ACP_CREDIT_TYPE WHEN @pCreditTypeGift THEN 1 ELSE ACP_INI_BALANCE END ELSE 0 END) ,0) AS DAILY                                                          ");
        // Moves back to day 1 of the same month and keeps the time of day. Example: an opening on
        // the 17th at 08:00 minus 16 days gives the 1st at 08:00.
        _sb.AppendLine("        , ISNULL(SUM(CASE WHEN ACP_PROMO_DATE >= DATEADD(DAY, -DATEPART(DAY,@pTodayOpening) + 1, @pTodayOpening)                                                                            ");
        _sb.AppendLine("                          THEN CASE ACP_CREDIT_TYPE WHEN @pCreditTypeGift THEN 1 ELSE ACP_INI_BALANCE END ELSE 0 END) ,0) AS MONTHLY                                                        ");
        _sb.AppendLine("        , ISNULL(SUM(CASE ACP_CREDIT_TYPE WHEN @pCreditTypeGift THEN 1 ELSE ACP_INI_BALANCE END),0) AS GLOBAL                                                                               ");
        _sb.AppendLine("        , ISNULL(SUM(CASE WHEN ACP_PROMO_DATE >= @pStartingDateWeek                                                                                                                         ");
        _sb.AppendLine("                          THEN CASE ACP_CREDIT_TYPE WHEN @pCreditTypeGift THEN 1 ELSE ACP_INI_BALANCE END ELSE 0 END) ,0) AS WEEKLY                                                         ");
        _sb.AppendLine(", ISNULL(SUM(CASE WHEN ACP_PROMO_DATE >= DATEADD(DAY, -DATEPART(DAY, @pTodayOpening) + 1, @pTodayOpening) THEN 1 ELSE 0 END), 0) AS MONTHLYTIMES                                            ");
        _sb.AppendLine(", ISNULL(SUM(CASE WHEN ACP_PROMO_DATE >= @pTodayOpening THEN 1 ELSE 0 END), 0) AS DAILYTIMES                                                                                                ");

        // Counts the rows that have an account id, across all dates.
        _sb.AppendLine(", ISNULL(COUNT(ACP_ACCOUNT_ID), 0) AS GLOBALTIMES                                                                                                                                           ");

        _sb.AppendLine(", ISNULL(SUM(CASE WHEN ACP_PROMO_DATE >= @pStartingDateWeek THEN 1 ELSE 0 END), 0) AS WEEKLYTIMES                                                                                           ");

        // The per-account columns are added only for non-virtual calls; the reader block below
        // uses the same flag, so the two must stay in step.
        if (!isVirtual)
        {
          _sb.AppendLine("       , ISNULL(SUM(CASE WHEN (ACP_PROMO_DATE >= @pTodayOpening AND   ACP_ACCOUNT_ID  = @pAccountId)                                                                                      ");
          _sb.AppendLine("                         THEN CASE ACP_CREDIT_TYPE WHEN @pCreditTypeGift THEN 1 ELSE ACP_INI_BALANCE END ELSE 0 END) ,0) AS DAILY_ACC                                                     ");
          _sb.AppendLine("       , ISNULL(SUM(CASE WHEN (ACP_PROMO_DATE >= DATEADD(DAY, -DATEPART(DAY,@pTodayOpening) + 1, @pTodayOpening) AND   ACP_ACCOUNT_ID  = @pAccountId)                                     ");
          _sb.AppendLine("                         THEN CASE ACP_CREDIT_TYPE WHEN @pCreditTypeGift THEN 1 ELSE ACP_INI_BALANCE END ELSE 0 END) ,0) AS MONTHLY_ACC                                                   ");
          _sb.AppendLine("        , ISNULL(SUM(CASE WHEN (ACP_PROMO_DATE >= @pStartingDateWeek AND   ACP_ACCOUNT_ID  = @pAccountId)                                                                                 ");
          _sb.AppendLine("                          THEN CASE ACP_CREDIT_TYPE WHEN @pCreditTypeGift THEN 1 ELSE ACP_INI_BALANCE END ELSE 0 END) ,0) AS WEEKLY_ACC                                                   ");
          _sb.AppendLine("        , ISNULL(SUM(CASE WHEN (ACP_ACCOUNT_ID  = @pAccountId)                                                                                                                            ");
          _sb.AppendLine("                          THEN CASE ACP_CREDIT_TYPE WHEN @pCreditTypeGift THEN 1 ELSE ACP_INI_BALANCE END ELSE 0 END) ,0) AS ACC                                                          ");
          _sb.AppendLine(", ISNULL(SUM(CASE WHEN(ACP_PROMO_DATE >= @pTodayOpening AND  ACP_ACCOUNT_ID = @pAccountId) THEN 1 ELSE 0 END), 0) AS DAILY_ACC_TIMES                                                      ");
          _sb.AppendLine(", ISNULL(SUM(CASE WHEN(ACP_PROMO_DATE >= DATEADD(DAY, -DATEPART(DAY, @pTodayOpening) + 1, @pTodayOpening) AND   ACP_ACCOUNT_ID = @pAccountId) THEN 1 ELSE 0 END), 0) AS MONTHLY_ACC_TIMES ");
          _sb.AppendLine(", ISNULL(SUM(CASE WHEN(ACP_PROMO_DATE >= @pStartingDateWeek AND   ACP_ACCOUNT_ID = @pAccountId) THEN 1 ELSE 0 END), 0) AS WEEKLY_ACC_TIMES                                                ");
          _sb.AppendLine(", ISNULL(SUM(CASE WHEN(ACP_ACCOUNT_ID = @pAccountId) THEN 1 ELSE 0 END), 0) AS ACC_TIMES                                                                                                  ");
        }

        _sb.AppendLine("   FROM  ACCOUNT_PROMOTIONS WITH(INDEX(IX_acp_promo_id_account_date))                                                                                                                       ");
        // Pools the promotion with its direct children (rows whose parent is `@pPromoId`); `UNION
        // ALL` adds the promotion's own id to that list.
        _sb.AppendLine(" WHERE ACP_PROMO_ID IN (SELECT pm_promotion_id FROM PROMOTIONS WHERE PM_PARENT_PROMOTION_ID = @pPromoId UNION ALL SELECT @pPromoId)");
        
        // This status filter uses parameters that are added only under the same check further
        // down; the two checks must match, or the query references undeclared parameters.
        if (WELVOLIA.CommonA.Misc.IsPromoGamesEnabled())
        {
          _sb.AppendLine("  AND   ACP_STATUS NOT IN (@pPendingPlayer,@pNotGranted, @pNotGrantedExpired, @GrantedExpired, @NotGrantedExpiredRecalculate, @GrantedExpiredRecalculate)                         ");
        }

        try
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
          {
            _cmd.Parameters.Add("@pTodayOpening", SqlDbType.DateTime).Value = _time_now;
            _cmd.Parameters.Add("@pPromoId", SqlDbType.BigInt).Value = promotionId;
            _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = accountId;
            // The weekly boundary comes from `GetFirstDayCurrentWeek`, not from the day opening.
            _cmd.Parameters.Add("@pStartingDateWeek", SqlDbType.DateTime).Value = WELVOLIA.CommonA.Misc.GetFirstDayCurrentWeek();
            _cmd.Parameters.Add("@pCreditTypeGift", SqlDbType.Int).Value = ACCOUNT_PROMO_CREDIT_TYPE.NR3;
            if (WELVOLIA.CommonA.Misc.IsPromoGamesEnabled())
            {
              _cmd.Parameters.Add("@pPendingPlayer", SqlDbType.BigInt).Value = ACCOUNT_PROMO_STATUS.PENDING_PLAYER;
              _cmd.Parameters.Add("@pNotGranted", SqlDbType.BigInt).Value = ACCOUNT_PROMO_STATUS.NOT_GRANTED;
              _cmd.Parameters.Add("@pNotGrantedExpired", SqlDbType.BigInt).Value = ACCOUNT_PROMO_STATUS.NOT_GRANTED_EXPIRED;
              _cmd.Parameters.Add("@GrantedExpired", SqlDbType.BigInt).Value = ACCOUNT_PROMO_STATUS.GRANTED_EXPIRED;
              _cmd.Parameters.Add("@NotGrantedExpiredRecalculate", SqlDbType.BigInt).Value = ACCOUNT_PROMO_STATUS.NOT_GRANTED_EXPIRED_RECALCULATE;
              _cmd.Parameters.Add("@GrantedExpiredRecalculate", SqlDbType.BigInt).Value = ACCOUNT_PROMO_STATUS.GRANTED_EXPIRED_RECALCULATE;
            }
            using (SqlDataReader _reader = _cmd.ExecuteReader())
            {
              // An aggregate query with no `GROUP BY` returns one row even when no rows match, and
              // the `ISNULL` wrappers turn empty sums into 0.
              if (!_reader.Read())
              {
                return false;
              }

              usedCreditInfo.global_daily_credit_used = Convert.ToDecimal(_reader["DAILY"]);
              usedCreditInfo.global_monthly_credit_used = Convert.ToDecimal(_reader["MONTHLY"]);
              usedCreditInfo.global_credit_used = Convert.ToDecimal(_reader["GLOBAL"]);
              usedCreditInfo.global_weekly_credit_used = Convert.ToDecimal(_reader["WEEKLY"]);
              usedCreditInfo.global_daily_times_used = Convert.ToInt32(_reader["DAILYTIMES"]);
              usedCreditInfo.global_monthly_times_used = Convert.ToInt32(_reader["MONTHLYTIMES"]);
              usedCreditInfo.global_times_used = Convert.ToInt32(_reader["GLOBALTIMES"]);
              usedCreditInfo.global_weekly_times_used = Convert.ToInt32(_reader["WEEKLYTIMES"]);

              if (!isVirtual)
              {
                usedCreditInfo.account_daily_credit_used = Convert.ToDecimal(_reader["DAILY_ACC"]);
                usedCreditInfo.account_monthly_credit_used = Convert.ToDecimal(_reader["MONTHLY_ACC"]);
                usedCreditInfo.account_weekly_credit_used = Convert.ToDecimal(_reader["WEEKLY_ACC"]);
                usedCreditInfo.account_credit_used = Convert.ToDecimal(_reader["ACC"]);
                usedCreditInfo.account_daily_times_used = Convert.ToInt32(_reader["DAILY_ACC_TIMES"]);
                usedCreditInfo.account_monthly_times_used = Convert.ToInt32(_reader["MONTHLY_ACC_TIMES"]);
                usedCreditInfo.account_weekly_times_used = Convert.ToInt32(_reader["WEEKLY_ACC_TIMES"]);
                usedCreditInfo.account_times_used = Convert.ToInt32(_reader["ACC_TIMES"]);
              }

              return true;
            }
          }
        }
        catch (Exception _ex)
        {
          // Errors are logged and reported as false; the out fields may then hold a mix of read
          // values and zeros.
          Log.Exception(_ex);
        }

        return false;
      }
    }
    /// <summary>
    /// Returns 0 for null, empty, non-numeric or out-of-range text, so a failed parse cannot be
    /// told apart from a real "0".
    /// </summary>
    public int ConvertInt32(string value)
    {
      int result;

      if (Int32.TryParse(value, out result))
      { return result; }
      else
      { return 0; }
    }

    /// <summary>
    /// Parses with the current culture and allows group separators; under an en-US culture "1,5"
    /// parses as 15, and text that fails to parse gives 0.
    /// </summary>
    public decimal ConvertDecimal(string value)
    {
      decimal result;

      if (decimal.TryParse(value, out result))
      { return result; }
      else
      { return 0; }

    }

    /// <summary>
    /// Loads the promotion, adds it to the Promotions table for the account, and then inserts those
    /// rows inside SqlTrx. An exception is logged and returns false, as does an explicit false
    /// from one of the steps.
    /// </summary>
    internal bool AddPlayPointPromotion(long OperationId, long AccountId, int AccountLevel, Currency TotalRecharged, Points TotalPoints, bool Awarded, Currency AwardedAmount, DataTable Promotions, long PromotionId, SqlTransaction SqlTrx)
    {
      AccountPromotion _promo;

      _promo = new AccountPromotion();

      try
      {
        // `ReadPromotionData` fills `_promo`, which the next step uses to add rows to the caller's
        // `Promotions` table. If a later step fails, the rows already added stay in that table.
        if (!ReadPromotionData(SqlTrx, PromotionId, _promo))
        {
          return false;
        }

        if (!AccountPromotion.AddPromotionToAccount(OperationId, AccountId, AccountLevel, TotalRecharged, TotalPoints, Awarded, AwardedAmount, _promo, Promotions))
        {
          return false;
        }

        if (!AccountPromotion.InsertAccountPromotions(Promotions, false, true, SqlTrx))
        {
          return false;
        }
      }
      catch (Exception _ex)
      {

        Log.Exception(_ex);

        return false;
      }

      return true;
    }  // AddPlayPointPromotion

    public static bool IsEnabledPromotionPctRecharge()
    {
      // Defaults to false when the setting is absent.
      return GeneralParam.GetBoolean("CashDesk.DrawConfiguration", "RechargePercentagePromotion", false);
    }

    /// <summary>
    /// Get value that indicates number of days to evaluate to calculate net cash.
    /// </summary>
    /// <returns> number of days or default value</returns>
    public static Int32 NumDaysForNetWinEvaluate()
    {
      // Unlike the other readers here, this one passes 1 as the default and also passes 1 and
      // `BONUSSPIN_MAX_DAY_EVALUATE` as further arguments.
      return GeneralParam.GetInt32("BonusSpin", "NumDaysForNetWinEvaluate", 1, 1, BONUSSPIN_MAX_DAY_EVALUATE);
    }

    /// <summary>
    /// Get value that indicates percent of net cash to give as bonus.
    /// </summary>
    /// <returns> percentage between 0-100. Default value is BONUSSPIN_RECHARGE_PERCENT </returns>
    public static Int32 NetCashPercentage()
    {
      // Only a default is passed; no range arguments are given, unlike `NumDaysForNetWinEvaluate`.
      return GeneralParam.GetInt32("BonusSpin", "NetCashPercentage", BONUSSPIN_RECHARGE_PERCENT);
    }

    /// <summary>
    /// Get value that indicates if Bonospin must be calculated by execution of process automatically or manually.
    /// </summary>
    /// <returns> true if automatic process is enabled. False else</returns>
    public static Boolean AutomaticProcess()
    {
      return GeneralParam.GetBoolean("BonusSpin", "AutomaticProcess", true);
    }

    /// <summary>
    /// Get minimum net cash amount to select accounts for bonospin Promotion.
    /// </summary>
    /// <returns>Minimum net cash amount</returns>
    public static Int32 MinNetCashAmount()
    {
      return GeneralParam.GetInt32("BonusSpin", "MinNetCashAmount", 0);
    }

    /// <summary>
    /// Get value that indicates if accounts for Bonospin Promotion are selected automatically
    /// </summary>
    /// <returns>True if automatic selection of accounts. False else</returns>
    public static Boolean AutomaticSelectionAccount()
    {
      return GeneralParam.GetBoolean("BonusSpin", "AutomaticSelectionAccount", true);
    }

    /// <summary>
    /// Get value that indicates number of manual recalculates allowed
    /// </summary>
    /// <returns>rCount, number of retries allowed</returns>
    public static Int32 NumManualRecalculateNetCash()
    {
      return GeneralParam.GetInt32("BonusSpin", "NumManualRecalculateNetCash", 1);
    }

    /// <summary>
    /// Gets the Promotion Non Redeemable Limit.
    /// </summary>
    public static int PromotionNonRedeemLimit()
    {
      // Defaults to 0 when the setting is absent.
      return GeneralParam.GetInt32("ManualPromotions", "PromotionNonRedeemLimit", 0);
    }

    /// <summary>
    /// Gets the Promotion Non Redeemable Credit Limit.
    /// </summary>
    public static int PromotionWithNonRedeemCreditLimit()
    {
      Boolean _only_when_total_not_redeemable_balance_is_zero;
      int _promotionNonRedeemLimit;

      // When this flag is set, the result is 0 whatever limit is configured. Example: flag off
      // with a limit of 500 gives 500; flag on gives 0.
      _only_when_total_not_redeemable_balance_is_zero = GeneralParam.GetBoolean("ManualPromotions", "OnlyWhenTotalNotRedeemableBalanceIsZero");

      _promotionNonRedeemLimit = 0;

      if (!_only_when_total_not_redeemable_balance_is_zero)
      {
        _promotionNonRedeemLimit = Promotion.PromotionNonRedeemLimit();
      }

      return _promotionNonRedeemLimit;
    }


    public static Boolean ExecutePlayCashAutomatically()
    {

      // Defaults to true when the setting is absent.
      return GeneralParam.GetBoolean("DisplayTouch", "ExecutePlayCashAutomatically", true);
    }

    public static DataTable ProcessPromotionByAccount(Int64 AccountId, SqlTransaction SqlTrans, DataSet DtPromotions, ref DataTable DtPromoBlocked, Int64 PromoId)
    {

      DataTable _dt_promos;
      Promotion.PROMOTION_STATUS _PromoStatus = Promotion.PROMOTION_STATUS.PROMOTION_OK;

      _dt_promos = new DataTable();

      // Uses the database clock for both date arguments; the promotion status it reports through
      // `ref` is not returned to the caller, only the table.
      _dt_promos = ProcessPromotions(AccountId, Resource.String("STR_FRM_AMOUNT_INPUT_002"),
                                      ref _PromoStatus, SqlTrans, DtPromotions, Bralavia.Database.WGDB.Now, Bralavia.Database.WGDB.Now, false, ref DtPromoBlocked, PromoId);

      // Returns a copy, so the caller gets a table independent of the one `ProcessPromotions`
      // produced.
      return _dt_promos.Copy();
    } // ProcessPromotionByAccount

    public static DataTable CreatePromotionTable()
    {
      DataColumn PrimaryKeyDc;
      DataTable Dt;

      Dt = new DataTable();

      // With seed -1 and step -1, new rows get ids -1, -2, -3 and so on. Making the column the
      // primary key lets `Rows.Find` work and rejects duplicate ids.
      PrimaryKeyDc = Dt.Columns.Add("PM_PROMOTION_ID", Type.GetType("System.Int64"));
      PrimaryKeyDc.AutoIncrement = true;
      PrimaryKeyDc.AutoIncrementSeed = -1;
      PrimaryKeyDc.AutoIncrementStep = -1;

      Dt.Columns.Add("PM_ENABLED_SITES", Type.GetType("System.String"));
      Dt.Columns.Add("PM_STATUS", Type.GetType("System.Int32"));


      Dt.PrimaryKey = new DataColumn[] { Dt.Columns["PM_PROMOTION_ID"] };

      return Dt;
    }


    public static Boolean SpentRequiredFlagsAllowed()
    {
      Boolean _enabled;

      // Defaults to false when the setting is absent.
      _enabled = GeneralParam.GetBoolean("Promotions", "SpendRequiredFlags", false);

      return _enabled;
    }

    /// <summary>
    /// Returns true only when the promotion exists, has the `MANUAL` type and joins to a
    /// `PROMOGAMES` row. Non-numeric `promotionId` text throws in `Convert.ToInt64`, which is
    /// logged here and gives false.
    /// </summary>
    public static Boolean IsPlayCashManual(String promotionId, SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();

        _sb.AppendLine("      SELECT   PM_TYPE                                      ");
        _sb.AppendLine("        FROM   PROMOTIONS                                   ");
        _sb.AppendLine("  INNER JOIN   PROMOGAMES ON (PG_ID = PM_PROMOGAME_ID)      ");
        _sb.AppendLine("       WHERE   PM_PROMOTION_ID     = @pPromotionId          ");
        _sb.AppendLine("         AND   PM_TYPE             = @pPromotionType        ");

        using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_command.Parameters.Add("@pPromotionId", SqlDbType.BigInt).Value = Convert.ToInt64(promotionId);
          _sql_command.Parameters.Add("@pPromotionType", SqlDbType.Int).Value = WELVOLIA.Common.Promotion.PromotionType.MANUAL;

          using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
          {
            // Only whether any row exists is used; the `PM_TYPE` value itself is never read.
            return _sql_reader.HasRows;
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
    /// Get minimum net cash amount to select accounts for bonospin Promotion.
    /// </summary>
    /// <returns>Minimum net cash amount</returns>
    public static Int32 MinNetCashAmountManual()
    {
      // Defaults to 0 when the setting is absent.
      return GeneralParam.GetInt32("BonusSpin", "MinNetCashAmountManual", 0);
    }

    /// <summary>
    /// Blocked Promotion Segmentation email validation
    /// </summary>
    /// <returns>include in segmentation</returns>
    public static Boolean PromotionBlockedForEmailValidation(SqlTransaction SqlTrx, Int64 AccountId)
    {
      Boolean _blocked;
      Int32 _email_validated_data;

      _blocked = false;
      // The account's email state is read even when the blocking setting is off.
      _email_validated_data = ReadAccountDataEmailValidated(SqlTrx, AccountId);

      // Blocked only when promotion blocking by email validation is enabled and the account's
      // email is not validated.
      if ((WELVOLIA.CommonA.Misc.IsEmailValidationBlockPromotionsEnabled()) && (!WELVOLIA.CommonA.Misc.IsEmailValidated(_email_validated_data)))
      {
        _blocked = true;
      }

      return _blocked;
    }

    /// <summary>
    /// Blocked all entrances for not validated email
    /// </summary>
    /// <returns>Blocked</returns>
    public static Boolean UserBlockedForEmailValidation(SqlTransaction SqlTrx, Boolean NotRequest, Int64 AccountId)
    {
      Boolean _blocked;
      Int32 _email_validated_data;

      _blocked = false;
      // Same check as `PromotionBlockedForEmailValidation`, but it uses the setting that blocks
      // users instead of the one that blocks promotions.
      _email_validated_data = ReadAccountDataEmailValidated(SqlTrx, AccountId);

      if ((WELVOLIA.CommonA.Misc.IsEmailValidationBlockUsersEnabled()))
      {
        if (!WELVOLIA.CommonA.Misc.IsEmailValidated(_email_validated_data))
        {
          _blocked = true;
        }
        
      }

      return _blocked;
    }

    public static Boolean InsertAccountSegment(SqlTransaction SqlTrx, Int64 promotionId, Int64[] accounts)
    {
      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();
        // Issues one insert per account on the caller's transaction; an empty array performs no
        // statements and returns true.
        _sb.AppendLine("       INSERT INTO promotion_account_restriction (acr_promotion_id, acr_account_id) ");
        _sb.AppendLine("       VALUES (@pPromotionId, @pAccountId) ");

        foreach (Int64 _account in accounts)
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
          {

            _cmd.Parameters.Add("@pPromotionId", SqlDbType.BigInt).Value = promotionId;
            _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = _account;

            // Stops at the first insert that affects no rows. Rows inserted before that point
            // remain in the transaction for the caller to commit or roll back.
            if (_cmd.ExecuteNonQuery() <= 0)
            {
              return false;
            }
          }
        }
        return true;
      }
      catch (Exception _ex)
      {
        // A failing insert, for example a constraint violation, is logged and reported as false.
        Log.Exception(_ex);
        return false;
      }

    }

    public static Boolean DeleteAccountSegment(SqlTransaction SqlTrx, Int64 promotionId)
    {
      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();
        // Removes every restriction row for the promotion. Followed by `InsertAccountSegment` in
        // the same transaction, it replaces the promotion's account list.
        _sb.AppendLine("        DELETE promotion_account_restriction ");
        _sb.AppendLine("        WHERE acr_promotion_id = @pPromotionId ");
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {

          _cmd.Parameters.Add("@pPromotionId", SqlDbType.BigInt).Value = promotionId;

          _cmd.ExecuteNonQuery();

          // Returns true even when no rows were deleted.
          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        return false;
      }

    }

    public static bool CheckNationality(ItemList _nationality_list, int _nationality_Id)
    {
      // Builds a probe item holding only the id; the name is set only to fill the item, and
      // whether it matches depends on how `ItemList.Contains` compares items.
      ChkBoxItem _nationality = new ChkBoxItem();

      _nationality.Id = _nationality_Id;
      _nationality.Name = "";

      return _nationality_list.Contains(_nationality);
    }

    /// <summary>
    /// Reads the promotion's small and large resource ids, loads the `WKT_RESOURCES` row for each
    /// positive id, and merges them into `resourcesData`. Returns true when at least one resource
    /// row was found.
    /// </summary>
    public static Boolean GetPromotionResources(Int64 idPromotion, out DataTable promotionResources, out DataTable resourcesData, SqlTransaction sqlTrx)
    {
      Boolean _promotion_resource;

      _promotion_resource = false;

      promotionResources = new DataTable();
      resourcesData = new DataTable();

      StringBuilder _str_aux_sql;

      _str_aux_sql = new StringBuilder();

      // Null resource ids come back as 0, and the loop below skips them.
      _str_aux_sql.AppendLine("   SELECT		ISNULL(PM_SMALL_RESOURCE_ID, 0) SMALL_RESOURCE_ID ");
      _str_aux_sql.AppendLine("   		    ,	ISNULL(PM_LARGE_RESOURCE_ID, 0) LARGE_RESOURCE_ID ");
      _str_aux_sql.AppendLine("   FROM PROMOTIONS						                          ");
      _str_aux_sql.AppendLine("   WHERE PM_PROMOTION_ID = @pPromotionId			       ");

      try
      {
        using (SqlCommand _sql_command = new SqlCommand(_str_aux_sql.ToString(), sqlTrx.Connection, sqlTrx))
        {
          _sql_command.Parameters.Add("@pPromotionId", SqlDbType.BigInt).Value = idPromotion;

          using (SqlDataAdapter _sql_data_adapter = new SqlDataAdapter(_sql_command))
          {
            using (DataSet _sql_ds = new DataSet())
            {
              _sql_data_adapter.Fill(_sql_ds);
              // The table is taken out before the `DataSet` is disposed, and it stays usable
              // afterwards.
              promotionResources = _sql_ds.Tables[0];
            }
          }
        }
      }
      catch (Exception ex)
      {
        // On failure `promotionResources` stays the empty table created above, so the loop below
        // has no columns and the method returns false.
        Log.Exception(ex);
      }

      _str_aux_sql = new StringBuilder();

      _str_aux_sql.AppendLine("	  SELECT		RES_RESOURCE_ID 	            ");
      _str_aux_sql.AppendLine(" 			    ,	RES_LENGTH                    ");
      _str_aux_sql.AppendLine(" 			    ,	RES_EXTENSION                 ");
      _str_aux_sql.AppendLine(" 			    ,	RES_HASH                      ");
      _str_aux_sql.AppendLine(" 	FROM WKT_RESOURCES                      ");
      _str_aux_sql.AppendLine(" 	WHERE RES_RESOURCE_ID = @pResourceId    ");

      try
      {
        Int64 _resourceId;

        _resourceId = 0;
        
        //verify if the resources contain images
        for (int indexColumn = 0; indexColumn < promotionResources.Columns.Count; indexColumn++)
        {
          // Each column of the single result row is one resource id. If the promotion does not
          // exist there is no row, and the resulting exception is logged, returning false.
          _resourceId = Convert.ToInt64(promotionResources.Rows[0][indexColumn]);

          if (_resourceId > 0)
          {
            using (SqlCommand _sql_command = new SqlCommand(_str_aux_sql.ToString(), sqlTrx.Connection, sqlTrx))
            {
              _sql_command.Parameters.Add("@pResourceId", SqlDbType.BigInt).Value = _resourceId;

              using (SqlDataAdapter _sql_data_adapter = new SqlDataAdapter(_sql_command))
              {
                using (DataSet _sql_ds = new DataSet())
                {
                  _sql_data_adapter.Fill(_sql_ds);

                  if (_sql_ds.Tables[0].Rows.Count > 0)
                  {
                    // The first merge into the empty table also copies the schema; `AcceptChanges`
                    // then marks the merged rows as unchanged.
                    resourcesData.Merge(_sql_ds.Tables[0]);
                    resourcesData.AcceptChanges();
                  }
                }
              }
            }
            
            // Becomes true once any resource row has been merged, and it never resets to false.
            if (resourcesData.Rows.Count > 0)
            {
              _promotion_resource = true;
            }
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return _promotion_resource;
    }
  }
}
