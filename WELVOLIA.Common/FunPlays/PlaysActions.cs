/*
 * Settles fun plays when a play session ends. FunPlaysUnlink first calls WCP_FunPlaysUnLink, which
 * runs the SP_FunPlaysUnLink stored procedure with the session's fun credit. It then calls
 * GenerateFunPlaysMovement, which reads the account's fun balance and records an account movement.
 * Both steps run on the caller's SqlTransaction, so committing or rolling back is left to the
 * caller. A failure in either step is logged as a warning and reported as false, and the second
 * step does not run if the first fails.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using Bralavia.Logger;

namespace WELVOLIA.Common.FunPlays
{
  class PlaysActions
  {
    public static Boolean FunPlaysUnlink(MultiPromos.EndSessionInput _end_input, Int32 TerminalId, String TerminalName, SqlTransaction Trx)
    {
      // The fun credit left on the session's meters is passed both to the unlink procedure and to
      // the movement.
      Decimal _fun_play;

      // Get Fun balance at the end of session
      _fun_play = _end_input.Meters.FunCredit;

      // If the unlink fails, no movement is written. Because both steps share Trx, a false return
      // after this point leaves the unlink already executed inside the caller's transaction.
      if (!WCP_FunPlaysUnLink(_end_input.PlaySessionId, _end_input.AccountId, _fun_play, Trx))
      {
        Log.Warning(String.Format("[FunPlaysUnlink] ERROR unlink fun plays for play session {0} ", _end_input.PlaySessionId.ToString()));
        return false;
      }

      if (!GenerateFunPlaysMovement(_end_input, TerminalId, TerminalName, _fun_play, Trx))
      {
        Log.Warning(String.Format("[FunPlaysUnlink] ERROR unlink fun plays for play session {0} ", _end_input.PlaySessionId.ToString()));
        return false;
      }

      return true;
    }

    /// <summary>
    /// Reads the account's current fun balance and records a FunPlaysPrizeCoupon movement for the
    /// session amount. For example, a TotalBalance of 50 and session fun plays of 20 give a before
    /// value of 50, an after value of 70 and a movement amount of 20. Any exception is logged and
    /// turned into false.
    /// </summary>
    private static Boolean GenerateFunPlaysMovement(MultiPromos.EndSessionInput _end_input, Int32 TerminalId, String TerminalName, Decimal _play_session_fun_plays, SqlTransaction Trx)
    {
      Decimal _after_fun_played;
      Decimal _before_fun_played;

      _after_fun_played = 0;
      _before_fun_played = 0;


      try
      {
        using (SqlCommand _cmd = new SqlCommand("SP_FunPlaysPerAccount", Trx.Connection, Trx))
        {
          _cmd.CommandType = CommandType.StoredProcedure;
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = _end_input.AccountId;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            // Only the first row is read. If there is no row, both the before and after values
            // stay 0.
            if (_reader.Read())
            {
              // A NULL TotalBalance counts as 0, so the after value then equals the session
              // amount.
              if (_reader["TotalBalance"] != DBNull.Value)
              {
                _before_fun_played = (Decimal)_reader["TotalBalance"];
              }

              // The expected after balance after finish the session
              _after_fun_played = _before_fun_played + _play_session_fun_plays;
            }
          }
        }

        // Create an abstract Movement
        if (_play_session_fun_plays != 0)
        {
          // The movement is written only when the session amount is nonzero. The after value, the
          // session amount and the before value are passed, together with two zero arguments.
          AccountMovementsTable _acc_mov_table;
          _acc_mov_table = new AccountMovementsTable(TerminalId, TerminalName, _end_input.PlaySessionId);
          if (!_acc_mov_table.Add(0, _end_input.AccountId, MovementType.FunPlaysPrizeCoupon, 
                                  _after_fun_played, _play_session_fun_plays, 
                                  0, _before_fun_played))
          {
            Log.Warning(String.Format("[Trx_OnEndCardSession] ERROR adding account movement for play session {0} ", _end_input.PlaySessionId.ToString()));
            return false;
          }

          // Save writes the movement inside Trx, so it commits or rolls back together with the
          // unlink.
          if (!_acc_mov_table.Save(Trx))
          {
            Log.Warning(String.Format("[Trx_OnEndCardSession] ERROR saving account movement for play session {0} ", _end_input.PlaySessionId.ToString()));
            return false;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Warning(String.Format("[Trx_OnEndCardSession] ERROR processing account movement for play session {0} ", _end_input.PlaySessionId.ToString()));
        Log.Exception(_ex);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Unlink Fun plays with an expense Unlinked
    /// </summary>
    public static Boolean WCP_FunPlaysUnLink(Int64 PlaySessionId, Int64 AccountId, Decimal UsedCredit, SqlTransaction SqlTrx)
    {
      // The used credit is sent as a Money parameter. Any exception, including a SQL error raised
      // by the procedure, is logged and returns false.
      try
      {
        using (SqlCommand _cmd = new SqlCommand("SP_FunPlaysUnLink", SqlTrx.Connection, SqlTrx))
        {
          _cmd.CommandType = CommandType.StoredProcedure;
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = PlaySessionId;
          _cmd.Parameters.Add("@pUsedCredit", SqlDbType.Money).Value = UsedCredit;

          _cmd.ExecuteNonQuery();
        }
      }
      catch (Exception _ex)
      {
        Log.Warning(String.Format("[WCP_FunPlaysUnLink] ERROR processing Fun Plays Unlink for play session {0} ", PlaySessionId.ToString()));
        Log.Exception(_ex);
        return false;
      }

      return true;
    } // WCP_FunPlaysUnLink
  }
}
