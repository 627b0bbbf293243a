/*
 * Entry point that hands out the three tournament services: tournaments, prizes and enrollments.
 * Each property creates its service on first read and returns that same instance afterwards, so
 * callers holding one manager share the services. Each service in turn holds its own business
 * logic object.
 */
namespace WELVOLIA.Common.GamingTablesTournament.Services
{
    public class GamingTablesTournamentServiceManager
    {
        #region Attributes
        private GamingTablesTournamentPrizesService m_prizes_service;
        private GamingTablesTournamentEnrollmentsService m_enrollments_service;
        private GamingTablesTournamentsService m_tournaments_service;
        #endregion

        #region Properties
        /// <summary>
        /// The services are independent of each other; reading one property never creates the
        /// others.
        /// </summary>
        public GamingTablesTournamentsService TournamentsService
        {
            get
            {
                if (m_tournaments_service == null)
                {
                    m_tournaments_service = new GamingTablesTournamentsService();
                }
                return m_tournaments_service;
            }
        } 

        public GamingTablesTournamentPrizesService PrizesService
        {
            get
            {
                if (m_prizes_service == null)
                {
                    m_prizes_service = new GamingTablesTournamentPrizesService();
                }
                return m_prizes_service;
            }
        }

        public GamingTablesTournamentEnrollmentsService EnrollmentsService
        {
            get
            {
                if (m_enrollments_service == null)
                {
                    m_enrollments_service = new GamingTablesTournamentEnrollmentsService();
                }
                return m_enrollments_service;
            }
        }
        #endregion
    }
}
