/*
 * Gathers the account, the draw ticket, the date and cashier values, and the delegates a filter
 * check calls for nationality, birthday and account-age rules, VIP, gender, level, cash-ins,
 * terminal groups and active flags. Many delegates share the types used in DrawingFilterDto, so a
 * factory can fill both from the same sources.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;
using Bralavia.Drawings.Application.CoreFramework;
using Bralavia.Constants.Legacy.Draws;

namespace Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos
{
  // ValidateFiltersRequestDto: the request the draw engine takes (validate filters request), with the values and callbacks its factory sets.
  public class ValidateFiltersRequestDto
  {
    public Func<string, int, bool> PromotionCheckNationality { get; set; }
    /// <summary>
    /// Has the same signature as PromotionIsDateBirthdayCompliant, so swapping the two still
    /// compiles; only the assignment in the factory tells them apart.
    /// </summary>
    public Func<DateTime, DateTime, int, int, int, int, bool> PromotionIsCreatedAccountCompliant { get; set; }
    public Func<DateTime, DateTime, int, int, int, int, bool> PromotionIsDateBirthdayCompliant { get; set; }
    public Func<bool, bool, bool> MiscIsVip { get; set; }
    public Func<int, DrawGenderFilter, bool> MiscIsGenderAllowed { get; set; }
    public Func<int, int, bool> MiscIsLevelAllowed { get; set; }
    /// <summary>
    /// Takes an account id, a lower date and the open transaction, and returns that account's
    /// cash-ins as AllCashInDto rows.
    /// </summary>
    public Func<long, DateTime, IDbTransaction, IList<AllCashInDto>> AccountsGetCashInFromDate { get; set; }
    public Func<bool, bool> GroupServiceRefreshTerminals { get; set; }
    public Func<string, int, string, string, bool> GroupsServiceIsTerminalIncluded { get; set; }
    /// <summary>
    /// Returns a ResponseDto rather than a bare list, so a read failure can be told apart from an
    /// account with no flags.
    /// </summary>
    public Func<long, IDbTransaction, ResponseDto<IList<AccountFlagsDto>>> PromotionGetActiveFlags { get; set; }
    public GenerateTicketsAccountInfoDto AccountInfo { get; set; }
    public DrawTicketDto DrawingInfo { get; set; }
    public DateTime LowerLimitDateTime { get; set; }
    public Func<DateTime, DateTime> MiscOpening { get; set; }
    /// <summary>
    /// A plain int the factory sets, so the value that stands for an unset birthday filter comes
    /// with each request rather than from this type.
    /// </summary>
    public int PromotionBirthdayFilterNotSet { get; set; }
    public int PromotionCreatedAccountFilterNotSet { get; set; }
    public bool UtilsIsTitoMode { get; set; }
    public bool DrawsIgnoreOnlyToday { get; set; }
    public int CommonCashierInformationTerminalId { get; set; }
    public string CommonCashierInformationTerminalName { get; set; }
    public string CommonCashierInformationUserName { get; set; }
    public int ExploitElementTypeDraws { get; set; }
  } // ValidateFiltersRequestDto
}
