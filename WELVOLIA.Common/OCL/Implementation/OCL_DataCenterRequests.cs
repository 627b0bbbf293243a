/*
 * Processes requests that arrive from a data center. The abstract OCLDataCenterRequests holds the
 * request id and type and supplies SendToDatacenter. That method checks the OpenCloseLoop Enabled
 * general parameter and, if it is set, calls the subclass's ProcessDatacenterRequest.
 * OCLDatacenterRequest_Recharge credits money to an account. It reads the account's card data,
 * then inserts a CASH_IN operation and credits the account within one database transaction. It
 * commits only if both steps succeed, and failures return false.
 */
using System;
using System.Linq;
using WELVOLIA.Common.OCL.Interface;
using WELVOLIA.Common.OCL.Definitions;
using Bralavia.Logger;
using Bralavia.Database;
using Bralavia.Enums;


namespace WELVOLIA.Common.OCL.Implementation
{
    public abstract class OCLDataCenterRequests : IOCLRequests
    {
        #region Attributes

        private long m_request_id;
        private OCLDatacenterRequest_Type m_request_type;

        #endregion

        #region Properties

        public long RequestId
        {
            get { return m_request_id; }
            set { m_request_id = value; }
        }

        public OCLDatacenterRequest_Type RequestType
        {
            get { return m_request_type; }
            set { m_request_type = value; }

        }

        #endregion

        #region Public Methods

        public abstract bool ProcessDatacenterRequest();

        /// <summary>
        /// Entry point for callers. The bool returned by ProcessDatacenterRequest is discarded, so
        /// a caller cannot tell from this method whether the request was applied.
        /// </summary>
        public void SendToDatacenter()
        {
            if (!ValidateRequest())
            {
                Log.Warning("");
                return;
            }

            this.ProcessDatacenterRequest();
            return;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Rejects every request while the OpenCloseLoop Enabled general parameter is false,
        /// logging the request id. Nothing else about the request is checked.
        /// </summary>
        private bool ValidateRequest()
        {

            if (!GeneralParam.GetBoolean("OpenCloseLoop", "Enabled"))
            {
                Log.Warning("OpenCloseLoop.Enabled = false");
                Log.Warning("Request from datacenter is not processed. RequestId = " + this.m_request_id);

                return false;
            }

            return true;
        }

        #endregion

    }

    /// <summary>
    /// Recharge request that credits Amount to the account Account_Id. Provider_Id is stored but
    /// not read by ProcessDatacenterRequest. With no access modifier, the class is internal to its
    /// assembly.
    /// </summary>
    class OCLDatacenterRequest_Recharge : OCLDataCenterRequests
    {

        private Currency m_amount;
        private Int64 m_provider_id;
        private Int64 m_account_id;

        public Currency Amount
        {
            get { return m_amount; }
            set { m_amount = value; }
        }

        public Int64 Provider_Id
        {
            get { return m_provider_id; }
            set { m_provider_id = value; }
        }

        public Int64 Account_Id
        {
            get { return m_account_id; }
            set { m_account_id = value; }
        }

        /// <summary>
        /// Returns true only after the commit. It returns false when the card cannot be read,
        /// GetNR2 fails, the operation insert reports failure, the credit fails or an exception is
        /// thrown. Card data is read before the transaction opens, so that read is not part of it.
        /// </summary>
        public override bool ProcessDatacenterRequest()
        {
            CardData _card_data;
            _card_data = new CardData();

            if (!CardData.DB_CardGetAllData(m_account_id, _card_data, false))
            {
                Log.Error("ProcessDatacenterRequest. DB_GetCardAllData: Error reading card.");
                return false;
            }

            try
            {
                using (DB_TRX _db_trx = new DB_TRX())
                {
                    try
                    {

                        OperationCode _operation_code;
                        RechargeOutputParameters _recharge_output;
                        CashierSessionInfo _cashier_session_info;
                        CashierMovementsTable _cm_mov_table;
                        AccountMovementsTable _ac_mov_table;
                        Int64 _operation_id = 0;
                        Int64 _new_operation_id;
                        Currency _promo_re = Currency.Zero();
                        Currency _promo_nr = Currency.Zero();
                        Currency _deposit = Currency.Zero();
                        Currency _nr2_to_add;
                        Decimal _nr2_deposit;
                        Decimal _nr2_amount;
                        // Operation id 0, mobile bank id -1 and the zero promotion amounts are
                        // fixed inputs for this kind of request.
                        Int64 _mobile_bank_id = -1;
                        Int64 _cashier_session_id;


                        _recharge_output = new RechargeOutputParameters();

                        _operation_code = OperationCode.CASH_IN;

                        _nr2_to_add = 0;

                        // GetNR2 takes the account and amount and yields two figures through out
                        // parameters. Only _nr2_deposit is used, as the card_paid value of the
                        // operation.
                        if (!Cashier.GetNR2(m_account_id, m_amount, out _nr2_deposit, out _nr2_amount))
                        {
                            Log.Error("DB_CardCreditAdd: GetNR2 failed. AccountId: " + m_account_id + "AmountToAdd: " + m_amount.ToString());
                            return false;
                        }


                        _nr2_to_add = _nr2_deposit;

                        // The operation is recorded against the system cashier session for the
                        // SYS_OCL user type, with terminal id 0.
                        _cashier_session_info = Cashier.GetSystemCashierSessionInfo(GU_USER_TYPE.SYS_OCL);
                        _cashier_session_id = _cashier_session_info.CashierSessionId;

                        // Builds the operation request from the values prepared above.
                        // _operation_code is CASH_IN and never changes in this method.
                        var _create_operation_request = Common.OperationsBusiness.CommonOperationsFactory.Create(_cashier_session_id)
                                                  .Create(
                                                      operationCode: _operation_code,
                                                      accountId: m_account_id,
                                                      sessionId: _cashier_session_id,
                                                      terminalId: 0L,
                                                      operationAmount: m_amount,
                                                      operationId: _operation_id,
                                                      cardReplacementPrice: _promo_re,
                                                      cardReplacementTax: _promo_nr,
                                                      card_paid: _nr2_to_add,
                                                      operationFiscalBoxId: _mobile_bank_id,
                                                      undo: false,
                                                      associatedOperationId: 0L,
                                                      externalReference: string.Empty, String.Empty);

                        var _result_insert_operation = Common.OperationsBusiness.InsertOperationFactory.GetOperationsController(Log.GetLogger())
                                                          .OperationsBusinessLogic.InsertOperation(_create_operation_request, _db_trx.SqlTransaction);

                        // DataOut is the id of the inserted operation. It is read before Success
                        // is checked but used only when the insert succeeded.
                        _new_operation_id = _result_insert_operation.DataOut;

                        if (!_result_insert_operation.Success)
                        {
                            return false;
                        }

                        // Both movement tables are created from the same system session info that
                        // was used for the operation.
                        _ac_mov_table = new AccountMovementsTable(_cashier_session_info);
                        _cm_mov_table = new CashierMovementsTable(_cashier_session_info);

                        // Both the operation insert and the credit run on _db_trx, committed
                        // below only when both succeed.
                        if (!Accounts.DB_CardCreditAdd(new RechargeInputParameters()
                        {
                            AccountId = _card_data.AccountId,
                            AccountLevel = _card_data.PlayerTracking.CardLevel,
                            CardPaid = _card_data.CardPaid,
                            CardPrice = Accounts.CardDepositToPay(_card_data),
                            ExternalTrackData = _card_data.TrackData,
                            VoucherAccountInfo = _card_data.VoucherAccountInfo(),
                            ParticipateInCashDeskDraw = ParticipateInCashDeskDraw.NOT_SET,
                            IsChipsOperation = _operation_code == OperationCode.CHIPS_SALE,
                            ChipSaleRegister = false
                        }, _new_operation_id, _ac_mov_table, _cm_mov_table, m_amount, _operation_id, _promo_re, _promo_nr, _deposit, null,
                            ParticipateInCashDeskDraw.NOT_SET, _operation_code, _db_trx.SqlTransaction, null, out _recharge_output))
                        {
                            // IsChipsOperation in the input above is always false here, since
                            // _operation_code is CASH_IN.
                            return false;
                        }
                    }
                    catch (Exception _ex)
                    {
                        Log.Exception(_ex);

                        // Exceptions inside the transaction are logged and turned into false
                        // without reaching Commit.
                        return false;
                    }

                    // Reached only when the inner block completes without error. The work done is
                    // committed.
                    _db_trx.Commit();
                }
            }
            catch (Exception _ex)
            {
                // Catches failures from creating or disposing the transaction, or from Commit
                // itself.
                Log.Exception(_ex);

                return false;
            }

            return true;
        }

    }

}
