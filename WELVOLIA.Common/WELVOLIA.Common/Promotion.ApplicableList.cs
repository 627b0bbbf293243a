// Promotion: GetApplicablePromotionList (both overloads), GetBestApplicablePromotionPerRecharge,
// Get_PromotionPctRecharge, ReadAccountData, ReadPromotionFlags, ReadExpirationData, the multisite name,
// the level, gender, birthday and created-account filters and the helpers they use, which the other
// parts of Promotion and their callers use.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Database;
using Bralavia.Logger;
using WELVOLIA.CommonA;
using PROMOTION_TYPE = Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE;

namespace WELVOLIA.Common
{
  public partial class Promotion
  {
    /// <summary>
    /// Returns the name stored on the account's oldest preassigned award of this promotion (lowest
    /// ACP_UNIQUE_ID) whose expiration is still ahead and whose promo date has been reached. A NULL
    /// ACP_PROMO_DATE passes, because ISNULL puts GETDATE() on both sides of &gt;=. When no row
    /// matches, or anything throws, the result is "".
    /// </summary>
    public static string GetMultiSitePromotionName(SqlTransaction SQLTransaction, Int64 PromotionId, Int64 AccountId)
    {
      String multiSitePromotionName = "";
      StringBuilder _sb;

      _sb = new StringBuilder();
      try
      {
        _sb.AppendLine("  SELECT   TOP 1 ACP_PROMO_NAME ");
        _sb.AppendLine("    FROM   ACCOUNT_PROMOTIONS ");
        _sb.AppendLine("   WHERE   ACP_PROMO_ID   = @pPromoId ");
        _sb.AppendLine("     AND   ACP_ACCOUNT_ID = @pAccountId ");
        _sb.AppendLine("     AND  ACP_STATUS     = @pStatusPreassigned");
        _sb.AppendLine("     AND  GETDATE() < ISNULL(ACP_EXPIRATION,GETDATE()) ");
        _sb.AppendLine("     AND  GETDATE() >= ISNULL(ACP_PROMO_DATE,GETDATE()) ");
        _sb.AppendLine("ORDER BY   ACP_UNIQUE_ID ASC ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SQLTransaction.Connection, SQLTransaction))
        {
          _cmd.Parameters.Add("@pPromoId", SqlDbType.BigInt).Value = PromotionId;
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          // Only rows still in the PREASSIGNED status are read. A name from an award already
          // granted or cancelled is never returned.
          _cmd.Parameters.Add("@pStatusPreassigned", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.PREASSIGNED;

          using (SqlDataReader _sql_reader = _cmd.ExecuteReader())
          {
            if (!_sql_reader.Read())
            {
              return "";
            }
            // A NULL ACP_PROMO_NAME makes GetString throw. The catch below turns that into "".
            multiSitePromotionName = _sql_reader.GetString(0);
          }
        }

        return multiSitePromotionName;
      }
      catch
      {
        // Any failure, including a SQL or connection error, is dropped here without logging.
        // Control then falls through to the final return of "".
        ;
      }

      return "";
    }

    /// <summary>
    /// The level filter is a bit mask written as a five-character binary string. Character index 0
    /// is the leftmost, highest bit, and that index is compared with the level. For example,
    /// levelFilter 5 gives "00101": level 2 finds '1' and is selected, level 0 finds '0' and is
    /// not. The filter must be below 32 and the level from 0 to 4, or the padding or the indexing
    /// throws.
    /// </summary>
    private static Boolean IsLevelSelected(Int32 level, Int32 levelFilter)
    {
      // Before all
      if (levelFilter == 0)
      {
        return true;
      }

      // A filter of 0 has already returned true above, so only a non-empty mask reaches this
      // point.
      String bits;

      // Obtain bits of level filter
      bits = Convert.ToString(levelFilter, 2);
      // If not enough add to left complete with 0
      bits = new String('0', 5 - bits.Length) + bits;

      // position of character contain 1 or 0
      if (!(bits.ToCharArray()[level] == '1'))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Picks, among the account's candidate promotions, the one giving the highest reward for a
    /// recharge of AmountToAdd. The order is: email-validation block, candidate list, per-terminal
    /// remaining data, account flags, then the credit-type purge. After that,
    /// CheckPromotionApplicable runs once per promotion. If nothing qualifies, all three outputs
    /// stay 0.
    /// </summary>
    public static void GetBestApplicablePromotionPerRecharge(Int64 AccountId
                                                             , Currency AmountToAdd
                                                             , WELVOLIA.CommonA.Misc.PromotionKind PromotionKind
                                                             , Boolean LoadPromotionData
                                                             , out Int64 PromotionId
                                                             , out Currency Reward
                                                             , out Currency SpentUsed
                                                             , SqlTransaction SqlTrx)
    {
      Currency cashIn;
      Int32 numTokens;
      Int64 promoId;
      Currency PromotionReward;
      Currency wonLock;
      Currency spentUsed;
      // The best values start at zero. A promotion therefore needs a reward strictly above 0 to be
      // chosen, and on equal rewards the first row in list order is kept.
      Int64 bestPromotionId = 0;
      Currency bestReward = 0;
      Currency bestSpentUsed = 0;
      DataTable hasRewardPromo;
      PROMOTION_STATUS ret;
      TYPE_PROMOTION_DATA data;
      Currency spentForProvider;
      Currency playedForProvider;
      DataTable remainingSpentPlayedPerTerminal;
      // The flags table starts empty. When LoadPromotionData is true, GetActiveFlags is skipped
      // and CheckPromotionApplicable receives this empty table.
      DataTable accountFlags = new DataTable();
      DataTable DtBlockedPromotion = new DataTable();

      // The outputs are cleared first, so each early return below reports "no promotion, no
      // reward".
      PromotionId = 0;
      Reward = 0;
      SpentUsed = 0;

      // check account has promotion for email validation pending
      if (PromotionBlockedForEmailValidation(SqlTrx, AccountId))
      {
        // An account blocked for email validation gets no promotion at all.
        // GetApplicablePromotionList checks the same condition, but this return also skips the
        // per-terminal and flag reads.
        return;
      }

      // Read List of candidate Promotions
      hasRewardPromo = GetApplicablePromotionList(AccountId, 
                                                  "None", 
                                                  PromotionKind, 
                                                  out ret, 
                                                  SqlTrx, 
                                                  ref DtBlockedPromotion,
                                                  false,
                                                  0);

      // none candidate promotions
      if (hasRewardPromo.Rows.Count == 0)
      {
        return;
      }

      // Get DataTable with Remaining and Played DATA by Provider & Terminal for current account.
      remainingSpentPlayedPerTerminal = AccountRemainingDataPerTerminal(AccountId, SqlTrx);

      // Read account Flags
      if (!LoadPromotionData && !GetActiveFlags(AccountId, SqlTrx, out accountFlags))
      {
        // When flags are loaded here and the read fails, the method gives up with zero outputs
        // rather than check promotions without flags.
        return;
      }

      // In PromotionMode, rows outside the first credit-type group found are marked Deleted but
      // stay in the table. That is why the loop must skip them: reading a column of a Deleted row
      // throws.
      PurgeAutomaticalPromotion(ref hasRewardPromo);

      foreach (DataRow dr in hasRewardPromo.Rows)
      {
        if (dr.RowState == DataRowState.Deleted)
        {
          continue;
        }

        // CASHIER PROMOTION "NoPromoCard"
        promoId = (Int64)dr["PM_PROMOTION_ID"];

        // Id 0 is the placeholder row that the list query adds with UNION ALL. It has no settings
        // to read, so it is skipped.
        if (promoId == 0)
        {
          continue;
        }

        // default values
        cashIn = AmountToAdd;
        numTokens = 0;   // this value is changed by according to account data in function CheckPromotionApplicable
        // These are reset on every pass. A promotion whose settings can't be read therefore
        // carries no reward or lock over from the previous row.
        PromotionReward = 0;
        spentUsed = 0;
        wonLock = 0;

        // Get Promotion settings
        data = new TYPE_PROMOTION_DATA();

        if (!ReadPromotionData(SqlTrx, promoId, data))
        {
          // The failure is recorded in ret. The OK/REDUCED check below then ignores this row, and
          // the loop goes on.
          Log.Error("GetBestApplicablePromotion. Promotion not found: " + promoId + ".");

          ret = PROMOTION_STATUS.PROMOTION_NOT_FOUND;
        }
        else
        {
          // Promotions with any special permission set are left out of the automatic choice.
          if (data.special_permission != PROMOTION_SPECIAL_PERMISSION.PROMOTION_SPECIAL_PERMISSION_NOT_SET)
          {
            //We only want to recover normal promotions here.
            continue;
          }

          // CaculateDataByTerminal and CheckPromotionApplicable also give and take the coin in and points of the terminals, and the
          // minimum cash in (the recharge itself here, as for the cash in); there are no unpromotioned recharges to check.
          CaculateDataByTerminal(remainingSpentPlayedPerTerminal, data, promoId, out spentForProvider, out playedForProvider, out Currency coininForProvider, out Currency pointsForProvider, SqlTrx);

          // Check promotion applicability
          Currency minCashIn = cashIn;
          // cashIn and minCashIn both start as the recharge amount. They are passed by ref because
          // CheckPromotionApplicable may change them, and both are rebuilt from AmountToAdd on the
          // next pass. wonLock and spentUsed come back from this call and decide below whether the
          // result can win.
          ret = CheckPromotionApplicable(SqlTrx, promoId, AccountId, true, accountFlags, ref cashIn, ref minCashIn, spentForProvider, playedForProvider, coininForProvider, pointsForProvider, ref numTokens, ref data,
                                         out PromotionReward, out wonLock, out spentUsed, WGDB.Now, null);
        }

        // Only a full or reduced reward counts. Every other status, including PROMOTION_NOT_FOUND
        // set above, is ignored.
        if (ret == PROMOTION_STATUS.PROMOTION_OK || ret == PROMOTION_STATUS.PROMOTION_REDUCED_REWARD)
        {
          // A promotion that returns a won lock is never chosen here, even with a higher reward.
          if (wonLock == 0 && bestReward < PromotionReward)
          {
            bestPromotionId = promoId;
            bestReward = PromotionReward;
            bestSpentUsed = spentUsed;
          }
        }
      } // FOR EACH

      // If no row passed, these copy the initial zeros, which callers read as "no promotion".
      PromotionId = bestPromotionId;
      Reward = bestReward;
      SpentUsed = bestSpentUsed;
    } // GetBestApplicablePromotionPerRecharge

    /// <summary>
    /// This overload always reads the account flags, because it passes LoadPromotionData as false.
    /// </summary>
    public static void GetBestApplicablePromotionPerRecharge(Int64 AccountId, Currency AmountToAdd, WELVOLIA.CommonA.Misc.PromotionKind PromotionKind, out Int64 PromotionId, out Currency Reward, out Currency SpentUsed, SqlTransaction SqlTrx)
    {
      GetBestApplicablePromotionPerRecharge(AccountId, AmountToAdd, PromotionKind, false, out PromotionId, out Reward, out SpentUsed, SqlTrx);
    }

    /// <summary>
    /// Returns PM_PROMOTION_ID from the first row of type AUTOMATIC_PRIZE_PCT_RECHARGE. The query
    /// has no ORDER BY, so if several such promotions exist, which one comes first is up to SQL
    /// Server. No match, or an error (which is logged), gives 0. The other selected columns are not
    /// used.
    /// </summary>
    public static Int64 Get_PromotionPctRecharge(SqlTransaction SqlTrx)
    {
      Int64 promId;

      try
      {
        StringBuilder _str_sql;
        _str_sql = new StringBuilder();

        _str_sql.AppendLine("  SELECT   CAST(NULL AS VARBINARY) AS IMAGE                   ");
        _str_sql.AppendLine("         , PM_PROMOTION_ID                                    ");
        _str_sql.AppendLine("         , PM_NAME                                            ");
        _str_sql.AppendLine("         , CASE WHEN PM_WON_LOCK IS NULL THEN 0 ELSE 1 END    ");
        _str_sql.AppendLine("    FROM   PROMOTIONS                                         ");
        _str_sql.AppendLine("   WHERE   PM_TYPE    = @pType                                ");

        using (SqlCommand _pctCommand = new SqlCommand(_str_sql.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _pctCommand.Parameters.Add("@pType", SqlDbType.Int).Value = PROMOTION_TYPE.AUTOMATIC_PRIZE_PCT_RECHARGE;

          using (DataSet ds = new DataSet())
          {
            using (SqlDataAdapter _sql_da_pd = new SqlDataAdapter(_pctCommand))
            {
              _sql_da_pd.Fill(ds);

              // Checking both the table count and the row count covers the case where Fill returns
              // no rows.
              if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
              {
                promId = (Int64)ds.Tables[0].Rows[0]["PM_PROMOTION_ID"];

                return promId;
              }
            }
          }
        }

      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
      return 0;

    }/* Get_PromotionPctRecharge */

    /// <summary>
    /// Forwards with a null credit-type list and leaves GiftPromotions and HasRequirements at
    /// false. The Status assigned here is overwritten by the call.
    /// </summary>
    public static DataTable GetApplicablePromotionList(Int64 AccountId,
                                       String NoPromotionStr,
                                       WELVOLIA.CommonA.Misc.PromotionKind PromotionKind,
                                       out Promotion.PROMOTION_STATUS Status,
                                       SqlTransaction SqlTrx,
                                       ref DataTable DtBlockedPromotion,
                                       Boolean BonusSpin = false,
                                       Int64 PromotionId = 0)
    {
      Status = PROMOTION_STATUS.PROMOTION_OK;
      return GetApplicablePromotionList(AccountId, NoPromotionStr, null, PromotionKind, out Status, SqlTrx, ref DtBlockedPromotion, BonusSpin, PromotionId);
    }

    /// <summary>
    /// Builds a single query: enabled promotions whose date range contains now, filtered by type
    /// (or by the gift condition), credit type and kind. A placeholder row with id 0 is added with
    /// UNION ALL. ProcessPromotions then filters the result for the account. On an exception the
    /// error is logged and null is returned, with Status still PROMOTION_OK.
    /// </summary>
    public static DataTable GetApplicablePromotionList(Int64 AccountId,
                                       String NoPromotionStr,
                                       List<ACCOUNT_PROMO_CREDIT_TYPE> SelectedCreditType,
                                       WELVOLIA.CommonA.Misc.PromotionKind PromotionKind,
                                       out Promotion.PROMOTION_STATUS Status,
                                       SqlTransaction SqlTrx,
                                       ref DataTable DtBlockedPromotion,
                                       Boolean BonusSpin = false,
                                       Int64 PromotionId = 0,
                                       Boolean GiftPromotions = false,
                                       Boolean HasRequirements = false)
    {
      Status = PROMOTION_STATUS.PROMOTION_OK;
      String _typePromoSpin;

      _typePromoSpin = "";

      try
      {

        // check account has promotion for email validation pending
        if (PromotionBlockedForEmailValidation(SqlTrx, AccountId))
        {
          // An always-false condition empties the first SELECT. Only the UNION ALL placeholder row
          // then reaches ProcessPromotions.
          _typePromoSpin = " AND 1 = 2";
        }

        StringBuilder _str_sql;
        _str_sql = new StringBuilder();

        _str_sql.AppendLine("  SELECT   CAST(NULL AS VARBINARY) AS IMAGE                       ");
        _str_sql.AppendLine("         , PM_PROMOTION_ID                                        ");
        _str_sql.AppendLine("         , PM_NAME                                                ");
        _str_sql.AppendLine("         , CASE WHEN PM_WON_LOCK IS NULL THEN 0 ELSE 1 END  AS PM_WON_LOCK ");
        // The same helper is called twice. With false it gives the expression stored as
        // AUTOMATIC_ASSIGNATION_ORDER; with true it gives the clause appended after the UNION.
        _str_sql.AppendLine("         , " + GetOrderByAutomaticPromotions(false, PromotionKind) + "  AS  AUTOMATIC_ASSIGNATION_ORDER ");
        _str_sql.AppendLine("         , PM_CREDIT_TYPE                                         ");
        _str_sql.AppendLine("    FROM   PROMOTIONS                                             ");
        // GetPromotionTypeWhere wraps its ORs in parentheses so the ANDs that follow apply to
        // every type.
        // The gift promotions (Promotions.GeneratePromotionsTypeGift...) are the ones PromotionsCreditTypeGift and
        // PromotionsCreditTypeGiftWithoutRequirement count: of any type, with no schedule, with or without requirements
        if (GiftPromotions)
        {
          // The gift branch has no PM_TYPE condition. @pHasRequirements, added below on every
          // call, is used only here.
          _str_sql.AppendLine("   WHERE   PM_HAS_SCHEDULE = 0 AND PM_HAS_REQUIREMENTS = @pHasRequirements ");
        }
        else
        {
          // The type list is parenthesised, so the AND lines that follow apply to all of its ORs.
          _str_sql.AppendLine("   WHERE   " + GetPromotionTypeWhere(BonusSpin));
        }
        // This is appended straight after the WHERE condition, so " AND 1 = 2" joins the same
        // condition chain.
        _str_sql.AppendLine(_typePromoSpin);
        _str_sql.AppendLine("     AND    PM_ENABLED  = 1                                       ");
        _str_sql.AppendLine("     AND    GETDATE() BETWEEN PM_DATE_START AND PM_DATE_FINISH    ");
        _str_sql.AppendLine(GetCreditTypesWhere(SelectedCreditType));
        _str_sql.AppendLine(GetPromotionKindWhere(PromotionKind));
        _str_sql.AppendLine("   UNION ALL ");
        // The placeholder must match the six columns above in count and order: image, id 0, name '
        // ', won lock 0, order 0, credit type 0. Credit type 0 is in no credit group, so
        // PurgeAutomaticalPromotion deletes this row whenever it finds a group.
        _str_sql.AppendLine("   SELECT   CAST(NULL AS VARBINARY), 0, ' ', 0, 0, 0 ");
        _str_sql.AppendLine(GetOrderByAutomaticPromotions(true, PromotionKind));

        using (DataSet dataSet = new DataSet())
        {
          using (SqlCommand cmd = new SqlCommand(_str_sql.ToString(), SqlTrx.Connection, SqlTrx))
          {
            // AUX
            cmd.Parameters.Add("@pTypeManual", SqlDbType.Int).Value = PROMOTION_TYPE.MANUAL;
            // These type parameters are added even in the gift branch, whose SQL does not use
            // them.
            cmd.Parameters.Add("@pTypePreassigned", SqlDbType.Int).Value = PROMOTION_TYPE.PREASSIGNED;
            cmd.Parameters.Add("@pTypeMSPreassigned", SqlDbType.Int).Value = PROMOTION_TYPE.MULTISITE_PREASIGNED_PROMOTION;
            cmd.Parameters.Add("@pHasRequirements", SqlDbType.Bit).Value = HasRequirements;

            if (BonusSpin)
            {
              // The bonus-spin parameters are added only when GetPromotionTypeWhere also names
              // them, so the SQL never refers to a missing parameter.
              cmd.Parameters.Add("@pTypeBonusSpinReward", SqlDbType.Int).Value = PROMOTION_TYPE.BONUS_SPIN_REWARD;
              cmd.Parameters.Add("@pTypeBonusSpinPlay", SqlDbType.Int).Value = PROMOTION_TYPE.BONUS_SPIN_PLAY;
              cmd.Parameters.Add("@pTypeBonusSpinCashBack", SqlDbType.Int).Value = PROMOTION_TYPE.BONUS_SPIN_CASHBACK;
            }

            using (SqlDataAdapter sqlDA = new SqlDataAdapter(cmd))
            {
              sqlDA.Fill(dataSet);
              // The DataSet, the current time (passed twice), the blocked-promotion table and
              // PromotionId go to ProcessPromotions. Its table is the result, and it may change
              // Status.
              return ProcessPromotions(AccountId, NoPromotionStr, ref Status, SqlTrx, dataSet, WGDB.Now, WGDB.Now, ref DtBlockedPromotion, PromotionId);
            }
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);

        // Callers get null, not an empty table, after any failure in building, running or
        // processing the query.
        return null;
      }
    } // GetApplicablePromotionList

    public static StringBuilder AddPromotionJourneyLimitCheck(decimal PointsBet)
    {
      StringBuilder _sb = new StringBuilder();

      //Filtering by Point bet. If filter set but no bet, we want both kind of promotions.
      String _betFilter = String.Empty;
      if (PointsBet > 0)
      {
        // The bet is truncated to an integer and written into the SQL text, so 12.7 becomes
        // "ACP_POINTS = 12". A bet of zero or less adds no filter, so awards with any points
        // count.
        _betFilter = String.Format(" AND   ACP_POINTS = {0} ", (Int64)PointsBet);
      }

      _sb.AppendLine(" IF EXISTS(                                             ");
      _sb.AppendLine("    (SELECT   TOP 1 ACP_PROMO_ID                        ");
      _sb.AppendLine("       FROM   ACCOUNT_PROMOTIONS                        ");
      _sb.AppendLine("      WHERE   ACP_PROMO_ID =  @pPromoId                 ");
      _sb.AppendLine("        AND   ACP_ACCOUNT_ID = @pAccountId              ");
      _sb.AppendLine("        AND   ACP_UNIQUE_ID != @pUniqueId               ");
      _sb.AppendLine(_betFilter);
      _sb.AppendLine("        AND   ACP_CREATED >= @pOpeningTime              ");
      _sb.AppendLine("        AND   ACP_CREATED < @pClosingTime               ");
      _sb.AppendLine(" \t\t\t  AND   ACP_STATUS NOT IN ( @pError               ");
      _sb.AppendLine(" \t\t\t                          , @pCancelledNotAdded   ");
      _sb.AppendLine(" \t\t\t                          , @pCancelledByPlayer   ");
      _sb.AppendLine(" \t\t\t                          , @pCancelled        )  ");
      _sb.AppendLine(" \t\t)                                                   ");
      _sb.AppendLine(" ) AND                                                  ");
      _sb.AppendLine(" (                                                      ");
      _sb.AppendLine("   (SELECT PM_JOURNEY_LIMIT                             ");
      _sb.AppendLine("     FROM PROMOTIONS                                    ");
      _sb.AppendLine("    WHERE PM_PROMOTION_ID = @pPromoId ) = 1             ");
      _sb.AppendLine(" )                                                      ");
      _sb.AppendLine(" BEGIN                                                  ");
      _sb.AppendLine(" SET @pOncePerDayApplied = 1                            ");
      _sb.AppendLine(" END                                                    ");

      return _sb;
    }

    /// <summary>
    /// Reads the expiration type and value of one promotion. They stay at NOT_SET and 0 if the
    /// promotion is missing. If either column is NULL, GetInt32 throws and the method returns
    /// false, possibly with expirationType already set. The reader is not in a using block, so the
    /// finally is what closes it.
    /// </summary>
    private static Boolean ReadExpirationData(SqlTransaction SqlTrx, Int64 promotionId, out EXPIRATION_TYPE expirationType, out Int32 expirationValue)
    {
      SqlDataReader _sql_reader = null;

      expirationType = EXPIRATION_TYPE.EXPIRATION_TYPE_NOT_SET;
      expirationValue = 0;

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand("SELECT PM_EXPIRATION_TYPE, PM_EXPIRATION_VALUE   FROM PROMOTIONS  WHERE PM_PROMOTION_ID = @pPromoId", SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pPromoId", SqlDbType.BigInt).Value = promotionId;

          _sql_reader = _sql_cmd.ExecuteReader();
        }

        if (!_sql_reader.Read())
        {
          Log.Error("GetExpirationDate. Promo not found: " + promotionId + ".");

          return false;
        }

        expirationType = (EXPIRATION_TYPE)_sql_reader.GetInt32(0);
        expirationValue = _sql_reader.GetInt32(1);

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);

        return false;
      }
      finally
      {
        if (_sql_reader != null)
        {
          _sql_reader.Close();
        }
      }
    } // ReadExpirationData

    /// <summary>
    /// Loads one ACCOUNTS row into a new TYPE_ACCOUNT_DATA. It returns false when the account
    /// doesn't exist or the read fails (logged); accountData is then still a fresh object, possibly
    /// partly filled.
    /// </summary>
    public static Boolean ReadAccountData(SqlTransaction SqlTrx, Int64 accountId, out TYPE_ACCOUNT_DATA accountData)
    {
      accountData = new TYPE_ACCOUNT_DATA();

      try
      {
        StringBuilder _sb_account;

        _sb_account = new StringBuilder();
        _sb_account.AppendLine(" SELECT  AC_USER_TYPE, AC_HOLDER_LEVEL, AC_BLOCKED, AC_HOLDER_GENDER, AC_HOLDER_BIRTH_DATE ");
        _sb_account.AppendLine("       , ISNULL (AC_CURRENT_TERMINAL_ID, 0), AC_RE_BALANCE, AC_PROMO_RE_BALANCE ");
        _sb_account.AppendLine("       , AC_PROMO_NR_BALANCE, AC_TYPE, ISNULL(AC_HOLDER_IS_VIP, 0), AC_CREATED ");
        _sb_account.AppendLine("   FROM  ACCOUNTS ");
        _sb_account.AppendLine("  WHERE  AC_ACCOUNT_ID = @AccountId");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb_account.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@AccountId", SqlDbType.BigInt).Value = accountId;

          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {
            if (!_sql_reader.Read())
            {
              Log.Error("ReadAccountData: Account Not Found. AccountId: " + accountId);

              return false;
            }

            accountData.id = accountId;
            // A NULL AC_USER_TYPE is read as 0 and cast to ACCOUNT_TYPE.
            accountData.user_type = (ACCOUNT_TYPE)(_sql_reader.IsDBNull(0) ? 0 : _sql_reader.GetInt32(0));
            accountData.holder_level = _sql_reader.GetInt32(1);
            accountData.blocked = _sql_reader.GetBoolean(2);
            // The creation date is set before the anonymity check, so anonymous accounts keep it
            // for the created-account filters.
            accountData.created = _sql_reader.GetDateTime(11);

            // Level 0: anonymous
            if (accountData.user_type == ACCOUNT_TYPE.ACCOUNT_TYPE_ANONYMOUS || accountData.holder_level == 0)
            {
              // An anonymous type or holder level 0 both become one anonymous profile. With gender
              // NOT_SET, IsGenderAllowed is false for every mask. With birth date MinValue,
              // IsDateBirthdayCompliant is false for every filter.
              accountData.user_type = ACCOUNT_TYPE.ACCOUNT_TYPE_ANONYMOUS;
              accountData.holder_gender = ACCOUNT_HOLDER_GENDER.ACCOUNT_HOLDER_GENDER_NOT_SET;
              accountData.holder_birth_date = DateTime.MinValue;
              accountData.holder_level = 0;
            }
            else
            {
              accountData.holder_gender = (ACCOUNT_HOLDER_GENDER)_sql_reader.GetInt32(3);

              // A NULL birth date leaves the field at whatever the new TYPE_ACCOUNT_DATA holds.
              if (!_sql_reader.IsDBNull(4))
              {
                accountData.holder_birth_date = _sql_reader.GetDateTime(4);
              }
            }
            // The SQL turns a NULL current terminal into 0, so an account on no terminal reads 0
            // and is not logged in.
            accountData.terminal_id = _sql_reader.GetInt32(5);
            accountData.is_logged_in = accountData.terminal_id > 0;

            // AccountType: WIN, JACKPOT
            if (_sql_reader.GetInt32(9) == (Int32)AccountType.ACCOUNT_WIN || _sql_reader.GetInt32(9) == (Int32)AccountType.ACCOUNT_JACKPOT)
            {
              // AC_TYPE (column 9) marks win and jackpot accounts as virtual; every other account
              // type is not.
              accountData.is_virtual = true;
            }
            else
            {
              accountData.is_virtual = false;
            }

            // The three balances are passed in select order: AC_RE_BALANCE, AC_PROMO_RE_BALANCE,
            // AC_PROMO_NR_BALANCE.
            accountData.balance = new MultiPromos.AccountBalance(_sql_reader.GetDecimal(6), _sql_reader.GetDecimal(7), _sql_reader.GetDecimal(8));
            // The SQL's ISNULL(..., 0) keeps GetBoolean from meeting a NULL VIP flag.
            accountData.is_vip = _sql_reader.GetBoolean(10);
          }
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    } // ReadAccountData

    /// <summary>
    /// Reads both the awarded and the required flags.
    /// </summary>
    public static Boolean ReadPromotionFlags(Int64 promotionId, SqlTransaction transaction, out DataTable awarded, out DataTable required)
    {
      return ReadPromotionFlags(promotionId, transaction, true, out awarded, out required);
    }

    /// <summary>
    /// Runs one batch of one or two SELECTs, each ordered by flag id. Table 0 becomes awarded;
    /// table 1 becomes required only when readRequired is set. Otherwise required stays the empty
    /// table created below. On error the failure is logged and false is returned.
    /// </summary>
    public static Boolean ReadPromotionFlags(Int64 promotionId, SqlTransaction SqlTrx, Boolean readRequired, out DataTable awarded, out DataTable required)
    {
      DataSet ds = new DataSet();

      awarded = new DataTable();
      required = new DataTable();

      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();
        _sb.AppendLine("  SELECT  PF_FLAG_ID, PF_FLAG_COUNT ");
        _sb.AppendLine("    FROM  PROMOTION_FLAGS ");
        _sb.AppendLine("   WHERE  PF_PROMOTION_ID = @pPromotionId  ");
        _sb.AppendLine("     AND  PF_TYPE = @pAwarded  ");
        _sb.AppendLine("ORDER BY  PF_FLAG_ID  ");

        if (readRequired)
        {
          _sb.AppendLine("  SELECT  PF_FLAG_ID, PF_FLAG_COUNT ");
          _sb.AppendLine("    FROM  PROMOTION_FLAGS ");
          _sb.AppendLine("   WHERE  PF_PROMOTION_ID = @pPromotionId  ");
          _sb.AppendLine("     AND  PF_TYPE = @pRequired ");
          _sb.AppendLine("ORDER BY  PF_FLAG_ID  ");
        }

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pPromotionId", SqlDbType.BigInt).Value = promotionId;
          _cmd.Parameters.Add("@pAwarded", SqlDbType.Int).Value = PROMOTION_FLAG_TYPE.AWARDED;
          // @pRequired is added even when the batch has no second SELECT that uses it.
          _cmd.Parameters.Add("@pRequired", SqlDbType.Int).Value = PROMOTION_FLAG_TYPE.REQUIRED;

          using (SqlDataAdapter _sql_adap = new SqlDataAdapter(_cmd))
          {
            _sql_adap.Fill(ds);
          }

          awarded = ds.Tables[0];

          if (readRequired)
          {
            required = ds.Tables[1];
          }
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    } // ReadPromotionFlags

    /// <summary>
    /// Hours before the closing hour count as the previous day. With closingTime 6, Tuesday 03:00
    /// gives Monday while Tuesday 06:00 gives Tuesday. A closingTime of 0 never shifts the day.
    /// </summary>
    public static DayOfWeek GetWeekDay(DateTime thisDate, Int32 closingTime)
    {
      DayOfWeek weekDay;

      weekDay = thisDate.DayOfWeek;

      if (thisDate.Hour < closingTime)
      {
        weekDay = thisDate.AddDays(-1).DayOfWeek;
      }

      return weekDay;
    }

    /// <summary>
    /// Only a known gender can pass. A male account passes the NOT_SET or MEN masks, a female
    /// account passes NOT_SET or WOMEN, and an account with gender NOT_SET fails every mask,
    /// including NOT_SET.
    /// </summary>
    private static Boolean IsGenderAllowed(ACCOUNT_HOLDER_GENDER acctGender, PROMOTION_GENDER_FILTER genderMask)
    {
      Boolean genderOk = false;

      switch (acctGender)
      {
        case ACCOUNT_HOLDER_GENDER.ACCOUNT_HOLDER_GENDER_MALE:
          genderOk = genderMask == PROMOTION_GENDER_FILTER.PROMOTION_GENDER_FILTER_NOT_SET
            || genderMask == PROMOTION_GENDER_FILTER.PROMOTION_GENDER_FILTER_MEN;
          break;

        case ACCOUNT_HOLDER_GENDER.ACCOUNT_HOLDER_GENDER_FEMALE:
          genderOk = genderMask == PROMOTION_GENDER_FILTER.PROMOTION_GENDER_FILTER_NOT_SET
            || genderMask == PROMOTION_GENDER_FILTER.PROMOTION_GENDER_FILTER_WOMEN;
          break;

        case ACCOUNT_HOLDER_GENDER.ACCOUNT_HOLDER_GENDER_NOT_SET:
        default:
          genderOk = false;
          break;
      }

      return genderOk;
    }

    /// <summary>
    /// Returns false for an unknown birth date (MinValue). Otherwise the birthday filter runs first
    /// and the age filter only after it passes. The age is counted to WGDB.Now, not to dateToTest.
    /// </summary>
    public static Boolean IsDateBirthdayCompliant(DateTime dateToTest, DateTime birthDate, 
                                                   PROMOTION_BIRTHDAY_FILTER birthdayFilter, PROMOTION_BIRTHDAY_FILTER ageFilter, Int32 ageFrom, Int32 ageTo)
    {
      dateToTest = Misc.Opening(dateToTest);
      Boolean compliant = false;

      if (birthDate != DateTime.MinValue)
      {
        // The age is the calendar-year difference, minus one when this year's birthday is still
        // ahead; a difference of 24 before the birthday gives 23.
        Int32 years = WGDB.Now.Year - birthDate.Year;
        if (birthDate > WGDB.Now.AddYears(-years))
        {
          years--;
        }

        switch (birthdayFilter)
        {
          case PROMOTION_BIRTHDAY_FILTER.PROMOTION_BIRTHDAY_FILTER_NOT_SET:
            compliant = true;
            break;
          case PROMOTION_BIRTHDAY_FILTER.PROMOTION_BIRTHDAY_FILTER_DAY_ONLY:
            compliant = dateToTest.Day == birthDate.Day && dateToTest.Month == birthDate.Month;
            // In a non-leap test year, a 29 February birthday matches only 28 February.
            if (birthDate.Day == 29 && birthDate.Month == 2 && !DateTime.IsLeapYear(dateToTest.Year))
            {
              compliant = dateToTest.Day == 28 && dateToTest.Month == 2;
            }
            break;
          case PROMOTION_BIRTHDAY_FILTER.PROMOTION_BIRTHDAY_FILTER_WHOLE_MONTH:
            compliant = dateToTest.Month == birthDate.Month;
            break;
          default:
            break;
        }

        if (compliant)
        {
          switch (ageFilter)
          {
            case PROMOTION_BIRTHDAY_FILTER.PROMOTION_BIRTHDAY_FILTER_AGE_INCLUDED:
              // The included range is half-open. ageFrom 18 and ageTo 25 admit ages 18 to 24, and
              // the excluded filter admits exactly the ages outside that range.
              compliant = years >= ageFrom
                          && years < ageTo;
              break;
            case PROMOTION_BIRTHDAY_FILTER.PROMOTION_BIRTHDAY_FILTER_AGE_EXCLUDED:
              compliant = years < ageFrom
                          || years >= ageTo;
              break;
            default:
              break;
          }

        }
      }

      return compliant;
    }

    /// <summary>
    /// A NOT_SET or unknown filter leaves the account compliant. Both dates are first passed
    /// through Misc.Opening, then compared by day. The working-day filters check a range starting
    /// at the creation day; the anniversary filters match the creation day or month in a later
    /// year.
    /// </summary>
    public static Boolean IsCreatedAccountCompliant(DateTime dateToTest, DateTime createdAccountDate, 
                                                    PROMOTION_CREATED_ACCOUNT_FILTER filter, Int32 daysIncluded, Int32 anniversaryYearFrom, Int32 anniversaryYearTo)
    {
      Boolean compliant = true;
      DateTime accountCreated = Misc.Opening(createdAccountDate);
      DateTime dateTest = Misc.Opening(dateToTest);

      switch (filter)
      {
        case PROMOTION_CREATED_ACCOUNT_FILTER.PROMOTION_CREATED_ACCOUNT_FILTER_WORKING_DAY_ONLY:
          // daysIncluded 0 makes the range a single day, so only the creation day itself passes.
          compliant = CreatedAccountFilterWorkingDayRangeCompare(dateTest, accountCreated, 0);
          break;
        case PROMOTION_CREATED_ACCOUNT_FILTER.PROMOTION_CREATED_ACCOUNT_FILTER_WORKING_DAYS_INCLUDED:
          compliant = CreatedAccountFilterWorkingDayRangeCompare(dateTest, accountCreated, daysIncluded);
          break;
        case PROMOTION_CREATED_ACCOUNT_FILTER.PROMOTION_CREATED_ACCOUNT_FILTER_ANNIVERSARY_DAY_ONLY:
          compliant = CreatedAccountFilterAnniversaryRangeCompare(dateTest, accountCreated, false, anniversaryYearFrom, anniversaryYearTo);
          break;
        case PROMOTION_CREATED_ACCOUNT_FILTER.PROMOTION_CREATED_ACCOUNT_FILTER_ANNIVERSARY_WHOLE_MONTH:
          compliant = CreatedAccountFilterAnniversaryRangeCompare(dateTest, accountCreated, true, anniversaryYearFrom, anniversaryYearTo);
          break;
        default:
          break;
      }

      return compliant;
    }

    /// <summary>
    /// Works only in PromotionMode. It walks the configured credit order (default "NR:RE:PO"), and
    /// at the first group that has any row it marks every row outside that group Deleted. For
    /// example, with no NR rows but some credit type 3 rows, only the type 3 rows stay. If no group
    /// matches, nothing is removed.
    /// </summary>
    private static void PurgeAutomaticalPromotion(ref DataTable dt)
    {
      if (!GeneralParam.GetBoolean("Features", "PromotionMode", false))
      {
        return;
      }

      // Keep only the promotions of the first credit type (by configured order) that has any promotion
      foreach (String _order in GeneralParam.GetString("Credits", "PromotionOrder", "NR:RE:PO").Split(':'))
      {
        if (AnyPromotionType(_order, dt))
        {
          DeletePromotionDateTable(_order, ref dt);

          return;
        }
      }
    } // PurgeAutomaticalPromotion

    private static String GetPromotionTypeWhere(Boolean BonusSpin)
    {
      StringBuilder _sb = new StringBuilder();

      _sb.AppendLine("      PM_TYPE = @pTypeManual          ");
      _sb.AppendLine("  OR  PM_TYPE = @pTypePreassigned     ");
      _sb.AppendLine("  OR  PM_TYPE = @pTypeMSPreassigned     ");

      if (BonusSpin)
      {
        _sb.AppendLine("  OR  PM_TYPE = @pTypeBonusSpinCashBack ");
        _sb.AppendLine("  OR  PM_TYPE = @pTypeBonusSpinReward   ");
        _sb.AppendLine("  OR  PM_TYPE = @pTypeBonusSpinPlay     ");
      }
      // The ORs are parenthesised so that a caller appending AND conditions applies them to every
      // type.
      return String.Format(" ( {0} ) ", _sb.ToString());
    }

    /// <summary>
    /// Both ends are inclusive and compared by date only. daysIncluded 3 accepts the creation day
    /// and the three days after it.
    /// </summary>
    private static Boolean CreatedAccountFilterWorkingDayRangeCompare(DateTime dateToTest, DateTime startDate, Int32 daysIncluded)
    {
      DateTime endDate = startDate.AddDays(daysIncluded);
      dateToTest = dateToTest - dateToTest.TimeOfDay; 
      startDate = startDate - startDate.TimeOfDay; 
      endDate = endDate - endDate.TimeOfDay;

      return dateToTest >= startDate && dateToTest <= endDate;
    }

    private static Boolean CreatedAccountFilterAnniversaryRangeCompare(DateTime dateToTest, DateTime startDate,
                                                    Boolean anniversaryWholeMonth, Int32 anniversaryYearFrom, Int32 anniversaryYearTo)
    {
      Boolean compliant = false;
      Boolean anniversaryDate = false;

      dateToTest = dateToTest - dateToTest.TimeOfDay;
      startDate = startDate - startDate.TimeOfDay;

      if (anniversaryWholeMonth)
      {
        // The creation year is excluded, so the creation day or month is never its own
        // anniversary.
        anniversaryDate = (startDate.Month == dateToTest.Month && startDate.Year != dateToTest.Year);
      }
      else
      {
        anniversaryDate = (startDate.Day == dateToTest.Day && startDate.Month == dateToTest.Month && startDate.Year != dateToTest.Year);
      }

      compliant = anniversaryDate;
      // A year range applies only when anniversaryYearFrom is nonzero. Created in year Y, with
      // from 1 and to 3, anniversaries pass only in Y+1 through Y+3. With from 0, any later year
      // passes and anniversaryYearTo is ignored.
      if (anniversaryDate && anniversaryYearFrom != 0)
      {
        Int32 yearFromRange = startDate.Year + anniversaryYearFrom;
        Int32 yearToRange = startDate.Year + anniversaryYearTo;
        Int32 yearDateToTest = dateToTest.Year;

        compliant = yearDateToTest >= yearFromRange && yearDateToTest <= yearToRange;
      }

      return compliant;
    }

    private static void DeletePromotionDateTable(String ord, ref DataTable dt)
    {
      foreach (DataRow _row in dt.Rows)
      {
        // Rows outside the group are marked Deleted, not removed from the table. Readers of the
        // table have to skip them.
        if (!ValidateCreditTypeValue((Int32)_row["PM_CREDIT_TYPE"], ord))
        {
          _row.Delete();
        }
      }
    } // DeletePromotionDateTable

    private static Boolean AnyPromotionType(String ord, DataTable dt)
    {
      Boolean _found = false;

      foreach (DataRow _row in dt.Rows)
      {
        if (ValidateCreditTypeValue((Int32)_row["PM_CREDIT_TYPE"], ord))
        {
          _found = true;
          break;
        }
      }

      return _found;
    } // AnyPromotionType

    /// <summary>
    /// Maps a credit type to an order token: "NR" covers 1, 2 and 7, "RE" covers 3 and "PO" covers
    /// 4. Any other token, or credit type 0 of the placeholder row, matches nothing.
    /// </summary>
    private static Boolean ValidateCreditTypeValue(Int32 creditType, String ord)
    {
      Boolean _valid = false;

      switch (ord)
      {
        case "NR":
          _valid = creditType == 1 || creditType == 2 || creditType == 7;
          break;

        case "RE":
          _valid = creditType == 3;
          break;

        case "PO":
          _valid = creditType == 4;
          break;

        default:
          break;
      }

      return _valid;
    } // ValidateCreditTypeValue

  } // Promotion
}
