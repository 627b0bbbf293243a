/*
 * Runs gaming-table tournament operations against one shared SQL transaction, which it takes from
 * the inherited DB_Trx property. Every database access goes through DAO objects supplied by the
 * base class. Writing methods run their DAO calls in sequence, roll the transaction back on the
 * first failure or exception, and commit only at the end, so each call is all-or-nothing. Reading
 * methods leave a successful transaction open for the caller. Results come back as an
 * operation-result enum, or as a Boolean plus out parameters, and most exceptions are logged
 * rather than rethrown. Private helpers map operations to voucher types and status filters, and
 * public ones derive a status from a tournament's dates and serialise table ids to XML.
 */
using WELVOLIA.Common.GamingTablesTournament.Classes;
using WELVOLIA.Common.GamingTablesTournament.Entities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using System.Data.SqlClient;
using Bralavia.Database;
using Bralavia.Vouchers.Application.GamingTablesTournament.Classes;

namespace WELVOLIA.Common.GamingTablesTournament.Classes
{
    /// <summary>
    /// Inherits lazily created DAOs and the DB_Trx holder. DB_Trx is replaced once its transaction
    /// has been committed or rolled back, so each commit or rollback here ends the transaction that
    /// later calls will see.
    /// </summary>
    public class GamingTablesTournamentsBusinessLogic : GamingTablesTournamentsBusinessLogicBase
    {
        #region Methods

        /// <summary>
        /// Shorthand for the overload with LoadPrizesBreakdown false, so no prize breakdown is
        /// read.
        /// </summary>
        public Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION_RESULT ReadTournament(long TournamentId, out eGamingTablesTournament Tournament)
        {
            return ReadTournament(TournamentId, false, out Tournament);
        }

        /// <summary>
        /// Reads a tournament and, when LoadPrizesBreakdown is true, attaches its prize breakdown
        /// list. On success the shared transaction is neither committed nor rolled back, so later
        /// calls through DB_Trx reuse it. On an exception Tournament is set to null. On a failed
        /// DAO read it keeps whatever the DAO put in it.
        /// </summary>
        public Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION_RESULT ReadTournament(
            long TournamentId,
            bool LoadPrizesBreakdown,
            out eGamingTablesTournament Tournament)
        {
            try
            {
                // Read Tournament
                if (TournamentsDAO.ReadTournament(TournamentId, DB_Trx.SqlTransaction, out Tournament) != Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.OPERATION_OK)
                {
                    // Rolling back ends the shared transaction, so the next DB_Trx access builds a
                    // new one.
                    DB_Trx.SqlTransaction.Rollback();

                    return Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.OPERATION_ERROR;
                }

                // Read Tournament Prizes
                if (LoadPrizesBreakdown)
                {
                    List<eGamingTablesTournamentPrizeBreakdown> _prizesBreakdown;

                    if (PrizesBreakdownDAO.ReadTournamentPrizes(TournamentId, DB_Trx.SqlTransaction, out _prizesBreakdown) != Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.OPERATION_OK)
                    {
                        return Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.OPERATION_ERROR;
                    }

                    // Replaces any list already on the entity with the one just read.
                    Tournament.PrizesBreakdown = _prizesBreakdown;
                }

                return Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.OPERATION_OK;
            }
            catch (Exception _ex)
            {
                DB_Trx.SqlTransaction.Rollback();

                Bralavia.Logger.Log.Exception(_ex);
            }

            Tournament = null;

            return Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.OPERATION_ERROR;
        }

        /// <summary>
        /// Writes the tournament row and then its prize breakdown in one transaction. A failure at
        /// either step rolls back both, so the row is never committed without its prizes.
        /// </summary>
        public Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION_RESULT UpdateTournament(WELVOLIA.Common.GamingTablesTournament.Entities.eGamingTablesTournament Tournament)
        {
            try
            {
                // Update Tournament
                if (TournamentsDAO.UpdateTournament(Tournament, DB_Trx.SqlTransaction) != Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.OPERATION_OK)
                {
                    DB_Trx.SqlTransaction.Rollback();

                    return Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.OPERATION_ERROR;
                }

                // Update Prizes
                if (PrizesBreakdownDAO.UpdateTournamentPrizes(Tournament.TournamentId, Tournament.PrizesBreakdown, DB_Trx.SqlTransaction) != Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.OPERATION_OK)
                {
                    DB_Trx.SqlTransaction.Rollback();

                    return Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.OPERATION_ERROR;
                }

                // Commits the shared transaction, so a caller that wraps this call cannot add
                // more work to the same transaction afterwards.
                DB_Trx.SqlTransaction.Commit();

                return Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.OPERATION_OK;
            }
            catch (Exception _ex)
            {
                // Also covers exceptions thrown by Commit itself; the error is logged and
                // OPERATION_ERROR is returned instead of being thrown.
                DB_Trx.SqlTransaction.Rollback();

                Bralavia.Logger.Log.Exception(_ex);
            }

            return Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.OPERATION_ERROR;
        }

        /// <summary>
        /// Inserts a new tournament and its prize breakdown as one unit, committing only when both
        /// inserts succeed. A null PrizesBreakdown makes the loop below throw; the exception is
        /// caught, the insert is rolled back and OPERATION_ERROR is returned.
        /// </summary>
        public Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION_RESULT InsertTournament(WELVOLIA.Common.GamingTablesTournament.Entities.eGamingTablesTournament Tournament)
        {
            try
            {
                // Insert Tournament
                if (TournamentsDAO.InsertTournament(Tournament, DB_Trx.SqlTransaction) != Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.OPERATION_OK)
                {
                    DB_Trx.SqlTransaction.Rollback();

                    return Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.OPERATION_ERROR;
                }

                // Stamps every prize with Tournament.TournamentId as it stands after
                // TournamentsDAO.InsertTournament, so the prize rows point at the row just
                // written. This must stay between the two inserts.
                foreach (eGamingTablesTournamentPrizeBreakdown _prize in Tournament.PrizesBreakdown)
                {
                    _prize.TournamentId = Tournament.TournamentId;
                }

                // Insert Prizes
                if (PrizesBreakdownDAO.InsertTournamentPrizes(Tournament.PrizesBreakdown, DB_Trx.SqlTransaction) != Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.OPERATION_OK)
                {
                    DB_Trx.SqlTransaction.Rollback();

                    return Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.OPERATION_ERROR;
                }

                DB_Trx.SqlTransaction.Commit();

                return Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.OPERATION_OK;
            }
            catch (Exception _ex)
            {
                DB_Trx.SqlTransaction.Rollback();

                Bralavia.Logger.Log.Exception(_ex);
            }

            return Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.OPERATION_ERROR;
        }

        /// <summary>
        /// Saves a manual status change and records it twice: as an alarm attributed to UserId and
        /// UserName, and as tournament movements for Operation. The steps run in order inside one
        /// transaction: update, alarm, movement id, movements. Any failing step rolls back and
        /// returns false. MessageError holds text only when the failing step or the
        /// unsupported-status branch sets it.
        /// </summary>
        public Boolean UpdateStatus(WELVOLIA.Common.GamingTablesTournament.Entities.eGamingTablesTournament Tournament, Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION Operation, Int64 UserId, String UserName, out String MessageError)
        {
            MessageError = string.Empty;

            try
            {
                Bralavia.Constants.Legacy.AlarmCode _alarm_code = Bralavia.Constants.Legacy.AlarmCode.None;

                // Update Tournament
                if (TournamentsDAO.UpdateTournament(Tournament, DB_Trx.SqlTransaction) != Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.OPERATION_OK
                    || PrizesBreakdownDAO.UpdateTournamentPrizes(Tournament.TournamentId, Tournament.PrizesBreakdown, DB_Trx.SqlTransaction) != Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.OPERATION_OK)
                {
                    DB_Trx.SqlTransaction.Rollback();

                    return false;
                }

                // Set alarm code
                switch (Tournament.Status)
                {
                    case Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_STATUS.TOURNAMENT_STATUS_MANUAL_ACTIVE:
                    case Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_STATUS.TOURNAMENT_STATUS_STARTED:
                        _alarm_code = Bralavia.Constants.Legacy.AlarmCode.User_Tournament_Started_Manually;
                        break;

                    case Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_STATUS.TOURNAMENT_STATUS_FINISHED:
                        _alarm_code = Bralavia.Constants.Legacy.AlarmCode.User_Tournament_Finished_Manually;
                        break;

                    default:
                        // This case must never happen
                        // Status can only be updated to MANUAL_ACTIVE, STARTED or FINISHED
                        MessageError = Resource.String("STR_TOURNAMENT_ERROR_UPDATE_NOT_SUPPORTED");
                        // Rolling back here also undoes the tournament and prize updates written
                        // above.
                        DB_Trx.SqlTransaction.Rollback();
                        return false;
                }

                // Insert alarm
                if (!Bralavia.Database.Alarm.Register(
                    Bralavia.Constants.Legacy.AlarmSourceCode.User,
                    UserId,
                    UserName,
                    (uint)_alarm_code,
                    Resource.String("STR_TOURNAMENT_ALARM_DESC_MANUALLY_STARTED", new object[] { Tournament.Name }),
                    Bralavia.Constants.Legacy.AlarmSeverity.Info,
                    DateTime.MinValue,
                    DB_Trx.SqlTransaction))
                {
                    DB_Trx.SqlTransaction.Rollback();

                    return false;
                }

                // Create Movement
                Int64 _operation_id = 0;
                if (!TournamentsDAO.NextGamingTablesTournamentsMovementsId(DB_Trx.SqlTransaction, out _operation_id, out MessageError))
                {
                    DB_Trx.SqlTransaction.Rollback();

                    return false;
                }

                // Builds the movements for Operation with the id drawn above and WGDB.Now. It
                // receives the shared transaction, so its writes commit or roll back together with
                // the status change.
                if (!TournamentBusinessLogicManager.MovementsBusinessLogic.CreateTournamentMovementsForOperation(
                    Operation,
                    Tournament,
                    null,
                    _operation_id,
                    Bralavia.Database.WGDB.Now,
                    null,
                    out MessageError,
                    DB_Trx.SqlTransaction))
                {
                    DB_Trx.SqlTransaction.Rollback();

                    return false;
                }

                DB_Trx.SqlTransaction.Commit();

                return true;
            }
            catch (Exception _ex)
            {
                DB_Trx.SqlTransaction.Rollback();

                Bralavia.Logger.Log.Exception(_ex);
            }

            return false;
        }

        /// <summary>
        /// Lists tournaments for Operation, filtered to the statuses that operation allows. An
        /// operation without a status mapping makes GetStatusToFilterFromOperation throw
        /// ArgumentException, which is not caught here and reaches the caller.
        /// </summary>
        public Boolean GetTournamentList(
            Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION Operation,
            CardData Card,
            Int32 UndoableMinutes,
            out List<GamingTablesTournamentInfoForDisplay> ListForDisplay)
        {
            List<Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_STATUS> _status_to_show;

            _status_to_show = this.GetStatusToFilterFromOperation(Operation);

            return TournamentsDAO.GetTournamentList(
                Operation,
                Card,
                _status_to_show,
                UndoableMinutes,
                DB_Trx.SqlTransaction,
                out ListForDisplay);
        }

        /// <summary>
        /// Passes its arguments straight to the DAO on the shared transaction; the filtering by
        /// status and by undo expiration happens there.
        /// </summary>
        public Boolean GetTournamentPrizeList(
            List<Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_PRIZE_STATUS> StatusToShow,
            Int64 TournamentId,
            Boolean ConsiderPaymentUndoExpirationMinutes,
            out List<eGamingTablesTournamentPrizeForDisplay> ListForDisplay)
        {
            return TournamentsDAO.GetTournamentPrizeList(StatusToShow, TournamentId, ConsiderPaymentUndoExpirationMinutes, DB_Trx.SqlTransaction, out ListForDisplay);
        }

        public Boolean GetTournamentPrizeList(
            List<Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_PRIZE_STATUS> StatusToShow,
            Boolean ConsiderPaymentUndoExpirationMinutes,
            out List<eGamingTablesTournamentPrizeForDisplay> ListForDisplay)
        {
            // Passes -1 in place of a tournament id; the DAO decides how that value shapes the
            // query.
            return TournamentsDAO.GetTournamentPrizeList(StatusToShow, -1, ConsiderPaymentUndoExpirationMinutes, DB_Trx.SqlTransaction, out ListForDisplay);
        }

        /// <summary>
        /// Prepares a voucher for the player's account carrying the tournament's refund amount. It
        /// also reports the voucher type for Operation and whether the payment is free, which holds
        /// only for ROBO payments. On an exception VoucherTournament is null and false is returned.
        /// VoucherType may by then already hold the type chosen before the failure.
        /// </summary>
        public Boolean GenerateVoucher(
            Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION Operation,
            eGamingTablesTournament TournamentInfo,
            GamingTablesTournamentPlayer TournamentPlayer,
            Int64 OperationId,
            Bralavia.Enums.CurrencyExchangeType PaymentType,
            SqlTransaction SqlTrx,
            out GamingTablesTournamentVoucher VoucherTournament,
            out WELVOLIA.Common.GamingTablesTournament.Enums.GAMING_TABLES_TOURNAMENT_VOUCHER_TYPE VoucherType,
            out Boolean Free)
        {
            Free = false;
            VoucherType = WELVOLIA.Common.GamingTablesTournament.Enums.GAMING_TABLES_TOURNAMENT_VOUCHER_TYPE.NONE;

            try
            {
                VoucherType = GetVoucherTypeToGenerate(Operation);

                VoucherTournament = new GamingTablesTournamentVoucher(TournamentPlayer.AccountId, PaymentType, null);
                VoucherTournament.RefundAmount = TournamentInfo.RefundAmount;


                if (PaymentType == Bralavia.Enums.CurrencyExchangeType.ROBO)
                {
                    Free = true;
                }


                return true;
            }
            catch (Exception _ex)
            {
                Bralavia.Logger.Log.Exception(_ex);
            }

            VoucherTournament = null;
            return false;
        }

        /// <summary>
        /// Returns the first enrollment whose AccountId matches the player, or null when none
        /// matches, as List.Find does. A null Enrollments list throws, and nothing here catches it.
        /// </summary>
        public eGamingTablesTournamentEnrollament GetPlayerEnrollmentInfo(WELVOLIA.Common.GamingTablesTournament.Entities.eGamingTablesTournament TournamentInfo, GamingTablesTournamentPlayer TournamentPlayer)
        {
            return TournamentInfo.Enrollments.Find(x => x.AccountId == TournamentPlayer.AccountId);
        }

        /// <summary>
        /// Same lookup, run on the shared DB_Trx transaction instead of one supplied by the caller.
        /// </summary>
        public Boolean GetPaymentType(Int64 OperationId, Int64 Low, Int64 High, out Bralavia.Enums.CurrencyExchangeType PaymentType)
        {
            return GetPaymentType(OperationId, Low, High, DB_Trx.SqlTransaction, out PaymentType);
        }

        /// <summary>
        /// Reads the cashier movement behind an operation, passing Low and High through to the DAO,
        /// and maps it to a payment type. Plain chip sales give CURRENCY. Dealer copies, total
        /// exchanges and gaming table inputs give CASINO_CHIP_COLOR. TITO ticket devolutions give
        /// CARD, and direct cash-ins give ROBO. Returns false when the DAO fails or the movement is
        /// not listed, leaving PaymentType at CURRENCY.
        /// </summary>
        public Boolean GetPaymentType(Int64 OperationId, Int64 Low, Int64 High, SqlTransaction SqlTrx, out Bralavia.Enums.CurrencyExchangeType PaymentType)
        {
            PaymentType = Bralavia.Enums.CurrencyExchangeType.CURRENCY;

            Bralavia.Enums.CASHIER_MOVEMENT _cashier_movement;
            if (!TournamentsDAO.GetPaymentType(OperationId, Low, High, SqlTrx, out _cashier_movement))
            {
                return false;
            }

            switch (_cashier_movement)
            {
                case Bralavia.Enums.CASHIER_MOVEMENT.CHIPS_SALE:
                case Bralavia.Enums.CASHIER_MOVEMENT.CHIPS_SALE_WITH_CASH_IN:
                    PaymentType = Bralavia.Enums.CurrencyExchangeType.CURRENCY;
                    return true;

                case Bralavia.Enums.CASHIER_MOVEMENT.CHIPS_SALE_DEALER_COPY:
                case Bralavia.Enums.CASHIER_MOVEMENT.CHIPS_SALE_TOTAL_EXCHANGE:
                case Bralavia.Enums.CASHIER_MOVEMENT.CHIPS_SALE_TOTAL_EXCHANGE_WITH_CASH_IN:
                case Bralavia.Enums.CASHIER_MOVEMENT.GAMING_TABLE_IN:
                case Bralavia.Enums.CASHIER_MOVEMENT.GAMING_TABLE_IN_DEALER_COPY:
                case Bralavia.Enums.CASHIER_MOVEMENT.GAMING_TABLE_IN_TOTAL_EXCHANGE:
                    PaymentType = Bralavia.Enums.CurrencyExchangeType.CASINO_CHIP_COLOR;
                    return true;

                case Bralavia.Enums.CASHIER_MOVEMENT.CHIPS_SALE_DEVOLUTION_FOR_TITO_TICKET:
                case Bralavia.Enums.CASHIER_MOVEMENT.GAMING_TABLE_IN_DEVOLUTION_FOR_TITO_TICKET:
                    PaymentType = Bralavia.Enums.CurrencyExchangeType.CARD;
                    return true;

                case Bralavia.Enums.CASHIER_MOVEMENT.CHIPS_SALE_DIRECT_CASHIN:
                case Bralavia.Enums.CASHIER_MOVEMENT.GAMING_TABLE_IN_DIRECT_CASHIN:
                    PaymentType = Bralavia.Enums.CurrencyExchangeType.ROBO;
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Derives the status a tournament should have at the current database time from its four
        /// dates. The checks run in sequence and each match overwrites the previous one, so later
        /// checks win. If none match, NewStatus stays SCHEDULED.
        /// </summary>
        public Boolean GetNextStatus(
            DateTime InscriptionStart,
            DateTime InscriptionEnd,
            DateTime EventStart,
            DateTime EventEnd,
            out Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_STATUS NewStatus)
        {
            NewStatus = Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_STATUS.TOURNAMENT_STATUS_SCHEDULED;

            try
            {
                DateTime _current_date_time = Bralavia.Database.WGDB.Now;

                if (_current_date_time < InscriptionStart)
                {
                    NewStatus = Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_STATUS.TOURNAMENT_STATUS_PLANNED;
                }

                if (_current_date_time >= InscriptionStart && _current_date_time < InscriptionEnd)
                {
                    NewStatus = Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_STATUS.TOURNAMENT_STATUS_ACTIVE;
                }

                if (_current_date_time >= InscriptionEnd && _current_date_time < EventStart)
                {
                    NewStatus = Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_STATUS.TOURNAMENT_STATUS_SCHEDULED;
                }

                if (_current_date_time >= EventStart && _current_date_time < EventEnd)
                {
                    NewStatus = Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_STATUS.TOURNAMENT_STATUS_STARTED;
                }

                // These two checks apply only when inscriptions close after the event starts.
                // Example: inscription runs 10:00 to 12:00 and the event 11:00 to 14:00. At 11:30
                // the ACTIVE check matches, then STARTED, and the next check turns the result into
                // MANUAL_ACTIVE. At 12:30 this check gives STARTED.
                if (InscriptionEnd > EventStart && (_current_date_time >= InscriptionEnd && _current_date_time < EventEnd))
                {
                    NewStatus = Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_STATUS.TOURNAMENT_STATUS_STARTED;
                }

                if (InscriptionEnd > EventStart && (_current_date_time >= EventStart && _current_date_time < InscriptionEnd))
                {
                    NewStatus = Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_STATUS.TOURNAMENT_STATUS_MANUAL_ACTIVE;
                }

                // Checked last, so a time at or past EventEnd always ends as FINISHED, whatever
                // matched before.
                if (_current_date_time >= EventEnd)
                {
                    NewStatus = Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_STATUS.TOURNAMENT_STATUS_FINISHED;
                }

                return true;
            }
            catch (Exception _ex)
            {
                Bralavia.Logger.Log.Exception(_ex);
            }

            return false;
        }

        /// <summary>
        /// Serialises the table ids as a GAMING_TABLES root with one TABLE element per entry, each
        /// carrying the table's Id in an ID attribute. For example, ids 3 and 7 yield two TABLE
        /// children with ID values "3" and "7". A null or empty list gives an empty GAMING_TABLES
        /// element.
        /// </summary>
        public String ToXml(List<eGamingTablesTournamentGameTableInfo> GamingTablesList)
        {
            // Table
            XmlDocument _table_xml = new XmlDocument();
            XmlNode _table = _table_xml.CreateElement("GAMING_TABLES");

            if (GamingTablesList != null)
            {
                foreach (eGamingTablesTournamentGameTableInfo _gaming_table in GamingTablesList)
                {
                    XmlNode _table_node;
                    XmlAttribute _table_id;

                    _table_node = _table_xml.CreateElement("TABLE");
                    _table_id = _table_node.OwnerDocument.CreateAttribute("ID");
                    _table_id.Value = _gaming_table.Id.ToString();
                    _table_node.Attributes.Append(_table_id);

                    _table.AppendChild(_table_node);
                }
            }

            // XmlDocument accepts a single root element; it is added here once all TABLE children
            // are in place.
            _table_xml.AppendChild(_table);

            return _table_xml.OuterXml;
        }

        #endregion Methods

        #region Private Methods

        /// <summary>
        /// Maps REBUY and UNENROLL to their own voucher types; ENROLL and every other operation
        /// fall back to ENROLL.
        /// </summary>
        private WELVOLIA.Common.GamingTablesTournament.Enums.GAMING_TABLES_TOURNAMENT_VOUCHER_TYPE GetVoucherTypeToGenerate(Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION Operation)
        {
            WELVOLIA.Common.GamingTablesTournament.Enums.GAMING_TABLES_TOURNAMENT_VOUCHER_TYPE _voucher_type = WELVOLIA.Common.GamingTablesTournament.Enums.GAMING_TABLES_TOURNAMENT_VOUCHER_TYPE.ENROLL;

            switch (Operation)
            {
                case Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION.REBUY:
                    _voucher_type = WELVOLIA.Common.GamingTablesTournament.Enums.GAMING_TABLES_TOURNAMENT_VOUCHER_TYPE.REBUY;
                    break;

                case Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION.UNENROLL:
                    _voucher_type = WELVOLIA.Common.GamingTablesTournament.Enums.GAMING_TABLES_TOURNAMENT_VOUCHER_TYPE.UNENROLL;
                    break;

                case Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION.ENROLL:
                default:
                    _voucher_type = WELVOLIA.Common.GamingTablesTournament.Enums.GAMING_TABLES_TOURNAMENT_VOUCHER_TYPE.ENROLL;
                    break;
            }

            return _voucher_type;
        }

        /// <summary>
        /// Returns a new list of the statuses a tournament must be in to be offered for Operation.
        /// For example, ENROLL and CREDIT_CANCEL allow ACTIVE, MANUAL_ACTIVE and STARTED, while
        /// CLOSE allows STARTED, FINISHED and MANUAL_ACTIVE.
        /// </summary>
        private List<Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_STATUS> GetStatusToFilterFromOperation(Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION Operation)
        {
            List<Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_STATUS> _status_to_show;
            _status_to_show = new List<Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_STATUS>();

            switch (Operation)
            {
                case Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION.ENROLL:
                case Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION.CREDIT_CANCEL:
                    _status_to_show.Add(Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_STATUS.TOURNAMENT_STATUS_ACTIVE);
                    _status_to_show.Add(Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_STATUS.TOURNAMENT_STATUS_MANUAL_ACTIVE);
                    _status_to_show.Add(Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_STATUS.TOURNAMENT_STATUS_STARTED);
                    break;

                case Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION.UNENROLL:
                    _status_to_show.Add(Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_STATUS.TOURNAMENT_STATUS_ACTIVE);
                    _status_to_show.Add(Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_STATUS.TOURNAMENT_STATUS_MANUAL_ACTIVE);
                    _status_to_show.Add(Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_STATUS.TOURNAMENT_STATUS_SCHEDULED);
                    break;

                case Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION.REBUY:
                case Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION.MANUAL_PRIZES_PAYMENT:
                    _status_to_show.Add(Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_STATUS.TOURNAMENT_STATUS_STARTED);
                    _status_to_show.Add(Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_STATUS.TOURNAMENT_STATUS_MANUAL_ACTIVE);
                    break;

                case Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION.CLOSE:
                    _status_to_show.Add(Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_STATUS.TOURNAMENT_STATUS_STARTED);
                    _status_to_show.Add(Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_STATUS.TOURNAMENT_STATUS_FINISHED);
                    _status_to_show.Add(Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_STATUS.TOURNAMENT_STATUS_MANUAL_ACTIVE);
                    break;

                case Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION.EDIT:
                    _status_to_show.Add(Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_STATUS.TOURNAMENT_STATUS_ACTIVE);
                    _status_to_show.Add(Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_STATUS.TOURNAMENT_STATUS_SCHEDULED);
                    break;

                case Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION.UPDATE_STATUS_MANUALLY:
                    _status_to_show.Add(Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_STATUS.TOURNAMENT_STATUS_STARTED);
                    _status_to_show.Add(Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_STATUS.TOURNAMENT_STATUS_MANUAL_ACTIVE);
                    break;

                default:
                    // Operations without a mapping are rejected rather than given an empty filter;
                    // GetTournamentList lets this exception propagate.
                    throw new ArgumentException("GetStatusToFilterFromOperation: Invalid Operation.Type : '" + Operation.ToString() + "'.");
            }
            return _status_to_show;
        }

        #endregion Private Methods
    }
}
