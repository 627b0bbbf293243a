/*
 * Builds account-promotion rows in a caller-supplied DataTable, along with the values those rows
 * need. The main AddPromotionToAccount overload works through these steps in order: it sets an
 * expiration date from the promotion's expiration settings and the gaming-day opening, adds
 * pyramidal and promo-game extras to the awarded amount, and checks recharge or points
 * requirements. It then attaches UNR tax figures and appends the row only once the final credit
 * type accepts it. The short overload writes a fixed immediate-credit row. GetPromoGamePriceValues
 * and GeneratePromotionPyramidPrize feed the main overload, SetNextStatus_PromoGamePromotions
 * moves existing promo-game rows to their next status, and Trx_ActivatePromotion forwards to a
 * longer overload with fixed arguments. The row builders and both helpers catch their own
 * exceptions and report failure as a false result.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Enums;
using Bralavia.Buckets.Services;
using Bralavia.LoyaltyProgram;
using Bralavia.Promotions;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using Bralavia.Logger;
using Bralavia.Operations;
using Bralavia.Taxes;
using WELVOLIA.CommonA;
using WELVOLIA.CommonA.Entities;
using PROMOTION_TYPE = Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE;
using PrizeType = Bralavia.Constants.Legacy.Promotions.PrizeType;

namespace WELVOLIA.Common
{
  public partial class AccountPromotion : Promotion.TYPE_PROMOTION_DATA
  {

    #region Public Functions

    #region AddPromotionToAccount

    /// <summary>
    /// Private method that fills the promotion row with all the necessary data
    /// </summary>
    private static Boolean AddPromotionToAccount(Int64 OperationId,
                                                 Int64 UniqueId,
                                                 Int64 AccountId,
                                                 Int32 AccountLevel,
                                                 Currency TotalRecharged,
                                                 Points TotalPoints,
                                                 ACCOUNT_PROMO_STATUS PromoStatus,
                                                 Currency AwardedAmount,
                                                 AccountPromotion AccountPromotion,
                                                 AccountPromotion Main_AccountPromotion,
                                                 String ImportFilename,
                                                 DataTable DtAccountsPromo,
                                                 Boolean InsertFirst,
                                                 DateTime? OpeningTime = default(DateTime?))
    {
      ACCOUNT_PROMO_CREDIT_TYPE _redeemable;
      DataRow _account_promo;
      DateTime _now;
      DateTime _now_opening;
      DateTime _expiration_date;
      TimeSpan _ts;

      // _redeemable starts as the promotion's configured credit type and may be rewritten twice
      // below; its final value decides whether the row is stored and how.
      _redeemable = AccountPromotion.credit_type;

      decimal _promoPyramidPrize;
      // Promo-game values default to zero, so the promo-game columns are written as 0 when the
      // PromoGames feature is off.
      decimal _promoGamePriceValue = 0;
      decimal _promoGamePricePctCostReturn = 0;
      decimal _promoGameReturnPriceValue = 0;

      try
      {
        // Get Now and Now Opening dates
        _now = WGDB.Now;

        // A caller-supplied OpeningTime replaces the current gaming-day opening, so the days-based
        // expiration is counted from the given day instead.
        if(OpeningTime == null)
        {
          _now_opening = WELVOLIA.CommonA.Misc.TodayOpening();
        }
        else
        {
          _now_opening = OpeningTime.Value;
        }

        // This default of now plus 24 hours survives when the expiration type is neither days nor
        // hours, or when expiration_value is negative.
        _expiration_date = _now.AddHours(24);

        switch (AccountPromotion.expiration_type)
        {
          case Promotion.EXPIRATION_TYPE.EXPIRATION_TYPE_DAYS:

            if (AccountPromotion.expiration_value > 0)
            {
              //If the promotion expire in 1 day but this date is less than 1 hour for next opening, 
              //then the promotion will be valid until the second day.
              var tomorrow = _now_opening.AddDays(1);
              _ts = tomorrow - _now;
              // Example: opening 08:00 on day D, now D+1 07:30, expiration_value 1. Tomorrow is
              // D+1 08:00 and _ts is 0.5 hours, so expiration becomes D+2 08:00 instead of D+1
              // 08:00. With expiration_value 3 this rule is skipped and the result is D+3 08:00,
              // counted from the opening, not from now.
              if (AccountPromotion.expiration_value == 1 && _ts.TotalHours <= 1)
              {
                _expiration_date = tomorrow.AddDays(AccountPromotion.expiration_value);
              }
              else
              {
                _expiration_date = _now_opening.AddDays(AccountPromotion.expiration_value);
              }
            }

            break;

          case Promotion.EXPIRATION_TYPE.EXPIRATION_TYPE_HOURS:

            if (AccountPromotion.expiration_value > 0)
            {
              // Hours are counted from the current time, not from the opening: now 14:00 with
              // expiration_value 6 gives 20:00 the same day.
              _expiration_date = _now.AddHours(AccountPromotion.expiration_value);
            }

            break;
        }

        // If the expiration value is equal to 0 then it never expires.
        // This is a solution for all the Expiration Types.
        if (AccountPromotion.expiration_value == 0)
        {
          _expiration_date = DateTime.MaxValue;
        }
        else if (AccountPromotion.must_expire != DateTime.MinValue)
        {
          // must_expire acts as a hard cap when set, with MinValue meaning unset. For example, a
          // computed D+3 08:00 with must_expire D+2 00:00 becomes D+2 00:00. The cap is not
          // applied when expiration_value is 0.
          _expiration_date = (_expiration_date > AccountPromotion.must_expire) ? AccountPromotion.must_expire : _expiration_date;
        }

        // The new row stays detached from the table until the final credit-type switch adds it, so
        // every early false return leaves DtAccountsPromo unchanged.
        _account_promo = DtAccountsPromo.NewRow();
        // Without a positive UniqueId, column 0 keeps whatever default the table gives a new row.
        if (UniqueId > 0)
        {
          _account_promo[0] = UniqueId;
        }

        // Generamos el premio piramidal
        if (!GeneratePromotionPyramidPrize(AccountPromotion, out _promoPyramidPrize))
        {
          Log.Message("Error on GeneratePromotionPyramidPrize().");
          return false;
        }

        // The pyramid prize is zero when the feature flag is off or no distribution applies, so
        // the sum is unchanged in those cases.
        AwardedAmount += _promoPyramidPrize;

        // Previo a la suma, verificamos el flag "PromoGames"
        if (WELVOLIA.CommonA.Misc.IsPromoGamesEnabled())
        {
          // Calculamos en coste del premio
          GetPromoGamePriceValues(AccountPromotion, out _promoGamePriceValue, out _promoGamePricePctCostReturn, out _promoGameReturnPriceValue);

          // Calculamos el premio definitivo.
          AwardedAmount += _promoGameReturnPriceValue;
        }

        // Rounding happens after both extras are added, so one rounded amount feeds the awarded,
        // total-prize, withhold, won-lock and UNR tax figures; for example, 10.004 plus 0.003
        // gives 10.01.
        AwardedAmount = Math.Round(AwardedAmount, 2);

        // Positional columns carry the identity fields: account id, level, promotion type, id and
        // name, operation id, credit type and balance.
        _account_promo[2] = AccountId;
        _account_promo[6] = AccountLevel;
        _account_promo[7] = AccountPromotion.type;
        _account_promo[3] = AccountPromotion.Id;
        _account_promo[8] = AccountPromotion.Name;
        _account_promo[1] = OperationId;
        _account_promo[4] = (Int32)_redeemable;
        _account_promo[5] = (Decimal)AwardedAmount;

        // Total prize starts equal to the awarded amount, while withhold, won lock, cash-in and
        // points start as zero or null. Only the type and credit-type branches below fill them.
        _account_promo[SQL_COLUMN_ACP_TOTAL_PRIZE] = (Decimal)AwardedAmount;
        _account_promo[SQL_COLUMN_ACP_WITHHOLD] = 0;
        _account_promo[SQL_COLUMN_ACP_WONLOCK] = DBNull.Value;
        _account_promo[SQL_COLUMN_ACP_CASH_IN] = DBNull.Value;
        _account_promo[SQL_COLUMN_ACP_POINTS] = DBNull.Value;
        _account_promo[SQL_COLUMN_ACP_PRIZE_TYPE] = 0;

        //PromoGames
        _account_promo[SQL_COLUMN_ACP_PROMOGAME_ID] = AccountPromotion.PromoGameId;
        _account_promo[SQL_COLUMN_ACP_DRAW_PRICE] = _promoGamePriceValue;
        _account_promo[SQL_COLUMN_ACP_PROMOGAME_RETURN_PRICE_PCT] = _promoGamePricePctCostReturn;

        //Pyramidization
        _account_promo[SQL_COLUMN_ACP_PYRAMID_PRIZE] = _promoPyramidPrize;
        _account_promo[SQL_COLUMN_ACP_PYRAMIDAL_DIST] = AccountPromotion.PyramidalDist;

        _account_promo[SQL_COLUMN_ACP_IMPORT_FILE] = ImportFilename;
        _account_promo[SQL_COLUMN_ACP_SPENT_REQUIRED_FLAG] = AccountPromotion.SpentRequiredFlag;

        // The promotion type decides which requirement is checked and recorded. Recharge-based
        // types need a positive recharge, stored as cash-in, and point-based types need positive
        // points. Manual and login store cash-in only when the promotion has a cash-in condition,
        // and any other type records neither.
        switch (AccountPromotion.type)
        {
          // Per recharge
          case PROMOTION_TYPE.PROMOTION_TYPE_PER_RECHARGE:
          case PROMOTION_TYPE.PROMOTION_BONUS_BY_VOUCHER:
          case PROMOTION_TYPE.PROMOTION_BONUS_BY_COUPON_IN_VOUCHER:
          case PROMOTION_TYPE.PROMOTION_TYPE_BY_COUNTER:
          case PROMOTION_TYPE.PROMOTION_TYPE_BY_COUNTER_IN_VOUCHER:
          case PROMOTION_TYPE.PROMOTION_TYPE_PER_RECHARGE_IN_PROMO_VOUCHER:
          case PROMOTION_TYPE.PROMOTION_TYPE_PER_RECHARGE_THRESHOLD:
          case PROMOTION_TYPE.PROMOTION_COUPON:
          case PROMOTION_TYPE.PROMOTIONAL_PER_SPENT_THRESHOLD:
          case PROMOTION_TYPE.PROMOTION_TYPE_RESCUE:

            // A zero or negative recharge rejects the promotion without adding a row; the warning
            // carries the ids for tracing.
            if (TotalRecharged <= 0)
            {
              Log.Warning("AddPromotionToAccount: Promotion per recharge without recharge! " +
                          "AccountId: " + AccountId.ToString() +
                          ", PromotionId: " + AccountPromotion.Id.ToString() +
                          ", Recharge: " + TotalRecharged.ToString());

              return false;
            }

            _account_promo[SQL_COLUMN_ACP_CASH_IN] = (Decimal)TotalRecharged;

            break;

          // Per points
          case PROMOTION_TYPE.PROMOTION_TYPE_PER_POINT:
          case PROMOTION_TYPE.PROMOTION_TYPE_PER_POINTS_IN_PERIOD:

            if (TotalPoints <= 0)
            {
              Log.Warning("AddPromotionToAccount: Promotion per points without points! " +
                          "AccountId: " + AccountId.ToString() +
                          ", PromotionId: " + AccountPromotion.Id.ToString() +
                          ", Points: " + TotalPoints.ToString());

              return false;
            }

            _account_promo[SQL_COLUMN_ACP_POINTS] = (Decimal)TotalPoints;

            break;
          // Manual
          case PROMOTION_TYPE.PROMOTION_TYPE_MANUAL:
          case PROMOTION_TYPE.PROMOTION_TYPE_LOGIN:

            // A minimum or fixed cash-in setting above zero is enough to record TotalRecharged,
            // even when that recharge is zero.
            if (AccountPromotion.min_cash_in > 0 || AccountPromotion.cash_in > 0)
            {
              _account_promo[SQL_COLUMN_ACP_CASH_IN] = (Decimal)TotalRecharged;
            }

            break;
        }

        // Credit type transformation.
        _redeemable = ConditionallyConvertNonRedeemableCreditType(_redeemable);

        // Check if credit is UNR, add UNR prize data.
        if (AccountPromotion.type != PROMOTION_TYPE.PROMOTION_TYPE_CASHDESK_DRAW)
        {
          // Cash-desk draw promotions skip this whole tax block. For UNR1 and UNR2, the gross and
          // three tax amounts are computed from the rounded awarded amount, and a failed
          // computation rejects the row.
          if (_redeemable == ACCOUNT_PROMO_CREDIT_TYPE.UNR1 || _redeemable == ACCOUNT_PROMO_CREDIT_TYPE.UNR2)
          {
            Currency _gross, _tax01, _tax02, _tax03;
            if (!CashDeskDrawBusinessLogic.AddPrizeUNR(false, AwardedAmount, out _gross, out _tax01, out _tax02, out _tax03))
            {
              return false;
            }

            decimal _max_base_for_tax;
            // The cap comes from a general parameter that defaults to 10000, and a value of 0 or
            // below disables it. Example: a gross of 12000 against the default fails the whole
            // promotion, while 9000 passes.
            _max_base_for_tax = GeneralParam.GetDecimal("Cashier", "Promotion.UNR.MaxAwarded", 10000);
            if ((_gross > _max_base_for_tax) && (_max_base_for_tax > 0))
            {
              Log.Error(String.Format("AddPromotionToAccount. The Awarded UNR {0} is greater than the maximum {1} ",
                                       _gross.ToString(), _max_base_for_tax.ToString()));
              return false;
            }

            _account_promo[SQL_COLUMN_ACP_PRIZE_GROSS] = (Decimal)_gross;
            _account_promo[SQL_COLUMN_ACP_PRIZE_TAX1] = (Decimal)_tax01;
            _account_promo[SQL_COLUMN_ACP_PRIZE_TAX2] = (Decimal)_tax02;
            _account_promo[SQL_COLUMN_ACP_PRIZE_TAX3] = (Decimal)_tax03;

            // Prize coupon: keep data in prize type
            if (AccountPromotion.type == PROMOTION_TYPE.PROMOTION_COUPON)
            {
              // A cancel-on-redeem parameter left at its default of true keeps cash-in, while
              // false clears the cash-in recorded above. Coupons read the to-account parameter and
              // are marked as returning tax on redeem; other types read the to-site parameter and
              // withhold tax on redeem.
              if (!GeneralParam.GetBoolean("Cashier", "Promotions.UNR.TaxesToAccount.CancelOnRedeem", true))
              {
                _account_promo[SQL_COLUMN_ACP_CASH_IN] = DBNull.Value;
              }

              _account_promo[SQL_COLUMN_ACP_PRIZE_TYPE] = PrizeType.TaxReturningOnRedeem;
            }
            else
            {
              if (!GeneralParam.GetBoolean("Cashier", "Promotions.UNR.TaxesToSite.CancelOnRedeem", true))
              {
                _account_promo[SQL_COLUMN_ACP_CASH_IN] = DBNull.Value;
              }
              _account_promo[SQL_COLUMN_ACP_PRIZE_TYPE] = PrizeType.TaxWithholdingOnRedeem;
            }
          }
          else if (_redeemable == ACCOUNT_PROMO_CREDIT_TYPE.UNR)
          {
            // Plain UNR gets tax figures unless a main promotion is given that is enabled, applies
            // tax and is manual. In that case the gross and tax columns stay unset and the prize
            // type stays 0.
            if (Main_AccountPromotion == null || !Main_AccountPromotion.enabled || !Main_AccountPromotion.apply_tax
                || Main_AccountPromotion.type != PROMOTION_TYPE.PROMOTION_TYPE_MANUAL)
            {
              Currency _gross, _tax01, _tax02, _tax03;
              if (!CashDeskDrawBusinessLogic.AddPrizeUNR(false, AwardedAmount, out _gross, out _tax01, out _tax02, out _tax03))
              {
                return false;
              }

              _account_promo[SQL_COLUMN_ACP_PRIZE_GROSS] = (Decimal)_gross;
              _account_promo[SQL_COLUMN_ACP_PRIZE_TAX1] = (Decimal)_tax01;
              _account_promo[SQL_COLUMN_ACP_PRIZE_TAX2] = (Decimal)_tax02;
              _account_promo[SQL_COLUMN_ACP_PRIZE_TAX3] = (Decimal)_tax03;

              // In this branch it is rescue promotions, not coupons, that take the to-account
              // parameter and the tax-returning prize type.
              if (AccountPromotion.type == PROMOTION_TYPE.PROMOTION_TYPE_RESCUE)
              {
                if (!GeneralParam.GetBoolean("Cashier", "Promotions.UNR.TaxesToAccount.CancelOnRedeem", true))
                {
                  _account_promo[SQL_COLUMN_ACP_CASH_IN] = DBNull.Value;
                }

                _account_promo[SQL_COLUMN_ACP_PRIZE_TYPE] = PrizeType.TaxReturningOnRedeem;
              }
              else
              {
                if (!GeneralParam.GetBoolean("Cashier", "Promotions.UNR.TaxesToSite.CancelOnRedeem", true))
                {
                  _account_promo[SQL_COLUMN_ACP_CASH_IN] = DBNull.Value;
                }
                _account_promo[SQL_COLUMN_ACP_PRIZE_TYPE] = PrizeType.TaxWithholdingOnRedeem;
              }
            }
          }
        }

        // The final credit type picks the storage path. The goto statements chain the cases so
        // every accepted type ends in the shared block that writes status and dates and adds the
        // row.
        switch (_redeemable)
        {
          case ACCOUNT_PROMO_CREDIT_TYPE.NR1:

            // NR1 withholds the full rounded awarded amount.
            _account_promo[SQL_COLUMN_ACP_WITHHOLD] = (Decimal)AwardedAmount;

            if (AccountPromotion.won_lock_enabled)
            {
              decimal _won_lock;

              // Permit WonLock = 0
              if (AccountPromotion.won_lock < 0)
              {
                // A negative won lock rejects the row, with no log entry.
                return false;
              }

              // Won lock is (1 + won_lock) times the awarded amount, rounded half away from zero.
              // For example, won_lock 0.5 and amount 100 give 150.00, while won_lock 0 gives
              // 100.00, which the next line turns into 100.0001.
              _won_lock = Math.Round((Decimal)((Currency)(1 + (Decimal)AccountPromotion.won_lock) * AwardedAmount), 2, MidpointRounding.AwayFromZero);
              if (AccountPromotion.won_lock == 0) { _won_lock = _won_lock + ((decimal)0.0001); } // Sum 0.0001 to detect ASAP if not 0 when it should be 0
              _account_promo[SQL_COLUMN_ACP_WONLOCK] = _won_lock;
            }

            // Only for loyalty points promotions with won lock when the external loyalty program is enabled
            else if (AccountPromotion.won_lock > 0 && AccountPromotion.type == PROMOTION_TYPE.PROMOTION_TYPE_LOYALTY_POINTS && WELVOLIA.CommonA.Misc.IsExternalLoyaltyProgramEnabled())
            {
              // When won lock is not enabled, the raw won_lock value is stored as is, without
              // multiplying by the amount. This happens only for loyalty-points promotions when
              // the external loyalty program is on.
              _account_promo[SQL_COLUMN_ACP_WONLOCK] = AccountPromotion.won_lock.Decimal;
            }

            // NR1 jumps past the CreditNR2/UNR case, so its computed expiration date is not forced
            // to never.
            goto case ACCOUNT_PROMO_CREDIT_TYPE.NR2;

          case ACCOUNT_PROMO_CREDIT_TYPE.CreditNR2:
          case ACCOUNT_PROMO_CREDIT_TYPE.UNR:
            // CreditNR2 and UNR rows never expire unless the promotion is external, a mobile
            // request or edited by the user; those types keep their computed expiration.
            if (AccountPromotion.type != PROMOTION_TYPE.PROMOTION_TYPE_EXTERNAL
                && AccountPromotion.type != PROMOTION_TYPE.PROMOTION_REQUEST_TO_MOBILE
                && AccountPromotion.type != PROMOTION_TYPE.PROMOTION_TYPE_EDITED_BY_USER)
            {
              _expiration_date = DateTime.MaxValue;
            }

            goto case ACCOUNT_PROMO_CREDIT_TYPE.DE2;

          case ACCOUNT_PROMO_CREDIT_TYPE.NR2:
          case ACCOUNT_PROMO_CREDIT_TYPE.DE2:
          case ACCOUNT_PROMO_CREDIT_TYPE.UNR1:
          case ACCOUNT_PROMO_CREDIT_TYPE.UNR2:
          case ACCOUNT_PROMO_CREDIT_TYPE.DE3:
          case ACCOUNT_PROMO_CREDIT_TYPE.TaxReturning:
            {
              // The credit type is converted once more and column 4 is overwritten, so the stored
              // row holds the converted value rather than the one written earlier.
              _redeemable = ConvertNonRedeemableToNR1orNR2(_redeemable);

              _account_promo[4] = (Int32)_redeemable;

              _account_promo[SQL_COLUMN_ACP_STATUS] = PromoStatus;
              //If the recharge/cash desk draw match with another promotion window, maybe the expiration can be minor than  the 
              //current promotion creation , so Create day can't be the same that the expiration date.
              _account_promo[SQL_COLUMN_ACP_CREATED] = _now;
              // DateTime.MaxValue stands for never expiring and is stored as a database null, not
              // as a date.
              if (_expiration_date == DateTime.MaxValue)
              {
                _account_promo[SQL_COLUMN_ACP_EXPIRATION] = DBNull.Value;
              }
              else
              {
                _account_promo[SQL_COLUMN_ACP_EXPIRATION] = _expiration_date;
              }

              _account_promo[9] = AccountPromotion.actual_promo_date;

              // InsertFirst puts the row at index 0, ahead of the rows already in the table;
              // otherwise the row is appended.
              if (InsertFirst)
              {
                DtAccountsPromo.Rows.InsertAt(_account_promo, 0);
              }
              else
              {
                DtAccountsPromo.Rows.Add(_account_promo);
              }
            }

            return true;

          // Any other credit type is rejected with a warning, and the row is not added.
          default:

            Log.Warning("AddPromotionToAccount: Credit type unknown: " + _redeemable.ToString() +
                        ", AccountId: " + AccountId.ToString() +
                        ", PromotionId: " + AccountPromotion.Id.ToString() +
                        ", AccountPromotionBalance: " + AwardedAmount.ToString());

            return false;
        }

      }
      catch (Exception _ex)
      {
        // Exceptions are logged and become a false result through the return below.
        Log.Exception(_ex);
      }

      return false;

    } // AddPromotionToAccount
    
    /// <summary>
    /// Add Promotion for immediate creditinto account
    /// </summary>
    private static bool AddPromotionToAccount(Int64 OperationId,
                                              Int64 AccountId,
                                              Currency Amount,
                                              String Description,
                                              DateTime ValidFrom,
                                              DateTime ValidTo,
                                              String ImportedFilename,
                                              DataTable DtAccountsPromo)
    {
      // Builds a fixed immediate-credit row with account level 1, type edited by user, no
      // promotion id, operation 0 and credit type 1, with the full amount withheld. The caller's
      // validity window becomes the start date and the expiration.
      try
      {
        DateTime _Now;
        DataRow _account_promo;

        // Get Now and Now Opening dates
        _Now = WGDB.Now;

        _account_promo = DtAccountsPromo.NewRow();

        // The amount is rounded to two decimals before it fills the balance, total-prize and
        // withhold columns.
        Amount = Math.Round(Amount, 2);

        _account_promo[2] = AccountId;
        _account_promo[6] = 1;
        _account_promo[7] = (Int32)PROMOTION_TYPE.PROMOTION_TYPE_EDITED_BY_USER;
        _account_promo[3] = DBNull.Value;
        _account_promo[8] = Description;
        _account_promo[1] = 0;
        _account_promo[4] = 1; // NR1
        _account_promo[5] = (Decimal)Amount;

        _account_promo[SQL_COLUMN_ACP_TOTAL_PRIZE] = (Decimal)Amount;
        _account_promo[SQL_COLUMN_ACP_WITHHOLD] = (Decimal)Amount;
        _account_promo[SQL_COLUMN_ACP_WONLOCK] = DBNull.Value;
        _account_promo[SQL_COLUMN_ACP_CASH_IN] = DBNull.Value;
        _account_promo[SQL_COLUMN_ACP_POINTS] = DBNull.Value;
        _account_promo[SQL_COLUMN_ACP_PRIZE_TYPE] = 0;
        // Status is always pending here, unlike the main overload, which takes the status from its
        // caller.
        _account_promo[SQL_COLUMN_ACP_STATUS] = (Int32)ACCOUNT_PROMO_STATUS.PENDING;


        //No promogame promotion, set ssprops to 0
        _account_promo[SQL_COLUMN_ACP_PROMOGAME_ID] = 0;
        _account_promo[SQL_COLUMN_ACP_DRAW_PRICE] = 0;
        _account_promo[SQL_COLUMN_ACP_PROMOGAME_RETURN_PRICE_PCT] = 0;
        _account_promo[SQL_COLUMN_ACP_PYRAMID_PRIZE] = 0;
        _account_promo[SQL_COLUMN_ACP_PYRAMIDAL_DIST] = 0;

        _account_promo[9] = ValidFrom;
        _account_promo[SQL_COLUMN_ACP_EXPIRATION] = ValidTo;
        _account_promo[SQL_COLUMN_ACP_CREATED] = _Now;

        // The row is always appended at the end, since this overload has no insert-first choice.
        DtAccountsPromo.Rows.Add(_account_promo);

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;

    } // AddPromotionToAccount

    #endregion

    #region PromoGame Promotions
    /// <summary>
    /// Calculate Promotion Prizes
    /// </summary>
    private static bool GetPromoGamePriceValues(AccountPromotion AccountPromotion, out decimal DrawPrice, out decimal PercentatgeCostReturn, out decimal ReturnPrice)
    {
      // Outputs are zeroed first, so a failed lookup leaves all three promo-game values at 0 and
      // returns false.
      DrawPrice = 0;
      PercentatgeCostReturn = 0;
      ReturnPrice = 0;

      try
      {
        PromoGame _promotion;
        // Values come from the PromoGame loaded by the promotion's PromoGameId. The calculated
        // total price becomes the return price added to the award, the price becomes the draw
        // price, and the cost-return percentage is passed through.
        _promotion = new PromoGame(AccountPromotion.PromoGameId);
        ReturnPrice = _promotion.TotalPriceCalculated;
        DrawPrice = _promotion.Price;
        PercentatgeCostReturn = _promotion.PercentatgeCostReturn;

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Sets the next status of the promo game promotions
    /// </summary>
    private static Boolean SetNextStatus_PromoGamePromotions(ref DataTable AccountsPromotions)
    {
      try
      {
        String _where;
        // The filter keeps rows whose PM_PROMOGAME_ID is greater than 1; all other rows keep their
        // status. The rows are changed in place in the given table.
        _where = String.Format("PM_PROMOGAME_ID > {0}", 1L);

        foreach (DataRow _row in AccountsPromotions.Select(_where))
        {
          PROMOTION_TYPE _promotion_type = (PROMOTION_TYPE)_row["ACP_PROMO_TYPE"];

          switch (_promotion_type)
          {
            case PROMOTION_TYPE.PROMOTION_TYPE_MANUAL:

              // Manual promo-game rows become active at once when play cash runs automatically;
              // otherwise they wait for the player.
              _row["ACP_STATUS"] = Promotion.ExecutePlayCashAutomatically() ? (Int32)ACCOUNT_PROMO_STATUS.ACTIVE : (Int32)ACCOUNT_PROMO_STATUS.PENDING_PLAYER;

              break;
            case PROMOTION_TYPE.PROMOTION_TYPE_PER_PLAYED:
            case PROMOTION_TYPE.PROMOTION_TYPE_PER_WON:
            case PROMOTION_TYPE.PROMOTION_TYPE_PER_PLAYED_IN_PERIOD:
            case PROMOTION_TYPE.PROMOTION_TYPE_EXTERNAL:
            case PROMOTION_TYPE.PROMOTION_TYPE_PROMOGAME_RECHARGE:
            case PROMOTION_TYPE.PROMOTION_TYPE_PROMOGAME_POINTS:
            case PROMOTION_TYPE.PROMOTION_TYPE_PROMOGAME_MANUAL:
            case PROMOTION_TYPE.PROMOTION_REQUEST_TO_MOBILE:
              // These types always wait for player action, and every type not listed becomes
              // active.
              _row["ACP_STATUS"] = (Int32)ACCOUNT_PROMO_STATUS.PENDING_PLAYER;

              break;
            default:
              _row["ACP_STATUS"] = (Int32)ACCOUNT_PROMO_STATUS.ACTIVE;

              break;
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

    #endregion

    #region Pyramidal Distribution Promotions
    /// <summary>
    /// Generate the promotion pyramidal prize
    /// </summary>
    private static Boolean GeneratePromotionPyramidPrize(AccountPromotion AccountPromotion, out decimal PyramidPrize)
    {
      String _str_pyramidalist;
      Int64 _gift_id;

      // The prize starts at zero, so a disabled feature, an empty list or a caught failure all
      // leave nothing to add.
      _str_pyramidalist = String.Empty;
      PyramidPrize = 0;

      try
      {
        // If pyramidization is enabled...
        if (!GeneralParam.GetBoolean("Features", "PyramidalDistributionReward", false))
        {
          // With the feature off, the method still succeeds, with a zero prize rather than an
          // error.
          return true;
        }

        // Non-point promotions use their own distribution string. Point promotions read it from
        // the gift instance found for the promotion id, inside a short database transaction.
        if (AccountPromotion.type != PROMOTION_TYPE.PROMOTION_TYPE_PER_POINT
            && AccountPromotion.type != PROMOTION_TYPE.PROMOTION_TYPE_PER_POINTS_IN_PERIOD)
        {
          _str_pyramidalist = AccountPromotion.PyramidalDist;
        }
        // If gift ...
        else
        {
          using (DB_TRX _db_trx = new DB_TRX())
          {
            GetGiftInstanceId(AccountPromotion.Id, out _gift_id, _db_trx.SqlTransaction);

            // A gift id of 0 or below leaves the list empty, and the prize stays zero.
            if (_gift_id > 0)
            {
              _str_pyramidalist = ReadPlayPointPyramization(_gift_id.ToString(), _db_trx.SqlTransaction).ToString();
            }
          } // using DB_TRX
        }

        if (!String.IsNullOrEmpty(_str_pyramidalist))
        {
          // Pyramization computes the prize from the promotion's min_cash_in_reward and the
          // distribution string.
          PyramidPrize = new Pyramization((decimal)AccountPromotion.min_cash_in_reward, _str_pyramidalist).Calculate();
        }
        
        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    #endregion

    #region Manual Promotions

    #region Trx_ActivatePromotion

    /// <summary>
    /// operations_Activate_promotion
    /// </summary>
    private static Boolean Trx_ActivatePromotion(DataRow AccountPromotion,
                                                AccountMovementsTable AccountMovements,
                                                CashierMovementsTable CashierMovements,
                                                String Details,
                                                out MultiPromos.PromoBalance PromoBalance,
                                                SqlTransaction SqlTrx)
    {
      // Forwards to the longer overload with fixed values: false for the flag before Details,
      // DATE_AND_HOURS draw configuration and false for the last three flags. The bonus id it
      // returns is discarded, so callers see only the result and PromoBalance.
      Int64 _bonus_id = 0;

      return Trx_ActivatePromotion(AccountPromotion, AccountMovements, CashierMovements, false, Details, out PromoBalance, out _bonus_id, SqlTrx,
                                  ENUM_DRAW_CONFIGURATION.DATE_AND_HOURS, false, false ,false);
    }

    #endregion

    #endregion

    #endregion
  }
}
