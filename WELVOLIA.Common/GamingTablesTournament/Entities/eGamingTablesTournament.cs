/*
 * Models a gaming-tables tournament: its schedule, prize and rebuy settings, running totals, and
 * the enrollments and prize breakdown tied to its TournamentId. Enrollments and PrizesBreakdown
 * are read on first access through a GamingTablesTournamentBusinessLogicManager that the entity
 * creates itself, then cached in private fields. TotalEnrollments and TotalRebuys are derived from
 * the enrollments list on each read. A new instance starts scheduled for the next calendar month,
 * with inscriptions open from today. The lazy reads use whatever TournamentId holds at first
 * access, and assigning either list directly skips its database read.
 */
using System;
using System.Collections.Generic;
using Bralavia.Constants.Legacy.GamingTablesTournament;
using Bralavia.Database;
using WELVOLIA.Common.GamingTablesTournament.Classes;

namespace WELVOLIA.Common.GamingTablesTournament.Entities
{
    public class eGamingTablesTournament
    {
        #region Attributes
        /// <summary>
        /// Scratch total rewritten on every TotalRebuys read; it carries nothing between calls.
        /// </summary>
        private int m_total_rebuys;

        /// <summary>
        /// Caches for the lazily read lists; null means not loaded yet (or cleared by a setter),
        /// which makes the next get read again.
        /// </summary>
        private List<eGamingTablesTournamentEnrollament> m_Enrollaments = null;
        private List<eGamingTablesTournamentPrizeBreakdown> m_PrizesBreakdown = null;

        private GamingTablesTournamentBusinessLogicManager m_business_logic_manager;
        #endregion

        #region Properties
        /// <summary>
        /// Created on first use and kept for the object's lifetime; PrizesBreakdown, Enrollments
        /// and AvaibleTablesXml all go through this one instance.
        /// </summary>
        private GamingTablesTournamentBusinessLogicManager BusinessLogicManager
        {
            get
            {
                if (m_business_logic_manager == null)
                {
                    m_business_logic_manager = new GamingTablesTournamentBusinessLogicManager();
                }

                return m_business_logic_manager;
            }
        }
        #endregion

        #region Fields
        public Int64 TournamentId { get; set; }
        public GAMING_TABLES_TOURNAMENT_STATUS Status { get; set; }
        public String Name { get; set; }
        public decimal FixedPrizeAmount { get; set; }
        public decimal IncrementPrizeAmount { get; set; }
        public decimal TotalPrizeAmount { get; set; }
        public decimal AdmissionAmount { get; set; }
        public int Rebuy { get; set; }
        public decimal RebuyAmount { get; set; }
        public Decimal RebuyPctContribution { get; set; }
        public DateTime EventStartDate { get; set; }
        public DateTime EventFinishDate { get; set; }
        public int GameRounds { get; set; }
        public DateTime InscriptionStartDate { get; set; }
        public DateTime InscriptionFinishDate { get; set; }
        public int GameType { get; set; }
        public String Rules { get; set; }
        public int Capacity { get; set; }
        public int Seats { get; set; }
        public Boolean Enabled { get; set; }
        public decimal RefundAmount { get; set; }
        public Decimal TotalEnrollmentCharge { get; set; }
        public Decimal TotalEnrollmentContribution { get; set; }
        public Decimal TotalRebuyCharge { get; set; }
        public Decimal TotalRebuyContribution { get; set; }
        public Decimal TotalUndoEnrollmentContribution { get; set; }
        public Decimal TotalUndoEnrollmentCharge { get; set; }

        // Calculated Fields
        public int TotalEnrollments
        {
            // Reading this may trigger the enrollments load; it relies on Enrollments yielding a
            // list rather than null.
            get
            {
                return Enrollments.Count;
            }
        }

        public int TotalRebuys
        {
            get
            {
                // Reset first so repeated reads don't accumulate. For example, enrollments with 2,
                // 0 and 1 rebuys give 3, because the filter drops the zero entry and would also
                // drop negative counts.
                m_total_rebuys = 0;

                foreach (eGamingTablesTournamentEnrollament _enrollment in Enrollments.FindAll(z => z.NumRebuys > 0))
                {
                    m_total_rebuys += _enrollment.NumRebuys;
                }

                return m_total_rebuys;
            }
        }
        /// <summary>
        /// Adds the fixed amount and the three contribution totals as stored; IncrementPrizeAmount
        /// and TotalPrizeAmount play no part. For example, 1000 fixed + 300 enrollment + 100 rebuy
        /// + 0 undo gives 1400.
        /// </summary>
        public Decimal PrizeTournament
        {
            get
            {
                return FixedPrizeAmount
                     + TotalEnrollmentContribution
                     + TotalRebuyContribution
                     + TotalUndoEnrollmentContribution;

            }
        } 
        #endregion

        #region Extra Properties
        public List<eGamingTablesTournamentGameTableInfo> AvaibleTables { get; set; }

        public List<eGamingTablesTournamentPrizeBreakdown> PrizesBreakdown
        {
            get
            {
                if (m_PrizesBreakdown == null)
                {
                    // ReadTournamentPrizes writes straight into the cache through the out
                    // argument. On any result other than OPERATION_OK the getter returns null, and
                    // whatever the call left in the field decides whether a later read tries
                    // again.
                    if (BusinessLogicManager.PrizesBreakdownBusinessLogic.ReadTournamentPrizes(TournamentId
                                                                                               , out m_PrizesBreakdown)
                                                                                               != GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.OPERATION_OK)
                    {
                        return null;
                    }
                }

                return m_PrizesBreakdown;
            }

            // Assigning a list replaces the cache and skips the database read; assigning null
            // makes the next get read again.
            set
            {
                m_PrizesBreakdown = value;
            }
        }

        public List<eGamingTablesTournamentEnrollament> Enrollments
        {
            get
            {
                if (m_Enrollaments == null)
                {
                    // Same lazy pattern as PrizesBreakdown, but the call reports success as a
                    // Boolean; on false the getter returns null.
                    if (!BusinessLogicManager.EnrollmentsBusinessLogic.ReadEnrollments(TournamentId
                                                                         , out m_Enrollaments))
                    {
                        return null;
                    }
                }

                return m_Enrollaments;
            }

            // Assigning a list skips the database read; assigning null forces a reload on the next
            // get.
            set
            {
                m_Enrollaments = value;
            }
        }
        public String AvaibleTablesXml
        {
            get
            {
                // Serialized afresh on every read from the current AvaibleTables list; nothing is
                // cached.
                return BusinessLogicManager.TournamentsBusinessLogic.ToXml(AvaibleTables);
            }
        }
        #endregion

        #region Constructor
        public eGamingTablesTournament()
        {
            DateTime _now;
            DateTime _next_month;

            // All the default dates derive from this single time reading, so they stay consistent
            // with each other.
            _now = WGDB.Now;

            TournamentId = -1;

            GameRounds = 1;

            _next_month = _now.AddMonths(1);

            // Midnight on day 1 of the month after the current one; AddMonths also handles the
            // year rollover from December to January.
            EventStartDate = new DateTime(_next_month.Year, _next_month.Month, 1, 0, 0, 0);

            // One month after the start, back one day, gives the last day of that month whatever
            // its length; adding 23 hours 59 minutes puts the end at 23:59 on that day.
            EventFinishDate = EventStartDate.AddMonths(1).AddDays(-1).AddHours(23).AddMinutes(59);

            // Today at midnight, with the current time of day dropped.
            InscriptionStartDate = new DateTime(_now.Year, _now.Month, _now.Day, 0, 0, 0);

            // One second before the event starts, so inscriptions close at 23:59:59 on the last
            // day of the current month.
            InscriptionFinishDate = EventStartDate.AddSeconds(-1);

            Rebuy = 1;

            Status = GAMING_TABLES_TOURNAMENT_STATUS.SCHEDULED;
        }
        #endregion
    }
}
