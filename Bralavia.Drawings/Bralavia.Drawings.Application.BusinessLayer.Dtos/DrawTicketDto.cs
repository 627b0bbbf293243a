/*
 * Holds one draw ticket for voucher printing. It is built either field by field in
 * DrawsBusinessLogic.Map or through the implicit conversion below from a
 * WELVOLIA.Common.DrawTicket.
 */
namespace Bralavia.Drawings.Application.BusinessLayer.Dtos
{
  // DrawTicketDto: a draw ticket as the engine hands it to voucher printing.
  public class DrawTicketDto
  {
    public long AccountId { get; set; }
    public string TrackData { get; set; }
    public string HolderName { get; set; }
    public long TicketNumber { get; set; }
    public long FirstDrawNum { get; set; }
    public long LastDrawNum { get; set; }
    public long MaxNumber { get; set; }
    public bool HasBingoFormat { get; set; }
    public string Header { get; set; }
    public string Footer { get; set; }
    public string Detail1 { get; set; }
    public string Detail2 { get; set; }
    public string Detail3 { get; set; }
    public string TypeDocument { get; set; }
    public bool FirstDocument { get; set; }
    /// <summary>
    /// DrawsBusinessLogic.Map fills this with an as cast, so it is null whenever the source voucher
    /// is of another type.
    /// </summary>
    public Bralavia.Vouchers.Application.VoucherBusinessLogics.VoucherCardDraw Voucher { get; set; }

    // DrawTicketLogic hands the cashier's ticket to CardData.VoucherAccountInfo, which takes the dto.
    public static implicit operator DrawTicketDto(WELVOLIA.Common.DrawTicket Ticket)
    {
      // A null source ticket converts to a null dto instead of throwing.
      if (Ticket == null)
      {
        return null;
      }

      // Only identity, holder, number range and document fields are copied; MaxNumber,
      // HasBingoFormat, Header, Footer, Detail1 to Detail3 and Voucher keep their defaults, unlike
      // the full copy in DrawsBusinessLogic.Map.
      return new DrawTicketDto
      {
        AccountId = Ticket.AccountId,
        TrackData = Ticket.TrackData,
        HolderName = Ticket.HolderName,
        TicketNumber = Ticket.TicketNumber,
        FirstDrawNum = Ticket.FirstDrawNum,
        LastDrawNum = Ticket.LastDrawNum,
        TypeDocument = Ticket.TypeDocument,
        FirstDocument = Ticket.FirstDocument,
      };
    } // DrawTicketDto
  } // DrawTicketDto
}
