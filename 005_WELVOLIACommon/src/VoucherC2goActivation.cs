/*
 * Activation data for a Card2Go voucher, extended with a Message text.
 */
namespace WELVOLIA.Common
{
  using System;

  public class VoucherC2goActivation : VoucherC2goBase
  {
    public String Message { get; set; }

    public VoucherC2goActivation()
      :base()
    {

    }
  }
}
