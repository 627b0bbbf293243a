// MobileBank: the mobile bank's settings and texts as the cashier vouchers read them.
using System;

namespace WELVOLIA.Common
{
  public static partial class MobileBank
  {
    /// <summary>
    /// General param MobileBank.RegisterShortfallOnDeposit: whether a deposit below the expected cash registers the
    /// difference as a shortfall of the mobile bank (the cash desk vouchers then show it). Off when unset.
    /// </summary>
    public static Boolean GP_GetRegisterShortfallOnDeposit()
    {
      return GeneralParam.GetBoolean("MobileBank", "RegisterShortfallOnDeposit", false);
    } // GP_GetRegisterShortfallOnDeposit
  } // MobileBank
}
