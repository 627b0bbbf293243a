// MultiPromos (part): TrackDataToC2Go, the C2GO track data cleaned as Misc's TrackDataCard2Go does it
// (upper case, only letters and digits, one leading 'B' removed), before it is looked up in CARDS.
using System;

namespace WELVOLIA.CommonA
{
  public static partial class MultiPromos
  {
    private static String TrackDataToC2Go(String TrackData)
    {
      return WELVOLIA.Common.Misc.TrackDataCard2Go(TrackData);
    } // TrackDataToC2Go

  } // MultiPromos
}
