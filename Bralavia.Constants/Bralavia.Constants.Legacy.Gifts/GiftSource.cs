// GiftSource: where a gift comes from; numbered in order.
namespace Bralavia.Constants.Legacy.Gifts
{
  public enum GiftSource
  {
    PROMOTION = 0,
    DRAW_WINNERS = 1,
    DRAWS = 2,
  } // GiftSource
}
