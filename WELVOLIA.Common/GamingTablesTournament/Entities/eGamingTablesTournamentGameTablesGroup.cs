/*
 * Groups a list of table descriptions under an id, a type string and an enabled flag.
 */
using System;
using System.Collections.Generic;

namespace WELVOLIA.Common.GamingTablesTournament.Entities
{
    public class eGamingTablesTournamentGameTablesGroup
    {
        public int id { get; set; }
        public String type { get; set; }
        public Boolean enabled { get; set; }

        public List<eGamingTablesTournamentGameTableInfo> GamingTables { get; set; }
    }
}
