/*
 * Bundles an account, a draw id and the delegates and settings a drawing filter needs: cash-ins,
 * terminal groups, gender, level and VIP checks, nationality, birthday and account-age rules,
 * active flags and a time-of-day range check. Its delegate types match those of
 * ValidateFiltersRequestDto and IsScheduleRequestDto, so one factory can fill all of them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Drawings.Application.CoreFramework;
using Bralavia.Constants.Legacy.Draws;

namespace Bralavia.Drawings.Application.BusinessLayer.Dtos
{
  // DrawingFilterDto: the data the draw engine hands over (drawing filter), with the values and callbacks its factory sets.
  public class DrawingFilterDto
  {
    public long AccountId { get; set; }
    public Func<long, DateTime, IDbTransaction, IList<AllCashInDto>> AccountsGetCashInFromDate { get; set; }
    public bool AllTypes { get; set; }
    /// <summary>
    /// Named unlike the DrawId of the other requests; whatever fills the dto must set this one.
    /// </summary>
    public long EDrawingId { get; set; }
    public Func<bool, bool> GroupServiceRefreshTerminals { get; set; }
    public Func<string, int, string, string, bool> GroupsServiceIsTerminalIncluded { get; set; }
    public DateTime LowerLimitDateTime { get; set; }
    public Func<int, DrawGenderFilter, bool> MiscIsGenderAllowed { get; set; }
    public Func<int, int, bool> MiscIsLevelAllowed { get; set; }
    public Func<bool, bool, bool> MiscIsVip { get; set; }
    public Func<DateTime, DateTime> MiscOpening { get; set; }
    public int PromotionBirthdayFilterNotSet { get; set; }
    public Func<string, int, bool> PromotionCheckNationality { get; set; }
    public int PromotionCreatedAccountFilterNotSet { get; set; }
    public Func<long, IDbTransaction, ResponseDto<IList<AccountFlagsDto>>> PromotionGetActiveFlags { get; set; }
    /// <summary>
    /// Same signature as PromotionIsDateBirthdayCompliant; the compiler can't catch the two being
    /// swapped.
    /// </summary>
    public Func<DateTime, DateTime, int, int, int, int, bool> PromotionIsCreatedAccountCompliant { get; set; }
    public Func<DateTime, DateTime, int, int, int, int, bool> PromotionIsDateBirthdayCompliant { get; set; }
    public bool UtilsIsTitoMode { get; set; }
    public bool DrawsIgnoreOnlyToday { get; set; }
    public int ExploitElementTypeDraws { get; set; }
    /// <summary>
    /// Another value carried in from the factory rather than fixed here, like the two NotSet ints
    /// above.
    /// </summary>
    public int UndoStatusNone { get; set; }
    /// <summary>
    /// Takes a time of day and two ints, with the same type as
    /// IsScheduleRequestDto.ScheduleDayIsTimeInRange.
    /// </summary>
    public Func<TimeSpan, int, int, bool> ScheduleDayIsTimeInRange { get; set; }
  } // DrawingFilterDto
}
