/*
 * Builds one account-promotion row in the caller's DataTable from a promotion definition and the
 * account's recharge and points figures. It returns false instead of adding the row when any check
 * fails. An expiration is first derived from the promotion's expiration type and limits. The
 * awarded amount is then raised by the pyramid prize and, when promo games are enabled, by a
 * promo-game balance. Next come the type-specific cash-in or points columns, the tax breakdowns
 * for UNR and redeemable-in-kind credit types, and the won-lock for NR1. The row joins the table
 * only in the final credit-type switch, and exceptions inside the try block are logged and become
 * false.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.Common.TITA;

namespace WELVOLIA.Common
{
  public partial class AccountPromotion : Promotion.TYPE_PROMOTION_DATA
  {
    #region Private Methods
    /// <summary>
    /// Overload without an opening time; it relies on the longer overload to fall back to today's
    /// opening.
    /// </summary>
    private static Boolean AddPromotionToAccount(Int64 OperationId
                                                , Int64 UniqueId
                                                , Int64 AccountId
                                                , Int32 AccountLevel
                                                , Currency TotalRecharged
                                                , Points TotalPoints
                                                , ACCOUNT_PROMO_STATUS PromoStatus
                                                , Currency AwardedAmount
                                                , AccountPromotion AccountPromotion
                                                , AccountPromotion Main_AccountPromotion
                                                , String ImportFilename  //@ImportFilename
                                                , DataTable DtAccountsPromo
                                                , Boolean InsertFirst
                                                )
    {
      // Passing null makes the longer overload use Misc.TodayOpening() as the base for day-based
      // expirations.
      return AddPromotionToAccount(OperationId, UniqueId, AccountId, AccountLevel, TotalRecharged, TotalPoints, PromoStatus,
                                   AwardedAmount, AccountPromotion, Main_AccountPromotion, ImportFilename, DtAccountsPromo, InsertFirst, null);
    }
    /// <summary>
    /// Returns true only when a row was appended to DtAccountsPromo. The DataTable's column order
    /// must match the fixed indices (0–9) and the SQL_COLUMN_ACP_* constants used below.
    /// </summary>
    private static Boolean AddPromotionToAccount(Int64 OperationId
                                                , Int64 UniqueId
                                                , Int64 AccountId
                                                , Int32 AccountLevel
                                                , Currency TotalRecharged
                                                , Points TotalPoints
                                                , ACCOUNT_PROMO_STATUS PromoStatus
                                                , Currency AwardedAmount
                                                , AccountPromotion AccountPromotion
                                                , AccountPromotion Main_AccountPromotion
                                                , String ImportFilename  //@ImportFilename
                                                , DataTable DtAccountsPromo
                                                , Boolean InsertFirst
                                                , DateTime? OpeningTime = null
                                                )
    {
      DataRow _dr;
      DateTime _now;
      DateTime _now_expiration;
      DateTime dateTime;
      DateTime _opening;
      TimeSpan _diff;
      TYPE_PROMOTION_DATA _promotion_temp;
      ACCOUNT_PROMO_CREDIT_TYPE _promo_credit_type;
      Boolean _apply_tax;
      // These start at zero so the promo-game columns are written as 0 when promo games are
      // disabled.
      Decimal _ticket_price = 0;
      Decimal _return_price_pct = 0;
      Decimal _promoGameBalance = 0;

      // These reads run before the try block, so a null AccountPromotion throws to the caller
      // instead of returning false.
      _promotion_temp = AccountPromotion;
      _promo_credit_type = _promotion_temp.credit_type;
      _apply_tax = _promotion_temp.apply_tax;

      try
      {
        _now = WGDB.Now;
        // A caller-supplied opening time replaces today's opening as the base for
        // EXPIRATION_TYPE_DAYS.
        if(!OpeningTime.HasValue)
        {
          _opening = Misc.TodayOpening();
        }
        else
        {
          _opening = OpeningTime.Value;
        }
        // Default of 24 hours from now; it survives when the type is NOT_SET or unknown, or the
        // value is negative, as long as the value is not 0.
        _now_expiration = _now.AddHours(24);

        // Calculation of expiration
        switch (AccountPromotion.expiration_type)
        {
          case Promotion.EXPIRATION_TYPE.EXPIRATION_TYPE_DAYS:
            // Warning: The expiration value must be positive
            if (AccountPromotion.expiration_value > 0)
            {
              // Computes the next opening. For example, with opening 06:00 on day D and now 05:20
              // on D+1, the next opening is 40 minutes away, so a 1-day promotion expires at 06:00
              // D+2. Otherwise it expires at 06:00 D+1, and a value of 3 gives 06:00 D+3. A next
              // opening already in the past also counts as within one hour.
              dateTime = _opening.AddDays(1);
              _diff = dateTime - _now;
              if (AccountPromotion.expiration_value == 1 && _diff.TotalHours <= 1)
              {
                _now_expiration = dateTime.AddDays(AccountPromotion.expiration_value);
              }
              else
              {
                _now_expiration = _opening.AddDays(AccountPromotion.expiration_value);
              }
            }
            break;

          case Promotion.EXPIRATION_TYPE.EXPIRATION_TYPE_HOURS:
            // Warning: The expiration value must be positive
            if (AccountPromotion.expiration_value > 0)
            {
              // Hour-based expiration counts from the current time, not from the opening.
              _now_expiration = _now.AddHours(AccountPromotion.expiration_value);
            }
            break;

         case  Promotion.EXPIRATION_TYPE.EXPIRATION_TYPE_NOT_SET:
         default:
            break;
        }

        // A value of 0 means no expiration and ignores must_expire; must_expire only shortens a
        // nonzero expiration, and only when set.
        if (AccountPromotion.expiration_value == 0)
        {
          _now_expiration = DateTime.MaxValue;
        }
        else if (AccountPromotion.must_expire != DateTime.MinValue)
        {
          // Equals to the minimum between _now_expiration & must_expire
          _now_expiration = (_now_expiration > AccountPromotion.must_expire ? AccountPromotion.must_expire : _now_expiration);
        }

        // The new row is detached; every early return below leaves the table unchanged because the
        // row is added only at the end.
        _dr = DtAccountsPromo.NewRow();

        // When UniqueId is zero or negative, column 0 keeps the table's default for that column.
        if (UniqueId > 0)
        {
          _dr[0] = UniqueId;
        }

        //Pyramidal
        Decimal _promotion_pyramid_prize;
        // The pyramid prize is added before the columns are written, so the stored amounts and the
        // tax calculations below include it.
        if (!GeneratePromotionPyramidPrize(AccountPromotion, out _promotion_pyramid_prize))
        {
          Log.Message("Error on GeneratePromotionPyramidPrize().");

          return false;
        }
        AwardedAmount += _promotion_pyramid_prize;

        //Add promo games
        if (Misc.IsPromoGamesEnabled())
        {
          // The promo-game balance is also added to the award, and the ticket price and return
          // percentage are stored in the row.
          GetPromoGamePriceValues(AccountPromotion, out _ticket_price, out _return_price_pct, out _promoGameBalance);

          AwardedAmount += _promoGameBalance;
        }

        // Fixed indices; column 4 is rewritten later with the normalized credit type.
        _dr[2] = AccountId;
        _dr[6] = AccountLevel;
        _dr[7] = AccountPromotion.type;
        _dr[3] = AccountPromotion.Id;
        _dr[8] = AccountPromotion.Name;
        _dr[1] = OperationId;
        _dr[4] = (Int32)_promo_credit_type;
        // Column 5 and the total prize column receive the same amount, including pyramid and
        // promo-game additions.
        _dr[5] = (Decimal)AwardedAmount;
        _dr[SQL_COLUMN_ACP_TOTAL_PRIZE] = (Decimal)AwardedAmount;

        // Defaults for optional columns; the type and credit-type branches below may overwrite
        // them.
        _dr[SQL_COLUMN_ACP_WITHHOLD] = 0;
        _dr[SQL_COLUMN_ACP_WONLOCK] = DBNull.Value;
        _dr[SQL_COLUMN_ACP_CASH_IN] = DBNull.Value;
        _dr[SQL_COLUMN_ACP_POINTS] = DBNull.Value;
        _dr[SQL_COLUMN_ACP_PRIZE_TYPE] = 0;

        _dr[SQL_COLUMN_ACP_PROMOGAME_ID] = AccountPromotion.PromoGameId;

        _dr[SQL_COLUMN_ACP_DRAW_PRICE] = _ticket_price;
        _dr[SQL_COLUMN_ACP_PROMOGAME_RETURN_PRICE_PCT] = _return_price_pct;

        _dr[SQL_COLUMN_ACP_PYRAMID_PRIZE] = _promotion_pyramid_prize;
        _dr[SQL_COLUMN_ACP_PYRAMIDAL_DIST] = AccountPromotion.PyramidalDist;

        _dr[SQL_COLUMN_ACP_IMPORT_FILE] = ImportFilename; //@ImportFilename

        switch (AccountPromotion.type)
        {
          case Promotion.PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_WINNER_NR:
          case Promotion.PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_WINNER_RE:
          case Promotion.PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_WINNER_NR2_IN_KIND:
          case Promotion.PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_LOSER_NR:
          case Promotion.PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_LOSER_NR2_IN_KIND:
          case Promotion.PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_LOSER_RE:
          case Promotion.PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_WINNER_RE_IN_KIND:
          case Promotion.PROMOTION_TYPE.AUTOMATIC_PER_RECHARGE_PRIZE_COUPON:
          case Promotion.PROMOTION_TYPE.AUTOMATIC_PER_RECHARGE_COVER_COUPON:
          case Promotion.PROMOTION_TYPE.AUTOMATIC_PER_RECHARGE_WITH_CURRENCY_EXCHANGE:
            // Recharge-based promotions need a positive recharge; otherwise the row is rejected
            // with a warning.
            if (TotalRecharged <= 0)
            {
              Log.Warning("AddPromotionToAccount: Promotion per recharge without recharge! AccountId: " + AccountId.ToString()
                              + ", PromotionId: " + AccountPromotion.Id.ToString()
                              + ", Recharge: " + TotalRecharged.ToString());

              return false;
            }
            _dr[SQL_COLUMN_ACP_CASH_IN] = (Decimal)TotalRecharged;

            break;

          case Promotion.PROMOTION_TYPE.PER_POINTS_NOT_REDEEMABLE:
          case Promotion.PROMOTION_TYPE.PER_POINTS_REDEEMABLE:
            // Points-based promotions need positive points, which are then stored in the points
            // column.
            if (TotalPoints <= 0)
            {
              Log.Warning("AddPromotionToAccount: Promotion per points without points! AccountId: " + AccountId.ToString()
                              + ", PromotionId: " + AccountPromotion.Id.ToString()
                              + ", Points: " + TotalPoints.ToString());

              return false;
            }
            _dr[SQL_COLUMN_ACP_POINTS] = (Decimal)TotalPoints;

            break;

          case Promotion.PROMOTION_TYPE.MANUAL:
          case Promotion.PROMOTION_TYPE.AUTOMATIC_PRIZE_PCT_RECHARGE:
            // Cash-in is recorded only if the promotion has a cash-in requirement; otherwise it
            // stays DBNull.
            if (AccountPromotion.min_cash_in > 0 || AccountPromotion.cash_in > 0)
            {
              _dr[SQL_COLUMN_ACP_CASH_IN] = (Decimal)TotalRecharged;
            }
            break;

          case Promotion.PROMOTION_TYPE.UNKNOWN:
          case Promotion.PROMOTION_TYPE.BONUS_SPIN_REWARD:
          case Promotion.PROMOTION_TYPE.BONUS_SPIN_PLAY:
          case Promotion.PROMOTION_TYPE.BONUS_SPIN_CASHBACK:
          case Promotion.PROMOTION_TYPE.UPLOAD_NON_REDEEM:
          default:
            break;
        }

        // This Method ConditionallyConvertNonRedeemableCreditType allows credit types to be converted based on 
        // general parameter.This will be used in the future for converting non
        // redeemable to redeemable based on a general parameter value.
        _promo_credit_type = ConditionallyConvertNonRedeemableCreditType(_promo_credit_type);

        // The hidden play-session winner type skips the UNR tax breakdown entirely.
        if (AccountPromotion.type != Promotion.PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_PLAY_SESSION_WINNER_NR_HIDDEN)
        {
          if (_promo_credit_type == ACCOUNT_PROMO_CREDIT_TYPE.UNR1 || _promo_credit_type == ACCOUNT_PROMO_CREDIT_TYPE.UNR2)
          {
            Currency _gross_cash_in;       // gross prize to award
            Currency _national_tax_amount; // HAS to be added to the gross prize to get the taxable amount
            Currency _state_tax_amount;    // state tax amount
            Currency _national_tax_pct;    // State + Local + Vat in percentage

            // The gross prize and tax parts come from AwardedAmount. A failure aborts without
            // adding a row.
            if (!CashDeskDrawBusinessLogic.AddPrizeUNR(false, AwardedAmount, out _gross_cash_in, out _national_tax_amount, out _state_tax_amount, out _national_tax_pct))
            {
              return false;
            }

            // comprobation of max UNR amount
            Decimal _maximumUNR;
            // The default limit is 10000, and a limit of 0 or less disables the check. The gross
            // value is tested, so an award whose gross comes to 10,500 is rejected under the
            // default limit.
            _maximumUNR = GeneralParam.GetDecimal("Cashier", "Promotion.UNR.MaxAwarded", 10000);

            if (_gross_cash_in > _maximumUNR && _maximumUNR > 0)
            {
              Log.Error(String.Format("AddPromotionToAccount. The Awarded UNR {0} is greater than the maximum {1} ", _gross_cash_in.ToString(), _maximumUNR.ToString()));
              return false;
            }

            _dr[SQL_COLUMN_ACP_PRIZE_GROSS] = (Decimal)_gross_cash_in;
            _dr[SQL_COLUMN_ACP_PRIZE_TAX1] = (Decimal)_national_tax_amount;
            _dr[SQL_COLUMN_ACP_PRIZE_TAX2] = (Decimal)_state_tax_amount;
            _dr[SQL_COLUMN_ACP_PRIZE_TAX3] = (Decimal)_national_tax_pct;

            // Only this in-kind type takes its taxes from the account; every other UNR1/UNR2 row
            // is marked as taxes from the site.
            if (AccountPromotion.type == Promotion.PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_WINNER_NR2_IN_KIND)
            {
              // The redeposit dialog will not be generated if the award in the player's account
              if (!GeneralParam.GetBoolean("Cashier", "Promotions.UNR.TaxesToAccount.CancelOnRedeem", true))
              {
                // This clears the cash-in that the promotion-type switch may already have written.
                _dr[SQL_COLUMN_ACP_CASH_IN] = DBNull.Value;
              }

              _dr[SQL_COLUMN_ACP_PRIZE_TYPE] = AccountPromotion.PrizeType.InKind1_TaxesFromAccount;  // Inkind1 -> Taxes from account
            }
            else
            {
              // The redeposit dialog will not be generated if taxes are taken directly from the site
              if (!GeneralParam.GetBoolean("Cashier", "Promotions.UNR.TaxesToSite.CancelOnRedeem", true))
              {
                _dr[SQL_COLUMN_ACP_CASH_IN] = DBNull.Value;
              }
              _dr[SQL_COLUMN_ACP_PRIZE_TYPE] = AccountPromotion.PrizeType.InKind2_TaxesFromSite; // Inkind2 -> Taxes from site
            }
          }
        }

        // This block is skipped only when a main promotion exists, is enabled, applies tax and has
        // the Spin award type. The type is compared by integer value across two different enums.
        if (Main_AccountPromotion == null
            || !(Main_AccountPromotion.enabled && Main_AccountPromotion.apply_tax && (Int32)Main_AccountPromotion.type == (Int32)Promotion.AwardPromotionType.Spin))
        {
          if (AccountPromotion.type != Promotion.PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_PLAY_SESSION_WINNER_NR_HIDDEN)
          {
            // This uses the credit type after ConditionallyConvertNonRedeemableCreditType, so a
            // converted type decides whether this tax block runs.
            if (_promo_credit_type == ACCOUNT_PROMO_CREDIT_TYPE.REDEEMABLE_IN_KIND)
            {
              Currency _gross_cash_in;       // gross prize to award
              Currency _national_tax_amount; // HAS to be added to the gross prize to get the taxable amount
              Currency _state_tax_amount;    // state tax amount
              Currency _national_tax_pct;    // State + Local + Vat in percentage

              if (!CashDeskDrawBusinessLogic.AddPrizeUNR(false, AwardedAmount, out _gross_cash_in, out _national_tax_amount, out _state_tax_amount, out _national_tax_pct))
              {
                return false;
              }

              _dr[SQL_COLUMN_ACP_PRIZE_GROSS] = (Decimal)_gross_cash_in;
              _dr[SQL_COLUMN_ACP_PRIZE_TAX1] = (Decimal)_national_tax_amount;
              _dr[SQL_COLUMN_ACP_PRIZE_TAX2] = (Decimal)_state_tax_amount;
              _dr[SQL_COLUMN_ACP_PRIZE_TAX3] = (Decimal)_national_tax_pct;

              // Only this redeemable in-kind type takes taxes from the account; other redeemable
              // in-kind promotions are marked as taxes from the site.
              if (AccountPromotion.type == Promotion.PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_WINNER_RE_IN_KIND)
              {
                // The redeposit dialog will not be generated if the award in the player's account
                if (!GeneralParam.GetBoolean("Cashier", "Promotions.UNR.TaxesToAccount.CancelOnRedeem", true))
                {
                  _dr[SQL_COLUMN_ACP_CASH_IN] = DBNull.Value;
                }

                _dr[SQL_COLUMN_ACP_PRIZE_TYPE] = AccountPromotion.PrizeType.InKind1_TaxesFromAccount;  // Inkind1 -> Taxes from account
              }
              else
              {
                // The redeposit dialog will not be generated if taxes are taken directly from the site
                if (!GeneralParam.GetBoolean("Cashier", "Promotions.UNR.TaxesToSite.CancelOnRedeem", true))
                {
                  _dr[SQL_COLUMN_ACP_CASH_IN] = DBNull.Value;
                }

                _dr[SQL_COLUMN_ACP_PRIZE_TYPE] = AccountPromotion.PrizeType.InKind2_TaxesFromSite; // Inkind2 -> Taxes from site
              }
            }
          }
        }

        // Only the branches that reach the NR2 group add the row; an unknown credit type returns
        // false.
        switch (_promo_credit_type)
        {
          case ACCOUNT_PROMO_CREDIT_TYPE.NR1:

            // For NR1 the whole awarded amount, including pyramid and promo-game parts, is stored
            // as withheld.
            _dr[SQL_COLUMN_ACP_WITHHOLD] = (Decimal)AwardedAmount;


            if (AccountPromotion.won_lock_enabled)
            {
              // A negative won-lock factor is rejected and no row is added.
              if (AccountPromotion.won_lock < 0)
              {
                return false;
              }

              // The won-lock is the award times (1 + factor), rounded to cents. For example, an
              // award of 100 with factor 0.5 gives 150.00. A factor of 0 gives 100.00 plus 0.0001,
              // so the lock ends up just above the award.
              decimal _won_lock_amount1 = Math.Round((Decimal)((Currency)(1 + (Decimal)AccountPromotion.won_lock) * AwardedAmount), 2, MidpointRounding.AwayFromZero);

              // Workaround to avoid AwardedAmount bigger than _won_lock_amount
              _won_lock_amount1 += (AccountPromotion.won_lock == 0 ? 0.0001M : 0);

              _dr[SQL_COLUMN_ACP_WONLOCK] = _won_lock_amount1;
            }
            else
            {
              // With won-lock disabled, a positive factor is stored as-is only for external
              // non-redeemable promotions while the external loyalty program is enabled.
              if (AccountPromotion.won_lock > 0)
              {
                if (AccountPromotion.type.Equals(Promotion.PROMOTION_TYPE.EXTERNAL_NON_REDEEM))
                {
                  if (Misc.IsExternalLoyaltyProgramEnabled())
                  {
                    _dr[SQL_COLUMN_ACP_WONLOCK] = AccountPromotion.won_lock.Decimal;
                  }
                }
              }
            }

            // NR1 continues into the shared branch that finalizes and adds the row.
            goto case ACCOUNT_PROMO_CREDIT_TYPE.NR2;

          case ACCOUNT_PROMO_CREDIT_TYPE.REDEEMABLE:
          case ACCOUNT_PROMO_CREDIT_TYPE.REDEEMABLE_IN_KIND:
            // Redeemable credit never expires unless the promotion is preassigned or multisite;
            // this overrides the expiration computed earlier.
            if (AccountPromotion.type != Promotion.PROMOTION_TYPE.PREASSIGNED &&
                AccountPromotion.type != Promotion.PROMOTION_TYPE.MULTISITE_PREASIGNED_PROMOTION &&
                AccountPromotion.type != Promotion.PROMOTION_TYPE.MULTISITE_PROMOTION)
            {
              _now_expiration = DateTime.MaxValue;
            }

            goto case ACCOUNT_PROMO_CREDIT_TYPE.NR2;

          case ACCOUNT_PROMO_CREDIT_TYPE.NR2:
          case ACCOUNT_PROMO_CREDIT_TYPE.UNR1:
          case ACCOUNT_PROMO_CREDIT_TYPE.UNR2:
          case ACCOUNT_PROMO_CREDIT_TYPE.NR3:
          case ACCOUNT_PROMO_CREDIT_TYPE.POINT:
            // The normalized credit type replaces the value written to column 4 at the start.
            _promo_credit_type = WELVOLIA.Common.AccountPromotion.ConvertNonRedeemableToNR1orNR2(_promo_credit_type);

            _dr[4] = (Int32)_promo_credit_type;

            // The caller's status and the current database time are stored as given.
            _dr[SQL_COLUMN_ACP_STATUS] = PromoStatus;

            _dr[SQL_COLUMN_ACP_CREATED] = _now;

            // To Prevent Overflow in transact
            if (_now_expiration == DateTime.MaxValue)
            {
              // A MaxValue expiration, from an expiration value of 0 or a redeemable override, is
              // stored as DBNull.
              _dr[SQL_COLUMN_ACP_EXPIRATION] = DBNull.Value;
            }
            else
            {
              _dr[SQL_COLUMN_ACP_EXPIRATION] = _now_expiration;
            }

            // Column 9 takes the promotion's actual promo date.
            _dr[9] = AccountPromotion.actual_promo_date;

            if (InsertFirst)
            {
              // InsertFirst puts the row ahead of all existing rows instead of appending it.
              DtAccountsPromo.Rows.InsertAt(_dr, 0);
            }
            else
            {
              DtAccountsPromo.Rows.Add(_dr);
            }

            break;

          case ACCOUNT_PROMO_CREDIT_TYPE.UNKNOWN:
          default:
            // An unrecognized credit type is logged with the account, promotion and amount, and no
            // row is added.
            Log.Warning("AddPromotionToAccount: Credit type unknown: " + _promo_credit_type.ToString()
                              + ", AccountId: " + AccountId.ToString()
                              + ", PromotionId: " + AccountPromotion.Id.ToString()
                              + ", AccountPromotionBalance: " + AwardedAmount.ToString());

            return false;
        }

        return true;
      }
      catch (Exception _ex)
      {
        // Exceptions in the try block, such as a column name missing from the table, are logged
        // and reported as failure.
        Log.Exception(_ex);

        return false;
      }
    } // AddPromotionToAccount

    #endregion // Private Methods
  } // class AccountPromotion
} // namespace WELVOLIA.Common
