/*
 * Static wrappers around stored procedures that record terminal events, read terminal status and
 * decide whether an account may play on a terminal. Every method catches exceptions, logs them and
 * returns false instead of throwing, so callers must check the Boolean. Most run on the caller's
 * SqlTransaction and its connection; ProcessPending and
 * GetTerminalsPendingNotifyConnectedToThisServer take a bare connection, and GetPlaySafeCards
 * opens its own DB_TRX. CheckPlayableAndCloseReserve chains TerminalIsPlayable, then
 * ManageReservedByAccountInWCP, then the TerminalReservation calls that close a reservation.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common.PlaySafe
{

  public class PlaySafeBusinessLogic
  {
    #region " Public "

    /// <summary>
    /// Insert a PlaySafe event
    /// </summary>
    /// <returns></returns>
    public static Boolean InsertPendingEvent(Int32 TerminalId, PlaySafeCommon.Events Reason
                                            , SqlTransaction SqlTrx)
    {
      try
      {
        // SqlTrx must not be null: its Connection is read here, and a null would be caught below
        // and turned into a false return.
        using (SqlCommand _sql_cmd = new SqlCommand("SP_PSv2_01_InsertPending", SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.CommandType = CommandType.StoredProcedure;

          _sql_cmd.Parameters.Add("@TerminalId", SqlDbType.Int).Value = TerminalId;
          _sql_cmd.Parameters.Add("@Reason", SqlDbType.Int).Value = (Int32)Reason;
          // @Data is always sent as NULL by both overloads.
          _sql_cmd.Parameters.Add("@Data", SqlDbType.Int).Value = DBNull.Value;

          _sql_cmd.ExecuteNonQuery();
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    } // InsertPendingEvent

    //------------------------------------------------------------------------------
    // PURPOSE: Batch insert of PlaySafe event
    //
    //  PARAMS:
    //      - INPUT:  DataTable Terminals, SqlTransaction SqlTrx
    //      - OUTPUT:
    //
    // RETURNS:
    //      - 
    public static Boolean InsertPendingEvent(DataTable Terminals, SqlTransaction SqlTrx)
    {
      try
      {
        // Update sends one procedure call per row: Added rows go through InsertCommand and
        // Modified rows through UpdateCommand, both the same procedure, while Unchanged rows are
        // skipped.
        using (SqlDataAdapter _sql_data_adapter = new SqlDataAdapter())
        {
          using (SqlCommand _sql_cmd = new SqlCommand("SP_PSv2_01_InsertPending", SqlTrx.Connection, SqlTrx))
          {
            _sql_cmd.CommandType = CommandType.StoredProcedure;

            // Terminals must have TE_TERMINAL_ID and REASON columns; each row's values fill these
            // parameters in turn.
            _sql_cmd.Parameters.Add("@TerminalId", SqlDbType.Int).SourceColumn = "TE_TERMINAL_ID";
            _sql_cmd.Parameters.Add("@Reason", SqlDbType.Int).SourceColumn = "REASON";
            _sql_cmd.Parameters.AddWithValue("@Data", DBNull.Value);

            _sql_data_adapter.UpdateCommand = _sql_cmd;
            _sql_data_adapter.InsertCommand = _sql_cmd;

            // On success Update also accepts the changes on the table, so its rows become
            // Unchanged and passing the same table again inserts nothing.
            _sql_data_adapter.Update(Terminals);
          }
        }

        return true;

      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    } // InsertPendingEvent

    /// <summary>
    /// Insert EndCardSessionEvent for a terminal
    /// </summary>
    /// <returns></returns>
    public static Boolean InsertEventPlaySessionStatusChanged(Int32 TerminalId
                                                             , Int64 PlaySessionId
                                                             , Boolean Started
                                                             , SqlTransaction SqlTrx)
    {
      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand("SP_PSv3_00_PlaySessionStatusChanged", SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.CommandType = CommandType.StoredProcedure;

          _sql_cmd.Parameters.Add("@TerminalId", SqlDbType.Int).Value = TerminalId;
          _sql_cmd.Parameters.Add("@PlaySessionId", SqlDbType.BigInt).Value = PlaySessionId;
          // Started true sends 0 and false sends 1 as @PsNewStatus.
          _sql_cmd.Parameters.Add("@PsNewStatus", SqlDbType.Int).Value = (Started ? 0 : 1);

          _sql_cmd.ExecuteNonQuery();
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    } // InsertEventPlaySessionStatusChanged

    /// <summary>
    /// Insert CardInserted event
    /// </summary>
    /// <returns></returns>
    public static Boolean InsertEventCardInserted(Int32 TerminalId
                                                , WCP_CardTypes CardType
                                                , String ExternalTrackData
                                                , SqlTransaction SqlTrx)
    {
      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand("SP_PSv2_00_CardInserted", SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.CommandType = CommandType.StoredProcedure;

          _sql_cmd.Parameters.Add("@TerminalId", SqlDbType.Int).Value = TerminalId;
          _sql_cmd.Parameters.Add("@CardType", SqlDbType.Int).Value = (Int32)CardType;
          _sql_cmd.Parameters.Add("@Trackdata", SqlDbType.NVarChar, 50).Value = ExternalTrackData;

          _sql_cmd.ExecuteNonQuery();
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    } // InsertEventCardInserted

    /// <summary>
    /// ProcessPending
    /// </summary>
    /// <returns></returns>
    public static Boolean ProcessPending(SqlConnection SqlCon)
    {
      try
      {
        // don't use a transaction to allow the use of statistics and other items that should not be included in the transaction
        // the transaction could be take too long and creata a dead-lock
        // all tasks are independient of a possible rollback in the transaction
        using (SqlCommand _sql_cmd = new SqlCommand("SP_PSv2_00_ProcessPending", SqlCon))
        {
          // Sixty seconds instead of the SqlCommand default of 30.
          _sql_cmd.CommandTimeout = 60;
          _sql_cmd.CommandType = CommandType.StoredProcedure;
          _sql_cmd.ExecuteNonQuery();
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
      return false;

    } // ProcessPending

    public static Boolean GetTerminalsPendingNotifyConnectedToThisServer(SqlConnection SqlCon, out List<Int32> Terminals)
    {
      // Terminals is created before the query, so it is never null on return; if a read fails
      // partway, it keeps the ids read so far while the method returns false.
      Terminals = new List<int>();
      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand("SP_PSv2_00_TerminalsPendingNotification", SqlCon))
        {
          _sql_cmd.CommandType = CommandType.StoredProcedure;
          // Passing the machine name limits the result to terminals tied to this server.
          _sql_cmd.Parameters.Add("@serverName", SqlDbType.NVarChar).Value = Environment.MachineName;

          using (SqlDataReader _data_reader = _sql_cmd.ExecuteReader())
          {
            while (_data_reader.Read())
            {
              // The first column must be a non-null int; anything else throws and is caught below.
              Terminals.Add(_data_reader.GetInt32(0));
            }
          }
        }

        return true;
      }
      catch (SqlException _sql_ex)
      {
        // Error 4083 gets a fixed message and other SQL errors log number, message and stack
        // trace; both are logged as warnings and the method returns false.
        if (_sql_ex.Number == 4083)
        {
          Log.Warning(" *** Sql Exception: Number : " + _sql_ex.Number.ToString() + ". The connection was recovered and rowcount in the first query is not available. Please execute another query to get a valid rowcount.\r\n");
        }
        else
        {
          Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number.ToString() + ". " + _sql_ex.Message.ToString() + " *** Details: \r\n" + _sql_ex.StackTrace + "\r\n");
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
      return false;
    }

    /// <summary>
    /// Get TerminalPlaySafeStatus 
    /// </summary>
    public static Boolean GetStatus(Int32              TerminalId
                                  , SqlTransaction     SqlTrx
                                  , out Int32          CurrentStatus)
    {
      // Stays UNKNOWN (-1) when the procedure returns NULL, and the method still returns true in
      // that case.
      CurrentStatus = (Int32)PlaySafeCommon.Status.UNKNOWN;

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand("SP_PlaySafe_GetStatus", SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.CommandType = CommandType.StoredProcedure;

          _sql_cmd.Parameters.Add("@TerminalId", SqlDbType.Int).Value = TerminalId;
          _sql_cmd.Parameters.Add("@CurrentStatus", SqlDbType.Int).Direction = ParameterDirection.Output;

          _sql_cmd.ExecuteNonQuery();

          if (_sql_cmd.Parameters["@CurrentStatus"].Value != DBNull.Value)
          {
            CurrentStatus = Convert.ToInt32(_sql_cmd.Parameters["@CurrentStatus"].Value);
          }
        }

        return true;

      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    } // GetStatus

    public static Boolean GetStatusAndReset(Int32                          TerminalId
                                          , SqlTransaction                 SqlTrx
                                          , out PlaySafeCommon.Status      CurrentStatus
                                          , out String                     SimilarText
                                          , out Int32                      MachineLocked)
    {
      CurrentStatus = PlaySafeCommon.Status.UNKNOWN;
      SimilarText = "";
      MachineLocked = 0;

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand("SP_PSv4_00_GetStatusAndReset", SqlTrx.Connection, SqlTrx))
        {
          Int32 _temp_currentStatus;

          _sql_cmd.CommandType = CommandType.StoredProcedure;

          _sql_cmd.Parameters.Add("@TerminalId", SqlDbType.Int).Value = TerminalId;
          _sql_cmd.Parameters.Add("@CurrentStatus", SqlDbType.Int).Direction = ParameterDirection.Output;
          _sql_cmd.Parameters.Add("@MachineLocked", SqlDbType.Int).Direction = ParameterDirection.Output;
          _sql_cmd.Parameters.Add("@SimilarText", SqlDbType.NVarChar, 80).Direction = ParameterDirection.Output;

          _sql_cmd.ExecuteNonQuery();

          // These casts need non-null outputs: a NULL in any of them throws and the catch returns
          // false. CurrentStatus is set last, so it stays UNKNOWN, and SimilarText is already set
          // only when MachineLocked is the null one.
          _temp_currentStatus = (Int32)_sql_cmd.Parameters["@CurrentStatus"].Value;

          SimilarText = (String)_sql_cmd.Parameters["@SimilarText"].Value;
          MachineLocked = (Int32)_sql_cmd.Parameters["@MachineLocked"].Value;

          // Folds the value into 0..65535: a negative value such as -32752 becomes 32784, which is
          // 0x8010 (BLOCKED_L1), while -1 becomes 0xFFFF and not UNKNOWN.
          _temp_currentStatus = (_temp_currentStatus + 65536) % 65536;

          CurrentStatus = (PlaySafeCommon.Status)_temp_currentStatus;
        }

        return true;

      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    } // GetStatusAndReset

    /// <summary>
    /// Insert CardInserted event.
    /// </summary>
    /// <returns></returns>
    public static Boolean CardInserted(Int32 TerminalId
                                     , WCP_CardTypes CardType
                                     , String ExternalTrackData
                                     , SqlTransaction SqlTrx)
    {
      try
      {
        // The result matches InsertEventCardInserted, which catches its own exceptions, so this
        // wrapper only adds one more log point.
        if (!PlaySafeBusinessLogic.InsertEventCardInserted(TerminalId
                                                         , (WCP_CardTypes)CardType
                                                         , ExternalTrackData
                                                         , SqlTrx))
        {

          return false;
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    } // CardInserted

    /// <summary>
    /// Check if a terminal is ready for inserting a card
    /// </summary>
    /// <returns></returns>
    public static Boolean TerminalIsPlayable (Int32                        TerminalId
                                            , Int64                        AccountId
                                            , out Boolean                  IsPlayable
                                            , out PlaySafeCommon.Status    CurrentStatus
                                            , out WCP_ResponseCodes        WcpResponseCode
                                            , out String                   Reason
                                            , out Int64                    ReserveId
                                            , SqlTransaction               SqlTrx)
    {
      // Defaults for when the call fails or an output is NULL: not playable, UNKNOWN status, DB
      // error code, empty reason and -1 for no reservation.
      IsPlayable = false;
      CurrentStatus = PlaySafeCommon.Status.UNKNOWN;
      WcpResponseCode = WCP_ResponseCodes.WCP_RC_DB_ERROR;
      Reason = String.Empty;
      ReserveId = -1;

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand("SP_PSv2_00_GetPlayableStatus", SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.CommandType = CommandType.StoredProcedure;

          _sql_cmd.Parameters.Add("@TerminalId", SqlDbType.Int).Value = TerminalId;
          _sql_cmd.Parameters.Add("@AccountId", SqlDbType.BigInt).Value = AccountId;
          // @Playable is a Bit read back as a Boolean, and @Reason holds at most 50 characters.
          _sql_cmd.Parameters.Add("@Playable", SqlDbType.Bit).Direction = ParameterDirection.Output;
          _sql_cmd.Parameters.Add("@CurrentStatus", SqlDbType.Int).Direction = ParameterDirection.Output;
          _sql_cmd.Parameters.Add("@WcpResponseCode", SqlDbType.Int).Direction = ParameterDirection.Output;
          _sql_cmd.Parameters.Add("@ReserveId", SqlDbType.BigInt).Direction = ParameterDirection.Output;
          _sql_cmd.Parameters.Add("@Reason", SqlDbType.NVarChar, 50).Direction = ParameterDirection.Output;

          _sql_cmd.ExecuteNonQuery();

          if (_sql_cmd.Parameters["@CurrentStatus"].Value != DBNull.Value)
          {
            CurrentStatus = (PlaySafeCommon.Status)_sql_cmd.Parameters["@CurrentStatus"].Value;
          }

          if (_sql_cmd.Parameters["@Playable"].Value != DBNull.Value)
          {
            IsPlayable = (Boolean)_sql_cmd.Parameters["@Playable"].Value;
          }

          if (_sql_cmd.Parameters["@WcpResponseCode"].Value != DBNull.Value)
          {
            WcpResponseCode = (WCP_ResponseCodes)_sql_cmd.Parameters["@WcpResponseCode"].Value;
          }

          if (_sql_cmd.Parameters["@Reason"].Value != DBNull.Value)
          {
            Reason = _sql_cmd.Parameters["@Reason"].Value.ToString();
          }

          if (_sql_cmd.Parameters["@ReserveId"].Value != DBNull.Value)
          {
            ReserveId = (Int64)_sql_cmd.Parameters["@ReserveId"].Value;
          }
        }

        // The return value only says the procedure ran; a true return can still carry IsPlayable
        // false, so callers must check both.
        return true;

      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    public static Boolean CheckPlayableAndCloseReserve(Int32                  TerminalId
                                                     , Int64                  AccountId
                                                     , SqlTransaction         SqlTrx
                                                     , out WCP_ResponseCodes  WCPResponseCodes
                                                     , Boolean                CloseReserve)
    {
     
      // Set by ManageReservedByAccountInWCP when it deletes a lapsed or canceled reservation; true
      // then skips the closing steps below.
      Boolean _reserved_terminal_removed = false;
      // Starts as OK; TerminalIsPlayable then overwrites it with the procedure's code.
      WCPResponseCodes = WCP_ResponseCodes.WCP_RC_OK;

      try
      {
        Boolean _is_playable;
        PlaySafeCommon.Status _status;
        String _reason;
        Int64 _reserveid;

        if (!TerminalIsPlayable(TerminalId, AccountId
                              , out _is_playable
                              , out _status
                              , out WCPResponseCodes
                              , out _reason
                              , out _reserveid
                              , SqlTrx))
        {
          // A failed status call always reports DB_ERROR, whatever the out parameter held.
          WCPResponseCodes = WCP_ResponseCodes.WCP_RC_DB_ERROR;

          return false;
        }

        if (!_is_playable)
        {
          // When not playable, the procedure's code is passed back unchanged; the status prints as
          // four hex digits, so 0x8010 logs as 8010.
          Log.Error(String.Format(" *** Not Playable: TerminalID: {0}, AccountID: {1}, Status: {2:X04}, Reason: {3}, wcp_rc={4} "
                                 , TerminalId
                                 , AccountId
                                 , (Int32)_status
                                 , _reason
                                 , WCPResponseCodes));

          return false;
        }

        // check is control by account in wcp
        if (!PlaySafeBusinessLogic.ManageReservedByAccountInWCP(TerminalId
                                                              , _reserveid
                                                              , AccountId
                                                              , out _reserved_terminal_removed
                                                              , ref WCPResponseCodes
                                                              , SqlTrx))
        {

          // On this path the code is ACCOUNT_HAS_ANOTHER_TERMINAL_RESERVED when the other
          // reservation blocks the session, or still the value from TerminalIsPlayable when the
          // pending event insert failed.
          Log.Error(String.Format(" *** Not Playable by ManageReservedByAccountInWCP: TerminalID: {0}, AccountID: {1}, Status: {2:X04}, Reason: {3}, wcp_rc={4} "
                                 , TerminalId
                                 , AccountId
                                 , (Int32)_status
                                 , _reason
                                 , WCPResponseCodes));

          return false;
        }


        // Close the reservation
        // ReserveId > -1 identifies a terminal that was reserved by the user
        if (_reserveid > -1 && CloseReserve && !_reserved_terminal_removed )
        {
          // change state to completed
          if (!TerminalReservation.CloseReserve(_reserveid, SqlTrx, ReservedTerminal.ReservedStatusType.Completed))
          {
            // The reservation is closed as Completed, then unlinked from the account, then from
            // the terminal. The first step that fails stops the rest with DB_ERROR, and steps
            // already done stay in SqlTrx for the caller to commit or roll back.
            WCPResponseCodes = WCP_ResponseCodes.WCP_RC_DB_ERROR;

            return false;
          }

          // CLOSE RESERVE TO ACCOUNT
          if (!WELVOLIA.Common.TerminalReservation.RemoveReserveToAccount(TerminalId, SqlTrx))
          {
            WCPResponseCodes = WCP_ResponseCodes.WCP_RC_DB_ERROR;

            return false;
          }

          // CLOSE RESERVE TO TERMINAL
          if (!WELVOLIA.Common.TerminalReservation.RemoveReserveToTerminal(TerminalId, SqlTrx))
          {
            WCPResponseCodes = WCP_ResponseCodes.WCP_RC_DB_ERROR;

            return false;
          }
        }

        return true;

      }
      catch (Exception ex)
      {
        // On an exception the method returns false with whatever code was set before it.
        Log.Exception(ex);
      }

      return false;
    } // CheckPlayableAndCloseReserve

    #endregion " Public "

    #region " Private "

    /// <summary>
    /// Check the reservation of the terminal by account in the wcp
    /// </summary>
    /// <returns></returns>
    private static Boolean ManageReservedByAccountInWCP(Int32                 TerminalId
                                                      , Int64                 ReserveId
                                                      , Int64                 AccountId
                                                      , out Boolean           ReservedTerminalRemoved
                                                      , ref WCP_ResponseCodes WCPResponseCodes
                                                      , SqlTransaction        SqlTrx)
    {
      // Set true only when a lapsed or canceled reservation held by another account is removed.
      ReservedTerminalRemoved = false;

      // RESERVED: CHECK STATUS OF CURRENT RESERVE / RESERVE BY OTHER USERS
      TerminalReservation.ReleaseLastLapsedOrCanceledReservation(AccountId, SqlTrx);

      // Check other reserve
      Int32 _terminalid;
      TerminalReservation.TerminalReservationStatus _terminal_reserve_status;
      ReservedTerminal.ReservedStatusType _reserved_status;
      // _terminalid is the terminal id the AccountHasAnotherTerminalReserved case removes and
      // notifies.
      _terminal_reserve_status = TerminalReservation.CheckStatus(TerminalId, AccountId, out _terminalid, out _reserved_status, SqlTrx);

      switch (_terminal_reserve_status)
      {
        case TerminalReservation.TerminalReservationStatus.ReservedByAnotherAccount:
          // A reservation by another account that has lapsed or been canceled is removed, using
          // the reservation id from TerminalIsPlayable, and the check goes on. Any other state of
          // that reservation returns true at once with nothing changed.
          if (_reserved_status == ReservedTerminal.ReservedStatusType.Lapsed
              || _reserved_status == ReservedTerminal.ReservedStatusType.CanceledLogoutPlayer
              || _reserved_status == ReservedTerminal.ReservedStatusType.CanceledFromSalesFloor
              || _reserved_status == ReservedTerminal.ReservedStatusType.CanceledFromPlayer)
          {
            // remove reserve and continue     
            TerminalReservation.Remove(TerminalId, ReserveId, SqlTrx, _reserved_status);
            ReservedTerminalRemoved = true;
          }
          else
          {
            return true;
          }
          break;
        
        // Fails with ACCOUNT_HAS_ANOTHER_TERMINAL_RESERVED unless the general parameter
        // Terminal.AllowStartCardSessionWithAnotherReserve is set (default false). When it is set,
        // the account's other reservation is closed as Completed and a RefreshStatus event is
        // queued for that terminal; a failed insert returns false.
        case TerminalReservation.TerminalReservationStatus.AccountHasAnotherTerminalReserved:
          //The account have reserved another terminal, to continue abort the another reservation of machine before reservation of this one.
          if (!GeneralParam.GetBoolean("Terminal", "AllowStartCardSessionWithAnotherReserve", false))
          {
            WCPResponseCodes = WCP_ResponseCodes.WCP_RC_ACCOUNT_HAS_ANOTHER_TERMINAL_RESERVED;
            return false;
          }
          // Remove Reserve and go ahead
          TerminalReservation.Remove(_terminalid, SqlTrx, ReservedTerminal.ReservedStatusType.Completed);

          if (!InsertPendingEvent(_terminalid, WELVOLIA.Common.PlaySafe.PlaySafeCommon.Events.RefreshStatus, SqlTrx))
          {
            return false;
          }
          break;
        // Any other reservation status needs no action here and returns true.
        default:
          break;
      }

      return true;
    } // ManageReservedByAccountInWCP

    /// <summary>
    /// Reads the first card linked to the user whose type is one of the PlaySafe card types, in its
    /// own DB_TRX rather than a caller's transaction. The outputs default to NOT_SET and an empty
    /// string, which stay when no row matches or the read fails.
    /// </summary>
    public static void GetPlaySafeCards(int UserId, out int card_type_play_safe, out string card_play_safe)
    {
      card_type_play_safe = Convert.ToInt32 (WCP_CardTypes.WCP_CARDTYPE_NOT_SET);
      card_play_safe = "";

      DataTable _card_playSafe = new DataTable();

      StringBuilder _sb_query = new StringBuilder();
      _sb_query.AppendLine(" SELECT    PLAYSAFE.CA_TRACKDATA AS CA_PLAY_SAFE ");
      _sb_query.AppendLine("         , PLAYSAFE.CA_LINKED_TYPE               ");
      _sb_query.AppendLine("   FROM    CARDS AS PLAYSAFE                     ");
      _sb_query.AppendLine("  WHERE    PLAYSAFE.CA_LINKED_ID = @pUserId");
      // The IN list comes from enum constants via GetCardsPlaySafeForSql, not from input; the user
      // id goes in as a parameter, widened to BigInt.
      _sb_query.AppendLine("   AND     PLAYSAFE.CA_LINKED_TYPE IN (" + GetCardsPlaySafeForSql () + ")");

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb_query.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pUserId", SqlDbType.BigInt).Value = UserId;

            using (SqlDataAdapter _sql_adapter = new SqlDataAdapter(_sql_cmd))
            {
              _sql_adapter.Fill(_card_playSafe);
            }
          }
        }
          
        if (_card_playSafe == null || _card_playSafe.Rows.Count == 0)
        {
          return;
        }

        // With no ORDER BY, which row comes first is up to the database when the user has several
        // PlaySafe cards.
        DataRow dr = _card_playSafe.Rows[0];

        // DBNull.ToString() gives an empty string, so these IsNullOrEmpty checks also skip NULL
        // columns.
        if (dr["CA_PLAY_SAFE"] != null && !String.IsNullOrEmpty(dr["CA_PLAY_SAFE"].ToString ()))
        {
          card_play_safe = dr["CA_PLAY_SAFE"].ToString();
        }
        if (dr["CA_LINKED_TYPE"] != null && !String.IsNullOrEmpty(dr["CA_LINKED_TYPE"].ToString()))
        {
          // An unboxing cast: the column must hold an int, otherwise the exception is logged and
          // card_play_safe may already have been set.
          card_type_play_safe = (int)dr["CA_LINKED_TYPE"];
        }

      }
      catch (Exception ex)
      {
        _card_playSafe = new DataTable();
        Log.Exception(ex);
      }
    } // GetPlaySafeCards

    /// <summary>
    /// Five card type numbers, comma-separated for an SQL IN clause; public even though it sits in
    /// the Private region.
    /// </summary>
    public static String GetCardsPlaySafeForSql()
    {
      return String.Format("{0}, {1}, {2}, {3}, {4}",
        Convert.ToInt32(WCP_CardTypes.WCP_CARDTYPE_PLAYSAFE),
        Convert.ToInt32(WCP_CardTypes.WCP_CARDTYPE_PLAYSAFE_INTERNAL),
        Convert.ToInt32(WCP_CardTypes.WCP_CARDTYPE_PLAYSAFE_EXTERNAL),
        Convert.ToInt32(WCP_CardTypes.WCP_CARDTYPE_PLAYSAFE_EXTERNAL_RECYCLED),
        Convert.ToInt32(WCP_CardTypes.WCP_CARDTYPE_PLAYSAFE_ENCRYPTED));

    } // GetCardsPlaySafeForSql
    #endregion " Private "

  } // PlaySafeBusinessLogic
}
