/*
 * Turns ended sessions recorded as pending generation into cash-out receipt vouchers.
 * SaveEndSession records a session in its own transaction. GeneratePendingPrintVouchers later
 * reads the pending CashOutReceipt sessions and, for each one, creates a promotion operation,
 * builds the receipt voucher and writes a Pending cash-out report entry. It then queues the
 * voucher for printing when cash-out printing is enabled and deletes the pending-generation row.
 * Each session gets its own transaction, so its work is committed only when every step succeeds.
 * The DAO and the two BL helpers are created lazily and reused.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

using WELVOLIA.Common.AutoPrint.DAO;
using WELVOLIA.Common.AutoPrint.Entities;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using Bralavia.Operations.Application.BusinessLayer.Operations.Dtos;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using Bralavia.Database;
using Bralavia.Constants.Legacy;
using Bralavia.Logger;
using System.Collections;
using Bralavia.Enums;
using WELVOLIA.Common.OperationsBusiness;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using WELVOLIA.Common.VoucherBusinessLogic.Factories;
using Bralavia.Domain.BusinessLayer.Dtos;

namespace WELVOLIA.Common.AutoPrint.BusinessLogic
{
    public class AutoPrintPendingGenerationVouchersBL
    {
        #region Members

        private AutoPrintPendingPrintGenerationVouchersDAO m_pending_print_generation_vouchers_dao;
        private AutoPrintPendingPrintVouchersBL m_auto_print_pending_print_vouchers_BL;
        private AutoPrintCashOutReportBL m_auto_print_cash_out_report_BL;

        #endregion

        #region Properties

        /// <summary>
        /// Created on first use; the same instance serves every later call on this object, and the
        /// two properties below work the same way.
        /// </summary>
        public AutoPrintPendingPrintGenerationVouchersDAO PendingPrintGenerationVouchersDAO
        {
            get
            {
                if (m_pending_print_generation_vouchers_dao == null)
                {
                    m_pending_print_generation_vouchers_dao = new AutoPrintPendingPrintGenerationVouchersDAO();
                }
                return m_pending_print_generation_vouchers_dao;
            }
        }

        public AutoPrintPendingPrintVouchersBL PendingPrintVouchersBL
        {
            get
            {
                if (m_auto_print_pending_print_vouchers_BL == null)
                {
                    m_auto_print_pending_print_vouchers_BL = new AutoPrintPendingPrintVouchersBL();
                }
                return m_auto_print_pending_print_vouchers_BL;
            }
        }

        public AutoPrintCashOutReportBL CashOutReportBL
        {
            get
            {
                if (m_auto_print_cash_out_report_BL == null)
                {
                    m_auto_print_cash_out_report_BL = new AutoPrintCashOutReportBL();
                }
                return m_auto_print_cash_out_report_BL;
            }
        }

        public AutoPrintConfig.VoucherType Type { get; set; }
        #endregion

        #region Public Functions

        /// <summary>
        /// Insert into Pending ending generation voucher a SessionId
        /// </summary>
        /// <param name="SessionId"></param>
        /// <param name="Type"></param>
        /// <returns></returns>
        public Boolean SaveEndSession(Int64 SessionId, AutoPrintConfig.VoucherType Type)
        {
            try
            {
                // Commits only when the insert succeeds. A false from the DAO returns false with
                // nothing committed, and an exception is logged and also gives false.
                using (DB_TRX _trx = new DB_TRX())
                {
                    if (!PendingPrintGenerationVouchersDAO.InsertSessionId(SessionId, Type, _trx.SqlTransaction))
                    {
                        return false;
                    }
                    _trx.Commit();
                }
                return true;
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }
            return false;
        }

        /// <summary>
        /// Runs in the caller's transaction and does not commit, so the delete takes effect only
        /// together with the caller's other work.
        /// </summary>
        public Boolean DeleteEndSession(Int64 SessionId, AutoPrintConfig.VoucherType Type, SqlTransaction SqlTrx)
        {
            try
            {
                if (!PendingPrintGenerationVouchersDAO.DeleteSessionId(SessionId, Type, SqlTrx))
                {
                    return false;
                }


                return true;
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }
            return false;
        }

        public Boolean GetEndSessions(AutoPrintConfig.VoucherType Type, SqlTransaction SqlTrx, out List<eCashOutReceiptData> ListReceipts)
        {
            // Set before the call so the out value is a list even if the DAO throws before
            // assigning it.
            ListReceipts = new List<eCashOutReceiptData>();

            try
            {
                if (!PendingPrintGenerationVouchersDAO.GetSessionIds(Type, SqlTrx, out ListReceipts))
                {
                    return false;
                }

                return true;
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }
            return false;
        }

        /// <summary>
        /// Returns false when the system user or the pending list cannot be read, or when any
        /// session throws. A session that merely fails a step is skipped, and the run goes on.
        /// </summary>
        public Boolean GeneratePendingPrintVouchers()
        {
            Int32 _user_id;
            String _user_name;
            List<eCashOutReceiptData> _list = null;

            try
            {
                // This first transaction serves only the system-user lookup and the pending-list
                // read and is never committed; the list is used after it closes.
                using (DB_TRX _trx = new DB_TRX())
                {
                    if (!Cashier.GetSystemUser(GU_USER_TYPE.SYS_SYSTEM, _trx.SqlTransaction, out _user_id, out _user_name))
                    {
                        Log.Error("GeneratePendingPrintVouchers() -> Cashier.GetSystemUser(SYS_SYSTEM): failed!.");
                        return false;
                    }

                    if (!GetEndSessions(AutoPrintConfig.VoucherType.CashOutReceipt, _trx.SqlTransaction, out _list))
                    {
                        Log.Error("GeneratePendingPrintVouchers() -> GetEndSessions(CashOutReceipt): failed!.");
                        return false;
                    }
                }

                // Example: three pending sessions where the second has no open cashier session on
                // its terminal. The first and third are committed, and the second is skipped with
                // its row left pending for a later run.
                foreach (eCashOutReceiptData _cash_data in _list)
                {
                    Int64 _operation_id = 0;
                    CashierSessionInfo _cashier_session_info = null;

                    _operation_id = 0;
                    Int64 _num_receipt = 0;
                    Int64 _operation_voucher_id = 0;
                    // A new transaction per session. Each continue leaves it uncommitted, so none
                    // of that session's writes are committed and its pending row remains.
                    using (DB_TRX _trx = new DB_TRX())
                    {
                        try
                        {
                            // Only terminals with an open SYS_ROBOT cashier session can produce a
                            // receipt; sessions on other terminals are skipped.
                            if (!Cashier.GetCashierSessionFromTerminal(_cash_data.TerminalID, GU_USER_TYPE.SYS_ROBOT, CASHIER_SESSION_STATUS.OPEN, out _cashier_session_info, _trx.SqlTransaction))
                            {
                                continue;
                            }

                            // Sets the cashier context, with the system user's name, before the
                            // operation is inserted.
                            CommonCashierInformation.SetCashierInformation(_cashier_session_info.CashierSessionId, GU_USER_TYPE.SYS_SYSTEM, _user_name, _cash_data.TerminalID, _cash_data.TerminalName);
                            // The receipt is recorded as a PROMOTION operation on the session's
                            // account for the receipt value; the new operation id becomes the
                            // receipt's transaction number.
                            InsertOperationRequestDto operationDto = CommonOperationsFactory.Create(_cashier_session_info.CashierSessionId).Create(OperationCode.PROMOTION, _cash_data.AccountId, _cashier_session_info.CashierSessionId, 0, 0, _cash_data.ReceiptValue, 0);
                            ResponseDto<long> operationResult = InsertOperationFactory.GetOperationsController(Log.GetLogger()).OperationsBusinessLogic.InsertOperation(operationDto, _trx.SqlTransaction);

                            _operation_id = operationResult.DataOut;

                            if (!operationResult.Success)
                            {
                                continue;
                            }

                            _cash_data.TransactionNumber = _operation_id;

                            // The receipt number comes from the play session's sequence.
                            Sequences.GetSequenceFromPlaySession(_trx.SqlTransaction, _cash_data.SessionId, out _num_receipt);
                            _cash_data.ReceiptNumber = _num_receipt;

                            VoucherCashOutReceiptDto _voucher_dto = new VoucherBuilderGetVoucherCashOutReceiptFactory().Create(_operation_id, PrintMode.Print, _cash_data, _trx.SqlTransaction);

                            if (!Bralavia.Vouchers.Application.VoucherBusinessLogics.VoucherBuilder.GetVoucherCashOutReceipt(new ArrayList(), _voucher_dto, _trx.SqlTransaction, ref _operation_voucher_id))
                            {
                                Log.Error(String.Format("Cannot generate voucher for SessionId: {0}", _cash_data.SessionId));
                                continue;
                            }

                            // The report row is written as Pending, linked to the generated
                            // voucher id, before the voucher is queued.
                            if (!CashOutReportBL.InsertCashOutReport(_cash_data, _operation_voucher_id, _cash_data.SessionId, AutoPrintConfig.AutoPrintStatus.Pending, _trx.SqlTransaction))
                            {
                                Log.Error(String.Format("Cannot insert in report DB for SessionId: {0}", _cash_data.SessionId));
                                continue;
                            }

                            // With cash-out printing off, the voucher and report are still created
                            // and committed, but nothing is queued for printing.
                            if (AutoPrintConfig.CashoutPrintEnabled)
                            {
                                if (!PendingPrintVouchersBL.InsertVouchersToPrint(_operation_voucher_id, AutoPrintConfig.VoucherType.CashOutReceipt, _trx.SqlTransaction))
                                {
                                    Log.Error(String.Format("Cannot insert voucher in queue for print DB for SessionId: {0}", _cash_data.SessionId));
                                    continue;
                                }
                            }

                            // Deleting the pending row in this same transaction means a session
                            // leaves the pending list only when its voucher, report and queue
                            // entry are committed with it.
                            if (!DeleteEndSession(_cash_data.SessionId, (AutoPrintConfig.VoucherType)_cash_data.Type, _trx.SqlTransaction))
                            {
                                Log.Error(String.Format("Cannot delete from pending generation voucher DB for SessionId: {0}", _cash_data.SessionId));
                                continue;
                            }

                            _trx.Commit();
                        }
                        catch (Exception _ex)
                        {
                            // An exception rolls back this session and ends the whole run with
                            // false. Sessions committed before it stay committed, and later ones
                            // wait for the next run.
                            Log.Exception(_ex);
                            _trx.Rollback();
                            return false;
                        }
                    }
                }
                return true;
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }
            finally
            {
                if (_list != null)
                {
                    _list.Clear();
                    _list = null;
                }
            }
            return false;
        }
        #endregion
    }
}
