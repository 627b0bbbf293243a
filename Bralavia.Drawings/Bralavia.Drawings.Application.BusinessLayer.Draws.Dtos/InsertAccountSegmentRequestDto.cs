/*
 * Carries what inserting an account segment of a draw needs: the account ids, the draw, a lower
 * date limit, the preassigned accounts, and delegates for session lookups, promotion filter
 * decoding and voucher creation. No property has a default, so a delegate left unset is null and
 * calling it throws NullReferenceException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;
using Bralavia.Drawings.Application.CoreFramework;
using Bralavia.Constants.Legacy.Draws;

namespace Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos
{
  // InsertAccountSegmentRequestDto: the request the draw engine takes (insert account segment request), with the values and callbacks its factory sets.
  public class InsertAccountSegmentRequestDto
  {
    public IList<long> Accounts { get; set; }
    /// <summary>
    /// Same shape as GetCurrentOrLastGamingSessionId apart from the extra long argument, so the two
    /// are easy to confuse when the factory fills them.
    /// </summary>
    public Func<long, long, long> GetCurrentOrLastPlaySessionId { get; set; }
    public Func<long, long> GetCurrentOrLastGamingSessionId { get; set; }
    public Func<long, long, DRAW_OFFER_SOURCE, GetLastGameSessionIdByAccountResponseDto> GetCurrentOrLastGameSessionId { get; set; }
    public long DrawId { get; set; }
    public bool DrawsIgnoreOnlyToday { get; set; }
    public DateTime LowerLimitDateTime { get; set; }
    public IList<PreassignedRequestDto> Preassigned { get; set; }
    public Func<int, DecodeBirthdayFilterResponseDto> PromotionDecodeBirthdayFilter { get; set; }
    public Func<int, DecodeCreatedAccountFilterResponseDto> PromotionDecodeCreatedAccountFilter { get; set; }
    /// <summary>
    /// Gets the caller's IDbTransaction along with the ticket and an id.
    /// </summary>
    public Func<DrawTicketDto, long, IDbTransaction, ResponseDto<Bralavia.Vouchers.Application.VoucherBusinessLogics.VoucherCardDraw>> VoucherGenerationAndSave { get; set; }
  } // InsertAccountSegmentRequestDto
}
