// The user, terminal and balance of a cashier session (as Cashier.GetCashierInfo reads them), in
// the forms its callers ask for.
using System;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  public partial class Cashier
  {
    public static Boolean GetCashierInfoBySession(Int64 CashierSessionId, SqlTransaction Trx, out Int32 UserId, out String UserName, out Int32 TerminalId,
                                                  out String TerminalName, out Currency CashierBalance)
    {
      return GetCashierInfo(CashierSessionId, Trx, out UserId, out UserName, out TerminalId, out TerminalName, out CashierBalance)
             && UserId != -1;
    } // GetCashierInfoBySession

    // The user of the session (the one the session's close is done for).
    public static Boolean GetCashierInfoBySession(Int64 CashierSessionId, SqlTransaction Trx, out Int32 CashierUserId)
    {
      String _user_name;
      Int32 _terminal_id;
      String _terminal_name;
      Currency _balance;

      return GetCashierInfoBySession(CashierSessionId, Trx, out CashierUserId, out _user_name, out _terminal_id, out _terminal_name, out _balance);
    } // GetCashierInfoBySession

    // The name of the user who opened the session (e.g. "SYS-ExternalKiosk").
    public static Boolean GetCashierInfoBySession(Int64 CashierSessionId, SqlTransaction Trx, out String IntroducedBy)
    {
      Int32 _user_id;
      Int32 _terminal_id;
      String _terminal_name;
      Currency _balance;

      return GetCashierInfoBySession(CashierSessionId, Trx, out _user_id, out IntroducedBy, out _terminal_id, out _terminal_name, out _balance);
    } // GetCashierInfoBySession
  } // Cashier
}
