/*
 * Static helpers that convert card track data between an external string form and an internal form
 * by building a track-data object and reading its results. Each converter constructs an
 * ExternalTrackData or InternalTrackData from its input, copies the converted value to its out
 * parameters and returns that object's IsCorrectTrackData flag, so callers must check the return
 * value before trusting the outputs. No state is kept between calls.
 */
using System;

namespace WELVOLIA.Common
{
  public class CardNumber
  {
    static public Boolean TrackDataToInternal(String ExternalTrackData, out String InternalTrackData, out Int32 CardType)
    {
      CardTrackData CardTrackData;

      CardTrackData = new ExternalTrackData(ExternalTrackData);
      InternalTrackData = CardTrackData.InternalTrackData;
      CardType = (Int32)CardTrackData.CardType;

      return CardTrackData.IsCorrectTrackData;
    } // TrackDataToInternal

    /// <summary>
    /// Same conversion as the overload above, without returning the card type.
    /// </summary>
    static public Boolean TrackDataToInternal(String ExternalTrackData, out String InternalTrackData)
    {
      CardTrackData CardTrackData;

      CardTrackData = new ExternalTrackData(ExternalTrackData);
      InternalTrackData = CardTrackData.InternalTrackData;

      return CardTrackData.IsCorrectTrackData;
    } // TrackDataToInternal

    static public Boolean TrackDataToExternal(out String ExternalTrackData, String InternalTrackData, Int32 CardType)
    {
      CardTrackData CardTrackData;

      // The integer card type is cast straight to CardsType with no range check, so whatever value
      // the caller passes is forwarded as is.
      CardTrackData = new InternalTrackData(InternalTrackData, (WELVOLIA.Common.CardTrackData.CardsType)CardType);
      ExternalTrackData = CardTrackData.ExternalTrackData;

      return CardTrackData.IsCorrectTrackData;
    } // TrackDataToExternal

    static public Boolean VisibleTrackData(out String VisibleTrackData, String InternalTrackData, Int32 CardType, AccountType AccType)
    {
      CardTrackData CardTrackData;

      CardTrackData = new InternalTrackData(InternalTrackData, (CardTrackData.CardsType)CardType);
      VisibleTrackData = CardTrackData.VisibleTrackData(AccType);

      return CardTrackData.IsCorrectTrackData;
    } // VisibleTrackData

    static public void SplitInternalTrackData(String InternalTrackData, out Int32 SiteId, out Int64 Sequence)
    {
      CardTrackData TrackData;

      // The card type is fixed to PLAYER, and the correctness flag is never read, so SiteId and
      // Sequence are returned even for input the object rejects.
      TrackData = new InternalTrackData(InternalTrackData, CardTrackData.CardsType.PLAYER);
      SiteId = TrackData.SiteId;
      Sequence = TrackData.Sequence;
    } // SplitInternalTrackData

    static public Boolean ExternalTrackDataBelongToSite(Int32 SiteId, String ExternalTrackData)
    {
      ExternalTrackData TrackData;

      TrackData = new ExternalTrackData(ExternalTrackData);

      // Only the site is compared; IsCorrectTrackData is not consulted.
      return (TrackData.SiteId == SiteId);
    } // ExternalTrackDataBelongToSite

    static public Boolean ConvertTrackData(CardTrackData.CriptMode Mode, String ReceivedTrackData, out String DBTrackData)
    {
      Int32 _card_type;
      // Seeded with the input so that every mode other than WCP returns it unchanged with true; in
      // WCP mode the out call overwrites it with the converted value, even when that conversion
      // fails and false is returned.
      DBTrackData = ReceivedTrackData;

      if (Mode == CardTrackData.CriptMode.WCP)
      {
        if (!TrackDataToInternal(ReceivedTrackData, out DBTrackData, out _card_type))
        {
          return false;
        }
      }

      return true;
    }

    public static String MakeInternalTrackData(int SiteId, long Sequence)
    {
      return CardTrackData.MakeInternalTrackData(SiteId, Sequence);
    }
  } // CardNumber
}
