/*
 * Carries what is needed to generate the tickets of one draw: the card, the draw numbers, the list
 * of draw tickets, the auto-print switch, the operation id, the short account info, and delegates
 * for session lookups and voucher generation. Nothing is computed or checked here.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;
using Bralavia.Drawings.Application.CoreFramework;
using Bralavia.Constants.Legacy.Draws;

namespace Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos
{
  // GenerateDrawTicketsRequestDto: the request the draw engine takes (generate draw tickets request), with the values and callbacks its factory sets.
  public class GenerateDrawTicketsRequestDto
  {
    public Func<long, long, long> GetCurrentOrLastPlaySessionId { get; set; }
    public Func<long, long> GetCurrentOrLastGamingSessionId { get; set; }
    public Func<long, long, DRAW_OFFER_SOURCE, GetLastGameSessionIdByAccountResponseDto> GetCurrentOrLastGameSessionId { get; set; }
    public Func<DrawTicketDto, long, IDbTransaction, ResponseDto<Bralavia.Vouchers.Application.VoucherBusinessLogics.VoucherCardDraw>> VoucherGenerationAndSave { get; set; }
    public CardDataDto CardData { get; set; }
    public DrawNumbersDto DrawNumbers { get; set; }
    /// <summary>
    /// The ticket list reference is stored as given; left unset, it is null.
    /// </summary>
    public IList<DrawTicketDto> DrawTicketsList { get; set; }
    public bool IsAutoPrintDraw { get; set; }
    /// <summary>
    /// A long that is 0 unless the factory sets it.
    /// </summary>
    public long OperationId { get; set; }
    public GenerateTicketsAccountInfoDto ShortAccountInfo { get; set; }
  } // GenerateDrawTicketsRequestDto
}
