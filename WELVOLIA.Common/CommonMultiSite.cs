/*
 * Records account track data for multisite synchronization and writes account movement rows, using
 * general parameters to pick how each step runs. The single-argument ForceSynchronization_Accounts
 * opens its own transaction, calls the transactional overload and commits only when that overload
 * reports success. DB_InsertMovement works inside the caller's transaction and builds one of two
 * INSERT statements depending on whether the site is configured as center. At a center the
 * movement id comes from a counter row in SEQUENCES, and elsewhere the terminal name is looked up
 * first. Configuration reads go through GeneralParam, and errors are mostly logged rather than
 * thrown.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.CommonA;
using Bralavia.Database;
using Bralavia.Logger;

using Bralavia.Constants.Legacy;

namespace WELVOLIA.Common
{
  public class CommonMultiSite
  {
    /// <summary>
    /// Convenience entry point for callers without a transaction: returns true only when the
    /// overload succeeded and Commit ran; any exception, including one from Commit, is logged and
    /// turns into false.
    /// </summary>
    public static bool ForceSynchronization_Accounts(String TrackData)
    {
      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          // When the overload returns false, Commit is skipped and the using block disposes the
          // transaction uncommitted.
          if (ForceSynchronization_Accounts(TrackData, _db_trx.SqlTransaction))
          {
            _db_trx.Commit();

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
    /// Force synchronization of account.
    /// </summary>
    /// <param name="TrackData"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static Boolean ForceSynchronization_Accounts(String TrackData, SqlTransaction SqlTrx)
    {
      // Do nothing if Cashier is not MultiSite member enabled
      if (GeneralParam.GetInt32("Site", "MultiSiteMember") == 0)
      {
        return true;
      }

      try
      {
        StringBuilder _sb;
        _sb = new StringBuilder();
        // Upsert keyed by track data: a new track data gets a row, an existing one has SSA_TODAY
        // moved to the current opening date.
        _sb.AppendLine(" IF NOT EXISTS (SELECT 1 FROM MS_SITE_SYNCHRONIZE_ACCOUNTS ");
        _sb.AppendLine("                WHERE SSA_TRACK_DATA = @pTrackData)");
        _sb.AppendLine("   BEGIN");
        _sb.AppendLine("     INSERT INTO   MS_SITE_SYNCHRONIZE_ACCOUNTS");
        _sb.AppendLine("                 ( SSA_TRACK_DATA");
        _sb.AppendLine("                 , SSA_TODAY)");
        _sb.AppendLine("          VALUES (  @pTrackData");
        _sb.AppendLine("                 ,  @pTodayOpening)");
        _sb.AppendLine("   END");
        _sb.AppendLine(" ELSE");
        _sb.AppendLine("   BEGIN");
        _sb.AppendLine("     UPDATE   MS_SITE_SYNCHRONIZE_ACCOUNTS");
        _sb.AppendLine("        SET   SSA_TODAY      = @pTodayOpening");
        _sb.AppendLine("      WHERE   SSA_TRACK_DATA = @pTrackData");
        _sb.AppendLine("   END");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          // The timestamp is Misc.TodayOpening() rather than the current time, so repeated calls
          // on the same day store the same value.
          _sql_cmd.Parameters.Add("@pTodayOpening", SqlDbType.DateTime).Value = WELVOLIA.CommonA.Misc.TodayOpening();
          _sql_cmd.Parameters.Add("@pTrackData", SqlDbType.NVarChar).Value = TrackData;

          // Success means exactly one affected row; if several rows already share the track data,
          // the UPDATE reports more than one and the method returns false.
          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            return true;
          }
        }
      }
      catch (Exception _e)
      {
        // Errors are logged and reported as false instead of being rethrown, so the caller decides
        // whether to roll back.
        Log.Exception(_e);
      }

      return false;

    } // ForceSynchronization_Accounts

    /// <summary>
    /// Fixed value with no configuration lookup; 180000 milliseconds is 3 minutes.
    /// </summary>
    public static int WwpConnectionTimeout()
    {
      return 180000; // 3 mins.
    }

    /// <summary>
    /// Inserts one ACCOUNT_MOVEMENTS row in the caller's transaction. Zero ids become NULL columns,
    /// and AM_DATETIME is the database server time from GETDATE(). Only the terminal-name lookup is
    /// guarded, so an exception from the final insert reaches the caller.
    /// </summary>
    public static void DB_InsertMovement(Int64 OperationID,
                                         Int64 PlaySessionId,
                                         Int64 CardId,
                                         Int32 TerminalId,
                                         Int64 SequenceId,
                                         Int64 TransactionId,
                                         MovementType Type,
                                         Decimal InitialBalance,
                                         Decimal SubAmount,
                                         Decimal AddAmount,
                                         Decimal FinalBalance,
                                         SqlTransaction Trx
                                        )
    {
      SqlCommand _cmd;
      String _sql_txt;
      String _terminal_name;
      Object _obj_terminal_name;
      Boolean _is_center;

      _terminal_name = "";
      // Read once and used for three decisions: the terminal name lookup, which SQL text runs, and
      // which movement id parameter is added.
      _is_center = GeneralParam.GetBoolean("MultiSite", "IsCenter", false);

      // At a center, or with TerminalId of 0 or less, the name stays empty and AM_TERMINAL_NAME is
      // stored as NULL.
      if (TerminalId > 0 && !_is_center)
      {
        // Only perform a query if it is not at Center. Terminals are only created at MultiSite sites.
        _sql_txt = " SELECT  TE_NAME "
                 + "   FROM  TERMINALS "
                 + "   WHERE TE_TERMINAL_ID = @p1 ";

        _cmd = new SqlCommand(_sql_txt);
        _cmd.Connection = Trx.Connection;
        _cmd.Transaction = Trx;

        _cmd.Parameters.Add("@p1", SqlDbType.Int, 4, "TE_TERMINAL_ID").Value = TerminalId;

        try
        {
          if ((_obj_terminal_name = _cmd.ExecuteScalar()) != null)
          {
            _terminal_name = (String)_obj_terminal_name;
          }
        }
        catch (Exception _ex)
        {
          // A failed name lookup is only logged; the insert still runs with a NULL terminal name.
          Log.Exception(_ex);
        }
      }

      if (_is_center)
      {
        // At a center, one batch increments the counter row and then reads it back minus one. For
        // example, SEQ_NEXT_VALUE 500 becomes 501 and the movement gets id 500. Because this runs
        // inside the caller's transaction, the counter change commits or rolls back together with
        // the insert.
        _sql_txt = "  DECLARE   @pSequence12Value AS BIGINT   " +
                   "  UPDATE   SEQUENCES      " +
                   "     SET   SEQ_NEXT_VALUE = SEQ_NEXT_VALUE + 1    " +
                   "   WHERE   SEQ_ID         = @pSeqId12   " +
                   "  " +
                   "  SELECT   @pSequence12Value = SEQ_NEXT_VALUE - 1 FROM SEQUENCES WHERE SEQ_ID = @pSeqId12; " +

                   " INSERT INTO ACCOUNT_MOVEMENTS "
                   + "    (AM_PLAY_SESSION_ID "
                   + "    , AM_ACCOUNT_ID "
                   + "    , AM_TERMINAL_ID "
                   + "    , AM_WCP_SEQUENCE_ID "
                   + "    , AM_WCP_TRANSACTION_ID "
                   + "    , AM_TYPE "
                   + "    , AM_INITIAL_BALANCE "
                   + "    , AM_SUB_AMOUNT "
                   + "    , AM_ADD_AMOUNT "
                   + "    , AM_FINAL_BALANCE "
                   + "    , AM_DATETIME "
                   + "    , AM_TERMINAL_NAME "
                   + "    , AM_OPERATION_ID"
                   + "    , AM_MOVEMENT_ID)"
                   + " VALUES "
                   + "  (@p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, GETDATE(), @p11, @OperationID, @pSequence12Value) ";
      }
      else
      {
        // Outside a center, AM_MOVEMENT_ID is not in the column list, so its value comes from the
        // table definition.
        _sql_txt = " INSERT INTO ACCOUNT_MOVEMENTS "
                   + "    (AM_PLAY_SESSION_ID "
                   + "    , AM_ACCOUNT_ID "
                   + "    , AM_TERMINAL_ID "
                   + "    , AM_WCP_SEQUENCE_ID "
                   + "    , AM_WCP_TRANSACTION_ID "
                   + "    , AM_TYPE "
                   + "    , AM_INITIAL_BALANCE "
                   + "    , AM_SUB_AMOUNT "
                   + "    , AM_ADD_AMOUNT "
                   + "    , AM_FINAL_BALANCE "
                   + "    , AM_DATETIME "
                   + "    , AM_TERMINAL_NAME "
                   + "    , AM_OPERATION_ID"
                   + "  )"
                   + " VALUES "
                   + "  (@p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, GETDATE(), @p11, @OperationID) ";
      }

      _cmd = new SqlCommand(_sql_txt);
      _cmd.Connection = Trx.Connection;
      _cmd.Transaction = Trx;

      // Each optional id maps 0 to DBNull, so 0 means no value and never a real id of zero.
      if (PlaySessionId == 0)
      {
        _cmd.Parameters.Add("@p1", SqlDbType.BigInt, 8, "AM_PLAY_SESSION_ID").Value = DBNull.Value;
      }
      else
      {
        _cmd.Parameters.Add("@p1", SqlDbType.BigInt, 8, "AM_PLAY_SESSION_ID").Value = PlaySessionId;
      }
      if (CardId == 0)
      {
        _cmd.Parameters.Add("@p2", SqlDbType.BigInt, 8, "AM_ACCOUNT_ID").Value = DBNull.Value;
      }
      else
      {
        _cmd.Parameters.Add("@p2", SqlDbType.BigInt, 8, "AM_ACCOUNT_ID").Value = CardId;
      }

      if (TerminalId == 0)
      {
        _cmd.Parameters.Add("@p3", SqlDbType.Int, 4, "AM_TERMINAL_ID").Value = DBNull.Value;
      }
      else
      {
        _cmd.Parameters.Add("@p3", SqlDbType.Int, 4, "AM_TERMINAL_ID").Value = TerminalId;
      }
      if (SequenceId == 0)
      {
        _cmd.Parameters.Add("@p4", SqlDbType.BigInt, 8, "AM_WCP_SEQUENCE_ID").Value = DBNull.Value;
      }
      else
      {
        _cmd.Parameters.Add("@p4", SqlDbType.BigInt, 8, "AM_WCP_SEQUENCE_ID").Value = SequenceId;
      }
      if (TransactionId == 0)
      {
        _cmd.Parameters.Add("@p5", SqlDbType.BigInt, 8, "AM_WCP_TRANSACTION_ID").Value = DBNull.Value;
      }
      else
      {
        _cmd.Parameters.Add("@p5", SqlDbType.BigInt, 8, "AM_WCP_TRANSACTION_ID").Value = TransactionId;
      }
      // The enum is stored as its underlying integer.
      _cmd.Parameters.Add("@p6", SqlDbType.Int, 4, "AM_TYPE").Value = (Int32)Type;
      _cmd.Parameters.Add("@p7", SqlDbType.Money, 8, "AM_INITIAL_BALANCE").Value = InitialBalance;
      _cmd.Parameters.Add("@p8", SqlDbType.Money, 8, "AM_SUB_AMOUNT").Value = SubAmount;
      _cmd.Parameters.Add("@p9", SqlDbType.Money, 8, "AM_ADD_AMOUNT").Value = AddAmount;
      _cmd.Parameters.Add("@p10", SqlDbType.Money, 8, "AM_FINAL_BALANCE").Value = FinalBalance;

      if (_terminal_name == "")
      {
        _cmd.Parameters.Add("@p11", SqlDbType.NVarChar, 50, "AM_TERMINAL_NAME").Value = DBNull.Value;
      }
      else
      {
        _cmd.Parameters.Add("@p11", SqlDbType.NVarChar, 50, "AM_TERMINAL_NAME").Value = _terminal_name;
      }

      if (OperationID == 0)
      {
        _cmd.Parameters.Add("@OperationID", SqlDbType.BigInt, 8, "AM_OPERATION_ID").Value = DBNull.Value;
      }
      else
      {
        _cmd.Parameters.Add("@OperationID", SqlDbType.BigInt, 8, "AM_OPERATION_ID").Value = OperationID;
      }
      if (_is_center)
      {
        // The integer 12 selects the SEQUENCES row that the center batch uses for movement ids.
        _cmd.Parameters.Add("@pSeqId12", SqlDbType.Int, 4, "AM_MOVEMENT_ID").Value = 12;
      }
      else
      {
        _cmd.Parameters.Add("@p12", SqlDbType.BigInt, 8, "AM_MOVEMENT_ID").Direction = ParameterDirection.Output;
      }

      // An insert that affects no row is logged as a warning, and the caller receives no signal.
      if (_cmd.ExecuteNonQuery() < 1)
      {
        Log.Warning("Exception throw: inserting movements.Mov. PlaySessionId: " +
           PlaySessionId.ToString() + " TerminalId: " + TerminalId.ToString());
      }

    } // DB_InsertMovement

    public static Bralavia.Constants.Legacy.CommonMultiSite.PlayerTracking_Mode GetPlayerTrackingMode()
    {
      int _default_value;

      _default_value = 1;

      // The stored integer is cast to the enum without a range check, and 1 is used when the
      // parameter is missing.
      return (Bralavia.Constants.Legacy.CommonMultiSite.PlayerTracking_Mode)GeneralParam.GetInt32("MultiSite", "PlayerTracking.Mode", _default_value);
    }
  }
}
