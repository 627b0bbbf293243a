/*
 * Runs a polling loop on its own thread that fills per-voucher-type print queues. Init starts one
 * thread running MainProcessCreateTickets. When printing is enabled and this service is principal
 * for AutoPrint, that loop calls EnqueueVouchers for each enabled voucher type on every pass.
 * EnqueueVouchers reads pending vouchers from the database and adds any not yet queued to the
 * shared static AutoPrintVouchers.m_dic_queues dictionary, creating a WaitableQueue for a type on
 * first use. Failures are logged and the loop keeps running.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using WELVOLIA.Common.AutoPrint.BusinessLogic;
using WELVOLIA.Common.AutoPrint.Entities;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using Bralavia.Logger;
using Bralavia.CommonExtended;
using Bralavia.Utilities;

namespace WELVOLIA.Common.AutoPrint.BusinessLogic
{
    public class AutoPrintVouchersProcess
    {
        private const string DT_COLUMN_ACCOUNT_ID = "ACCOUNT_ID";
        private const string DT_COLUMN_AUTO_PRINT_STATUS_PENDING = "AUTO_PRINT_STATUS_PENDING";
        private const string DT_COLUMN_AUTO_PRINT_STATUS_NONE = "AUTO_PRINT_STATUS_NONE";
        private const string EXCEPTION_WCP_PROCESS_AUTOPRINT_STATUS_TASK = "Exception into class AutoPrintDrawProcessTickets.";
        private const string EXCEPTION_WCP_AUTOPRINT_TASK = "Exception into class AutoPrintDrawTickets.";
        private const string EXCEPTION_MESSAGE = ". Message: ";

        private static Thread m_thread_create_tickets;

        /// <summary>
        /// Starts the polling thread and returns immediately. A failure to start is logged, not
        /// thrown.
        /// </summary>
        public static void Init()
        {
            try
            {
                m_thread_create_tickets = new Thread(MainProcessCreateTickets);
                m_thread_create_tickets.Name = "AutoPrintVouchersProcess.MainProcessCreateTickets";
                m_thread_create_tickets.Start();
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }
        }
        private static void MainProcessCreateTickets()
        {
            // Starts at 0 so that the first pass runs without delay.
            double _ini_time_millisecondsNext = 0;
            while (true)
            {
                try
                {
                    Thread.Sleep((int)_ini_time_millisecondsNext);
                    // Reset to 60 seconds before the checks, so a disabled or non-principal pass,
                    // or an exception before the period is read, waits one minute.
                    _ini_time_millisecondsNext = 60000;

                    if (!AutoPrintConfig.CashoutPrintEnabled && !AutoPrintConfig.PaymentTicketVoucherPrintEnabled)
                    {
                        continue;
                    }

                    if (!Services.IsPrincipal("AutoPrint"))
                    {
                        continue;
                    }

                    // The configured period is in seconds; for example, 30 gives a 30000 ms sleep
                    // before the next pass.
                    _ini_time_millisecondsNext = 1000 * AutoPrintConfig.CashoutTimeSecondsPeriodForGetTickets;
                    
                    foreach (Bralavia.Constants.Legacy.AutoPrintConfig.VoucherType _type in AutoPrintConfig.TypesEnabled)
                    {
                        if (!EnqueueVouchers(_type))
                        {
                            Log.Error(string.Format("AutoPrintVouchersProcess Error: Error in EnqueueCashOutVouchers()"));
                        }
                    }
                }
                catch (Exception _ex)
                {
                    Log.Exception(_ex);
                    Log.Warning(string.Format("Exception into class AutoPrintDrawProcessTickets.DrawAutoPrintProcessTicketsThread. Message: {0} - {1} .", _ex.Message, WGDB.Now));
                }
            }
        } 

        /// <summary>
        /// Returns true when the pending vouchers of the type were read and queued, and false when
        /// the read failed or an exception was logged.
        /// </summary>
        private static bool EnqueueVouchers(Bralavia.Constants.Legacy.AutoPrintConfig.VoucherType Type)
        {

            try
            {
                AutoPrintPendingPrintVouchersBL autoPrintPendingPrintVouchersBL = new AutoPrintPendingPrintVouchersBL();

                List<ePendingPrintVoucher> _vouchers;
                // The transaction is used only for the read and is not committed.
                using (DB_TRX _trx = new DB_TRX())
                {
                    if (!autoPrintPendingPrintVouchersBL.GetVouchersToPrint(Type, _trx.SqlTransaction, out _vouchers))
                    {
                        return false;
                    }
                }

                // The queue for a type is created on first use and kept for later passes.
                if (!AutoPrintVouchers.m_dic_queues.ContainsKey(Type))
                {
                    AutoPrintVouchers.m_dic_queues.Add(Type, new WaitableQueue());
                }

                foreach (ePendingPrintVoucher _voucher in _vouchers)
                {
                    // A voucher with the same VoucherId as one already in the queue is not added
                    // again, so repeated polls do not duplicate pending vouchers.
                    if (!AutoPrintVouchers.m_dic_queues[Type].Contains(_voucher, "VoucherId"))
                    {
                        AutoPrintVouchers.m_dic_queues[Type].Enqueue(_voucher);
                    }
                }
                
                return true;
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }
            return false;
        }   

    }
}
