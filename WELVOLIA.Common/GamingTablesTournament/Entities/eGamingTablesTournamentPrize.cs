/*
 * Holds one awarded tournament prize: ranking position, winning account, status, amount, and
 * award, payment and expiration dates. PaymentDate may be null. The constructor sets OperationId
 * to -1, and all other fields keep their defaults.
 */
using System;
using Bralavia.Constants.Legacy.GamingTablesTournament;

namespace WELVOLIA.Common.GamingTablesTournament.Entities
{
    public class eGamingTablesTournamentPrize
    {
        #region Fields
        public Int64 TournamentId { get; set; }
        public int Ranking { get; set; }
        public Int64 AccountId { get; set; }
        public GAMING_TABLES_TOURNAMENT_PRIZE_STATUS Status { get; set; }
        public decimal Amount { get; set; }
        public DateTime AwardDate { get; set; }
        public DateTime? PaymentDate { get; set; }
        public DateTime ExpirationDate { get; set; }
        public Int64 OperationId { get; set; } 
        #endregion

        #region Constructor
        public eGamingTablesTournamentPrize()
        {
            OperationId = -1;
        } 
        #endregion
    }
}
