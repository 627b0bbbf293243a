namespace WELVOLIA.Common
{
  // ENUM_AUTOPAY_MODE: which handpays the terminal pays by itself (general param Cashier.Handpays / AutoPayMode,
  // 0 up to AUTOPAY_HANDPAY_TICKETS)
  public enum ENUM_AUTOPAY_MODE
  {
    NONE = 0,
    AUTOPAY_HANDPAY_ONLY = 1,
    AUTOPAY_TICKETS_ONLY = 2,
    AUTOPAY_HANDPAY_TICKETS = 3
  } // ENUM_AUTOPAY_MODE
}
