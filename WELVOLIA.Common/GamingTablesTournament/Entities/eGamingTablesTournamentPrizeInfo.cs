/*
 * Carries a prize's status, amount, paid date and customer id. StatusDescription is not stored; it
 * is recomputed from Status through GamingTablesTournamentsManageResources on every read.
 */
using System;
using Bralavia.Constants.Legacy.GamingTablesTournament;
using WELVOLIA.Common.GamingTablesTournament.Classes;

namespace WELVOLIA.Common.GamingTablesTournament.Entities
{
    public class eGamingTablesTournamentPrizeInfo
    {
        public GAMING_TABLES_TOURNAMENT_PRIZE_STATUS Status { get; set; }
        public String StatusDescription 
        {
            get
            {
                return GamingTablesTournamentsManageResources.GetPrizeStatusDescription(this.Status);
            }
        }
        public decimal Prize { get; set; }
        public DateTime PaidDate { get; set; }
        public Int64 CustomerID { get; set; }
    }
}
