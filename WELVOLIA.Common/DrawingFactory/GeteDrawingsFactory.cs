/*
 * Builds the DrawingFilterDto for an account, with an allTypes flag and a drawing id that defaults
 * to 0. The filter carries the widest set of callbacks among these factories: cash-in lookup,
 * terminal groups, level, gender, VIP, opening, nationality and promotion compliance checks. It
 * also carries several values fixed at build time.
 */
using System.Data;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;
using Bralavia.Drawings.Application.CoreFramework;

namespace WELVOLIA.Common.DrawingFactory
{
    public static class GeteDrawingsFactory
    {
        public static Bralavia.Drawings.Application.BusinessLayer.Dtos.DrawingFilterDto
            Create(long accountId, bool allTypes)
        {
            // This overload forwards to the full one with eDrawingId 0, so the two overloads build
            // the same filter apart from that id.
            return Create(accountId, allTypes, 0);
        }


        public static Bralavia.Drawings.Application.BusinessLayer.Dtos.DrawingFilterDto
            Create(long accountId, bool allTypes, long eDrawingId)
        {
            // UtilsIsTitoMode, DrawsIgnoreOnlyToday and LowerLimitDateTime are evaluated once,
            // here. The NOT_SET, DRAWS and None enum members are stored as ints. The delegate
            // members do nothing until invoked.
            return new Bralavia.Drawings.Application.BusinessLayer.Dtos.DrawingFilterDto
            {
                AccountId = accountId,
                AccountsGetCashInFromDate = CommonDrawingsDelegates.AccountsGetCashInFromDate,
                AllTypes = allTypes,
                EDrawingId = eDrawingId,
                GroupServiceRefreshTerminals = CommonDrawingsDelegates.GroupServiceRefreshTerminals,
                GroupsServiceIsTerminalIncluded = CommonDrawingsDelegates.GroupsServiceIsTerminalIncluded,
                LowerLimitDateTime = CommonDrawingsDelegates.GetLowerLimitDateTime(false),
                MiscIsGenderAllowed = CommonDrawingsDelegates.MiscIsGenderAllowed,
                MiscIsLevelAllowed = CommonDrawingsDelegates.MiscIsLevelAllowed,
                MiscIsVip = CommonDrawingsDelegates.MiscIsVip,
                MiscOpening = CommonDrawingsDelegates.MiscOpening,
                PromotionBirthdayFilterNotSet = (int)DrawBirthdayFilter.NOT_SET,
                PromotionCheckNationality = CommonDrawingsDelegates.PromotionCheckNationality,
                PromotionCreatedAccountFilterNotSet = (int)DrawCreatedAccountFilter.NOT_SET,
                PromotionGetActiveFlags = CommonDrawingsDelegates.PromotionGetActiveFlags,
                PromotionIsCreatedAccountCompliant = CommonDrawingsDelegates.PromotionIsCreatedAccountCompliant,
                PromotionIsDateBirthdayCompliant = CommonDrawingsDelegates.PromotionIsDateBirthdayCompliant,
                UtilsIsTitoMode = TITO.Utils.IsTitoMode(),
                DrawsIgnoreOnlyToday = GeneralParam.GetBoolean("Cashier", "Draws.IgnoreOnlyToday", false),
                ExploitElementTypeDraws = (int)Common.Exploitation.ExploitElementType.DRAWS,
                UndoStatusNone = (int)PlaySession.UndoStatus.None,
                ScheduleDayIsTimeInRange = ScheduleDay.IsTimeInRange
            };
        }

    }
}
