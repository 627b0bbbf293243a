// PrizeType: the prize type of an account promotion (ACP_PRIZE_TYPE). The 005 copy (AccountPromotion.PrizeType)
// gives None 0, the taxes of a prize in kind from the account 1 and from the site 2: Gross (Money) is 1, Net
// (Discount) is 2, as WELVOLIA.Common.PrizeType's names for the same taxes are; Null is None; the others in order.
namespace Bralavia.Constants.Legacy.Promotions
{
  public enum PrizeType
  {
    None = 0,
    Gross = 1,
    Net = 2,
    Cash = 3,
    Coverage = 4,
    Tax = 5,
    Null = None,
    Money = Gross,
    Discount = Net,
    InKind1_TaxesFromAccount = Gross,
    InKind2_TaxesFromSite = Net,
  } // PrizeType
}
