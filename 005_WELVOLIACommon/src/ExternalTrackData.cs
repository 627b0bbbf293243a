using System;

namespace WELVOLIA.Common
{
  /// <summary>
  /// External Tracks needed in the new WCP
  /// </summary>
  public class ExternalTrackData : CardTrackData
    {
      /// <summary>
      /// Check if the TrackData is a correct card
      /// </summary>
      /// <param name="TrackData"></param>
      public ExternalTrackData(String TrackData)
        : base(TrackData)
        {
        }
    }
}
