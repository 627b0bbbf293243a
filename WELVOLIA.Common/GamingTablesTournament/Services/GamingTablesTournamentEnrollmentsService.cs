/*
 * Exposes enrollment and rebuy operations for tournaments by passing each call, with its arguments
 * and out parameters unchanged, to a GamingTablesTournamentEnrollmentsBusinessLogic instance. That
 * instance is created on the first call to any method and reused for the life of the service, so
 * every call through one service shares it. The methods cover two kinds of checks, a generic error
 * message, the enrollment or rebuy itself, undoing either one, and a query of enrolled accounts.
 * The service adds no checks and enforces no call order; any sequencing between validation and the
 * operation is left to callers and the business logic.
 */
using System;
using System.Data;
using Bralavia.Constants.Legacy.GamingTablesTournament;
using WELVOLIA.Common.GamingTablesTournament.Classes;
using WELVOLIA.Common.GamingTablesTournament.Entities;

namespace WELVOLIA.Common.GamingTablesTournament.Services
{
    public class GamingTablesTournamentEnrollmentsService
    {
        #region Propierties
        private GamingTablesTournamentEnrollmentsBusinessLogic m_TournamentEnrollmentsBusinessLogic;
        /// <summary>
        /// Lazy accessor behind every public method; the backing field stays null until the first
        /// call.
        /// </summary>
        private GamingTablesTournamentEnrollmentsBusinessLogic TournamentEnrollmentsBusinessLogic
        {
            get
            {
                if (m_TournamentEnrollmentsBusinessLogic == null)
                {
                    m_TournamentEnrollmentsBusinessLogic = new GamingTablesTournamentEnrollmentsBusinessLogic();
                }

                return m_TournamentEnrollmentsBusinessLogic;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Check input parameters for operation type
        /// </summary>
        /// <param name="Operation"></param>
        /// <param name="TournamentInfo"></param>
        /// <param name="Player"></param>
        /// <param name="OperationDate"></param>
        /// <param name="ErrorMessage"></param>
        /// <returns></returns>
        public Boolean ValidateOperationData(GAMING_TABLES_TOURNAMENT_OPERATION Operation
                                            , eGamingTablesTournament TournamentInfo
                                            , GamingTablesTournamentPlayer Player
                                            , DateTime OperationDate
                                            , out String ErrorMessage)
        {
            // The result and ErrorMessage come straight from the business logic. OperationDate is
            // passed through, so the caller chooses the reference time for the check.
            return TournamentEnrollmentsBusinessLogic.ValidateOperationData(Operation, TournamentInfo, Player, OperationDate, out ErrorMessage);
        }

        /// <summary>
        /// Check if the minimum conditions for participate in the tournament are met
        /// </summary>
        /// <param name="Operation"></param>
        /// <param name="TournamentInfo"></param>
        /// <param name="MessageError"></param>
        /// <returns></returns>
        public Boolean CheckTournamentInfo(GAMING_TABLES_TOURNAMENT_OPERATION Operation
                                          , eGamingTablesTournament TournamentInfo
                                          , out String MessageError)
        {
            // Unlike ValidateOperationData, this takes no player or date, only the operation and
            // the tournament, and it reports problems through MessageError.
            return TournamentEnrollmentsBusinessLogic.CheckTournamentInfo(Operation, TournamentInfo, out MessageError);
        }

        /// <summary>
        /// Get generic enroll/ rebuy error message
        /// </summary>
        /// <param name="Operation"></param>
        /// <returns></returns>
        public String GetGenericEnrollRebuyErrorMessage(GAMING_TABLES_TOURNAMENT_OPERATION Operation
                                                       , Boolean IsUndo)
        {
            // IsUndo is forwarded along with Operation, so this one call supplies messages for
            // both normal and undo failures of enrollments and rebuys.
            return TournamentEnrollmentsBusinessLogic.GetGenericEnrollRebuyErrorMessage(Operation, IsUndo);
        }

        /// <summary>
        /// Enroll/ Rebuy in a tournament
        /// </summary>
        /// <param name="Operation"></param>
        /// <param name="TournamentInfo"></param>
        /// <param name="TournamentPlayer"></param>
        /// <param name="MovsInputParams"></param>
        /// <param name="PinPadOutput"></param>
        /// <param name="MessageError"></param>
        /// <param name="MovsOutputParams"></param>
        /// <returns></returns>
        public GAMING_TABLES_TOURNAMENT_ACTION_RESULT EnrollRebuyInTournament(
                                               GAMING_TABLES_TOURNAMENT_OPERATION Operation
                                             , eGamingTablesTournament TournamentInfo
                                             , GamingTablesTournamentPlayer TournamentPlayer
                                             , eGamingTablesTournamentCashierMovementInputParameters MovsInputParams
                                             , WELVOLIA.Common.PinPad.PinPadOutput PinPadOutput
                                             , out String MessageError
                                             , out eGamingTablesTournamentCashierMovementOutputParameters MovsOutputParams)
        {
            // Both out values are set by the business logic, and the outcome is given by the
            // returned action result rather than a Boolean. When MovsOutputParams is non-null, its
            // VoucherList property never reads as null because it builds an empty list on demand.
            return TournamentEnrollmentsBusinessLogic.EnrollRebuyInTournament(Operation, TournamentInfo, TournamentPlayer, MovsInputParams, PinPadOutput, out MessageError, out MovsOutputParams);
        }

        /// <summary>
        /// Undo an enroll/ rebuy in a tournament
        /// </summary>
        /// <param name="Operation"></param>
        /// <param name="TournamentInfo"></param>
        /// <param name="TournamentPlayer"></param>
        /// <param name="InputParams"></param>
        /// <param name="MessageError"></param>
        /// <returns></returns>
        public GAMING_TABLES_TOURNAMENT_ACTION_RESULT UndoEnrollment(GAMING_TABLES_TOURNAMENT_OPERATION Operation
                                                                    , eGamingTablesTournament TournamentInfo
                                                                    , GamingTablesTournamentPlayer TournamentPlayer
                                                                    , OperationUndo.InputUndoOperation InputParams
                                                                    , out String MessageError)
        {
            // The undo is described by an OperationUndo.InputUndoOperation, the same input that
            // UndoRebuy takes.
            return TournamentEnrollmentsBusinessLogic.UndoEnrollment(Operation, TournamentInfo, TournamentPlayer, InputParams, out MessageError);
        }

        public GAMING_TABLES_TOURNAMENT_ACTION_RESULT UndoRebuy(GAMING_TABLES_TOURNAMENT_OPERATION Operation
                                                               , eGamingTablesTournament TournamentInfo
                                                               , GamingTablesTournamentPlayer TournamentPlayer
                                                               , OperationUndo.InputUndoOperation InputParams
                                                               , out String MessageError)
        {
            // Same argument list as UndoEnrollment; only the business logic method that is called
            // differs.
            return TournamentEnrollmentsBusinessLogic.UndoRebuy(Operation, TournamentInfo, TournamentPlayer, InputParams, out MessageError);
        }

        public Boolean GetEnrolledAccounts(Int64 TournamentId, String ListAccountId, out DataTable Enrollments)
        {
            // ListAccountId is passed as a single string and the rows come back as a DataTable;
            // the Boolean is the business logic's success flag.
            return TournamentEnrollmentsBusinessLogic.GetEnrolledAccounts(TournamentId, ListAccountId, out Enrollments);
        }
        #endregion
    }
}
