// PrizeType: the parts of a promotion prize; numbered in order.
namespace Bralavia.Constants.Legacy.Promotions
{
  public enum PrizeType
  {
    None = 0,
    Gross = 1,
    Null = 2,
    Net = 3,
    Cash = 4,
    Coverage = 5,
    Tax = 6,
    Money = Gross,
    Discount = Net,
  } // PrizeType
}
