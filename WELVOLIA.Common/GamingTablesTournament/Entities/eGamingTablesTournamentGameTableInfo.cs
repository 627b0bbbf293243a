/*
 * Describes one gaming table by id, code, name, game type, seat count and enabled flag;
 * eGamingTablesTournament lists these in AvaibleTables.
 */
using System;

namespace WELVOLIA.Common.GamingTablesTournament.Entities
{
    public class eGamingTablesTournamentGameTableInfo
    {
        public int Id { get;set;}
        public String Code {get;set;}
        public String Name {get;set;}
        public int GameType {get;set;}
        public int NumSeats {get;set;}
        public bool Enabled {get;set;}
    }
}
