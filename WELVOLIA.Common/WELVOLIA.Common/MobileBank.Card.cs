// MobileBank (part): the card number of a mobile bank card as the vouchers print it.
using System;

namespace WELVOLIA.Common
{
  public static partial class MobileBank
  {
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
