// MoneyCollectionAddSubAmountType: why an amount is added to or taken from a terminal's money collection.
namespace Bralavia.Constants.Legacy
{
  public enum MoneyCollectionAddSubAmountType
  {
    NORMAL = 0,
    FROM_TERMINAL = 1,
    REFILL = 2,
    REFILL_CASHIER = 3,
    WITHDRAWAL = 4,
    DEPOSIT = 5,
    WIN_LOSS = 6,
    RESTORE_COLLECT = 7,
  } // MoneyCollectionAddSubAmountType
}
