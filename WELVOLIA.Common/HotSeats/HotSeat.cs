/*
 * Holds one hot seat's configuration (schedule, player filters, terminals, display messages,
 * earn-requirement launch parameters, and awarded and required flags) and moves it between this
 * object and the HOT_SEATS, HOT_SEATS_LAUNCH_PARAMETERS and HOT_SEATS_FLAGS tables. Loading reads
 * one joined row by id through DB_HotSeatDataMapper, which also unpacks the level bitmask and the
 * packed birthday filter, then reads both flag tables on the same transaction. Saving runs
 * DB_Insert or DB_Update inside a DB_TRX that is committed only when the main row, the launch
 * parameters row and the flags are all written; the last two are deleted and rewritten on each
 * save. ExecuteHotSeat records an execution, saves the eligible play sessions as participants,
 * picks winners and saves them. Tier level data must be loaded before any row is mapped, because
 * level decoding reads it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Xml;
using Bralavia.Constants;
using Bralavia.Database;
using Bralavia.Logger;
using WELVOLIA.Common;
using WELVOLIA.Common.Jackpot;
using Bralavia.LoyaltyProgram.Application.Controllers;
using Bralavia.LoyaltyProgram.Application.Controllers.Interfaces;

namespace WELVOLIA.Common.HotSeats
{
  public class HotSeat : HotSeatBase
  {
    /// <summary>
    /// Ordinals of the columns returned by DB_GetHotSeatQuery_Select. They follow its SELECT list
    /// position by position, so adding, removing or reordering a selected column means renumbering
    /// these.
    /// </summary>
    private const Int32 DB_HS_ID = 0;
    private const Int32 DB_HS_NAME = 1;
    private const Int32 DB_HS_ENABLED = 2;
    private const Int32 DB_HS_START_DATE = 3;
    private const Int32 DB_HS_END_DATE = 4;
    private const Int32 DB_HS_ISO_CODE = 5;
    private const Int32 DB_HS_TERMINALS = 6;
    private const Int32 DB_HS_BY_GENDER = 7;
    private const Int32 DB_HS_BY_DATE_OF_BIRTH = 8;
    private const Int32 DB_HS_BY_LEVEL = 9;
    private const Int32 DB_HS_LAST_UPDATE = 10;
    private const Int32 DB_HS_VIP = 11;
    private const Int32 HS_DISPLAYS_NOTIFICATION_MESSAGE = 12;
    private const Int32 HS_DISPLAYS_NOTIFICATION_MESSAGE_DURATION = 13;
    private const Int32 HS_DISPLAYS_WINNER_NOTIFY_ENABLED = 14;
    private const Int32 HS_DISPLAYS_WINNER_MESSAGE_LINE1 = 15;
    private const Int32 HS_DISPLAYS_WINNER_MESSAGE_DURATION = 16;
    private const Int32 HS_DISPLAYS_WINNER_MESSAGE_LINE2 = 17;
    private const Int32 HSLP_EARN_REQUIREMENT_ENABLED = 18;
    private const Int32 HSLP_EARN_REQUIREMENT_MINIMUM_VALUE = 19;
    private const Int32 HSLP_EARN_REQUIREMENT_MINIMUM_TYPE = 20;
    private const Int32 HSLP_EARN_REQUIREMENT_SCHEDULE_BEFORE = 21;
    private const Int32 HSLP_EARN_REQUIREMENT_SCHEDULE_TYPE = 22;

    public String Name { get; set; }
    public Boolean Enabled { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public String IsoCode { get; set; }
    public TerminalList Terminals { get; set; }
    public Bralavia.Constants.Legacy.GENDER Gender { get; set; }
    /// <summary>
    /// Packed 32-bit value holding the birthday filter, the by-age filter and the two age bounds in
    /// separate bytes (see EncodeBirthdayFilter). This is the value that is stored; BirthDayFilter,
    /// AgeFilter, AgeFrom and AgeTo are unpacked from it by SetAgeFilters.
    /// </summary>
    public Int32 DateOfBirthFilter { get; set; }
    public Int32 BirthDayFilter { get; set; }
    public Int32 AgeFilter { get; set; }
    public Int32 AgeFrom { get; set; }
    public Int32 AgeTo { get; set; }
    /// <summary>
    /// Bitmask of tier levels where bit n selects level n, so 5 selects levels 0 and 2. LevelList
    /// is derived from it on load through ConvertLevel and GetLevelList, and only this integer is
    /// saved.
    /// </summary>
    public Int32 Level { get; set; }
    public DateTime LastModified { get; set; }
    /// <summary>
    /// Two-column tables (flag id, flag count). SaveHotSeatFlags reads their columns by position 0
    /// and 1, so that order has to be kept.
    /// </summary>
    public DataTable FlagsAwarded { get; set; }
    public DataTable FlagsRequired { get; set; }
    public Common.Jackpot.PrizeAwards.AwardCustomerVipType Vip { get; set; }
    /// <summary>
    /// Ordered from highest level to lowest, because GetLevelList walks the bit string from its
    /// leftmost character.
    /// </summary>
    public List<HotSeatLevels> LevelList { get; set; }
    /// <summary>
    /// Filled only when a loaded row has a terminals value; the parameterless constructor leaves it
    /// null.
    /// </summary>
    public DataTable TerminalList { get; set; }
    public Int32 AgeFromCheck { get; set; }
    public Int32 AgeToCheck { get; set; }
    public String NotificationMessage { get; set; }
    public Int32 NotificationMessageDuration { get; set; }
    public Boolean WinnerNotifyEnabled { get; set; }
    public String WinnerMessageLine1 { get; set; }
    public String WinnerMessageLine2 { get; set; }
    public Int32 WinnerMessageDuration { get; set; }
    /// <summary>
    /// These four descriptions are rebuilt from resource strings on every read, so they always
    /// follow the current property values.
    /// </summary>
    public String AgeDescription { get { return GetAgeDescription(); } }
    public String GenderDescription { get { return GetGenderDescription(); } }
    public String LevelDescription { get { return GetLevelDescription(); } }
    public String VipDescription { get { return GetVipDescription(); } }
    /// <summary>
    /// Result of GetAllTerminals, queried in the parameterless constructor and again whenever a row
    /// with terminals is mapped; it is an empty table if that query fails.
    /// </summary>
    public DataTable AllTerminals { get; set; }
    /// <summary>
    /// Number of defined tier levels, taken from the loyalty program general parameters.
    /// ConvertLevel pads to DefinedLevels + 1 characters, and GetLevelList maps character positions
    /// to levels against this value. It stays 0 if LoadTierLevelsData fails.
    /// </summary>
    private Int32 DefinedLevels { get; set; }
    /// <summary>
    /// Indexed by level number in GetLevelList; null if LoadTierLevelsData fails.
    /// </summary>
    private IList<Bralavia.LoyaltyProgram.Application.BusinessLayer.Dtos.TierLevelDto> TierLevels { get; set; }

    # region  Earn requirement properties

    public Boolean EarnRequirementEnabled { get; set; }
    public Decimal EarnRequirementMinimumValue { get; set; }
    /// <summary>
    /// Read as a HOT_SEATS_LAUNCH_PARAMETERS_EARN_REQUIREMENT_TYPE value by
    /// GetLaunchParametersDescription.
    /// </summary>
    public Int32 EarnRequirementMinimumType { get; set; }
    /// <summary>
    /// A count of units of EarnRequirementScheduleType, so 2 with the HOURS type means two hours.
    /// </summary>
    public Int32 EarnRequirementScheduleBefore { get; set; }
    public Int32 EarnRequirementScheduleType { get; set; }

    # endregion

    /// <summary>
    /// Converts the schedule window to seconds. For example, ScheduleBefore 2 with type HOURS gives
    /// 2 * 3600 = 7200. Products above Int32.MaxValue, such as 24856 days, do not fit an Int32.
    /// </summary>
    public Int32 GetScheduleEarnedBeforeInSeconds
    {
      get
      {
        switch ((HotSeatBase.HOT_SEATS_LAUNCH_PARAMETERS_TIMES)this.EarnRequirementScheduleType)
        {
          case HOT_SEATS_LAUNCH_PARAMETERS_TIMES.SECONDS:
            return this.EarnRequirementScheduleBefore;
          case HOT_SEATS_LAUNCH_PARAMETERS_TIMES.MINUTES:
            return this.EarnRequirementScheduleBefore * 60;
          case HOT_SEATS_LAUNCH_PARAMETERS_TIMES.HOURS:
            return this.EarnRequirementScheduleBefore * 3600;
          case HOT_SEATS_LAUNCH_PARAMETERS_TIMES.DAYS:
            return this.EarnRequirementScheduleBefore * 86400;
          // Any schedule type value that is not one of the four units gives 0 seconds.
          default:
            return 0;
        }
      }
    }

    /// <summary>
    /// Builds a new, unsaved hot seat with Id -1, a one-day window starting now, no filters, empty
    /// flag tables and empty messages. It queries the database twice: once for all terminals and
    /// once for tier level data.
    /// </summary>
    public HotSeat()
    {
      this.Id = -1;
      this.Name = String.Empty;
      this.Enabled = false;
      // The window runs from now to exactly one day later.
      this.StartDate = WGDB.Now;
      this.EndDate = this.StartDate.AddDays(1);
      this.IsoCode = String.Empty;
      this.Terminals = new TerminalList();
      this.Gender = 0;
      this.DateOfBirthFilter = 0;
      this.BirthDayFilter = 0;
      this.Vip = Common.Jackpot.PrizeAwards.AwardCustomerVipType.All;
      this.Level = 0;
      this.LevelList = new List<HotSeatLevels>();
      this.LastModified = WGDB.MinDate;
      this.AgeFrom = 0;
      this.AgeTo = 0;
      // Queried here, so constructing even a blank hot seat needs database access.
      this.AllTerminals = GetAllTerminals();
      this.NotificationMessage = String.Empty;
      this.NotificationMessageDuration = 0;
      this.WinnerNotifyEnabled = false;
      this.WinnerMessageLine1 = String.Empty;
      this.WinnerMessageLine2 = String.Empty;
      this.WinnerMessageDuration = 0;
      this.EarnRequirementEnabled = false;
      this.EarnRequirementMinimumValue = Decimal.Zero;
      this.EarnRequirementMinimumType = 0;
      this.EarnRequirementScheduleBefore = 0;
      this.EarnRequirementScheduleType = 0;

      // Gives FlagsAwarded and FlagsRequired their schema, so a new hot seat can be edited and
      // then saved with SaveHotSeatFlags, which clones FlagsRequired.
      InitFlags();

      // Load Level Data
      LoadTierLevelsData();
    }

    /// <summary>
    /// Loads an existing hot seat. This constructor does not chain to the parameterless one, so
    /// anything the load does not reach keeps its type default, such as null strings and tables or
    /// zero numbers. A failed load only writes an error to the log.
    /// </summary>
    public HotSeat(Int64 HotSeatId)
    {
      // Must come before the load, because the row mapper calls GetLevelList, which reads
      // TierLevels and DefinedLevels.
      LoadTierLevelsData();

      if (!DB_GetHotSeatByID(HotSeatId))
      {
        Log.Error(String.Format("Error on load HotSeat. HotSeatId {0}", HotSeatId));
      }
    }

    /// <summary>
    /// Reloads the row and flags for the current Id in a fresh transaction, overwriting the mapped
    /// properties. Returns false if no row has that Id.
    /// </summary>
    public Boolean GetHotSeat()
    {
      return DB_GetHotSeatByID(this.Id);
    }

    /// <summary>
    /// Saves through DB_Update in its own transaction, which is committed only when the row, launch
    /// parameters and flags are all written.
    /// </summary>
    public bool UpdateHotSeat()
    {
      return DB_UpdateHotSeat();
    }

    /// <summary>
    /// Works like UpdateHotSeat but inserts; on success, Id holds the new identity.
    /// </summary>
    public bool InsertHotSeat()
    {
      return DB_InsertHotSeat();
    }

    /// <summary>
    /// Compares against WGDB.Now with both ends inclusive, so a hot seat is valid at exactly
    /// StartDate and at exactly EndDate.
    /// </summary>
    public Boolean ValidDate()
    {
      DateTime _now;

      _now = WGDB.Now;

      if (_now >= StartDate && _now <= EndDate)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Replaces every flag row of the hot seat with the current awarded and required tables, within
    /// the caller's transaction. Returns true when the delete runs and every row is inserted, or
    /// when both tables are empty. On a SQL error it logs and returns false, which DB_Insert and
    /// DB_Update pass back, so the save is not committed.
    /// </summary>
    public Boolean SaveHotSeatFlags(Int64 HotSeatId, SqlTransaction Trx)
    {
      DataTable _dedicated;
      // Clone copies only the schema (flag id, flag count and any key), with no rows. The HSF_TYPE
      // column is then added so awarded and required rows can share one table.
      _dedicated = FlagsRequired.Clone();
      _dedicated.Columns.Add(new DataColumn("HSF_TYPE", typeof(Legacy.HOT_SEAT_FLAG_TYPE)));
      // The key is flag id plus type, so the same flag may be both awarded and required. A flag id
      // repeated within one source table makes Rows.Add throw, and because this copy runs before
      // the try, that exception leaves the method instead of being logged.
      _dedicated.PrimaryKey = new DataColumn[] { _dedicated.Columns["HSF_FLAG_ID"], _dedicated.Columns["HSF_TYPE"] };

      // Source columns are taken by position: index 0 must be the flag id and index 1 the count.
      foreach (DataRow _dr in FlagsAwarded.Rows)
      {
        _dedicated.Rows.Add(new object[] { _dr[0], _dr[1], Legacy.HOT_SEAT_FLAG_TYPE.AWARDED });
      }

      foreach (DataRow _dr in FlagsRequired.Rows)
      {
        _dedicated.Rows.Add(new object[] { _dr[0], _dr[1], Legacy.HOT_SEAT_FLAG_TYPE.REQUIRED });
      }

      try
      {
        StringBuilder _sb;
        _sb = new StringBuilder();

        // The delete runs first, so flags removed from the tables disappear from the database; the
        // insert below then writes the full current set.
        _sb.AppendLine("DELETE FROM   HOT_SEATS_FLAGS                ");
        _sb.AppendLine("      WHERE   HSF_HOT_SEAT_ID = @pHotSeatId");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pHotSeatId", SqlDbType.BigInt).Value = HotSeatId;

          // Remove all the flags for the hotseat.
          _sql_cmd.ExecuteNonQuery();
        }

        // With no flags to write, the delete alone leaves the hot seat with none.
        if (_dedicated.Rows.Count == 0)
        {
          return true;
        }

        // Clears the builder so it can be reused for the insert text.
        _sb.Length = 0;
        _sb.AppendLine("INSERT INTO   HOT_SEATS_FLAGS                ");
        _sb.AppendLine("            ( HSF_HOT_SEAT_ID                ");
        _sb.AppendLine("            , HSF_TYPE                        ");
        _sb.AppendLine("            , HSF_FLAG_ID                     ");
        _sb.AppendLine("            , HSF_FLAG_COUNT                  ");
        _sb.AppendLine("            )                                ");
        _sb.AppendLine("     VALUES ( @pHotSeatId                  ");
        _sb.AppendLine("          , @pHotSeatType                  ");
        _sb.AppendLine("          , @pFlagId                         ");
        _sb.AppendLine("          , @pFlagCount                      ");
        _sb.AppendLine("          )                                  ");

        // Insert the flags.
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pHotSeatId", SqlDbType.BigInt).Value = HotSeatId;
          // Values come from each row being sent via SourceColumn, so one command serves all rows;
          // the hot seat id is a fixed value shared by every row.
          _sql_cmd.Parameters.Add("@pHotSeatType", SqlDbType.BigInt).SourceColumn = "HSF_TYPE";
          _sql_cmd.Parameters.Add("@pFlagId", SqlDbType.BigInt).SourceColumn = "HSF_FLAG_ID";
          _sql_cmd.Parameters.Add("@pFlagCount", SqlDbType.Int).SourceColumn = "HSF_FLAG_COUNT";
          _sql_cmd.UpdatedRowSource = UpdateRowSource.OutputParameters;

          using (SqlDataAdapter _da = new SqlDataAdapter())
          {
            // Rows added to a new table are in the Added state, so Update runs the InsertCommand
            // once per row and returns how many rows it saved.
            _da.InsertCommand = _sql_cmd;

            // Any count different from the row total is treated as failure.
            if (_da.Update(_dedicated) == _dedicated.Rows.Count)
            {
              return true;
            }
          }
        }

      }
      catch (Exception _ex)
      {
        // Logs only the message and returns false; unlike SaveHotSeatLaunchParameters, this method
        // does not rethrow.
        Log.Error(_ex.Message);
      }

      return false;
    }

    /// <summary>
    /// Replaces the single launch parameters row of the hot seat. Errors are logged and rethrown,
    /// so DB_Insert and DB_Update fail and their transaction is not committed.
    /// </summary>
    public void SaveHotSeatLaunchParameters(Int64 HotSeatId, SqlTransaction Trx)
    {
      try
      {
        StringBuilder _sb;
        _sb = new StringBuilder();

        _sb.AppendLine("DELETE FROM   HOT_SEATS_LAUNCH_PARAMETERS                ");
        _sb.AppendLine("      WHERE   HSLP_HS_ID = @pHotSeatId");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pHotSeatId", SqlDbType.BigInt).Value = HotSeatId;

          // Remove the launch params for the hotseat.
          _sql_cmd.ExecuteNonQuery();
        }

        _sb.Length = 0;
        // The insert runs even when EarnRequirementEnabled is false, so every saved hot seat gets
        // a row holding its current launch values.
        _sb.AppendLine("INSERT INTO   HOT_SEATS_LAUNCH_PARAMETERS                ");
        _sb.AppendLine("            ( HSLP_HS_ID                                 ");
        _sb.AppendLine("            , HSLP_EARN_REQUIREMENT_ENABLED              ");
        _sb.AppendLine("            , HSLP_EARN_REQUIREMENT_MINIMUM_VALUE        ");
        _sb.AppendLine("            , HSLP_EARN_REQUIREMENT_MINIMUM_TYPE         ");
        _sb.AppendLine("            , HSLP_EARN_REQUIREMENT_SCHEDULE_BEFORE      ");
        _sb.AppendLine("            , HSLP_EARN_REQUIREMENT_SCHEDULE_TYPE        ");
        _sb.AppendLine("            )                                            ");
        _sb.AppendLine("     VALUES ( @pHotSeatId                                ");
        _sb.AppendLine("          , @pEarnRequirementEnabled                     ");
        _sb.AppendLine("          , @pEarnRequirementMinimumValue                ");
        _sb.AppendLine("          , @pEarnRequirementMinimumType                 ");
        _sb.AppendLine("          , @pEarnRequirementScheduleBefore              ");
        _sb.AppendLine("          , @pEarnRequirementScheduleType                ");
        _sb.AppendLine("          )                                              ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pHotSeatId", SqlDbType.BigInt).Value = HotSeatId;
          // HSLP_EARN_REQUIREMENT_ENABLED is a bit column, so the Boolean is sent as 1 or 0.
          _sql_cmd.Parameters.Add("@pEarnRequirementEnabled", SqlDbType.Bit).Value = EarnRequirementEnabled ? 1 : 0;
          // Sent as SQL money, which keeps four decimal places.
          _sql_cmd.Parameters.Add("@pEarnRequirementMinimumValue", SqlDbType.Money).Value = EarnRequirementMinimumValue;
          _sql_cmd.Parameters.Add("@pEarnRequirementMinimumType", SqlDbType.Int).Value = EarnRequirementMinimumType;
          _sql_cmd.Parameters.Add("@pEarnRequirementScheduleBefore", SqlDbType.Int).Value = EarnRequirementScheduleBefore;
          _sql_cmd.Parameters.Add("@pEarnRequirementScheduleType", SqlDbType.Int).Value = EarnRequirementScheduleType;
          _sql_cmd.ExecuteNonQuery();
        }
      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("Hotseat.SaveHotSeatLaunchParameters -> Hotseat ID: {0}", this.Id));
        Log.Error(_ex.Message);
        throw;
      }
    }

    /// <summary>
    /// Returns true when LevelList has an entry whose HSLevel equals AccountLevel. An empty
    /// LevelList gives false for every level.
    /// </summary>
    public Boolean FindLevels(Int32 AccountLevel)
    {
      HotSeatLevels _level;
      _level = this.LevelList.Find(delegate (HotSeatLevels Item)
      {
        return AccountLevel == Item.HSLevel;
      });
      if (_level != null)
        return true;
      else
        return false;
    }

    /// <summary>
    /// Packs four filter values into one Int32. The byte array is [by-age filter, AgeFrom, AgeTo,
    /// birthday filter], and BitConverter reads it in machine byte order, so on little-endian
    /// hardware byte 0 is the lowest. For byte values 1, 18, 65 and 0, the result is 1 + 18*256 +
    /// 65*65536 = 4264449. Each part keeps only its low 8 bits, so ages above 255 wrap.
    /// </summary>
    public static Int32 EncodeBirthdayFilter(Bralavia.Constants.Legacy.ENUM_BIRTHDAY_FILTER BirthdayFilter, Bralavia.Constants.Legacy.ENUM_BIRTHDAY_FILTER BirthdayFilterByAge, Int32 AgeFrom, Int32 AgeTo)
    {
      Byte[] _bytes;
      _bytes = new Byte[] { ((Byte)BirthdayFilterByAge), ((Byte)AgeFrom), ((Byte)AgeTo), ((Byte)BirthdayFilter) };

      return BitConverter.ToInt32(_bytes, 0);
    }

    public static void DecodeBirthdayFilter(int SQL_Birthday_Filter, out Bralavia.Constants.Legacy.ENUM_BIRTHDAY_FILTER Age_Filter, out Bralavia.Constants.Legacy.ENUM_BIRTHDAY_FILTER Birthday_Filter, out int Age_From, out int Age_To)
    {
      Int32 _birthday;
      Byte[] _bytes;

      Age_To = 0;
      Age_From = 0;
      Age_Filter = Legacy.ENUM_BIRTHDAY_FILTER.ALL;
      // These defaults cover short values: a stored value from 0 to 9 is taken as a bare birthday
      // filter with no age range, and only longer values are unpacked.
      Birthday_Filter = (Legacy.ENUM_BIRTHDAY_FILTER)SQL_Birthday_Filter;

      // The test is on the length of the decimal text, so any value of 10 or more, and any
      // negative value, is treated as packed.
      if (SQL_Birthday_Filter.ToString().Length > 1)
      {

        _bytes = BitConverter.GetBytes(SQL_Birthday_Filter);

        // Reads the bytes from the same positions EncodeBirthdayFilter wrote them to: index 0 is
        // the by-age filter, index 3 the birthday filter, index 1 AgeFrom and index 2 AgeTo.
        // Decoding 4264449 on little-endian hardware gives back 1, 0, 18 and 65.
        Int32.TryParse(_bytes[_bytes.Length - _bytes.Length].ToString(), out _birthday);
        Age_Filter = (Legacy.ENUM_BIRTHDAY_FILTER)_birthday;
        Int32.TryParse(_bytes[_bytes.Length - 1].ToString(), out _birthday);
        Birthday_Filter = (Legacy.ENUM_BIRTHDAY_FILTER)_birthday;
        // AgeFrom and AgeTo come back as plain byte values, from 0 to 255.
        Int32.TryParse(_bytes[_bytes.Length - 3].ToString(), out Age_From);
        Int32.TryParse(_bytes[_bytes.Length - 2].ToString(), out Age_To);
      }
    }

    /// <summary>
    /// Turns the level bitmask into a binary string, most significant bit first, left-padded with
    /// '0' to DefinedLevels + 1 characters; with DefinedLevels 4, the value 5 becomes "101" and
    /// then "00101". Zero or a negative number skips the loop and yields all zeros. PadLeft never
    /// shortens, so a mask wider than the padding keeps its full length.
    /// </summary>
    public String ConvertLevel(Int32 number)
    {
      String _result = string.Empty;

      // Each pass prepends the lowest bit and shifts right, so 5 gives "1", then "01", then "101".
      while (number > 0)
      {
        _result = (number & 0x1) + _result;
        number = number >> 1;
      }
      _result = _result.PadLeft(this.DefinedLevels + 1, '0');

      return _result;
    }

    /// <summary>
    /// Maps each '1' in the string to a level, where character i stands for level DefinedLevels -
    /// i, so the rightmost character is level 0. For "00101" with DefinedLevels 4, positions 2 and
    /// 4 give levels 2 and 0, in that order. Positions that map to a negative level, or to a level
    /// with no TierLevels entry, are skipped. An exception, such as from a null TierLevels, is
    /// logged and the levels collected so far are returned.
    /// </summary>
    public List<HotSeatLevels> GetLevelList(String Levels)
    {
      List<HotSeatLevels> _levelList = null;

      try
      {
        _levelList = new List<HotSeatLevels>();

        for (int bitLevel = 0; bitLevel < Levels.Length; bitLevel++)
        {
          if (Levels[bitLevel] == '1' &&
              (this.DefinedLevels - bitLevel) >= 0 &&
              (this.DefinedLevels - bitLevel) < this.TierLevels.Count)
          {
            HotSeatLevels _level = new HotSeatLevels();
            _level.HSLevel = this.DefinedLevels - bitLevel;
            _level.Name = this.TierLevels[_level.HSLevel].Name;

            // An unnamed level 0 is shown with the anonymous account text.
            if (_level.HSLevel == 0 && string.IsNullOrEmpty(_level.Name))
            {
              _level.Name = Resource.String("STR_UC_CARD_ANONYMOUS_ACCOUNT");
            }

            _levelList.Add(_level);
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _levelList;
    }

    /// <summary>
    /// Runs one draw. The execution record is saved first, so HotSeatExecutionId is set even when
    /// no play sessions qualify or no winner is found; in those cases WinnersList is empty and the
    /// result is false.
    /// </summary>
    public Boolean ExecuteHotSeat(out List<HotSeatParticipant> WinnersList, out Int64 HotSeatExecutionId)
    {
      List<HotSeatParticipant> _hotseat_winners = new List<HotSeatParticipant>();
      List<InfoPlaySession> _hsParticipants = new List<InfoPlaySession>();
      List<InfoPlaySession> _hsWinningPlaySessions = new List<InfoPlaySession>();

      //1). CREATE RECORD IN HOT_SEATS_EXECUTIONS
      HotSeatExecution _hsExecution = new HotSeatExecution(this);
      // Saved before anything else, so the execution has an id for the participants to reference.
      _hsExecution.Save();
      HotSeatExecutionId = _hsExecution.Id;

      // 2). GET VALIDS PLAY_SESSIONS TO SEARCH WINNERS
      if (!HotSeatBusinessLogic.GetValidPlaySessions(this, out _hsParticipants))
      {
        // With no eligible play sessions, the method returns with the execution record saved but
        // no participants.
        WinnersList = _hotseat_winners;
        return false;
      }
      // 3). GENERATE RECORDS OF PLAY_SESSIONS AS PARTICIPANTS OF THIS HOTSEAT. 
      //     THEY MUST BE ASIGN TO THIS EXECUTION.
      SaveParticipants(_hsExecution, ref _hsParticipants);

      // 4).SEARCH THE CORRECT WINNERS. 
      if (!Common.Jackpot.PrizeAwards.GetWinners(_hsParticipants, 1, out _hsWinningPlaySessions))
      {
        // Participants are already saved at this point, so a failed winner search leaves them
        // recorded against the execution.
        WinnersList = _hotseat_winners;
        return false;
      }

      // 5). CONVERT PLAY_SESSIONS DEFINED AS WINNERS -> TO HOTSEAT_PARTICIPANTS 
      MapWinningPlaySessionsToWinners(_hsWinningPlaySessions, ref _hotseat_winners);
      WinnersList = _hotseat_winners;

      // 6). ASSIGN THE WINNERS THE HOTSEAT
      AssignWinners(WinnersList);

      return true;
    }

    /// <summary>
    /// Unpacks DateOfBirthFilter into BirthDayFilter, AgeFilter, AgeFrom and AgeTo. The string form
    /// of an Int32 is never empty, so the decode runs on every call; for stored values from 0 to 9,
    /// it yields AgeFilter ALL and an empty age range.
    /// </summary>
    public void SetAgeFilters()
    {
      Bralavia.Constants.Legacy.ENUM_BIRTHDAY_FILTER _age_filter = Bralavia.Constants.Legacy.ENUM_BIRTHDAY_FILTER.ALL;
      Bralavia.Constants.Legacy.ENUM_BIRTHDAY_FILTER _birthday_filter = Bralavia.Constants.Legacy.ENUM_BIRTHDAY_FILTER.ALL;
      Int32 _age_from;
      Int32 _age_to;

      if (this.DateOfBirthFilter.ToString().Length > 0)
      {       
          DecodeBirthdayFilter(this.DateOfBirthFilter, out _age_filter, out _birthday_filter, out _age_from, out _age_to);
          this.BirthDayFilter = (int)_birthday_filter;
          this.AgeFilter = (int)_age_filter;
          this.AgeFrom = _age_from;
          this.AgeTo = _age_to;
      }
    }

    /// <summary>
    /// Builds a one-line summary of the earn requirement from resource strings, in this order:
    /// minimum label, value, requirement kind, earned label, count, time unit, before-execution
    /// label. Returns an empty string when the requirement is disabled.
    /// </summary>
    public String GetLaunchParametersDescription()
    {
      StringBuilder _description;

      _description = new StringBuilder();

      if (this.EarnRequirementEnabled)
      {
        _description.Append(Resource.String("STR_CASHIER_GAMING_TABLE_TAB_MIN"));
        _description.Append(" ");

        // Coin-in kinds format the value as national currency, and accumulated points prints the
        // number. Any other kind adds nothing, leaving two spaces in the text.
        switch ((HotSeatBase.HOT_SEATS_LAUNCH_PARAMETERS_EARN_REQUIREMENT_TYPE)this.EarnRequirementMinimumType)
        {
          case HOT_SEATS_LAUNCH_PARAMETERS_EARN_REQUIREMENT_TYPE.COIN_IN:
          case HOT_SEATS_LAUNCH_PARAMETERS_EARN_REQUIREMENT_TYPE.REDIMIBLE_COIN_IN:
            _description.Append(Currency.Format(this.EarnRequirementMinimumValue, WELVOLIA.Common.CurrencyExchange.GetNationalCurrency()));
            _description.Append(" ");
            _description.Append(this.EarnRequirementMinimumType == (Int32)HOT_SEATS_LAUNCH_PARAMETERS_EARN_REQUIREMENT_TYPE.COIN_IN ? Resource.String("STR_HOT_SEATS_TOTAL_COIN_IN").ToLower() : Resource.String("STR_HOT_SEATS_REDIMIBLE_COIN_IN").ToLower());
            break;

          case HOT_SEATS_LAUNCH_PARAMETERS_EARN_REQUIREMENT_TYPE.ACCUMULATED_POINTS:
            _description.Append(Format.LocalNumberToDBNumber(this.EarnRequirementMinimumValue.ToString()));
            _description.Append(" ");
            _description.Append(Resource.String("STR_HOT_SEATS_ACCUMULATED_POINTS").ToLower());
            break;
        }

        // The earned label and schedule count are appended after whatever the minimum part
        // produced.
        _description.Append(" ");
        _description.Append(Resource.String("STR_HOT_SEATS_EARNED").ToLower());
        _description.Append(" ");
        _description.Append(this.EarnRequirementScheduleBefore);
        _description.Append(" ");

        // Unit names come from EarnRequirementScheduleType, the same value
        // GetScheduleEarnedBeforeInSeconds converts.
        switch ((HOT_SEATS_LAUNCH_PARAMETERS_TIMES)this.EarnRequirementScheduleType)
        {
          case HOT_SEATS_LAUNCH_PARAMETERS_TIMES.SECONDS:
            _description.Append(Resource.String("STR_HOT_SEATS_SECONDS").ToLower());
            break;

          case HOT_SEATS_LAUNCH_PARAMETERS_TIMES.MINUTES:
            _description.Append(Resource.String("STR_HOT_SEATS_MINUTES").ToLower());
            break;

          case HOT_SEATS_LAUNCH_PARAMETERS_TIMES.HOURS:
            _description.Append(Resource.String("STR_HOT_SEATS_HOURS").ToLower());
            break;


          case HOT_SEATS_LAUNCH_PARAMETERS_TIMES.DAYS:
            _description.Append(Resource.String("STR_HOT_SEATS_DAYS").ToLower());
            break;

          // An unknown time unit puts fixed placeholder text in the summary instead of a unit
          // name.
          default:
            _description.Append("xFormat Time Not Found");
            break;
        }

        _description.Append(" ");
        _description.Append(Resource.String("STR_HOT_SEATS_BEFORE_THE_EXECUTION").ToLower());
      }

      return _description.ToString();
    }


    # region Private methods

    # region Database

    /// <summary>
    /// Opens its own DB_TRX for the read; it is never committed, since nothing is written.
    /// </summary>
    private Boolean DB_GetHotSeatByID(Int64 HotSeatId)
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return this.DB_GetHotSeatByID(HotSeatId, _db_trx.SqlTransaction);
      }
    }

    /// <summary>
    /// Loads the row and then both flag tables. If no row matches the id, the load fails.
    /// </summary>
    private Boolean DB_GetHotSeatByID(Int64 HotSeatId, SqlTransaction SqlTrx)
    {
      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(DB_GetHotSeatQuery_Select(HOTSEAT_FILTER_TYPE.BY_ID), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pHotSeatId", SqlDbType.BigInt).Value = HotSeatId;

          // The reader is closed by its using block before DB_GetHotSeatFlags runs a second
          // command on the same connection, which a SqlConnection without multiple active result
          // sets requires.
          using (SqlDataReader _data_reader = _sql_cmd.ExecuteReader())
          {
            if (_data_reader.Read())
            {
              if (!DB_HotSeatDataMapper(_data_reader))
              {
                return false;
              }
            }
            else
            {
              return false;
            }
          }

          // Flags are read with this.Id, which the mapper has just set from the row.
          return DB_GetHotSeatFlags(SqlTrx);
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Builds the joined select. Its column order must match the DB_HS_, HS_DISPLAYS_ and HSLP_
    /// ordinals declared at the top of the class.
    /// </summary>
    private String DB_GetHotSeatQuery_Select(HotSeatBase.HOTSEAT_FILTER_TYPE Filter)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();

      _sb.AppendLine("   SELECT   HS_ID                                                                                         ");
      _sb.AppendLine("          , HS_NAME                                                                                       ");
      _sb.AppendLine("          , HS_ENABLED                                                                                    ");
      _sb.AppendLine("          , HS_START_DATE                                                                                 ");
      _sb.AppendLine("          , HS_END_DATE                                                                                   ");
      _sb.AppendLine("          , HS_ISO_CODE                                                                                   ");
      // A null HS_TERMINALS becomes an empty string here, so for rows from this select the
      // mapper's null check on that column is false and the empty string goes to
      // TerminalList.FromXml.
      _sb.AppendLine("          , ISNULL(HS_TERMINALS, '') HS_TERMINAL                                                          ");
      _sb.AppendLine("          , ISNULL(HS_BY_GENDER, 0) HS_BY_GENDER                                                          ");
      _sb.AppendLine("          , ISNULL(HS_BY_DATE_OF_BIRTH, 0) HS_BY_DATE_OF_BIRTH                                            ");
      _sb.AppendLine("          , ISNULL(HS_BY_LEVEL, 0) HS_BY_LEVEL                                                            ");
      _sb.AppendLine("          , HS_LAST_UPDATE                                                                                ");
      _sb.AppendLine("          , ISNULL(HS_VIP, 0) HS_VIP                                                                      ");
      _sb.AppendLine("          , ISNULL(HS_DISPLAYS_NOTIFICATION_MESSAGE, '') HS_DISPLAYS_NOTIFICATION_MESSAGE                 ");
      _sb.AppendLine("          , ISNULL(HS_DISPLAYS_NOTIFICATION_MESSAGE_DURATION, 0) HS_DISPLAYS_NOTIFICATION_MESSAGE_DURATION");
      _sb.AppendLine("          , ISNULL(HS_DISPLAYS_WINNER_NOTIFY_ENABLED, 0) HS_DISPLAYS_WINNER_NOTIFY_ENABLED                ");
      _sb.AppendLine("          , ISNULL(HS_DISPLAYS_WINNER_MESSAGE_LINE1, '') HS_DISPLAYS_WINNER_MESSAGE_LINE1                 ");
      _sb.AppendLine("          , ISNULL(HS_DISPLAYS_WINNER_MESSAGE_DURATION, 0) HS_DISPLAYS_WINNER_MESSAGE_DURATION            ");
      _sb.AppendLine("          , ISNULL(HS_DISPLAYS_WINNER_MESSAGE_LINE2, '') HS_DISPLAYS_WINNER_MESSAGE_LINE2                 ");
      // The LEFT JOIN keeps hot seats that have no launch parameters row, and these ISNULLs then
      // give zeros, so the mapper's GetDecimal and GetInt32 calls do not meet DBNull.
      _sb.AppendLine("          , ISNULL(HSLP_EARN_REQUIREMENT_ENABLED, 0) HSLP_EARN_REQUIREMENT_ENABLED                        ");
      _sb.AppendLine("          , ISNULL(HSLP_EARN_REQUIREMENT_MINIMUM_VALUE, 0) HSLP_EARN_REQUIREMENT_MINIMUM_VALUE            ");
      _sb.AppendLine("          , ISNULL(HSLP_EARN_REQUIREMENT_MINIMUM_TYPE, 0) HSLP_EARN_REQUIREMENT_MINIMUM_TYPE              ");
      _sb.AppendLine("          , ISNULL(HSLP_EARN_REQUIREMENT_SCHEDULE_BEFORE, 0) HSLP_EARN_REQUIREMENT_SCHEDULE_BEFORE        ");
      _sb.AppendLine("          , ISNULL(HSLP_EARN_REQUIREMENT_SCHEDULE_TYPE, 0) HSLP_EARN_REQUIREMENT_SCHEDULE_TYPE            ");
      _sb.AppendLine("     FROM   HOT_SEATS                                                                                     ");
      _sb.AppendLine("LEFT JOIN   HOT_SEATS_LAUNCH_PARAMETERS                                                                   ");
      _sb.AppendLine("       ON   HS_ID = HSLP_HS_ID                                                                            ");
      // Appends the WHERE clause for the filter. A filter without a case appends nothing, and the
      // select then returns every hot seat.
      _sb.AppendLine(DB_GetHotSeatFilterSQL(Filter));

      return _sb.ToString();
    }

    private String DB_GetHotSeatFilterSQL(HotSeatBase.HOTSEAT_FILTER_TYPE Filter)
    {
      switch (Filter)
      {
        case HOTSEAT_FILTER_TYPE.BY_ID:
          return "   WHERE HS_ID = @pHotSeatId";

        default:
          return string.Empty;
      }
    }

    private Boolean DB_HotSeatDataMapper(SqlDataReader SqlReader)
    {
      return this.DB_HotSeatDataMapper(this, SqlReader);
    }

    /// <summary>
    /// Copies one reader row into the given hot seat, which is this object in both shown calls.
    /// Columns not wrapped in ISNULL, such as name, enabled, the dates and the ISO code, must not
    /// be null, or the typed getter throws; that is logged and gives false. Terminal groups are
    /// expanded through GroupsService, and a failure there also fails the load.
    /// </summary>
    private Boolean DB_HotSeatDataMapper(HotSeat HotSeat, SqlDataReader SqlReader)
    {
      Boolean _is_null;
      try
      {
        HotSeat.Id = SqlReader.GetInt64(DB_HS_ID);
        HotSeat.Name = SqlReader.GetString(DB_HS_NAME);
        HotSeat.Enabled = SqlReader.GetBoolean(DB_HS_ENABLED);
        HotSeat.StartDate = SqlReader.GetDateTime(DB_HS_START_DATE);
        HotSeat.EndDate = SqlReader.GetDateTime(DB_HS_END_DATE);

        HotSeat.IsoCode = SqlReader.GetString(DB_HS_ISO_CODE);

        _is_null = SqlReader.IsDBNull(DB_HS_BY_GENDER);
        // A null gender or VIP becomes 0 cast to the enum.
        HotSeat.Gender = _is_null ? 0 : (Bralavia.Constants.Legacy.GENDER)SqlReader.GetInt32(DB_HS_BY_GENDER);

        HotSeat.DateOfBirthFilter = SqlReader.GetInt32(DB_HS_BY_DATE_OF_BIRTH);

        _is_null = SqlReader.IsDBNull(DB_HS_VIP);
        HotSeat.Vip = _is_null ? 0 : (Common.Jackpot.PrizeAwards.AwardCustomerVipType)SqlReader.GetInt32(DB_HS_VIP);

        HotSeat.Level = SqlReader.GetInt32(DB_HS_BY_LEVEL);
        // Uses this object's DefinedLevels and TierLevels, which is why they are loaded before the
        // row.
        HotSeat.LevelList = GetLevelList(ConvertLevel(HotSeat.Level));

        HotSeat.NotificationMessage = SqlReader.IsDBNull(HS_DISPLAYS_NOTIFICATION_MESSAGE) ? String.Empty : SqlReader.GetString(HS_DISPLAYS_NOTIFICATION_MESSAGE);
        HotSeat.NotificationMessageDuration = SqlReader.IsDBNull(HS_DISPLAYS_NOTIFICATION_MESSAGE_DURATION) ? 0 : SqlReader.GetInt32(HS_DISPLAYS_NOTIFICATION_MESSAGE_DURATION);
        HotSeat.WinnerNotifyEnabled = SqlReader.IsDBNull(HS_DISPLAYS_WINNER_NOTIFY_ENABLED) ? false : SqlReader.GetBoolean(HS_DISPLAYS_WINNER_NOTIFY_ENABLED);
        HotSeat.WinnerMessageLine1 = SqlReader.IsDBNull(HS_DISPLAYS_WINNER_MESSAGE_LINE1) ? String.Empty : SqlReader.GetString(HS_DISPLAYS_WINNER_MESSAGE_LINE1);
        HotSeat.WinnerMessageDuration = SqlReader.IsDBNull(HS_DISPLAYS_WINNER_MESSAGE_DURATION) ? 0 : SqlReader.GetInt32(HS_DISPLAYS_WINNER_MESSAGE_DURATION);
        HotSeat.WinnerMessageLine2 = SqlReader.IsDBNull(HS_DISPLAYS_WINNER_MESSAGE_LINE2) ? String.Empty : SqlReader.GetString(HS_DISPLAYS_WINNER_MESSAGE_LINE2);

        // A null last update falls back to WGDB.MinDate.
        HotSeat.LastModified = SqlReader.IsDBNull(DB_HS_LAST_UPDATE) ? WGDB.MinDate : SqlReader.GetDateTime(DB_HS_LAST_UPDATE);

        #region Launch parameters

        HotSeat.EarnRequirementEnabled = SqlReader.IsDBNull(HSLP_EARN_REQUIREMENT_ENABLED) ? false : SqlReader.GetBoolean(HSLP_EARN_REQUIREMENT_ENABLED);
        HotSeat.EarnRequirementMinimumValue = SqlReader.GetDecimal(HSLP_EARN_REQUIREMENT_MINIMUM_VALUE);
        HotSeat.EarnRequirementMinimumType = SqlReader.GetInt32(HSLP_EARN_REQUIREMENT_MINIMUM_TYPE);
        HotSeat.EarnRequirementScheduleBefore = SqlReader.GetInt32(HSLP_EARN_REQUIREMENT_SCHEDULE_BEFORE);
        HotSeat.EarnRequirementScheduleType = SqlReader.GetInt32(HSLP_EARN_REQUIREMENT_SCHEDULE_TYPE);

        #endregion

        // Terminals
        if (SqlReader.IsDBNull(DB_HS_TERMINALS))
        {
          // With no terminals, the list is empty and TerminalList keeps its previous value.
          HotSeat.Terminals = new TerminalList();
        }
        else
        {
          // Load Terminal List
          HotSeat.Terminals = new TerminalList();
          // The same XML both fills Terminals and is expanded into the TerminalList table below.
          HotSeat.Terminals.FromXml(SqlReader.GetString(DB_HS_TERMINALS));

          HotSeat.TerminalList = new DataTable();
          DataTableTerminalsGroups _list = new DataTableTerminalsGroups();

          // If the XML cannot be expanded into a full terminal table, the whole load fails, and
          // the properties set above keep their new values.
          if (!GroupsService.GetCompleteTerminalListFromXml(SqlReader.GetString(DB_HS_TERMINALS), HotSeat.Terminals, EXPLOIT_ELEMENT_TYPE.HOTSEAT, out _list))
          {
            return false;
          }
          HotSeat.TerminalList = _list;
          // All terminals are queried again each time a row with terminals is mapped.
          HotSeat.AllTerminals = GetAllTerminals();
        }

        // Set Age Filter
        HotSeat.SetAgeFilters();

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error("Error on DB_HotSeatDataMapper");
        Log.Exception(_ex);
      }

      // Reaching this point means the mapper caught an exception; properties set before the error
      // keep their new values.
      HotSeat = null;
      return false;
    }

    /// <summary>
    /// Reads awarded and required flags in one batch of two selects, each ordered by flag id, into
    /// two tables.
    /// </summary>
    private Boolean DB_GetHotSeatFlags(SqlTransaction Trx)
    {
      DataSet _hotseat_flags;
      _hotseat_flags = new DataSet();

      // Both tables are replaced before the query, so a failure leaves them empty rather than
      // holding their previous rows.
      FlagsAwarded = new DataTable();
      FlagsRequired = new DataTable();

      try
      {
        StringBuilder _sb;
        _sb = new StringBuilder();

        _sb.AppendLine("SELECT   HSF_FLAG_ID                       ");
        _sb.AppendLine("       , HSF_FLAG_COUNT                    ");
        _sb.AppendLine("  FROM   HOT_SEATS_FLAGS                  ");
        _sb.AppendLine("  WHERE  HSF_HOT_SEAT_ID = @pHotSeatId  ");
        _sb.AppendLine("    AND  HSF_TYPE = @pAwarded              ");
        _sb.AppendLine("  ORDER  BY  HSF_FLAG_ID                   ");
        _sb.AppendLine("SELECT   HSF_FLAG_ID                       ");
        _sb.AppendLine("       , HSF_FLAG_COUNT                    ");
        _sb.AppendLine("  FROM   HOT_SEATS_FLAGS                  ");
        _sb.AppendLine("  WHERE  HSF_HOT_SEAT_ID = @pHotSeatId  ");
        _sb.AppendLine("    AND  HSF_TYPE = @pRequired             ");
        _sb.AppendLine("  ORDER  BY  HSF_FLAG_ID                   ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pHotSeatId", SqlDbType.BigInt).Value = this.Id;
          _sql_cmd.Parameters.Add("@pAwarded", SqlDbType.Int).Value = Legacy.HOT_SEAT_FLAG_TYPE.AWARDED;
          _sql_cmd.Parameters.Add("@pRequired", SqlDbType.Int).Value = Legacy.HOT_SEAT_FLAG_TYPE.REQUIRED;

          using (SqlDataAdapter _da = new SqlDataAdapter(_sql_cmd))
          {
            // Fill puts each result set in its own table in order, so Tables[0] holds the awarded
            // flags and Tables[1] the required flags, matching the two selects.
            _da.Fill(_hotseat_flags);
          }

          // These tables carry the two selected columns. SaveHotSeatFlags later clones
          // FlagsRequired's schema and sets its own key on the copy.
          FlagsAwarded = _hotseat_flags.Tables[0];
          FlagsRequired = _hotseat_flags.Tables[1];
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
    /// Commits only when DB_Update reports success; on false, the DB_TRX is disposed without a
    /// Commit.
    /// </summary>
    private Boolean DB_UpdateHotSeat()
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        if (this.DB_Update(_db_trx.SqlTransaction))
        {
          _db_trx.Commit();

          return true;
        }

        return false;
      }
    }

    /// <summary>
    /// Mirrors DB_UpdateHotSeat for inserts; DB_Insert sets Id before the commit.
    /// </summary>
    private Boolean DB_InsertHotSeat()
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        if (this.DB_Insert(_db_trx.SqlTransaction))
        {
          _db_trx.Commit();

          return true;
        }

        return false;
      }
    }


    /// <summary>
    /// Inserts the main row, reads the new identity through an output parameter, then writes the
    /// launch parameters and flags under that id in the same transaction. An exception rethrown by
    /// the launch parameters save is caught here, logged with the name, and gives false.
    /// Terminals.ToXml runs before the try, so an error there leaves the method unlogged.
    /// </summary>
    internal override Boolean DB_Insert(SqlTransaction SqlTrx)
    {
      StringBuilder _str_bld;
      SqlParameter _out_param;
      String _terminals;


      //Terminals
      _terminals = this.Terminals.ToXml();

      try
      {
        _str_bld = new StringBuilder();

        _str_bld.AppendLine(" INSERT INTO    HOT_SEATS                                 ");
        _str_bld.AppendLine("              ( HS_NAME                                   ");
        _str_bld.AppendLine("              , HS_ENABLED                                ");
        _str_bld.AppendLine("              , HS_START_DATE                             ");
        _str_bld.AppendLine("              , HS_END_DATE                               ");
        _str_bld.AppendLine("              , HS_ISO_CODE                               ");
        _str_bld.AppendLine("              , HS_TERMINALS                              ");
        _str_bld.AppendLine("              , HS_BY_GENDER                              ");
        _str_bld.AppendLine("              , HS_BY_DATE_OF_BIRTH                       ");
        _str_bld.AppendLine("              , HS_BY_LEVEL                               ");
        _str_bld.AppendLine("              , HS_LAST_UPDATE                            ");
        _str_bld.AppendLine("              , HS_VIP                                    ");
        _str_bld.AppendLine("              , HS_DISPLAYS_NOTIFICATION_MESSAGE          ");
        _str_bld.AppendLine("              , HS_DISPLAYS_NOTIFICATION_MESSAGE_DURATION ");
        _str_bld.AppendLine("              , HS_DISPLAYS_WINNER_NOTIFY_ENABLED         ");
        _str_bld.AppendLine("              , HS_DISPLAYS_WINNER_MESSAGE_LINE1          ");
        _str_bld.AppendLine("              , HS_DISPLAYS_WINNER_MESSAGE_DURATION       ");
        _str_bld.AppendLine("              , HS_DISPLAYS_WINNER_MESSAGE_LINE2 )        ");
        _str_bld.AppendLine("      VALUES                                              ");
        _str_bld.AppendLine("              ( @pName                                    ");
        _str_bld.AppendLine("              , @pEnabled                                 ");
        _str_bld.AppendLine("              , @pStartDate                               ");
        _str_bld.AppendLine("              , @pEndDate                                 ");
        _str_bld.AppendLine("              , @pISOCode                                 ");
        _str_bld.AppendLine("              , @pTerminals                               ");
        _str_bld.AppendLine("              , @pByGender                                ");
        _str_bld.AppendLine("              , @pByDateOfBirth                           ");
        _str_bld.AppendLine("              , @pByLevel                                 ");
        _str_bld.AppendLine("              , @pLastUpdate                              ");
        _str_bld.AppendLine("              , @pVIP                                     ");
        _str_bld.AppendLine("              , @pNotificationMessage                     ");
        _str_bld.AppendLine("              , @pNotificationMessageDuration             ");
        _str_bld.AppendLine("              , @pWinnerNotifyEnabled                     ");
        _str_bld.AppendLine("              , @pWinnerMessageLine1                      ");
        _str_bld.AppendLine("              , @pWinnerMessageDuration                   ");
        _str_bld.AppendLine("              , @pWinnerMessageLine2 )                     ");
        _str_bld.AppendLine(" SET     @pHotSeatId = SCOPE_IDENTITY()     ");          //return identity

        using (SqlCommand _sql_cmd = new SqlCommand(_str_bld.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pName", SqlDbType.NVarChar).Value = this.Name;
          _sql_cmd.Parameters.Add("@pEnabled", SqlDbType.Bit).Value = this.Enabled;
          _sql_cmd.Parameters.Add("@pStartDate", SqlDbType.DateTime).Value = this.StartDate;
          _sql_cmd.Parameters.Add("@pEndDate", SqlDbType.DateTime).Value = this.EndDate;
          _sql_cmd.Parameters.Add("@pISOCode", SqlDbType.NVarChar).Value = this.IsoCode;
          _sql_cmd.Parameters.Add("@pTerminals", SqlDbType.NVarChar).Value = _terminals == null ? String.Empty : _terminals;
          _sql_cmd.Parameters.Add("@pByGender", SqlDbType.Int).Value = this.Gender;
          _sql_cmd.Parameters.Add("@pByDateOfBirth", SqlDbType.Int).Value = this.DateOfBirthFilter;
          _sql_cmd.Parameters.Add("@pByLevel", SqlDbType.Int).Value = this.Level;
          // On insert, LastUpdate is stamped with the current time.
          this.LastUpdate = WGDB.Now;
          _sql_cmd.Parameters.Add("@pLastUpdate", SqlDbType.DateTime).Value = this.LastUpdate;
          _sql_cmd.Parameters.Add("@pVIP", SqlDbType.Int).Value = this.Vip;
          _sql_cmd.Parameters.Add("@pNotificationMessage", SqlDbType.NVarChar).Value = this.NotificationMessage;
          _sql_cmd.Parameters.Add("@pNotificationMessageDuration", SqlDbType.Int).Value = this.NotificationMessageDuration;
          _sql_cmd.Parameters.Add("@pWinnerNotifyEnabled", SqlDbType.Bit).Value = this.WinnerNotifyEnabled;
          _sql_cmd.Parameters.Add("@pWinnerMessageLine1", SqlDbType.NVarChar).Value = this.WinnerMessageLine1;
          _sql_cmd.Parameters.Add("@pWinnerMessageDuration", SqlDbType.Int).Value = this.WinnerMessageDuration;
          _sql_cmd.Parameters.Add("@pWinnerMessageLine2", SqlDbType.NVarChar).Value = this.WinnerMessageLine2;

          _out_param = _sql_cmd.Parameters.Add("@pHotSeatId", SqlDbType.BigInt);
          _out_param.Direction = ParameterDirection.Output;

          // ExecuteNonQuery counts only the INSERT's rows, so 1 means the row was written; any
          // other count falls through to false.
          if (_sql_cmd.ExecuteNonQuery() == 1)
          {

            // The output parameter holds SCOPE_IDENTITY, the identity generated by this insert in
            // this scope.
            this.Id = (Int64)_out_param.Value;

            // Launch parameters rethrow on error, which stops execution here before the flags are
            // saved.
            this.SaveHotSeatLaunchParameters(Id, SqlTrx);

            return SaveHotSeatFlags(this.Id, SqlTrx);
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("Hotseat.DB_Insert -> Hotseat: {0}", this.Name));
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Overwrites the main row for this.Id, then replaces its launch parameters and flags in the
    /// caller's transaction. If no row has that Id, the update count is 0, and the method logs the
    /// id and name and returns false. An exception logs them twice: once in the catch and once
    /// after it.
    /// </summary>
    internal override Boolean DB_Update(SqlTransaction SqlTrx)
    {
      StringBuilder _str_bld;
      String _terminals;

      //Terminals
      _terminals = this.Terminals.ToXml();

      try
      {
        _str_bld = new StringBuilder();

        _str_bld.AppendLine("UPDATE   HOT_SEATS                                                                 ");
        _str_bld.AppendLine("   SET   HS_NAME = @pName                                                          ");
        _str_bld.AppendLine("       , HS_ENABLED = @pEnabled                                                    ");
        _str_bld.AppendLine("       , HS_START_DATE = @pDateStart                                               ");
        _str_bld.AppendLine("       , HS_END_DATE = @pDateFinish                                                ");
        _str_bld.AppendLine("       , HS_ISO_CODE = @pIsoCode                                                   ");
        _str_bld.AppendLine("       , HS_BY_GENDER = @pByGender                                                 ");
        _str_bld.AppendLine("       , HS_BY_DATE_OF_BIRTH = @pByDateOfBirth                                     ");
        _str_bld.AppendLine("       , HS_BY_LEVEL = @pByLevel                                                   ");
        _str_bld.AppendLine("       , HS_LAST_UPDATE = @pLastUpdate                                             ");
        _str_bld.AppendLine("       , HS_VIP = @pVip                                                            ");
        _str_bld.AppendLine("       , HS_TERMINALS = @pTerminals                                                ");
        _str_bld.AppendLine("       , HS_DISPLAYS_NOTIFICATION_MESSAGE = @pNotificationMessage                  ");
        _str_bld.AppendLine("       , HS_DISPLAYS_NOTIFICATION_MESSAGE_DURATION = @pNotificationMessageDuration ");
        _str_bld.AppendLine("       , HS_DISPLAYS_WINNER_NOTIFY_ENABLED = @pWinnerNotifyEnabled                 ");
        _str_bld.AppendLine("       , HS_DISPLAYS_WINNER_MESSAGE_LINE1 = @pWinnerMessageLine1                   ");
        _str_bld.AppendLine("       , HS_DISPLAYS_WINNER_MESSAGE_DURATION = @pWinnerMessageDuration             ");
        _str_bld.AppendLine("       , HS_DISPLAYS_WINNER_MESSAGE_LINE2 = @pWinnerMessageLine2                   ");
        _str_bld.AppendLine(" WHERE   HS_ID = @pHotSeatId                                                       ");
        _str_bld.AppendLine("");

        using (SqlCommand _sql_cmd = new SqlCommand(_str_bld.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pName", SqlDbType.NVarChar).Value = this.Name;
          _sql_cmd.Parameters.Add("@pEnabled", SqlDbType.Bit).Value = this.Enabled;
          _sql_cmd.Parameters.Add("@pDateStart", SqlDbType.DateTime).Value = this.StartDate;
          _sql_cmd.Parameters.Add("@pDateFinish", SqlDbType.DateTime).Value = this.EndDate;
          _sql_cmd.Parameters.Add("@pIsoCode", SqlDbType.NVarChar).Value = this.IsoCode;
          _sql_cmd.Parameters.Add("@pByGender", SqlDbType.Int).Value = this.Gender;
          _sql_cmd.Parameters.Add("@pByDateOfBirth", SqlDbType.Int).Value = this.DateOfBirthFilter;
          _sql_cmd.Parameters.Add("@pByLevel", SqlDbType.Int).Value = this.Level;
          // Writes back LastModified, the value read at load (WGDB.MinDate for a new object),
          // rather than the current time used by DB_Insert.
          this.LastUpdate = this.LastModified;
          _sql_cmd.Parameters.Add("@pLastUpdate", SqlDbType.DateTime).Value = this.LastUpdate;
          _sql_cmd.Parameters.Add("@pVip", SqlDbType.Int).Value = this.Vip;

          _sql_cmd.Parameters.Add("@pHotSeatId", SqlDbType.BigInt).Value = this.Id;
          _sql_cmd.Parameters.Add("@pTerminals", SqlDbType.Xml).Value = _terminals == null ? String.Empty : _terminals;
          _sql_cmd.Parameters.Add("@pNotificationMessage", SqlDbType.NVarChar).Value = this.NotificationMessage;
          _sql_cmd.Parameters.Add("@pNotificationMessageDuration", SqlDbType.Int).Value = this.NotificationMessageDuration;
          _sql_cmd.Parameters.Add("@pWinnerNotifyEnabled", SqlDbType.Bit).Value = this.WinnerNotifyEnabled;
          _sql_cmd.Parameters.Add("@pWinnerMessageLine1", SqlDbType.NVarChar).Value = this.WinnerMessageLine1;
          _sql_cmd.Parameters.Add("@pWinnerMessageDuration", SqlDbType.Int).Value = this.WinnerMessageDuration;
          _sql_cmd.Parameters.Add("@pWinnerMessageLine2", SqlDbType.NVarChar).Value = this.WinnerMessageLine2;

          // Exactly one updated row is required before the dependent tables are rewritten.
          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            this.SaveHotSeatLaunchParameters(this.Id, SqlTrx);

            return SaveHotSeatFlags(this.Id, SqlTrx);
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("Hotseat.DB_Update -> Hotseat ID: {0}", this.Id));
        Log.Error(String.Format("Hotseat.DB_Update -> Hotseat: {0}", this.Name));
        Log.Exception(_ex);
      }

      Log.Error(String.Format("Hotseat.DB_Update -> Hotseat ID: {0}", this.Id));
      Log.Error(String.Format("Hotseat.DB_Update -> Hotseat: {0}", this.Name));
      return false;
    }


    #endregion

    # region Private

    /// <summary>
    /// Both tables get string columns with flag id as the primary key, so each flag appears at most
    /// once per table. SaveHotSeatFlags clones this schema.
    /// </summary>
    private void InitFlags()
    {
      FlagsAwarded = new DataTable();
      FlagsAwarded.Columns.Add(new DataColumn("HSF_FLAG_ID"));
      FlagsAwarded.Columns.Add(new DataColumn("HSF_FLAG_COUNT"));
      FlagsAwarded.PrimaryKey = new DataColumn[] { FlagsAwarded.Columns["HSF_FLAG_ID"] };

      FlagsRequired = new DataTable();
      FlagsRequired.Columns.Add("HSF_FLAG_ID");
      FlagsRequired.Columns.Add("HSF_FLAG_COUNT");
      FlagsRequired.PrimaryKey = new DataColumn[] { FlagsRequired.Columns["HSF_FLAG_ID"] };
    }

    /// <summary>
    /// Copies each winning session into a HotSeatParticipant. The Id comes from
    /// HotSeatParticipantId, which SaveParticipants stored on the sessions, so the winning sessions
    /// must carry those ids for the winners to point at the saved participant rows.
    /// </summary>
    private void MapWinningPlaySessionsToWinners(List<InfoPlaySession> WinningPlaySessions, ref List<HotSeatParticipant> _HotSeatWinners)
    {
      // Assign the list of play session as the participants of the execution
      foreach (InfoPlaySession s in WinningPlaySessions)
      {
        HotSeatParticipant _hotseat_participant;
        _hotseat_participant = new HotSeatParticipant();
        // Id links the winner to the participant row saved for the same session.
        _hotseat_participant.Id = s.HotSeatParticipantId;

        _hotseat_participant.HotSeatId = this.Id;
        // ExecutionDate is read from WGDB.Now separately for each winner.
        _hotseat_participant.ExecutionDate = WGDB.Now;
        _hotseat_participant.AccountId = s.AccountId;
        _hotseat_participant.TerminalId = s.TerminalId;
        _hotseat_participant.PlaySessionId = -1;

        _hotseat_participant.AccountHolder = s.AccountHolder;
        _hotseat_participant.TerminalName = s.TerminalName;
        _hotseat_participant.PlaySessionId = s.PlaySessionId;

        _HotSeatWinners.Add(_hotseat_participant);
      }
    }

    /// <summary>
    /// Saves each winner in list order. An exception from one Save stops the rest and propagates
    /// through ExecuteHotSeat to its caller.
    /// </summary>
    private void AssignWinners(List<HotSeatParticipant> Winners)
    {
      foreach (HotSeatParticipant h in Winners)
      {
        // Save the HotSeatWinners record
        h.Save();
      }
    }

    /// <summary>
    /// Saves one participant per play session and writes its new id back onto that session object,
    /// which MapWinningPlaySessionsToWinners later reads. Only the elements change; the list itself
    /// is not modified.
    /// </summary>
    private void SaveParticipants(HotSeatExecution HotSeatExecution, ref List<InfoPlaySession> PlaySessions)
    {
      foreach (InfoPlaySession _play_session in PlaySessions)
      {
        HotSeatParticipant _prizeDrawParticipant;

        _prizeDrawParticipant = new HotSeatParticipant(HotSeatExecution, _play_session);
        _prizeDrawParticipant.Save();

        _play_session.HotSeatParticipantId = _prizeDrawParticipant.Id;

        _prizeDrawParticipant = null;
      }
    }

    # endregion

    /// <summary>
    /// Only the include and exclude intervals show the AgeFrom to AgeTo range, passed as the two
    /// format arguments; any other AgeFilter is described as all.
    /// </summary>
    private String GetAgeDescription()
    {
      String _age_description = String.Empty;

      switch (this.AgeFilter)
      {
        case (Int32)Legacy.ENUM_BIRTHDAY_FILTER.INCLUDE_INTERVAL:
          _age_description = String.Format(Resource.String("STR_FRM_PLAYER_TRACKING_INCLUDE"), this.AgeFrom, this.AgeTo);
          break;

        case (Int32)Legacy.ENUM_BIRTHDAY_FILTER.EXCLUDE_INTERVAL:
          _age_description = String.Format(Resource.String("STR_FRM_PLAYER_TRACKING_EXCLUDE"), this.AgeFrom, this.AgeTo);
          break;

        default:
          _age_description = Resource.String("STR_GROUPS_ALL");
          break;
      }
      return _age_description;
    }

    /// <summary>
    /// A Gender that matches none of the three cases gives an empty string.
    /// </summary>
    private String GetGenderDescription()
    {
      String _gender_description = String.Empty;

      switch (this.Gender)
      {
        case Bralavia.Constants.Legacy.GENDER.ALL:
          _gender_description = Resource.String("STR_FRM_PLAYER_TRACKING_BOTH");
          break;

        case Bralavia.Constants.Legacy.GENDER.FEMALE:
          _gender_description = Resource.String("STR_FRM_PLAYER_TRACKING_CB_GENDER_FEMALE");
          break;

        case Bralavia.Constants.Legacy.GENDER.MALE:
          _gender_description = Resource.String("STR_FRM_PLAYER_TRACKING_CB_GENDER_MALE");
          break;

      }

      return _gender_description;
    }

    /// <summary>
    /// Lists level names from lowest to highest, since LevelList is stored highest first, and
    /// always appends the VIP description. For example, levels 2 and 0 give the level-0 name, then
    /// the level-2 name, then the VIP text. An empty list is described as all levels.
    /// </summary>
    private String GetLevelDescription()
    {
      String _level_description = String.Empty;

      if (this.LevelList.Count == 0)
      {
        _level_description = Resource.String("STR_GROUPS_ALL");
      }

      // Walks backwards, so the first name taken is the last element (the lowest level), and the
      // rest are appended after commas.
      for (int i = this.LevelList.Count - 1; i >= 0; i--)
      {

        if (i == this.LevelList.Count - 1)
        {
          _level_description = this.LevelList[i].Name;
        }
        else
        {
          _level_description += string.Format(", {0}", this.LevelList[i].Name);
        }
      }

      // Appended even when the list is empty, giving the all-levels text followed by the VIP text.
      _level_description = String.Format("{0}, {1}", _level_description, GetVipDescription());

      return _level_description;
    }

    /// <summary>
    /// A VIP type outside the three cases gives an empty string.
    /// </summary>
    private String GetVipDescription()
    {
      String _vip_description = String.Empty;

      switch (this.Vip)
      {
        case Common.Jackpot.PrizeAwards.AwardCustomerVipType.All:

          _vip_description = String.Format("{0}: {1}", Resource.String("STR_VIP_VIP"), Resource.String("STR_VIP_ANY"));

          break;

        case Common.Jackpot.PrizeAwards.AwardCustomerVipType.Vip:
          _vip_description = String.Format("{0}: {1}", Resource.String("STR_VIP_VIP"), Resource.String("STR_VIP_ONLY"));
          break;

        case Common.Jackpot.PrizeAwards.AwardCustomerVipType.NoVip:
          _vip_description = String.Format("{0}: {1}", Resource.String("STR_VIP_VIP"), Resource.String("STR_VIP_NO"));
          break;
      }

      return _vip_description;
    }

    /// <summary>
    /// Returns the ids of terminals that match fixed type, server and status conditions. The DB_TRX
    /// is used only for reading and is not committed. On any error, the exception is logged and an
    /// empty table is returned.
    /// </summary>
    private DataTable GetAllTerminals()
    {
      StringBuilder _sb;
      DataTable _dt_all_terminals;

      _dt_all_terminals = new DataTable();
      try
      {
        _sb = new StringBuilder();

        _sb.Append("SELECT      [TE_TERMINAL_ID] AS ID                    ");
        _sb.Append("  FROM      [DBO].[TERMINALS_LAST_CHANGED]            ");
        _sb.Append(" INNER JOIN TERMINALS ON TE_MASTER_ID = TLC_MASTER_ID ");
        _sb.Append(" WHERE TE_TYPE = 1                                    ");
        _sb.Append("   AND ISNULL(TE_SERVER_ID, 0) =  0                   ");
        _sb.Append("   AND TE_STATUS  IN (0, 1)                           ");
        _sb.Append("   AND TE_TERMINAL_TYPE IN ( 1, 3, 5, 106, 113, 108)  ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            // DataTable.Load consumes the whole reader, with the single column named ID.
            _dt_all_terminals.Load(_sql_cmd.ExecuteReader());
            // The connection is closed right after the load, before the transaction object is
            // disposed.
            _db_trx.SqlTransaction.Connection.Close();
          }

        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _dt_all_terminals;
    }

    /// <summary>
    /// Reads the tier level list and the number of defined levels from the loyalty program
    /// controller. On failure, the exception is logged and both properties keep their current
    /// values; with TierLevels null, the first level that GetLevelList tries to look up throws, so
    /// it returns no levels.
    /// </summary>
    private void LoadTierLevelsData()
    {
      try
      {
        ILoyaltyProgramLevelsController _controller = new LoyaltyProgramLevelsController(Log.GetLogger());

        var _bralaviaGeneralParams = _controller.LoyaltyProgramLevelsBusinessLogic.GetBralaviaGeneralParams();
        var _tierLevels = _controller.LoyaltyProgramLevelsBusinessLogic.GetInitialTierLevelList();

        // Both properties are assigned only after both reads have succeeded.
        this.TierLevels = _tierLevels;
        this.DefinedLevels = _bralaviaGeneralParams.DefinedLevels;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
    }

    # endregion
  }
}
