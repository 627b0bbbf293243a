/*
 * Builds the request for turning an account's points into tickets for a draw. Unlike the other
 * ticket factories, it takes no account id argument and carries a points amount and an
 * AddPlaySession flag. Alongside the session, promotion and voucher callbacks, it adds callbacks
 * for junket spend flags, level, gender and VIP checks, and adding account flags.
 */
using System.Data;
using WELVOLIA.Common;
using Bralavia.Constants.Legacy.Card;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;

namespace WELVOLIA.Common.DrawingFactory
{
    public static class GenerateTicketsByPointsFactory
    {
        /// <summary>
        /// pointsToSpent is not range-checked here, so a zero or negative amount reaches the
        /// request exactly as given.
        /// </summary>
        public static Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos.GenerateTicketsByPointsRequestDto
            Create(long operationId, CardData card, decimal pointsToSpent, long drawId, bool onlyCheck, bool addPlaySession)
        {
            // The Misc, Junkets and Accounts members are method groups that the drawings layer
            // calls later. DrawsIgnoreOnlyToday and LowerLimitDateTime are computed now, when
            // Create runs.
            return new Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos.GenerateTicketsByPointsRequestDto
            {
                AddPlaySession = addPlaySession,
                Card = DrawingMappers.CardDataMap(card),
                DrawsIgnoreOnlyToday = GeneralParam.GetBoolean("Cashier", "Draws.IgnoreOnlyToday", false),
                PointsToSpent = pointsToSpent,
                DrawId = drawId,
                OnlyCheck = onlyCheck,
                GetCurrentOrLastPlaySessionId = CommonDrawingsDelegates.GetCurrentOrLastPlaySessionId,
                GetCurrentOrLastGamingSessionId = CommonDrawingsDelegates.GetCurrentOrLastGamingSessionId,
                GetCurrentOrLastGameSessionId = CommonDrawingsDelegates.GetCurrentOrLastGameSessionId,
                JunketsBusinessLogicSpendFlags = CommonDrawingsDelegates.JunketsBusinessLogicSpendFlags,
                LowerLimitDateTime = CommonDrawingsDelegates.GetLowerLimitDateTime(false),
                MiscIsLevelAllowed = CommonDrawingsDelegates.MiscIsLevelAllowed,
                MiscIsGenderAllowed = CommonDrawingsDelegates.MiscIsGenderAllowed,
                MiscIsVip = CommonDrawingsDelegates.MiscIsVip,
                OperationId = operationId,
                PromotionDecodeBirthdayFilter = CommonDrawingsDelegates.PromotionDecodeBirthdayFilter,
                PromotionDecodeCreatedAccountFilter = CommonDrawingsDelegates.PromotionDecodeCreatedAccountFilter,
                VoucherGenerationAndSave = CommonDrawingsDelegates.VoucherGenerationAndSave,
                AccountsAddAccountFlag = CommonDrawingsDelegates.AccountsAddAccountFlag
            };
        }

    }
}
