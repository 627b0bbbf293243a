// AccountPromotion (part): InsertPromotionToAccount, what the cash desk draws (CashDeskDrawBusinessLogic) and the
// terminal draw's promo game (TerminalDraw) call to put a promotion row for the account in the table of promotions
// to insert, awarded or not, with the recharge's main promotion; the row is filled by the private
// AddPromotionToAccount of AccountPromotion. The terminal draw also gives the unique id of the row it stands for.
using System;
using System.Data;

namespace WELVOLIA.Common
{
  public partial class AccountPromotion
  {
    public static Boolean InsertPromotionToAccount(Int64 OperationId,
                                                   Int64 AccountId,
                                                   Int32 AccountLevel,
                                                   Currency TotalRecharged,
                                                   Points TotalPoints,
                                                   Boolean Awarded,
                                                   Currency AwardedAmount,
                                                   AccountPromotion Promotion,
                                                   AccountPromotion MainPromotion,
                                                   DataTable Promotions)
    {
      return InsertPromotionToAccount(OperationId, 0, AccountId, AccountLevel, TotalRecharged, TotalPoints, Awarded,
                                      AwardedAmount, Promotion, MainPromotion, Promotions);
    } // InsertPromotionToAccount

    public static Boolean InsertPromotionToAccount(Int64 OperationId,
                                                   Int64 UniqueId,
                                                   Int64 AccountId,
                                                   Int32 AccountLevel,
                                                   Currency TotalRecharged,
                                                   Points TotalPoints,
                                                   Boolean Awarded,
                                                   Currency AwardedAmount,
                                                   AccountPromotion Promotion,
                                                   AccountPromotion MainPromotion,
                                                   DataTable Promotions)
    {
      ACCOUNT_PROMO_STATUS _status;

      _status = Awarded ? ACCOUNT_PROMO_STATUS.AWARDED : ACCOUNT_PROMO_STATUS.NOT_AWARDED;

      return AddPromotionToAccount(OperationId, UniqueId, AccountId, AccountLevel, TotalRecharged, TotalPoints, _status,
                                   AwardedAmount, Promotion, MainPromotion, String.Empty, Promotions, false);
    } // InsertPromotionToAccount

  } // AccountPromotion
}
