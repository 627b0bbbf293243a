/*
 * Holds a tournament player's account id, name and track data, either given directly or taken from
 * a card's data and its player tracking holder name.
 */
using System;
using WELVOLIA.Common;

namespace WELVOLIA.Common.GamingTablesTournament.Classes
{
  public class GamingTablesTournamentPlayer
  {
    public Int64 AccountId { get; set; }
    public String AccountName { get; set; }
    public String TrackData { get; set; }
    private CardData m_card_data;
    /// <summary>
    /// Only the CardData constructor sets this; a player built from the three separate values
    /// returns null here.
    /// </summary>
    public CardData CardData { get { return m_card_data; } }
    
    public GamingTablesTournamentPlayer(Int64 accountId, String accountName, String trackData ) 
    {
      this.AccountId = accountId;
      this.AccountName = accountName;
      this.TrackData = trackData;
    }

    public GamingTablesTournamentPlayer(CardData cardData)
      :this(cardData.AccountId, cardData.PlayerTracking.HolderName, cardData.TrackData)
    {
      if (cardData == null)
      {
        throw new ArgumentException("GamingTablesTournamentPlayer. CardData can not be null.");
      }

      if(cardData.PlayerTracking == null)
      { 
       throw new ArgumentException("GamingTablesTournamentPlayer. CardData's PlayerTracking can not be null.");
      }
      m_card_data = cardData;
    }

  }
}
