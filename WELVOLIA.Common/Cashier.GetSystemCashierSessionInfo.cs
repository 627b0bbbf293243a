// The cashier session of a system user (SYS_SYSTEM, SYS_TITO, ...): got or opened on its terminal
// (Cashier.GetOrOpenSystemCashierSession) and read with its user and terminal.
using System;
using System.Data.SqlClient;
using Bralavia.Database;
using Bralavia.Enums;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class Cashier
  {
    public static CashierSessionInfo GetSystemCashierSessionInfo()
    {
      return GetSystemCashierSessionInfo(GU_USER_TYPE.SYS_SYSTEM);
    } // GetSystemCashierSessionInfo

    // In its own transaction, committed once the session is got or opened.
    public static CashierSessionInfo GetSystemCashierSessionInfo(GU_USER_TYPE UserType)
    {
      CashierSessionInfo _session_info;

      using (DB_TRX _db_trx = new DB_TRX())
      {
        _session_info = GetSystemCashierSessionInfo(UserType, _db_trx.SqlTransaction, Environment.MachineName);

        if (_session_info != null)
        {
          _db_trx.Commit();
        }
      }

      return _session_info;
    } // GetSystemCashierSessionInfo

    // OpenSession false: only a session already open is given (null when there is none).
    public static CashierSessionInfo GetSystemCashierSessionInfo(GU_USER_TYPE UserType, Boolean OpenSession)
    {
      CashierSessionInfo _session_info;
      Boolean _cashier_is_open;

      using (DB_TRX _db_trx = new DB_TRX())
      {
        _session_info = GetSystemCashierSessionInfo(UserType, _db_trx.SqlTransaction, Environment.MachineName, out _cashier_is_open, OpenSession);

        if (_session_info != null)
        {
          _db_trx.Commit();
        }
      }

      return _session_info;
    } // GetSystemCashierSessionInfo

    public static CashierSessionInfo GetSystemCashierSessionInfo(GU_USER_TYPE UserType, SqlTransaction Trx)
    {
      return GetSystemCashierSessionInfo(UserType, Trx, Environment.MachineName);
    } // GetSystemCashierSessionInfo

    public static CashierSessionInfo GetSystemCashierSessionInfo(GU_USER_TYPE UserType, SqlTransaction Trx, String TerminalName)
    {
      Boolean _cashier_is_open;

      return GetSystemCashierSessionInfo(UserType, Trx, TerminalName, out _cashier_is_open);
    } // GetSystemCashierSessionInfo

    // Null when the session can't be got or opened; CashierIsOpen tells a session already open
    // from one opened now.
    public static CashierSessionInfo GetSystemCashierSessionInfo(GU_USER_TYPE UserType, SqlTransaction Trx, String TerminalName, out Boolean CashierIsOpen, Boolean OpenSession = true)
    {
      Int64 _cashier_session_id;
      Boolean _is_new_session;
      CashierSessionInfo _session_info;
      VoucherCashDeskOpen _voucher;

      CashierIsOpen = false;

      try
      {
        if (!GetOrOpenSystemCashierSession(UserType, TerminalName, out _cashier_session_id, out _is_new_session, out _voucher, Trx, null, null, !OpenSession)
            || _cashier_session_id == 0)
        {
          return null;
        }

        CashierIsOpen = !_is_new_session;

        if (!GetCashierSessionById(_cashier_session_id, out _session_info, Trx))
        {
          return null;
        }

        _session_info.UserType = UserType;

        return _session_info;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return null;
    } // GetSystemCashierSessionInfo

    // As the overload with the voucher, when the caller has no use for the opening voucher.
    public static Boolean GetOrOpenSystemCashierSession(GU_USER_TYPE UserType, String TerminalName, out Int64 NewCashierSessionId, out Boolean IsNewSession, SqlTransaction Trx,
                                                        Int32? TerminalId = null, Int32? BankId = null)
    {
      VoucherCashDeskOpen _voucher;

      return GetOrOpenSystemCashierSession(UserType, TerminalName, out NewCashierSessionId, out IsNewSession, out _voucher, Trx, TerminalId, BankId);
    } // GetOrOpenSystemCashierSession
  } // Cashier
}
