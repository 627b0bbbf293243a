/*
 * Filters that each narrow a hot seat's candidate play sessions by one condition (gender,
 * birthday, age, VIP, level, terminals or account flags). Each filter replaces the ref list with a
 * filtered copy, so the caller's list shrinks step by step as GetValidPlaySessions runs them in
 * sequence. A check that does not apply to the hot seat returns true with the list untouched.
 * Several checks first drop anonymous accounts, because their conditions need account-holder data.
 * Two further methods open their own transaction to read a hot-seat execution row and parse the
 * XML stored in it: GetTerminals resolves the listed terminal IDs to TERMINALS rows, and
 * GetTerminalsFilterType returns the first stored value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using WELVOLIA.Common.Jackpot;

namespace WELVOLIA.Common.HotSeats
{
  public class HotSeatConfiguration
  {
    /// <summary>
    /// Gender NotSet disables this filter. Otherwise only non-anonymous sessions whose holder
    /// gender equals the hot seat's gender are kept.
    /// </summary>
    public static Boolean CheckGender(HotSeat HotSeat, ref List<InfoPlaySession> ListInfoPlaySessions)
    {
      try
      {
        if (HotSeat.Gender != WELVOLIA.Common.Gender.NotSet)
        {
          ListInfoPlaySessions = ListInfoPlaySessions.FindAll(_condition => (_condition.AccountHolderGender == (Int32)HotSeat.Gender));

          ListInfoPlaySessions = ListInfoPlaySessions.FindAll(_condition =>  !_condition.IsAnonymousAccount);
         
          // This is the only check that fails on an empty result. Returning false here stops the
          // remaining checks in GetValidPlaySessions.
          if (ListInfoPlaySessions.Count == 0)
          {
            return false;
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error("HotSeatCheckConditions.CheckGender");
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Any setting other than NOT_SET removes anonymous accounts. DAY_ONLY then keeps holders whose
    /// birth day and month match today's date from WGDB.Now, and WHOLE_MONTH matches the month
    /// only. Other values, such as the age codes 3 and 4, only remove anonymous accounts.
    /// </summary>
    public static Boolean CheckBirthDay(HotSeat HotSeat, ref List<InfoPlaySession> ListInfoPlaySessions)
    {
      try
      {
        if (HotSeat.BirthDayFilter == (Int32)HotSeatBase.HOT_SEAT_BIRTHDAY_FILTER.HOT_SEAT_BIRTHDAY_FILTER_NOT_SET)
        {
          return true;
        }

        ListInfoPlaySessions = ListInfoPlaySessions.FindAll(_condition => (!_condition.IsAnonymousAccount));

        if (HotSeat.BirthDayFilter == (Int32)HotSeatBase.HOT_SEAT_BIRTHDAY_FILTER.HOT_SEAT_BIRTHDAY_FILTER_DAY_ONLY)
        {
          ListInfoPlaySessions = ListInfoPlaySessions.FindAll(_condition => 
                                                                         _condition.AccountHolderBirth.Day == WGDB.Now.Day 
                                                                      && _condition.AccountHolderBirth.Month == WGDB.Now.Month);
          return true;
        }

        if (HotSeat.BirthDayFilter == (Int32)HotSeatBase.HOT_SEAT_BIRTHDAY_FILTER.HOT_SEAT_BIRTHDAY_FILTER_WHOLE_MONTH)
        {
          ListInfoPlaySessions = ListInfoPlaySessions.FindAll(_condition => _condition.AccountHolderBirth.Month == WGDB.Now.Month);
          return true;
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error("HotSeatCheckConditions.CheckAge");
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// AgeFilter reuses the birthday enum. Only AGE_INCLUDED (3) and AGE_EXCLUDED (4) filter
    /// anything. The bounds are written into AgeFromCheck and AgeToCheck on the HotSeat, so the
    /// object is changed as a side effect.
    /// </summary>
    public static Boolean CheckAge(HotSeat HotSeat, ref List<InfoPlaySession> ListInfoPlaySessions)
    {
      try
      {
        if (HotSeat.AgeFilter != (Int32)HotSeatBase.HOT_SEAT_BIRTHDAY_FILTER.HOT_SEAT_BIRTHDAY_FILTER_AGE_INCLUDED
           && HotSeat.AgeFilter != (Int32)HotSeatBase.HOT_SEAT_BIRTHDAY_FILTER.HOT_SEAT_BIRTHDAY_FILTER_AGE_EXCLUDED)
        {
          return true;
        }

        ListInfoPlaySessions = ListInfoPlaySessions.FindAll(_condition => (!_condition.IsAnonymousAccount));

        if (HotSeat.AgeFilter == (Int32)HotSeatBase.HOT_SEAT_BIRTHDAY_FILTER.HOT_SEAT_BIRTHDAY_FILTER_AGE_INCLUDED)
        {
          HotSeat.AgeFromCheck = HotSeat.AgeFrom;
          HotSeat.AgeToCheck = HotSeat.AgeTo;

          // With AgeFrom 18 and AgeTo 25, ages 18 to 25 inclusive are kept.
          ListInfoPlaySessions = ListInfoPlaySessions.FindAll(_condition =>
                                                                         _condition.Age >= HotSeat.AgeFromCheck
                                                                      && _condition.Age <= HotSeat.AgeToCheck);
        }
        if (HotSeat.AgeFilter == (Int32)HotSeatBase.HOT_SEAT_BIRTHDAY_FILTER.HOT_SEAT_BIRTHDAY_FILTER_AGE_EXCLUDED)
        {
          // The bounds are swapped, and a session passes when it lies on either side. With AgeFrom
          // 30 and AgeTo 40, the test is Age >= 40 or Age <= 30, so 30 and 40 themselves are kept
          // and 31 to 39 are removed.
          HotSeat.AgeFromCheck = HotSeat.AgeTo;
          HotSeat.AgeToCheck = HotSeat.AgeFrom;

          ListInfoPlaySessions = ListInfoPlaySessions.FindAll(_condition =>
                                                                         _condition.Age >= HotSeat.AgeFromCheck
                                                                      || _condition.Age <= HotSeat.AgeToCheck);
        }
        return true;
      }
      catch (Exception _ex)
      {
        Log.Error("HotSeatCheckConditions.CheckAge");
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// NoVip removes VIP sessions but keeps anonymous ones. Vip removes anonymous accounts and then
    /// keeps only VIPs. Any other value leaves the list as is, and the method always returns true.
    /// </summary>
    public static Boolean CheckVip(HotSeat HotSeat, ref List<InfoPlaySession> ListInfoPlaySessions)
    {
      if (HotSeat.Vip == PrizeAwards.AwardCustomerVipType.NoVip)
      {
        ListInfoPlaySessions = ListInfoPlaySessions.FindAll(_condition => !_condition.IsVip);
        return true;
      }
      if (HotSeat.Vip == PrizeAwards.AwardCustomerVipType.Vip)
      {
        ListInfoPlaySessions = ListInfoPlaySessions.FindAll(_condition => !_condition.IsAnonymousAccount);
        ListInfoPlaySessions = ListInfoPlaySessions.FindAll(_condition => _condition.IsVip);
        return true;
      }

      return true;
    }

    /// <summary>
    /// An empty LevelList disables level filtering. Otherwise a new list is built from the sessions
    /// whose holder level HotSeat.FindLevels accepts. Unlike the other checks, this one has no
    /// exception handler, so errors reach GetValidPlaySessions' catch.
    /// </summary>
    public static Boolean CheckLevels(HotSeat HotSeat, ref List<InfoPlaySession> ListInfoPlaySessions)
    {
      List<InfoPlaySession> _Level_filter;

      _Level_filter = new List<InfoPlaySession>();

      if (HotSeat.LevelList.Count == 0)
      {
        return true;
      }

      //iterate on each play session and check if each one has the correct level
      foreach (InfoPlaySession PlaySessionRead in ListInfoPlaySessions)
      {
        if (HotSeat.FindLevels(PlaySessionRead.AccountHolderLevel))
        {
          _Level_filter.Add(PlaySessionRead);
        }
      }

      ListInfoPlaySessions = _Level_filter;

      return true;
    }

    public static Boolean CheckTerminals(HotSeat HotSeat, ref List<InfoPlaySession> ListInfoPlaySessions, SqlTransaction SqlTrx)
    {
      try
      {
        if (!HotSeatBusinessLogic.FilterPlaySessionsByTerminalsAwardHotSeat(HotSeat, ref ListInfoPlaySessions, SqlTrx))
        {
          return false;
        }
        return true;
      }
      catch (Exception _ex)
      {
        Log.Error("HotSeatCheckConditions.CheckTerminals");
        Log.Exception(_ex);
      }

      return false;
    }

    public static Boolean CheckFlags(HotSeat HotSeat, ref List<InfoPlaySession> ListInfoPlaySessions, SqlTransaction SqlTrx)
    {
      try
      {
        // Whether the filter applies depends on the in-memory FlagsRequired table. The accounts
        // themselves are matched against HOT_SEATS_FLAGS rows stored for HotSeat.Id.
        if (HotSeat.FlagsRequired.Rows.Count == 0)
        {
          return true;
        }

        ListInfoPlaySessions = ListInfoPlaySessions.FindAll(_condition => !_condition.IsAnonymousAccount);
  
        if (!HotSeatBusinessLogic.FilterPlaySessionsByFlags(HotSeat.Id, ref ListInfoPlaySessions, SqlTrx))
        {
          return false;
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error("HotSeatCheckConditions.CheckFlags");
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Both queries run in a transaction this method opens itself, separate from any caller's.
    /// </summary>
    public static Boolean GetTerminals(Int64 HSExecutionID, out DataTable Terminals)
    {
      String _str_execution;
      StringBuilder _sb;
      Terminals = new DataTable();
      DataSet _terminals_filter;
      TerminalList _Terminal = new TerminalList();
      List<String> _terminals_id;

      _terminals_id = new List<String>();

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          _sb = new StringBuilder();

          _sb.AppendLine("  SELECT   HSE_TERMINAL_IDS       ");
          _sb.AppendLine("    FROM   HOT_SEAT_EXECUTIONS    ");
          _sb.AppendLine("   WHERE   HSE_ID = @pHSExecution ");

          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pHSExecution", SqlDbType.BigInt).Value = HSExecutionID;
            // ExecuteScalar returns null when no execution row matches, and that case returns
            // false. A database NULL fails the cast and ends in the catch, which also returns
            // false.
            _str_execution = (String)_sql_cmd.ExecuteScalar();
          }

          if (_str_execution == null)
          {
            return false;
          }

          StringReader _string_reader;
          _string_reader = new StringReader(_str_execution);

          _terminals_filter = new DataSet();
          _terminals_filter.ReadXml(_string_reader);

          foreach (DataRow Row in _terminals_filter.Tables[0].Rows)
          {
            // Each ID goes through Convert.ToInt64 before it is turned back into text, so only
            // numeric values reach the IN list built below. For example, IDs 12 and 40 become "IN
            // (12, 40)".
            _terminals_id.Add(Convert.ToInt64(Row["ID"]).ToString());
          }

          _sb = new StringBuilder();
          _sb.AppendLine("                 SELECT   TE_TERMINAL_ID           ");
          _sb.AppendLine("                        , TE_NAME                  ");
          _sb.AppendLine("                        , TE_FLOOR_ID              ");
          _sb.AppendLine("                   FROM   TERMINALS                ");
          _sb.AppendLine("    WHERE   TE_TERMINAL_ID IN (" + String.Join(", ", _terminals_id.ToArray()) + ")  ");

          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_cmd))
            {
              _sql_da.Fill(Terminals);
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
    }

    /// <summary>
    /// Returns -1 when the row is missing, the column is NULL, the XML has no rows, or any error
    /// occurs.
    /// </summary>
    public static Int32 GetTerminalsFilterType(Int64 HSExecutionID)
    {
      String _str_execution = null;
      StringBuilder _sb;
      TerminalList _Terminal = new TerminalList();

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          _sb = new StringBuilder();

          _sb.AppendLine("  SELECT   HSE_TERMINALS          ");
          _sb.AppendLine("    FROM   HOT_SEAT_EXECUTIONS    ");
          _sb.AppendLine("   WHERE   HSE_ID = @pHSExecution ");

          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pHSExecution", SqlDbType.BigInt).Value = HSExecutionID;

            // if it has the row execution id in terminals 
            if (_sql_cmd.ExecuteScalar() != DBNull.Value)
            {
              _str_execution = (String)_sql_cmd.ExecuteScalar();
            }
          }

          if (_str_execution == null)
          {
            return -1;
          }
          
          StringReader _string_reader;
          _string_reader = new StringReader(_str_execution);

          DataSet _filter_values;

          // get the first value which is the filter type 
          _filter_values = new DataSet();
          _filter_values.ReadXml(_string_reader);

          if (_filter_values != null
           && _filter_values.Tables.Count > 0
           && _filter_values.Tables[0].Rows.Count > 0)
          {
            // The value is converted through Int16, so a stored value outside the Int16 range
            // throws and the catch returns -1.
            return Convert.ToInt16(_filter_values.Tables[0].Rows[0][0]);
          }

          return -1;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return -1;
    }
  }
}
