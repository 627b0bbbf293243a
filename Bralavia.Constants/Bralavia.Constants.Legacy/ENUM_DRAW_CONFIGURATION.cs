// Draw configurations (cash desk draws and terminal draws). The 005 copy in CashDeskDrawBusinessLogic.cs
// numbers them DRAW_00 = 0, DRAW_01 = 1, DRAW_02 = 2; the newer code calls the same three values by the
// names of their uses, kept here as aliases of those numbers.
namespace Bralavia.Constants.Legacy
{
  public enum ENUM_DRAW_CONFIGURATION
  {
    // DRAW_00: the cash desk draw (cash desk id 0, no suffix in its general params)
    NONE = 0,
    DISABLED = 0,
    ALL = 0,
    CASHIER = 0,
    CashDesk = 0,
    DATE_AND_HOURS = 0,
    ENUM_CASHDESK_ID_0 = 0,
    CASH_DESK_DRAW_00 = 0,

    // DRAW_01: the gaming table / chips sale draw, played on a WIN terminal
    WIN = 1,
    Tables = 1,
    WINPOT = 1,
    TERMINAL = 1,
    CASH_DESK_DRAW = 1,
    TERMINAL_DRAW_WINNER = 1,

    // DRAW_02: the draw that reuses the caller's user session (raffler, promobox)
    USER_SESSION = 2,
    PROMOBOX = 2,
  } // ENUM_DRAW_CONFIGURATION
}
