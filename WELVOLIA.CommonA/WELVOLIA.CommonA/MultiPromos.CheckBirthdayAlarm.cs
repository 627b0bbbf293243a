// MultiPromos (part): CheckBirthdayAlarm, the player's birthday alarm (AlarmCode.CustomAlarm_Player_Birthday)
// raised when the player starts a session on a terminal on the day of his birthday (ACCOUNTS.AC_HOLDER_BIRTH_DATE).
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using Bralavia.Logger;
using WELVOLIA.Common;

namespace WELVOLIA.CommonA
{
  public static partial class MultiPromos
  {
    // False only on a database error; an account without a birth date, or whose birthday is not today, raises nothing
    public static Boolean CheckBirthdayAlarm(Int64 AccountId, String HolderName, String TerminalName, TerminalTypes TerminalType, SqlTransaction Trx)
    {
      StringBuilder _sb;
      Object _obj;
      DateTime _birth_date;
      DateTime _today;
      AlarmSourceCode _source;

      if (AccountId <= 0 || Trx == null)
      {
        return true;
      }

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("SELECT   AC_HOLDER_BIRTH_DATE            ");
        _sb.AppendLine("  FROM   ACCOUNTS                        ");
        _sb.AppendLine(" WHERE   AC_ACCOUNT_ID = @pAccountId     ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _obj = _cmd.ExecuteScalar();
        }

        if (_obj == null || _obj == DBNull.Value)
        {
          return true;
        }

        _birth_date = (DateTime)_obj;
        _today = WGDB.Now;

        if (_birth_date.Month != _today.Month || _birth_date.Day != _today.Day)
        {
          return true;
        }

        // A kiosk (PromoBOX) reports as itself; any other terminal as the terminal system
        _source = (TerminalType == TerminalTypes.PROMOBOX) ? AlarmSourceCode.TerminalPromobox : AlarmSourceCode.TerminalSystem;

        return Alarm.Register(_source,
                              AccountId,
                              TerminalName,
                              (UInt32)AlarmCode.CustomAlarm_Player_Birthday,
                              String.Format("Birthday: {0} (account {1}) at {2}", HolderName, AccountId, TerminalName),
                              AlarmSeverity.Info,
                              DateTime.MinValue,
                              Trx);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // CheckBirthdayAlarm

  } // MultiPromos
}
