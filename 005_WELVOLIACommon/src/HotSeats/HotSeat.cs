/*
 * Represents a hot seat promotion and its draw. It moves the promotion between its HOT_SEATS row,
 * its HOT_SEATS_FLAGS rows and memory. Loading reads one row by id using fixed column ordinals,
 * maps it, and unpacks the packed birthday/age filter and level bitmask into separate properties.
 * It then reads the awarded and required flags through the same transaction. Saving inserts or
 * updates the row and then replaces all of its flag rows in one transaction, which InsertHotSeat
 * and UpdateHotSeat commit only when every step succeeds. ExecuteHotSeat records an execution,
 * stores every valid play session as a participant, draws one winner and saves it again as the
 * winner.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common.Jackpot;

namespace WELVOLIA.Common.HotSeats
{
  public class HotSeat : HotSeatBase
  {
    #region Constants

    /// <summary>
    /// Column ordinals into the reader produced by DB_GetHotSeatQuery_Select; each must equal its
    /// column's position in that select list, so adding or reordering a selected column means
    /// renumbering these.
    /// </summary>
    private const int DB_HS_ID = 0;
    private const int DB_HS_NAME = 1;
    private const int DB_HS_ENABLED = 2;
    private const int DB_HS_START_DATE = 3;
    private const int DB_HS_END_DATE = 4;
    private const int DB_HS_ISO_CODE = 5;
    private const int DB_HS_TERMINALS = 6;
    private const int DB_HS_BY_GENDER = 7;
    private const int DB_HS_BY_DATE_OF_BIRTH = 8;
    private const int DB_HS_BY_LEVEL = 9;
    private const int DB_HS_LAST_UPDATE = 10;
    private const int DB_HS_VIP = 11;
    private const int HS_DISPLAYS_NOTIFICATION_MESSAGE = 12;
    private const int HS_DISPLAYS_NOTIFICATION_MESSAGE_DURATION = 13;
    private const int HS_DISPLAYS_WINNER_NOTIFY_ENABLED = 14;
    private const int HS_DISPLAYS_WINNER_MESSAGE_LINE1 = 15;
    private const int HS_DISPLAYS_WINNER_MESSAGE_DURATION = 16;
    private const int HS_DISPLAYS_WINNER_MESSAGE_LINE2 = 17;

    #endregion

    #region Properties

    public string Name { get; set; }
    public Boolean Enabled { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public String IsoCode { get; set; }
    /// <summary>
    /// Terminal selection, read from and written to the HS_TERMINALS XML through FromXml and ToXml.
    /// </summary>
    public TerminalList Terminals { get; set; }
    public GENDER Gender { get; set; }
    /// <summary>
    /// Packed int stored in HS_BY_DATE_OF_BIRTH; SetAgeFilters unpacks it into BirthDayFilter,
    /// AgeFilter, AgeFrom and AgeTo, but only this packed value is written back on insert or
    /// update.
    /// </summary>
    public int DateOfBirthFilter { get; set; }
    public int BirthDayFilter { get; set; }
    public int AgeFilter { get; set; }
    public int AgeFrom { get; set; }
    public int AgeTo { get; set; }
    /// <summary>
    /// Bitmask stored in HS_BY_LEVEL: bit k set means level k qualifies, with bit 0 as the
    /// anonymous level; LevelList is derived from it on load, but only Level is saved.
    /// </summary>
    public int Level { get; set; }
    public DateTime LastModified { get; set; }
    /// <summary>
    /// Flag tables hold the flag id in column 0 and the count in column 1; SaveHotSeatFlags reads
    /// them by position, so that order must hold.
    /// </summary>
    public DataTable FlagsAwarded { get; set; }
    public DataTable FlagsRequired { get; set; }
    public PrizeAwards.AwardCustomerVipType Vip { get; set; }
    /// <summary>
    /// Levels decoded from Level, ordered from highest to lowest; FindLevels and
    /// GetLevelDescription read it.
    /// </summary>
    public List<HotSeatLevels> LevelList { get; set; }
    /// <summary>
    /// Terminal details resolved from the XML on load; assigned only when the terminal column is
    /// not null.
    /// </summary>
    public DataTable TerminalList { get; set; }
    public int AgeFromCheck { get; set; }
    public int AgeToCheck { get; set; }
    public string NotificationMessage { get; set; }
    public int NotificationMessageDuration { get; set; }
    public bool WinnerNotifyEnabled { get; set; }
    public string WinnerMessageLine1 { get; set; }
    public string WinnerMessageLine2 { get; set; }
    public int WinnerMessageDuration { get; set; }

    // 'Virtual' properties, not recorded in the DB.
    public string AgeDescription { get { return GetAgeDescription(); } }
    public string GenderDescription { get { return GetGenderDescription(); } }
    public string LevelDescription { get { return GetLevelDescription(); } }
    public string VipDescription { get { return GetVipDescription(); } }
    /// <summary>
    /// Terminal ids returned by GetAllTerminals; filled by the default constructor and again when a
    /// loaded hot seat has terminal data.
    /// </summary>
    public DataTable AllTerminals { get; set; }

    #endregion

    #region Constructors

    /// <summary>
    /// Builds an unsaved hot seat with a one-day window starting now, no filters and empty flag
    /// tables; it hits the database once through GetAllTerminals.
    /// </summary>
    public HotSeat()
    {
      Id = -1; // -1 -> new HotSeat
      Name = String.Empty;
      Enabled = false;
      StartDate = WGDB.Now;
      // With StartDate at 10:00 today, EndDate is 10:00 tomorrow, so ValidDate is true for that
      // one day.
      EndDate = StartDate.AddDays(1);
      IsoCode = String.Empty;
      Terminals = new TerminalList();
      Gender = GENDER.UNKNOWN;
      DateOfBirthFilter = 0;
      BirthDayFilter = 0;
      Vip = PrizeAwards.AwardCustomerVipType.All;
      Level = 0;
      LevelList = new List<HotSeatLevels>();
      LastModified = WGDB.MinDate;
      AgeFrom = 0;
      AgeTo = 0;
      AllTerminals = GetAllTerminals();
      NotificationMessage = String.Empty;
      NotificationMessageDuration = 0;
      WinnerNotifyEnabled = false;
      WinnerMessageLine1 = String.Empty;
      WinnerMessageLine2 = String.Empty;
      WinnerMessageDuration = 0;

      // Gives both flag tables their columns and key, so SaveHotSeatFlags can clone
      // FlagsRequired's schema even before any flag is added.
      InitFlags();
    }

    /// <summary>
    /// Gets the HotSeat from DB.
    /// </summary>
    /// <param name="HotSeatId">HotSeat identifier.</param>
    public HotSeat(Int64 HotSeatId)
    {
      // This constructor does not chain to the default one, so after a failed load any property
      // the load did not reach keeps its type default, including null for reference types; the
      // caller learns of the failure only from the log.
      if (!DB_GetHotSeatByID(HotSeatId))
      {
        Log.Error(String.Format("Error on load HotSeat. HotSeatId {0}", HotSeatId));
      }
    }

    #endregion

    #region Public functions

    /// <summary>
    /// Reloads every mapped field from the row whose id is Id, in a transaction of its own.
    /// </summary>
    public Boolean GetHotSeat()
    {
      return DB_GetHotSeatByID(Id);
    }

    /// <summary>
    /// Writes the row and replaces its flags in one transaction, committed only when both steps
    /// succeed.
    /// </summary>
    public Boolean UpdateHotSeat()
    {
      return DB_UpdateHotSeat();
    }

    /// <summary>
    /// Inserts a new row, stores the generated id in Id and writes the flags, all in one
    /// transaction committed only on full success.
    /// </summary>
    public Boolean InsertHotSeat()
    {
      return DB_InsertHotSeat();
    }

    public Boolean ValidDate()
    {
      DateTime _now;
      _now = WGDB.Now;

      // Both ends are inclusive: a window from 10:00 to 18:00 accepts a current time of exactly
      // 18:00 but not 18:00:01.
      if (_now >= StartDate && _now <= EndDate)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Replaces every HOT_SEATS_FLAGS row of the hot seat with the current awarded and required
    /// tables, inside the caller's transaction; returns true when all rows were written.
    /// </summary>
    public Boolean SaveHotSeatFlags(Int64 HotSeatId, SqlTransaction Trx)
    {
      DataTable _dt;
      StringBuilder _sb;

      // Clone copies only the schema (flag id and count); the added HSF_TYPE column and the
      // two-column key let one flag id appear once as awarded and once as required.
      _dt = FlagsRequired.Clone();
      _dt.Columns.Add(new DataColumn("HSF_TYPE", typeof(HOT_SEAT_FLAG_TYPE)));
      _dt.PrimaryKey = new DataColumn[2] { _dt.Columns["HSF_FLAG_ID"], _dt.Columns["HSF_TYPE"] };

      // Rows.Add runs before the try, so a flag id repeated within one type raises a constraint
      // exception straight to the caller instead of returning false.
      foreach (DataRow _dr in FlagsAwarded.Rows)
      {
        _dt.Rows.Add(_dr[0], _dr[1], HOT_SEAT_FLAG_TYPE.AWARDED);
      }

      foreach (DataRow _dr in FlagsRequired.Rows)
      {
        _dt.Rows.Add(_dr[0], _dr[1], HOT_SEAT_FLAG_TYPE.REQUIRED);
      }

      try
      {
        _sb = new StringBuilder();

        // Deleting all existing rows first makes the save a full replace, so flags removed in
        // memory also vanish from the table.
        _sb.AppendLine("DELETE FROM   HOT_SEATS_FLAGS                ");
        _sb.AppendLine("      WHERE   HSF_HOT_SEAT_ID = @pHotSeatId");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pHotSeatId", SqlDbType.Int).Value = HotSeatId;
          _cmd.ExecuteNonQuery();
        }

        // With no flags in memory, the delete alone is the whole result.
        if (_dt.Rows.Count == 0)
        {
          return true;
        }

        _sb = new StringBuilder();

        _sb.AppendLine("INSERT INTO   HOT_SEATS_FLAGS                ");
        _sb.AppendLine("            ( HSF_HOT_SEAT_ID                ");
        _sb.AppendLine("            , HSF_TYPE                       ");
        _sb.AppendLine("            , HSF_FLAG_ID                    ");
        _sb.AppendLine("            , HSF_FLAG_COUNT                 ");
        _sb.AppendLine("            )                                ");
        _sb.AppendLine("     VALUES ( @pHotSeatId                    ");
        _sb.AppendLine("          , @pHotSeatType                    ");
        _sb.AppendLine("          , @pFlagId                         ");
        _sb.AppendLine("          , @pFlagCount                      ");
        _sb.AppendLine("          )                                  ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pHotSeatId", SqlDbType.Int).Value = HotSeatId;
          // SourceColumn binds these parameters per row, so the adapter runs the insert once for
          // each added row, using that row's type, id and count.
          _cmd.Parameters.Add("@pHotSeatType", SqlDbType.BigInt).SourceColumn = "HSF_TYPE";
          _cmd.Parameters.Add("@pFlagId", SqlDbType.BigInt).SourceColumn = "HSF_FLAG_ID";
          _cmd.Parameters.Add("@pFlagCount", SqlDbType.Int).SourceColumn = "HSF_FLAG_COUNT";
          _cmd.UpdatedRowSource = UpdateRowSource.OutputParameters;

          using (SqlDataAdapter _adapter = new SqlDataAdapter())
          {
            _adapter.InsertCommand = _cmd;

            // Every row in _dt is in the Added state, so Update issues one insert per row and
            // returns the affected count; anything other than one per row yields false.
            if (_adapter.Update(_dt) == _dt.Rows.Count)
            {
              return true;
            }
          } // SqlDataAdapter
        } // SqlCommand
      }
      catch (Exception _ex)
      {
        // The failure is logged by message only; the delete already ran inside Trx, and the
        // wrappers then skip the commit because false comes back.
        Log.Error(_ex.Message);
      }

      return false;
    }

    /// <summary>
    /// True when any decoded level in LevelList equals AccountLevel; an empty LevelList never
    /// matches.
    /// </summary>
    public Boolean FindLevels(int AccountLevel)
    {
      if (LevelList.Find(a => AccountLevel == a.HSLevel) != null) // Level match
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Packs four filter values into one int, one byte each: age-filter mode, age from, age to and
    /// birthday mode. BitConverter follows machine byte order, so on a little-endian machine bytes
    /// 1, 18, 65, 2 give 0x02411201, which is 37818881. Values above 255 keep only their low byte
    /// in an unchecked context.
    /// </summary>
    public static int EncodeBirthdayFilter(ENUM_BIRTHDAY_FILTER BirthdayFilter, ENUM_BIRTHDAY_FILTER BirthdayFilterByAge, int AgeFrom, int AgeTo)
    {
      byte[] _bytes;
      int _result;

      _bytes = new byte[4];
      _bytes[0] = (byte)BirthdayFilterByAge;
      _bytes[1] = (byte)AgeFrom;
      _bytes[2] = (byte)AgeTo;
      _bytes[3] = (byte)BirthdayFilter;

      _result = BitConverter.ToInt32(_bytes, 0);

      return _result;
    }

    /// <summary>
    /// Reverses EncodeBirthdayFilter. A value with one decimal digit is taken as a plain birthday
    /// mode with no age filter and zero ages; anything longer is split back into its four bytes.
    /// </summary>
    public static void DecodeBirthdayFilter(int SQL_Birthday_Filter, out ENUM_BIRTHDAY_FILTER Age_Filter, out ENUM_BIRTHDAY_FILTER Birthday_Filter, out int Age_From, out int Age_To)
    {
      byte[] BFBytes;
      int _aux;

      Age_To = 0;
      Age_From = 0;
      Age_Filter = ENUM_BIRTHDAY_FILTER.NOT_SET;
      Birthday_Filter = (ENUM_BIRTHDAY_FILTER)SQL_Birthday_Filter;

      // The decimal length separates plain values from packed ones: 7 stays birthday mode 7, while
      // 37818881 takes the byte path.
      if (SQL_Birthday_Filter.ToString().Length > 1)
      {
        BFBytes = BitConverter.GetBytes(SQL_Birthday_Filter);
        // Index Length - Length is byte 0, Length - 1 is byte 3, Length - 3 is byte 1 and Length -
        // 2 is byte 2, mirroring the encoder; 37818881 decodes to age mode 1, birthday mode 2,
        // ages 18 to 65. Parsing a byte's own digits always succeeds.
        int.TryParse(BFBytes[BFBytes.Length - BFBytes.Length].ToString(), out _aux);
        Age_Filter = (ENUM_BIRTHDAY_FILTER)_aux;

        int.TryParse(BFBytes[BFBytes.Length - 1].ToString(), out _aux);
        Birthday_Filter = (ENUM_BIRTHDAY_FILTER)_aux;

        int.TryParse(BFBytes[BFBytes.Length - 3].ToString(), out Age_From);
        int.TryParse(BFBytes[BFBytes.Length - 2].ToString(), out Age_To);
      }
    }

    /// <summary>
    /// Returns number in binary, left-padded to five digits: 10 gives "01010", while 0 and
    /// negatives give "00000". Values of 32 or more give longer strings, since PadLeft never
    /// truncates.
    /// </summary>
    public string ConvertLevel(int number)
    {
      string _result;
      _result = string.Empty;

      while (number > 0)
      {
        _result = (number & 1) + _result;  //Append the least significant digit
        number >>= 1;   //Remove the bit we just read
      }

      _result = _result.PadLeft(5, '0');

      return _result;
    }

    /// <summary>
    /// Turns the mask from ConvertLevel into level entries: character index i stands for level 4 -
    /// i, so "01010" yields levels 3 and 1, in that order.
    /// </summary>
    public List<HotSeatLevels> GetLevelList(string Levels)
    {
      List<HotSeatLevels> _level_list;

      _level_list = new List<HotSeatLevels>();

      for (int _idx = 0; _idx < Levels.Length; _idx++)
      {
        if (Levels[_idx] == '1')
        {
          HotSeatLevels _level = new HotSeatLevels();
          _level.HSLevel = 4 - _idx;

          // Level 0 takes a localized anonymous-account name; other levels read their name from
          // the PlayerTracking general parameter Level0N.Name, for example Level03.Name.
          if (_level.HSLevel == 0)
          {
            _level.Name = Resource.String("STR_UC_CARD_ANONYMOUS_ACCOUNT");
          }
          else
          {
            _level.Name = GeneralParam.GetString("PlayerTracking", String.Format("Level0{0}.Name", _level.HSLevel));
          }

          _level_list.Add(_level);
        }
      }

      return _level_list;
    }

    /// <summary>
    /// Runs one draw. The execution is saved first, so HotSeatExecutionId is set even when the draw
    /// fails. It returns false with an empty list when GetValidPlaySessions or GetWinners returns
    /// false.
    /// </summary>
    public bool ExecuteHotSeat(out List<HotSeatParticipant> WinnersList, out Int64 HotSeatExecutionId)
    {
      int _num_winners;
      List<HotSeatParticipant> _hot_seat_winners;
      List<InfoPlaySession> _valid_play_sessions;
      List<InfoPlaySession> _winning_play_sessions;
      HotSeatExecution _hot_seat_execution;

      // One winner is requested per execution.
      _num_winners = 1;
      _hot_seat_winners = new List<HotSeatParticipant>();
      _valid_play_sessions = new List<InfoPlaySession>();
      _winning_play_sessions = new List<InfoPlaySession>();
      _hot_seat_execution = new HotSeatExecution(this);
      _hot_seat_execution.Save();
      HotSeatExecutionId = _hot_seat_execution.Id;

      if (!HotSeatBusinessLogic.GetValidPlaySessions(this, out _valid_play_sessions))
      {
        WinnersList = _hot_seat_winners;

        return false;
      }

      // Must run before the winner mapping: it writes each session's participant id back into the
      // session objects. MapWinningPlaySessionsToWinners then copies that id, so each winner
      // carries the id of its stored participant.
      SaveParticipants(_hot_seat_execution, ref _valid_play_sessions);

      if (!WELVOLIA.Common.Jackpot.PrizeAwards.GetWinners(_valid_play_sessions, _num_winners, out _winning_play_sessions))
      {
        WinnersList = _hot_seat_winners;
        return false;
      }

      MapWinningPlaySessionsToWinners(_winning_play_sessions, ref _hot_seat_winners);

      WinnersList = _hot_seat_winners;

      // Saves each winner after the list has been handed to the out parameter.
      AssignWinners(WinnersList);

      return true;
    }

    /// <summary>
    /// Unpacks DateOfBirthFilter into BirthDayFilter, AgeFilter, AgeFrom and AgeTo; the mapper
    /// calls it after each load.
    /// </summary>
    public void SetAgeFilters()
    {
      int _age_from;
      int _age_to;
      ENUM_BIRTHDAY_FILTER _age_filter;
      ENUM_BIRTHDAY_FILTER _birthday_filter;

      _age_filter = ENUM_BIRTHDAY_FILTER.NOT_SET;
      _birthday_filter = ENUM_BIRTHDAY_FILTER.NOT_SET;

      // The length test passes for every int, so the decode runs on each call and overwrites all
      // four properties. A single-digit DateOfBirthFilter resets the ages to 0 and AgeFilter to
      // NOT_SET.
      if (DateOfBirthFilter.ToString().Length > 0)
      {
        DecodeBirthdayFilter(DateOfBirthFilter, out _age_filter, out _birthday_filter, out _age_from, out _age_to);

        BirthDayFilter = (int)_birthday_filter;
        AgeFilter = (int)_age_filter;
        AgeFrom = _age_from;
        AgeTo = _age_to;
      }
    }
    #endregion

    #region Private functions

    /// <summary>
    /// Gets HotSeat
    /// </summary>
    /// <param name="HotSeatId"></param>
    /// <returns></returns>
    private bool DB_GetHotSeatByID(Int64 HotSeatId)
    {
      // The transaction here only carries reads and is disposed without a commit.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return DB_GetHotSeatByID(HotSeatId, _db_trx.SqlTransaction);
      }
    }

    /// <summary>
    /// Loads the HotSeat and its flags from DB
    /// </summary>
    /// <param name="HotSeatId"></param>
    /// <param name="SqlTrx"></param>
    /// <returns>true if the HotSeat was loaded, false otherwise</returns>
    private bool DB_GetHotSeatByID(Int64 HotSeatId, SqlTransaction SqlTrx)
    {
      try
      {
        // BY_ID appends WHERE HS_ID = @pHotSeatId, and only the first row returned is mapped.
        using (SqlCommand _cmd = new SqlCommand(DB_GetHotSeatQuery_Select(HOTSEAT_FILTER_TYPE.BY_ID), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pHotSeatId", SqlDbType.Int).Value = HotSeatId;

          // The reader is closed on leaving this block, before DB_GetHotSeatFlags runs another
          // command on the same connection; a plain SqlConnection allows only one open reader at a
          // time.
          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            if (_reader.Read())
            {
              if (!this.DB_HotSeatDataMapper(_reader))
              {
                return false;
              }
            }
            else
            {
              // No row for the id counts as a failed load.
              return false;
            }
          }

          // Flags are queried with Id, which the mapper has just set from the row.
          return DB_GetHotSeatFlags(SqlTrx);
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    private string DB_GetHotSeatQuery_Select(HOTSEAT_FILTER_TYPE Filter)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();

      // The column order here defines the DB_HS_* ordinals used by the mapper. ISNULL turns nulls
      // into empty strings or zeros, so most IsDBNull checks in the mapper see non-null values.
      _sb.AppendLine("    SELECT   HS_ID                                                                                          ");
      _sb.AppendLine("           , HS_NAME                                                                                        ");
      _sb.AppendLine("           , HS_ENABLED                                                                                     ");
      _sb.AppendLine("           , HS_START_DATE                                                                                  ");
      _sb.AppendLine("           , HS_END_DATE                                                                                    ");
      _sb.AppendLine("           , HS_ISO_CODE                                                                                    ");
      _sb.AppendLine("           , ISNULL(HS_TERMINALS, '') HS_TERMINAL                                                           ");
      _sb.AppendLine("           , ISNULL(HS_BY_GENDER, 0) HS_BY_GENDER                                                           ");
      _sb.AppendLine("           , ISNULL(HS_BY_DATE_OF_BIRTH, 0) HS_BY_DATE_OF_BIRTH                                             ");
      _sb.AppendLine("           , ISNULL(HS_BY_LEVEL, 0) HS_BY_LEVEL                                                             ");
      _sb.AppendLine("           , HS_LAST_UPDATE                                                                                 ");
      _sb.AppendLine("           , ISNULL(HS_VIP, 0) HS_VIP                                                                       ");
      _sb.AppendLine("           , ISNULL(HS_DISPLAYS_NOTIFICATION_MESSAGE, '') HS_DISPLAYS_NOTIFICATION_MESSAGE                  ");
      _sb.AppendLine("           , ISNULL(HS_DISPLAYS_NOTIFICATION_MESSAGE_DURATION, 0) HS_DISPLAYS_NOTIFICATION_MESSAGE_DURATION ");
      _sb.AppendLine("           , ISNULL(HS_DISPLAYS_WINNER_NOTIFY_ENABLED, 0) HS_DISPLAYS_WINNER_NOTIFY_ENABLED                 ");
      _sb.AppendLine("           , ISNULL(HS_DISPLAYS_WINNER_MESSAGE_LINE1, '') HS_DISPLAYS_WINNER_MESSAGE_LINE1                  ");
      _sb.AppendLine("           , ISNULL(HS_DISPLAYS_WINNER_MESSAGE_DURATION, 0) HS_DISPLAYS_WINNER_MESSAGE_DURATION             ");
      _sb.AppendLine("           , ISNULL(HS_DISPLAYS_WINNER_MESSAGE_LINE2, '') HS_DISPLAYS_WINNER_MESSAGE_LINE2                  ");
      _sb.AppendLine("      FROM   HOT_SEATS                                                                                      ");
      _sb.AppendLine(this.DB_GetHotSeatFilterSQL(Filter));

      return _sb.ToString();
    }

    /// <summary>
    /// Only BY_ID adds a condition; ALL, ENABLED and any other value return an empty string, so the
    /// select covers every hot seat row.
    /// </summary>
    private string DB_GetHotSeatFilterSQL(HOTSEAT_FILTER_TYPE Filter)
    {
      switch (Filter)
      {
        case HOTSEAT_FILTER_TYPE.BY_ID:
          return "   WHERE HS_ID = @pHotSeatId";

        default:
        case HOTSEAT_FILTER_TYPE.ALL:
        case HOTSEAT_FILTER_TYPE.ENABLED:
          break;
      }

      return String.Empty;
    }

    /// <summary>
    /// Gets the HotSeat from de DB as an HotSeat object
    /// </summary>
    /// <param name="SqlReader">DataReader containing HotSeat data.</param>
    /// <returns>True if data mapper is successful, otherwise it returns false.</returns>
    private bool DB_HotSeatDataMapper(SqlDataReader SqlReader)
    {
      // Maps the current reader row into this instance.
      return DB_HotSeatDataMapper(this, SqlReader);
    }

    /// <summary>
    /// Copies one reader row into HotSeat and derives LevelList, the terminal tables and the age
    /// filters. Returns false when the terminal list cannot be resolved or any read throws.
    /// </summary>
    private bool DB_HotSeatDataMapper(HotSeat HotSeat, SqlDataReader SqlReader)
    {
      DataTable _dt_hot_seat_terminals;

      try
      {
        HotSeat.Id = SqlReader.GetInt64((int)DB_HS_ID);
        HotSeat.Name = SqlReader.GetString((int)DB_HS_NAME);
        HotSeat.Enabled = SqlReader.GetBoolean((int)DB_HS_ENABLED);
        HotSeat.StartDate = SqlReader.GetDateTime((int)DB_HS_START_DATE);
        HotSeat.EndDate = SqlReader.GetDateTime((int)DB_HS_END_DATE);
        HotSeat.IsoCode = SqlReader.GetString((int)DB_HS_ISO_CODE);

        // A null gender or VIP value maps to enum value 0.
        HotSeat.Gender = SqlReader.IsDBNull((int)DB_HS_BY_GENDER) ? 0 : (GENDER)SqlReader.GetInt32((int)DB_HS_BY_GENDER);
        HotSeat.DateOfBirthFilter = SqlReader.GetInt32((int)DB_HS_BY_DATE_OF_BIRTH);
        HotSeat.Vip = SqlReader.IsDBNull(DB_HS_VIP) ? 0 : (PrizeAwards.AwardCustomerVipType)SqlReader.GetInt32((int)DB_HS_VIP);

        HotSeat.Level = SqlReader.GetInt32((int)DB_HS_BY_LEVEL);
        // Level is expanded to a five-digit binary string and then to level entries, for example
        // 10 becomes "01010" and then levels 3 and 1.
        HotSeat.LevelList = this.GetLevelList(this.ConvertLevel(HotSeat.Level));
        HotSeat.NotificationMessage = SqlReader.IsDBNull(HS_DISPLAYS_NOTIFICATION_MESSAGE) ? String.Empty : SqlReader.GetString((int)HS_DISPLAYS_NOTIFICATION_MESSAGE);
        HotSeat.NotificationMessageDuration = SqlReader.IsDBNull(HS_DISPLAYS_NOTIFICATION_MESSAGE_DURATION) ? 0 : SqlReader.GetInt32((int)HS_DISPLAYS_NOTIFICATION_MESSAGE_DURATION);
        HotSeat.WinnerNotifyEnabled = SqlReader.IsDBNull(HS_DISPLAYS_WINNER_NOTIFY_ENABLED) ? false : SqlReader.GetBoolean((int)HS_DISPLAYS_WINNER_NOTIFY_ENABLED);
        HotSeat.WinnerMessageLine1 = SqlReader.IsDBNull(HS_DISPLAYS_WINNER_MESSAGE_LINE1) ? String.Empty : SqlReader.GetString((int)HS_DISPLAYS_WINNER_MESSAGE_LINE1);
        HotSeat.WinnerMessageDuration = SqlReader.IsDBNull(HS_DISPLAYS_WINNER_MESSAGE_DURATION) ? 0 : SqlReader.GetInt32((int)HS_DISPLAYS_WINNER_MESSAGE_DURATION);
        HotSeat.WinnerMessageLine2 = SqlReader.IsDBNull(HS_DISPLAYS_WINNER_MESSAGE_LINE2) ? String.Empty : SqlReader.GetString((int)HS_DISPLAYS_WINNER_MESSAGE_LINE2);
        HotSeat.LastModified = SqlReader.IsDBNull(DB_HS_LAST_UPDATE) ? WGDB.MinDate : SqlReader.GetDateTime((int)DB_HS_LAST_UPDATE);

        // Because the select wraps HS_TERMINALS in ISNULL, a stored null arrives as an empty
        // string and takes the second branch; TerminalList and AllTerminals are assigned only
        // there.
        if (SqlReader.IsDBNull((int)DB_HS_TERMINALS))
        {
          HotSeat.Terminals = new TerminalList();
        }
        else
        {
          HotSeat.Terminals = new TerminalList();
          HotSeat.Terminals.FromXml(SqlReader.GetString((int)DB_HS_TERMINALS));
          HotSeat.TerminalList = new DataTable();

          // Resolves the XML into a table of terminals; on failure the load reports false after
          // Terminals has already been replaced.
          if (!GroupsService.GetCompleteTerminalListFromXml(SqlReader.GetString((int)DB_HS_TERMINALS), HotSeat.Terminals, out _dt_hot_seat_terminals))
          {
            return false;
          }

          HotSeat.TerminalList = _dt_hot_seat_terminals;
          HotSeat.AllTerminals = GetAllTerminals();
        }

        // Must come after the DateOfBirthFilter assignment, since it decodes that value.
        HotSeat.SetAgeFilters();

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error("Error on DB_HotSeatDataMapper");
        Log.Exception(_ex);
      }

      HotSeat = null;

      return false;
    }

    /// <summary>
    /// Loads the awarded and required flags for Id in one round trip; if the query throws, both
    /// properties are left as fresh empty tables and false is returned.
    /// </summary>
    private Boolean DB_GetHotSeatFlags(SqlTransaction Trx)
    {
      DataSet _ds;
      StringBuilder _sb;

      _ds = new DataSet();
      FlagsAwarded = new DataTable();
      FlagsRequired = new DataTable();

      try
      {
        _sb = new StringBuilder();

        _sb.AppendLine("SELECT   HSF_FLAG_ID                   ");
        _sb.AppendLine("       , HSF_FLAG_COUNT                ");
        _sb.AppendLine("  FROM   HOT_SEATS_FLAGS               ");
        _sb.AppendLine("  WHERE  HSF_HOT_SEAT_ID = @pHotSeatId ");
        _sb.AppendLine("    AND  HSF_TYPE = @pAwarded          ");
        _sb.AppendLine("  ORDER  BY  HSF_FLAG_ID               ");

        // Second result set. Fill maps result sets to Tables[0] and Tables[1] in batch order,
        // which is the only thing telling awarded from required.
        _sb.AppendLine("SELECT   HSF_FLAG_ID                   ");
        _sb.AppendLine("       , HSF_FLAG_COUNT                ");
        _sb.AppendLine("  FROM   HOT_SEATS_FLAGS               ");
        _sb.AppendLine("  WHERE  HSF_HOT_SEAT_ID = @pHotSeatId ");
        _sb.AppendLine("    AND  HSF_TYPE = @pRequired         ");
        _sb.AppendLine("  ORDER  BY  HSF_FLAG_ID               ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pHotSeatId", SqlDbType.BigInt).Value = Id;
          _cmd.Parameters.Add("@pAwarded", SqlDbType.Int).Value = HOT_SEAT_FLAG_TYPE.AWARDED;
          _cmd.Parameters.Add("@pRequired", SqlDbType.Int).Value = HOT_SEAT_FLAG_TYPE.REQUIRED;

          using (SqlDataAdapter _adapter = new SqlDataAdapter(_cmd))
          {
            _adapter.Fill(_ds);
          }

          FlagsAwarded = _ds.Tables[0];
          FlagsRequired = _ds.Tables[1];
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
    /// Commits only when DB_Update returns true; otherwise the transaction is disposed without
    /// Commit.
    /// </summary>
    private bool DB_UpdateHotSeat()
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        if (this.DB_Update(_db_trx.SqlTransaction))
        {
          _db_trx.Commit();

          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Same pattern as the update: commit only when DB_Insert, including the flag save, succeeds.
    /// </summary>
    private bool DB_InsertHotSeat()
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        if (this.DB_Insert(_db_trx.SqlTransaction))
        {
          _db_trx.Commit();

          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Columns added by name alone are string-typed; keying on HSF_FLAG_ID rejects a second row
    /// with the same flag id within either table.
    /// </summary>
    private void InitFlags()
    {
      this.FlagsAwarded = new DataTable();
      this.FlagsAwarded.Columns.Add(new DataColumn("HSF_FLAG_ID"));
      this.FlagsAwarded.Columns.Add(new DataColumn("HSF_FLAG_COUNT"));
      this.FlagsAwarded.PrimaryKey = new DataColumn[] { this.FlagsAwarded.Columns["HSF_FLAG_ID"] };

      this.FlagsRequired = new DataTable();
      this.FlagsRequired.Columns.Add("HSF_FLAG_ID");
      this.FlagsRequired.Columns.Add("HSF_FLAG_COUNT");
      this.FlagsRequired.PrimaryKey = new DataColumn[] { this.FlagsRequired.Columns["HSF_FLAG_ID"] };
    }

    /// <summary>
    /// Builds one winner entry per drawn session. It reuses the session's participant id set by
    /// SaveParticipants and stamps ExecutionDate with the mapping time.
    /// </summary>
    private void MapWinningPlaySessionsToWinners(List<InfoPlaySession> WinningPlaySessions, ref List<HotSeatParticipant> _HotSeatWinners)
    {
      foreach (InfoPlaySession winning_play_session in WinningPlaySessions)
      {
        HotSeatParticipant _participant = new HotSeatParticipant();

        _participant.Id = winning_play_session.HotSeatParticipantId;
        _participant.HotSeatId = this.Id;
        _participant.ExecutionDate = WGDB.Now;
        _participant.AccountId = winning_play_session.AccountId;
        _participant.TerminalId = winning_play_session.TerminalId;
        _participant.PlaySessionId = -1;
        _participant.AccountHolder = winning_play_session.AccountHolder;
        _participant.TerminalName = winning_play_session.TerminalName;
        _participant.PlaySessionId = winning_play_session.PlaySessionId;

        _HotSeatWinners.Add(_participant);
      }
    }

    /// <summary>
    /// Calls Save on each winner, in list order.
    /// </summary>
    private void AssignWinners(List<HotSeatParticipant> Winners)
    {
      foreach (HotSeatParticipant _winner in Winners)
      {
        _winner.Save();
      }
    }

    /// <summary>
    /// Saves one participant per play session, in list order, and stores the new participant id on
    /// the session object for the winner mapping to reuse.
    /// </summary>
    private void SaveParticipants(HotSeatExecution HotSeatExecution, ref List<InfoPlaySession> PlaySessions)
    {
      foreach (InfoPlaySession _play_session in PlaySessions)
      {
        HotSeatParticipant _participant = new HotSeatParticipant(HotSeatExecution, _play_session);

        _participant.Save();
        _play_session.HotSeatParticipantId = _participant.Id;

        _participant = null;
      }
    }

    /// <summary>
    /// INCLUDE_AGE and EXCLUDE_AGE format the localized text with AgeFrom and AgeTo as arguments 0
    /// and 1; any other mode, NOT_SET included, gives the localized "all" text.
    /// </summary>
    private string GetAgeDescription()
    {
      string _age_description;

      _age_description = string.Empty;

      // Age filter
      switch ((ENUM_BIRTHDAY_FILTER)AgeFilter)
      {
        case ENUM_BIRTHDAY_FILTER.INCLUDE_AGE:
          _age_description = string.Format(Resource.String("STR_FRM_PLAYER_TRACKING_INCLUDE"), this.AgeFrom, this.AgeTo);
          break;

        case ENUM_BIRTHDAY_FILTER.EXCLUDE_AGE:
          _age_description = string.Format(Resource.String("STR_FRM_PLAYER_TRACKING_EXCLUDE"), this.AgeFrom, this.AgeTo);
          break;

        default:
          _age_description = Resource.String("STR_GROUPS_ALL");
          break;
      }

      return _age_description;
    }

    /// <summary>
    /// Gender values other than the three handled give an empty string.
    /// </summary>
    private string GetGenderDescription()
    {
      string _gender_description;

      _gender_description = string.Empty;

      switch (this.Gender)
      {
        case GENDER.UNKNOWN:
          _gender_description = Resource.String("STR_FRM_PLAYER_TRACKING_BOTH");
          break;

        case GENDER.FEMALE:
          _gender_description = Resource.String("STR_FRM_PLAYER_TRACKING_CB_GENDER_FEMALE");
          break;

        case GENDER.MALE:
          _gender_description = Resource.String("STR_FRM_PLAYER_TRACKING_CB_GENDER_MALE");
          break;
      }

      return _gender_description;
    }

    /// <summary>
    /// Lists level names in ascending level order by walking LevelList backwards, then always
    /// appends the VIP text. Levels 3 and 1 give "name1, name3, " followed by the VIP description;
    /// no levels give the "all" text, a comma and the VIP description.
    /// </summary>
    private string GetLevelDescription()
    {
      string _level_description;
      _level_description = string.Empty;

      // Levels (L01..L04)
      if (this.LevelList.Count == 0)
      {
        _level_description = Resource.String("STR_GROUPS_ALL");
      }

      for (int _idx = LevelList.Count - 1; _idx >= 0; _idx--)
      {
        if (_idx == LevelList.Count - 1)
        {
          _level_description = LevelList[_idx].Name;
        }
        else
        {
          _level_description += string.Format(", {0}", LevelList[_idx].Name);
        }
      }

      _level_description = string.Format("{0}, {1}", _level_description, GetVipDescription());

      return _level_description;
    }

    /// <summary>
    /// Combines the localized VIP label and setting as "label: value"; an unhandled value gives an
    /// empty string.
    /// </summary>
    private string GetVipDescription()
    {
      string _vip_description;

      _vip_description = string.Empty;

      switch (this.Vip)
      {
        case PrizeAwards.AwardCustomerVipType.All:
          _vip_description = string.Format("{0}: {1}", Resource.String("STR_VIP_VIP"), Resource.String("STR_VIP_ANY"));
          break;
        case PrizeAwards.AwardCustomerVipType.Vip:
          _vip_description = string.Format("{0}: {1}", Resource.String("STR_VIP_VIP"), Resource.String("STR_VIP_ONLY"));
          break;
        case PrizeAwards.AwardCustomerVipType.NoVip:
          _vip_description = string.Format("{0}: {1}", Resource.String("STR_VIP_VIP"), Resource.String("STR_VIP_NO"));
          break;
      }

      return _vip_description;
    }

    /// <summary>
    /// Returns the ids of terminals matching fixed type and status codes, read in a transaction of
    /// its own. After an error it returns an empty table, or whatever was loaded before the
    /// failure.
    /// </summary>
    private DataTable GetAllTerminals()
    {
      StringBuilder _sb;
      DataTable _dt_terminals;

      _dt_terminals = new DataTable();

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

        using (DB_TRX db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), db_trx.SqlTransaction.Connection, db_trx.SqlTransaction))
          {
            // Load consumes the reader into the table; the connection is then closed explicitly,
            // before the transaction object is disposed.
            _dt_terminals.Load(_cmd.ExecuteReader());
            db_trx.SqlTransaction.Connection.Close();
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _dt_terminals;
    }

    #endregion

    #region Overrides

    /// <summary>
    /// Inserts the row, gets its generated id through an output parameter, then writes the flags in
    /// the same transaction; returns true only when both succeed.
    /// </summary>
    internal override bool DB_Insert(SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      String _terminals;
      SqlParameter _param;

      _sb = new StringBuilder();
      _terminals = this.Terminals.ToXml();

      try
      {
        _sb.AppendLine(" INSERT INTO    HOT_SEATS                                 ");
        _sb.AppendLine("              ( HS_NAME                                   ");
        _sb.AppendLine("              , HS_ENABLED                                ");
        _sb.AppendLine("              , HS_START_DATE                             ");
        _sb.AppendLine("              , HS_END_DATE                               ");
        _sb.AppendLine("              , HS_ISO_CODE                               ");
        _sb.AppendLine("              , HS_TERMINALS                              ");
        _sb.AppendLine("              , HS_BY_GENDER                              ");
        _sb.AppendLine("              , HS_BY_DATE_OF_BIRTH                       ");
        _sb.AppendLine("              , HS_BY_LEVEL                               ");
        _sb.AppendLine("              , HS_LAST_UPDATE                            ");
        _sb.AppendLine("              , HS_VIP                                    ");
        _sb.AppendLine("              , HS_DISPLAYS_NOTIFICATION_MESSAGE          ");
        _sb.AppendLine("              , HS_DISPLAYS_NOTIFICATION_MESSAGE_DURATION ");
        _sb.AppendLine("              , HS_DISPLAYS_WINNER_NOTIFY_ENABLED         ");
        _sb.AppendLine("              , HS_DISPLAYS_WINNER_MESSAGE_LINE1          ");
        _sb.AppendLine("              , HS_DISPLAYS_WINNER_MESSAGE_DURATION       ");
        _sb.AppendLine("              , HS_DISPLAYS_WINNER_MESSAGE_LINE2 )        ");
        _sb.AppendLine("      VALUES                                              ");
        _sb.AppendLine("              ( @pName                                    ");
        _sb.AppendLine("              , @pEnabled                                 ");
        _sb.AppendLine("              , @pStartDate                               ");
        _sb.AppendLine("              , @pEndDate                                 ");
        _sb.AppendLine("              , @pISOCode                                 ");
        _sb.AppendLine("              , @pTerminals                               ");
        _sb.AppendLine("              , @pByGender                                ");
        _sb.AppendLine("              , @pByDateOfBirth                           ");
        _sb.AppendLine("              , @pByLevel                                 ");
        _sb.AppendLine("              , @pLastUpdate                              ");
        _sb.AppendLine("              , @pVIP                                     ");
        _sb.AppendLine("              , @pNotificationMessage                     ");
        _sb.AppendLine("              , @pNotificationMessageDuration             ");
        _sb.AppendLine("              , @pWinnerNotifyEnabled                     ");
        _sb.AppendLine("              , @pWinnerMessageLine1                      ");
        _sb.AppendLine("              , @pWinnerMessageDuration                   ");
        _sb.AppendLine("              , @pWinnerMessageLine2 )                    ");
        // SCOPE_IDENTITY returns the identity generated by this insert in this scope, so inserts
        // by other sessions do not affect the id read back.
        _sb.AppendLine(" SET     @pHotSeatId = SCOPE_IDENTITY()                   ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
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
          // An insert stamps the current time as the last update.
          this.LastUpdate = WGDB.Now;
          _sql_cmd.Parameters.Add("@pLastUpdate", SqlDbType.DateTime).Value = this.LastUpdate;
          _sql_cmd.Parameters.Add("@pVIP", SqlDbType.Int).Value = this.Vip;
          _sql_cmd.Parameters.Add("@pNotificationMessage", SqlDbType.NVarChar).Value = this.NotificationMessage;
          _sql_cmd.Parameters.Add("@pNotificationMessageDuration", SqlDbType.Int).Value = this.NotificationMessageDuration;
          _sql_cmd.Parameters.Add("@pWinnerNotifyEnabled", SqlDbType.Bit).Value = this.WinnerNotifyEnabled;
          _sql_cmd.Parameters.Add("@pWinnerMessageLine1", SqlDbType.NVarChar).Value = this.WinnerMessageLine1;
          _sql_cmd.Parameters.Add("@pWinnerMessageDuration", SqlDbType.Int).Value = this.WinnerMessageDuration;
          _sql_cmd.Parameters.Add("@pWinnerMessageLine2", SqlDbType.NVarChar).Value = this.WinnerMessageLine2;
          _param = new SqlParameter("@pHotSeatId", SqlDbType.Int);
          _param.Direction = ParameterDirection.Output;
          _sql_cmd.Parameters.Add(_param);

          // The SET statement adds no row count, so exactly one affected row means the insert ran.
          // Id must be in place before the flags are saved, since their rows carry it.
          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            // The output parameter is declared Int, so its boxed value unboxes as int.
            this.Id = (int)_param.Value;

            return this.SaveHotSeatFlags(this.Id, SqlTrx);
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error(string.Format("Hotseat.DB_Insert -> Hotseat: {0}", this.Name));
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Updates the row whose HS_ID is Id and replaces its flags in the caller's transaction; true
    /// only when exactly one row changed and the flags were saved.
    /// </summary>
    internal override bool DB_Update(SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      String _terminals;

      _terminals = this.Terminals.ToXml();

      try
      {
        _sb = new StringBuilder();

        _sb.AppendLine("UPDATE   HOT_SEATS                                                                 ");
        _sb.AppendLine("   SET   HS_NAME = @pName                                                          ");
        _sb.AppendLine("       , HS_ENABLED = @pEnabled                                                    ");
        _sb.AppendLine("       , HS_START_DATE = @pDateStart                                               ");
        _sb.AppendLine("       , HS_END_DATE = @pDateFinish                                                ");
        _sb.AppendLine("       , HS_ISO_CODE = @pIsoCode                                                   ");
        _sb.AppendLine("       , HS_BY_GENDER = @pByGender                                                 ");
        _sb.AppendLine("       , HS_BY_DATE_OF_BIRTH = @pByDateOfBirth                                     ");
        _sb.AppendLine("       , HS_BY_LEVEL = @pByLevel                                                   ");
        _sb.AppendLine("       , HS_LAST_UPDATE = @pLastUpdate                                             ");
        _sb.AppendLine("       , HS_VIP = @pVip                                                            ");
        _sb.AppendLine("       , HS_TERMINALS = @pTerminals                                                ");
        _sb.AppendLine("       , HS_DISPLAYS_NOTIFICATION_MESSAGE = @pNotificationMessage                  ");
        _sb.AppendLine("       , HS_DISPLAYS_NOTIFICATION_MESSAGE_DURATION = @pNotificationMessageDuration ");
        _sb.AppendLine("       , HS_DISPLAYS_WINNER_NOTIFY_ENABLED = @pWinnerNotifyEnabled                 ");
        _sb.AppendLine("       , HS_DISPLAYS_WINNER_MESSAGE_LINE1 = @pWinnerMessageLine1                   ");
        _sb.AppendLine("       , HS_DISPLAYS_WINNER_MESSAGE_DURATION = @pWinnerMessageDuration             ");
        _sb.AppendLine("       , HS_DISPLAYS_WINNER_MESSAGE_LINE2 = @pWinnerMessageLine2                   ");
        _sb.AppendLine(" WHERE   HS_ID = @pHotSeatId                                                       ");
        _sb.AppendLine("");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pName", SqlDbType.NVarChar).Value = this.Name;
          _sql_cmd.Parameters.Add("@pEnabled", SqlDbType.Bit).Value = this.Enabled;
          _sql_cmd.Parameters.Add("@pDateStart", SqlDbType.DateTime).Value = this.StartDate;
          _sql_cmd.Parameters.Add("@pDateFinish", SqlDbType.DateTime).Value = this.EndDate;
          _sql_cmd.Parameters.Add("@pIsoCode", SqlDbType.NVarChar).Value = this.IsoCode;
          _sql_cmd.Parameters.Add("@pByGender", SqlDbType.Int).Value = this.Gender;
          _sql_cmd.Parameters.Add("@pByDateOfBirth", SqlDbType.Int).Value = this.DateOfBirthFilter;
          _sql_cmd.Parameters.Add("@pByLevel", SqlDbType.Int).Value = this.Level;
          // The update stores LastModified, as loaded or as set by the caller, rather than the
          // current time.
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
          // Zero affected rows means no row has this Id; the flags are then left untouched and the
          // method falls through to false.
          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            return this.SaveHotSeatFlags(this.Id, SqlTrx);
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error(string.Format("Hotseat.DB_Update -> Hotseat ID: {0}", this.Id));
        Log.Error(string.Format("Hotseat.DB_Update -> Hotseat: {0}", this.Name));
        Log.Exception(_ex);
      }

      // These lines run on every failure path, including after the catch block has already logged
      // the same details.
      Log.Error(string.Format("Hotseat.DB_Update -> Hotseat ID: {0}", this.Id));
      Log.Error(string.Format("Hotseat.DB_Update -> Hotseat: {0}", this.Name));
      return false;
    }

    #endregion
  }
}
