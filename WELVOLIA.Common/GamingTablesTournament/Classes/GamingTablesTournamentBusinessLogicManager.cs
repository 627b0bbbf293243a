//------------------------------------------------------------------------------
//  
// CLASS:         GamingTablesTournamentBusinessLogicManager
// 
// DESCRIPTION:   Class which holds instances to every business classes
// 
//------------------------------------------------------------------------------

namespace WELVOLIA.Common.GamingTablesTournament.Classes
{
    /// <summary>
    /// Gives callers one entry point to five tournament business-logic objects. Each property
    /// builds its object on the first read and returns that same object on every later read through
    /// this manager. Any state held inside those objects therefore carries over between calls made
    /// through one manager, while a new manager starts with fresh instances.
    /// </summary>
    public class GamingTablesTournamentBusinessLogicManager
    {
        #region Private variables        
        /// <summary>
        /// Each backing field stays null until its matching property is first read, and only that
        /// property's getter assigns it.
        /// </summary>
        private GamingTablesTournamentsBusinessLogic m_tournaments_business_logic;
        private GamingTablesTournamentMovementsBusinessLogic m_movements_business_logic;
        private GamingTablesTournamentEnrollmentsBusinessLogic m_enrollments_business_logic;
        private GamingTablesTournamentPrizesBreakdownBusinessLogic m_prizes_breakdown_business_logic;
        private GamingTablesTournamentCashierMovementsBusinessLogic m_cashier_movements_business_logic;
        #endregion

        #region Public Variables
        /// <summary>
        /// Created on first access and then reused, with the same null check as the other four
        /// properties.
        /// </summary>
        public GamingTablesTournamentsBusinessLogic TournamentsBusinessLogic {
            get 
            {
                // A null field means this is the first read, so the instance is built here with
                // its parameterless constructor and every later read skips this branch.
                if (m_tournaments_business_logic == null) 
                {
                    m_tournaments_business_logic = new GamingTablesTournamentsBusinessLogic();
                }
                return m_tournaments_business_logic; 
            }
        } // TournamentsBusinessLogic

        /// <summary>
        /// Follows the same lazy pattern: the movements object is built on first access and then
        /// reused for this manager's lifetime.
        /// </summary>
        public GamingTablesTournamentMovementsBusinessLogic MovementsBusinessLogic
        {
            get
            {
                if (m_movements_business_logic == null)
                {
                    m_movements_business_logic = new GamingTablesTournamentMovementsBusinessLogic();
                }
                return m_movements_business_logic;
            }
        } // MovementsBusinessLogic

        public GamingTablesTournamentEnrollmentsBusinessLogic EnrollmentsBusinessLogic
        {
            get
            {
                if (m_enrollments_business_logic == null)
                {
                    m_enrollments_business_logic = new GamingTablesTournamentEnrollmentsBusinessLogic();
                }
                return m_enrollments_business_logic;
            }

        } // EnrollmentsBusinessLogic
        /// <summary>
        /// Also lazy: the prizes breakdown object is created the first time it is read, and later
        /// reads get that same instance.
        /// </summary>
        public GamingTablesTournamentPrizesBreakdownBusinessLogic PrizesBreakdownBusinessLogic
        {
            get
            {
                if (m_prizes_breakdown_business_logic == null)
                {
                    m_prizes_breakdown_business_logic = new GamingTablesTournamentPrizesBreakdownBusinessLogic();
                }
                return m_prizes_breakdown_business_logic;
            }
        } // PrizesBreakdownBusinessLogic

        /// <summary>
        /// Returns an instance of GamingTablesTournamentCashierMovementsBusinessLogic to manage all related operations
        /// </summary>
        public GamingTablesTournamentCashierMovementsBusinessLogic CashierMovementsBusinessLogic
        {
            get
            {
                // The first read creates the cashier movements object, and later reads return it
                // without building another.
                if (m_cashier_movements_business_logic == null)
                {
                    m_cashier_movements_business_logic = new GamingTablesTournamentCashierMovementsBusinessLogic();
                }
                return m_cashier_movements_business_logic;
            }
        } // CashierMovementsBusinessLogic
        #endregion
    }
}
