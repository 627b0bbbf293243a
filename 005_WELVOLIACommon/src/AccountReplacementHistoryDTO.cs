/*
 * Carries one card-replacement record (old and new track data, account, operation, remote card
 * type and activation flag) to AccountReplacementRepository.
 */
using System;

namespace WELVOLIA.Common
{
    public class AccountReplacementHistoryDTO
    {
        public string OldTrackData { get; set; }
        public string NewTrackData { get; set; }
        public Int64 AccountID { get; set; }
        public Int64 OperationID { get; set; }
        public RemoteCardType RemoteCardType { get; set; }
        public Boolean IsCardActive { get; set; }
    }
}
