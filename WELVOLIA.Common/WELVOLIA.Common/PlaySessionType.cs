// PlaySessionType: the kind of a play session (PLAY_SESSIONS.PS_TYPE) a cash desk draw opens: the draw's own
// session, or the promotional game card session of a terminal draw. Numbered in order.
namespace WELVOLIA.Common
{
  public enum PlaySessionType
  {
    CASHDESK_DRAW = 1,
    CARDSESSION_PROMOGAME = 2,
  } // PlaySessionType
}
