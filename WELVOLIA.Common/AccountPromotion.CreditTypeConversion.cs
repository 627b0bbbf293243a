/*
 * Builds one row describing a promotion awarded to an account and adds it to a caller-supplied
 * DataTable. The row holds the expiry time, the awarded amount with pyramid and promo-game extras,
 * the cash-in or points basis, taxes for unrestricted credit, and withhold and won lock for NR1.
 * The credit type goes through two conversions. ConditionallyConvertNonRedeemableCreditType remaps
 * NR credit to NR2, NR3 or UNR from cashier general params. After taxes and won lock are set,
 * ConvertNonRedeemableToNR1orNR2 folds the result back to NR1 or NR2 before it is stored. Any
 * rejected input, failed calculation or exception returns false, and the row is added only just
 * before the final success log and true.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using Bralavia.Enums;
using Bralavia.Constants.Legacy;
using Bralavia.Constants.Legacy.Promotions;
using Bralavia.Constants;
using Bralavia.Database;
using Bralavia.Logger;
using Bralavia.Permissions.Application;
using Bralavia.Permissions.Application.Interfaces;
using WELVOLIA.CommonA;

namespace WELVOLIA.Common
{
  public partial class AccountPromotion : Promotion.TYPE_PROMOTION_DATA
  {
    /// <summary>
    /// Transforms from NX_NOT_REDEEMABLE to NX_NR1, NX_NR2, NX_NR3
    /// according to GP cashier.promotion.NRnAsNR
    /// </summary>
    /// <param name="CreditType"></param>
    /// <returns></returns>
    private static ACCOUNT_PROMO_CREDIT_TYPE ConditionallyConvertNonRedeemableCreditType(ACCOUNT_PROMO_CREDIT_TYPE CreditType)
    {
      // Reused for two values: first the NR1AsNR setting, then whichever AsUNR setting matches the
      // credit type after step one.
      Int32 _nr_as_nr_int;

      // Transform NR1 depending on Promotion.NR1AsNR
      if (CreditType == ACCOUNT_PROMO_CREDIT_TYPE.NR1)
      {
        // Step one applies only to NR1. An NR1AsNR value of 2 or 3 turns it into NR2 or NR3, and
        // any other value keeps NR1.
        _nr_as_nr_int = GeneralParam.GetInt32("Cashier", "Promotion.NR1AsNR");
        switch (_nr_as_nr_int)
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

      // Step two reads the AsUNR setting for the type left by step one. Non-NR types such as
      // REDEEMABLE or UNR3 return unchanged here and never reach the last switch.
      switch (CreditType)
      {
        case ACCOUNT_PROMO_CREDIT_TYPE.NR1:
          _nr_as_nr_int = GeneralParam.GetInt32("Cashier", "Promotion.NR1AsUNR");
          break;

        case ACCOUNT_PROMO_CREDIT_TYPE.NR2:
          _nr_as_nr_int = GeneralParam.GetInt32("Cashier", "Promotion.NR2AsUNR");
          break;

        case ACCOUNT_PROMO_CREDIT_TYPE.NR3:
          _nr_as_nr_int = GeneralParam.GetInt32("Cashier", "Promotion.NR3AsUNR");
          break;

        default:
          return CreditType;
      }

      // Example: NR1 with NR1AsNR = 3 and NR3AsUNR = 2 becomes NR3 and then UNR2. A setting of 0,
      // or anything other than 1 or 2, keeps the type produced by step one.
      switch (_nr_as_nr_int)
      {
        case 1:
          return ACCOUNT_PROMO_CREDIT_TYPE.UNR1;

        case 2:
          return ACCOUNT_PROMO_CREDIT_TYPE.UNR2;

        case 0: // NX_NOT_REDEEMABLE
        default:
          return CreditType;
      }
    }

    /// <summary>
    /// Transforms from *NRx to NR1 or NR2
    /// </summary>
    /// <param name="CreditType"></param>
    /// <returns></returns>
    private static ACCOUNT_PROMO_CREDIT_TYPE ConvertNonRedeemableToNR1orNR2(ACCOUNT_PROMO_CREDIT_TYPE CreditType)
    {
      // Folds the converted types into the two stored NR kinds. UNR1 and NR3 are stored as NR1,
      // and UNR2 as NR2. Any other type, including REDEEMABLE and UNR3, passes through unchanged.
      switch (CreditType)
      {
        case ACCOUNT_PROMO_CREDIT_TYPE.NR1:
        case ACCOUNT_PROMO_CREDIT_TYPE.UNR1:
        case ACCOUNT_PROMO_CREDIT_TYPE.NR3:
          return ACCOUNT_PROMO_CREDIT_TYPE.NR1;

        case ACCOUNT_PROMO_CREDIT_TYPE.NR2:
        case ACCOUNT_PROMO_CREDIT_TYPE.UNR2:
          return ACCOUNT_PROMO_CREDIT_TYPE.NR2;

        case ACCOUNT_PROMO_CREDIT_TYPE.NOT_SET: // NX_NOT_REDEEMABLE
        default:
          return CreditType;
      }
    }

    private static Boolean AddPromotionToAccount(Int64 OperationId, Int64 UniqueId, Int64 AccountId, Int32 AccountLevel, Currency TotalRecharged, Points TotalPoints
      , ACCOUNT_PROMO_STATUS PromoStatus, Currency AwardedAmount, AccountPromotion AccountPromotion, AccountPromotion Main_AccountPromotion, String ImportFilename
      , DataTable DtAccountsPromo, Boolean InsertFirst)
    {

      // Forwards with IsTITOUploadCredits set to false, so the NR-to-UNR conversion runs for these
      // callers.
      return AddPromotionToAccount(OperationId, UniqueId, AccountId, AccountLevel, TotalRecharged, TotalPoints, PromoStatus,
                                   AwardedAmount, AccountPromotion, Main_AccountPromotion, ImportFilename,
                                   DtAccountsPromo, InsertFirst, false);
    }

    private static Boolean AddPromotionToAccount(Int64 OperationId, Int64 UniqueId, Int64 AccountId, Int32 AccountLevel, Currency TotalRecharged, Points TotalPoints
          , ACCOUNT_PROMO_STATUS PromoStatus, Currency AwardedAmount, AccountPromotion AccountPromotion, AccountPromotion Main_AccountPromotion, String ImportFilename
          , DataTable DtAccountsPromo, Boolean InsertFirst, Boolean IsTITOUploadCredits)
    {
      DataRow _dataRow;
      ACCOUNT_PROMO_CREDIT_TYPE _status;

      DateTime _now;
      DateTime _opening;
      DateTime _tomorrow;
      DateTime _expiration;
      TimeSpan _diff_hours;

      Decimal _pyramid_prize;
      Decimal _draw_price_pct;
      Decimal _return_price_pct;
      Decimal _return_price;

      // _status starts as the promotion's configured credit type. Column 4 gets it now and is
      // overwritten near the end with the final converted type.
      _status = AccountPromotion.credit_type;

      // These zeros stay in the row when promo games are disabled, because GetPromoGamePriceValues
      // is then not called.
      _draw_price_pct = default(Decimal);
      _return_price_pct = default(Decimal);
      _return_price = default(Decimal);

      try
      {
        _now = WGDB.Now;
        _opening = Misc.TodayOpening();
        // The default expiry is 24 hours from now. It is kept for EXPIRATION_TYPE_NOT_SET, or when
        // expiration_value is negative and must_expire does not cut it shorter.
        _tomorrow = _now.AddHours(24);
        _expiration = _tomorrow;

        switch (AccountPromotion.expiration_type)
        {
          case Promotion.EXPIRATION_TYPE.EXPIRATION_TYPE_DAYS:
            if (AccountPromotion.expiration_value > 0)
            {
              DateTime _tomorrow_opening;

              _tomorrow_opening = _opening.AddDays(1);
              _diff_hours = _tomorrow_opening - _now;
              // Day-based expiry counts from today's opening, so an expiration_value of 3 gives
              // opening + 3 days. In the special case, a one-day award made within the last hour
              // before the next opening runs to the opening after that, rather than expiring
              // within the hour.
              if (AccountPromotion.expiration_value == 1 && _diff_hours.TotalHours <= 1)
              {
                _expiration = _tomorrow_opening.AddDays(AccountPromotion.expiration_value);
              }
              else
              {
                _expiration = _opening.AddDays(AccountPromotion.expiration_value);
              }
            }
            break;

          case Promotion.EXPIRATION_TYPE.EXPIRATION_TYPE_HOURS:
            if (AccountPromotion.expiration_value > 0)
            {
              // Expiration is exactly on x hours.
              _expiration = _now.AddHours(AccountPromotion.expiration_value);
            }
            break;

          case Promotion.EXPIRATION_TYPE.EXPIRATION_TYPE_NOT_SET:
            break;
        } // switch

        // A zero expiration_value means no expiry for any expiration type. DateTime.MaxValue is
        // later written as DBNull. A must_expire of DateTime.MinValue is treated as unset.
        if (AccountPromotion.expiration_value == 0)
        {
          _expiration = DateTime.MaxValue;
        }
        else if (AccountPromotion.must_expire != DateTime.MinValue)
        {
          // The award never lasts past must_expire, when must_expire is set.
          _expiration = _expiration > AccountPromotion.must_expire ? AccountPromotion.must_expire : _expiration;
        }

        _dataRow = DtAccountsPromo.NewRow();

        // When UniqueId is not positive, column 0 keeps its default value.
        if (UniqueId > 0)
        {
          _dataRow[0] = UniqueId;
        }

        // The pyramid prize is generated for every promotion, and a failure aborts before any row
        // is added. It is always stored in its own column, but it is added to AwardedAmount only
        // when PromoGameId is positive.
        if (!GeneratePromotionPyramidPrize(AccountPromotion, out _pyramid_prize))
        {
          Log.Message("Error on GeneratePromotionPyramidPrize().");

          return false;
        }

        // If the promotion contemplate a promotion extension, adds the prize excluded from
        // the promotion to the assigned amount.
        if (AccountPromotion.PromoGameId > 0)
        {
          AwardedAmount += _pyramid_prize;
        }

        if (Misc.IsPromoGamesEnabled())
        {
          // Get the values from the promotion
          GetPromoGamePriceValues(AccountPromotion, out _draw_price_pct, out _return_price_pct, out _return_price);

          // AwardedAmount contains the Gift price in case of the promotion is a gift. As well the DRAW price 
          // is not added nor the RETURN price in case the RETURN is a percent.
          if ((AccountPromotion.type != PROMOTION_TYPE.OFFER_PER_GIFT)
            && (AccountPromotion.type != PROMOTION_TYPE.DRAW_PER_PRICE_PAID)
            && (AccountPromotion.type != PROMOTION_TYPE.RETURN_PCT_RECHARGE))
          {
            // If the promotion has a return price, available both for monetary and non-monetary 
            // promotions, adds the return price to the total awarded
            AwardedAmount += _return_price;
          }
        }

        // Rounding to two decimals happens after every addition and before the tax calculation, so
        // the stored amount, total prize and taxes share one value.
        AwardedAmount = Math.Round(AwardedAmount, 2);

        // Numeric indices and SQL_COLUMN constants address the same row. Index 4 holds the credit
        // type and index 5 the awarded amount.
        _dataRow[2] = AccountId;
        _dataRow[6] = AccountLevel;
        _dataRow[7] = AccountPromotion.type;
        _dataRow[3] = AccountPromotion.Id;
        _dataRow[8] = AccountPromotion.Name;
        _dataRow[1] = OperationId;

        _dataRow[4] = (Int32)_status;
        _dataRow[5] = (Decimal)AwardedAmount;

        // These defaults are withhold 0; won lock, cash-in and points null; prize type 0. Later
        // branches overwrite them by promotion type and credit type.
        _dataRow[SQL_COLUMN_ACP_TOTAL_PRIZE] = (Decimal)AwardedAmount;
        _dataRow[SQL_COLUMN_ACP_WITHHOLD] = 0;
        _dataRow[SQL_COLUMN_ACP_WONLOCK] = DBNull.Value;
        _dataRow[SQL_COLUMN_ACP_CASH_IN] = DBNull.Value;
        _dataRow[SQL_COLUMN_ACP_POINTS] = DBNull.Value;
        _dataRow[SQL_COLUMN_ACP_PRIZE_TYPE] = 0;

        _dataRow[SQL_COLUMN_ACP_PROMOGAME_ID] = AccountPromotion.PromoGameId;
        _dataRow[SQL_COLUMN_ACP_DRAW_PRICE] = _draw_price_pct;
        _dataRow[SQL_COLUMN_ACP_PROMOGAME_RETURN_PRICE_PCT] = _return_price_pct;
        _dataRow[SQL_COLUMN_ACP_PYRAMID_PRIZE] = _pyramid_prize;
        _dataRow[SQL_COLUMN_ACP_PYRAMIDAL_DIST] = AccountPromotion.PyramidalDist;
        _dataRow[SQL_COLUMN_ACP_IMPORT_FILE] = ImportFilename;
        _dataRow[SQL_COLUMN_ACP_SPENT_REQUIRED_FLAG] = AccountPromotion.SpentRequiredFlag;

        // Recharge-based types need a positive TotalRecharged, and points-based types a positive
        // TotalPoints. Otherwise a warning is logged and false is returned with no row added. ANY
        // and GENERAL_PARAMS store cash-in only when the promotion has a min cash-in or cash-in
        // above zero.
        switch (AccountPromotion.type)
        {
          case PROMOTION_TYPE.RECHARGE_MATCH_PCT:
          case PROMOTION_TYPE.RECHARGE_MATCH_PCT_WITH_LIMIT:
          case PROMOTION_TYPE.RECHARGE_MATCH_LOW_LIMIT:
          case PROMOTION_TYPE.RECHARGE_MATCH_FIXED_LIMIT:
          case PROMOTION_TYPE.RECHARGE_OFFER:
          case PROMOTION_TYPE.RECHARGE_OFFER_BETWEEN_2_LIMITS:
          case PROMOTION_TYPE.RECHARGE_OFFER_FROM_UMBRAL_LIMIT:
          case PROMOTION_TYPE.PRIZE_TOTAL:
          case PROMOTION_TYPE.OFFER_PRIZE_COUPON:
          case PROMOTION_TYPE.PRIZE_TOTAL_2:
            if (TotalRecharged <= (Decimal)0)
            {
              Log.Warning("AddPromotionToAccount: Promotion per recharge without recharge! AccountId: " + AccountId + ", PromotionId: " + AccountPromotion.Id + ", Recharge: " + TotalRecharged);

              return false;
            }
            _dataRow[SQL_COLUMN_ACP_CASH_IN] = (Decimal)TotalRecharged;
            break;

          case PROMOTION_TYPE.POINTS_MATCH:
          case PROMOTION_TYPE.POINTS_OFFER:
            if (TotalPoints <= (Decimal)0)
            {
              Log.Warning("AddPromotionToAccount: Promotion per points without points! AccountId: " + AccountId + ", PromotionId: " + AccountPromotion.Id + ", Points: " + TotalPoints);

              return false;
            }
            _dataRow[SQL_COLUMN_ACP_POINTS] = (Decimal)TotalPoints;
            break;

          case PROMOTION_TYPE.ANY:
          case PROMOTION_TYPE.GENERAL_PARAMS:
            if (AccountPromotion.min_cash_in > (Decimal)0 || AccountPromotion.cash_in > (Decimal)0)
            {
              _dataRow[SQL_COLUMN_ACP_CASH_IN] = (Decimal)TotalRecharged;
            }
            break;

          case PROMOTION_TYPE.NOT_SET:
          case PROMOTION_TYPE.DRAW_PER_PRICE_PAID:
          case PROMOTION_TYPE.OFFER_PER_GIFT:
          case PROMOTION_TYPE.RETURN_PCT_RECHARGE:
          case PROMOTION_TYPE.PRIZE_COUPON:
          case PROMOTION_TYPE.PRIZE_COUPON_X2:
          default:
            break;
        }

        // TITO upload credits keep their configured credit type, so their NR credit is never
        // turned into UNR.
        if (!IsTITOUploadCredits)
        {
          _status = ConditionallyConvertNonRedeemableCreditType(_status);
        }

        // If it is an unrestricted credit, calculate the taxes.
        if (AccountPromotion.type != PROMOTION_TYPE.PRIZE_COUPON
          && (_status == ACCOUNT_PROMO_CREDIT_TYPE.UNR1 || _status == ACCOUNT_PROMO_CREDIT_TYPE.UNR2))
        {
          Currency _prize_taxes;
          Currency _tax1;
          Currency _tax2;
          Currency _tax3;
          Decimal _max_awarded;

          // AddPrizeUNR returns the gross prize and three taxes, and a failure rejects the award.
          // Example for the limit check: with the default 10000, a gross of 12000 is rejected. A
          // limit of 0 or less disables the check.
          if (!CashDeskDrawBusinessLogic.AddPrizeUNR(false, AwardedAmount, out _prize_taxes, out _tax1, out _tax2, out _tax3))
          {
            return false;
          }

          // Must verify the net Awarded prize is lower than the machine limit configuration
          _max_awarded = GeneralParam.GetDecimal("Cashier", "Promotion.UNR.MaxAwarded", 10000);
          if ((Decimal)_prize_taxes > _max_awarded && _max_awarded > 0)
          {
            Log.Error(String.Format("AddPromotionToAccount. The Awarded UNR {0} is greater than the maximum {1} ", _prize_taxes.ToString(), _max_awarded.ToString()));
            return false;
          }

          _dataRow[SQL_COLUMN_ACP_PRIZE_GROSS] = (Decimal)_prize_taxes;
          _dataRow[SQL_COLUMN_ACP_PRIZE_TAX1] = (Decimal)_tax1;
          _dataRow[SQL_COLUMN_ACP_PRIZE_TAX2] = (Decimal)_tax2;
          _dataRow[SQL_COLUMN_ACP_PRIZE_TAX3] = (Decimal)_tax3;

          // Cash-in is cleared only when this branch's CancelOnRedeem setting is false, and the
          // default true keeps it. PRIZE_TOTAL gets CustomerPrizeTaxes, and every other type gets
          // CountRPrize.
          if (AccountPromotion.type == PROMOTION_TYPE.PRIZE_TOTAL)
          {
            // Promotion for PlayerTracking
            if (!GeneralParam.GetBoolean("Cashier", "Promotions.UNR.TaxesToAccount.CancelOnRedeem", true))
            {
              _dataRow[SQL_COLUMN_ACP_CASH_IN] = DBNull.Value;
            }
            _dataRow[SQL_COLUMN_ACP_PRIZE_TYPE] = PrizeType.CustomerPrizeTaxes;
          }
          else
          {
            // Promotion for MultiSite
            if (!GeneralParam.GetBoolean("Cashier", "Promotions.UNR.TaxesToSite.CancelOnRedeem", true))
            {
              _dataRow[SQL_COLUMN_ACP_CASH_IN] = DBNull.Value;
            }
            _dataRow[SQL_COLUMN_ACP_PRIZE_TYPE] = PrizeType.CountRPrize;
          }
        }
        // Otherwise, unless the main promotion already applies taxes, calculate taxes for UNR3.
        else if ((Main_AccountPromotion == null)
          || (!Main_AccountPromotion.enabled)
          || (!Main_AccountPromotion.apply_tax)
          || (Main_AccountPromotion.type != PROMOTION_TYPE.ANY))
        {
          // UNR3 taxes are computed here only when the main promotion is null, disabled, not
          // applying tax, or not of type ANY. Unlike UNR1 and UNR2 there is no max-awarded check,
          // and PRIZE_TOTAL_2 (not PRIZE_TOTAL) selects CustomerPrizeTaxes.
          if (AccountPromotion.type != PROMOTION_TYPE.PRIZE_COUPON && _status == ACCOUNT_PROMO_CREDIT_TYPE.UNR3)
          {
            Currency _prize_taxes;
            Currency _tax1;
            Currency _tax2;
            Currency _tax3;

            if (!CashDeskDrawBusinessLogic.AddPrizeUNR(false, AwardedAmount, out _prize_taxes, out _tax1, out _tax2, out _tax3))
            {
              return false;
            }

            _dataRow[SQL_COLUMN_ACP_PRIZE_GROSS] = (Decimal)_prize_taxes;
            _dataRow[SQL_COLUMN_ACP_PRIZE_TAX1] = (Decimal)_tax1;
            _dataRow[SQL_COLUMN_ACP_PRIZE_TAX2] = (Decimal)_tax2;
            _dataRow[SQL_COLUMN_ACP_PRIZE_TAX3] = (Decimal)_tax3;

            if (AccountPromotion.type == PROMOTION_TYPE.PRIZE_TOTAL_2)
            {
              // Promotion for PlayerTracking
              if (!GeneralParam.GetBoolean("Cashier", "Promotions.UNR.TaxesToAccount.CancelOnRedeem", true))
              {
                _dataRow[SQL_COLUMN_ACP_CASH_IN] = DBNull.Value;
              }
              _dataRow[SQL_COLUMN_ACP_PRIZE_TYPE] = PrizeType.CustomerPrizeTaxes;
            }
            else
            {
              // Promotion for MultiSite
              if (!GeneralParam.GetBoolean("Cashier", "Promotions.UNR.TaxesToSite.CancelOnRedeem", true))
              {
                _dataRow[SQL_COLUMN_ACP_CASH_IN] = DBNull.Value;
              }
              _dataRow[SQL_COLUMN_ACP_PRIZE_TYPE] = PrizeType.CountRPrize;
            }
          }

        }

        // NR1 withholds the full awarded amount. Won lock comes from won_lock_config when won lock
        // is enabled, and a negative won_lock then rejects the award. Otherwise a fixed won lock
        // is set only for DATE_FROM_TO promotions with the external loyalty program enabled.
        switch (_status)
        {
          case ACCOUNT_PROMO_CREDIT_TYPE.NR1:
            // In NR1 has a withhold between 0 and AwardedAmount
            _dataRow[SQL_COLUMN_ACP_WITHHOLD] = (Decimal)AwardedAmount;

            // The promotion has won lock configuration enabled, data from Promotions will be used.
            if (AccountPromotion.won_lock_enabled)
            {
              // Check wonlock is >= 0.
              if (AccountPromotion.won_lock < 0)
              {
                return false;
              }

              // Won lock in this moment is calculated in base of:
              // AwardedAmount and won_lock_config
              Decimal _won_lock_calculated;

              _won_lock_calculated = (Decimal)AccountPromotion.won_lock_config.CalculateWonlock(AwardedAmount);

              _dataRow[SQL_COLUMN_ACP_WONLOCK] = _won_lock_calculated;
            }
            else
            {
              // If the promotion is the field "Expiration", and if the Loyalty is enabled
              // then setup the WONLOCK with the value in field "Wonlock".
              if (AccountPromotion.won_lock > (Decimal)0
                  && AccountPromotion.type.Equals(PROMOTION_TYPE.DATE_FROM_TO)
                  && Misc.IsExternalLoyaltyProgramEnabled())
              {
                _dataRow[SQL_COLUMN_ACP_WONLOCK] = AccountPromotion.won_lock.Decimal;
              }
            }
            break;

          // REDEEMABLE and UNR3 never expire. This overrides the computed date, including any
          // must_expire cap.
          case ACCOUNT_PROMO_CREDIT_TYPE.REDEEMABLE:
          case ACCOUNT_PROMO_CREDIT_TYPE.UNR3:
            // No expiration
            _expiration = DateTime.MaxValue;
            break;

          case ACCOUNT_PROMO_CREDIT_TYPE.NR2:
          case ACCOUNT_PROMO_CREDIT_TYPE.POINT:
          case ACCOUNT_PROMO_CREDIT_TYPE.UNR1:
          case ACCOUNT_PROMO_CREDIT_TYPE.UNR2:
          case ACCOUNT_PROMO_CREDIT_TYPE.NR3:
          case ACCOUNT_PROMO_CREDIT_TYPE.REDEEMABLE_IN_KIND:
          case ACCOUNT_PROMO_CREDIT_TYPE.NR_IN_KIND:
            // Do Nothing
            break;

          // NOT_SET or any unlisted credit type rejects the award with a warning.
          case ACCOUNT_PROMO_CREDIT_TYPE.NOT_SET:
          default:
            Log.Warning("AddPromotionToAccount: Credit type unknown: " + _status
              + ", AccountId: " + AccountId
              + ", PromotionId: " + AccountPromotion.Id
              + ", AccountPromotionBalance: " + AwardedAmount);

            return false;
        }

        // Folding runs after the switch, so the withhold and won lock rules above still see UNR1,
        // UNR2 and NR3. For example, NR3 gets no withhold yet is stored as NR1.
        _status = ConvertNonRedeemableToNR1orNR2(_status);
        _dataRow[4] = (Int32)_status;

        _dataRow[SQL_COLUMN_ACP_STATUS] = PromoStatus;
        _dataRow[SQL_COLUMN_ACP_CREATED] = _now;
        // The no-expiry marker is stored as DBNull rather than as a date.
        if (_expiration == DateTime.MaxValue)
        {
          _dataRow[SQL_COLUMN_ACP_EXPIRATION] = DBNull.Value;
        }
        else
        {
          _dataRow[SQL_COLUMN_ACP_EXPIRATION] = _expiration;
        }
        _dataRow[9] = AccountPromotion.actual_promo_date;

        // InsertFirst places the row at index 0 instead of appending it.
        if (InsertFirst)
        {
          DtAccountsPromo.Rows.InsertAt(_dataRow, 0);
        }
        else
        {
          DtAccountsPromo.Rows.Add(_dataRow);
        }

        Log.Message(String.Format("AddPromotionToAccount: AccId: {0}, Promo: {1}({2}), Type: {3}, Reward: {4}, Pyramid: {5}) "
          , AccountId, AccountPromotion.Id, AccountPromotion.Name, AccountPromotion.type, AwardedAmount, (Currency)_pyramid_prize));

        return true;
      }
      catch (Exception _ex)
      {
        // Any exception thrown while building the row is logged and reported to the caller as
        // false.
        Log.Exception(_ex);
      }
      return false;

    } // AddPromotionToAccount

  } // AccountPromotion
}
