/*
 * Gathers every input for one ticket generation run in a single object: the session and card, the
 * account info, the draws to generate, mode switches such as auto print, promo box, cashier, check
 * only and TITO, ticket limits, a date lower bound, and the delegates that the filter, schedule,
 * flag, cash-in, terminal group, session and voucher steps use. Many of these same delegate types
 * also appear on the narrower request objects, so values taken from here can be copied across one
 * by one. The class stores values only, and unset delegates stay null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;
using Bralavia.Drawings.Application.CoreFramework;
using Bralavia.Constants.Legacy.Draws;

namespace Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos
{
  // CommonGenerateTickets3RequestDto: the request the draw engine takes (common generate tickets3 request), with the values and callbacks its factory sets.
  public class CommonGenerateTickets3RequestDto
  {
    public long SessionId { get; set; }
    public bool IsAutoPrintDraw { get; set; }
    public bool IsPromoBox { get; set; }
    public bool FromCashier { get; set; }
    public bool OnlyCheck { get; set; }
    public CardDataDto CardData { get; set; }
    public GenerateTicketsAccountInfoDto ShortAccountInfo { get; set; }
    /// <summary>
    /// The draws to generate are passed as a list reference, neither created nor copied here;
    /// unset, it is null.
    /// </summary>
    public IList<DrawNumbersDto> DrawsToGenerate { get; set; }
    public bool IsTitoMode { get; set; }
    /// <summary>
    /// Two separate limits are carried, a default and a current maximum, both ints that are 0
    /// unless the factory sets them.
    /// </summary>
    public int DefaultMaxTicketsPerOperation { get; set; }
    public int MaxTicketsPerOperation { get; set; }
    /// <summary>
    /// Holds DateTime.MinValue when not set.
    /// </summary>
    public DateTime LowerLimitDateTime { get; set; }
    public Func<DateTime, DateTime> MiscOpening { get; set; }
    public Func<long, long, IDbTransaction, long> OperationsDBInsertOperationDrawings { get; set; }
    public Func<long, long, IDbTransaction, long, long, long, bool> AccountsAddAccountFlag { get; set; }
    public Func<long, DateTime, IDbTransaction, IList<AllCashInDto>> AccountsGetCashInFromDate { get; set; }
    /// <summary>
    /// Returns a bool from a bool; it is carried alongside GroupsServiceIsTerminalIncluded, which
    /// takes two strings, an int and a string.
    /// </summary>
    public Func<bool, bool> GroupServiceRefreshTerminals { get; set; }
    public Func<string, int, string, string, bool> GroupsServiceIsTerminalIncluded { get; set; }
    public Func<long, long, int, IDbTransaction, bool> JunketsBusinessLogicSpendFlags { get; set; }
    public Func<int, DrawGenderFilter, bool> MiscIsGenderAllowed { get; set; }
    public Func<int, int, bool> MiscIsLevelAllowed { get; set; }
    public Func<bool, bool, bool> MiscIsVip { get; set; }
    public Func<string, int, bool> PromotionCheckNationality { get; set; }
    public Func<int, DecodeBirthdayFilterResponseDto> PromotionDecodeBirthdayFilter { get; set; }
    public Func<int, DecodeCreatedAccountFilterResponseDto> PromotionDecodeCreatedAccountFilter { get; set; }
    public Func<DateTime, DateTime, int, int, int, int, bool> PromotionIsCreatedAccountCompliant { get; set; }
    public Func<DateTime, DateTime, int, int, int, int, bool> PromotionIsDateBirthdayCompliant { get; set; }
    public Func<TimeSpan, int, int, bool> ScheduleDayIsTimeInRange { get; set; }
    public Func<DayOfWeek, int, bool> ScheduleDayWeekDayIsInSchedule { get; set; }
    public bool DrawsIgnoreOnlyToday { get; set; }
    /// <summary>
    /// These int values are supplied by the factory rather than fixed here, so each stays 0 if it
    /// is left unset.
    /// </summary>
    public int UndoStatusNone { get; set; }
    public int PromotionBirthdayFilterNotSet { get; set; }
    public int PromotionCreatedAccountFilterNotSet { get; set; }
    public Func<long, IDbTransaction, ResponseDto<IList<AccountFlagsDto>>> PromotionGetActiveFlags { get; set; }
    public int ExploitElementTypeDraws { get; set; }
    public Func<long, long, long> GetCurrentOrLastPlaySessionId { get; set; }
    public Func<long, long> GetCurrentOrLastGamingSessionId { get; set; }
    public Func<long, long, DRAW_OFFER_SOURCE, GetLastGameSessionIdByAccountResponseDto> GetCurrentOrLastGameSessionId { get; set; }
    /// <summary>
    /// Has the same signature as VoucherGenerationAndSave on the other request objects: a draw
    /// ticket, a long and a transaction in, a response wrapping a VoucherCardDraw out.
    /// </summary>
    public Func<DrawTicketDto, long, IDbTransaction, ResponseDto<Bralavia.Vouchers.Application.VoucherBusinessLogics.VoucherCardDraw>> VoucherGenerationAndSave { get; set; }
  } // CommonGenerateTickets3RequestDto
}
