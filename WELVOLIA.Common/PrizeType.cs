namespace WELVOLIA.Common
{
  public enum PrizeType
  {
    /// <summary>
    /// Unknown is zero, the default when no prize type is set.
    /// </summary>
    Unknown = 0,
    NoRedeemable = 1,
    NoRedeemable2 = 2,
    Redeemable = 3,
    UNR = 4,
    ReInKind = 5,
    Points = 6,
    // ACP_PRIZE_TYPE of a prize in kind whose taxes go to the account (1) or to the site (2).
    CustomerPrizeTaxes = 1,
    TaxReturningOnRedeem = 1,
    CountRPrize = 2,
    TaxWithholdingOnRedeem = 2,
  }
}
