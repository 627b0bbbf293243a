using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;
using Bralavia.Drawings.Application.CoreFramework;

namespace Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos
{
  // CreateTicketRequestDto: the request the draw engine takes (create ticket request), with the values and callbacks its factory sets.
  public class CreateTicketRequestDto
  {
    public Func<DrawTicketDto, long, IDbTransaction, ResponseDto<Bralavia.Vouchers.Application.VoucherBusinessLogics.VoucherCardDraw>> VoucherGenerationAndSave { get; set; }
    public bool AutoPendingPrint { get; set; }
    public DateTime AwardedDay { get; set; }
    public CardDataDto Card { get; set; }
    public DrawTicketDto Draw { get; set; }
    public int NumNumbers { get; set; }
    public long OperationId { get; set; }
    public bool PerPoints { get; set; }
    public long PlaySessionId { get; set; }
  } // CreateTicketRequestDto
}
