/*
 * Loads a cashier session transfer row by id and applies it to the receiving cashier session. It
 * also lists the transfers still waiting for a given target session. Each constructor that takes
 * an id fills the object through DB_Read, using either its own DB_TRX or the caller's transaction.
 * DB_Read fills the ids, amounts, status, denomination detail and both opened sessions.
 * ReceiveTransfer then calls the inherited Save, and the DB_Update override posts the credit to
 * TargetCashierSession through ReceiveCreditFromCashierSession. The static Concept gives the
 * movement label, and its text depends on gaming hall mode.
 */
namespace WELVOLIA.Common
{
    using Bralavia.Database;
    using Bralavia.Logger;

    using System;
    using System.Text;
    using System.Data.SqlClient;
    using System.Collections.ObjectModel;
    using System.Data;
    using System.Data.Common;
    using System.Xml.Xsl;
    using System.Xml.XPath;
    using System.Data.SqlTypes;
    using System.Xml.Schema;
    using WELVOLIA.Common.Domain.DTO;
    using WELVOLIA.Common.TITO;
    using System.Windows.Forms;

    /// <summary>
    /// A transfer seen from the receiving side. By default it is built with the kiosk redemption
    /// flag false, which is passed to the base constructor.
    /// </summary>
    public class CollectorTransferReceive : CashierTransfer
    {

        public CollectorTransferReceive() : base(false)
        {
        }

        /// <summary>
        /// Loads the transfer inside a DB_TRX owned by this constructor, so the read does not join
        /// any transaction the caller may hold. The boolean result of DB_Read is not kept.
        /// </summary>
        public CollectorTransferReceive(Int64 TransferId) : base(false)
        {
            this.Id = TransferId;

            using (DB_TRX _db_trx = new DB_TRX())
            {
                this.DB_Read(_db_trx.SqlTransaction);
            }
        }

        /// <summary>
        /// Reads inside the caller's transaction and forwards the kiosk redemption flag to the base
        /// constructor.
        /// </summary>
        public CollectorTransferReceive(Int64 TransferId, SqlTransaction SqlTrx, Boolean IsKioskRedemptionTransfer = false) : base(IsKioskRedemptionTransfer)
        {
            this.Id = TransferId;
            this.DB_Read(SqlTrx);
        }

        public Boolean ReceiveTransfer()
        {
            try
            {
                // An object that was never loaded has nothing to receive, so it is rejected before
                // Save is reached.
                if (this.IsNew)
                {
                    Log.Message("ReceiveTransfer(): Invalid transfer to receive.");

                    return false;
                }

                // The result of the inherited Save is returned as is. An exception from it is
                // logged below and turned into false.
                return this.Save();
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            return false;

        } // ReceiveTransfer

        /// <summary>
        /// Runs the pending-transfer query in a DB_TRX opened and disposed here.
        /// </summary>
        public static Collection<CollectorTransferReceive> GetPendingTransfers(Int64 IdCashierSession)
        {
            using (DB_TRX _db_trx = new DB_TRX())
            {
                return GetPendingTransfersInternal(IdCashierSession, _db_trx.SqlTransaction);
            }
        } // GetPendingTransfers

        /// <summary>
        /// Returns the transfers aimed at IdCashierSession whose status column equals 1. It returns
        /// null, not an empty collection, when no row matches.
        /// </summary>
        private static Collection<CollectorTransferReceive> GetPendingTransfersInternal(Int64 IdCashierSession, SqlTransaction SqlTrx)
        {
            CollectorTransferReceive _transfer;
            Collection<CollectorTransferReceive> _collection;

            _collection = null;

            try
            {
                StringBuilder _str_sql = new StringBuilder();

                _str_sql.AppendLine("  SELECT   CST_TRANSFER_ID                          ");
                _str_sql.AppendLine("    FROM   CASHIER_SESSION_TRANSFER                 ");
                _str_sql.AppendLine("   WHERE   CST_SESSION_TARGET_ID  = @pTargetSession ");
                _str_sql.AppendLine("     AND   CST_STATUS             = @pStatus        ");

                using (SqlCommand _sql_cmd = new SqlCommand(_str_sql.ToString(), SqlTrx.Connection, SqlTrx))
                {
                    _sql_cmd.Parameters.Add("@pTargetSession", SqlDbType.BigInt).Value = IdCashierSession;
                    _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = 1;

                    using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
                    {
                        while (_reader.Read())
                        {
                            // Each row is fully loaded by the single-id constructor, which opens
                            // its own DB_TRX while this reader is still open on SqlTrx.
                            _transfer = new CollectorTransferReceive((Int64)_reader[0]);

                            // The collection is created only on the first row. With zero rows, the
                            // method returns null.
                            if (_collection == null)
                            {
                                _collection = new Collection<CollectorTransferReceive>();
                            }

                            _collection.Add(_transfer);
                        }
                    }
                }// using SqlCommand
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                Log.Warning("Exception throw: Error reading pending transfer collection. CST_SESSION_TARGET_ID: " +
                    IdCashierSession.ToString());
            }

            // After an exception, this returns null or the transfers already added before the
            // failure.
            return _collection;

        } // GetPendingTransfersInternal

        public static String Concept()
        {
            if (Misc.IsGamingHallModeEnabled())
            {
                return Resource.String("STR_GH_TRANSFER_INPUT");
            }
            else
            {
                return Resource.String("STR_TRANSFER_RECEIVE_CONCEPT");
            }
        } // Concept

        #region " INHERITED "

        /// <summary>
        /// Applies the loaded transfer to the target session. CashierTransferInfo is filled lazily,
        /// so a value set earlier is reused.
        /// </summary>
        internal override Boolean DB_Update(SqlTransaction SqlTrx)
        {
            if (this.CashierTransferInfo == null)
            {
                this.CashierTransferInfo = this.GetCashierSessionTransferInfo();
            }

            // Simulate the transfer in the CashierSessions
            if (!ReceiveCreditFromCashierSession(TargetCashierSession, this.CashierTransferInfo, null, SqlTrx, this.IsKioskTransfer, this.KioskOperationCode, this.KioskCashierMovement, true))
            {
                // The boolean from ReceiveCreditFromCashierSession is the whole result, and false
                // is returned when it fails.
                return false;
            }

            return true;

        } // DB_Update

        /// <summary>
        /// Fills this object from the CASHIER_SESSION_TRANSFER row matching this.Id. It returns
        /// false when no row matches or when anything throws, and true only after both sessions are
        /// loaded.
        /// </summary>
        internal override Boolean DB_Read(SqlTransaction SqlTrx)
        {
            StringBuilder _str_sql;

            try
            {
                _str_sql = new StringBuilder();

                _str_sql.AppendLine(" SELECT   CST_TRANSFER_ID                   ");
                _str_sql.AppendLine("        , CST_SESSION_SOURCE_ID             ");
                _str_sql.AppendLine("        , CST_SESSION_TARGET_ID             ");
                _str_sql.AppendLine("        , CST_STATUS                        ");
                _str_sql.AppendLine("        , CST_OPERATION_SOURCE_ID           ");
                _str_sql.AppendLine("        , CST_OPERATION_TARGET_ID           ");
                _str_sql.AppendLine("        , CST_DATE                          ");
                _str_sql.AppendLine("        , CST_AMOUNT                        ");
                _str_sql.AppendLine("        , CST_DENOMINATION_DETAIL           ");
                _str_sql.AppendLine("   FROM   CASHIER_SESSION_TRANSFER          ");
                _str_sql.AppendLine("   WHERE  CST_TRANSFER_ID  =  @pTransferId  ");

                using (SqlCommand _sql_cmd = new SqlCommand(_str_sql.ToString(), SqlTrx.Connection, SqlTrx))
                {
                    _sql_cmd.Parameters.Add("@pTransferId", SqlDbType.BigInt).Value = this.Id;

                    using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
                    {
                        if (!_reader.Read())
                        {
                            return false;
                        }

                        this.IdSourceCashierSession = (Int64)_reader["CST_SESSION_SOURCE_ID"];
                        this.IdTargetCashierSession =  (Int64)_reader["CST_SESSION_TARGET_ID"];

                        this.IdSourceCashierOperation = (Int64)_reader["CST_OPERATION_SOURCE_ID"];
                        // A target operation id that is still NULL in the database is stored as 0.
                        this.IdTargetCashierOperation = _reader["CST_OPERATION_TARGET_ID"].Equals(DBNull.Value) ? 0 : (Int64)_reader["CST_OPERATION_TARGET_ID"];

                        this.Date = (DateTime)_reader["CST_DATE"];
                        this.Amount = (Decimal)_reader["CST_AMOUNT"];
                        // The integer status column is cast directly to
                        // CashierSessionTransferStatus.
                        this.State = (CashierSessionTransferStatus)_reader["CST_STATUS"];

                        // The denomination detail column holds XML that is turned into the
                        // FillAmounts list.
                        this.FillAmounts = XMLList.XMLToList<CurrencyDenomination>((String)_reader["CST_DENOMINATION_DETAIL"]);
                    }
                }

                // Both sessions are looked up only after the reader is disposed. Any exception
                // from these lookups or the assignments that follow is caught below, and the
                // method returns false.
                this.SourceCashierSession = GetOpenedCashierSessionById(this.IdSourceCashierSession, SqlTrx); 
                this.TargetCashierSession = GetOpenedCashierSessionById(this.IdTargetCashierSession, SqlTrx);
                // Both sessions record the target session's user as the authorizer, so the
                // receiving cashier authorizes the transfer.
                this.SourceCashierSession.AuthorizedByUserId = this.TargetCashierSession.UserId;
                this.SourceCashierSession.AuthorizedByUserName = this.TargetCashierSession.UserName;
                
                this.TargetCashierSession.AuthorizedByUserId = this.TargetCashierSession.UserId;
                this.TargetCashierSession.AuthorizedByUserName = this.TargetCashierSession.UserName;
                return true;
            }

            catch (Exception ex)
            {
                Log.Warning(String.Format("DB_Read(): Error reading Cashier Session. TransferId: {0}", this.Id.ToString()));
                Log.Exception(ex);
            }

            return false;

        } // DB_Read
        #endregion

    } // CollectorTransferReceive

}
