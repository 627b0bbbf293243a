// Gifts: the constants of gifts: GiftSource, where a gift comes from (numbered in order). Callers
// name it Gifts.GiftSource through their using of Bralavia.Constants.Legacy, so Gifts is a class.
namespace Bralavia.Constants.Legacy
{
  public static class Gifts
  {
    public enum GiftSource
    {
      PROMOTION = 0,
      DRAW_WINNERS = 1,
      DRAWS = 2,
    } // GiftSource
  } // Gifts
}
