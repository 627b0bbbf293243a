/*
 * Carries what is needed to generate tickets for one draw by spending points: the card, the draw
 * and operation ids, the number of points to spend, a date lower bound, switches for check only,
 * ignore only today and adding a play session, and delegates for level, gender and VIP checks,
 * flag spending and assignment, session lookups, filter decoding and voucher generation. The class
 * only holds these; unset delegates stay null and unset switches stay false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;
using Bralavia.Drawings.Application.CoreFramework;
using Bralavia.Constants.Legacy.Draws;

namespace Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos
{
  // GenerateTicketsByPointsRequestDto: the request the draw engine takes (generate tickets by points request), with the values and callbacks its factory sets.
  public class GenerateTicketsByPointsRequestDto
  {
    public bool AddPlaySession { get; set; }
    public CardDataDto Card { get; set; }
    public bool DrawsIgnoreOnlyToday { get; set; }
    /// <summary>
    /// A decimal, so fractional point amounts are kept exactly; nothing here stops it from being
    /// zero or negative.
    /// </summary>
    public decimal PointsToSpent { get; set; }
    public long DrawId { get; set; }
    public bool OnlyCheck { get; set; }
    public Func<long, long, long> GetCurrentOrLastPlaySessionId { get; set; }
    public Func<long, long> GetCurrentOrLastGamingSessionId { get; set; }
    public Func<long, long, DRAW_OFFER_SOURCE, GetLastGameSessionIdByAccountResponseDto> GetCurrentOrLastGameSessionId { get; set; }
    /// <summary>
    /// Takes two longs, an int and a transaction and returns a bool, the same signature as on
    /// SpendAccountFlagsRequestDto.
    /// </summary>
    public Func<long, long, int, IDbTransaction, bool> JunketsBusinessLogicSpendFlags { get; set; }
    public DateTime LowerLimitDateTime { get; set; }
    public Func<int, int, bool> MiscIsLevelAllowed { get; set; }
    public Func<int, DrawGenderFilter, bool> MiscIsGenderAllowed { get; set; }
    public Func<bool, bool, bool> MiscIsVip { get; set; }
    public long OperationId { get; set; }
    public Func<int, DecodeBirthdayFilterResponseDto> PromotionDecodeBirthdayFilter { get; set; }
    public Func<int, DecodeCreatedAccountFilterResponseDto> PromotionDecodeCreatedAccountFilter { get; set; }
    public Func<DrawTicketDto, long, IDbTransaction, ResponseDto<Bralavia.Vouchers.Application.VoucherBusinessLogics.VoucherCardDraw>> VoucherGenerationAndSave { get; set; }
    /// <summary>
    /// Takes two longs, a transaction and three more longs and returns a bool, the same signature
    /// as on AssignAccountFlagsRequestDto and the common generation request.
    /// </summary>
    public Func<long, long, IDbTransaction, long, long, long, bool> AccountsAddAccountFlag { get; set; }
  } // GenerateTicketsByPointsRequestDto
}
