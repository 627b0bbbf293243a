/*
 * Drives a note counting device through CommPointContext: each step builds a command around the
 * shared context, runs it through MethodInvoker, then reads the outcome back from that same
 * context (ResponseValue, ErrorCode, DepositStatus). The public Reset retries a private reset
 * chain of teardown, End, Close, Open and Start, and does so only when the stacker reports empty.
 * Each of these steps logs a status change first. After a command, each step checks ErrorCode
 * against NO_ERROR, so the steps run in a fixed order and later ones are skipped once one fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace WELVOLIA.Common.NoteScanner
{
    public class ContextManager
    {
        /// <summary>
        /// Passed to every command this class creates; those commands read and write its fields,
        /// and this class reads their results from it.
        /// </summary>
        private readonly CommPointContext _context;

        public ContextManager(CommPointContext Context)
        {
            this._context = Context;
        }

        public Boolean HasTickets()
        {
            // True when the count command leaves a positive ResponseValue; a count of zero or a
            // negative value gives false.
            MethodInvoker method = new MethodInvoker(this._context);
            method.Invoke(new GetTicketCountCommand(this._context));

            return this._context.ResponseValue > 0;
        }

        public IList<CommPointContext.TicketInfo> GetListTickets()
        {
            MethodInvoker method = new MethodInvoker(this._context);
            method.Invoke(new GetTicketCountCommand(this._context));
            // ResponseValue is reused: it holds the ticket count after the count command, then the
            // info command's result, where 0 means TicketsInfo can be returned.
            int ticketsCount = this._context.ResponseValue;

            if (ticketsCount > 0)
            {
                method.Invoke(new GetTicketInfoCommand(this._context, ticketsCount));

                if (this._context.ResponseValue == 0)
                {
                    return this._context.TicketsInfo;
                }
            }
            // A count of 0 or less, or a non-zero result from the info command, gives a new empty
            // list rather than null.
            return new List<CommPointContext.TicketInfo>();
        }

        /// <summary>
        /// One reset attempt. When DepositStatus is not a named ENUM_DEPOSIT_STATUS value and is
        /// below 200, it tears the device down and moves to the next command only if the previous
        /// one set an error: end, cancel, close, then device reset. The result is Start's, which is
        /// whether the device ended in the online-transaction status.
        /// </summary>
        private Boolean Reset(Action<short> CountEnd = null)
        {
            this._context.LoggerService.LogChangeStatus();
            MethodInvoker method = new MethodInvoker(this._context);

            if (!Enum.IsDefined(typeof(ENUM_DEPOSIT_STATUS), this._context.DepositStatus) && this._context.DepositStatus < 200)
            {
                method.Invoke(new EndTransactionCommand(this._context));
                if (this.IsErrorCode())
                {
                    method.Invoke(new CancelTransactionCommand(this._context));
                    if (this.IsErrorCode())
                    {
                        method.Invoke(new CloseDeviceCommand(this._context));
                        if (this.IsErrorCode())
                        {
                            method.Invoke(new ResetDeviceCommand(this._context));
                        }
                    }
                }
            }

            // End returns true only if a transaction was online, which forces Close to run even
            // when the status is not DEVICE_TRANS_ENDED.
            this.Close(this.End());
            this.Open(CountEnd);
            return this.Start();
        }

        /// <summary>
        /// Ends an online transaction and falls back to a device reset if ending fails. Returns
        /// true whenever the status was DEVICE_ONLINE_TRANS_ONLINE on entry, even if both commands
        /// failed.
        /// </summary>
        public Boolean End()
        {
            this._context.LoggerService.LogChangeStatus();
            MethodInvoker method = new MethodInvoker(this._context);
            Boolean use2end = false;

            if (this._context.DepositStatus == (int)ENUM_DEPOSIT_STATUS.DEVICE_ONLINE_TRANS_ONLINE)
            {
                method.Invoke(new EndTransactionCommand(this._context));
                if (this.IsErrorCode())
                {
                    method.Invoke(new ResetDeviceCommand(this._context));
                }
                use2end = true;
            }

            return use2end;
        }

        public void Close(Boolean ForceClose)
        {
            this._context.LoggerService.LogChangeStatus();
            MethodInvoker method = new MethodInvoker(this._context);

            if (ForceClose || this._context.DepositStatus == (int)ENUM_DEPOSIT_STATUS.DEVICE_TRANS_ENDED)
            {
                method.Invoke(new CloseDeviceCommand(this._context));
                // The sub device is closed only after the main device closed without error, and
                // only when a sub port was set (SerialConfigGloryMapper fills SubComPort in
                // sub-device mode).
                if (!this.IsErrorCode() && this._context.SubComPort != "")
                {
                    method.Invoke(new CloseSubDeviceCommand(this._context));
                }
            }
        }

        /// <summary>
        /// A transaction is started only from DEVICE_ONLINE_WAITING_TRANS. The return reads
        /// DepositStatus again after the command, so it is true only if the status is then
        /// DEVICE_ONLINE_TRANS_ONLINE, which includes a device that was already online.
        /// </summary>
        private Boolean Start()
        {
            this._context.LoggerService.LogChangeStatus();
            MethodInvoker method = new MethodInvoker(this._context);

            if (this._context.DepositStatus == (int)ENUM_DEPOSIT_STATUS.DEVICE_ONLINE_WAITING_TRANS)
            {
                method.Invoke(new StartTransactionCommand(this._context));
            }

            return (this._context.DepositStatus == (int)ENUM_DEPOSIT_STATUS.DEVICE_ONLINE_TRANS_ONLINE);
        }

        private void Open(Action<short> CountEnd)
        {
            this._context.LoggerService.LogChangeStatus();
            MethodInvoker method = new MethodInvoker(this._context);

            // Opens only from a status that is not negative and is neither online state, so
            // ERROR_STATUS (-2) skips opening.
            if ((this._context.DepositStatus >= (int)ENUM_DEPOSIT_STATUS.NO_STATUS) &&
                (this._context.DepositStatus != (int)ENUM_DEPOSIT_STATUS.DEVICE_ONLINE_TRANS_ONLINE) &&
                (this._context.DepositStatus != (int)ENUM_DEPOSIT_STATUS.DEVICE_ONLINE_WAITING_TRANS))
            {
                method.Invoke(new OpenDeviceCommand(this._context));
                if (!this.IsErrorCode())
                {
                    method.Invoke(new CurrencyUpdateCommand(this._context));
                    if (!this.IsErrorCode())
                    {
                        if (CountEnd != null)
                        {
                            // The callback is stored in the context before SetCountEndEventCommand
                            // runs, and that command is given only the context. With no callback,
                            // the event is not registered.
                            this._context.OnCountEnd = new Action<short>(CountEnd);
                            method.Invoke(new SetCountEndEventCommand(this._context));
                        }
                        // Without a callback, this check sees the currency update's error code.
                        if (!this.IsErrorCode() && this._context.SubComPort != "")
                        {
                            method.Invoke(new OpenSubDeviceCommand(this._context));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Retries the reset chain up to total_attemps times, but only with the stacker at
        /// STATUS_EMPTY. Otherwise IsEmptyStackers is set true and false is returned with no device
        /// command. The appended lines form a bracketed trace of attempts and their steps.
        /// </summary>
        public Boolean Reset(ref Boolean IsEmptyStackers, int total_attemps = 1, Action<short> CountEnd = null)
        {
            Boolean Return = false;
            IsEmptyStackers = false;
            this._context.LoggerService.LogChangeStatus();

            if (_context.StackerStatus == (int)ENUM_STACKER_STATUS.STATUS_EMPTY)
            {
                this._context.LoggerService.AppendLine("{ ScriptName : Reset,  ");
                this._context.LoggerService.AppendLine("  DepositStatus : " + _context.DepositStatus + ",");
                this._context.LoggerService.AppendLine("  TotalAttemps : " + total_attemps + ",");
                this._context.LoggerService.AppendLine("  Attemps : [ ");

                for (int i = 0; i < total_attemps; i++)
                {
                    this._context.LoggerService.AppendLine("  { Attemp = " + (i + 1) + ",");
                    this._context.LoggerService.AppendLine("    Steps: [");
                    Return = this.Reset(CountEnd);
                    this._context.LoggerService.AppendLine("     ],");

                    // A successful attempt or a COMMUNICATION_ERROR stops retrying. Any other
                    // failure waits 2 seconds, also after the last attempt, so 3 failed attempts
                    // spend about 6 seconds sleeping. A total_attemps of 0 or less makes no
                    // attempt and returns false.
                    if (Return || this._context.ErrorCode == ENUM_RETURN_ERROR.COMMUNICATION_ERROR)
                    {
                        break;
                    }

                    Thread.Sleep(2000);
                }
            }
            else
            {
                this._context.LoggerService.AppendLine("{ ScriptName : Reset,  ");
                this._context.LoggerService.AppendLine("  CancelReason : 'There are some note remain on billcounter.Please remove the notes from the stackers',");
                IsEmptyStackers = true;
            }

            this._context.LoggerService.AppendLine("  Return : " + Return + "},");

            return Return;
        }

        private Boolean IsErrorCode()
        {
            // NO_ERROR is 999, so every other code, FAIL_OPEN_DEVICE (0) included, counts as an
            // error.
            return this._context.ErrorCode != ENUM_RETURN_ERROR.NO_ERROR;
        }
    }
}
