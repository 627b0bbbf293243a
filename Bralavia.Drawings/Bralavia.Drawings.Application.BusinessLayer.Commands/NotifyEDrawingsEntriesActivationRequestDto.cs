/*
 * Bundles what one entries-activation notification needs: the account and terminal ids, the card,
 * and delegates for sending a message, checking a schedule day, decoding promotion filters,
 * finding session ids and generating vouchers. The class has no logic and calls none of its
 * delegates, so whoever builds it decides what each one does. Any delegate left unset stays null
 * and the ids stay 0.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;
using Bralavia.Drawings.Application.CoreFramework;
using Bralavia.Constants.Legacy.Draws;

namespace Bralavia.Drawings.Application.BusinessLayer.Commands
{
  // NotifyEDrawingsEntriesActivationRequestDto: the request the draw engine takes (notify e drawings entries activation request), with the values and callbacks its factory sets.
  public class NotifyEDrawingsEntriesActivationRequestDto
  {
    public long AccountId { get; set; }
    public long TerminalId { get; set; }
    public Func<int, WELVOLIA.Common.TYPE_GENERIC_REQUEST, string, bool> Send { get; set; }
    public Func<TimeSpan, int, int, bool> ScheduleDayIsTimeInRange { get; set; }
    public Func<DayOfWeek, int, bool> ScheduleDayWeekDayIsInSchedule { get; set; }
    public CardDataDto Card { get; set; }
    public Func<int, DecodeBirthdayFilterResponseDto> PromotionDecodeBirthdayFilter { get; set; }
    public Func<int, DecodeCreatedAccountFilterResponseDto> PromotionDecodeCreatedAccountFilter { get; set; }
    public Func<long, long, long> GetCurrentOrLastPlaySessionId { get; set; }
    public Func<long, long> GetCurrentOrLastGamingSessionId { get; set; }
    /// <summary>
    /// Unlike the play and gaming session lookups, which return a bare long, this one also takes a
    /// DRAW_OFFER_SOURCE and returns a response object.
    /// </summary>
    public Func<long, long, DRAW_OFFER_SOURCE, GetLastGameSessionIdByAccountResponseDto> GetCurrentOrLastGameSessionId { get; set; }
    public Func<DrawTicketDto, long, IDbTransaction, ResponseDto<Bralavia.Vouchers.Application.VoucherBusinessLogics.VoucherCardDraw>> VoucherGenerationAndSave { get; set; }
  } // NotifyEDrawingsEntriesActivationRequestDto
}
