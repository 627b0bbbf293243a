/*
 * Builds the request for inserting an account segment into a draw. It first loads full card data
 * from the database for each preassigned entry and attaches the mapped card to that entry. It then
 * assembles the request with session, promotion and voucher callbacks and two values computed now.
 * It returns null if any card load fails.
 */
using System.Collections.Generic;
using System.Data;
using Bralavia.Database;
using Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;

namespace WELVOLIA.Common.DrawingFactory
{
    public static class InsertAccountSegmentFactory
    {
        /// <summary>
        /// The preassigned items are modified in place, so the caller's objects gain Card values. A
        /// null preassigned makes the foreach throw, while an empty list skips all database reads.
        /// </summary>
        public static InsertAccountSegmentRequestDto Create(long drawId, IList<long> accounts, IList<PreassignedRequestDto> preassigned)
        {
            // All card reads share one transaction, passed to DB_CardGetAllData as its
            // SqlTransaction. The transaction is disposed when the block ends, including on the
            // early return.
            using (DB_TRX trx = new DB_TRX())
            {
                foreach (PreassignedRequestDto preassignedItem in preassigned)
                {
                    CardData card = new CardData();
                    if (!CardData.DB_CardGetAllData(preassignedItem.AccountId, card, false, trx.SqlTransaction))
                    {
                        Bralavia.Logger.Log.Error("CommonGenerateTickets() ==> DB_CardGetAllData().");
                        // The return stops at the first failed account. Entries before it keep
                        // their mapped Card and later ones stay unset, so callers must check for
                        // null.
                        return null;
                    }

                    preassignedItem.Card = DrawingMappers.CardDataMap(card);
                }

            }

            return new InsertAccountSegmentRequestDto
            {
                Accounts = accounts,
                GetCurrentOrLastPlaySessionId = CommonDrawingsDelegates.GetCurrentOrLastPlaySessionId,
                GetCurrentOrLastGamingSessionId = CommonDrawingsDelegates.GetCurrentOrLastGamingSessionId,
                GetCurrentOrLastGameSessionId = CommonDrawingsDelegates.GetCurrentOrLastGameSessionId,
                DrawId = drawId,
                DrawsIgnoreOnlyToday = GeneralParam.GetBoolean("Cashier", "Draws.IgnoreOnlyToday", false),
                LowerLimitDateTime = CommonDrawingsDelegates.GetLowerLimitDateTime(false),
                Preassigned = preassigned,
                PromotionDecodeBirthdayFilter = CommonDrawingsDelegates.PromotionDecodeBirthdayFilter,
                PromotionDecodeCreatedAccountFilter = CommonDrawingsDelegates.PromotionDecodeCreatedAccountFilter,
                VoucherGenerationAndSave = CommonDrawingsDelegates.VoucherGenerationAndSave
            };
        }

    }
}
