// RequestResultType: the kind of draw of a terminal draw recharge (TRD_DRAW_TYPE); the number is the
// one CardData's SQL comment gives ("TERMINAL_DRAW = 1, PROMO_GAME = 2").
namespace WELVOLIA.Common
{
  public enum RequestResultType
  {
    PROMO_GAME = 2,
  } // RequestResultType
}
