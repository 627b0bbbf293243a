/*
 * Pays a gaming-table tournament prize into a player's account and, for cash or check exchanges,
 * redeems it straight back out. It can also reverse such a payment. All work runs inside the
 * caller's SqlTransaction, and none of these methods commits or rolls back.
 * PayPrizeWithAccountBalance first calls RechargeAccountForPrizePayment, which reads the balance,
 * inserts an operation, writes one account movement and one cashier movement, optionally stores
 * bank transaction data, and credits the balance. For CASH or CHECK it then calls
 * RedeemAccountForPrizePayment, which redeems the same gross amount under the operation id the
 * recharge created. A shared output object carries OperationId, ErrorMessage and vouchers between
 * the steps, and each step can overwrite them.
 */
using Newtonsoft.Json;
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Collections;
using Bralavia.Operations.Application.Controllers.Interfaces;
using Bralavia.Enums;
using Bralavia.Vouchers.Application.Common.VoucherBusinessLogic;
using Bralavia.Operations.Application.BusinessLayer.Operations;
using Bralavia.Operations.Application.BusinessLayer.Operations.Dtos;
using Bralavia.Domain.BusinessLayer.Dtos;
using WELVOLIA.Common.OperationsBusiness;
using Bralavia.Logger;

namespace WELVOLIA.Common.GamingTablesTournament.Classes
{
    using Constants = Bralavia.Constants;

    /// <summary>
    /// Prize cashier logic built on the tournaments base class; one instance holds a single
    /// operations controller for all its calls.
    /// </summary>
    public class GamingTablesTournamentCashierMovementsBusinessLogic : GamingTablesTournamentsBusinessLogicBase
    {
        /// <summary>
        /// Created with a logger when the instance is constructed; used to insert the recharge
        /// operation and, for CARD exchanges, to set that operation's balance.
        /// </summary>
        private IOperationsController operationsController = InsertOperationFactory.GetOperationsController(Bralavia.Logger.Log.GetLogger());

        /// <summary>
        /// Returns true only if the recharge succeeds and, for CASH or CHECK, the redeem also
        /// succeeds; OutputParams ends with the operation id set by those steps.
        /// </summary>
        public bool PayPrizeWithAccountBalance(Entities.eGamingTablesTournamentCashierMovementInputParameters InputParams, out Entities.eGamingTablesTournamentCashierMovementOutputParameters OutputParams, SqlTransaction SqlTrx)
        {
            OutputParams = new Entities.eGamingTablesTournamentCashierMovementOutputParameters();

            OutputParams.OperationId = 0;
            // A generic message is preset so the null check below returns with it; later steps may
            // replace it with their own text before failing.
            OutputParams.ErrorMessage = Resource.String("STR_GENERIC_ERROR_TOURNAMENT_PRIZE_PAYMENT");

            // A missing exchange result fails before any database work is done.
            if (InputParams.ExchangeResult == null)
            {
                return false;
            }

            if (!RechargeAccountForPrizePayment(InputParams, ref OutputParams, SqlTrx))
            {
                return false;
            }

            // The branch runs after the recharge has already written rows into SqlTrx.
            switch (InputParams.ExchangeResult.InType)
            {
                case CurrencyExchangeType.CASH:
                case CurrencyExchangeType.CHECK:
                    if (!RedeemAccountForPrizePayment(InputParams, ref OutputParams, SqlTrx))
                    {
                        return false;
                    }
                    break;
                // For CARD the prize stays on the account balance and nothing is redeemed.
                case CurrencyExchangeType.CARD:
                    break;
                default:
                    // Any other exchange type throws rather than returning false, after the
                    // recharge rows already exist in the transaction, so the caller must handle
                    // the exception.
                    throw new ArgumentException("PayPrizeWithAccountBalance: Invalid ExchangeResult.InType : '" + InputParams.ExchangeResult.InType + "'.");
            }

            // Success clears whatever message the steps left behind, including any voucher error
            // text from the redeem.
            OutputParams.ErrorMessage = String.Empty;

            return true;
        } // PayPrizeWithAccountBalance

        /// <summary>
        /// Reverses an earlier prize payment by passing its operation id to OperationUndo under the
        /// tournament prize operation code; no undo voucher is generated and today's opening is not
        /// used.
        /// </summary>
        public bool UndoPayPrizeWithAccountBalance(Entities.eGamingTablesTournamentCashierMovementInputParameters InputParams, Int64 OperationIdToUndo, out Entities.eGamingTablesTournamentCashierMovementOutputParameters OutputParams, SqlTransaction SqlTrx)
        {
            OutputParams = new Entities.eGamingTablesTournamentCashierMovementOutputParameters();

            OutputParams.OperationId = 0;
            OutputParams.ErrorMessage = Resource.String("STR_GENERIC_ERROR_TOURNAMENT_UNDO_PRIZE_PAYMENT");

            ArrayList VoucherList;
            OperationUndo.UndoError UndoError;

            OperationUndo.InputUndoOperation UndoOperationInput = new OperationUndo.InputUndoOperation();

            UndoOperationInput.CodeOperation = OperationCode.REOPEN_GAMING_TABLE_TOURNAMENT_PRIZE;
            UndoOperationInput.CardData = InputParams.CardData;
            // Starts at 0; after the undo, OutputParams.OperationId is read back from this same
            // input object.
            UndoOperationInput.OperationId = 0;
            UndoOperationInput.OperationIdForUndo = OperationIdToUndo;
            UndoOperationInput.CashierSessionInfo = InputParams.CashierSession;
            UndoOperationInput.UseTodayOpening = false;
            UndoOperationInput.GenerateVoucherForUndo = false;

            if (!OperationUndo.UndoOperation(UndoOperationInput, false, out VoucherList, out UndoError, SqlTrx))
            {
                // The undo error code is turned into a readable message for the caller.
                OutputParams.ErrorMessage = OperationUndo.GetErrorMessage(UndoError);
                return false;
            }

            OutputParams.OperationId = UndoOperationInput.OperationId;
            OutputParams.ErrorMessage = String.Empty;

            return true;
        } // UndoPayPrizeWithAccountBalance

        /// <summary>
        /// Recharge operation
        /// </summary>
        /// <param name="InputParams"></param>
        /// <param name="OutputParams"></param>
        /// <param name="SqlTrx"></param>
        /// <returns></returns>
        private Boolean RechargeAccountForPrizePayment (Entities.eGamingTablesTournamentCashierMovementInputParameters InputParams, ref Entities.eGamingTablesTournamentCashierMovementOutputParameters OutputParams, SqlTransaction SqlTrx)
        {
            // Credits the exchange's gross amount to the account and records the matching account,
            // cashier and optional bank rows, all under one new operation.
            AccountMovementsTable _account_movements_table;
            CashierMovementsTable _cashier_movements_table;
            CashierSessionInfo _cashier_session;

            MultiPromos.AccountBalance _initial_account_balance;
            MultiPromos.AccountBalance _operation_account_balance;
            MultiPromos.AccountBalance _final_account_balance;

            Decimal _recharge_amount;
            long _current_operation_id;

            // Recharge Operation

            _cashier_session = InputParams.CashierSession;

            // The amount credited here is the same amount the redeem step later pays out for CASH
            // or CHECK.
            _recharge_amount = InputParams.ExchangeResult.GrossAmount;

            // Add takes no transaction and Save takes SqlTrx, so rows are queued with Add and
            // written only when Save runs further down.
            _account_movements_table = new AccountMovementsTable(_cashier_session);
            _cashier_movements_table = new CashierMovementsTable(_cashier_session);

            // Get Current Account Balance FROM 'accounts' FOR UPDATE
            if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance(InputParams.CardData.AccountId, MultiPromos.AccountBalance.Zero, out _initial_account_balance, SqlTrx))
            {
                // Applying a zero delta returns the current balance without changing it; that
                // value becomes the before-balance of the account movement.
                Misc.WriteLog("PayPrizeWithAccountBalance. Invalid operation in Trx_UpdateAccountBalance", Log.Type.Error); 
                return false;
            }

            // The request carries the prize operation code, the account, the cashier session and
            // the recharge amount as the operation's amount.
            InsertOperationRequestDto _request = CommonOperationsFactory.Create(_cashier_session.CashierSessionId)
                                                                .Create(OperationCode.REOPEN_GAMING_TABLE_TOURNAMENT_PRIZE,
                                                                InputParams.CardData.AccountId,
                                                                _cashier_session.CashierSessionId,
                                                                0,
                                                                0,
                                                                _recharge_amount,
                                                                Currency.Zero(),
                                                                0,
                                                                0,
                                                                string.Empty);
            ResponseDto<long> _response = operationsController.OperationsBusinessLogic.InsertOperation(_request, SqlTrx);
            // The id is read even on failure and copied to the output, so a failed insert can
            // still report the id it returned.
            _current_operation_id = _response.DataOut;
            string errorMessage = _response.Message;


            //  - Insert Operation
            if (!_response.Success)
            {
                Misc.WriteLog("PayPrizeWithAccountBalance. Invalid operation in DB_InsertOperation", Log.Type.Error);
                OutputParams.OperationId = _current_operation_id;
                OutputParams.ErrorMessage = errorMessage;
                return false;
            }

            OutputParams.OperationId = _current_operation_id;
            // On success the controller's message is copied, so a later failure in this method
            // returns that text instead of the generic one.
            OutputParams.ErrorMessage = errorMessage;

            ////   - Insert Account_Movements (1)
            if (!_account_movements_table.Add(_current_operation_id,
                                             InputParams.CardData.AccountId,
                                             MovementType.TournamentPrizeForHouse,
                                             _initial_account_balance.TotalBalance,
                                             0,
                                             _recharge_amount,
                                             _initial_account_balance.TotalBalance + _recharge_amount))
            {
                // The movement above records before and after balances from the read value, for
                // example 50 + 200 recharge gives an after-balance of 250.
                Misc.WriteLog("PayPrizeWithAccountBalance. Invalid operation in account_movements.Add", Log.Type.Error);
                return false;
            }


            ////   - Insert CASHIER MOVEMENTS (1)

            if (!_cashier_movements_table.Add(_current_operation_id,
                                              CASHIER_MOVEMENT.OPEN_GAMING_TABLE_TOURNAMENT_PRIZE,
                                              _recharge_amount,
                                              InputParams.CardData.AccountId,
                                              InputParams.CardData.TrackData,
                                              "",
                                              "",
                                              0,
                                              0,
                                              0,
                                              0,
                                              InputParams.ExchangeResult.InType))
            {
                // The cashier movement is tagged with the exchange type, so CARD, CASH and CHECK
                // prizes are recorded separately.
                Misc.WriteLog("PayPrizeWithAccountBalance. Invalid operation in cashier_movements.Add", Log.Type.Error);
                return false;
            }

            // Account movements are saved before cashier movements; if a later save fails, the
            // rows already written stay in SqlTrx until the caller ends it.
            if (!_account_movements_table.Save(SqlTrx))
            {
                Misc.WriteLog("PayPrizeWithAccountBalance. Invalid operation in account_movements.Save", Log.Type.Error);
                return false;
            }

            if (!_cashier_movements_table.Save(SqlTrx))
            {
                Misc.WriteLog("PayPrizeWithAccountBalance. Invalid operation in cashier_movements.Save", Log.Type.Error);
                return false;
            }

            // Bank data is stored only when a document number is present, and it is linked to the
            // operation just inserted.
            if (InputParams.ExchangeResult.BankTransactionData.DocumentNumber != null)
            {
                if (!Accounts.DB_InsertBankTransaction(OutputParams.OperationId, InputParams.ExchangeResult, InputParams.CardData.TrackData, SqlTrx))
                {
                    Misc.WriteLog("PayPrizeWithAccountBalance. Invalid operation in BankTransactionData", Log.Type.Error);
                    return false;
                }
            }

            //   - Update Balance Account:
            //         o   accounts.balance           += @iRedeemable

            _operation_account_balance = new MultiPromos.AccountBalance(_recharge_amount, 0, 0);

            // The balance is credited only after every movement row has been saved.
            if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance(InputParams.CardData.AccountId, _operation_account_balance, out _final_account_balance, SqlTrx))
            {
                Misc.WriteLog("PayPrizeWithAccountBalance. Could not update account balance in Trx_UpdateAccountBalance", Log.Type.Error);
                return false;
            }

            // Only CARD exchanges, which skip the redeem step, get the credited amount stored as
            // the operation's balance here.
            if (InputParams.ExchangeResult.InType == CurrencyExchangeType.CARD)
            {
                if(!operationsController.OperationsBusinessLogic.SetOperationBalance(OutputParams.OperationId, _operation_account_balance, SqlTrx))
                {
                    return false;
                }
            }

            return true;
        } // RechargeAccountForPrizePayment

        /// <summary>
        /// Gets the cash to redeem and the cashier movements + account movements
        /// </summary>
        /// <param name="InputParams"></param>
        /// <param name="OutputParams"></param>
        /// <param name="SqlTrx"></param>
        /// <returns></returns>
        private Boolean RedeemAccountForPrizePayment(Entities.eGamingTablesTournamentCashierMovementInputParameters InputParams, ref Entities.eGamingTablesTournamentCashierMovementOutputParameters OutputParams, SqlTransaction SqlTrx)
        {
            // Clears the message left by the recharge, so a failure here reports only the redeem's
            // own error text.
            OutputParams.ErrorMessage = string.Empty;
            Currency _redeem_gross_amount;
            Boolean _printed;
            ArrayList _voucher_list_tmp;
            CashierSessionInfo _cashier_session;

            Decimal _gross_amount;
            long _current_operation_id;

            // The recharge's operation id is passed by ref, so the redeem reuses that operation
            // and may replace the id with its own.
            _current_operation_id = OutputParams.OperationId;

            _cashier_session = InputParams.CashierSession;

            // The full gross amount is redeemed in TOTAL_REDEEM mode with cage movement enabled,
            // which moves the whole credited prize back out through the cashier.
            _gross_amount = InputParams.ExchangeResult.GrossAmount;

            String _error_description;

            if (!AccountsRedeem.DB_CardCreditRedeem(InputParams.CardData.AccountId,
                                                    null,
                                                    InputParams.PaymentOrder,
                                                    _gross_amount,
                                                    Constants.Legacy.CASH_MODE.TOTAL_REDEEM,
                                                    null,
                                                    Constants.Legacy.CreditRedeemSourceOperationType.None,
                                                    null,
                                                    OperationCode.REOPEN_GAMING_TABLE_TOURNAMENT_PRIZE,
                                                    SqlTrx, // SqlTrx
                                                    true, // cage_movement
                                                    _cashier_session, // cashier_session_info
                                                    out _redeem_gross_amount, // redeem_gross_amount
                                                    out _voucher_list_tmp, // voucher_list
                                                    out _printed, //voucher_printed
                                                    out _error_description,  // voucher_error
                                                    ref _current_operation_id,
                                                    null))
            {
                Misc.WriteLog("RedeemAccountForPrizePayment. Invalid operation in DB_CardCreditRedeem", Log.Type.Error);
                OutputParams.OperationId = _current_operation_id;
                // On failure the redeem's error description becomes the message returned to
                // PayPrizeWithAccountBalance.
                OutputParams.ErrorMessage = _error_description;
                return false;
            }

            OutputParams.OperationId = _current_operation_id;
            // On success the voucher error text is stored too; PayPrizeWithAccountBalance clears
            // it afterwards.
            OutputParams.ErrorMessage = _error_description;

            // Vouchers produced by the redeem are appended to the output object's list, which the
            // caller receives.
            OutputParams.VoucherList.AddRange(_voucher_list_tmp);

            return true;
        } // RedeemAccountForPrizePayment
    } // GamingTablesTournamentCashierMovementsBusinessLogic
} // WELVOLIA.Common.GamingTablesTournament.Classes
