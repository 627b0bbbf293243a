namespace WELVOLIA.Common
{
  // TITO_TICKET_TYPE: kind of a TITO ticket, stored in TICKETS.TI_TYPE_ID.
  // The first five follow the SAS validation codes (cashable 0, restricted promo 1, non-restricted promo 2,
  // handpay 3, jackpot 4); the PROMOTIONAL_* and *NONREDEEMABLE names are other spellings of the same kinds.
  public enum TITO_TICKET_TYPE
  {
    CASHABLE = 0,
    PROMO_REDEEM = 1,
    PROMO_NONREDEEM = 2,
    HANDPAY = 3,
    JACKPOT = 4,
    OFFLINE = 5,
    CHIPS_SALE = 6,
    CHIPS_SALE_WITH_RECHARGE = 7,
    CHIPS_CHANGE = 8,
    CHIPS_DEALER_COPY = 9,
    CASHIN = 10,

    // The promotional ticket a gift prints is the redeemable one (GiftInstance pairs it with the promo redeemable cashier movement)
    PROMOTIONAL = PROMO_REDEEM,
    PROMOTIONAL_REDEEM = PROMO_REDEEM,
    PROMOTIONAL_NONREDEEM = PROMO_NONREDEEM,
    PROMO_NONREDEEMABLE = PROMO_NONREDEEM,
    NONREDEEMABLE = PROMO_NONREDEEM
  } // TITO_TICKET_TYPE
}
