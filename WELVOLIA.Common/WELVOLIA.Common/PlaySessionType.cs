// PlaySessionType: the kind of a play session (PLAY_SESSIONS.PS_TYPE) a cash desk draw opens: the draw's own
// session, or the promotional game card session of a terminal draw. Numbered in order.
namespace WELVOLIA.Common
{
  public enum PlaySessionType
  {
    CASHDESK_DRAW = 1,
    CARDSESSION_PROMOGAME = 2,
    // The names the draw code, flash report and statistics use (CashDeskDrawBusinessLogic sets DRAW
    // for the cash desk draw's session, TERMINAL_DRAW for the terminal draw's); the recharge of a terminal
    // draw is a session kind of its own.
    DRAW = CASHDESK_DRAW,
    TERMINAL_DRAW = CARDSESSION_PROMOGAME,
    TERMINAL_DRAW_RECHARGE = 3,
    // The kinds the account and undo code names (CardData: BINGO, the older CardData: MONEY_CONTEST;
    // OperationUndo: IN_GAME_UP, WIN); numbered in order.
    BINGO = 4,
    MONEY_CONTEST = 5,
    IN_GAME_UP = 6,
    WIN = 7,
  } // PlaySessionType
}
