using System;
using System.Collections.Generic;
using Bralavia.Constants.Legacy.GamingTablesTournament;
using WELVOLIA.Common.GamingTablesTournament.Classes;
using WELVOLIA.Common.GamingTablesTournament.Entities;

namespace WELVOLIA.Common.GamingTablesTournament.Services
{
    /// <summary>
    /// Facade over the tournaments business logic for reading, saving, listing and moving
    /// tournaments between states.
    /// </summary>
    public class GamingTablesTournamentsService
    {
        #region Propierties
        private GamingTablesTournamentsBusinessLogic m_TournamentsBusinessLogic;
        private GamingTablesTournamentsBusinessLogic TournamentsBusinessLogic
        {
            get
            {
                if (m_TournamentsBusinessLogic == null)
                {
                    m_TournamentsBusinessLogic = new GamingTablesTournamentsBusinessLogic();
                }

                return m_TournamentsBusinessLogic;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Gets the data of a tournament
        /// </summary>
        /// <param name="TournamentId"></param>
        /// <param name="Tournament"></param>
        /// <returns></returns>
        public GAMING_TABLES_TOURNAMENT_OPERATION_RESULT ReadTournament(Int64 TournamentId
                                                                       , out eGamingTablesTournament Tournament)
        {
            // This overload never loads the prizes breakdown; use the other overload to load it
            // eagerly.
            return TournamentsBusinessLogic.ReadTournament(TournamentId, false, out Tournament);
        }

        /// <summary>
        /// Gets the data of a tournament
        /// </summary>
        /// <param name="TournamentId"></param>
        /// <param name="LoadPrizesBreakdown"></param>
        /// <param name="Tournament"></param>
        /// <returns></returns>
        public GAMING_TABLES_TOURNAMENT_OPERATION_RESULT ReadTournament(Int64 TournamentId
                                                                       , Boolean LoadPrizesBreakdown
                                                                       , out eGamingTablesTournament Tournament)
        {
            return TournamentsBusinessLogic.ReadTournament(TournamentId, LoadPrizesBreakdown, out Tournament);
        }

        /// <summary>
        /// Update tournament
        /// </summary>
        /// <param name="Tournament"></param>
        /// <returns></returns>
        public GAMING_TABLES_TOURNAMENT_OPERATION_RESULT UpdateTournament(eGamingTablesTournament Tournament)
        {
            // The business logic updates the record identified by Tournament.TournamentId.
            return TournamentsBusinessLogic.UpdateTournament(Tournament);
        }


        /// <summary>
        /// Insert tournament
        /// </summary>
        /// <param name="Tournament"></param>
        /// <returns></returns>
        public GAMING_TABLES_TOURNAMENT_OPERATION_RESULT InsertTournament(eGamingTablesTournament Tournament)
        {
            // A new tournament keeps TournamentId -1 from the entity constructor until inserted.
            return TournamentsBusinessLogic.InsertTournament(Tournament);
        }

        /// <summary>
        /// Gets the list for show in the system
        /// </summary>
        /// <param name="Operation"></param>
        /// <param name="Card"></param>
        /// <param name="ListForDisplay"></param>
        /// <returns></returns>
        public Boolean GetTournamentList(
                                           GAMING_TABLES_TOURNAMENT_OPERATION Operation
                                         , CardData Card
                                         , int UndoableMinutes
                                         , out List<GamingTablesTournamentInfoForDisplay> ListForDisplay)
        {
            // UndoableMinutes limits which recent operations still count as undoable when building
            // the list for the operation.
            return TournamentsBusinessLogic.GetTournamentList(Operation, Card, UndoableMinutes, out ListForDisplay);
        }

        /// <summary>
        /// Gets the next possible status for the tournament
        /// </summary>
        /// <param name="InscriptionStart"></param>
        /// <param name="InscriptionEnd"></param>
        /// <param name="EventStart"></param>
        /// <param name="EventEnd"></param>
        /// <param name="NewStatus"></param>
        /// <returns></returns>
        public Boolean GetNextStatus(DateTime InscriptionStart, DateTime InscriptionEnd, DateTime EventStart, DateTime EventEnd, out GAMING_TABLES_TOURNAMENT_STATUS NewStatus)
        {
            // Derives the status from the four dates; false means no status could be derived and
            // NewStatus should be ignored.
            return TournamentsBusinessLogic.GetNextStatus(InscriptionStart, InscriptionEnd, EventStart, EventEnd, out NewStatus);
        }

        /// <summary>
        /// Update the tournament state based on the current state and the time
        /// </summary>
        /// <param name="Tournament"></param>
        /// <param name="Operation"></param>
        /// <param name="MessageError"></param>
        /// <returns></returns>
        public Boolean UpdateStatus(eGamingTablesTournament Tournament, GAMING_TABLES_TOURNAMENT_OPERATION Operation, Int64 UserId, String UserName, out String MessageError)
        {
            // UserId and UserName identify who made the change for the status transition.
            return TournamentsBusinessLogic.UpdateStatus(Tournament, Operation, UserId, UserName, out MessageError);
        }

        /// <summary>
        /// Gets the prizes list filtered by status for listing in GUI
        /// </summary>
        /// <param name="StatusToShow"></param>
        /// <param name="ConsiderPaymentUndoExpirationMinutes"></param>
        /// <param name="ListForDisplay"></param>
        /// <returns></returns>
        public Boolean GetTournamentPrizeList(
                                                List<GAMING_TABLES_TOURNAMENT_PRIZE_STATUS> StatusToShow
                                            , Boolean ConsiderPaymentUndoExpirationMinutes
                                            , out List<eGamingTablesTournamentPrizeForDisplay> ListForDisplay)
        {
                // When ConsiderPaymentUndoExpirationMinutes is true, paid prizes past the undo
                // window may be excluded; the filtering lives in the business logic.
                return TournamentsBusinessLogic.GetTournamentPrizeList(StatusToShow, ConsiderPaymentUndoExpirationMinutes, out ListForDisplay);
        }

        /// <summary>
        /// Gets the prizes list filtered by tournament and prize status for listing in GUI
        /// </summary>
        /// <param name="StatusToShow"></param>
        /// <param name="TournamentId"></param>
        /// <param name="ListForDisplay"></param>
        /// <returns></returns>
        public Boolean GetTournamentPrizeList(
                                                 List<GAMING_TABLES_TOURNAMENT_PRIZE_STATUS> StatusToShow
                                                ,Int64 TournamentId
                                            , Boolean ConsiderPaymentUndoExpirationMinutes
                                            , out List<eGamingTablesTournamentPrizeForDisplay> ListForDisplay)
        {
            // Same as the overload above, restricted to one tournament.
            return TournamentsBusinessLogic.GetTournamentPrizeList(StatusToShow, TournamentId, ConsiderPaymentUndoExpirationMinutes, out ListForDisplay);
        }
        #endregion
    }
}
