/*
 * Implements a game-machine interface: starting, updating and ending play sessions, checking
 * account status, recording machine events and handpays, and turning results into numeric status
 * codes. Every entry point runs inside a transaction that the caller owns. Most set a named
 * savepoint and roll back to it when the result is a failure, so partial writes are undone while
 * the outer transaction stays open. Update and End confirm the vendor, resolve the account from
 * the play session and then share Update_Internal, which validates meters, reconciles the reported
 * balance and writes session and game meters. The two Translate overloads map the returned outputs
 * to interface codes and texts.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  public static class T3GS
  {
    // Other Agreements define StartSession(); 
    public static MultiPromos.StartSessionOutput Start(String VendorId, String SerialNumber, Int32 MachineNumber, String ExternalTrackData, SqlTransaction Trx)
    {
      // The account is found from the track data alone, with account id 0, and the terminal from
      // vendor, serial number and machine number. AccountBalance.Zero and Decimal.Zero are passed
      // so that the call yields the account through its out parameter. Unlike Update, End and
      // AccountStatus, no TERMINALS_3GS vendor check is made here.
      SQLBusinessLogic.SqlLog.Info(String.Format("Enter T3GS.Start - VendorId:[{0}] - SerialNumber:[{1}] - MachineNumber:[{2}] - ExternalTrackData:[{3}]", VendorId, SerialNumber, MachineNumber, ExternalTrackData), Trx);

      MultiPromos.StartSessionOutput _start_session_out = new MultiPromos.StartSessionOutput();
      MultiPromos.AccountInfo _account;
      Terminal.TerminalInfo _terminal;

      if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance(0, ExternalTrackData, MultiPromos.AccountBalance.Zero, Decimal.Zero, false, out _account, Trx))
      {
        _start_session_out.SetError(StartSessionStatus.AccountNotFound, _account.ErrorMessage);
        SQLBusinessLogic.SqlLog.Error("Error T3GS.Start - WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance is false", Trx);

        return _start_session_out;
      }

      if (!Terminal.Trx_GetTerminalInfo(VendorId, SerialNumber, MachineNumber, out _terminal, Trx))
      {
        _start_session_out.SetError(StartSessionStatus.InvalidMachine, "");
        SQLBusinessLogic.SqlLog.Error("Error T3GS.Start - Terminal.Trx_GetTerminalInfo is false", Trx);

        return _start_session_out;
      }

      // Start Transaction here
      Trx.Save("T3GS.Start");

      // The savepoint is set only after both lookups succeed. Rolling back to it therefore undoes
      // just what Trx_CommonStartCardSession wrote, and a failed lookup returns before any
      // savepoint exists.
      _start_session_out = WELVOLIA.CommonA.MultiPromos.Trx_CommonStartCardSession(0, _terminal, _account, false, VendorId, Trx);
      if (_start_session_out.StatusCode != StartSessionStatus.OK)
      {
        SQLBusinessLogic.SqlLog.Error(String.Format("Error T3GS.Start - Rollback => WELVOLIA.CommonA.MultiPromos.Trx_CommonStartCardSession => StatusCode:[{0}]", _start_session_out.StatusCode), Trx);

        // Rolling back to the savepoint keeps the caller's transaction open. The failed output is
        // still returned below, after the birthday alarm check.
        Trx.Rollback("T3GS.Start");
      }

      // Runs whether or not the session started, and labels the terminal as its machine id and
      // name joined by " - ".
      WELVOLIA.CommonA.MultiPromos.CheckBirthdayAlarm(_account.AccountId, _account.HolderName, _terminal.MachineId + " - " + _terminal.Name, TerminalTypes.PROMOBOX, Trx);

      SQLBusinessLogic.SqlLog.Info(String.Format("Leave T3GS.Start - PlaySessionId:[{0}]", _start_session_out.PlaySessionId), Trx);

      return _start_session_out;
    }

    // Update 
    public static MultiPromos.EndSessionOutput Update(String VendorId, String SerialNumberDummy, Int32 MachineNumberDummy, String ExternalTrackDataDummy, Int64 PlaySessionId, MultiPromos.PlayedWonMeters PlaySessionMeters, Decimal FinalBalance, SqlTransaction Trx)
    {
      MultiPromos.EndSessionOutput _end_session_out;
      MultiPromos.AccountInfo _account;
      Int64 _account_id;
      Int32 _terminal_id;

      _end_session_out = new MultiPromos.EndSessionOutput();

      // Start Transaction here
      Trx.Save("T3GS.Update");
      // The finally block rolls back to the savepoint on any status other than OK or
      // BalanceMismatch. A mismatch therefore keeps what Update_Internal wrote, while every
      // early-return error discards it.
      try
      {
        // The vendor must appear in TERMINALS_3GS. An unknown vendor is reported as SystemError
        // here, whereas AccountStatus reports it as AccessDenied.
        if (!DB_CheckIfExistsVendorId(VendorId, Trx))
        {
          _end_session_out.SetError(EndSessionStatus.SystemError, "");

          return _end_session_out;
        }

        // The join limits the lookup to sessions on terminals registered for this vendor, so a
        // session on another vendor's terminal fails exactly like a missing session.
        if (!DB_GetAccountAndTerminalIdByPlaySessionId(PlaySessionId, VendorId, out _account_id, out _terminal_id, Trx))
        {
          _end_session_out.SetError(EndSessionStatus.SystemError, "");

          return _end_session_out;
        }

        // Get account by id. Can not use user of machine because if the machine is blocked we can not know the user
        if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance(_account_id, ExternalTrackDataDummy, MultiPromos.AccountBalance.Zero, Decimal.Zero, false, out _account, Trx))
        {
          _end_session_out.SetError(EndSessionStatus.AccountNotFound, _account.ErrorMessage);

          return _end_session_out;
        }

        // Passes the terminal id read from the play session row, whereas End passes the account's
        // current terminal id.
        _end_session_out = Update_Internal(_terminal_id, _account, PlaySessionId, PlaySessionMeters, FinalBalance, Trx);

        return _end_session_out;
      }
      finally
      {
        if (_end_session_out.StatusCode != EndSessionStatus.OK && _end_session_out.StatusCode != EndSessionStatus.BalanceMismatch)
        {
          Trx.Rollback("T3GS.Update");
        }
      }
    }

    // End  
    public static MultiPromos.EndSessionOutput End(String VendorId, String SerialNumberDummy, Int32 MachineNumberDummy, String ExternalTrackDataDummy, Int64 PlaySessionId, MultiPromos.PlayedWonMeters PlaySessionMeters, Decimal FinalBalance, SqlTransaction Trx)
    {
      MultiPromos.EndSessionOutput _end_session_out;
      Terminal.TerminalInfo _terminal;
      MultiPromos.AccountInfo _account;
      MultiPromos.EndSessionInput _end_session_in;
      Int64 _account_id;
      Int32 _terminal_id;

      _end_session_out = new MultiPromos.EndSessionOutput();

      // Start Transaction here
      Trx.Save("T3GS.End");
      // Same rule as Update: only OK and BalanceMismatch keep the writes, which here include those
      // of Trx_OnEndCardSession.
      try
      {
        if (!DB_CheckIfExistsVendorId(VendorId, Trx))
        {
          _end_session_out.SetError(EndSessionStatus.SystemError, "");

          return _end_session_out;
        }

        if (!DB_GetAccountAndTerminalIdByPlaySessionId(PlaySessionId, VendorId, out _account_id, out _terminal_id, Trx))
        {
          _end_session_out.SetError(EndSessionStatus.SystemError, "");

          return _end_session_out;
        }

        // Get account by id. Can not use user of machine because if the machine is blocked we can not know the user
        if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance(_account_id, ExternalTrackDataDummy, MultiPromos.AccountBalance.Zero, Decimal.Zero, false, out _account, Trx))
        {
          _end_session_out.SetError(EndSessionStatus.AccountNotFound, _account.ErrorMessage);

          return _end_session_out;
        }

        PlaySessionStatus _status;

        // Only an abandoned session reported with a zero final balance is checked for manual
        // closing. If it was closed manually, End returns OK with that message and writes nothing,
        // and Translate then returns the message as the status text with code 0.
        if ((_account.CurrentPlaySessionStatus == PlaySessionStatus.Abandoned) && (FinalBalance == 0))
        {
          // Get the playsession status. If the playsession has been closed manually don't create the movement in the account
          if (!getPlaySessionStatus(PlaySessionId, Trx, out _status))
          {
            _end_session_out.SetError(EndSessionStatus.InvalidSessionId, "");
          }

          // When the status lookup fails, the out value is Abandoned, which does not match here.
          if (_status == PlaySessionStatus.ClosedManually)
          {
            _end_session_out.SetError(EndSessionStatus.OK, "This session has been closed manually.");

            return _end_session_out;
          }
        }

        // The checks use the account's current terminal, not the _terminal_id found from the play
        // session.
        if (!Terminal.Trx_IsT3STerminal(_account.CurrentTerminalId, Trx))
        {
          _end_session_out.SetError(EndSessionStatus.InvalidMachine, "");

          return _end_session_out;
        }

        if (!Terminal.Trx_GetTerminalInfo(_account.CurrentTerminalId, out _terminal, Trx))
        {
          _end_session_out.SetError(EndSessionStatus.InvalidMachine, "");

          return _end_session_out;
        }

        // Meters and the final balance are written first. Trx_OnEndCardSession runs only when this
        // reconciliation ends OK or BalanceMismatch.
        _end_session_out = Update_Internal(_account.CurrentTerminalId, _account, PlaySessionId, PlaySessionMeters, FinalBalance, Trx);
        if (_end_session_out.StatusCode != EndSessionStatus.OK && _end_session_out.StatusCode != EndSessionStatus.BalanceMismatch)
        {
          return _end_session_out;
        }

        _end_session_in = new MultiPromos.EndSessionInput();

        _end_session_in.AccountId = _account.AccountId;
        _end_session_in.BalanceFromGM = FinalBalance;
        _end_session_in.HasMeters = true;
        _end_session_in.Meters = PlaySessionMeters;
        _end_session_in.MovementType = MovementType.EndCardSession;
        _end_session_in.PlaySessionId = PlaySessionId;
        _end_session_in.TransactionId = 0;

        // The call assigns _end_session_out through its out parameter, replacing whatever
        // Update_Internal returned, including a BalanceMismatch. A false return becomes
        // SystemError, which the finally block rolls back.
        if (!WELVOLIA.CommonA.MultiPromos.Trx_OnEndCardSession(_terminal.TerminalId,_terminal.TerminalType, _terminal.Name, _end_session_in, VendorId, out _end_session_out, Trx))
        {
          _end_session_out.SetError(EndSessionStatus.SystemError, "Trx_OnEndCardSession failed!");

          return _end_session_out;
        }

        return _end_session_out;
      }
      finally
      {
        // Because this status comes from Trx_OnEndCardSession, a failure there also undoes
        // Update_Internal's meter and balance writes.
        if (_end_session_out.StatusCode != EndSessionStatus.OK && _end_session_out.StatusCode != EndSessionStatus.BalanceMismatch)
        {
          Trx.Rollback("T3GS.End");
        }
      }
    } // End

    // AccountStatus
    public static MultiPromos.StartSessionOutput AccountStatus(String ExternalTrackData, String VendorId, Int32 MachineNumberDummy, SqlTransaction Trx)
    {
      MultiPromos.StartSessionOutput _start_session_out;
      MultiPromos.AccountInfo _account;

      _start_session_out = new MultiPromos.StartSessionOutput();

      // Start Transaction here
      Trx.Save("T3GS.AccountStatus");
      // Only a fully successful check keeps work done since the savepoint. Every rejection below
      // rolls back to it, including AccountInSession.
      try
      {
        // An unknown vendor maps to AccessDenied, which Translate reports as code 4.
        if (!DB_CheckIfExistsVendorId(VendorId, Trx))
        {
          _start_session_out.SetError(StartSessionStatus.AccessDenied, "");

          return _start_session_out;
        }

        if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance(0, ExternalTrackData, MultiPromos.AccountBalance.Zero, Decimal.Zero, false, out _account, Trx))
        {
          _start_session_out.SetError(StartSessionStatus.AccountNotFound, _account.ErrorMessage);

          return _start_session_out;
        }

        // A lookup that returns true can still yield no usable account, so a null account or a
        // zero id is treated as not found.
        if ((_account == null) || (_account.AccountId == 0))
        {
          _start_session_out.SetError(StartSessionStatus.AccountNotFound, "");

          return _start_session_out;
        }

        if (_account.Blocked == true)
        {
          _start_session_out.SetError(StartSessionStatus.AccountBlocked, "");

          return _start_session_out;
        }

        // An open session stops the check before the balance is filled in, and its id is returned
        // together with the AccountInSession status.
        if (_account.CurrentPlaySessionId != 0)
        {
          // The account has a play session open
          _start_session_out.PlaySessionId = _account.CurrentPlaySessionId;

          _start_session_out.SetError(StartSessionStatus.AccountInSession, "");

          return _start_session_out;
        }

        // FinBalance is filled in only on this success path.
        _start_session_out.FinBalance =  _account.FinalBalance;

        _start_session_out.SetSuccess();

        return _start_session_out;
      }
      finally
      {
        if (_start_session_out.StatusCode != StartSessionStatus.OK)
        {
          Trx.Rollback("T3GS.AccountStatus");
        }
      }
    } // AccountStatus

    // SendEvent
    /// <summary>
    /// Performs the appropriate action depending on the EventId.
    /// </summary>
    /// <param name="ExternalTrackData"></param>
    /// <param name="VendorId"></param>
    /// <param name="SerialNumber"></param>
    /// <param name="MachineNumber"></param>
    /// <param name="EventId"></param>
    /// <param name="Amount"></param>
    /// <param name="Trx"></param>
    /// <returns>StartSessionOutput</returns>
    public static MultiPromos.StartSessionOutput SendEvent(String ExternalTrackData, String VendorId, String SerialNumber, Int32 MachineNumber
                                                                  , Int64 EventId, Decimal Amount, SqlTransaction Trx)
    {
      MultiPromos.StartSessionOutput _start_session_out;
      MultiPromos.AccountInfo _account;
      Terminal.TerminalInfo _terminal;
      Int32 _event_code;
      Int64 _play_session_id;
      StringBuilder _sql_txt;

      _start_session_out = new MultiPromos.StartSessionOutput();

      // Start Transaction here
      Trx.Save("T3GS.SendEvent");
      // The finally block rolls back to the savepoint on any status other than OK, including
      // rejected or unknown EventIds.
      try
      {
        if (!Terminal.Trx_GetTerminalInfo(VendorId, SerialNumber, MachineNumber, out _terminal, Trx))
        {
          _start_session_out.SetError(StartSessionStatus.InvalidMachine, "");

          return _start_session_out;
        }

        // A true return can still carry no terminal, so a null terminal or a zero id is rejected
        // the same way as a failed lookup.
        if (_terminal == null || _terminal.TerminalId == 0)
        {
          _start_session_out.SetError(StartSessionStatus.InvalidMachine, "");

          return _start_session_out;
        }

        // Maps the interface EventId to the operation code stored in EVENT_HISTORY. EventIds 4 and
        // 10 share one code, 0 and 29 are accepted without writing anything, and any other id, for
        // example 5, falls to default as AccessDenied.
        switch (EventId)
        {
          case 1:
            _event_code = 16;
            break;
          case 2:
            _event_code = 17;
            break;
          case 3:
            _event_code = 18;
            break;
          case 4:
            _event_code = 68;
            break;
          case 10:
            _event_code = 68;
            break;
          case 11:
            _event_code = 69;
            break;
          case 17:
            _event_code = 1;
            break;
          case 18:
            _event_code = 2;
            break;
          case 0:
          case 29:
            _start_session_out.SetSuccess();

            return _start_session_out;

          default:
            _start_session_out.SetError(StartSessionStatus.AccessDenied, "Unknown EventId.");

            return _start_session_out;
        }

        // The event is recorded whatever this lookup returns. The session id is 0 when there is no
        // account or the account has no open session.
        WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance(0, ExternalTrackData, MultiPromos.AccountBalance.Zero, Decimal.Zero, false, out _account, Trx);
        _play_session_id = 0;
        if (_account != null && _account.CurrentPlaySessionId != 0)
        {
          _play_session_id = _account.CurrentPlaySessionId;
        }

        // The timestamp comes from the database server through GETDATE(), and the Amount argument
        // is stored as the operation data.
        _sql_txt = new StringBuilder();
        _sql_txt.AppendLine(" INSERT INTO EVENT_HISTORY ( EH_TERMINAL_ID ");
        _sql_txt.AppendLine("                           , EH_SESSION_ID ");
        _sql_txt.AppendLine("                           , EH_DATETIME ");
        _sql_txt.AppendLine("                           , EH_EVENT_TYPE ");
        _sql_txt.AppendLine("                           , EH_OPERATION_CODE ");
        _sql_txt.AppendLine("                           , EH_OPERATION_DATA) ");
        _sql_txt.AppendLine("                    VALUES ( @pTerminalId ");
        _sql_txt.AppendLine("                           , @pPlaySessionId ");
        _sql_txt.AppendLine("                           , GETDATE() ");
        _sql_txt.AppendLine("                           , @pEventType ");
        _sql_txt.AppendLine("                           , @pOperationCode ");
        _sql_txt.AppendLine("                           , @pAmount) ");

        using (SqlCommand _sql_command = new SqlCommand(_sql_txt.ToString(), Trx.Connection, Trx))
        {
          _sql_command.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = _terminal.TerminalId;
          _sql_command.Parameters.Add("@pPlaySessionId", SqlDbType.Int).Value = _play_session_id;
          // Every row written here gets event type 2; only the operation code varies with the
          // EventId.
          _sql_command.Parameters.Add("@pEventType", SqlDbType.Int).Value = 2;
          _sql_command.Parameters.Add("@pOperationCode", SqlDbType.Int).Value = _event_code;
          _sql_command.Parameters.Add("@pAmount", SqlDbType.Money).Value = Amount;


          // Exactly one inserted row counts as success. Any other count becomes AccessDenied, and
          // the finally block rolls back.
          if (_sql_command.ExecuteNonQuery() != 1)
          {
            _start_session_out.SetError(StartSessionStatus.AccessDenied, "Error on insert event_history!");

            return _start_session_out;
          }
        }

        _start_session_out.SetSuccess();

        return _start_session_out;
      }
      finally
      {
        if (_start_session_out.StatusCode != StartSessionStatus.OK)
        {
          Trx.Rollback("T3GS.SendEvent");
        }
      }
    } // SendEvent

    // Insert_Handpay
    public static MultiPromos.StartSessionOutput Insert_Handpay(String VendorId, String SerialNumber, Int32 MachineNumber, Decimal HandPay, long EventId, SqlTransaction Trx)
    {
      MultiPromos.StartSessionOutput _start_session_out;

      Terminal.TerminalInfo _terminal;
      StringBuilder _sql_txt;
      Int32 _handpay_type;

      // EventId 10 gives handpay type 0. Every other EventId gives type 1, including ids that
      // SendEvent would reject.
      _handpay_type = (EventId == 10 ? 0 : 1);
      _start_session_out = new MultiPromos.StartSessionOutput();

      // No savepoint is set and no rollback is done in this method, so whether the insert is kept
      // is left to the caller's transaction.
      if (!Terminal.Trx_GetTerminalInfo(VendorId, SerialNumber, MachineNumber, out _terminal, Trx))
      {
        _start_session_out.SetError(StartSessionStatus.InvalidMachine, "");

        return _start_session_out;
      }

      // Insert handpay; currency is left NULL.
      _sql_txt = new StringBuilder();
      // The provider id is copied from the terminal's TERMINALS row by a subquery at insert time,
      // while the name comes from the terminal lookup above.
      _sql_txt.AppendLine("INSERT INTO HANDPAYS  ( HP_TERMINAL_ID,                       ");
      _sql_txt.AppendLine("                        HP_AMOUNT,                            ");
      _sql_txt.AppendLine("                        HP_TE_NAME,                           ");
      _sql_txt.AppendLine("                        HP_TYPE,                              ");
      _sql_txt.AppendLine("                        HP_TE_PROVIDER_ID)                    ");
      _sql_txt.AppendLine("               VALUES ( @pTerminalId,                         ");
      _sql_txt.AppendLine("                        @pAmount,                             ");
      _sql_txt.AppendLine("                        @pTerminalName,                       ");
      _sql_txt.AppendLine("                        @pHpType,                             ");
      _sql_txt.AppendLine("                        (SELECT TE_PROVIDER_ID                ");
      _sql_txt.AppendLine("                        FROM TERMINALS                        ");
      _sql_txt.AppendLine("                        WHERE TE_TERMINAL_ID = @pTerminalId)) ");

      using (SqlCommand _sql_command = new SqlCommand(_sql_txt.ToString(), Trx.Connection, Trx))
      {
        _sql_command.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = _terminal.TerminalId;
        _sql_command.Parameters.Add("@pAmount", SqlDbType.Money).Value = HandPay;
        _sql_command.Parameters.Add("@pTerminalName", SqlDbType.NVarChar).Value = _terminal.Name;
        _sql_command.Parameters.Add("@pHpType", SqlDbType.Int).Value = _handpay_type;

        if (_sql_command.ExecuteNonQuery() != 1)
        {
          _start_session_out.SetError(StartSessionStatus.AccessDenied, "Error on insert handpay!");

          return _start_session_out;
        }
      }

      _start_session_out.SetSuccess();

      return _start_session_out;
    } // Insert_Handpay

    // Internal Update
    private static MultiPromos.EndSessionOutput Update_Internal(Int32 TerminalId, MultiPromos.AccountInfo Account, Int64 PlaySessionId, MultiPromos.PlayedWonMeters PlaySessionMeters, Decimal FinalBalance, SqlTransaction Trx)
    {
      MultiPromos.EndSessionOutput _end_session_out;
      MultiPromos.PlayedWonMeters _total_play_session_meter;
      Decimal _final_balance_calculated;
      Decimal _final_balance_calculated_2;
      Decimal _max_final_balance;
      Decimal _final_balance_for_db;
      Boolean _create_card_movement;
      Boolean _balance_error;

      _end_session_out = new MultiPromos.EndSessionOutput();

      // Nothing is written until the account exists, the session is the account's open one, and no
      // meter or reported balance is negative. Writes then go to the play session meters, the
      // final balance and the game meters, in that order.
      if ((Account == null) || (Account.AccountId == 0))
      {
        _end_session_out.SetError(EndSessionStatus.AccountNotFound, "");

        return _end_session_out;
      }

      // The reported session must be the account's current session and still Opened. For example,
      // reporting session 12 while the account is in session 15 gives InvalidSessionId, with both
      // ids in the message.
      if ((Account.CurrentPlaySessionId != PlaySessionId) || (Account.CurrentPlaySessionStatus != PlaySessionStatus.Opened))
      {
        _end_session_out.SetError(EndSessionStatus.InvalidSessionId, String.Format("Invalid PlaySessionId. Reported: {0}, Current: {1}, Status: {2}"
                                                                                  , PlaySessionId.ToString()
                                                                                  , Account.CurrentPlaySessionId.ToString()
                                                                                  , Account.CurrentPlaySessionStatus.ToString()));

        return _end_session_out;
      }

      if ((FinalBalance      < Decimal.Zero) ||
          (PlaySessionMeters.PlayedAmount < Decimal.Zero) ||
          (PlaySessionMeters.PlayedCount  < 0) ||
          (PlaySessionMeters.WonAmount    < Decimal.Zero) ||
          (PlaySessionMeters.WonCount     < 0) ||
          (PlaySessionMeters.BillInAmount < Decimal.Zero))
      {
        _end_session_out.SetError(EndSessionStatus.MetersValuesNegative, String.Format("Negative Meters. Final: {0}; Played: {1}, #{2}; Won: {3}, #{4}"
                                                                                      , FinalBalance.ToString()
                                                                                      , PlaySessionMeters.PlayedAmount.ToString()
                                                                                      , PlaySessionMeters.PlayedCount.ToString()
                                                                                      , PlaySessionMeters.WonAmount.ToString()
                                                                                      , PlaySessionMeters.WonCount.ToString()));
        return _end_session_out;
      }

      // Negative balances were rejected above, so this equals FinalBalance. It only changes below
      // when the mismatch exceeds the tolerance.
      _final_balance_for_db = Math.Max(0, FinalBalance);

      // The validation mismatch is accepted, but the end balance is set 'inside' the range
      _final_balance_calculated = Account.CurrentPlaySessionInitialBalance - PlaySessionMeters.PlayedAmount + PlaySessionMeters.WonAmount + PlaySessionMeters.BillInAmount;

      // The expected balance is the start balance minus played plus won plus bills inserted,
      // floored at zero; for example, 100 - 30 + 10 + 5 = 85.
      _final_balance_calculated_2 = Math.Max(Decimal.Zero, _final_balance_calculated);

      _final_balance_calculated = _final_balance_calculated_2;

      // _max_final_balance first holds the reported balance only to compute the difference. It is
      // then reused for the tolerance read from the general params.
      _max_final_balance = FinalBalance;

      Decimal _new_final_balance_calculated = _max_final_balance - _final_balance_calculated;
      // Any nonzero difference between the reported and expected balance flags a card movement;
      // for example, 86 reported against 85 expected gives a difference of 1.
      _create_card_movement = (_new_final_balance_calculated != 0);

      _balance_error = false;
      if (_create_card_movement)
      {
        // Get config param "MaximumBalanceErrorCents"
        Decimal.TryParse(WELVOLIA.CommonA.MultiPromos.ReadGeneralParams("Interface3GS", "MaximumBalanceErrorCents", Trx), out _max_final_balance);
        // The parameter is in cents, so a value of 50 gives a tolerance of 0.50. If the text does
        // not parse, TryParse leaves 0, and any nonzero difference exceeds the tolerance.
        _max_final_balance /= 100;

        // Error detected!
        if (Math.Abs(_new_final_balance_calculated) > _max_final_balance)
        {
          _balance_error = true;
          _final_balance_for_db = Math.Max(decimal.Zero, Math.Min(_final_balance_calculated, FinalBalance));
        }
      }

      // Update PlaySessions
      if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdatePlaySessionPlayedWon(TerminalTypes.PROMOBOX, PlaySessionId, PlaySessionMeters, out _total_play_session_meter, Trx))
      {
        // A failure here returns before the final balance is written. Both callers treat
        // SystemError as a failure and roll back to their savepoints.
        _end_session_out.SetError(EndSessionStatus.SystemError, "Trx_UpdatePlaySessionPlayedWon failed!");

        return _end_session_out;
      }

      // Change to Play Session final balance
      if (!WELVOLIA.CommonA.MultiPromos.Trx_PlaySessionSetFinalBalance(PlaySessionId, _final_balance_for_db, FinalBalance, _create_card_movement, MovementType.EndCardSession, Trx))
      {
        // Receives the balance chosen above for storage and the reported balance separately, plus
        // the card-movement flag computed from their difference.
        _end_session_out.SetError(EndSessionStatus.SystemError, "Trx_PlaySessionSetFinalBalance failed!");

        return _end_session_out;
      }

      // Games Meters have been reset with each session,
      // Now we report only delta meters.
      using (SqlCommand _game_meters = Terminal.GetGameMetersUpdateCommand(Trx))
      {
        // Parameters are filled from the totals that Trx_UpdatePlaySessionPlayedWon returned, not
        // from the raw reported meters. Base name, denomination, sequence and jackpot are fixed
        // values.
        _game_meters.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;

        _game_meters.Parameters.Add("@pGameBaseName", SqlDbType.NVarChar, 50).Value = "GAME_3GS";
        _game_meters.Parameters.Add("@pDenomination", SqlDbType.Money).Value = 0.01;
        _game_meters.Parameters.Add("@pWcpSequenceId", SqlDbType.BigInt).Value = 0;
        _game_meters.Parameters.Add("@pDeltaPlayedCount", SqlDbType.BigInt).Value = _total_play_session_meter.PlayedCount;
        _game_meters.Parameters.Add("@pDeltaPlayedAmount", SqlDbType.Money).Value = _total_play_session_meter.PlayedAmount;
        _game_meters.Parameters.Add("@pDeltaWonCount", SqlDbType.BigInt).Value = _total_play_session_meter.WonCount;
        _game_meters.Parameters.Add("@pDeltaWonAmount", SqlDbType.Money).Value = _total_play_session_meter.WonAmount;
        _game_meters.Parameters.Add("@pDeltaJackpotAmount", SqlDbType.Money).Value = 0;

        // Exactly one updated row is required; anything else becomes SystemError.
        if (_game_meters.ExecuteNonQuery() != 1)
        {
          _end_session_out.SetError(EndSessionStatus.SystemError, "GameMetersUpdate failed!");

          return _end_session_out;
        }
      }

      // The mismatch is reported only after every write above has succeeded with the adjusted
      // balance. Update and End treat BalanceMismatch like OK, so those writes are kept.
      if (_balance_error)
      {
        _end_session_out.SetError(EndSessionStatus.BalanceMismatch, String.Format("Balance Mismatch: Reported={0}, Calculated={1}, Final={2}", FinalBalance.ToString(), _final_balance_calculated.ToString(), _final_balance_for_db.ToString()));
        return _end_session_out;
      }

      _end_session_out.SetSuccess();

      return _end_session_out;
    } // Internal_Update

    // Translate - StartSessionOutput to the interface status codes
    public static void Translate(MultiPromos.StartSessionOutput StartSession, out Int32 StatusCode, out String StatusText, out String ErrorText)
    {
      // ErrorText carries the output's message for every failure status, and only OK clears it.
      // AccountBlocked, NotImplemented, AccessDenied and any unlisted status all become code 4.
      ErrorText = StartSession.Message;
      switch (StartSession.StatusCode)
      {
        case StartSessionStatus.OK:
          StatusCode = 0;
          StatusText = "Success";
          ErrorText = "";

          break;

        case StartSessionStatus.AccountNotFound:
          StatusCode = 1;
          StatusText = "Invalid Account Number";

          break;

        case StartSessionStatus.AccountInSession:
          StatusCode = 2;
          StatusText = "Account In Session";

          break;

        case StartSessionStatus.InvalidMachine:
        case StartSessionStatus.InvalidSENAS:
          StatusCode = 3;
          StatusText = "Invalid Machine Information";

          break;

        case StartSessionStatus.NotImplemented:
        case StartSessionStatus.AccessDenied:
        case StartSessionStatus.AccountBlocked:
        default:
          StatusCode = 4;
          StatusText = "Access Denied";

          break;
      }
    } // Translate (Start)

    // Translate - EndSessionOutput to the interface status codes
    public static void Translate(MultiPromos.EndSessionOutput EndSession, out Int32 StatusCode, out String StatusText, out String ErrorText)
    {
      // ErrorText keeps the message except on OK, where a non-empty message becomes the status
      // text instead. For example, End's manual-close message is returned as StatusText with code
      // 0.
      ErrorText = EndSession.Message;
      switch (EndSession.StatusCode)
      {
        case EndSessionStatus.OK:
          StatusCode = 0;
          if (ErrorText == String.Empty)
          {
            StatusText = "Success";
          }
          else
          {
            StatusText = ErrorText;
          }
          ErrorText = "";

          break;

        case EndSessionStatus.AccountNotFound:

          StatusCode = 1;
          StatusText = "Invalid Account Number";

          break;

        case EndSessionStatus.InvalidSessionId:
          StatusCode = 3;
          StatusText = "Invalid Session ID Number";

          break;

        // Negative meters share code 2 and its text with InvalidMachine; only the message in
        // ErrorText tells them apart.
        case EndSessionStatus.MetersValuesNegative:
        case EndSessionStatus.InvalidMachine:
          StatusCode = 2;
          StatusText = "Invalid Machine Information";

          break;

        // Code 5 exists only on the end side; start-side codes stop at 4.
        case EndSessionStatus.BalanceMismatch:
          StatusCode = 5;
          StatusText = "Final balance does not match validation.";
          
          break;

        case EndSessionStatus.SessionNotActive:
        case EndSessionStatus.InvalidSENAS:
        case EndSessionStatus.MachinesDontMatch:
        case EndSessionStatus.SessionNotFound:
        case EndSessionStatus.InvalidMovement:
        case EndSessionStatus.InTransfer:
        case EndSessionStatus.MachineNotFound:
        case EndSessionStatus.SystemError:
        default:
          StatusCode = 4;
          StatusText = "Access Denied";

          break;
      }
    } // Translate (End)

    #region " DB "

    /// <summary>
    /// Check one row =1 on FBM_LOG; true => FBM active and TITO reception enabled
    /// </summary>
    /// <param name="VendorId"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public static Boolean DB_CheckFBMSession(String VendorId, SqlTransaction Trx)
    {
      // These defaults apply when the log has no row of a kind. Session 0 and machine 2 together
      // make the result false.
      Int32 _fbm_session_status = 0;
      Int32 _fbm_machine_status = 2;

      SQLBusinessLogic.SqlLog.Info("Enter T3GS.DB_CheckFBMSession - VendorId:[" + VendorId + "]", Trx);

      try
      {
        Int32 _fbm_enabled = 0;
        // A missing or unparsable Enabled value leaves 0, which counts as disabled and returns
        // true.
        Int32.TryParse(WELVOLIA.CommonA.MultiPromos.ReadGeneralParams("FBM", "Enabled", Trx), out _fbm_enabled);

        // FBM IS DISABLED, NO NEED TO READ FROM FBM_LOG
        if (_fbm_enabled != 1)
        {
          SQLBusinessLogic.SqlLog.Info("Leave T3GS.DB_CheckFBMSession - Result:[true - => _FBM_status != 1]", Trx);

          return true;
        }

        // FBM.Provider is VendorId
        if (!WELVOLIA.CommonA.MultiPromos.ReadGeneralParams("FBM", "Provider", Trx).ToUpper().Equals(VendorId.ToUpper()))
        {
          // Reached when the configured provider differs from VendorId, compared without regard to
          // case; such vendors are not checked against FBM_LOG and pass.
          SQLBusinessLogic.SqlLog.Info("Leave T3GS.DB_CheckFBMSession - Result:[true - => GP(FBM.Provider) == " + VendorId + "]", Trx);

          return true;
        }

        // Reads the newest FL_STATUS among types 0 and 1 and, separately, among types 2 and 3.
        // Each subquery yields NULL when no such row exists, and NULL then falls back to the
        // defaults above.
        System.Text.StringBuilder _sql_txt = new System.Text.StringBuilder();

        _sql_txt.AppendLine(" SELECT ( SELECT TOP 1   FL_STATUS                           ");
        _sql_txt.AppendLine("                  FROM   FBM_LOG                             ");
        _sql_txt.AppendLine("                 WHERE   FL_TYPE in (0,1)                    ");
        _sql_txt.AppendLine("              ORDER BY   FL_CREATION desc) as SessionStatus, ");
        _sql_txt.AppendLine("        ( SELECT TOP 1   FL_STATUS                           ");
        _sql_txt.AppendLine("                  FROM   FBM_LOG                             ");
        _sql_txt.AppendLine("                 WHERE   FL_TYPE IN (2,3)                    ");
        _sql_txt.AppendLine("              ORDER BY   FL_CREATION desc) AS MachineStatus  ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sql_txt.ToString(), Trx.Connection, Trx))
        {
          using (SqlDataReader _sql_read = _sql_cmd.ExecuteReader())
          {
            if (_sql_read.Read())
            {
              _fbm_session_status = _sql_read.IsDBNull(_sql_read.GetOrdinal("SessionStatus")) ? (int)0 : (int)_sql_read["SessionStatus"];
              _fbm_machine_status = _sql_read.IsDBNull(_sql_read.GetOrdinal("MachineStatus")) ? (int)2 : (int)_sql_read["MachineStatus"];
            }
          }
        }

        // fbm_session_status : 0 -> CLOSED, 1 -> OPEN
        // fbm_machine_status : 3 -> RUNNING
        SQLBusinessLogic.SqlLog.Info(String.Format("Leave T3GS.DB_CheckFBMSession - Result:[{0}]", (_fbm_session_status == 1) && (_fbm_machine_status == 3)), Trx);

        return _fbm_session_status == 1 && _fbm_machine_status == 3;
      }
      catch (Exception _ex)
      {
        // Any exception is logged, and the method then falls through to return false.
        SQLBusinessLogic.SqlLog.Exception(_ex, Trx);
      }

      SQLBusinessLogic.SqlLog.Info("Leave T3GS.DB_CheckFBMSession - Result:[false]", Trx);

      return false;
    }

    // Exists VendorId
    public static Boolean DB_CheckIfExistsVendorId(String VendorId, SqlTransaction Trx)
    {
      StringBuilder _sb;
      Object _obj;

      _obj = null;
      _sb = new StringBuilder();

      // Returns true only when a matching row with a non-NULL vendor id is found. No row or any
      // exception gives false.
      try
      {
        _sb.AppendLine(" SELECT  TOP 1 T3GS_VENDOR_ID         ");
        _sb.AppendLine("   FROM  TERMINALS_3GS                ");
        _sb.AppendLine("  WHERE  T3GS_VENDOR_ID = @pVendorId  ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pVendorId", SqlDbType.NVarChar).Value = VendorId;

          _obj = _cmd.ExecuteScalar();

          if (_obj != null && _obj != DBNull.Value)
          {
            return true;
          }
        }
      }
      catch
      { }

      return false;
    } // Exists_VendorId

    public static Boolean DB_GetAccountAndTerminalIdByPlaySessionId(Int64 PlaySessionId, String VendorId, out Int64 AccountId, out Int32 TerminalId, SqlTransaction Trx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      // The outputs are zeroed first, so a false return leaves AccountId and TerminalId at 0.
      AccountId = 0;
      TerminalId = 0;

      try
      {
        _sb.AppendLine("     SELECT   PS_ACCOUNT_ID                        ");
        _sb.AppendLine("            , PS_TERMINAL_ID                       ");
        _sb.AppendLine("       FROM   PLAY_SESSIONS                        ");
        _sb.AppendLine(" INNER JOIN   TERMINALS_3GS                        ");
        _sb.AppendLine("         ON   T3GS_TERMINAL_ID   = PS_TERMINAL_ID  ");
        _sb.AppendLine("        AND   T3GS_VENDOR_ID     = @pVendorId      ");
        _sb.AppendLine("      WHERE   PS_PLAY_SESSION_ID = @pPlaysessionId ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pPlaysessionId", SqlDbType.BigInt).Value = PlaySessionId;
          _cmd.Parameters.Add("@pVendorId", SqlDbType.NVarChar).Value = VendorId;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            if (_reader.Read())
            {
              // Only the first row is read. The typed getters require PS_ACCOUNT_ID to be bigint
              // and PS_TERMINAL_ID to be int; a mismatch throws, the exception is swallowed and
              // the method returns false.
              AccountId = _reader.GetInt64(0);
              TerminalId = _reader.GetInt32(1);

              return true;
            }
          }
        }
      }
      catch { }

      return false;
    } // DB_GetAccountAndTerminalIdByPlaySessionId

    /// <summary>
    /// Reads PS_STATUS for the session and casts it to PlaySessionStatus. With no row,
    /// ExecuteScalar returns null and the cast throws, so any failure returns false with Status set
    /// to Abandoned.
    /// </summary>
    private static bool getPlaySessionStatus(long PlaySessionId, SqlTransaction Trx, out PlaySessionStatus Status)
    {
      try
      {
        StringBuilder _sb = new StringBuilder();

        _sb.AppendLine(" SELECT   PS_STATUS                        ");
        _sb.AppendLine("   FROM   PLAY_SESSIONS                    ");
        _sb.AppendLine("  WHERE   PS_PLAY_SESSION_ID = @pSessionID ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pSessionID", SqlDbType.BigInt).Value = PlaySessionId;

          Status = (PlaySessionStatus)_sql_cmd.ExecuteScalar();
        }

        return true;
      }
      catch
      { }

      Status = PlaySessionStatus.Abandoned;

      return false;
    }
    #endregion
  } // T3GS
}
