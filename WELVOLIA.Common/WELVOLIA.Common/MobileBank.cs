// MobileBank: the mobile bank's settings and texts as the cashier vouchers read them (the card number they print).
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

    /// <summary>
    /// The card number a voucher prints for a mobile bank card: its track data in the visible form the account
    /// vouchers print too.
    /// </summary>
    public static String GetCardTrackDataForVoucher(MBCardData MbCardData)
    {
      return WELVOLIA.CommonA.Misc.VisibleTrackdata(MbCardData.TrackData);
    } // GetCardTrackDataForVoucher
  } // MobileBank
}
