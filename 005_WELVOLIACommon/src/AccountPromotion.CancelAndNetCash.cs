/*
 * Cancels one account promotion inside the caller's transaction, stamps an expiry date on
 * pre-assigned promotion rows, and reads net-cash and promotion totals from the database.
 * Cancelling follows one of two paths. Points promotions go to the gift-instance cancel. All
 * others run a fixed sequence on Trx: balance call, operation insert, eligibility query, promotion
 * cancel with movement collection, operation balance, movement saves and an optional voucher. The
 * two net-cash readers build T-SQL text, open their own DB_TRX and return 0 when anything throws.
 * The two private converters map non-redeemable credit types, one driven by general parameters and
 * one by a fixed table.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Collections;
using System.Text;

namespace WELVOLIA.Common
{
  public partial class AccountPromotion : Promotion.TYPE_PROMOTION_DATA
  {

    #region Trx_CancelPromotion

    /// <summary>
    /// Cancels the first promotion of the table (or its gift instance for promotions per points)
    /// </summary>
    /// <param name="AccountPromotions"></param>
    /// <param name="CardData"></param>
    /// <param name="Cashiersession"></param>
    /// <param name="Voucher"></param>
    /// <param name="Message"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public static Boolean Trx_CancelPromotion(DataTable AccountPromotions, CardData CardData, CashierSessionInfo Cashiersession, out ArrayList Voucher, out String Message, SqlTransaction Trx)
    {
      Int64 _operation_id;
      Int64 _unique_id;
      Int64 _gift_instance_id;
      Int64 _out_id;
      Decimal _out_amount;
      ACCOUNT_PROMO_CREDIT_TYPE _credit_type;
      GiftInstance _gift_instance;
      GiftInstance.GIFT_INSTANCE_MSG _gift_msg;
      MultiPromos.PromoBalance _promo_balance;
      MultiPromos.AccountBalance _account_balance;
      Promotion.PROMOTION_TYPE _promo_type;
      TYPE_SPLITS _splits;
      AccountMovementsTable _account_movements;
      CashierMovementsTable _cashier_movements;
      Int32 _voucher_mode;
      String _error_msg;
      String _msg_title;
      MessageBoxIcon _msg_icon;
      StringBuilder _sb;
      Object _obj;

      // Message starts as the generic cannot-cancel text and Voucher as an empty list, so every
      // early false return leaves these values; only a failed gift-instance cancel replaces
      // Message with its own text.
      Message = Resource.String("STR_PROMOTION_ERROR_MSG_CANT_CANCEL");
      Voucher = new ArrayList();

      try
      {
        // A null or empty table fails at once; only row 0 is cancelled, although the whole table
        // is later handed to the voucher builder.
        if (AccountPromotions == null || AccountPromotions.Rows.Count < 1)
        {
          return false;
        }

        // Row layout is positional: column 0 holds the unique id, 4 the credit type and 7 the
        // promotion type; a changed column order breaks these casts.
        _credit_type = (ACCOUNT_PROMO_CREDIT_TYPE)AccountPromotions.Rows[0][4];
        _unique_id = (Int64)AccountPromotions.Rows[0][0];
        _promo_type = (Promotion.PROMOTION_TYPE)AccountPromotions.Rows[0][7];

        // Points promotions are cancelled through their gift instance and return here, so the code
        // below creates no operation, movements or promotion voucher for them.
        if (_promo_type == Promotion.PROMOTION_TYPE.PER_POINTS_NOT_REDEEMABLE || _promo_type == Promotion.PROMOTION_TYPE.PER_POINTS_REDEEMABLE)
        {
          // The gift instance is looked up from the promotion's unique id; if none is found the
          // cancel fails.
          if (!GetGiftInstanceId(_unique_id, out _gift_instance_id, Trx))
          {
            return false;
          }

          _gift_instance = new GiftInstance();
          _gift_instance.DB_ReadInstaceAndGift(_gift_instance_id, Trx);

          // CancelInstance fills Voucher itself; on failure its message code is turned into user
          // text, while the title and icon are discarded.
          if (!GiftInstance.CancelInstance(_gift_instance, Cashiersession, out Voucher, out _gift_msg, Trx))
          {
            _gift_instance.GetMessage(_gift_msg, out Message, out _msg_title, out _msg_icon);

            return false;
          }

          return true;
        }

        // Called with a zero delta, so the balance amount does not change; its outputs are unused
        // and only success is checked, before this method writes anything of its own.
        if (!MultiPromos.Trx_UpdateAccountBalance(CardData.AccountId, MultiPromos.AccountBalance.Zero, out _account_balance, out _out_amount, out _out_id, Trx))
        {
          return false;
        }

        // Split parameters are read before the operation insert, so a failure here stops the
        // method before it writes an operation row; they are used only by the voucher.
        if (!Split.ReadSplitParameters(out _splits))
        {
          return false;
        }

        // The operation is inserted with zero amounts; its id links the balance set later and the
        // voucher. Rows written so far stay pending in the caller's Trx, which this method never
        // commits or rolls back.
        if (!Operations.DB_InsertOperation(OperationCode.PROMOTION, CardData.AccountId, Cashiersession.CashierSessionId, 0, 0, (Currency)0m, (Currency)0m, 0, 0, String.Empty, out _operation_id, out _error_msg, Trx))
        {
          Log.Error("DB_CardCreditRedeem. Error llamando a DB_InsertOperation. CardId: " + CardData.AccountId);

          return false;
        }

        // Re-checks in the database that the promotion is still active or redeemed, not attached
        // to a play session and not played; a promotion already in play is not cancelled.
        _sb = new StringBuilder();
        _sb.AppendLine("  SELECT   ACP_UNIQUE_ID ");
        _sb.AppendLine("    FROM   ACCOUNT_PROMOTIONS WITH(INDEX(PK_account_promotions))  ");
        _sb.AppendLine("   WHERE   ACP_UNIQUE_ID  = @pUniqueId                            ");
        _sb.AppendLine("     AND   ACP_STATUS     IN (@pStatusActive, @pStatusRedeemed)   ");
        _sb.AppendLine("     AND   ACP_PLAY_SESSION_ID IS NULL                            ");
        _sb.AppendLine("     AND   ACP_PLAYED = 0                                         ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pUniqueId", SqlDbType.BigInt).Value = _unique_id;
          _sql_cmd.Parameters.Add("@pStatusActive", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.ACTIVE;
          _sql_cmd.Parameters.Add("@pStatusRedeemed", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.REDEEMED;

          _obj = _sql_cmd.ExecuteScalar();

          // No matching row means the promotion no longer qualifies, so the method stops before
          // any movement is built.
          if (_obj == null || _obj == DBNull.Value)
          {
            return false;
          }

          _unique_id = (Int64)_obj;
        }

        // Both tables are filled by Trx_CancelByCashierPromotion and written only after the
        // promotion cancel and the operation balance succeed.
        _account_movements = new AccountMovementsTable(Cashiersession);
        _cashier_movements = new CashierMovementsTable(Cashiersession);

        // Only the first row is cancelled; the returned promotion balance becomes the operation's
        // balance in the next step.
        if (!Trx_CancelByCashierPromotion(AccountPromotions.Rows[0], _account_movements, _cashier_movements, null, out _promo_balance, Trx))
        {
          return false;
        }

        if (!Operations.Trx_SetOperationBalance(_operation_id, _promo_balance.Balance, Trx))
        {
          return false;
        }

        // Account movements are saved before cashier movements; a failure in either returns false
        // with the earlier writes still pending in Trx.
        if (!_account_movements.Save(Trx))
        {
          return false;
        }

        if (!_cashier_movements.Save(Trx))
        {
          return false;
        }

        // A missing or non-numeric parameter counts as 0, which prints no voucher and leaves
        // Voucher empty; 1 and values above 1 both print, differing only in the flag passed to
        // PromoLost.
        if (!Int32.TryParse(Misc.ReadGeneralParams("Cashier.Voucher", "VoucherOnPromotionCancelled"), out _voucher_mode))
        {
          _voucher_mode = 0;
        }

        if (_voucher_mode > 0)
        {
          if (!VoucherBuilder.PromoLost(CardData.VoucherAccountInfo(false, (DrawTicket)null), CardData.AccountId, _splits, _voucher_mode == 1, AccountPromotions, false, _operation_id, PrintMode.Print, Trx, out Voucher))
          {
            return false;
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        // Any exception is logged and reported as false with the preset Message.
        Log.Exception(_ex);
      }

      return false;
    } // Trx_CancelPromotion

    #endregion

    #region SetExpirationLimitPre-AsignedPromoOnCreation
    /// <summary>
    /// SetExpirationLimitPre-AsignedPromoOnCreation
    /// </summary>
    /// <param name="AccountPromotions"></param>
    /// <param name="DateFinish"></param>
    /// <returns></returns>
    public static Boolean SetExpirationLimitPreAsignedPromoOnCreation(DataTable AccountPromotions, DateTime DateFinish)
    {
      try
      {
        // Only the in-memory rows change; nothing is written to the database. A null or empty
        // table returns true.
        if (AccountPromotions != null && AccountPromotions.Rows.Count > 0)
        {
          foreach (DataRow _dr_selected in AccountPromotions.Rows)
          {
            // Column 7 holds the promotion type; both pre-assigned types get the same expiration,
            // and other types are left alone.
            if ((Promotion.PROMOTION_TYPE)_dr_selected[7] == Promotion.PROMOTION_TYPE.PREASSIGNED)
            {
              _dr_selected[SQL_COLUMN_ACP_EXPIRATION] = DateFinish;
            }
            if ((Promotion.PROMOTION_TYPE)_dr_selected[7] == Promotion.PROMOTION_TYPE.MULTISITE_PREASIGNED_PROMOTION)
            {
              _dr_selected[SQL_COLUMN_ACP_EXPIRATION] = DateFinish;
            }
          }
        }
      }
      catch
      {
        // Any failure, such as a type cell that cannot be cast, returns false; rows already
        // updated keep the new date.
        return false;
      }

      return true;
    }

    #endregion

    #region GetNetCashByAccount

    /// <summary>
    /// Gets the accumulative of net winning by account
    /// </summary>
    /// <param name="AccountId">Account Id to calculate</param> 
    /// <returns>Accumulative of net winning by account</returns>
    public static Decimal GetNetCashByAccount(Int32 AccountId, Promotion.PROMOTION_TYPE PromoType, Boolean IsAutomatic = true)
    {
      StringBuilder _sql_sb;
      Decimal _cashin;
      Decimal _cashout;

      _cashin = 0;
      _cashout = 0;

      try
      {
        // Builds one SELECT with two scalar subqueries: column 0 sums movements of types 1 and 44
        // for the account, column 1 sums what the account lost across play sessions.
        _sql_sb = new StringBuilder();
        _sql_sb.AppendLine(" SELECT                                                                                ");
        _sql_sb.AppendLine("      ( SELECT ISNULL(SUM(AM_ADD_AMOUNT),0)                                            ");
        _sql_sb.AppendLine("       FROM ACCOUNT_MOVEMENTS                                                          ");
        _sql_sb.AppendLine("       WHERE  AM_TYPE IN (1, 44)                                                       ");
        _sql_sb.AppendLine("       AND AM_ACCOUNT_ID = @pAccountId                                                 ");

        // Automatic mode looks back @pDaysLimit days from today's opening, with both ends
        // included; otherwise only movements after the opening count.
        if (IsAutomatic)
        {
          _sql_sb.AppendLine("       AND   AM_DATETIME >= DATEADD(DD, -1 * @pDaysLimit, @OpeningDate)              ");
          _sql_sb.AppendLine("       AND   AM_DATETIME <= @OpeningDate                 )               ,           ");
        }
        else
        {
          _sql_sb.AppendLine("       AND   AM_DATETIME > @OpeningDate)               ,                             ");
        }

        // Each session contributes initial balance plus cash in minus final balance. A session
        // started with 100, fed 50 and ended at 30 adds 120.
        _sql_sb.AppendLine("     ( SELECT ISNULL(SUM(PS_INITIAL_BALANCE + PS_CASH_IN - PS_FINAL_BALANCE) ,0)       ");
        _sql_sb.AppendLine("     \tFROM PLAY_SESSIONS                                                               ");

        // Automatic mode takes sessions finished in the window before the opening, with the
        // opening itself excluded; otherwise it takes sessions of nonzero type started after the
        // opening.
        if (IsAutomatic)
        {
        _sql_sb.AppendLine("     \tWHERE PS_ACCOUNT_ID = @pAccountId                                              ");
        _sql_sb.AppendLine("     \tAND   PS_FINISHED >= DATEADD(DD, -1 * @pDaysLimit, @OpeningDate)               ");
        _sql_sb.AppendLine("     \tAND   PS_FINISHED < @OpeningDate                 )                             ");
      }
        else
        {
          _sql_sb.AppendLine("     \tWHERE PS_ACCOUNT_ID = @pAccountId                                                ");
          _sql_sb.AppendLine("        AND PS_TYPE != 0                                                               ");
          _sql_sb.AppendLine("     \tAND   PS_STARTED > @OpeningDate)                                                 ");
        }

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sql_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.Int).Value = AccountId;
            // @pDaysLimit is bound in both modes, though only the automatic text uses it.
            _sql_cmd.Parameters.Add("@pDaysLimit", SqlDbType.Int).Value = WELVOLIA.Common.Promotion.NumDaysForNetWinEvaluate();
            _sql_cmd.Parameters.Add("@OpeningDate", SqlDbType.DateTime).Value = Misc.TodayOpening();

            using (SqlDataReader _sql_rd = _sql_cmd.ExecuteReader())
            {
              if (_sql_rd.Read())
              {
                _cashin = Convert.ToDecimal(_sql_rd[0]);
                Decimal _playSession = Convert.ToDecimal(_sql_rd[1]);
                var _uplift = (decimal)WELVOLIA.Common.Promotion.NetCashPercentage();

                // The result is session loss plus a percentage of the cash-in sum: with loss 120,
                // cash in 200 and a percentage of 10, it returns 120 + 20 = 140.
                return _playSession + (_cashin * (_uplift / 100));
              }
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      // Errors are logged and yield 0, the same value an account with no activity gets.
      return 0;
    } // GetNetCashByAccount

    #endregion

    #region GetNetCashRedeemedByAccountAndPromotion

    /// <summary>
    /// Gets the sum of the prizes of the account's promotion (automatic and manual)
    /// </summary>
    /// <param name="AccountId">Account Id to calculate</param> 
    /// <returns>Accumulative of net winning by account</returns>
    public static Decimal GetNetCashRedeemedByAccountAndPromotion(Int32 AccountId, Int64 PromotionId)
    {
      StringBuilder _sql_sb;
      Decimal _automatic;
      Decimal _manual;

      _automatic = 0;
      _manual = 0;

      try
      {
        _sql_sb = new StringBuilder();
        // The batch first reads, from a matching promotion, its day distance to today's opening
        // and its creation time of day. If none matches, @pDaysLastActive stays NULL, no result
        // set is produced and the method returns 0.
        _sql_sb.AppendLine("Declare @pDaysLastActive as int                                                             ");
        _sql_sb.AppendLine("Declare @pOpeningHour AS time = CONVERT(TIME, @pOpeningDate)                                ");
        _sql_sb.AppendLine("Declare @pOpeningHourPromo AS time                                                          ");
        _sql_sb.AppendLine("                                                                                            ");
        _sql_sb.AppendLine("SELECT  @pDaysLastActive = DATEDIFF(DAY, acp_created, @pOpeningDate),                       ");
        _sql_sb.AppendLine("        @pOpeningHourPromo = CONVERT(TIME, acp_created)                                     ");
        _sql_sb.AppendLine("  FROM  ACCOUNT_PROMOTIONS                                                                  ");
        _sql_sb.AppendLine(" WHERE  ACP_ACCOUNT_ID = @pAccountId                                                        ");
        _sql_sb.AppendLine("   AND  ACP_CREATED >= DATEADD(DD, -1 * @pDaysLimit, @pOpeningDate)                         ");
        _sql_sb.AppendLine("   AND  ACP_CREATED <= @pOpeningDate                                                        ");
        _sql_sb.AppendLine("     AND  ACP_PROMO_TYPE  IN (  @pBonusSpinCashback                                         ");
        _sql_sb.AppendLine("                             ,  @pBonusSpinPlay                                             ");
        _sql_sb.AppendLine("                             ,  @pBonusSpinReward)                                          ");
        _sql_sb.AppendLine("     AND ACP_STATUS       IN (  @pRedeemed                                                  ");
        _sql_sb.AppendLine("                             ,  @pExpired                                                   ");
        _sql_sb.AppendLine("                             ,  @pCancelledByPlayer                                         ");
        _sql_sb.AppendLine("                             ,  @pActive   )                                                ");
        _sql_sb.AppendLine("   AND  ACP_PROMO_ID = @pPromoId                                                            ");
        _sql_sb.AppendLine("                                                                                            ");
        // The window shrinks to the matched promotion's age: with a limit of 30 days and a
        // promotion created 5 days before the opening, only the last 5 days are summed.
        _sql_sb.AppendLine("IF(@pDaysLastActive IS NOT NULL)                                                            ");
        _sql_sb.AppendLine(" BEGIN                                                                                      ");
        _sql_sb.AppendLine("  SET @pDaysLimit = CASE WHEN @pDaysLimit > @pDaysLastActive THEN @pDaysLastActive          ");
        _sql_sb.AppendLine("                 ELSE @pDaysLimit                                                           ");
        _sql_sb.AppendLine("          END                                                                               ");
        _sql_sb.AppendLine("                                                                                            ");
        // A promotion whose creation time of day equals the opening time is labelled automatic,
        // otherwise manual. The compared time comes from the single promotion read above, so every
        // row falls in the same column.
        _sql_sb.AppendLine(" SELECT   CASE WHEN @pOpeningHourPromo = @pOpeningHour  THEN  'AUTOMATICA'                  ");
        _sql_sb.AppendLine("               ELSE                                           'MANUAL'                      ");
        _sql_sb.AppendLine("          END                                                            AS  ORIGIN,        ");
        _sql_sb.AppendLine("\t        CASE WHEN @pOpeningHourPromo = @pOpeningHour THEN ISNULL(SUM(ACP_TOTAL_PRIZE),0)  ");
        _sql_sb.AppendLine("\t            ELSE 0                                                                        ");
        _sql_sb.AppendLine("          END AS AUTOMATIC_AMOUNT,                                                          ");
        _sql_sb.AppendLine("\t        CASE WHEN @pOpeningHourPromo != @pOpeningHour THEN ISNULL(SUM(ACP_TOTAL_PRIZE),0) ");
        _sql_sb.AppendLine("\t\t\t         ELSE 0                                                                       ");
        _sql_sb.AppendLine("          END AS MANUAL_AMOUNT                                                              ");
        _sql_sb.AppendLine("   FROM   ACCOUNT_PROMOTIONS                                                                ");
        _sql_sb.AppendLine("   WHERE  ACP_CREATED >= DATEADD(DD, -1 * @pDaysLimit, @pOpeningDate)                       ");
        _sql_sb.AppendLine("     AND  ACP_CREATED <= @pOpeningDate                                                      ");
        _sql_sb.AppendLine("     AND  ACP_PROMO_TYPE  IN (  @pBonusSpinCashback                                         ");
        _sql_sb.AppendLine("                             ,  @pBonusSpinPlay                                             ");
        _sql_sb.AppendLine("                             ,  @pBonusSpinReward)                                          ");
        _sql_sb.AppendLine("     AND ACP_STATUS       IN (  @pRedeemed                                                  ");
        _sql_sb.AppendLine("                             ,  @pExpired                                                   ");
        _sql_sb.AppendLine("                             ,  @pCancelledByPlayer                                         ");
        _sql_sb.AppendLine("                             ,  @pActive   )                                                ");
        _sql_sb.AppendLine("     AND  ACP_ACCOUNT_ID = @pAccountId                                                      ");
        _sql_sb.AppendLine("     AND  ACP_PROMO_ID = @pPromoId                                                          ");
        // Grouping by the unique id gives one row per promotion record, so the loop below adds up
        // each record's total prize.
        _sql_sb.AppendLine("GROUP BY   ACP_CREATED, acp_account_id , ACP_UNIQUE_ID, acp_cash_in , acp_promo_id          ");
        _sql_sb.AppendLine("ORDER BY ACP_ACCOUNT_ID, ACP_UNIQUE_ID DESC, ACP_CREATED DESC                               ");
        _sql_sb.AppendLine("                                                                                            ");
        _sql_sb.AppendLine("END          ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sql_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.Int).Value = AccountId;
            _sql_cmd.Parameters.Add("@pPromoId", SqlDbType.Int).Value = PromotionId;
            _sql_cmd.Parameters.Add("@pDaysLimit", SqlDbType.Int).Value = WELVOLIA.Common.Promotion.NumDaysForNetWinEvaluate();
            _sql_cmd.Parameters.Add("@pOpeningDate", SqlDbType.DateTime).Value = Misc.TodayOpening();
            _sql_cmd.Parameters.Add("@pBonusSpinCashback", SqlDbType.Int).Value = Promotion.PROMOTION_TYPE.BONUS_SPIN_CASHBACK;
            _sql_cmd.Parameters.Add("@pBonusSpinPlay", SqlDbType.Int).Value = Promotion.PROMOTION_TYPE.BONUS_SPIN_PLAY;
            _sql_cmd.Parameters.Add("@pBonusSpinReward", SqlDbType.Int).Value = Promotion.PROMOTION_TYPE.BONUS_SPIN_REWARD;
            _sql_cmd.Parameters.Add("@pRedeemed", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.REDEEMED;
            _sql_cmd.Parameters.Add("@pActive", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.ACTIVE;
            _sql_cmd.Parameters.Add("@pExpired", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.EXPIRED;
            _sql_cmd.Parameters.Add("@pCancelledByPlayer", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.CANCELLED_BY_PLAYER;

            using (SqlDataReader _sql_rd = _sql_cmd.ExecuteReader())
            {
              // Automatic and manual amounts are added together, so the split only decides which
              // column carries each prize, not the total.
              while (_sql_rd.Read())
              {
                _automatic += Convert.ToDecimal(_sql_rd[1]);
                _manual += Convert.ToDecimal(_sql_rd[2]);
              }
              return _automatic + _manual;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      // Errors are logged and give 0.
      return 0;
    } // GetNetCashRedeemedByAccountAndPromotion

    #endregion

    #region GetTotalAssignedPromotion

    /// <summary>
    /// Gets the sum of assigned promotions by PromoId
    /// </summary>
    /// <param name="PromotionId">Promotion Id to calculate</param> 
    /// <param name="SqlTrx">The caller's transaction; with none, its own is opened</param>
    /// <returns>Accumulative of assigned promoción by account</returns>
    public static Decimal GetTotalAssignedPromotion(Int64 PromotionId, SqlTransaction SqlTrx = null)
    {
      try
      {
        StringBuilder _sql_sb;
        _sql_sb = new StringBuilder();

        // Sums cash in for every account promotion with this promotion id, across all accounts and
        // statuses; ISNULL makes an unmatched id return one row holding 0.
        _sql_sb.AppendLine("        SELECT   ISNULL(SUM(ACP_CASH_IN),0)               ");
        _sql_sb.AppendLine("          FROM   ACCOUNT_PROMOTIONS                       ");
        _sql_sb.AppendLine("         WHERE   ACP_PROMO_ID = @pPromotionId             ");

        // A DB_TRX is opened only when the caller passed no transaction; a null using resource
        // disposes nothing, so the caller's transaction stays open.
        using (DB_TRX _db_trx = (SqlTrx == null) ? new DB_TRX() : null)
        {
          SqlTransaction _sql_trx = SqlTrx ?? _db_trx.SqlTransaction;

          using (SqlCommand _sql_cmd = new SqlCommand(_sql_sb.ToString(), _sql_trx.Connection, _sql_trx))
          {
            _sql_cmd.Parameters.Add("@pPromotionId", SqlDbType.Int).Value = PromotionId;

            using (SqlDataReader _sql_rd = _sql_cmd.ExecuteReader())
            {
              if (_sql_rd.Read())
              {
                return Convert.ToDecimal(_sql_rd[0]);
              }
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      // On error it logs and returns 0.
      return 0;
    } // GetTotalAssignedPromotion

    #endregion

    #region NonRedeemable Conversion

    /// <summary>
    /// Maps a non-redeemable credit type in two steps driven by Cashier general parameters: NR1 may
    /// first be re-read as NR2 or NR3, then the resulting NR type may become UNR1 or UNR2.
    /// </summary>
    private static ACCOUNT_PROMO_CREDIT_TYPE ConditionallyConvertNonRedeemableCreditType(ACCOUNT_PROMO_CREDIT_TYPE CreditType) 
    {
      Int32 _param;

      // Promotion.NR1AsNR values 2 and 3 remap NR1; any other value keeps NR1.
      if (CreditType == ACCOUNT_PROMO_CREDIT_TYPE.NR1)
      {
        _param = GeneralParam.GetInt32("Cashier", "Promotion.NR1AsNR");

        switch (_param)
        {
          case 2:
            CreditType = ACCOUNT_PROMO_CREDIT_TYPE.NR2;

            break;

          case 3:
            CreditType = ACCOUNT_PROMO_CREDIT_TYPE.NR3;

            break;

          default:
            break;
        }
      }

      // Each NR type reads its own AsUNR parameter; any other credit type returns unchanged
      // without reading one.
      switch (CreditType)
      {
        case ACCOUNT_PROMO_CREDIT_TYPE.NR1:
          _param = GeneralParam.GetInt32("Cashier", "Promotion.NR1AsUNR");
          break;

        case ACCOUNT_PROMO_CREDIT_TYPE.NR2:
          _param = GeneralParam.GetInt32("Cashier", "Promotion.NR2AsUNR");
          break;

        case ACCOUNT_PROMO_CREDIT_TYPE.NR3:
          _param = GeneralParam.GetInt32("Cashier", "Promotion.NR3AsUNR");
          break;

        default:
          return CreditType;
      }

      // For example, NR1 with NR1AsNR = 3 becomes NR3, and NR3AsUNR = 2 then returns UNR2; a
      // parameter of 0 or any unlisted value returns the type from step one.
      switch (_param)
      {
        case 1:
          return ACCOUNT_PROMO_CREDIT_TYPE.UNR1;

        case 2:
          return ACCOUNT_PROMO_CREDIT_TYPE.UNR2;

        case 0:
        default:
          return CreditType;
      }
    }

    /// <summary>
    /// Folds credit types onto NR1 or NR2 by a fixed table: NR1, UNR1 and NR3 give NR1, NR2 and
    /// UNR2 give NR2, and every other type comes back unchanged.
    /// </summary>
    private static ACCOUNT_PROMO_CREDIT_TYPE ConvertNonRedeemableToNR1orNR2(ACCOUNT_PROMO_CREDIT_TYPE CreditType) 
    {
      switch (CreditType)
      {
        case ACCOUNT_PROMO_CREDIT_TYPE.NR1:
        case ACCOUNT_PROMO_CREDIT_TYPE.UNR1:
        case ACCOUNT_PROMO_CREDIT_TYPE.NR3:
          return ACCOUNT_PROMO_CREDIT_TYPE.NR1;

        case ACCOUNT_PROMO_CREDIT_TYPE.NR2:
        case ACCOUNT_PROMO_CREDIT_TYPE.UNR2:
          return ACCOUNT_PROMO_CREDIT_TYPE.NR2;

        default:
          return CreditType;
      }
    }

    #endregion

  }
}
