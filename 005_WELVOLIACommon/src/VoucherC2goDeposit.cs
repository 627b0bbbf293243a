namespace WELVOLIA.Common
{
  using System;

  /// <summary>
  /// Card2Go deposit data holding the starting balance, the final balance and the amount added.
  /// </summary>
  public class VoucherC2goDeposit : VoucherC2goBase
  {
    public Decimal InitialAmount { get; set; }
    public Decimal FinalAmount { get; set; }
    public Decimal Amount { get; set; }

    public VoucherC2goDeposit()
      : base()
    {

    }
  }
}
