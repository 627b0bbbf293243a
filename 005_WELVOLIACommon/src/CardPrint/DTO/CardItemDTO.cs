/*
 * Holds one CARD_ITEMS row: the template linked to a card type and item id, with -1 as template id
 * meaning none.
 */
using System;
using WELVOLIA.Common.CardPrint; 

namespace WELVOLIA.Common.CardPrint.DTO
{
  public class CardItemDTO
  {
    public Int64 ID { get; set; }

    public Int64 CardTempleteID { get; set; }

    public CardPrintBusinessLogic.CardType CardType { get; set; }

    public Int64 ItemId { get; set; }

    public DateTime CreationDate { get; set; }

    public DateTime LastUpdateDate { get; set; }
  }

}
