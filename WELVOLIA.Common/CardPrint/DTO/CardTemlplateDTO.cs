/*
 * Mirrors one CARD_TEMPLATES row, with the template file held as raw bytes; a new instance starts
 * with ID -1, not 0.
 */
using System;

namespace WELVOLIA.Common.CardPrint.DTO
{
  public class CardTemlplateDTO
  {

    public CardTemlplateDTO()
    {
      ID = -1;
    }

    public long ID { get; set; }

    public String Name { get; set; }

    public String FileExtension { get; set; }

    public Byte[] Template { get; set; }

    public DateTime CreationTime { get; set; }

    public DateTime LastUpdateDate { get; set; }
  }
}
