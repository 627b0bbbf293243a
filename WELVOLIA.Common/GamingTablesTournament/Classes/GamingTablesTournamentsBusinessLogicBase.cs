/*
 * Holds the shared state for the tournament business logic: one DB_TRX transaction wrapper, plus
 * lazily created DAO and manager instances. Each DAO getter builds its object on first use and
 * returns the same instance afterwards, so a business-logic object keeps one of each for its
 * lifetime. The DB_Trx getter replaces its wrapper whenever the transaction is missing or its
 * connection is null. ADO.NET reports a null connection once a transaction has been committed or
 * rolled back, so a call made after Commit or Rollback starts on a fresh transaction.
 */
using Bralavia.Database;
using WELVOLIA.Common.GamingTablesTournament.DAO;
using WELVOLIA.Common.GamingTablesTournament.Entities;

namespace WELVOLIA.Common.GamingTablesTournament.Classes
{
    public class GamingTablesTournamentsBusinessLogicBase
    {
        #region Private Members

        private GamingTablesTournamentsDAO m_TournamentsDAO;
		private GamingTablesTournamentPrizesBreakdownDAO m_PrizesBreakdownDAO;
		private GamingTablesTournamentEnrollmentsDAO m_EnrollmentsDAO;
		private GamingTablesTournamentMovementsDAO m_MovementsDAO;
		private GamingTablesTournamentPrizesDAO m_PrizesDAO;
		private GamingTablesTournamentBusinessLogicManager m_tournament_business_logic_manager;

        private DB_TRX m_DB_Trx;

		#endregion Private Members

		#region Properties

		/// <summary>
		/// The setter lets a caller supply its own transaction so business-logic calls join it. The
		/// getter keeps that wrapper only while its transaction stays open.
		/// </summary>
		public DB_TRX DB_Trx
		{
			get
			{
				if (m_DB_Trx == null || m_DB_Trx.SqlTransaction == null || m_DB_Trx.SqlTransaction.Connection == null)
				{
					m_DB_Trx = new DB_TRX();
				}

				return m_DB_Trx;
			}
			set
			{
				m_DB_Trx = value;
			}
		}

		protected GamingTablesTournamentsDAO TournamentsDAO
		{
			get
			{
				if (m_TournamentsDAO == null)
				{
					m_TournamentsDAO = new GamingTablesTournamentsDAO();
				}

				return m_TournamentsDAO;
			}
		}

		protected GamingTablesTournamentPrizesBreakdownDAO PrizesBreakdownDAO
		{
			get
			{
				if (m_PrizesBreakdownDAO == null)
				{
					m_PrizesBreakdownDAO = new GamingTablesTournamentPrizesBreakdownDAO();
				}

				return m_PrizesBreakdownDAO;
			}
		}

		protected GamingTablesTournamentEnrollmentsDAO EnrollmentsDAO
		{
			get
			{
				if (m_EnrollmentsDAO == null)
				{
					m_EnrollmentsDAO = new GamingTablesTournamentEnrollmentsDAO();
				}

				return m_EnrollmentsDAO;
			}
		}

		protected GamingTablesTournamentMovementsDAO MovementsDAO
		{
			get
			{
				if (m_MovementsDAO == null)
				{
					m_MovementsDAO = new GamingTablesTournamentMovementsDAO();
				}

				return m_MovementsDAO;
			}
		}

		protected GamingTablesTournamentPrizesDAO PrizesDAO
		{
			get
			{
				if (m_PrizesDAO == null)
				{
					m_PrizesDAO = new GamingTablesTournamentPrizesDAO();
				}

				return m_PrizesDAO;
			}
		}

		protected GamingTablesTournamentBusinessLogicManager TournamentBusinessLogicManager {
			get {
				if (m_tournament_business_logic_manager == null) {
					m_tournament_business_logic_manager = new GamingTablesTournamentBusinessLogicManager();
				}
				return m_tournament_business_logic_manager;
			}
		}

		#endregion Properties
	}
}
