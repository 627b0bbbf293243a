/*
 * Static wrappers that record PlaySafe terminal events and read PlaySafe state by calling stored
 * procedures. The event writers, the status readers and TerminalIsPlayable run on the caller's
 * SqlTransaction connection, so their writes commit or roll back with the caller's work.
 * ProcessPending and the pending-notification query use a plain connection instead. Every method
 * catches its own exceptions, logs them and returns false, so callers must check the Boolean
 * result rather than expect a throw. CheckPlayableAndCloseReserve builds on TerminalIsPlayable and
 * then closes any reserve that the procedure reports through TerminalReservation.CloseReserve.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Logger;

namespace WELVOLIA.Common.PlaySafe
{   

        /// <summary>
        /// Holds no state: every member is static, and each call opens and disposes its own
        /// SqlCommand.
        /// </summary>
        public class PlaySafeBussinesLogic
        {
            /// <summary>
            /// Queues a pending PlaySafe event for a terminal, sending the Reason enum as an Int
            /// parameter; returns false only when the procedure call throws.
            /// </summary>
            public static Boolean InsertPendingEvent(Int32 TerminalId, PlaySafeCommon.Events Reason, SqlTransaction SqlTrx)
            {

                try
                {
                    // When PlaySafe is disabled, nothing is written but true is still returned, so
                    // callers treat a disabled feature as success.
                    if (!WELVOLIA.CommonA.Misc.IsPlaySafeEnabled())
                    {
                        return true;
                    }

                    // The command uses the transaction's own connection so the insert joins it; a
                    // null SqlTrx throws here, and the catch turns that into a false result.
                    using (SqlCommand _sql_command = new SqlCommand("SP_PSv2_01_InsertPending", SqlTrx.Connection, SqlTrx))
                    {
                        _sql_command.CommandType = CommandType.StoredProcedure;
                        _sql_command.Parameters.Add("@TerminalId", SqlDbType.Int).Value = TerminalId;
                        _sql_command.Parameters.Add("@Reason", SqlDbType.Int).Value = Reason;
                        // This method always sends @Data as NULL.
                        _sql_command.Parameters.Add("@Data", SqlDbType.Int).Value = DBNull.Value;

                        _sql_command.ExecuteNonQuery();
                    }

                    return true;
                }
                catch (Exception _ex)
                {
                    Log.Exception(_ex);
                }

                return false;
            } // InsertPendingEvent


            /// <summary>
            /// Reports a play session starting or ending for a terminal; the disabled and failure
            /// handling is the same as in InsertPendingEvent.
            /// </summary>
            public static Boolean InsertEventPlaySessionStatusChanged(Int32 TerminalId, Boolean Started, SqlTransaction SqlTrx)
            {

                try
                {
                    if (!WELVOLIA.CommonA.Misc.IsPlaySafeEnabled())
                    {
                        return true;
                    }

                    using (SqlCommand _sql_command = new SqlCommand("SP_PSv2_00_PlaySessionStatusChanged", SqlTrx.Connection, SqlTrx))
                    {
                        _sql_command.CommandType = CommandType.StoredProcedure;
                        _sql_command.Parameters.Add("@TerminalId", SqlDbType.Int).Value = TerminalId;
                        // The mapping is inverted relative to the flag: Started true sends 0 and
                        // Started false sends 1.
                        _sql_command.Parameters.Add("@PsNewStatus", SqlDbType.Int).Value = Started ? 0 : 1;

                        _sql_command.ExecuteNonQuery();
                    }

                    return true;
                }
                catch (Exception _ex)
                {
                    Log.Exception(_ex);
                }

                return false;
            } // InsertEventPlaySessionStatusChanged


            /// <summary>
            /// Records a card insertion with its type and external track data; CardInserted calls
            /// this after its own enabled check.
            /// </summary>
            public static Boolean InsertEventCardInserted(Int32 TerminalId, WCP_CardTypes CardType, String ExternalTrackData, SqlTransaction SqlTrx)
            {

                try
                {
                    if (!WELVOLIA.CommonA.Misc.IsPlaySafeEnabled())
                    {
                        return true;
                    }

                    using (SqlCommand _sql_command = new SqlCommand("SP_PSv2_00_CardInserted", SqlTrx.Connection, SqlTrx))
                    {
                        _sql_command.CommandType = CommandType.StoredProcedure;
                        _sql_command.Parameters.Add("@TerminalId", SqlDbType.Int).Value = TerminalId;
                        _sql_command.Parameters.Add("@CardType", SqlDbType.Int).Value = CardType;
                        // The track data parameter is declared as NVarChar with a size of 50
                        // characters.
                        _sql_command.Parameters.Add("@Trackdata", SqlDbType.NVarChar, 50).Value = ExternalTrackData;

                        _sql_command.ExecuteNonQuery();
                    }

                    return true;
                }
                catch (Exception _ex)
                {
                    Log.Exception(_ex);
                }

                return false;
            } // InsertEventCardInserted
            

            /// <summary>
            /// Runs the pending-event processor on an already open connection with no transaction
            /// and no PlaySafe-enabled check, so it runs even when the feature is off.
            /// </summary>
            public static Boolean ProcessPending(SqlConnection SqlCon)
            {
                try
                {
                    using (SqlCommand _sql_command = new SqlCommand("SP_PSv2_00_ProcessPending", SqlCon))
                    {
                        _sql_command.CommandType = CommandType.StoredProcedure;
                        _sql_command.ExecuteNonQuery();
                    }
                    return true;
                }
                catch (Exception _ex)
                {
                    Log.Exception(_ex);
                }

                return false;

            } // ProcessPending

            /// <summary>
            /// Terminals is created before the try block, so it is never null. On failure it is
            /// empty, or it holds the rows read before the error.
            /// </summary>
            public static Boolean GetTerminalsPendingNotifyConnectedToThisServer(SqlConnection SqlCon, out List<Int32> Terminals)
            {
                Terminals = new List<Int32>();
                try
                {
                    using (SqlCommand _sql_command = new SqlCommand("SP_PSv2_00_TerminalsPendingNotification ", SqlCon))
                    {
                        _sql_command.CommandType = CommandType.StoredProcedure;
                        // Restricts the query to terminals tied to this machine's name as reported
                        // by Environment.MachineName.
                        _sql_command.Parameters.Add("@serverName", SqlDbType.NVarChar).Value = Environment.MachineName;

                        using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
                        {
                            while (_sql_reader.Read())
                            {
                                // Only the first column is read, and it must be an int.
                                Terminals.Add(_sql_reader.GetInt32(0));
                            }
                        }
                    }
                    return true;
                }
                catch (Exception _ex)
                {
                    Log.Exception(_ex);
                }

                return false;

            } // GetTerminalsPendingNotifyConnectedToThisServer

      
            
            /// <summary>
            /// CurrentStatus stays -1 when PlaySafe is disabled (which still returns true), when
            /// the procedure returns NULL, or when an error occurs.
            /// </summary>
            public static Boolean GetStatus(Int32 TerminalId, SqlTransaction SqlTrx, out Int32 CurrentStatus)
            {
                CurrentStatus = -1;
                try
                {
                    if (!WELVOLIA.CommonA.Misc.IsPlaySafeEnabled())
                    {
                        return true;
                    }

                    using (SqlCommand _sql_command_aux = new SqlCommand("SP_PlaySafe_GetStatus", SqlTrx.Connection, SqlTrx))
                    {
                        _sql_command_aux.CommandType = CommandType.StoredProcedure;
                        _sql_command_aux.Parameters.Add("@TerminalId", SqlDbType.Int).Value = TerminalId;
                        _sql_command_aux.Parameters.Add("@CurrentStatus", SqlDbType.Int).Direction = ParameterDirection.Output;

                        _sql_command_aux.ExecuteNonQuery();

                        if (_sql_command_aux.Parameters["@CurrentStatus"].Value != DBNull.Value)
                        {
                            // Convert.ToInt32 accepts any numeric type the output parameter comes
                            // back as.
                            CurrentStatus = Convert.ToInt32(_sql_command_aux.Parameters["@CurrentStatus"].Value);
                        }
                    }

                    return true;
                }
                catch (Exception _ex)
                {
                    Log.Exception(_ex);
                }
                return false;

            } // GetStatus
         
            /// <summary>
            /// Reads the status and a similar-text string from SP_PSv3_00_GetStatusAndReset; the
            /// defaults UNKNOWN and an empty string remain when PlaySafe is disabled.
            /// </summary>
            public static Boolean GetStatusAndReset(Int32 TerminalId, SqlTransaction SqlTrx, out PlaySafeCommon.Status CurrentStatus, out String SimilarText)
            {
                CurrentStatus = PlaySafeCommon.Status.UNKNOWN;
                SimilarText = "";

                try
                {
                    if (!WELVOLIA.CommonA.Misc.IsPlaySafeEnabled())
                    {
                        return true;
                    }

                    using (SqlCommand _sql_command_aux = new SqlCommand("SP_PSv3_00_GetStatusAndReset", SqlTrx.Connection, SqlTrx))
                    {
                        _sql_command_aux.CommandType = CommandType.StoredProcedure;
                        _sql_command_aux.Parameters.Add("@TerminalId", SqlDbType.Int).Value = TerminalId;
                        _sql_command_aux.Parameters.Add("@CurrentStatus", SqlDbType.Int).Direction = ParameterDirection.Output;
                        _sql_command_aux.Parameters.Add("@SimilarText", SqlDbType.NVarChar, 80).Direction = ParameterDirection.Output;

                        _sql_command_aux.ExecuteNonQuery();

                        Int32 _status;
                        // Neither output value is checked for DBNull. A NULL makes the cast throw,
                        // the catch returns false, and CurrentStatus stays UNKNOWN because it is
                        // assigned last.
                        _status = (Int32)_sql_command_aux.Parameters["@CurrentStatus"].Value;
                        SimilarText = (String)_sql_command_aux.Parameters["@SimilarText"].Value;
                        
                        // Folds the value into the range 0 to 65535: for example -1 gives (−1 +
                        // 65536) % 65536 = 65535, 5 stays 5, and 65537 gives 1.
                        _status = (_status + 65536) % 65536;
                        CurrentStatus = (PlaySafeCommon.Status)_status;
                    }

                    return true;
                }
                catch (Exception _ex)
                {
                    Log.Exception(_ex);
                }
                return false;

            } // GetStatusAndReset

            /// <summary>
            /// Checks the enabled flag and then delegates to InsertEventCardInserted, which checks
            /// it again. A false from the insert is passed straight back to the caller.
            /// </summary>
            public static Boolean CardInserted(Int32 TerminalId, WCP_CardTypes CardType, String ExternalTrackData, SqlTransaction SqlTrx)
            {

                try
                {
                    if (!WELVOLIA.CommonA.Misc.IsPlaySafeEnabled())
                    {
                        return true;
                    }

                    if (!PlaySafeBussinesLogic.InsertEventCardInserted(TerminalId, CardType, ExternalTrackData, SqlTrx))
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
            } // CardInserted


            /// <summary>
            /// Asks the procedure whether the terminal can play for the account. Unlike the event
            /// writers, this method does not check whether PlaySafe is enabled.
            /// </summary>
            public static Boolean TerminalIsPlayable(Int32 TerminalId, Int64 AccountId, out Boolean IsPlayable, out PlaySafeCommon.Status CurrentStatus, out WCP_ResponseCodes WcpResponseCode, out String Reason, out Int64 ReserveId, SqlTransaction SqlTrx)
            {
                // These defaults survive for any output that comes back NULL: not playable,
                // UNKNOWN status, WCP_RC_ERROR, an empty reason and a ReserveId of -1.
                IsPlayable = false;
                CurrentStatus = PlaySafeCommon.Status.UNKNOWN;
                WcpResponseCode = WCP_ResponseCodes.WCP_RC_ERROR;
                Reason = String.Empty;
                ReserveId = -1;

                try
                {
                    using (SqlCommand _sql_command = new SqlCommand("SP_PSv2_00_GetPlayableStatus", SqlTrx.Connection, SqlTrx))
                    {
                        _sql_command.CommandType = CommandType.StoredProcedure;
                        _sql_command.Parameters.Add("@TerminalId", SqlDbType.Int).Value = TerminalId;
                        _sql_command.Parameters.Add("@AccountId", SqlDbType.Int).Value = AccountId;

                        _sql_command.Parameters.Add("@Playable", SqlDbType.Bit).Direction = ParameterDirection.Output;
                        _sql_command.Parameters.Add("@CurrentStatus", SqlDbType.Int).Direction = ParameterDirection.Output;
                        _sql_command.Parameters.Add("@WcpResponseCode", SqlDbType.Int).Direction = ParameterDirection.Output;
                        _sql_command.Parameters.Add("@ReserveId", SqlDbType.BigInt).Direction = ParameterDirection.Output;
                        _sql_command.Parameters.Add("@Reason", SqlDbType.NVarChar, 50).Direction = ParameterDirection.Output;
                        
                        _sql_command.ExecuteNonQuery();

                        // Each output is copied only when it is not DBNull, so a partial answer
                        // from the procedure keeps the defaults for the missing values.
                        if (_sql_command.Parameters["@CurrentStatus"].Value != DBNull.Value)
                        {
                            CurrentStatus = (PlaySafeCommon.Status)_sql_command.Parameters["@CurrentStatus"].Value;
                        }

                        if (_sql_command.Parameters["@Playable"].Value != DBNull.Value)
                        {
                            IsPlayable = (Boolean)_sql_command.Parameters["@Playable"].Value;
                        }

                        if (_sql_command.Parameters["@WcpResponseCode"].Value != DBNull.Value)
                        {
                            WcpResponseCode = (WCP_ResponseCodes)_sql_command.Parameters["@WcpResponseCode"].Value;
                        }
                        
                        if (_sql_command.Parameters["@Reason"].Value != DBNull.Value)
                        {
                            // ToString is used here, so any non-null value type is accepted for
                            // the reason.
                            Reason = _sql_command.Parameters["@Reason"].Value.ToString();
                        }

                        if (_sql_command.Parameters["@ReserveId"].Value != DBNull.Value)
                        {
                            // A ReserveId of -1 means no reserve; CheckPlayableAndCloseReserve
                            // relies on this value.
                            ReserveId = (Int64)_sql_command.Parameters["@ReserveId"].Value;
                        }
                    }

                    return true;
                }
                catch (Exception _ex)
                {
                    Log.Exception(_ex);
                }

                return false;
            } // TerminalIsPlayable

            /// <summary>
            /// Returns true only when the terminal is playable and any reported reserve has been
            /// closed. A false with a code other than WCP_RC_ERROR means not playable, with the
            /// procedure's code passed back.
            /// </summary>
            public static Boolean CheckPlayableAndCloseReserve(Int32 TerminalId, Int64 AccountId, SqlTransaction SqlTrx, out WCP_ResponseCodes WCPResponseCodes)
            {
                WCPResponseCodes = WCP_ResponseCodes.WCP_RC_ERROR;
                Boolean _is_playable;
                PlaySafeCommon.Status _current_status;
                String _reason;
                Int64 _reserve_id;

                try
                {
                    if (!WELVOLIA.Common.PlaySafe.PlaySafeBussinesLogic.TerminalIsPlayable(TerminalId, AccountId, out _is_playable, out _current_status, out WCPResponseCodes, out _reason, out _reserve_id, SqlTrx))
                    {
                        // TerminalIsPlayable may have set a code from the procedure before it
                        // failed, so the code is forced back to WCP_RC_ERROR.
                        WCPResponseCodes = WCP_ResponseCodes.WCP_RC_ERROR;
                        return false;
                    }

                    if (!_is_playable)
                    {
                        // WCPResponseCodes keeps the value the procedure returned, so callers can
                        // tell the refusal reason apart from an error.
                        return false;
                    }

                    // The reserve has started to play in PlaySafe, we can close it now and let Terminal have more money.
                    if (_reserve_id > -1)
                    {
                        // Return the amount of this reserve.
                        if (!TerminalReservation.CloseReserve(_reserve_id, SqlTrx))
                        {
                            // A failed close overrides the procedure's response code with
                            // WCP_RC_ERROR. Because the close runs on the same transaction, the
                            // caller's rollback decision covers it.
                            WCPResponseCodes = WCP_ResponseCodes.WCP_RC_ERROR;
                            return false;
                        }
                    }

                    // Reached when the terminal is playable and either no reserve was reported
                    // (ReserveId -1) or the reserve closed successfully.
                    return true;
                }
                catch (Exception _ex)
                {
                    Log.Exception(_ex);
                }

                return false;
            } // CheckPlayableAndCloseReserve

    } // PlaySafeBussinesLogic
}
