using System;
using Bralavia.Constants.Legacy;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Data for the closed-loop account lock or unlock receipt.
  /// </summary>
  public class VoucherC2goBlock : VoucherC2goBase
  {
    public String Message { get; set; }

    /// <summary>
    /// Tells if an movement represents a block or an unlock
    /// </summary>
    public Boolean IsLock { get; set; }

    /// <summary>
    /// Action, not IsLock, decides which title is printed.
    /// </summary>
    public C2GOLockAction Action { get; set; }
  }
}
