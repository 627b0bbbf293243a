using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using WELVOLIA.Common.Entrances.Entities;
using Bralavia.Promotions.Application.Controllers;
using Bralavia.Promotions.Application.Controllers.Interfaces;
using Bralavia.Promotions.Application.Mappers.Requests;

namespace WELVOLIA.Common
{
  public partial class Promotion
  {
    // PM_PROMOTION query
    public const Int32 SQL_COLUMN_PM_PROMOTION_ID = 0;
    /// <summary>
    /// Ordinals in the PM_PROMOTION select list; they must match the order the query returns its
    /// columns.
    /// </summary>
    public const Int32 SQL_COLUMN_PM_ENABLED_SITES = 1;
    public const Int32 SQL_COLUMN_PM_STATUS = 2;

    /// <summary>
    /// The provider and terminal id columns both sit at index 0, so they must come from different
    /// result sets; reading both from one row would return the same value twice.
    /// </summary>
    public const Int16 COLUMN_PROVIDER_ID = 0;
    public const Int16 COLUMN_TERMINAL_ID = 0;

    /// <summary>
    /// Column indexes for the spent, played, points and delta-spent result set. They follow the
    /// order of the select list, so moving a column there means renumbering these.
    /// </summary>
    public const Int16 COLUMN_SPENT_REMAINING = 1;
    public const Int16 COLUMN_PLAYED_AMOUNT = 2;
    public const Int16 COLUMN_POINTS_AMOUNT = 3;
    public const Int16 COLUMN_DELTA_SPENT_USED = 4;

    /// <summary>
    /// The evaluation window runs from 1 to 30 days inclusive; a window outside these bounds falls
    /// outside the configured range.
    /// </summary>
    public const Int32 BONUSSPIN_MIN_DAY_EVALUATE = 1;
    public const Int32 BONUSSPIN_MAX_DAY_EVALUATE = 30;
    /// <summary>
    /// Expressed as a whole percentage, so 25 means a quarter: a 200 recharge gives 50.
    /// </summary>
    public const Int32 BONUSSPIN_RECHARGE_PERCENT = 25;
    /// <summary>
    /// A net cash amount of zero is the lower bound; it is compared against an amount, so a value
    /// at or below it is the limit case.
    /// </summary>
    public const Int32 BONUSSPIN_MIN_NETCASH_AMOUNT = 0;
    public const Int32 BONUSSPIN_NUM_NETCASH_RECALCULATE = 1;

    /// <summary>
    /// Zero means no non-redeemable limit is applied by default.
    /// </summary>
    public const Int32 DEFAULT_NON_REDEEM_LIMIT = 0;

    /// <summary>
    /// Ordinal of the played amount in its own result set, separate from COLUMN_PLAYED_AMOUNT
    /// above.
    /// </summary>
    public const Int16 COLUMN_GT_PLAYED_AMOUNT = 7;

    /// <summary>
    /// The first credit type is written bare and each following one with a leading comma and space,
    /// so types 1, 2 and 3 join as "1, 2, 3" with no trailing separator.
    /// </summary>
    public const String FIRST_CREDIT_TYPE_FORMAT = "{0}";
    public const String NEXT_CREDIT_TYPE_FORMAT  = ", {0}";

    /// <summary>
    /// Each read of this property builds a new controller with its own logger. Nothing is cached,
    /// so holding the returned instance avoids repeated construction within one evaluation.
    /// </summary>
    private static IPromotionsController _promotionsController { get { return new PromotionsController(Bralavia.Logger.Log.GetLogger()); } }

    /// <summary>
    /// Single-date entry point. It keeps the same ref and out contract as the full overload, so
    /// cashIn, minCashIn, numTokens and promoData may come back changed even though only one day is
    /// passed.
    /// </summary>
    public static PROMOTION_STATUS CheckPromotionApplicable(SqlTransaction sqlTransaction,
                                                            Int64 promotionId,
                                                            Int64 accountId,
                                                            Boolean checkAmounts,
                                                            DataTable accountFlags,
                                                            ref Currency cashIn,
                                                            ref Currency minCashIn,
                                                            Currency spent,
                                                            Currency played,
                                                            Currency coinin,
                                                            Currency points,
                                                            ref Int32 numTokens,
                                                            ref TYPE_PROMOTION_DATA promoData,
                                                            out Currency reward,
                                                            out Currency wonLock,
                                                            out Currency spentUsed,
                                                            DateTime date,
                                                            DataTable unpromotionedRecharges,
                                                            Boolean checkScheduledDates = true)
    {
      // The inner overloads always report the remaining amount, but callers of this form have no
      // use for it, so it is taken into a local and discarded.
      Currency remaining;

      // Passing the same date as dateFrom and dateTo makes the evaluation cover one day only. A
      // caller that needs a range must use the dateFrom/dateTo overload instead.
      return CheckPromotionApplicable(sqlTransaction, promotionId, accountId, checkAmounts, accountFlags,
                                      ref cashIn, ref minCashIn, spent, played, coinin, points, ref numTokens, ref promoData,
                                      out reward, out wonLock, out spentUsed, out remaining, date, date, unpromotionedRecharges, checkScheduledDates);
    } // CheckPromotionApplicable

    /// <summary>
    /// Date-range entry point that hides the remaining amount. All overloads in this file only
    /// forward, filling the arguments they omit, so the applicability rules live solely in the
    /// final overload and any change to them belongs there.
    /// </summary>
    public static PROMOTION_STATUS CheckPromotionApplicable(SqlTransaction transaction,
                                                            Int64 promotionId,
                                                            Int64 accountId,
                                                            Boolean checkAmounts,
                                                            DataTable accountFlags,
                                                            ref Currency cashIn,
                                                            ref Currency minCashIn,
                                                            Currency spent,
                                                            Currency played,
                                                            Currency coinin,
                                                            Currency points,
                                                            ref Int32 numTokens,
                                                            ref TYPE_PROMOTION_DATA promoData,
                                                            out Currency reward,
                                                            out Currency wonLock,
                                                            out Currency spentUsed,
                                                            DateTime dateFrom,
                                                            DateTime dateTo,
                                                            DataTable unpromotionedRecharges,
                                                            Boolean checkScheduledDates = true)
    {
      // As in the single-date form, the remaining amount is read into a local and dropped so that
      // callers only see reward, locked winnings and spent used.
      Currency remaining;

      return CheckPromotionApplicable(transaction, promotionId, accountId, checkAmounts, accountFlags,
                                      ref cashIn, ref minCashIn, spent, played, coinin, points, ref numTokens, ref promoData,
                                      out reward, out wonLock, out spentUsed, out remaining, dateFrom, dateTo, unpromotionedRecharges, checkScheduledDates);
    } // CheckPromotionApplicable

    // PURPOSE: Check if a promotion is applicable for the given cash-in and currencies played and spent.
    //          It also sets if minCashInOption is PERCENTAGE the minimum required cash-in to meet the percentage.
    //
    //  PARAMS:
    //     - INPUT:
    //           - SqlTransaction Transaction
    //           - Int64 PromotionId
    //           - Int64 AccountId
    //           - Boolean CheckAmounts
    //           - DataTable AccountFlags
    //           - Currency Spent: Currency spent. Each day has a different value. Datatable could be used.
    //           - Currency Played: Currency played. Each day has a different value. Datatable could be used.
    //           - Currency Coinin: Currency coinin. Each day has a different value. Datatable could be used.
    //           - Currency Points (to be used for these promotions ONLY)
    //           - DateTime DateFrom
    //           - DateTime DateTo
    //
    //     - OUTPUT:
    //           - Currency CashIn: Cash-in to be checked. IN/OUT.
    //           - Currency MinCashIn: Set the used min cash-in. IN/OUT
    //           - Int32 NumTokens
    //           - TYPE_PROMOTION_DATA PromoData: Promotion configuration.
    //           - Currency Reward: Provided reward for the promotion. There are 2 rewards: Play & Points. 
    //           - Currency Won: Won money after promotion
    //           - Currency SpentUsed
    //
    //  RETURNS:
    //
    public static PROMOTION_STATUS CheckPromotionApplicable(SqlTransaction transaction,
                                                            Int64 promotionId,
                                                            Int64 accountId,
                                                            Boolean checkAmounts,
                                                            DataTable accountFlags,
                                                            ref Currency cashIn,
                                                            ref Currency minCashIn,
                                                            Currency spent,
                                                            Currency played,
                                                            Currency coinin,
                                                            Currency points,
                                                            ref Int32 numTokens,
                                                            ref TYPE_PROMOTION_DATA promoData,
                                                            out Currency reward,
                                                            out Currency wonLock,
                                                            out Currency spentUsed,
                                                            out Currency remaining,
                                                            DateTime dateFrom,
                                                            DateTime dateTo,
                                                            DataTable unpromotionedRecharges,
                                                            Boolean checkScheduledDates = true)
    {
      // A single validation of the recharge is the default when the caller does not supply one.
      // Callers that need a different count use the overload with ref quantityForMinCashIn, and
      // see the value the inner call leaves there.
      int quantityForMinCashIn = 1;

      return CheckPromotionApplicable(transaction, promotionId, accountId, checkAmounts, accountFlags,
                                      ref cashIn, ref minCashIn, spent, played, coinin, points, ref numTokens, ref promoData,
                                      out reward, out wonLock, out spentUsed, out remaining, dateFrom, dateTo, ref quantityForMinCashIn, unpromotionedRecharges,
                                      checkScheduledDates);
    }

    /// <summary>
    /// Keep the argument order in step with the final overload: several parameters share the
    /// Currency type, so a swapped pair would compile and pass the wrong amount without any error.
    /// </summary>
    public static PROMOTION_STATUS CheckPromotionApplicable(SqlTransaction transaction,
                                                            Int64 promotionId,
                                                            Int64 accountId,
                                                            Boolean checkAmounts,
                                                            DataTable accountFlags,
                                                            ref Currency cashIn,
                                                            ref Currency minCashIn,
                                                            Currency spent,
                                                            Currency played,
                                                            Currency coinin,
                                                            Currency points,
                                                            ref Int32 numTokens,
                                                            ref TYPE_PROMOTION_DATA promoData,
                                                            out Currency reward,
                                                            out Currency wonLock,
                                                            out Currency spentUsed,
                                                            out Currency remaining,
                                                            DateTime dateFrom,
                                                            DateTime dateTo,
                                                            ref Int32 quantityForMinCashIn,
                                                            DataTable unpromotionedRecharges,
                                                            Boolean checkScheduledDates = true)
    {
        // Every caller without account data passes null here; the overload below takes it as is
        // and is the only one that forwards a real accountData.
        return CheckPromotionApplicable(transaction, promotionId, accountId, checkAmounts, accountFlags,
                                        ref cashIn, ref minCashIn, spent, played, coinin, points, ref numTokens, ref promoData,
                                        out reward, out wonLock, out spentUsed, out remaining, dateFrom, dateTo, ref quantityForMinCashIn, null, unpromotionedRecharges,
                                        checkScheduledDates);
    }

    // PURPOSE: Check if a promotion is applicable for the given cash-in and currencies played and spent.
    //          It also sets if minCashInOption is PERCENTAGE the minimum required cash-in to meet the percentage.
    //
    //  PARAMS:
    //     - INPUT:
    //           - SqlTransaction Transaction
    //           - Int64 PromotionId
    //           - Int64 AccountId
    //           - Boolean CheckAmounts
    //           - DataTable AccountFlags
    //           - Currency Spent: Currency spent. Each day has a different value. Datatable could be used.
    //           - Currency Played: Currency played. Each day has a different value. Datatable could be used.
    //           - Currency Coinin: Currency coinin. Each day has a different value. Datatable could be used.
    //           - Currency Points (to be used for these promotions ONLY)
    //           - DateTime DateFrom
    //           - DateTime DateTo
    //           - Int32 quantityForMinCashIn: the quantity of validations of the recharge.
    //           - TYPE_ACCOUNT_DATA AccountData
    //
    //     - OUTPUT:
    //           - Currency CashIn: Cash-in to be checked. IN/OUT.
    //           - Currency MinCashIn: Set the used min cash-in. IN/OUT
    //           - Int32 NumTokens
    //           - TYPE_PROMOTION_DATA PromoData: Promotion configuration.
    //           - Currency Reward: Provided reward for the promotion. There are 2 rewards: Play & Points. 
    //           - Currency Won: Won money after promotion
    //           - Currency SpentUsed
    //
    //  RETURNS:
    //
    public static PROMOTION_STATUS CheckPromotionApplicable(SqlTransaction sqlTransaction,
                                                            Int64 promotionId,
                                                            Int64 accountId,
                                                            Boolean checkAmounts,
                                                            DataTable accountFlags,
                                                            ref Currency cashIn,
                                                            ref Currency minCashIn,
                                                            Currency spent,
                                                            Currency played,
                                                            Currency coinin,
                                                            Currency points,
                                                            ref Int32 numTokens,
                                                            ref TYPE_PROMOTION_DATA promoData,
                                                            out Currency reward,
                                                            out Currency wonLock,
                                                            out Currency spentUsed,
                                                            out Currency remaining,
                                                            DateTime dateFrom,
                                                            DateTime dateTo,
                                                            ref Int32 quantityForMinCashIn,
                                                            TYPE_ACCOUNT_DATA accountData,
                                                            DataTable unpromotionedRecharges,
                                                            Boolean checkScheduledDates = true)
    {
      int freeQuantity;

      // The final overload reports how many free units were granted; no caller in this chain needs
      // that figure, so it lands in a local and is dropped.
      return CheckPromotionApplicable(sqlTransaction, promotionId, accountId, checkAmounts, accountFlags,
                                      ref cashIn, ref minCashIn, spent, played, coinin, points, ref numTokens, ref promoData,
                                      out reward, out wonLock, out spentUsed, out remaining, out freeQuantity, dateFrom, dateTo,
                                      ref quantityForMinCashIn, accountData, unpromotionedRecharges, checkScheduledDates);
    }
  }

}
