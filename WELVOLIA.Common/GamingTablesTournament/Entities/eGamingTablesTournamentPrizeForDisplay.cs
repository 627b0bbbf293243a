/*
 * Flattens a prize row for listing: tournament id and name, ranking, account, status id and
 * description, and amount.
 */
using System;
using Bralavia.Constants.Legacy.GamingTablesTournament;
using WELVOLIA.Common.GamingTablesTournament.Classes;

namespace WELVOLIA.Common.GamingTablesTournament.Entities
{
    public class eGamingTablesTournamentPrizeForDisplay
    {
        private String m_account_name;

        public Int64 TournamentId { get; set; }
        public String TournamentName { get; set; }
        public int Ranking { get; set; }
        public Int64 AccountId { get; set; }
        public String AccountName 
        {
            get
            {
                return m_account_name;
            }

            set
            {
                // A null or empty name is replaced with
                // GamingTablesTournamentsManageConfig.AccountName, read at assignment time, so
                // unnamed rows still show that configured text. Until the setter runs, the getter
                // returns null.
                if (String.IsNullOrEmpty(value))
                {
                    m_account_name = GamingTablesTournamentsManageConfig.AccountName;
                }
                else
                {
                    m_account_name = value;
                }
            }

        }
        public GAMING_TABLES_TOURNAMENT_PRIZE_STATUS TournamentPrizeStatusId { get; set; }
        public string TournamentPrizeStatusDescription { get; set; }
        public decimal Prize { get; set; }
    }
}
