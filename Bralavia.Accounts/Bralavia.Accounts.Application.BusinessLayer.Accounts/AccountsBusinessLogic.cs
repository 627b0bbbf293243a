// AccountsBusinessLogic: the checks on an account (ACCOUNTS) inside the caller's transaction: its PIN
// (AC_PIN, AC_PIN_FAILURES, AC_BLOCKED, with the rules of the 005 Accounts.DB_CheckAccountPIN), whether
// it is blocked and which account a card's external track data belongs to.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Accounts.Application.BusinessLayer.Accounts.Interfaces;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Logger;
using WELVOLIA.Common;

namespace Bralavia.Accounts.Application.BusinessLayer.Accounts
{
  /// <summary>
  /// Every query runs on Trx.Connection inside Trx, so the reads and the failure-counter update
  /// commit or roll back with the caller's work. Trx must not be null.
  /// </summary>
  public class AccountsBusinessLogic : IAccountsBusinessLogic
  {
    // Failures allowed before the account is blocked (005: CASHIER_DEFAULT_ATTEMPTS_TO_LOCK).
    public const Int32 DEFAULT_ATTEMPTS_TO_LOCK = 3;

    /// <summary>
    /// Errors are logged through the static Log.Exception; this field is only stored.
    /// </summary>
    private readonly ILogger m_logger;

    public AccountsBusinessLogic(ILogger Logger)
    {
      m_logger = Logger;
    } // AccountsBusinessLogic

    //------------------------------------------------------------------------------
    // PURPOSE: The result of checking a PIN against the stored one: OK when they match as numbers
    //          (leading zeros do not matter), EMPTY when no PIN is stored, ERROR when the PIN given is
    //          not a number, WRONG_PIN otherwise, BLOCKED when this failure reaches the attempts
    //          allowed and locking is on. FailuresAfter gives the failure counter to store.
    //
    public static PinCheckStatus EvaluatePin(String StoredPin, String Pin, Int32 Failures, Int32 AttemptsToLock, Boolean LockOnMaxFailures, out Int32 FailuresAfter)
    {
      Int32 _stored;
      Int32 _given;

      // EMPTY and ERROR return the counter unchanged, so these paths never make CheckAccountPin
      // write.
      FailuresAfter = Failures;
      // The comparison is numeric through Int32.TryParse, so a stored "0123" and a given "123"
      // both become 123 and match. A stored value that does not parse, such as "12a", counts as
      // EMPTY.
      if (String.IsNullOrEmpty(StoredPin) || !Int32.TryParse(StoredPin, out _stored))
      {
        return PinCheckStatus.EMPTY;
      }
      if (String.IsNullOrEmpty(Pin) || !Int32.TryParse(Pin, out _given))
      {
        return PinCheckStatus.ERROR;
      }
      if (_stored == _given)
      {
        FailuresAfter = 0;

        return PinCheckStatus.OK;
      }

      // Example: Failures 2, AttemptsToLock 3 and a wrong PIN give FailuresAfter 3. Since 3 >= 3,
      // the result is BLOCKED when LockOnMaxFailures is set. Without it the result is WRONG_PIN,
      // and the counter keeps rising (4, 5, ...).
      FailuresAfter = Failures + 1;
      if (LockOnMaxFailures && FailuresAfter >= AttemptsToLock)
      {
        return PinCheckStatus.BLOCKED;
      }

      return PinCheckStatus.WRONG_PIN;
    } // EvaluatePin

    /// <summary>
    /// The call reads the PIN, the counter and the block flag. It stops early when the account is
    /// already blocked, lets EvaluatePin decide, and writes back the counter and the block when
    /// they change.
    /// </summary>
    public ResponseDto<PinCheckStatus> CheckAccountPin(Int64 AccountId, String Pin, Boolean CheckPin, Boolean LockOnMaxFailures, SqlTransaction Trx)
    {
      ResponseDto<PinCheckStatus> _response;
      StringBuilder _sb;
      String _stored_pin;
      Boolean _blocked;
      Int32 _failures;
      Int32 _failures_after;
      PinCheckStatus _status;

      _response = new ResponseDto<PinCheckStatus>();
      // With CheckPin false the answer is OK with Success true, before the id is checked or the
      // database is touched.
      if (!CheckPin)
      {
        _response.Success = true;
        _response.DataOut = PinCheckStatus.OK;

        return _response;
      }
      // Ids of 0 or below return only a message, without setting Success and without a query.
      if (AccountId <= 0)
      {
        _response.Message = String.Format("Invalid AccountId: {0}", AccountId);

        return _response;
      }

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("SELECT   AC_PIN                           ");
        // ISNULL makes a null counter read as 0, so EvaluatePin always gets a number.
        _sb.AppendLine("       , ISNULL(AC_PIN_FAILURES, 0)       ");
        _sb.AppendLine("       , AC_BLOCKED                       ");
        _sb.AppendLine("  FROM   ACCOUNTS                         ");
        _sb.AppendLine(" WHERE   AC_ACCOUNT_ID = @pAccountId      ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            // With no row, the method returns a message without setting Success; the using blocks
            // still dispose the reader and the command.
            if (!_reader.Read())
            {
              _response.Message = String.Format("Account {0} not found.", AccountId);

              return _response;
            }
            _stored_pin = _reader.IsDBNull(0) ? null : Convert.ToString(_reader[0]);
            _failures = Convert.ToInt32(_reader[1]);
            // A NULL AC_BLOCKED counts as not blocked.
            _blocked = !_reader.IsDBNull(2) && Convert.ToBoolean(_reader[2]);
          }
        }

        // An account that is already blocked reports BLOCKED with Success true. The given PIN is
        // never compared, and the counter is left as it is.
        if (_blocked)
        {
          _response.Success = true;
          _response.DataOut = PinCheckStatus.BLOCKED;

          return _response;
        }

        _status = EvaluatePin(_stored_pin, Pin, _failures, DEFAULT_ATTEMPTS_TO_LOCK, LockOnMaxFailures, out _failures_after);

        // A write happens when the counter changed (a wrong PIN adds one, a right PIN after
        // earlier failures resets it to 0) or when the result is BLOCKED. A right PIN with the
        // counter already at 0 writes nothing.
        if (_failures_after != _failures || _status == PinCheckStatus.BLOCKED)
        {
          _sb = new StringBuilder();
          _sb.AppendLine("UPDATE   ACCOUNTS                           ");
          _sb.AppendLine("   SET   AC_PIN_FAILURES = @pFailures       ");
          // Only the BLOCKED case also sets AC_BLOCKED = 1, so the next call stops at the blocked
          // check.
          if (_status == PinCheckStatus.BLOCKED)
          {
            _sb.AppendLine("       , AC_BLOCKED      = 1                ");
          }
          _sb.AppendLine(" WHERE   AC_ACCOUNT_ID   = @pAccountId      ");

          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
          {
            _cmd.Parameters.Add("@pFailures", SqlDbType.Int).Value = _failures_after;
            _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
            _cmd.ExecuteNonQuery();
          }
        }

        _response.Success = true;
        _response.DataOut = _status;
      }
      catch (Exception _ex)
      {
        // Any SQL or conversion error is logged and returned as a failed response with its
        // message. The transaction is left to the caller.
        Log.Exception(_ex);
        _response.Success = false;
        _response.Message = _ex.Message;
      }

      return _response;
    } // CheckAccountPin

    /// <summary>
    /// ExecuteScalar returns null when no row matches; that case fails with a message. A row whose
    /// AC_BLOCKED is NULL reads as not blocked.
    /// </summary>
    public ResponseDto<Boolean> IsAccountBlocked(Int64 AccountId, SqlTransaction Trx)
    {
      ResponseDto<Boolean> _response;
      Object _blocked;

      _response = new ResponseDto<Boolean>();
      try
      {
        using (SqlCommand _cmd = new SqlCommand("SELECT AC_BLOCKED FROM ACCOUNTS WHERE AC_ACCOUNT_ID = @pAccountId", Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _blocked = _cmd.ExecuteScalar();
        }
        if (_blocked == null)
        {
          _response.Message = String.Format("Account {0} not found.", AccountId);

          return _response;
        }
        _response.Success = true;
        _response.DataOut = _blocked != DBNull.Value && Convert.ToBoolean(_blocked);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        // The exception is logged and its message returned; Success is not set here.
        _response.Message = _ex.Message;
      }

      return _response;
    } // IsAccountBlocked

    public ResponseDto<Int64> GetAccountIdFromExternalTrackData(String ExternalTrackData, SqlTransaction Trx)
    {
      ResponseDto<Int64> _response;
      Object _account_id;

      _response = new ResponseDto<Int64>();
      try
      {
        // The external form is turned into the internal one by the database function
        // dbo.TrackDataToInternal, inside the query. A null argument is sent as an empty string.
        using (SqlCommand _cmd = new SqlCommand("SELECT AC_ACCOUNT_ID FROM ACCOUNTS WHERE AC_TRACK_DATA = dbo.TrackDataToInternal(@pTrackData)", Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pTrackData", SqlDbType.NVarChar, 50).Value = ExternalTrackData ?? String.Empty;
          _account_id = _cmd.ExecuteScalar();
        }
        // Null means no row, and DBNull means a row with a null id; both fail with the same
        // message. If several accounts match, ExecuteScalar gives the first row's id.
        if (_account_id == null || _account_id == DBNull.Value)
        {
          _response.Message = "No account for this track data.";

          return _response;
        }
        _response.Success = true;
        _response.DataOut = Convert.ToInt64(_account_id);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        _response.Message = _ex.Message;
      }

      return _response;
    } // GetAccountIdFromExternalTrackData
  } // AccountsBusinessLogic
}
