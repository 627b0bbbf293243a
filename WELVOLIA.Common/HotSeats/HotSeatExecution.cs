/*
 * Records a run of a hot seat in HOT_SEAT_EXECUTIONS, together with its awarded and required flags
 * in HOT_SEAT_EXECUTIONS_FLAGS, and reads it back later. The constructor that takes a HotSeat
 * builds an unsaved snapshot (Id -1), and Save then inserts the row and its flags in the caller's
 * transaction. The constructor that takes an id loads the row and flags and rebuilds a HotSeat
 * from the stored filter values. Status changes on an existing row go through UpdateStatus. The
 * query methods open their own DB_TRX to list winners and flags, or to test whether the stored
 * filters and terminals still match the current HOT_SEATS row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using WELVOLIA.Common.Jackpot;
using static WELVOLIA.Common.Jackpot.PrizeAwards;
using Bralavia.Constants;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using Bralavia.Logger;
using Bralavia.Utilities;

namespace WELVOLIA.Common.HotSeats
{
  /// <summary>
  /// Derives from HotSeatBase and overrides its Save, DB_Save, DB_Insert and DB_Update; Id and
  /// LastUpdate, which this class reads and sets, come from the base type.
  /// </summary>
  public class HotSeatExecution : HotSeatBase
  {
    /// <summary>
    /// Ordinal positions of the columns in the select list built by
    /// DB_GetHotSeatExecutionQuery_Select. The mapper reads some columns through these constants
    /// and others through the same literal numbers, so a change to the SELECT order needs both
    /// updated.
    /// </summary>
    private const int DB_HSE_ID = 0;
    private const int DB_HSE_HOT_SEAT_ID = 1;
    private const int DB_HSE_STATUS = 2;
    private const int DB_HSE_DATETIME = 3;
    private const int DB_HSE_START_DATE = 4;
    private const int DB_HSE_END_DATE = 5;
    private const int DB_HSE_ISO_CODE = 6;
    private const int DB_HSE_TERMINALS = 7;
    private const int DB_HSE_BY_GENDER = 8;
    private const int DB_HSE_BY_DATE_OF_BIRTH = 9;
    private const int DB_HSE_BY_LEVEL = 10;
    private const int DB_HSE_VIP = 11;
    private const int DB_HSE_LAST_UPDATE = 12;
    private const int DB_HSE_TERMINAL_IDS = 13;

    /// <summary>
    /// Written to HSE_STATUS as an Int parameter, both on insert and on every status update.
    /// </summary>
    public ExecuteHotSeatStatus ExecutionStatus { get; set; }
    public DateTime ExecutionDate { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public HotSeat HotSeat { get; set; }
    /// <summary>
    /// XML text of the terminal table resolved at construction, stored in HSE_TERMINAL_IDS. It
    /// stays null when no table was resolved, and is read back as an empty string when the column
    /// is null.
    /// </summary>
    public string TerminalIds { get; set; }

    /// <summary>
    /// Set only when an execution is loaded by id, from HotSeatConfiguration.GetTerminalsFilterType
    /// called with the execution's Id.
    /// </summary>
    public TerminalList.TerminalListType TerminalFilterType { get; set; }

    /// <summary>
    /// Terminal rows resolved from the hot seat at construction. The constructor renames this table
    /// and adds it to a DataSet so it can be serialised into TerminalIds.
    /// </summary>
    protected DataTable dtTerminalIds { get; set; }

    #region " Constructor "

    /// <summary>
    /// The parameter is named like the HotSeat property, so this.HotSeat means the property. Id -1
    /// marks the object as not yet inserted, which makes Save take the insert path. The dates come
    /// from the argument, but this.HotSeat is a new HotSeat built from its Id. The filters,
    /// terminals and flags that DB_Insert and the flag save read therefore come from that new
    /// object, not from the argument.
    /// </summary>
    public HotSeatExecution(HotSeat HotSeat)
    {
      DataTable terminals = new DataTable();
      StringWriter textWriter = new StringWriter();
      DataSet dataSet = new DataSet();

      this.Id = -1;
      this.ExecutionStatus = ExecuteHotSeatStatus.PendingValidation;
      this.ExecutionDate = WGDB.Now;

      this.StartDate = HotSeat.StartDate;
      this.EndDate = HotSeat.EndDate;
      this.HotSeat = new HotSeat(HotSeat.Id);

      // With ALL_TERMINALS the argument's AllTerminals table is used as it stands. Any other list
      // type is expanded into terminal rows by GetTerminalIds.
      if (HotSeat.Terminals.ListType == TerminalList.TerminalListType.ALL_TERMINALS)
      {
        //All terminals
        this.dtTerminalIds = HotSeat.AllTerminals;
      }
      else
      {
        // By Terminal
        this.dtTerminalIds = this.GetTerminalIds(HotSeat);
      }

      // With no table, TerminalIds stays null and DB_Insert writes DBNull to HSE_TERMINAL_IDS.
      if (this.dtTerminalIds != null)
      {
        dataSet.DataSetName = "TerminalIds";
        // The DataSet name becomes the XML root element and the table name becomes the element for
        // each row, so the text has the shape <TerminalIds><Terminal>...</Terminal></TerminalIds>,
        // with no inline schema. The table is the same reference as the source table, so the
        // rename also applies there, and DataSet.Tables.Add throws if the table already belongs to
        // another DataSet.
        this.dtTerminalIds.TableName = "Terminal";
        dataSet.Tables.Add(this.dtTerminalIds);

        dataSet.WriteXml(textWriter, XmlWriteMode.IgnoreSchema);
        this.TerminalIds = textWriter.ToString();
      }
    }

    /// <summary>
    /// Loads the row and its flags in a transaction of its own. A failure is only logged, so the
    /// object may be left with default or partly mapped values and the caller gets no exception.
    /// </summary>
    public HotSeatExecution(Int64 hotSeatExecutionId)
    {
      if (!DB_GetHotSeatExecutionByID(hotSeatExecutionId))
      {
        Log.Error(string.Format("Error on load HotSeatExecution. HotSeatExecutionId {0}", hotSeatExecutionId));
      }
    }

    #endregion

    #region " Public Methods "

    /// <summary>
    /// Save or update HotSeatExecution into the DB
    /// </summary>
    public override Boolean Save(SqlTransaction SqlTrx)
    {
      // A negative Id means no row exists yet; after a successful insert Id holds the identity
      // value, so a second Save on the same object takes the update path.
      if (this.Id < 0)
      {
        if (!DB_Insert(SqlTrx))
        {
          return false;
        }

        // The flags are inserted only after the parent row, because each flag row references the
        // identity Id that DB_Insert has just read back.
        return SaveFlags(SqlTrx);
      }

      // For an existing row only the status and the last-update time are written; dates, filters
      // and flags stay as first inserted.
      return UpdateStatus(SqlTrx);
    }

    /// <summary>
    ///  Save HotSeatExecutionFlags into the DB
    /// </summary>
    public Boolean SaveFlags(SqlTransaction SqlTrx)
    {
      return this.DB_SaveHotSeatExecutionFlags(SqlTrx);
    }

        /// <summary>
        /// Get detail of each winner
        /// Note: By default, onlyOpenedSessions = true
        /// </summary>
        /// <returns>
        /// Winners details
        /// </returns>
        public DataTable GetWinnerDetail()
        {
            // Passing true restricts the result to winners whose play session is in the Opened
            // status.
            return this.GetWinnerDetail(true);
        }

        /// <summary>
        /// Get detail of each winner
        /// </summary>
        /// <param name="onlyOpenedSessions">
        /// Flag to consider or not the play session status
        /// </param>
        /// <returns>
        /// Winners details
        /// </returns>
        public DataTable GetWinnerDetail(bool onlyOpenedSessions)
        {
            // Runs in its own DB_TRX rather than in a caller's transaction, and the table is
            // filled before the transaction is disposed.
            using (DB_TRX db_trx = new DB_TRX())
            {
                return DB_GetWinnerDetail(this.Id, onlyOpenedSessions, db_trx.SqlTransaction);
            }
        }

    /// <summary>
    /// Get flags of the hotSeatExecution
    /// </summary>
    public DataTable GetFlags()
    {
      using (DB_TRX db_trx = new DB_TRX())
      {
        return DB_GetFlags(this.Id, db_trx.SqlTransaction);
      }
    }

    /// <summary>
    /// Update status HotSeatExecution
    /// </summary>
    public Boolean UpdateStatus(SqlTransaction SqlTrx)
    {
      return DB_UpdateHotSeatExecution(SqlTrx);
    }


    /// <summary>
    /// Method to validate if the execution configuration is the same as the current hot seat configuration
    /// </summary>
    /// <returns>True if the configurations is the same. False otherwise</returns>
    public bool IsSameHotSeatConfiguration()
    {
      // Stays false when the query finds no matching row or throws, because
      // DB_IsSameHotSeatConfiguration reports both cases as false.
      bool result = false;

      using (DB_TRX db_trx = new DB_TRX())
      {
        result = DB_IsSameHotSeatConfiguration(db_trx.SqlTransaction);
      }

      return result;
    }

    #endregion

    #region " Database "

    /// <summary>
    /// Save the DB
    /// </summary>
    internal override Boolean DB_Save(SqlTransaction SqlTrx)
    {
      // Save returns the result of the insert and its flags, or of the update.
      if (!this.Save(SqlTrx))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Insert a new HotSeatExecution
    /// </summary>
    internal override Boolean DB_Insert(SqlTransaction SqlTrx)
    {
      // Inserts the execution row and its output parameter in one batch, then stores the generated
      // identity in Id. It returns false on an unexpected row count or on any exception, which is
      // caught and logged.
      StringBuilder _sql_str;
      SqlParameter param;
      try
      {
        _sql_str = new StringBuilder();
        _sql_str.AppendLine("	INSERT INTO [DBO].[HOT_SEAT_EXECUTIONS]      ");
        _sql_str.AppendLine("              ([HSE_STATUS]                    ");
        _sql_str.AppendLine("              ,[HSE_HOT_SEAT_ID]               ");
        _sql_str.AppendLine("              ,[HSE_DATETIME]                  ");
        _sql_str.AppendLine("              ,[HSE_START_DATE]                ");
        _sql_str.AppendLine("              ,[HSE_END_DATE]                  ");
        _sql_str.AppendLine("              ,[HSE_ISO_CODE]                  ");
        _sql_str.AppendLine("              ,[HSE_TERMINALS]                 ");
        _sql_str.AppendLine("              ,[HSE_BY_GENDER]                 ");
        _sql_str.AppendLine("              ,[HSE_BY_DATE_OF_BIRTH]          ");
        _sql_str.AppendLine("              ,[HSE_BY_LEVEL]                  ");
        _sql_str.AppendLine("              ,[HSE_VIP]                       ");
        _sql_str.AppendLine("              ,[HSE_LAST_UPDATE]               ");
        _sql_str.AppendLine("              ,[HSE_TERMINAL_IDS])             ");
        _sql_str.AppendLine("        VALUES                                 ");
        _sql_str.AppendLine("              (@pStatus                        ");
        _sql_str.AppendLine("              ,@pHotseatid                     ");
        _sql_str.AppendLine("              ,@pDatetime                      ");
        _sql_str.AppendLine("              ,@pStart_date                    ");
        _sql_str.AppendLine("              ,@pEnd_date                      ");
        _sql_str.AppendLine("              ,@pIso_code                      ");
        _sql_str.AppendLine("              ,@pTerminals                     ");
        _sql_str.AppendLine("              ,@pBy_gender                     ");
        _sql_str.AppendLine("              ,@pBy_date_of_birth              ");
        _sql_str.AppendLine("              ,@pBy_level                      ");
        _sql_str.AppendLine("              ,@pVip                           ");
        _sql_str.AppendLine("              ,@pLastUpdate                    ");
        _sql_str.AppendLine("              ,@pTerminalids)                  ");
        // SCOPE_IDENTITY in the same batch copies the identity generated by this INSERT into the
        // output parameter @pId, which is read once the command has run.
        _sql_str.AppendLine(" SET     @pId = SCOPE_IDENTITY()               ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sql_str.ToString(), SqlTrx.Connection, SqlTrx))
        {
          string TerminalList;
          // The hot seat's terminal configuration is stored as XML in HSE_TERMINALS;
          // DB_IsSameHotSeatConfiguration later compares it with HS_TERMINALS.
          TerminalList = this.HotSeat.Terminals.ToXml();

          // The enum is assigned straight to the Int parameter, and ADO.NET sends its underlying
          // integer value.
          _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = ExecutionStatus;
          _sql_cmd.Parameters.Add("@pHotseatid", SqlDbType.BigInt).Value = HotSeat.Id;
          _sql_cmd.Parameters.Add("@pDatetime", SqlDbType.DateTime).Value = ExecutionDate;
          _sql_cmd.Parameters.Add("@pStart_date", SqlDbType.DateTime).Value = StartDate;
          _sql_cmd.Parameters.Add("@pEnd_date", SqlDbType.DateTime).Value = EndDate;
          _sql_cmd.Parameters.Add("@pIso_code", SqlDbType.NVarChar).Value = HotSeat.IsoCode;
          if (TerminalList != null)
          {
            _sql_cmd.Parameters.Add("@pTerminals", SqlDbType.Xml).Value = TerminalList;
          }
          else
          {
            _sql_cmd.Parameters.Add("@pTerminals", SqlDbType.Xml).Value = DBNull.Value;
          }
          // Parameters are bound by name, so the order in which they are added doesn't have to
          // match the column order in the statement.
          _sql_cmd.Parameters.Add("@pTerminalids", SqlDbType.Xml).Value = (Object)TerminalIds ?? DBNull.Value;
          _sql_cmd.Parameters.Add("@pBy_gender", SqlDbType.Int).Value = (Int32)this.HotSeat.Gender;
          _sql_cmd.Parameters.Add("@pBy_date_of_birth", SqlDbType.Int).Value = (Int32)this.HotSeat.DateOfBirthFilter;
          _sql_cmd.Parameters.Add("@pBy_level", SqlDbType.Int).Value = (Int32)this.HotSeat.Level;
          _sql_cmd.Parameters.Add("@pVip", SqlDbType.Int).Value = (Int32)this.HotSeat.Vip;
          // HSE_LAST_UPDATE gets the current time rather than ExecutionDate, so the two can differ
          // when the object was built earlier.
          _sql_cmd.Parameters.Add("@pLastUpdate", SqlDbType.DateTime).Value = WGDB.Now;

          param = new SqlParameter("@pId", SqlDbType.BigInt);
          param.Direction = ParameterDirection.Output;
          _sql_cmd.Parameters.Add(param);

          // Execute ...
          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error(string.Format("HotSeatExecution.DB_Insert -> HotSeatId: {0}", Id));
            return false;
          }

          // If the output value were DBNull this cast would throw, and the catch below would turn
          // that into a false result.
          Id = (Int64)param.Value;

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Error(string.Format("HotSeatExecution.DB_Insert -> HotSeatId: {0}", Id));
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Inserts one HOT_SEAT_EXECUTIONS_FLAGS row per flag row, tagged AWARDED or REQUIRED. It stops
    /// at the first insert that doesn't affect exactly one row; rows already inserted remain in the
    /// caller's transaction and are the caller's to roll back.
    /// </summary>
    private Boolean DB_SaveHotSeatExecutionFlags(SqlTransaction SqlTrx)
    {
      try
      {
        // Nothing is saved only when there are neither awarded nor required flags.
        if ((this.HotSeat.FlagsAwarded == null || this.HotSeat.FlagsAwarded.Rows.Count == 0)
            && (this.HotSeat.FlagsRequired == null || this.HotSeat.FlagsRequired.Rows.Count == 0))
        {
          return true;
        }

        //Save awarded flags
        foreach (DataRow row in this.HotSeat.FlagsAwarded.Rows)
        {
          using (SqlCommand _sql_cmd = new SqlCommand(this.DB_GetFlagInsert(), SqlTrx.Connection, SqlTrx))
          {
            _sql_cmd.Parameters.Add("@pExecutionID", SqlDbType.BigInt).Value = Id;
            _sql_cmd.Parameters.Add("@pFlagType", SqlDbType.Int).Value = HOT_SEAT_FLAG_TYPE.AWARDED;
            _sql_cmd.Parameters.Add("@pFlagId", SqlDbType.Int).Value = row["HSF_FLAG_ID"];
            _sql_cmd.Parameters.Add("@pFlagCount", SqlDbType.Int).Value = row["HSF_FLAG_COUNT"];

            if (_sql_cmd.ExecuteNonQuery() != 1)
            {
              Log.Error(string.Format("HotSeatExecution.DB_SaveHotSeatExecutionFlags -> HotSeatExecutionId: {0}", Id));
              return false;
            }
          }
        }

        //Save required flags
        foreach (DataRow row in (this.HotSeat.FlagsRequired ?? new DataTable()).Rows)
        {
          using (SqlCommand _sql_cmd = new SqlCommand(this.DB_GetFlagInsert(), SqlTrx.Connection, SqlTrx))
          {
            _sql_cmd.Parameters.Add("@pExecutionID", SqlDbType.BigInt).Value = Id;
            _sql_cmd.Parameters.Add("@pFlagType", SqlDbType.Int).Value = HOT_SEAT_FLAG_TYPE.REQUIRED;
            _sql_cmd.Parameters.Add("@pFlagId", SqlDbType.Int).Value = row["HSF_FLAG_ID"];
            _sql_cmd.Parameters.Add("@pFlagCount", SqlDbType.Int).Value = row["HSF_FLAG_COUNT"];

            if (_sql_cmd.ExecuteNonQuery() != 1)
            {
              Log.Error(string.Format("HotSeatExecution.DB_SaveHotSeatExecutionFlags -> HotSeatExecutionId: {0}", Id));
              return false;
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
    /// Returns a fresh copy of the four-column INSERT text; it is built again for each flag row.
    /// </summary>
    private string DB_GetFlagInsert()
    {
      StringBuilder _sql_str = new StringBuilder();

      _sql_str.AppendLine("	INSERT INTO [DBO].[HOT_SEAT_EXECUTIONS_FLAGS] ");
      _sql_str.AppendLine("              ([HSEF_HOT_SEAT_EXECUTION_ID]     ");
      _sql_str.AppendLine("              ,[HSEF_TYPE]                      ");
      _sql_str.AppendLine("              ,[HSEF_FLAG_ID]                   ");
      _sql_str.AppendLine("              ,[HSEF_FLAG_COUNT]  )             ");
      _sql_str.AppendLine("        VALUES                                  ");
      _sql_str.AppendLine("              (@pExecutionID                    ");
      _sql_str.AppendLine("              ,@pFlagType                       ");
      _sql_str.AppendLine("              ,@pFlagId                         ");
      _sql_str.AppendLine("              ,@pFlagCount   )                  ");

      return _sql_str.ToString();
    }

    /// <summary>
    /// Opens a transaction of its own so the id constructor can load without one being passed in.
    /// </summary>
    private bool DB_GetHotSeatExecutionByID(Int64 HotSeatExecutionId)
    {
      using (DB_TRX db_trx = new DB_TRX())
      {
        return DB_GetHotSeatExecutionByID(HotSeatExecutionId, db_trx.SqlTransaction);
      }
    }

    private bool DB_GetHotSeatExecutionByID(Int64 HotSeatExecutionId, SqlTransaction SqlTrx)
    {
      try
      {
        using (SqlCommand sql_cmd = new SqlCommand(this.DB_GetHotSeatExecutionQuery_Select(HOTSEAT_FILTER_TYPE.BY_ID), SqlTrx.Connection, SqlTrx))
        {
          sql_cmd.Parameters.Add("@pHotSeatExecutionId", SqlDbType.BigInt).Value = HotSeatExecutionId;

          using (SqlDataReader reader = sql_cmd.ExecuteReader())
          {
            // When no row matches, the mapper is not called and the flag load below still runs. A
            // missing id is therefore not reported as false unless the flag query fails.
            if (reader.Read())
            {
              if (!this.DB_HotSeatExecutionDataMapper(reader))
              {
                return false;
              }
            }
          }

          // The flag query filters on this.Id, which the mapper has just set from the row.
          return this.DB_GetHotSeatExecutionFlags(SqlTrx);
        }

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    private string DB_GetHotSeatExecutionQuery_Select(HOTSEAT_FILTER_TYPE Filter)
    {
      StringBuilder _sql_str = new StringBuilder();

      _sql_str.AppendLine("    SELECT   HSE_ID                                              ");
      _sql_str.AppendLine("           , HSE_HOT_SEAT_ID                                     ");
      _sql_str.AppendLine("           , HSE_STATUS                                          ");
      _sql_str.AppendLine("           , HSE_DATETIME                                        ");
      _sql_str.AppendLine("           , HSE_START_DATE                                      ");
      _sql_str.AppendLine("           , HSE_END_DATE                                        ");
      _sql_str.AppendLine("           , HSE_ISO_CODE                                        ");
      // Columns 7 to 11 are wrapped in ISNULL, so the values read at positions 8 to 11 are never
      // null. The aliases don't matter, because the mapper reads by position.
      _sql_str.AppendLine("           , ISNULL(HSE_TERMINALS, '') HS_TERMINAL               ");
      _sql_str.AppendLine("           , ISNULL(HSE_BY_GENDER, 0) HS_BY_GENDER               ");
      _sql_str.AppendLine("           , ISNULL(HSE_BY_DATE_OF_BIRTH, 0) HS_BY_DATE_OF_BIRTH ");
      _sql_str.AppendLine("           , ISNULL(HSE_BY_LEVEL, 0) HS_BY_LEVEL                 ");
      _sql_str.AppendLine("           , ISNULL(HSE_VIP, 0) HS_VIP                           ");
      _sql_str.AppendLine("           , HSE_LAST_UPDATE                                     ");
      _sql_str.AppendLine("           , HSE_TERMINAL_IDS                                    ");
      _sql_str.AppendLine("      FROM   HOT_SEAT_EXECUTIONS                                         ");
      // Only BY_ID adds a WHERE clause. Any other filter value appends an empty line and would
      // select every execution.
      _sql_str.AppendLine(this.DB_GetHotSeatExecutionFilterSQL(Filter));

      return _sql_str.ToString();
    }

    private string DB_GetHotSeatExecutionFilterSQL(HOTSEAT_FILTER_TYPE Filter)
    {
      switch (Filter)
      {
        case HOTSEAT_FILTER_TYPE.BY_ID:
          return "   WHERE HSE_ID = @pHotSeatExecutionId";
        default:
          break;
      }

      return string.Empty;
    }

    private Boolean DB_HotSeatExecutionDataMapper(SqlDataReader SqlReader)
    {
      return this.DB_HotSeatExecutionDataMapper(this, SqlReader);
    }

    /// <summary>
    /// Copies one reader row into the given execution and rebuilds its HotSeat from the stored
    /// snapshot values. It returns false after logging when any read or conversion throws.
    /// </summary>
    private Boolean DB_HotSeatExecutionDataMapper(HotSeatExecution HotSeatExecution, SqlDataReader SqlReader)
    {
      try
      {
        // The literal indices 0 to 9 are the same positions as the DB_HSE constants above.
        HotSeatExecution.Id = SqlReader.GetInt64(0);
        HotSeatExecution.ExecutionStatus = (ExecuteHotSeatStatus)SqlReader.GetInt32(2);
        HotSeatExecution.ExecutionDate = SqlReader.GetDateTime(3);
        HotSeatExecution.StartDate = SqlReader.GetDateTime(4);
        HotSeatExecution.EndDate = SqlReader.GetDateTime(5);
        // A null last-update time becomes WGDB.MinDate, so callers always get a date.
        HotSeatExecution.LastUpdate = SqlReader.IsDBNull(DB_HSE_LAST_UPDATE) ? WGDB.MinDate : SqlReader.GetDateTime(DB_HSE_LAST_UPDATE);
        HotSeatExecution.TerminalIds = SqlReader.IsDBNull(DB_HSE_TERMINAL_IDS) ? string.Empty : SqlReader.GetString(DB_HSE_TERMINAL_IDS);
        // Must come after Id is assigned above, because the filter type is looked up by the
        // execution Id.
        HotSeatExecution.TerminalFilterType = (TerminalList.TerminalListType)HotSeatConfiguration.GetTerminalsFilterType(HotSeatExecution.Id);
        // A HotSeat is built from the stored hot seat id, and its filters are then overwritten
        // with the values stored in this execution. The loaded object therefore reflects the
        // configuration as it was when the execution was saved.
        HotSeatExecution.HotSeat = new HotSeat(SqlReader.GetInt64(1));
        HotSeatExecution.HotSeat.Id = SqlReader.GetInt64(1);
        HotSeatExecution.HotSeat.IsoCode = SqlReader.GetString(6);
        HotSeatExecution.HotSeat.Gender = (GENDER)(SqlReader.IsDBNull(8) ? 0 : SqlReader.GetInt32(8));
        HotSeatExecution.HotSeat.DateOfBirthFilter = SqlReader.GetInt32(9);
        HotSeatExecution.HotSeat.Vip = (AwardCustomerVipType)(SqlReader.IsDBNull(DB_HSE_VIP) ? 0 : SqlReader.GetInt32(DB_HSE_VIP));
        HotSeatExecution.HotSeat.Level = SqlReader.GetInt32(DB_HSE_BY_LEVEL);
        // Level must be set before this line, because LevelList is derived from it through
        // ConvertLevel. SetAgeFilters runs last, after DateOfBirthFilter has been assigned.
        HotSeatExecution.HotSeat.LevelList = HotSeatExecution.HotSeat.GetLevelList(HotSeatExecution.HotSeat.ConvertLevel(HotSeatExecution.HotSeat.Level));
        HotSeatExecution.HotSeat.SetAgeFilters();

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error("Error on DB_HotSeatExecutionDataMapper");
        Log.Exception(_ex);
      }

      HotSeatExecution = null;

      return false;
    }

    /// <summary>
    /// Sends two SELECTs in one batch. SqlDataAdapter.Fill puts each result set into its own table,
    /// so Tables[0] holds the awarded flags and Tables[1] the required ones, each with the columns
    /// HSEF_FLAG_ID and HSEF_FLAG_COUNT ordered by flag id.
    /// </summary>
    private bool DB_GetHotSeatExecutionFlags(SqlTransaction Trx)
    {
      DataSet ds = new DataSet();
      // The empty tables are set before the query, so if Fill throws, the HotSeat still holds
      // non-null, empty flag tables.
      this.HotSeat.FlagsAwarded = new DataTable();
      this.HotSeat.FlagsRequired = new DataTable();

      try
      {
        StringBuilder _sql_str = new StringBuilder();
        _sql_str.AppendLine("SELECT   HSEF_FLAG_ID                                       ");
        _sql_str.AppendLine("       , HSEF_FLAG_COUNT                                    ");
        _sql_str.AppendLine("  FROM   HOT_SEAT_EXECUTIONS_FLAGS                          ");
        _sql_str.AppendLine("  WHERE  HSEF_HOT_SEAT_EXECUTION_ID = @pHotSeatExecutionId  ");
        _sql_str.AppendLine("    AND  HSEF_TYPE = @pAwarded                              ");
        _sql_str.AppendLine("  ORDER  BY  HSEF_FLAG_ID                                   ");

        _sql_str.AppendLine("SELECT   HSEF_FLAG_ID                                       ");
        _sql_str.AppendLine("       , HSEF_FLAG_COUNT                                    ");
        _sql_str.AppendLine("  FROM   HOT_SEAT_EXECUTIONS_FLAGS                          ");
        _sql_str.AppendLine("  WHERE  HSEF_HOT_SEAT_EXECUTION_ID = @pHotSeatExecutionId  ");
        _sql_str.AppendLine("    AND  HSEF_TYPE = @pRequired                             ");
        _sql_str.AppendLine("  ORDER  BY  HSEF_FLAG_ID                                   ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sql_str.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pHotSeatExecutionId", SqlDbType.BigInt).Value = Id;
          _sql_cmd.Parameters.Add("@pAwarded", SqlDbType.Int).Value = HOT_SEAT_FLAG_TYPE.AWARDED;
          _sql_cmd.Parameters.Add("@pRequired", SqlDbType.Int).Value = HOT_SEAT_FLAG_TYPE.REQUIRED;

          using (SqlDataAdapter _adapter = new SqlDataAdapter(_sql_cmd))
          {
            _adapter.Fill(ds);
          }

          this.HotSeat.FlagsAwarded = ds.Tables[0];
          this.HotSeat.FlagsRequired = ds.Tables[1];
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
    /// Returns one row per winning participant, with terminal, account holder and play session id,
    /// and replaces blank holder names with the anonymous-account text.
    /// </summary>
    private static DataTable DB_GetWinnerDetail(long hotSeatExecutionID, bool onlyOpenedSessions, SqlTransaction trx)
    {
      StringBuilder _sql_str = new StringBuilder();
      DataTable _winners = new DataTable();

      _sql_str.AppendLine(" SELECT TE_PROVIDER_ID                                                                      ");    
      _sql_str.AppendLine(", TE_TERMINAL_ID                                                                            ");    
      _sql_str.AppendLine(", TE_BASE_NAME                                                                              ");    
      _sql_str.AppendLine(", TE_FLOOR_ID                                                                               ");    
      _sql_str.AppendLine(", HSW_ACCOUNT_ID                                                                            ");    
      _sql_str.AppendLine(", AC_HOLDER_NAME                                                                            ");    
      _sql_str.AppendLine(", HSW_PLAY_SESSION_ID                                                                       ");    
      _sql_str.AppendLine("FROM HOT_SEAT_EXECUTIONS                                                                    ");            
      // HSW_WINNER = 1 sits in the join condition and all joins are LEFT. An execution with no
      // winner still yields one row whose participant columns are null when the session filter is
      // off.
      _sql_str.AppendLine("LEFT JOIN HOT_SEATS_PARTICIPANTS ON HSE_ID = HSW_HOT_SEAT_EXECUTION_ID AND HSW_WINNER = 1   ");                                             
      _sql_str.AppendLine("LEFT JOIN TERMINALS ON HSW_TERMINAL_ID = TE_TERMINAL_ID                                     ");
      _sql_str.AppendLine("LEFT JOIN ACCOUNTS ON HSW_ACCOUNT_ID = AC_ACCOUNT_ID                                        ");
      _sql_str.AppendLine("LEFT JOIN PLAY_SESSIONS ON HSW_PLAY_SESSION_ID = PS_PLAY_SESSION_ID                         ");      
      _sql_str.AppendLine("WHERE  HSE_ID = @pHotSeatExecutionID                                                        ");

      if (onlyOpenedSessions)
      {
        // PS_STATUS in the WHERE clause drops every row without a matching play session. The null
        // row for an execution with no winner is also dropped, so the result can be empty.
        _sql_str.AppendLine("AND  PS_STATUS = @pPlaySessionStatusOpened ");
      }

      using (SqlCommand sql_cmd = new SqlCommand(_sql_str.ToString(), trx.Connection, trx))
      {
        sql_cmd.Parameters.Add("@pHotSeatExecutionID", SqlDbType.BigInt).Value = hotSeatExecutionID;
        if (onlyOpenedSessions)
        {
          // The enum value is sent as a BigInt parameter and compared with PS_STATUS.
          sql_cmd.Parameters.Add("@pPlaySessionStatusOpened", SqlDbType.BigInt).Value = PlaySessionStatus.Opened;
        }

        using (SqlDataAdapter _adapter = new SqlDataAdapter(sql_cmd))
        {
          _adapter.Fill(_winners);
        }
      }

      // Fills in the holder name only for rows that have a play session; the null row from an
      // execution with no winner is left as it is.
      SetHolderName(_winners, "AC_HOLDER_NAME", "HSW_PLAY_SESSION_ID");

      return _winners;
    }

    /// <summary>
    /// Lists colour, name and count for each flag of the execution, with awarded and required flags
    /// mixed together and no type column. The inner joins omit any flag id with no matching FLAGS
    /// row.
    /// </summary>
    private static DataTable DB_GetFlags(long hotSeatExecutionID, SqlTransaction trx)
    {
      StringBuilder sb = new StringBuilder();
      DataTable _flags = new DataTable();

      sb.AppendLine("SELECT FL_COLOR, FL_NAME, HSEF_FLAG_COUNT                                ");
      sb.AppendLine("FROM HOT_SEAT_EXECUTIONS                                                        ");
      sb.AppendLine("INNER JOIN HOT_SEAT_EXECUTIONS_FLAGS ON HSE_ID = HSEF_HOT_SEAT_EXECUTION_ID     ");
      sb.AppendLine("INNER JOIN FLAGS F ON HSEF_FLAG_ID = F.FL_FLAG_ID                               ");
      sb.AppendLine("WHERE HSE_ID = @pHotSeatExecutionID                                             ");

      using (SqlCommand sql_cmd = new SqlCommand(sb.ToString(), trx.Connection, trx))
      {
        sql_cmd.Parameters.Add("@pHotSeatExecutionID", SqlDbType.BigInt).Value = hotSeatExecutionID;

        using (SqlDataAdapter _adapter = new SqlDataAdapter(sql_cmd))
        {
          _adapter.Fill(_flags);
        }
      }

      return _flags;
    }

    /// <summary>
    /// A DBNull cell's ToString is an empty string, so null database values count as empty. For
    /// example, a row with play session 42 and a null holder gets the anonymous-account text, while
    /// a row with a null play session is skipped. Both columns must exist in the table, or the
    /// indexer throws.
    /// </summary>
    public static void SetHolderName(DataTable dataTable, String columnHolderName, string columnPlaySession)
    {
      foreach (DataRow _row in dataTable.Rows)
      {
        if (_row[columnPlaySession] != null && _row[columnPlaySession].ToString() != string.Empty)
        {
          if (_row[columnHolderName] == null || _row[columnHolderName].ToString() == string.Empty)
          {
            _row[columnHolderName] = Resource.String("STR_UC_CARD_ANONYMOUS_ACCOUNT");
          }
        }
      }
    }

    private DataTable GetTerminalIds(HotSeat HotSeat)
    {
      DataTableTerminalsGroups dtGroups;
      // GroupsService expands the terminal configuration XML into one row per SAS terminal and
      // returns it through dtGroups.
      GroupsService.GetTerminalListFromXml(HotSeat.Terminals.ToXml(), out dtGroups, EXPLOIT_ELEMENT_TYPE.SAS_TERMINAL);

      // The primary key is cleared first, because Columns.Remove throws for a column that is part
      // of a constraint. Each named column must exist, or Remove throws as well.
      dtGroups.PrimaryKey = null;

      dtGroups.Columns.Remove("MASTER_ID");
      dtGroups.Columns.Remove("TYPE");
      dtGroups.Columns.Remove("ENABLED");
      dtGroups.Columns.Remove("PARENT_ID");
      dtGroups.Columns.Remove("PARENT_TYPE");

      // The remaining columns are what the constructor serialises into the Terminal elements of
      // TerminalIds.
      return dtGroups;
    }

    private Boolean DB_UpdateHotSeatExecution(SqlTransaction SqlTrx)
    {
      if (this.DB_Update(SqlTrx))
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Writes only the status and a fresh last-update time. It returns true only when exactly one
    /// row is affected, so an Id with no row returns false and is logged.
    /// </summary>
    internal override Boolean DB_Update(SqlTransaction SqlTrx)
    {
      StringBuilder _sb = new StringBuilder();
      try
      {
        _sb.AppendLine("UPDATE   HOT_SEAT_EXECUTIONS                    ");
        _sb.AppendLine("   SET   HSE_STATUS = @pStatus                  ");
        _sb.AppendLine("       , HSE_LAST_UPDATE = @pDateUpdated        ");
        _sb.AppendLine(" WHERE   HSE_ID = @pHotSeatExecutionId          ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = ExecutionStatus;
          _sql_cmd.Parameters.Add("@pDateUpdated", SqlDbType.DateTime).Value = WGDB.Now;
          _sql_cmd.Parameters.Add("@pHotSeatExecutionId", SqlDbType.BigInt).Value = Id;

          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error(string.Format("HotseatExecution.DB_Update -> HotseatExecution ID: {0}", Id));
        Log.Exception(_ex);
      }

      Log.Error(string.Format("HotseatExecution.DB_Update -> HotseatExecution ID: {0}", Id));

      return false;
    }

    /// <summary>
    /// Joins the execution to its hot seat only when the ISO code and the gender, date-of-birth,
    /// level and VIP filters are all equal. A missing hot seat or any mismatch gives no row and a
    /// false result. NULL never equals NULL in the join, so a null filter on either side also
    /// counts as different. Dates and flags are not compared.
    /// </summary>
    private bool DB_IsSameHotSeatConfiguration(SqlTransaction sqlTrx)
    {
      bool _result;
      try
      {
        string _terminalsExec = String.Empty;
        string _terminalsConf = String.Empty;
        _result = false;

        StringBuilder _sb = new StringBuilder();

        _sb.AppendLine("SELECT ISNULL(A.HSE_TERMINALS,'') A_TERMINALS, ISNULL(B.HS_TERMINALS,'') B_TERMINALS    ");
        _sb.AppendLine("FROM HOT_SEAT_EXECUTIONS A                                                              ");
        _sb.AppendLine("INNER JOIN HOT_SEATS B ON A.HSE_HOT_SEAT_ID = B.HS_ID                                   ");
        _sb.AppendLine("  AND A.HSE_ISO_CODE = B.HS_ISO_CODE                                                    ");
        _sb.AppendLine("  AND A.HSE_BY_GENDER = B.HS_BY_GENDER                                                  ");
        _sb.AppendLine("  AND A.HSE_BY_DATE_OF_BIRTH = B.HS_BY_DATE_OF_BIRTH                                    ");
        _sb.AppendLine("  AND A.HSE_BY_LEVEL = B.HS_BY_LEVEL                                                    ");
        _sb.AppendLine("  AND A.HSE_VIP = B.HS_VIP                                                              ");
        _sb.AppendLine("WHERE A.HSE_ID = @pHotSeatExecutionId                                                   ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), sqlTrx.Connection, sqlTrx))
        {
          _sql_cmd.Parameters.Add("@pHotSeatExecutionId", SqlDbType.BigInt).Value = Id;
          using (SqlDataReader reader = _sql_cmd.ExecuteReader())
          {
            if (reader.Read())
            {
              // Both values are wrapped in ISNULL(...,''), so the casts never meet DBNull; a null
              // column reaches the terminal comparison as an empty string.
              _terminalsExec = (String)reader["A_TERMINALS"];
              _terminalsConf = (String)reader["B_TERMINALS"];
              _result = true;
            }
          }
        }

        // The terminal lists are compared only when the scalar filters already match.
        if (_result)
        {
          _result = this.IsSameHotSeatConfigurationTerminals(_terminalsExec, _terminalsConf);
        }

      }
      catch (Exception _ex)
      {
        _result = false;
        Log.Exception(_ex);
      }

      return _result;
    }

    /// <summary>
    /// Parses both XML texts into TerminalList objects and leaves the meaning of equality to
    /// TerminalList.Equals, so two texts that differ in form can still compare as equal.
    /// </summary>
    private bool IsSameHotSeatConfigurationTerminals(String execTerminals, String confTerminals)
    {
      TerminalList _terminalListExec = new TerminalList();
      TerminalList _terminalListConf = new TerminalList();

      _terminalListExec.FromXml(execTerminals);
      _terminalListConf.FromXml(confTerminals);

      return _terminalListExec.Equals(_terminalListConf);
    }

    #endregion
  }
}
