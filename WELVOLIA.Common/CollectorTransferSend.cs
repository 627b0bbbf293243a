/*
 * Sets up a transfer from one opened cashier session to another and validates it, with optional
 * kiosk parameters. Every constructor that takes ids runs CollectorTransferSendInternal, which
 * loads both sessions and stamps the date. It then calls DB_Send, which hands the fill amounts to
 * RuleValidationsSend. The DB_Insert override posts the credit from SourceCashierSession toward
 * the target through TransferCreditToCashierSession. Kiosk fields must be set before the internal
 * setup runs, and the kiosk constructor does that.
 */
namespace WELVOLIA.Common
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Data.SqlTypes;
    using Bralavia.Database;
    using Bralavia.Logger;
    using System.Xml.Xsl;
    using System.Xml.XPath;
    using WELVOLIA.Common.Domain.DTO;
    using WELVOLIA.Common.TITO;
    using Bralavia.Enums;



    public class CollectorTransferSend : CashierTransferSend
    {

        public CollectorTransferSend()
            : base()
        {
        }

        /// <summary>
        /// Returns no status. The boolean from CollectorTransferSendInternal is discarded, so
        /// callers cannot tell from construction whether setup succeeded.
        /// </summary>
        public CollectorTransferSend(Int64 IdSourceCashierSession, Int64 IdTargetCashierSession, List<CurrencyDenomination> FillAmounts)
        {
            using (DB_TRX _db_trx = new DB_TRX())
            {
                // This overload runs the collector setup below in its own transaction.
                this.CollectorTransferSendInternal(IdSourceCashierSession, IdTargetCashierSession, FillAmounts, _db_trx.SqlTransaction);
            }
        }

        /// <summary>
        /// Uses the caller's transaction for the session lookups and the send validation.
        /// </summary>
        public CollectorTransferSend(Int64 IdSourceCashierSession, Int64 IdTargetCashierSession, List<CurrencyDenomination> FillAmounts, SqlTransaction SqlTransaction)
        {
            this.CollectorTransferSendInternal(IdSourceCashierSession, IdTargetCashierSession, FillAmounts, SqlTransaction);
        }
        public CollectorTransferSend(Int64 IdSourceCashierSession, Int64 IdTargetCashierSession, List<CurrencyDenomination> FillAmounts, SqlTransaction SqlTransaction, Boolean IsKioskTransfer, OperationCode KioskOperationCode, CASHIER_MOVEMENT KioskCashierMovement, Boolean IsKioskRedemptionTransfer = false)
        {
            // The kiosk fields are assigned before the internal setup so that the validation and
            // any later DB_Insert see them.
            this.IsKioskTransfer = IsKioskTransfer;
            this.KioskCashierMovement = KioskCashierMovement;
            this.KioskOperationCode = KioskOperationCode;
            this.IsKioskRedemptionTransfer = IsKioskRedemptionTransfer;

            this.CollectorTransferSendInternal(IdSourceCashierSession, IdTargetCashierSession, FillAmounts, SqlTransaction);
        }

        public static String Concept()
        {
            if (Misc.IsGamingHallModeEnabled())
            {
                return Resource.String("STR_GH_TRANSFER_OUTPUT");
            }
            else
            {
                return Resource.String("STR_TRANSFER_SEND_CONCEPT");
            }
        } // Concept

        #region " INHERITED "

        /// <summary>
        /// Posts the transfer from the source session to the target id. The boolean from
        /// TransferCreditToCashierSession is passed straight through.
        /// </summary>
        internal override Boolean DB_Insert(SqlTransaction SqlTrx)
        {
            // Simulate the transfer in the CashierSessions
            if (!TransferCreditToCashierSession(SourceCashierSession, IdTargetCashierSession, FillAmounts, SqlTrx, null, this.IsKioskTransfer, this.KioskOperationCode, this.KioskCashierMovement, true))
            {
                return false;
            }

            return true;

        } // DB_Insert

        /// <summary>
        /// Runs the send validation in a DB_TRX owned by this method.
        /// </summary>
        internal Boolean DB_Send()
        {
            using (DB_TRX _db_trx = new DB_TRX())
            {
                return this.DB_Send(_db_trx.SqlTransaction);
            }
        }

        internal Boolean DB_Send(SqlTransaction SqlTrx)
        {
            // Sending here means running RuleValidationsSend on the fill amounts and both
            // sessions, and its result is returned unchanged.
            return RuleValidationsSend(FillAmounts, SourceCashierSession, IdTargetCashierSession, SqlTrx);
        } // DB_Send()

        /// <summary>
        /// Stores the ids and amounts first, then stops with false at the first failing step:
        /// missing source, missing target, failed validation, or any exception.
        /// </summary>
        internal Boolean CollectorTransferSendInternal(Int64 IdSourceCashierSession, Int64 IdTargetCashierSession, List<CurrencyDenomination> FillAmounts, SqlTransaction SqlTrx)
        {
            try
            {
                this.IdSourceCashierSession = IdSourceCashierSession;
                this.IdTargetCashierSession = IdTargetCashierSession;
                this.FillAmounts = FillAmounts;

                this.SourceCashierSession = GetOpenedCashierSessionById(IdSourceCashierSession, SqlTrx); 
                if (this.SourceCashierSession == null)
                {
                    Log.Message("CashierTransferSendInternal(): Invalid source session.");
                    return false;
                }

                this.TargetCashierSession = GetOpenedCashierSessionById(IdTargetCashierSession, SqlTrx);
                if (this.TargetCashierSession == null)
                {
                    Log.Message("CashierTransferSendInternal(): Invalid target session.");
                    return false;
                }

                // On the sending side, the source session is authorized by its own user. The
                // receiving side uses the target's user instead.
                this.SourceCashierSession.AuthorizedByUserId = this.SourceCashierSession.UserId;
                this.SourceCashierSession.AuthorizedByUserName = this.SourceCashierSession.UserName;

                // The date is stamped before validation, so DB_Send sees it.
                this.Date = WGDB.Now;

                if (!DB_Send(SqlTrx))
                {
                    Log.Message("CashierTransferSendInternal(): Error on save send on DataBase.");
                    return false;
                }

                return true;
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            return false;

        } // CollectorTransferSendInternal

        #endregion
    }
}
