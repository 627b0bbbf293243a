/*
 * Carries one draw ticket and the short account info to test against that draw's filters, with one
 * delegate per test: level, gender, VIP, birthday and account-creation date compliance,
 * nationality, and active account flags. The class holds no logic and none of these checks run
 * inside it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;
using Bralavia.Drawings.Application.CoreFramework;
using Bralavia.Constants.Legacy.Draws;

namespace Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos
{
  // CheckDrawFiltersRequestDto: the request the draw engine takes (check draw filters request), with the values and callbacks its factory sets.
  public class CheckDrawFiltersRequestDto
  {
    public Func<int, int, bool> MiscIsLevelAllowed { get; set; }
    public Func<int, DrawGenderFilter, bool> MiscIsGenderAllowed { get; set; }
    public Func<bool, bool, bool> MiscIsVip { get; set; }
    public Func<DateTime, DateTime, int, int, int, int, bool> PromotionIsDateBirthdayCompliant { get; set; }
    public Func<DateTime, DateTime, int, int, int, int, bool> PromotionIsCreatedAccountCompliant { get; set; }
    public Func<string, int, bool> PromotionCheckNationality { get; set; }
    public Func<long, IDbTransaction, ResponseDto<IList<AccountFlagsDto>>> PromotionGetActiveFlags { get; set; }
    /// <summary>
    /// Both NotSet markers are plain ints carried in the request rather than constants, so the
    /// factory supplies the value that means a filter is unset; left unassigned, both are 0.
    /// </summary>
    public int PromotionBirthdayFilterNotSet { get; set; }
    public int PromotionCreatedAccountFilterNotSet { get; set; }
    public DrawTicketDto DrawTicket { get; set; }
    public GenerateTicketsAccountInfoDto ShortAccountInfo { get; set; }
  } // CheckDrawFiltersRequestDto
}
