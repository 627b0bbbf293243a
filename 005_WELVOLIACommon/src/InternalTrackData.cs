using System;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Internal Tracks needed in the new WCP
  /// </summary>
  public class InternalTrackData : CardTrackData
    {
      /// <summary>
      /// Get the External TrackData, if it's a correct card
      /// </summary>
      /// <param name="TrackData"></param>
      /// <param name="CardType"></param>
      public InternalTrackData(String TrackData, CardsType CardType)
        : base(TrackData, CardType)
        {
        }
    }
}
