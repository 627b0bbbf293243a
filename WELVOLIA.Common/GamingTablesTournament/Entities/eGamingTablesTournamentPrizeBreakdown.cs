/*
 * Maps one ranking position of a tournament to a prize percentage.
 */
using System;

namespace WELVOLIA.Common.GamingTablesTournament.Entities
{
    public class eGamingTablesTournamentPrizeBreakdown
    {
        public Int64 TournamentId { get; set; }
        public int Ranking { get; set; }
        public decimal PrizePercentage { get; set; }
    }
}
