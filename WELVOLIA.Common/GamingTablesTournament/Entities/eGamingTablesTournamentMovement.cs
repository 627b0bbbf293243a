/*
 * Records one money movement of a tournament for an account, with separate subtracted and added
 * amounts; the operation id and undo status may be absent.
 */
using System;
using Bralavia.Constants.Legacy.GamingTablesTournament;

namespace WELVOLIA.Common.GamingTablesTournament.Entities
{
    public class eGamingTablesTournamentMovement
    {
        public Int64 MovementId { get; set; }
        public Int64 TournamentId { get; set; }
        public Int64 AccountId { get; set; }
        public GAMING_TABLES_TOURNAMENT_MOVEMENT Type { get; set; }
        public Decimal SubAmount { get; set; }
        public Decimal AddAmount { get; set; }
        public DateTime Date { get; set; }
        public Int64? OperationId { get; set; }
        public UndoStatus? UndoStatus { get; set; }

        /// <summary>
        /// Returns a new object whose fields are copied by MemberwiseClone; setting a property on
        /// the copy leaves the original unchanged.
        /// </summary>
        public eGamingTablesTournamentMovement Copy()
        {
            return (eGamingTablesTournamentMovement)this.MemberwiseClone();
        }
    }
}
