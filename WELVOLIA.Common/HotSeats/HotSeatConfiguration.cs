/*
 * Holds the single hot-seat conditions applied to a list of candidate play sessions, plus two
 * readers for the terminals stored on a hot-seat execution. Each Check method takes the list by
 * ref and replaces it with the sessions meeting one rule, so GetValidPlaySessions can chain them.
 * Rules that need holder data drop anonymous accounts first. The terminal, flag and earn checks
 * hand their database work to HotSeatBusinessLogic in the caller's transaction. GetTerminals and
 * GetTerminalsFilterType open their own DB_TRX and parse XML stored in HOT_SEAT_EXECUTIONS.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Xml;
using WELVOLIA.Common.Jackpot;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common.HotSeats
{
  public class HotSeatConfiguration
  {
    /// <summary>
    /// GENDER.None leaves the list untouched. This is the only check that returns false when its
    /// filter empties the list, which stops GetValidPlaySessions.
    /// </summary>
    public static Boolean CheckGender(HotSeat HotSeat, ref List<InfoPlaySession> ListInfoPlaySessions)
    {
      try
      {
        if (HotSeat.Gender != Bralavia.Constants.Legacy.GENDER.None)
        {
          ListInfoPlaySessions = ListInfoPlaySessions.FindAll(delegate(InfoPlaySession _condition) { return _condition.AccountHolderGender == (Int16)HotSeat.Gender; });
          ListInfoPlaySessions = ListInfoPlaySessions.FindAll(delegate(InfoPlaySession _condition) { return _condition.IsAnonymousAccount == false; });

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
    /// BirthDayFilter values follow HOT_SEAT_BIRTHDAY_FILTER. 0 skips the check. Any other value
    /// drops anonymous accounts. 1 keeps holders whose birth day and month equal WGDB.Now's,
    /// ignoring the year. 2 keeps holders born in the current month. Other values keep every
    /// personal account, and an emptied list still returns true.
    /// </summary>
    public static Boolean CheckBirthDay(HotSeat HotSeat, ref List<InfoPlaySession> ListInfoPlaySessions)
    {
      try
      {
        if (HotSeat.BirthDayFilter == 0)
        {
          return true;
        }

        ListInfoPlaySessions = ListInfoPlaySessions.FindAll(delegate (InfoPlaySession _condition) { return _condition.IsAnonymousAccount == false; });

        if (HotSeat.BirthDayFilter == 1)
        {
          ListInfoPlaySessions = ListInfoPlaySessions.FindAll(delegate (InfoPlaySession _condition)
          {
            return (_condition.AccountHolderBirth.Day == WGDB.Now.Day
                 && _condition.AccountHolderBirth.Month == WGDB.Now.Month);
          });

          return true;

        }

        if (HotSeat.BirthDayFilter == 2)
        {
          ListInfoPlaySessions = ListInfoPlaySessions.FindAll(delegate (InfoPlaySession _condition)
          {
            return (_condition.AccountHolderBirth.Month == WGDB.Now.Month);
          });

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
    /// Only AgeFilter 3 and 4 act, and both drop anonymous accounts first. With AgeFrom 30 and
    /// AgeTo 40, filter 3 keeps ages 30 to 40 inclusive. Filter 4 keeps ages at or below 30 or at
    /// or above 40, so 30 and 40 pass and 35 is dropped.
    /// </summary>
    public static Boolean CheckAge(HotSeat HotSeat, ref List<InfoPlaySession> ListInfoPlaySessions)
    {
      try
      {
        if (HotSeat.AgeFilter != 3 && HotSeat.AgeFilter != 4)
        {
          return true;
        }

        ListInfoPlaySessions = ListInfoPlaySessions.FindAll(delegate (InfoPlaySession _condition) { return _condition.IsAnonymousAccount == false; });

        if (HotSeat.AgeFilter == 3)
        {
          // The bounds are written to AgeFromCheck and AgeToCheck on the HotSeat itself, so
          // calling this changes those properties.
          HotSeat.AgeFromCheck = HotSeat.AgeFrom;
          HotSeat.AgeToCheck = HotSeat.AgeTo;
          ListInfoPlaySessions = ListInfoPlaySessions.FindAll(delegate (InfoPlaySession _condition)
          {
            return (_condition.Age >= HotSeat.AgeFromCheck && _condition.Age <= HotSeat.AgeToCheck);
          });
        }

        if (HotSeat.AgeFilter == 4)
        {
          // For exclusion the bounds are swapped, so AgeFromCheck holds the upper age and
          // AgeToCheck the lower one.
          HotSeat.AgeFromCheck = HotSeat.AgeTo;
          HotSeat.AgeToCheck = HotSeat.AgeFrom;
          ListInfoPlaySessions = ListInfoPlaySessions.FindAll(delegate (InfoPlaySession _condition)
          {
            return (_condition.Age >= HotSeat.AgeFromCheck || _condition.Age <= HotSeat.AgeToCheck);
          });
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
    /// NoVip keeps every non-VIP session, anonymous ones included. Vip keeps only personal VIP
    /// accounts. Any other value changes nothing, and true is returned even for an empty result.
    /// </summary>
    public static Boolean CheckVip(HotSeat HotSeat, ref List<InfoPlaySession> ListInfoPlaySessions)
    {
      if (HotSeat.Vip == PrizeAwards.AwardCustomerVipType.NoVip)
      {
        ListInfoPlaySessions = ListInfoPlaySessions.FindAll(delegate (InfoPlaySession _condition) { return _condition.IsVip == false; });
        return true;
      }

      if (HotSeat.Vip == PrizeAwards.AwardCustomerVipType.Vip)
      {
        ListInfoPlaySessions = ListInfoPlaySessions.FindAll(delegate (InfoPlaySession _condition) { return _condition.IsAnonymousAccount == false; });
        ListInfoPlaySessions = ListInfoPlaySessions.FindAll(delegate (InfoPlaySession _condition) { return _condition.IsVip; });
        return true;
      }
      return true;
    }

    /// <summary>
    /// An empty LevelList means no level rule. Otherwise a new list keeps, in order, the sessions
    /// whose holder level FindLevels accepts.
    /// </summary>
    public static Boolean CheckLevels(HotSeat HotSeat, ref List<InfoPlaySession> ListInfoPlaySessions)
    {
      List<InfoPlaySession> _list_levels;
      _list_levels = new List<InfoPlaySession>();
      if (HotSeat.LevelList.Count == 0)
      {
        return true;
      }

      foreach (InfoPlaySession _info_play_session in ListInfoPlaySessions)
      {
        if (HotSeat.FindLevels(_info_play_session.AccountHolderLevel))
        {
          _list_levels.Add(_info_play_session);
        }
      }
      ListInfoPlaySessions = _list_levels;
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

    /// <summary>
    /// With no FlagsRequired rows the check is skipped. Otherwise anonymous accounts are dropped
    /// before the database filter by HotSeat.Id.
    /// </summary>
    public static Boolean CheckFlags(HotSeat HotSeat, ref List<InfoPlaySession> ListInfoPlaySessions, SqlTransaction SqlTrx)
    {
      try
      {
          if (HotSeat.FlagsRequired.Rows.Count == 0)
          {
              return true;
          }

          ListInfoPlaySessions = ListInfoPlaySessions.FindAll(delegate (InfoPlaySession _condition) { return _condition.IsAnonymousAccount == false; });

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
    /// HSE_TERMINAL_IDS holds XML whose first table has an ID column. Each value is parsed as Int64
    /// and written back as digits, so only numbers reach the IN list of the second query. A missing
    /// execution row gives null and returns false, and parse or query errors are logged and return
    /// false.
    /// </summary>
    public static Boolean GetTerminals(Int64 HSExecutionID, out DataTable Terminals)
    {

      string _terminal_list;
      StringBuilder _sb = new StringBuilder();
      Terminals = new DataTable();
      List<string> _terminal_list_id = new List<string>();


      try
      {

        using (DB_TRX _db_trx = new DB_TRX())
        {
          _sb.AppendLine("  SELECT   HSE_TERMINAL_IDS       ");
          _sb.AppendLine("    FROM   HOT_SEAT_EXECUTIONS    ");
          _sb.AppendLine("   WHERE   HSE_ID = @pHSExecution ");

          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pHSExecution", SqlDbType.BigInt).Value = HSExecutionID;

            _terminal_list =  (string)_cmd.ExecuteScalar();
          }

          if (_terminal_list == null)
          {
            return false;
          }

          StringReader _read = new StringReader(_terminal_list);
          DataSet _read_data = new DataSet();
          // DTD processing is prohibited and no resolver is set, so reading the stored XML pulls
          // in no external content.
          _read_data.ReadXml(XmlReader.Create(_read, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }));

          foreach (DataRow row in _read_data.Tables[0].Rows)
          {
            _terminal_list_id.Add(Int64.Parse(row["ID"].ToString()).ToString());
          }

          _sb = new StringBuilder();
          _sb.AppendLine("                 SELECT   TE_TERMINAL_ID           ");
          _sb.AppendLine("                        , TE_NAME                  ");
          _sb.AppendLine("                        , TE_FLOOR_ID              ");
          _sb.AppendLine("                   FROM   TERMINALS                ");
          _sb.AppendLine(string.Format("    WHERE   TE_TERMINAL_ID IN ({0})  ", string.Join(", ", _terminal_list_id.ToArray()))); 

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
    /// Returns the first value of the first table in the HSE_TERMINALS XML, converted to Int16. A
    /// NULL column, a missing row, XML without rows or any exception all give -1.
    /// </summary>
    public static Int32 GetTerminalsFilterType(Int64 HSExecutionID)
    {

      string _terminals_Filter;
      StringBuilder _sb = new StringBuilder();

      try
      {

        using (DB_TRX _db_trx = new DB_TRX())
        {
          _sb.AppendLine("  SELECT   HSE_TERMINALS          ");
          _sb.AppendLine("    FROM   HOT_SEAT_EXECUTIONS    ");
          _sb.AppendLine("   WHERE   HSE_ID = @pHSExecution ");

          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pHSExecution", SqlDbType.BigInt).Value = HSExecutionID;
            // ExecuteScalar runs twice, once to test for DBNull and once to read the string. A
            // missing row returns null, which passes this test, and the null check below then
            // returns -1.
            if (_cmd.ExecuteScalar() != DBNull.Value)
            {
              _terminals_Filter = (string)_cmd.ExecuteScalar();
            }
            else
            {
              return -1;
            }
          }

          if (_terminals_Filter == null)
          {
            return -1;
          }

          StringReader _read = new StringReader(_terminals_Filter);
          DataSet _read_data = new DataSet();
          _read_data.ReadXml(XmlReader.Create(_read, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }));

          if (_read_data != null && _read_data.Tables.Count > 0 && _read_data.Tables[0].Rows.Count > 0)
          {
            return Convert.ToInt16(_read_data.Tables[0].Rows[0][0]);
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

    /// <summary>
    /// Keeps only sessions whose account is among the returned PS_ACCOUNT_ID values. If no account
    /// qualifies the list becomes empty and true is still returned.
    /// </summary>
    public static bool CheckLaunchParameters(HotSeat HotSeat, ref List<InfoPlaySession> ListInfoPlaySessions, SqlTransaction SqlTrx)
    {
      List<Int64> _account_id = new List<Int64>();
      try
      {
        DataTable AccountList;

        if (!HotSeatBusinessLogic.GetPlaySessionsWithLaunchParameters(HotSeat, out AccountList, SqlTrx))
        {
          return false;
        }

        foreach (DataRow _dr in AccountList.Rows)
        {
          _account_id.Add((long)_dr["PS_ACCOUNT_ID"]);
        }

        ListInfoPlaySessions = ListInfoPlaySessions.FindAll(delegate (InfoPlaySession _condition) { return _account_id.Contains(_condition.AccountId); });

        return true;
      }

      catch (Exception _ex)
      {
        Log.Error("HotSeatCheckConditions.CheckLaunchParameters");
        Log.Exception(_ex);
      }

      return false;
    }
  }
}
