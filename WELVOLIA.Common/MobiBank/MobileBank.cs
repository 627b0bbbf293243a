/*
 * Records and drives mobile bank recharge requests in the MOBIBANK_REQUEST table and tells
 * terminals about them through queued WCP commands. A request is inserted as PENDING together with
 * its terminal's bank and area. It can then be cancelled per account while PENDING or ACTIVE,
 * moved to another status, given a payment type, or read back by id.
 * NotifyRechargeAndUpdateRequestStatus reads the request, queues a recharge notification for its
 * terminal and marks the request TERMINATED when the reported status is OK. Most methods run in
 * the caller's SqlTransaction and leave the commit to it; the read by id and the cancel overload
 * without a transaction open their own DB_TRX. The public methods catch and log exceptions and
 * return false instead of throwing.
 */
using System;
using System.Linq;
using System.Text;
using WELVOLIA.Common;
using System.Xml.Serialization;
using System.Data.SqlClient;
using System.Data;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common.MobiBank
{
    public class MobiBankRecharge
    {
        /// <summary>
        /// Looks up the terminal first so the row can carry its bank and area, and returns false
        /// without inserting if that lookup fails. Success needs exactly one inserted row. Both the
        /// request time and the elapsed-time column get the server clock.
        /// </summary>
        public bool DB_MobiBankInsertRecharge(Int32 TerminalId, Int64 AccountId, SqlTransaction SqlTrx)
        {
            StringBuilder _str_bld;
            Terminal.TerminalInfo _terminal_info;
            
            _str_bld = new StringBuilder();
            // This instance is always replaced, because the out argument below must assign it.
            _terminal_info = new Terminal.TerminalInfo();
            
            try
            {
                if (! Terminal.Trx_GetTerminalInfo(TerminalId, out _terminal_info, SqlTrx))
                {
                    Log.Error(String.Format("DB_MobiBankInsertRecharge() ==> Trx_GetTerminalInfo() failed: TerminalId: {0}; AccountId: {1} ", TerminalId, AccountId));

                    return false;
                }

                _str_bld.AppendLine(" INSERT INTO   MOBIBANK_REQUEST         ");
                _str_bld.AppendLine("             ( MBR_TERMINAL_ID          ");
                _str_bld.AppendLine("             , MBR_ACCOUNT_ID           ");
                _str_bld.AppendLine("             , MBR_TIME_REQUEST         ");
                _str_bld.AppendLine("             , MBR_STATUS_ID            ");
                _str_bld.AppendLine("             , MBR_BANK_ID              ");
                _str_bld.AppendLine("             , MBR_AREA_ID              ");
                _str_bld.AppendLine("             , MBR_ELAPSED_TIME_REQUEST ");
                _str_bld.AppendLine("             )                          ");
                _str_bld.AppendLine("      VALUES (  @pTerminalId            ");
                _str_bld.AppendLine("              , @pAccountId             ");
                _str_bld.AppendLine("              , GETDATE()               ");
                _str_bld.AppendLine("              , @pStatus                ");
                _str_bld.AppendLine("              , @pBankId                ");
                _str_bld.AppendLine("              , @pBankAreaId            ");
                _str_bld.AppendLine("              , GETDATE()               ");
                _str_bld.AppendLine("             )                          ");

                using (SqlCommand _update_command = new SqlCommand(_str_bld.ToString(), SqlTrx.Connection, SqlTrx))
                {
                    _update_command.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
                    _update_command.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
                    _update_command.Parameters.Add("@pStatus", SqlDbType.Int).Value = (Int32)MobileBankStatusRequestRechare.PENDING;
                    _update_command.Parameters.Add("@pBankId", SqlDbType.Int).Value = _terminal_info.BankId;
                    _update_command.Parameters.Add("@pBankAreaId", SqlDbType.Int).Value = _terminal_info.BankAreaId;

                    // Any other affected-row count falls through to the false return with nothing
                    // logged.
                    if (_update_command.ExecuteNonQuery() == 1)
                    {
                        return true;
                    }
                }
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            return false;

        } //MobiBankInsertRecharge

        /// <summary>
        /// Opens its own DB_TRX, so it does not join any transaction the caller holds. The out
        /// object is never null: with no matching row it keeps its defaults and the method returns
        /// false.
        /// </summary>
        public bool DB_GetMobiBankRequestInfo(Int64 RequestId, out MobiBankRequestInfoData MBRequestInfoData)
        {
            MBRequestInfoData = new MobiBankRequestInfoData();
            try
            {
                using (DB_TRX _db_trx = new DB_TRX())
                {
                    using (SqlCommand _update_command = new SqlCommand(GetMobileBankRequestInfoDataQuery(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
                    {
                        _update_command.Parameters.Add("@pId", SqlDbType.BigInt).Value = RequestId;
                        using (SqlDataReader _reader = _update_command.ExecuteReader())
                        {
                            if (_reader.Read())
                            {
                                // Columns are read by position, so their order must match
                                // GetMobileBankRequestInfoDataQuery. Null ids become 0.
                                MBRequestInfoData.RequestId =  _reader[0] == DBNull.Value ? 0 : Convert.ToInt64(_reader[0]);
                                MBRequestInfoData.TerminalId = _reader[1] == DBNull.Value ? 0 : Convert.ToInt32(_reader[1]);
                                MBRequestInfoData.AccountId = _reader[2] == DBNull.Value ? 0 : Convert.ToInt64(_reader[2]);
                                // A null request time becomes the current local time, not null,
                                // even though the property is nullable.
                                MBRequestInfoData.TimeRequest = _reader[3] == DBNull.Value ? DateTime.Now as DateTime? : Convert.ToDateTime(_reader[3]);
                                // A null status maps to enum value 0.
                                MBRequestInfoData.StatusId = (MobileBankStatusRequestRechare)(_reader[4] == DBNull.Value ? 0 : Convert.ToInt32(_reader[4]));
                                // A null amount becomes 0, so Amount always has a value after a
                                // row is read.
                                MBRequestInfoData.Amount = (_reader[5] == DBNull.Value ? decimal.Zero : Convert.ToDecimal(_reader[5])) as decimal?;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        return true;
                    }
                }
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }
            return false;
        } 
        /// <summary>
        /// Cancels in one statement every PENDING or ACTIVE request of the account and stores the
        /// reason. It returns true even when no row matched.
        /// </summary>
        public bool DB_MobiBankCancelRecharges(Int64 AccountId, MobileBankStatusCancelReason CancelReason, SqlTransaction SqlTrx)
        {
            StringBuilder _str_bld;

            _str_bld = new StringBuilder();

            try
            {
                _str_bld.AppendLine(" UPDATE   MOBIBANK_REQUEST                                      ");
                _str_bld.AppendLine("    SET   MBR_STATUS_ID   =   @pNewStatus                       ");
                _str_bld.AppendLine("        , MBR_REASON      =   @pReason                          ");
                _str_bld.AppendLine("   WHERE  MBR_ACCOUNT_ID  =   @pAccountId                       ");
                _str_bld.AppendLine("     AND  MBR_STATUS_ID   IN  (@pStatusWhere1, @pStatusWhere2)  ");

                using (SqlCommand _update_command = new SqlCommand(_str_bld.ToString(), SqlTrx.Connection, SqlTrx))
                {
                    _update_command.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
                    _update_command.Parameters.Add("@pReason", SqlDbType.Int).Value = (Int32)CancelReason;
                    _update_command.Parameters.Add("@pNewStatus", SqlDbType.Int).Value = (Int32)MobileBankStatusRequestRechare.CANCELED;
                    _update_command.Parameters.Add("@pStatusWhere1", SqlDbType.Int).Value = (Int32)MobileBankStatusRequestRechare.PENDING;
                    _update_command.Parameters.Add("@pStatusWhere2", SqlDbType.Int).Value = (Int32)MobileBankStatusRequestRechare.ACTIVE;

                    _update_command.ExecuteNonQuery();

                    return true;
                }
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            return false;

        } // MobiBankCancelRecharges
        /// <summary>
        /// Sets the status of one request by id. Since the affected-row count is not checked, true
        /// does not mean the request existed.
        /// </summary>
        public bool DB_MobiBankUpdateStatus(Int64 RequestId, MobileBankStatusRequestRechare Status, SqlTransaction SqlTrx)
        {
            StringBuilder _str_bld;

            _str_bld = new StringBuilder();

            try
            {
                _str_bld.AppendLine(" UPDATE   MOBIBANK_REQUEST                                      ");
                _str_bld.AppendLine("    SET   MBR_STATUS_ID   =   @pNewStatus                       ");                
                _str_bld.AppendLine("   WHERE  MBR_ID  =   @pId                       ");

                using (SqlCommand _update_command = new SqlCommand(_str_bld.ToString(), SqlTrx.Connection, SqlTrx))
                {
                    _update_command.Parameters.Add("@pId", SqlDbType.BigInt).Value = RequestId;
                    _update_command.Parameters.Add("@pNewStatus", SqlDbType.Int).Value = Status;


                    _update_command.ExecuteNonQuery();

                    return true;
                }
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            return false;

        } // DB_MobiBankUpdateStatus
        /// <summary>
        /// Stores the payment type in MBR_BANK_TRANSACTION_TYPE. As with the status update, the
        /// affected-row count is not checked.
        /// </summary>
        public bool DB_MobiBankUpdatePaymentType(Int64 RequestId, Int32 Type , SqlTransaction SqlTrx)
        {
            StringBuilder _str_bld;

            _str_bld = new StringBuilder();

            try
            {
                _str_bld.AppendLine(" UPDATE   MOBIBANK_REQUEST                                      ");
                _str_bld.AppendLine("    SET   MBR_BANK_TRANSACTION_TYPE   =   @Type                       ");
                _str_bld.AppendLine("   WHERE  MBR_ID  =   @pId                       ");

                using (SqlCommand _update_command = new SqlCommand(_str_bld.ToString(), SqlTrx.Connection, SqlTrx))
                {
                    _update_command.Parameters.Add("@pId", SqlDbType.BigInt).Value = RequestId;
                    _update_command.Parameters.Add("@Type", SqlDbType.Int).Value = Type;


                    _update_command.ExecuteNonQuery();

                    return true;
                }
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            return false;

        } // DB_MobiBankUpdatePaymentType
        /// <summary>
        /// Builds the notification XML from the stored request and queues it as a WCP command for
        /// that request's terminal inside SqlTrx. The request is read through
        /// DB_GetMobiBankRequestInfo, which uses its own transaction rather than SqlTrx. The return
        /// value says whether the command was queued.
        /// </summary>
        public bool NotifyRechargeAndUpdateRequestStatus(Int64 RequestId, MobileBankRechargeintoEGMStatus Status,SqlTransaction SqlTrx)
        {
            MobiBankRequestInfoData _mb_respones_info;
            Boolean _success_send_request;
            StringBuilder _str_bld;
            string _amount;
 
            _success_send_request = false;
            _str_bld = new StringBuilder();
            // Stays "0" only if the amount has no value.
            _amount = "0";
            try
            {
                if(!DB_GetMobiBankRequestInfo(RequestId,out _mb_respones_info))
                {
                    Log.Error("NotifyRechargeAndUpdateRequestStatus. Can´t get request info.");
                    return false;
                }

                // The placeholders {0} to {2} are filled below by String.Format with the account
                // id, the status number and the amount.
                _str_bld.Append("<WCP_MsgMobiBankRechargeNotification>");
                _str_bld.Append("<AccountId>{0}</AccountId>");
                _str_bld.Append("<Parameters>");
                _str_bld.Append("<TransferType>{1}</TransferType>");
                _str_bld.Append("<TransferAmount>{2}</TransferAmount>");
                _str_bld.Append("</Parameters>");
                _str_bld.Append("</WCP_MsgMobiBankRechargeNotification>");
                if (_mb_respones_info.Amount.HasValue)
                {
                    // The amount is sent in hundredths and truncated toward zero: 12.345 becomes
                    // 1234. Decimal.ToInt32 throws for amounts above about 21.4 million before
                    // scaling, and that exception ends in the catch.
                    _amount = Decimal.ToInt32(_mb_respones_info.Amount.Value * 100).ToString();
                }
                
                string _mensaje_xml = String.Format(_str_bld.ToString(), _mb_respones_info.AccountId.ToString(), ((int)Status), _amount);

                _success_send_request = WcpCommands.InsertWcpCommand(_mb_respones_info.TerminalId, WCP_CommandCode.WCP_CmdMobiBankRechargeNotification, _mensaje_xml, SqlTrx);

                if (_success_send_request)
                {
                    // Statuses other than OK are still sent to the terminal, but they leave the
                    // request's stored status unchanged.
                    if (Status == MobileBankRechargeintoEGMStatus.OK)
                    {
                        // Its result is not checked, so the method still returns true once the
                        // command was queued.
                        DB_MobiBankUpdateStatus(RequestId, MobileBankStatusRequestRechare.TERMINATED, SqlTrx);
                    }
                }
                else
                {
                    Log.Error("NotifyRechargeAndUpdateRequestStatus. Can´t insert WCP_MsgMobiBankRechargeNotification command in WCP.");
                    
                }
               
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
                return false;
            }

            return _success_send_request;
        } // NotifyRechargeAndUpdateRequestStatus

        #region Private methods
        /// <summary>
        /// Selects one request by MBR_ID; only the first row returned is read.
        /// </summary>
        private string GetMobileBankRequestInfoDataQuery()
        {
            StringBuilder _sql = new StringBuilder();

            _sql.AppendLine("          SELECT   MBR_ID                 ");
            _sql.AppendLine("                 , MBR_TERMINAL_ID        ");
            _sql.AppendLine("                 , MBR_ACCOUNT_ID         ");
            _sql.AppendLine("                 , MBR_TIME_REQUEST       ");
            _sql.AppendLine("                 , MBR_STATUS_ID          ");
            _sql.AppendLine("                 , MBR_AMOUNT             ");
            _sql.AppendLine("            FROM   MOBIBANK_REQUEST       ");
            _sql.AppendLine("           WHERE   MBR_ID  =  @pId        ");

            return _sql.ToString();
        }
        #endregion
        
        /// <summary>
        /// Opens its own DB_TRX and queues the cancel command through the transaction overload. It
        /// commits only when queuing succeeded; otherwise it logs a warning and leaves the
        /// transaction uncommitted.
        /// </summary>
        public static bool InsertWCPCommand_CancelRequest(int terminalId, long accountId)
        {
            bool _result = false;
            StringBuilder _sb = new StringBuilder();

            try
            {
                using (DB_TRX _db_trx = new DB_TRX())
                {
                    _result = InsertWCPCommand_CancelRequest(terminalId, accountId, _db_trx.SqlTransaction);
                    if (_result)
                    {
                        _db_trx.Commit();
                    }
                    else
                    {
                        Log.Warning("BralaviaMobileBankService.InsertWCPCommand_CancelRequest: Can't cancel request. TerminalId:" + terminalId.ToString());
                    }
                }

                return _result;
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                Log.Warning("BralaviaMobileBankService.InsertWCPCommand_CancelRequest: Error to send WCP Command (Cancel request).");
                return _result;
            }
        }

        /// <summary>
        /// Queues a cancel-request message for the terminal within Trx and leaves the commit to the
        /// caller. The cancel reason is the fixed value 3. A false result from queuing is returned
        /// without logging.
        /// </summary>
        public static bool InsertWCPCommand_CancelRequest(int terminalId, long accountId, SqlTransaction Trx)
        {
            bool _result = false;
            StringBuilder _sb = new StringBuilder();

            try
            {
                _sb.Append("<WCP_MsgMobiBankCancelRequest>");
                _sb.Append("<AccountId>" + accountId.ToString() + "</AccountId>");
                _sb.Append("<Parameters>");
                _sb.Append("<CancelReason>" + 3.ToString() + "</CancelReason>");
                _sb.Append("</Parameters>");
                _sb.Append("</WCP_MsgMobiBankCancelRequest>");

                _result = WcpCommands.InsertWcpCommand(terminalId, WCP_CommandCode.WCP_CmdMobiBankCancelRequest, _sb.ToString(), Trx);

                return _result;
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                Log.Warning("BralaviaMobileBankService.InsertWCPCommand_CancelRequest: Error to send WCP Command (Cancel request).");
                return _result;
            }

        }
        
    }
    /// <summary>
    /// Holds one MOBIBANK_REQUEST row as read by DB_GetMobiBankRequestInfo. When a row is found,
    /// that reader gives the nullable Amount and TimeRequest values, never null.
    /// </summary>
    public class MobiBankRequestInfoData
    {
        public Int64 RequestId { get; set; }
        public Int32 TerminalId { get; set; }
        public Int64 AccountId { get; set; }
        public MobileBankStatusRequestRechare StatusId { get; set; }
        public decimal? Amount { get; set; }
        public DateTime? TimeRequest { get; set; }
    }
}
