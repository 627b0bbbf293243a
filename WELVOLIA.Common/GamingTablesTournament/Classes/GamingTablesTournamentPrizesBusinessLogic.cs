/*
 * Pays out or reverses gaming-table tournament prizes, reads and rewrites a tournament's ranking,
 * and works out the cash redeem breakdown for a prize amount. Payment and undo are one unit of
 * work on DB_Trx.SqlTransaction: the cashier movement, then the prize update, the tournament
 * movement and the voucher. The transaction is rolled back at the first failure and committed only
 * when every step succeeds. SaveRanking also ends that transaction itself, while ReadPrize,
 * GetRankingTournament and UpdateTournamentPrize leave it open for the caller. Apart from
 * UpdateTournamentPrize, methods log exceptions and return false instead of rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.Common.GamingTablesTournament.Entities;
using Bralavia.Constants.Legacy;
using Bralavia.Constants.Legacy.GamingTablesTournament;
using Bralavia.Taxes.Application.Controllers;
using Bralavia.Taxes.Application.Controllers.Interfaces;
using Bralavia.Taxes.Application.BusinessLayer.Split.Dtos;
using Bralavia.Enums;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Database;
using Bralavia.Logger;

using WELVOLIA.Common.VoucherBusinessLogic.Factories;
using Bralavia.Vouchers.Application.GamingTablesTournament.Classes;
using Bralavia.Vouchers.Application.Common.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using VoucherEnums = Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;

namespace WELVOLIA.Common.GamingTablesTournament.Classes
{
    public class GamingTablesTournamentPrizesBusinessLogic : GamingTablesTournamentsBusinessLogicBase
    {
        #region Constants

        /// <summary>
        /// Column positions in the ranking DataTable given to SaveRanking, which reads the rank,
        /// account id and prize percentage by position, so the table's column order must match
        /// these indexes.
        /// </summary>
        private const int GRID_COLUMN_INDEX_TOURNAMENT_ID = 0;
        private const int GRID_COLUMN_INDEX_RANK = 1;
        private const int GRID_COLUMN_INDEX_WINNER_NAME = 2;
        private const int GRID_COLUMN_INDEX_ACCOUNT_ID = 3;
        private const int GRID_COLUMN_INDEX_PRIZE_PERCENTAGE = 4;
        private const int GRID_COLUMN_INDEX_STATUS = 5;
        private const int GRID_FIRST_ROW = 0;
        /// <summary>
        /// Marker value -1, used for a ranking row with no selected account, for a prize with no
        /// operation id, and for an input with no operation to undo.
        /// </summary>
        private const short DEFAULT_ACCOUNT = -1;

        #endregion

        #region Public Methods

        /// <summary>
        /// Read prize
        /// </summary>
        /// <param name="Prize"></param>
        /// <returns></returns>
        public Boolean ReadPrize(eGamingTablesTournamentPrize Prize)
        {
            try
            {
                // Fills the passed prize within the shared transaction and neither commits nor
                // rolls back, so the transaction state stays with the caller.
                if (!PrizesDAO.ReadPrize(Prize, DB_Trx.SqlTransaction))
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // A DAO failure and an exception both end as false; the exception goes only to the
                // log.
                Log.Exception(ex);
            }

            return false;
        } 

        /// <summary>
        /// Update Tournament Prize
        /// </summary>
        /// <param name="Prize"></param>
        /// <param name="SqlTrx"></param>
        /// <returns></returns>
        public Boolean UpdateTournamentPrize(eGamingTablesTournamentPrize Prize, SqlTransaction SqlTrx)
        {
            // There is no try/catch here, so exceptions propagate; inside PayTournamentPrize or
            // UndoPayTournamentPrize they reach those methods' catch blocks, which roll back.
            return PrizesDAO.UpdateTournamentPrize(Prize, SqlTrx);
        }

        /// <summary>
        /// Tournament prize payment
        /// </summary>
        /// <param name="Prize"></param>
        /// <param name="InputParams"></param>
        /// <param name="OutputParams"></param>
        /// <returns></returns>
        public Boolean PayTournamentPrize(eGamingTablesTournamentPrize Prize, eGamingTablesTournamentPrizePaymentInputParameters InputParams, eGamingTablesTournamentPrizePaymentOutputParameters OutputParams)
        {
            try
            {
                // Output is reset to OK so a reused output object does not carry an earlier error.
                // ErrorCode is set to ERROR only when the cashier-movement step fails, so the
                // Boolean result is the outcome to test.
                OutputParams.ErrorMessage = String.Empty;
                OutputParams.ErrorCode = GAMING_TABLES_TOURNAMENT_PRIZE_PAYMENT_ERROR_CODE.OK;

                var CashierMovementsOutputParams = new eGamingTablesTournamentCashierMovementOutputParameters();

                // Insert Movement
                var CashierMovementsInputParams = new eGamingTablesTournamentCashierMovementInputParameters
                {
                    ExchangeResult = InputParams.ExchangeResult,
                    CardData = InputParams.Card,
                    CashierSession = InputParams.CashierSession,
                    PaymentOrder = InputParams.PaymentOrder
                };

                // First step: the cashier movement pays the prize through the account balance,
                // using the exchange result, card, session and payment order. The operation id it
                // returns links every later record.
                if (!TournamentBusinessLogicManager.CashierMovementsBusinessLogic.PayPrizeWithAccountBalance(CashierMovementsInputParams, out CashierMovementsOutputParams, DB_Trx.SqlTransaction))
                {
                    OutputParams.ErrorMessage = CashierMovementsOutputParams.ErrorMessage;
                    OutputParams.ErrorCode = GAMING_TABLES_TOURNAMENT_PRIZE_PAYMENT_ERROR_CODE.ERROR;
                    // ERROR
                    DB_Trx.SqlTransaction.Rollback();

                    return false;
                }

                // Written back to InputParams because GenerateVoucherTournamentPrizePayment reads
                // the operation id from there, not from the prize.
                InputParams.OperationId = CashierMovementsOutputParams.OperationId;

                // Update Prize
                Prize.OperationId = CashierMovementsOutputParams.OperationId;
                // The prize is marked PAID with the new operation id, which UndoPayTournamentPrize
                // later takes from Prize.OperationId as the operation to reverse.
                Prize.PaymentDate = WGDB.Now;
                Prize.Status = GAMING_TABLES_TOURNAMENT_PRIZE_STATUS.PAID;

                if (!UpdateTournamentPrize(Prize, DB_Trx.SqlTransaction))
                {
                    DB_Trx.SqlTransaction.Rollback();

                    return false;
                }

                // Logs the payout as a tournament movement that only subtracts, tied to the same
                // operation id. For example, a prize of 250.00 gives AddAmount 0 and SubAmount
                // 250.00.
                eGamingTablesTournamentMovement Movement = new eGamingTablesTournamentMovement();
                Movement.TournamentId = Prize.TournamentId;
                Movement.AccountId = Prize.AccountId;
                Movement.Type = GAMING_TABLES_TOURNAMENT_MOVEMENT.PAYMENT_PRIZE;
                Movement.AddAmount = decimal.Zero;
                Movement.SubAmount = Prize.Amount;
                Movement.Date = WGDB.Now;
                Movement.OperationId = Prize.OperationId;
                Movement.UndoStatus = null;

                string sqlError;

                // On failure the SQL error text is passed back in OutputParams, and ErrorCode
                // keeps the OK set at the start.
                if (!MovementsDAO.InsertMovement(Movement, DB_Trx.SqlTransaction, out sqlError))
                {
                    DB_Trx.SqlTransaction.Rollback();
                    OutputParams.ErrorMessage = sqlError;

                    return false;
                }

                // Generate voucher
                if (!GenerateVoucherTournamentPrizePayment(InputParams, OutputParams, false, VoucherEnums.PrintMode.Preview, DB_Trx.SqlTransaction))
                {
                    // A voucher failure undoes the whole payment, including the cashier movement
                    // and the prize update, because all of them ran on this one transaction. The
                    // voucher is built in Preview mode.
                    DB_Trx.SqlTransaction.Rollback();

                    return false;
                }

                // Reached only after all four steps succeed. After Commit, this SqlTransaction
                // cannot be committed or rolled back again.
                DB_Trx.SqlTransaction.Commit();

                // GOOD
                return true;
            }
            catch (Exception ex)
            {
                // Covers exceptions from any step, including UpdateTournamentPrize, which does not
                // catch its own.
                DB_Trx.SqlTransaction.Rollback();
                Log.Exception(ex);
            }

            return false;
        } // PayTournamentPrize

        /// <summary>
        /// Tournament prize payment undo
        /// </summary>
        /// <param name="Prize"></param>
        /// <param name="InputParams"></param>
        /// <param name="OutputParams"></param>
        /// <returns></returns>
        public Boolean UndoPayTournamentPrize(eGamingTablesTournamentPrize Prize, eGamingTablesTournamentPrizePaymentInputParameters InputParams, eGamingTablesTournamentPrizePaymentOutputParameters OutputParams)
        {
            try
            {
                OutputParams.ErrorMessage = String.Empty;
                OutputParams.ErrorCode = GAMING_TABLES_TOURNAMENT_PRIZE_PAYMENT_ERROR_CODE.OK;

                // Returns before touching the transaction when the input carries -1, so nothing is
                // rolled back or committed. The guard checks InputParams.OperationId, but the
                // operation actually reversed is read from Prize.OperationId below and overwrites
                // the input value.
                if (InputParams.OperationId == DEFAULT_ACCOUNT)
                {
                    OutputParams.ErrorMessage = Resource.String("STR_TOURNAMENT_ERROR_OPERATION_NOT_FOUND");
                    OutputParams.ErrorCode = GAMING_TABLES_TOURNAMENT_PRIZE_PAYMENT_ERROR_CODE.ERROR;

                    return false;
                }

                long OperationIdToUndo = Prize.OperationId;

                InputParams.OperationId = OperationIdToUndo;

                // Undo movement
                var CashierMovementsInputParams = new eGamingTablesTournamentCashierMovementInputParameters
                {
                    ExchangeResult = InputParams.ExchangeResult,
                    CardData = InputParams.Card,
                    CashierSession = InputParams.CashierSession,
                    PaymentOrder = InputParams.PaymentOrder
                };

                eGamingTablesTournamentCashierMovementOutputParameters CashierMovementsOutputParams;

                // Reverses the cashier movement of the paid operation. The reversal is recorded as
                // a new operation whose id comes back as CashierMovementsOutputParams.OperationId.
                if (!TournamentBusinessLogicManager.CashierMovementsBusinessLogic.UndoPayPrizeWithAccountBalance(CashierMovementsInputParams, OperationIdToUndo, out CashierMovementsOutputParams, DB_Trx.SqlTransaction))
                {
                    OutputParams.ErrorMessage = CashierMovementsOutputParams.ErrorMessage;
                    OutputParams.ErrorCode = GAMING_TABLES_TOURNAMENT_PRIZE_PAYMENT_ERROR_CODE.ERROR;
                    
                    DB_Trx.SqlTransaction.Rollback();

                    return false;
                }

                long UndoOperationId = CashierMovementsOutputParams.OperationId;

                // Reset Prize
                Prize.PaymentDate = null;
                // Resets the prize to its unpaid state: PENDING_PAID, no payment date and
                // operation id -1.
                Prize.OperationId = DEFAULT_ACCOUNT;
                Prize.Status = GAMING_TABLES_TOURNAMENT_PRIZE_STATUS.PENDING_PAID;

                if (!UpdateTournamentPrize(Prize, DB_Trx.SqlTransaction))
                {
                    DB_Trx.SqlTransaction.Rollback();

                    return false;
                }

                Currency FinalBalance;

                // Undo tournament movements
                if (!TournamentBusinessLogicManager.MovementsBusinessLogic.UndoTournamentMovements(OperationIdToUndo, Prize.AccountId, UndoOperationId, true, GAMING_TABLES_TOURNAMENT_MOVEMENT.PAYMENT_PRIZE, DB_Trx.SqlTransaction, out FinalBalance))
                {
                    // UndoTournamentMovements receives the paid operation id, the account, the new
                    // undo operation id and the PAYMENT_PRIZE type, so the reversal movements link
                    // to both operations. A failure rolls back the cashier undo and the prize
                    // reset as well.
                    DB_Trx.SqlTransaction.Rollback();

                    return false;
                }

                // Generate voucher
                InputParams.OperationId = UndoOperationId;
                // For the undo voucher the roles swap: OperationId now holds the undo operation
                // and UndoOperationId the reversed payment. This matches the order in which
                // VoucherBuilderUndoOperationFactory.Create receives them.
                InputParams.UndoOperationId = OperationIdToUndo;
               
                // IsUndo = true selects the undo-voucher branch.
                if (!GenerateVoucherTournamentPrizePayment(InputParams, OutputParams, true, VoucherEnums.PrintMode.Preview, DB_Trx.SqlTransaction))
                {
                    DB_Trx.SqlTransaction.Rollback();

                    return false;
                }

                // Reached only after the cashier undo, prize reset, movement undo and voucher all
                // succeed.
                DB_Trx.SqlTransaction.Commit();

                // GOOD
                return true;
            }
            catch (Exception ex)
            {
                // Rolls back whatever steps ran before an exception.
                DB_Trx.SqlTransaction.Rollback();
                Log.Exception(ex);
            }

            return false;
        } // UndoPayTournamentPrize

        /// <summary>
        /// Get Ranking Tournament
        /// </summary>
        /// <param name="TournamentId"></param>
        /// <param name="Ranking"></param>
        /// <returns></returns>
        public Boolean GetRankingTournament(Int64 TournamentId, out DataTable Ranking)
        {
            try
            {
                // Reads the ranking within the shared transaction without ending it. When the DAO
                // returns false, Ranking keeps whatever the DAO assigned.
                if (!PrizesDAO.GetRankingTournament(TournamentId, DB_Trx.SqlTransaction, out Ranking))
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            // Reached only after an exception. The out parameter must be assigned before
            // returning, so it is set to null.
            Ranking = null;

            return false;
        } // GetRankingTournament

        /// <summary>
        /// Save Ranking
        /// </summary>
        /// <param name="Ranking"></param>
        /// <param name="TournamentId"></param>
        /// <param name="PrizeTournament"></param>
        /// <returns></returns>
        public Boolean SaveRanking(DataTable Ranking, Int64 TournamentId, Decimal PrizeTournament)
        {
            decimal PrizeAmount;

            try
            {
                // Clears the tournament's ranking rows except the paid ones, then inserts from the
                // grid. If the delete reports failure, the method returns without rolling back or
                // committing.
                if (!PrizesDAO.DeleteAllRankingExceptPaid(TournamentId, DB_Trx.SqlTransaction))
                {
                    return false;
                }

                // Rows whose account id is -1 are skipped, so only rows with a selected account
                // are saved.
                for (int iRow = 0; iRow < Ranking.Rows.Count; iRow++)
                {
                    // Save if the accound was selected
                    if ((Int64)Ranking.Rows[iRow][GRID_COLUMN_INDEX_ACCOUNT_ID] != DEFAULT_ACCOUNT)
                    {
                        // The percentage column is on a 0–100 scale. For example, a prize pool of
                        // 1,000 with 15 gives 1,000 * (15 / 100) = 150. The unboxing casts need
                        // Int64 account ids, int ranks and decimal percentages; any other type or
                        // DBNull throws InvalidCastException, which the catch turns into a
                        // rollback.
                        PrizeAmount = PrizeTournament * ((Decimal)Ranking.Rows[iRow][GRID_COLUMN_INDEX_PRIZE_PERCENTAGE] / 100);

                        if (!PrizesDAO.SaveRanking(TournamentId, (Int64)Ranking.Rows[iRow][GRID_COLUMN_INDEX_ACCOUNT_ID], (int)Ranking.Rows[iRow][GRID_COLUMN_INDEX_RANK], PrizeAmount, DB_Trx.SqlTransaction))
                        {
                            // A failed insert rolls back the delete and any rows already inserted,
                            // leaving the previous ranking in place.
                            DB_Trx.SqlTransaction.Rollback();

                            return false;
                        }
                    }
                }

                // Commits once, after every selected row is saved, so the ranking is replaced as a
                // whole or not at all.
                DB_Trx.SqlTransaction.Commit();
                return true;
            }
            catch (Exception ex)
            {
                DB_Trx.SqlTransaction.Rollback();
                Log.Exception(ex);
            }

            return false;
        } // SaveRanking

        /// <summary>
        /// Get cashdesk prize payment anchor
        /// </summary>
        /// <param name="Card"></param>
        /// <param name="PrizeAmount"></param>
        /// <param name="RedeemOrderPayment"></param>
        /// <returns></returns>
        public Boolean GetCashRedeemOrderPayment(CardData Card, Decimal PrizeAmount, out TYPE_CASH_REDEEM RedeemOrderPayment)
        {
            // Assigned up front so the out parameter holds a fresh instance even when the method
            // returns false before CalculateCashAmount or after an exception.
            RedeemOrderPayment = new TYPE_CASH_REDEEM();

            try
            {
                CashAmount _cashAmount = new CashAmount();
                TypeSplitsDto _typeSplitsDto;
                MultiPromos.PromoBalance _finalPromoBalance;
                TYPE_CASH_REDEEM _redeemEdition;

                // Split parameters are read anew on each call. If the read fails, the method
                // returns false and RedeemOrderPayment stays the empty instance.
                ISplitController _splitController = new SplitController(Log.GetLogger());

                ResponseDto<TypeSplitsDto> _response = _splitController.SplitBusinessLogic.ReadSplitParameters();

                if (!_response.Success)
                {
                    return false;
                }

                _typeSplitsDto = _response.DataOut;

                // Builds a balance from the prize alone: PrizeAmount is the first AccountBalance
                // value, and the other two values and the promo value are zero.
                MultiPromos.PromoBalance _currentPromoBalance = new MultiPromos.PromoBalance(new MultiPromos.AccountBalance(PrizeAmount, 0, 0), 0);

                TYPE_CASH_REDEEM _type_cash_redeem_edition;

                // Runs a TOTAL_REDEEM calculation over that balance and the card with an empty
                // voucher validation list. Of its outputs only RedeemOrderPayment is returned to
                // the caller.
                if (!_cashAmount.CalculateCashAmount(CASH_MODE.TOTAL_REDEEM,
                                        _typeSplitsDto,
                                        _currentPromoBalance,
                                        PrizeAmount,
                                        false,
                                        true,
                                        false,
                                        Card,
                                        out _finalPromoBalance,
                                        out RedeemOrderPayment,
                                        out _type_cash_redeem_edition,
                                        out _redeemEdition,
                                        new List<VoucherValidationNumber>(),
                                        false))
                {
                    // A false result from CalculateCashAmount leaves RedeemOrderPayment holding
                    // whatever that call assigned to it.
                    return false;
                }

                return true;

            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            return false;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Generate Voucher Tournament Prize Payment
        /// </summary>
        /// <param name="InputParams"></param>
        /// <param name="OutputParams"></param>
        /// <param name="IsUndo"></param>
        /// <param name="printMode"></param>
        /// <param name="SqlTrx"></param>
        /// <returns></returns>
        private Boolean GenerateVoucherTournamentPrizePayment(eGamingTablesTournamentPrizePaymentInputParameters InputParams,
                                                                eGamingTablesTournamentPrizePaymentOutputParameters OutputParams,
                                                                Boolean IsUndo,
                                                                VoucherEnums.PrintMode printMode,
                                                                SqlTransaction SqlTrx)
        {
            try
            {
                eGamingTablesTournament _tournament;
                // The tournament is read first. Any result other than DB_OK stops both branches
                // before a voucher is built or the output list is cleared.
                GAMING_TABLES_TOURNAMENT_OPERATION_RESULT _operationResult = TournamentsDAO.ReadTournament(InputParams.TournamentId, SqlTrx, out _tournament);

                if (_operationResult != GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.DB_OK)
                {
                    return false;
                }

                // Built from the card's account, the exchange InType and the gross amount; only
                // the payment branch uses it.
                var voucher = new GamingTablesTournamentVoucher(InputParams.Card.AccountId,
                                                                InputParams.ExchangeResult.InType,
                                                                InputParams.ExchangeResult.GrossAmount);
                // Cleared so the list holds only the vouchers from this call.
                OutputParams.VoucherList.Clear();

                if (IsUndo)
                {
                    // The factory receives the undo operation id, the print mode, the undo
                    // operation code, the reversed operation id and the original payment code.
                    // VoucherBuilder.UndoOperation returns a collection that is added in full.
                    var voucherBuilderInputForOperationUndoDto = new VoucherBuilderUndoOperationFactory()
                                                                    .Create(InputParams.OperationId,
                                                                            printMode,
                                                                            OperationCode.GAMING_TABLES_TOURNAMENT_PRIZE_PAYMENT_UNDO,
                                                                            (long)InputParams.UndoOperationId,
                                                                            OperationCode.GAMING_TABLES_TOURNAMENT_PRIZE_PAYMENT,
                                                                            SqlTrx);
                    OutputParams.VoucherList.AddRange(VoucherBuilder.UndoOperation(voucherBuilderInputForOperationUndoDto, SqlTrx));
                }
                else
                {
                    // The payment branch adds a single VoucherOfPaymentPrize voucher built for the
                    // read tournament and the card's account.
                    GamingTablesTournamentVoucherGetDto gamingTablesTournamentVoucherGetInputDto = new VoucherGamingTableTournamentFactory()
                                                                                                        .Create(InputParams.OperationId,
                                                                                                                printMode,
                                                                                                                VoucherEnums.GamingTablesTournamentVoucherType.VoucherOfPaymentPrize,
                                                                                                                _tournament,
                                                                                                                false,
                                                                                                                InputParams.Card.AccountId,
                                                                                                                SqlTrx);
                    OutputParams.VoucherList.Add(voucher.Get(gamingTablesTournamentVoucherGetInputDto, SqlTrx));
                }

                return true;

            }
            catch (Exception ex)
            {
                // An exception returns false and the caller then rolls back. Vouchers already
                // added to OutputParams.VoucherList stay in the list.
                Log.Exception(ex);
            }

            return false;
        }

        #endregion

    } // GamingTablesTournamentPrizesBusinessLogic

} // WELVOLIA.Common
