// Occupation: the site occupation (play sessions on the connected gaming terminals) and the capacity
// (players by gender) of the mailing's cash information, read for a period.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Each method runs one SQL batch on the caller's transaction, replaces the ref data with a new
  /// value, fills it from the single result row and returns false when no row comes back or an
  /// exception is logged.
  /// </summary>
  public static class Occupation
  {
    // AC_HOLDER_GENDER of the holders (Reports.cs: 1 male, 2 female)
    private const Int32 GENDER_MALE = 1;
    private const Int32 GENDER_FEMALE = 2;

    /// <summary>
    /// Fills the occupation of the gaming terminals connected in the period: the play sessions still
    /// open, and the share of terminals with a session open now, in the period's last hour and in the
    /// whole period.
    /// </summary>
    public static Boolean ReadOccupationSessionData(SqlTransaction SqlTrx, DateTime DateFrom, DateTime DateTo, ref TYPE_OCCUPATION_SESSION_STATS OccupationData)
    {
      StringBuilder _sb;

      // The data starts from a new value, so nothing the caller passed in survives, and a false
      // return hands back this new value.
      OccupationData = new TYPE_OCCUPATION_SESSION_STATS();

      try
      {
        _sb = new StringBuilder();
        // The primary key and the DISTINCT keep each terminal once, although TERMINALS_CONNECTED
        // can hold a row for each day it was connected.
        _sb.AppendLine(" DECLARE @Terminals TABLE (TERMINAL_ID INT PRIMARY KEY) ");
        _sb.AppendLine(" INSERT INTO @Terminals ");
        _sb.AppendLine("      SELECT   DISTINCT TC_TERMINAL_ID ");
        _sb.AppendLine("        FROM   TERMINALS_CONNECTED ");
        _sb.AppendLine("  INNER JOIN   TERMINALS ON TE_TERMINAL_ID = TC_TERMINAL_ID ");
        _sb.AppendLine("       WHERE   TC_CONNECTED      = 1 ");
        // The day bounds are date-only and inclusive, so a period from 10:00 on one day to 02:00
        // two days later takes terminals connected on any of those three days.
        _sb.AppendLine("         AND   TC_DATE          >= @pDayFrom ");
        _sb.AppendLine("         AND   TC_DATE          <= @pDayTo ");
        _sb.AppendLine("         AND   TE_TYPE           = 1 ");
        _sb.AppendLine("         AND   TE_STATUS         = 0 ");
        _sb.AppendLine("         AND   TE_TERMINAL_TYPE IN ( @pTypeWin, @pTypeT3GS, @pTypeSasHost ) ");
        // The five columns are the terminal count, open sessions, terminals with an open session,
        // terminals active in the last hour, and terminals active in the whole period.
        _sb.AppendLine(" SELECT   (SELECT COUNT(*) FROM @Terminals) ");
        _sb.AppendLine("        , (SELECT COUNT(*) FROM PLAY_SESSIONS INNER JOIN @Terminals ON TERMINAL_ID = PS_TERMINAL_ID ");
        _sb.AppendLine("            WHERE PS_STATUS = @pStatusOpened) ");
        _sb.AppendLine("        , (SELECT COUNT(DISTINCT PS_TERMINAL_ID) FROM PLAY_SESSIONS INNER JOIN @Terminals ON TERMINAL_ID = PS_TERMINAL_ID ");
        _sb.AppendLine("            WHERE PS_STATUS = @pStatusOpened) ");
        _sb.AppendLine("        , (SELECT COUNT(DISTINCT PS_TERMINAL_ID) FROM PLAY_SESSIONS INNER JOIN @Terminals ON TERMINAL_ID = PS_TERMINAL_ID ");
        // This is an overlap test: the session started before DateTo and had not finished before
        // the last hour began, and a NULL finish means still open. With DateTo at 22:00, a session
        // from 20:30 to 21:15 counts and one from 20:00 to 20:59 does not.
        _sb.AppendLine("            WHERE PS_STARTED < @pDateTo AND (PS_FINISHED IS NULL OR PS_FINISHED >= @pLastHour)) ");
        _sb.AppendLine("        , (SELECT COUNT(DISTINCT PS_TERMINAL_ID) FROM PLAY_SESSIONS INNER JOIN @Terminals ON TERMINAL_ID = PS_TERMINAL_ID ");
        _sb.AppendLine("            WHERE PS_STARTED < @pDateTo AND (PS_FINISHED IS NULL OR PS_FINISHED >= @pDateFrom)) ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pDayFrom", SqlDbType.DateTime).Value = DateFrom.Date;
          _cmd.Parameters.Add("@pDayTo", SqlDbType.DateTime).Value = DateTo.Date;
          _cmd.Parameters.Add("@pDateFrom", SqlDbType.DateTime).Value = DateFrom;
          _cmd.Parameters.Add("@pDateTo", SqlDbType.DateTime).Value = DateTo;
          // The last hour is taken back from DateTo, so it depends on the time of DateTo and not
          // on its date alone.
          _cmd.Parameters.Add("@pLastHour", SqlDbType.DateTime).Value = DateTo.AddHours(-1);
          _cmd.Parameters.Add("@pTypeWin", SqlDbType.Int).Value = (Int32)TerminalTypes.WIN;
          _cmd.Parameters.Add("@pTypeT3GS", SqlDbType.Int).Value = (Int32)TerminalTypes.T3GS;
          _cmd.Parameters.Add("@pTypeSasHost", SqlDbType.Int).Value = (Int32)TerminalTypes.SAS_HOST;
          _cmd.Parameters.Add("@pStatusOpened", SqlDbType.Int).Value = (Int32)PlaySessionStatus.Opened;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            if (!_reader.Read())
            {
              return false;
            }

            // COUNT returns int, which is why the columns are read with GetInt32.
            OccupationData.total_terminals = _reader.GetInt32(0);
            OccupationData.num_opened_sessions = _reader.GetInt32(1);
            // The session count is flagged as set once the row is read, even when there are no
            // terminals.
            OccupationData.is_set_num_opened_sessions = true;

            // The shares need terminals to divide by; without any they stay unavailable.
            if (OccupationData.total_terminals > 0)
            {
              // The cast to Decimal comes before the division, so 3 of 8 terminals gives 0.375
              // rather than integer 0; every share lies between 0 and 1.
              OccupationData.now = (Decimal)_reader.GetInt32(2) / OccupationData.total_terminals;
              OccupationData.last_hour = (Decimal)_reader.GetInt32(3) / OccupationData.total_terminals;
              OccupationData.till_now = (Decimal)_reader.GetInt32(4) / OccupationData.total_terminals;
              OccupationData.is_set_now = true;
              OccupationData.is_set_last_hour = true;
              OccupationData.is_set_till_now = true;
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
    } // ReadOccupationSessionData

    /// <summary>
    /// Fills the capacity of the period: the players (accounts) that started a play session in it, by the
    /// holder's gender; anonymous holders and the virtual accounts count as anonymous.
    /// </summary>
    public static Boolean ReadCapacitySessionData(SqlTransaction SqlTrx, DateTime DateFrom, DateTime DateTo, ref TYPE_CAPACITY_SESSION_STATS CapacityData)
    {
      StringBuilder _sb;

      // The capacity data also starts from a new value and is returned like that on failure.
      CapacityData = new TYPE_CAPACITY_SESSION_STATS();

      try
      {
        _sb = new StringBuilder();
        // SUM over no players gives NULL, and ISNULL turns it into 0, so an empty period returns
        // three zeros instead of no row.
        _sb.AppendLine(" SELECT   ISNULL(SUM(CASE WHEN GENDER = @pMale   THEN 1 ELSE 0 END), 0) ");
        _sb.AppendLine("        , ISNULL(SUM(CASE WHEN GENDER = @pFemale THEN 1 ELSE 0 END), 0) ");
        // Any gender other than 1 or 2 counts as anonymous, including the 0 given to a NULL gender
        // and to virtual accounts.
        _sb.AppendLine("        , ISNULL(SUM(CASE WHEN GENDER IN (@pMale, @pFemale) THEN 0 ELSE 1 END), 0) ");
        // DISTINCT on the account, whose gender is fixed, gives one row per player, so a player
        // with many sessions in the period is counted once.
        _sb.AppendLine("   FROM ( SELECT   DISTINCT AC_ACCOUNT_ID ");
        _sb.AppendLine("                 , CASE WHEN AC_TYPE IN (@pTypeVirtualCashier, @pTypeVirtualTerminal) THEN 0 ");
        _sb.AppendLine("                        ELSE ISNULL(AC_HOLDER_GENDER, 0) END AS GENDER ");
        _sb.AppendLine("            FROM   PLAY_SESSIONS ");
        _sb.AppendLine("      INNER JOIN   ACCOUNTS ON AC_ACCOUNT_ID = PS_ACCOUNT_ID ");
        // Unlike the inclusive day bounds of the occupation query, this period is half-open: a
        // session that starts exactly at DateTo is left out.
        _sb.AppendLine("           WHERE   PS_STARTED >= @pDateFrom ");
        _sb.AppendLine("             AND   PS_STARTED  < @pDateTo ) PLAYERS ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pDateFrom", SqlDbType.DateTime).Value = DateFrom;
          _cmd.Parameters.Add("@pDateTo", SqlDbType.DateTime).Value = DateTo;
          _cmd.Parameters.Add("@pMale", SqlDbType.Int).Value = GENDER_MALE;
          _cmd.Parameters.Add("@pFemale", SqlDbType.Int).Value = GENDER_FEMALE;
          _cmd.Parameters.Add("@pTypeVirtualCashier", SqlDbType.Int).Value = AccountType.ACCOUNT_VIRTUAL_CASHIER;
          _cmd.Parameters.Add("@pTypeVirtualTerminal", SqlDbType.Int).Value = AccountType.ACCOUNT_VIRTUAL_TERMINAL;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            if (!_reader.Read())
            {
              return false;
            }

            CapacityData.male_capacity = _reader.GetInt32(0);
            CapacityData.female_capacity = _reader.GetInt32(1);
            CapacityData.anonymous_capacity = _reader.GetInt32(2);
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      // Reached only after a logged exception; CapacityData is still the new value.
      return false;
    } // ReadCapacitySessionData
  } // Occupation
}
