/*
 * Carries the values and callbacks for activating pending point-of-sale tickets of one draw for
 * one account: the ids, the card, the date bound, the check-only and ignore-only-today switches,
 * and delegates for filter decoding, session lookups and voucher generation. Nothing here is
 * validated or invoked.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;
using Bralavia.Drawings.Application.CoreFramework;
using Bralavia.Constants.Legacy.Draws;

namespace Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos
{
  // ActivatePosPendingTicketsRequestDto: the request the draw engine takes (activate pos pending tickets request), with the values and callbacks its factory sets.
  public class ActivatePosPendingTicketsRequestDto
  {
    public Func<int, DecodeBirthdayFilterResponseDto> PromotionDecodeBirthdayFilter { get; set; }
    public Func<int, DecodeCreatedAccountFilterResponseDto> PromotionDecodeCreatedAccountFilter { get; set; }
    public Func<DrawTicketDto, long, IDbTransaction, ResponseDto<Bralavia.Vouchers.Application.VoucherBusinessLogics.VoucherCardDraw>> VoucherGenerationAndSave { get; set; }
    public Func<long, long, long> GetCurrentOrLastPlaySessionId { get; set; }
    public Func<long, long> GetCurrentOrLastGamingSessionId { get; set; }
    public Func<long, long, DRAW_OFFER_SOURCE, GetLastGameSessionIdByAccountResponseDto> GetCurrentOrLastGameSessionId { get; set; }
    public long AccountId { get; set; }
    public CardDataDto Card { get; set; }
    public long DrawId { get; set; }
    /// <summary>
    /// An auto-property, so it holds DateTime.MinValue unless the factory sets it.
    /// </summary>
    public DateTime LowerLimitDateTime { get; set; }
    /// <summary>
    /// Defaults to false when unset, like DrawsIgnoreOnlyToday.
    /// </summary>
    public bool OnlyCheck { get; set; }
    public long OperationId { get; set; }
    public bool DrawsIgnoreOnlyToday { get; set; }
  } // ActivatePosPendingTicketsRequestDto
}
