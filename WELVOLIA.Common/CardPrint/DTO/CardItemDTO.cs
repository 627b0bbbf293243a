/*
 * Mirrors one CARD_ITEMS row, which links a card template id to an item of a given card type, with
 * its timestamps.
 */
using System;
using Bralavia.Constants.Legacy.CardPrint;

namespace WELVOLIA.Common.CardPrint.DTO
{
  public class CardItemDTO
  {
    public long ID {get; set; }

    public long CardTempleteID { get; set; }

    public CardType CardType { get; set; }

    public Int64 ItemId { get; set; }

    public DateTime CreationDate { get; set; }

    public DateTime LastUpdateDate { get; set; }

  }
}
