namespace WELVOLIA.Common
{
  using System;

  /// <summary>
  /// Block or unblock data for a Card2Go voucher: a message, a lock flag and the lock action.
  /// </summary>
  public class VoucherC2goBlock : VoucherC2goBase
  {
    public String Message { get; set; }
    public Boolean IsLock { get; set; }

    public C2GOLockAction Action { get; set; }

    public VoucherC2goBlock()
      :base()
    {

    }
  }
}
