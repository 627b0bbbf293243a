namespace WELVOLIA.Common
{
  // TerminalTypes: the kind of a terminal (TERMINALS.TE_TERMINAL_TYPE).
  // WIN, T3GS and SAS_HOST keep the numbers 1, 3 and 5 that the gaming-terminal SQL filters use.
  public enum TerminalTypes
  {
    UNKNOWN = 0,
    WIN = 1,
    CASHIER = 2,
    T3GS = 3,
    SITE = 4,
    SAS_HOST = 5,
    PROMOBOX = 6,
    WIN_UP = 7,
    SITE_JACKPOT = 8,
    MOBILE_BANK_IMP = 9,
    CASHDESK_DRAW = 10,
    CASHDESK_DRAW_TABLE = 11,
    GAMBLING_TABLE = 12,
    GAMING_TABLE = 13,
    CHIPS_SALE_REGISTER = 14,
    DRAW_RANDOM = 15,
    DRAW_RAFFLER = 16,
    DRAW_SORTER = 17,
    TERMINAL_DRAW = 18,
    GAMING_HALL = 19,
    T3GS_PARKING_ASSISTANT = 20,
    OFFLINE = 21,
    PARIPLAY = 22,
    GAMEGATEWAY = 23,
    ALESIS = 24,
    BONOPLUS = 25,
    SELF = 26,
    SPP_TITO = 27,
    SPP_TEMPORARY_TITO = 28,
    SPP_VOUCHER = 29,
    TITO = 30,
    WXP = 31,
  } // TerminalTypes
}
