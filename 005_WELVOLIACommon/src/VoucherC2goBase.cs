/*
 * Common account fields shared by the Card2Go voucher data classes. The constructor sets
 * ShowSignature from a general parameter.
 */
namespace WELVOLIA.Common
{
  using System;

  public abstract class VoucherC2goBase
  {
    public String AccountId { get; set; }
    public String C2GOAccount { get; set; }
    public String[] AccountInfo { get; set; }
    public String ShowSignature { get; set; }

    public VoucherC2goBase()
    {
      Init();
    }

    private void Init()
    {
      // The flag is stored as the text "true" or "false" because it is passed on as a template
      // parameter value.
      ShowSignature = GeneralParam.GetBoolean("Cashier.Voucher", "Card2Go.Footer.ShowSignature") ? "true" : "false";
    }
  }
}
