namespace WELVOLIA.Common
{
  // HANDPAY_TYPE: kind of a handpay (HANDPAYS.HP_TYPE). The members and numbers of the older copy
  // of HANDPAY_TYPE are kept; the names that the newer code adds follow them.
  // HANDPAY (10), PROGRESSIVE_JP (30), CANCELLED_PROMOTION (999), MANUAL_PROMOTION (1000) and
  // MANUAL_TOWIN_ADJUSTMENT (1001) take the numbers PaymentTicket's comments give them.
  public enum HANDPAY_TYPE
  {
    CANCELLED_CREDITS = 0,
    JACKPOT = 1,
    ORPHAN_CREDITS = 2,
    MANUAL = 10,
    SITE_JACKPOT = 20,
    SPECIAL_PROGRESSIVE = 30,
    SAS_PROGRESSIVE = 60,
    UNKNOWN = 999,
    // By convention, automatic handpays are identified with code XYZ
    // X --> Type automatic (0), manual(1)
    // YZ --> Subtype jackpot (1), cancelled credits (2), orphan credits (3)
    // These codes can be found in ENUM_MANUAL_HANDPAY_TYPE
    MANUAL_CANCELLED_CREDITS = 1000,
    MANUAL_JACKPOT = 1001,
    MANUAL_OTHERS = 1010,
    // Added for store handpay on GUI tables
    JACKPOT_PROGRESSIVE = 8888,
    JACKPOT_PROGRESSIVE_40 = 9999,

    // Other names of the kinds above
    HANDPAY = MANUAL,
    PROGRESSIVE_JP = SPECIAL_PROGRESSIVE,
    PROGRESSIVE_JACKPOT_WKT = SPECIAL_PROGRESSIVE,
    JACKPOT_SITE = SITE_JACKPOT,
    SITE_JACKPOT_WKT = SITE_JACKPOT,
    CANCELLED_PROMOTION = UNKNOWN,
    MANUAL_PROMOTION = MANUAL_CANCELLED_CREDITS,
    MANUAL_CANCEL_CREDITS = MANUAL_CANCELLED_CREDITS,
    MANUAL_TOWIN_ADJUSTMENT = MANUAL_JACKPOT,
    MANUAL_HANDPAY_JACKPOT = MANUAL_JACKPOT,
    MANUAL_OTHER = MANUAL_OTHERS,

    // Kinds that only the newer code names
    NONE = -2,
    NO_TYPE = -1,
    CALL_ATTENDANT = 3,
    SW_RESET_MAJOR = 4,
    HANDPAY_VALIDATION = 5,
    HANDPAY_ERROR = 6,
    SAS_HOST_ERROR = 7,
    SYSTEM_WIN = 8,
    MACHINE_JACKPOT = 9,
    TITO_TICKET = 11,
    TITO_JACKPOT = 12,
    TITO_TICKET_REJECTED = 13,
    TITO_CANCELED_CREDIT = 14,
    SR_BIG_JACKPOT = 15,
    MACHINE_METER = 16,
    AUTOMATIC_EFT = 17,
    MAJOR_PRIZE_FIXED = 18,
    NO_PROGRESSIVE_REQUIRED = 19,
    PROMO_NO_RE = 21,
    TICKETIN_MANUAL_IMPORT = 22,
    MANUAL_OTHER_PAYMENT = 23,
    MANUAL_PROGRESSIVE = 1030
  } // HANDPAY_TYPE
}
