// AccountPromotion (part): the public AddPromotionToAccount that the recharge, gift and point promotions
// call: one new row of the promotion in the account promotions table, awarded or not, filled by the
// private AddPromotionToAccount of AccountPromotion.
using System;
using System.Data;

namespace WELVOLIA.Common
{
  public partial class AccountPromotion
  {
    //------------------------------------------------------------------------------
    // PURPOSE: Adds the promotion for the account to the table of promotions to insert (InsertAccountPromotions):
    //          status AWARDED when Awarded, otherwise NOT_AWARDED; a new row (no unique id), at the end of the table.
    //
    public static Boolean AddPromotionToAccount(Int64 OperationId,
                                                Int64 AccountId,
                                                Int32 AccountLevel,
                                                Currency TotalRecharged,
                                                Points TotalPoints,
                                                Boolean Awarded,
                                                Currency AwardedAmount,
                                                AccountPromotion Promotion,
                                                DataTable Promotions)
    {
      ACCOUNT_PROMO_STATUS _status;

      _status = Awarded ? ACCOUNT_PROMO_STATUS.AWARDED : ACCOUNT_PROMO_STATUS.NOT_AWARDED;

      return AddPromotionToAccount(OperationId, 0, AccountId, AccountLevel, TotalRecharged, TotalPoints, _status,
                                   AwardedAmount, Promotion, null, String.Empty, Promotions, false);
    } // AddPromotionToAccount

  } // AccountPromotion
}
