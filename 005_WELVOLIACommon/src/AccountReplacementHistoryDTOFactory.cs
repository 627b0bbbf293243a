/*
 * Builds an AccountReplacementHistoryDTO from separate values.
 */
using System;

namespace WELVOLIA.Common
{
    public class AccountReplacementHistoryDTOFactory
    {
        /// <summary>
        /// trackData becomes NewTrackData. oldTrackData defaults to null, which the repository
        /// stores as a database NULL.
        /// </summary>
        public static AccountReplacementHistoryDTO Create(Int64 accountID, Int64 operationID, string trackData
                                                        , RemoteCardType cardType, Boolean isCardActive, string oldTrackData = null)
        {
            return new AccountReplacementHistoryDTO
            {
                OldTrackData = oldTrackData,
                NewTrackData = trackData,
                AccountID = accountID,
                OperationID = operationID,
                RemoteCardType = cardType,
                IsCardActive = isCardActive
            };
        }
    }
}
