/*
 * Records one run of a hot seat as a row of HOT_SEAT_EXECUTIONS, keeping a copy of the hot seat's
 * filters, terminal selection and flags so the run can later be shown or compared with the current
 * hot seat. A new run is built from a HotSeat, which fixes its dates and expands the terminal
 * selection into an XML list of terminal ids. Save then inserts the run with its flags or, once it
 * has an id, rewrites only its status and last update. The id constructor reads the row back,
 * rebuilds a HotSeat from the stored columns and reloads the flag tables. Methods taking a
 * SqlTransaction run inside the caller's transaction, while the parameterless readers open their
 * own DB_TRX.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using WELVOLIA.Common.HotSeats;
using WELVOLIA.Common.Jackpot;
using System.IO;

namespace WELVOLIA.Common.HotSeats
{
  public class HotSeatExecution : HotSeatBase
  {
    #region DataBase Properties
    /// <summary>
    /// Ordinals into the reader built by DB_GetHotSeatExecutionQuery_Select. Each must match the
    /// position of its column in that SELECT list, because the mapper reads by position rather than
    /// by name or alias.
    /// </summary>
    private const Int32 DB_HSE_ID = 0;
    private const Int32 DB_HSE_HOT_SEAT_ID = 1;
    private const Int32 DB_HSE_STATUS = 2;
    private const Int32 DB_HSE_DATETIME = 3;
    private const Int32 DB_HSE_START_DATE = 4;
    private const Int32 DB_HSE_END_DATE = 5;
    private const Int32 DB_HSE_ISO_CODE = 6;
    private const Int32 DB_HSE_TERMINALS = 7;
    private const Int32 DB_HSE_BY_GENDER = 8;
    private const Int32 DB_HSE_BY_DATE_OF_BIRTH = 9;
    private const Int32 DB_HSE_BY_LEVEL = 10;
    private const Int32 DB_HSE_VIP = 11;
    private const Int32 DB_HSE_LAST_UPDATE = 12;
    private const Int32 DB_HSE_TERMINAL_IDS = 13;
    #endregion

    #region Public Properties
    public ExecuteHotSeatStatus ExecutionStatus { get; set; }
    public DateTime ExecutionDate { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public HotSeat HotSeat { get; set; }
    /// <summary>
    /// XML of the resolved terminal ids captured when the run was built. It stays null when no
    /// terminal table was produced, and becomes an empty string after loading a row whose column is
    /// NULL.
    /// </summary>
    public string TerminalIds { get; set; }
    /// <summary>
    /// Set only when a row is loaded, from a lookup by execution id rather than from a column of
    /// the row.
    /// </summary>
    public TerminalList.TerminalListType TerminalFilterType { get; set; }
    /// <summary>
    /// Terminal table behind TerminalIds; once the constructor adds it to its DataSet, it belongs
    /// to that DataSet.
    /// </summary>
    protected DataTable dtTerminalIds { get; set; }

    #endregion

    #region Constructor
    /// <summary>
    /// Starts an unsaved run: Id -1 sends the first Save down the insert path, and the status
    /// starts as PendingValidation. The dates come from the argument, but the HotSeat kept here is
    /// a new instance built from its id. The insert and flag save later read filters, terminals and
    /// flags from that instance, not from the argument.
    /// </summary>
    public HotSeatExecution(HotSeat HotSeat)
    {
      dtTerminalIds = new DataTable();
      StringWriter hotSeatterminalIds = new StringWriter();
      DataSet hotSeatData = new DataSet();

      Id = -1;
      ExecutionStatus = ExecuteHotSeatStatus.PendingValidation;
      ExecutionDate = WGDB.Now;
      StartDate = HotSeat.StartDate;
      EndDate = HotSeat.EndDate;
      this.HotSeat = new HotSeat(HotSeat.Id);

      // Create a Terminal XML list
      if (HotSeat.Terminals.ListType == TerminalList.TerminalListType.AllTerminals)
      {
        // With an all-terminals selection the hot seat's full terminal table is used as it is;
        // otherwise the selection XML is expanded into ids by GetTerminalIds.
        dtTerminalIds = HotSeat.AllTerminals;
      }
      else
      {
        dtTerminalIds = GetTerminalIds(HotSeat);
      }

      // Convert Datatable terminal ids to XML.
      if (dtTerminalIds != null)
      {
        // The names shape the XML: a root element TerminalIds with one Terminal element per row,
        // and each remaining column as a child element. IgnoreSchema leaves out the inline XSD. A
        // DataTable can belong to only one DataSet, so Add throws if the table already sits in
        // another one.
        hotSeatData.DataSetName = "TerminalIds";
        dtTerminalIds.TableName = "Terminal";
        hotSeatData.Tables.Add(dtTerminalIds);
        hotSeatData.WriteXml(hotSeatterminalIds, XmlWriteMode.IgnoreSchema);

        TerminalIds = hotSeatterminalIds.ToString();
      }

    }

    /// <summary>
    /// Loads a stored run. A failed load is only logged, so the object is still returned with
    /// whatever fields were mapped and the rest at their defaults; callers can only tell by looking
    /// at those fields.
    /// </summary>
    public HotSeatExecution(Int64 hotSeatExecutionId)
    {
      if (!DB_GetHotSeatExecutionByID(hotSeatExecutionId))
      {
        Log.Error(String.Format("Error on load HotSeatExecution. HotSeatExecutionId {0}", hotSeatExecutionId));
      }
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// An Id below zero means the run was never stored. The row is inserted first so that the flags
    /// can be written under the new id. A stored run gets only its status and last update
    /// rewritten; filters, terminals and flags are not saved again.
    /// </summary>
    public override Boolean Save(SqlTransaction SqlTrx)
    {
      if (Id < 0)
      {
        if (!DB_Insert(SqlTrx))
        {
          return false;
        }
        return SaveFlags(SqlTrx);
      }

      return UpdateStatus(SqlTrx);
    }

    /// <summary>
    /// Uses the current Id for every flag row, so it must run after DB_Insert has set it.
    /// </summary>
    public Boolean SaveFlags(SqlTransaction SqlTrx)
    {
      return DB_SaveHotSeatExecutionFlags(SqlTrx);
    }

    /// <summary>
    /// Opens its own transaction and reads by the current Id; see DB_GetWinnerDetail for the row
    /// shape.
    /// </summary>
    public DataTable GetWinnerDetail()
    {
      using (DB_TRX _sqlTrx = new DB_TRX())
      {
        return DB_GetWinnerDetail(this.Id, _sqlTrx.SqlTransaction);
      }
    }

    /// <summary>
    /// Opens its own transaction and reads by the current Id; the result mixes awarded and required
    /// flags.
    /// </summary>
    public DataTable GetFlags()
    {
      using (DB_TRX _sqlTrx = new DB_TRX())
      {
        return DB_GetFlags(this.Id, _sqlTrx.SqlTransaction);
      }
    }

    public Boolean UpdateStatus(SqlTransaction SqlTrx)
    {
      return DB_UpdateHotSeatExecution(SqlTrx);
    }

    /// <summary>
    /// True only when the stored hot seat still has the same filters and an equal terminal list as
    /// this run; any failure also yields false.
    /// </summary>
    public Boolean IsSameHotSeatConfiguration()
    {
      Boolean _is_same_configuration_parameters = false;

      using (DB_TRX _sqlTrx = new DB_TRX())
      {
        _is_same_configuration_parameters = DB_IsSameHotSeatConfiguration(_sqlTrx.SqlTransaction);
      }

      return _is_same_configuration_parameters;
    }
    

    #endregion

    #region Private & Internal Methods
    /// <summary>
    /// This saves through Save, so it takes the same insert or update path; the caller commits the
    /// transaction.
    /// </summary>
    internal override Boolean DB_Save(SqlTransaction SqlTrx)
    {
      if (!Save(SqlTrx))
      {
        return false;
      }

      return true;

    }

    internal override Boolean DB_Insert(SqlTransaction SqlTrx)
    {
      SqlParameter _param;
      StringBuilder _sb;
      String _terminals;

      _sb = new StringBuilder();

      try
      {
        _sb.AppendLine("	INSERT INTO [DBO].[HOT_SEAT_EXECUTIONS]      ");
        _sb.AppendLine("              ([HSE_STATUS]                    ");
        _sb.AppendLine("              ,[HSE_HOT_SEAT_ID]               ");
        _sb.AppendLine("              ,[HSE_DATETIME]                  ");
        _sb.AppendLine("              ,[HSE_START_DATE]                ");
        _sb.AppendLine("              ,[HSE_END_DATE]                  ");
        _sb.AppendLine("              ,[HSE_ISO_CODE]                  ");
        _sb.AppendLine("              ,[HSE_TERMINALS]                 ");
        _sb.AppendLine("              ,[HSE_BY_GENDER]                 ");
        _sb.AppendLine("              ,[HSE_BY_DATE_OF_BIRTH]          ");
        _sb.AppendLine("              ,[HSE_BY_LEVEL]                  ");
        _sb.AppendLine("              ,[HSE_VIP]                       ");
        _sb.AppendLine("              ,[HSE_LAST_UPDATE]               ");
        _sb.AppendLine("              ,[HSE_TERMINAL_IDS])             ");
        _sb.AppendLine("        VALUES                                 ");
        _sb.AppendLine("              (@pStatus                        ");
        _sb.AppendLine("              ,@pHotseatid                     ");
        _sb.AppendLine("              ,@pDatetime                      ");
        _sb.AppendLine("              ,@pStart_date                    ");
        _sb.AppendLine("              ,@pEnd_date                      ");
        _sb.AppendLine("              ,@pIso_code                      ");
        _sb.AppendLine("              ,@pTerminals                     ");
        _sb.AppendLine("              ,@pBy_gender                     ");
        _sb.AppendLine("              ,@pBy_date_of_birth              ");
        _sb.AppendLine("              ,@pBy_level                      ");
        _sb.AppendLine("              ,@pVip                           ");
        _sb.AppendLine("              ,@pLastUpdate                    ");
        _sb.AppendLine("              ,@pTerminalids)                  ");
        // SCOPE_IDENTITY returns the identity generated by the INSERT above in this batch, so it
        // is not affected by inserts on other connections.
        _sb.AppendLine(" SET     @pId = SCOPE_IDENTITY()               ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          // HSE_TERMINALS holds the selection definition as XML, while HSE_TERMINAL_IDS holds the
          // expanded ids. DB_IsSameHotSeatConfiguration later compares the former with
          // HOT_SEATS.HS_TERMINALS.
          _terminals = HotSeat.Terminals.ToXml();

          // SqlClient binds parameters by name, so they need not be added in the order of the
          // column list.
          _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = ExecutionStatus;
          _cmd.Parameters.Add("@pHotseatid", SqlDbType.Int).Value = HotSeat.Id;
          _cmd.Parameters.Add("@pDatetime", SqlDbType.DateTime).Value = ExecutionDate;
          _cmd.Parameters.Add("@pStart_date", SqlDbType.DateTime).Value = StartDate;
          _cmd.Parameters.Add("@pEnd_date", SqlDbType.DateTime).Value = EndDate;
          _cmd.Parameters.Add("@pIso_code", SqlDbType.NVarChar).Value = HotSeat.IsoCode;

          if (_terminals != null)
          {
            _cmd.Parameters.Add("@pTerminals", SqlDbType.Xml).Value = _terminals;
          }
          else
          {
            _cmd.Parameters.Add("@pTerminals", SqlDbType.Xml).Value = DBNull.Value;
          }

          // TerminalIds stays null when no terminal table was produced. It is then stored as SQL
          // NULL.
          _cmd.Parameters.Add("@pTerminalids", SqlDbType.Xml).Value = (Object)TerminalIds ?? DBNull.Value;
          _cmd.Parameters.Add("@pBy_gender", SqlDbType.Int).Value = HotSeat.Gender;
          _cmd.Parameters.Add("@pBy_date_of_birth", SqlDbType.Int).Value = HotSeat.DateOfBirthFilter;
          _cmd.Parameters.Add("@pBy_level", SqlDbType.Int).Value = HotSeat.Level;
          // Vip is stored as its integer value; the mapper casts it back to AwardCustomerVipType.
          _cmd.Parameters.Add("@pVip", SqlDbType.Int).Value = (Int32)HotSeat.Vip;
          _cmd.Parameters.Add("@pLastUpdate", SqlDbType.DateTime).Value = WGDB.Now;

          // @pId is declared Int, so the identity comes back boxed as a 32-bit value and is
          // unboxed with an Int32 cast below.
          _param = new SqlParameter("@pId", SqlDbType.Int);
          _param.Direction = ParameterDirection.Output;

          _cmd.Parameters.Add(_param);

          if (_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error(String.Format("HotSeatExecution.DB_Insert -> HotSeatId: {0}", Id));

            return false;
          }

          Id = (Int32)_param.Value;
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("HotSeatExecution.DB_Insert -> HotSeatId: {0}", Id));
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Writes the awarded flags, then the required flags, with one INSERT per row, each tagged with
    /// the execution Id. Each row must carry HSF_FLAG_ID and HSF_FLAG_COUNT columns. The first
    /// insert that does not report one row stops the method with false, and any earlier inserts
    /// stay in the caller's transaction.
    /// </summary>
    private Boolean DB_SaveHotSeatExecutionFlags(SqlTransaction SqlTrx)
    {
      try
      {
        // Nothing is saved only when there are neither awarded nor required flags.
        if ((this.HotSeat.FlagsAwarded == null || this.HotSeat.FlagsAwarded.Rows.Count == 0)
            && (this.HotSeat.FlagsRequired == null || this.HotSeat.FlagsRequired.Rows.Count == 0))
        {
          // Returning true here lets Save succeed for hot seats that have no flags.
          return true;
        }

        foreach (DataRow _flags in HotSeat.FlagsAwarded.Rows)
        {
          using (SqlCommand _cmd = new SqlCommand(DB_GetFlagInsert(), SqlTrx.Connection, SqlTrx))
          {
            _cmd.Parameters.Add("@pExecutionID", SqlDbType.BigInt).Value = Id;
            _cmd.Parameters.Add("@pFlagType", SqlDbType.Int).Value = HOT_SEAT_FLAG_TYPE.AWARDED;
            _cmd.Parameters.Add("@pFlagId", SqlDbType.Int).Value = _flags["HSF_FLAG_ID"];
            _cmd.Parameters.Add("@pFlagCount", SqlDbType.Int).Value = _flags["HSF_FLAG_COUNT"];

            if (_cmd.ExecuteNonQuery() != 1)
            {
              Log.Error(String.Format("HotSeatExecution.DB_SaveHotSeatExecutionFlags -> HotSeatExecutionId: {0}", Id));

              return false;
            }
          }
        }

        // A null FlagsRequired is replaced by an empty table, so the loop then does nothing.
        foreach (DataRow _flags in (HotSeat.FlagsRequired ?? new DataTable()).Rows)
        {
          using (SqlCommand _cmd = new SqlCommand(DB_GetFlagInsert(), SqlTrx.Connection, SqlTrx))
          {
            _cmd.Parameters.Add("@pExecutionID", SqlDbType.BigInt).Value = Id;
            _cmd.Parameters.Add("@pFlagType", SqlDbType.Int).Value = HOT_SEAT_FLAG_TYPE.REQUIRED;
            _cmd.Parameters.Add("@pFlagId", SqlDbType.Int).Value = _flags["HSF_FLAG_ID"];
            _cmd.Parameters.Add("@pFlagCount", SqlDbType.Int).Value = _flags["HSF_FLAG_COUNT"];

            if (_cmd.ExecuteNonQuery() != 1)
            {
              Log.Error(String.Format("HotSeatExecution.DB_SaveHotSeatExecutionFlags -> HotSeatExecutionId: {0}", Id));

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
    /// Both flag types use this INSERT text; HSEF_TYPE tells them apart.
    /// </summary>
    private String DB_GetFlagInsert()
    {
      StringBuilder _sb;
      _sb = new StringBuilder();

      _sb.AppendLine("	INSERT INTO [DBO].[HOT_SEAT_EXECUTIONS_FLAGS] ");
      _sb.AppendLine("              ([HSEF_HOT_SEAT_EXECUTION_ID]     ");
      _sb.AppendLine("              ,[HSEF_TYPE]                      ");
      _sb.AppendLine("              ,[HSEF_FLAG_ID]                   ");
      _sb.AppendLine("              ,[HSEF_FLAG_COUNT]  )             ");
      _sb.AppendLine("        VALUES                                  ");
      _sb.AppendLine("              (@pExecutionID                    ");
      _sb.AppendLine("              ,@pFlagType                       ");
      _sb.AppendLine("              ,@pFlagId                         ");
      _sb.AppendLine("              ,@pFlagCount   )                  ");

      return _sb.ToString();
    }

    /// <summary>
    /// Opens a transaction just for the load.
    /// </summary>
    private Boolean DB_GetHotSeatExecutionByID(Int64 HotSeatExecutionId)
    {
      using (DB_TRX _sql_trx = new DB_TRX())
      {
        return DB_GetHotSeatExecutionByID(HotSeatExecutionId, _sql_trx.SqlTransaction);
      }
    }

    /// <summary>
    /// Maps only the first row returned onto this object, then loads the flags. If no row matches,
    /// HotSeat was never set, so the flag load dereferences null. That exception is caught here,
    /// and the method returns false.
    /// </summary>
    private Boolean DB_GetHotSeatExecutionByID(Int64 HotSeatExecutionId, SqlTransaction SqlTrx)
    {
      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(DB_GetHotSeatExecutionQuery_Select(HOTSEAT_FILTER_TYPE.BY_ID), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pHotSeatExecutionId", SqlDbType.Int).Value = HotSeatExecutionId;

          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {
            if (_sql_reader.Read())
            {
              if (!DB_HotSeatExecutionDataMapper(_sql_reader))
              {
                return false;
              }
            }
          }

          return DB_GetHotSeatExecutionFlags(SqlTrx);
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// The column order here fixes the DB_HSE_* ordinals. The ISNULL wrappers turn NULL filters
    /// into 0 and NULL terminals into '', so the mapper can read those columns without null checks.
    /// The aliases are never used, because reads go by ordinal.
    /// </summary>
    private String DB_GetHotSeatExecutionQuery_Select(HOTSEAT_FILTER_TYPE Filter)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine("    SELECT   HSE_ID                                              ");
      _sb.AppendLine("           , HSE_HOT_SEAT_ID                                     ");
      _sb.AppendLine("           , HSE_STATUS                                          ");
      _sb.AppendLine("           , HSE_DATETIME                                        ");
      _sb.AppendLine("           , HSE_START_DATE                                      ");
      _sb.AppendLine("           , HSE_END_DATE                                        ");
      _sb.AppendLine("           , HSE_ISO_CODE                                        ");
      _sb.AppendLine("           , ISNULL(HSE_TERMINALS, '') HS_TERMINAL               ");
      _sb.AppendLine("           , ISNULL(HSE_BY_GENDER, 0) HS_BY_GENDER               ");
      _sb.AppendLine("           , ISNULL(HSE_BY_DATE_OF_BIRTH, 0) HS_BY_DATE_OF_BIRTH ");
      _sb.AppendLine("           , ISNULL(HSE_BY_LEVEL, 0) HS_BY_LEVEL                 ");
      _sb.AppendLine("           , ISNULL(HSE_VIP, 0) HS_VIP                           ");
      _sb.AppendLine("           , HSE_LAST_UPDATE                                     ");
      _sb.AppendLine("           , HSE_TERMINAL_IDS                                    ");
      _sb.AppendLine("      FROM   HOT_SEAT_EXECUTIONS                                         ");
      _sb.AppendLine(DB_GetHotSeatExecutionFilterSQL(Filter));

      return _sb.ToString();
    }

    /// <summary>
    /// Only BY_ID adds a WHERE clause; any other filter gives no clause, and the SELECT then
    /// returns every row.
    /// </summary>
    private String DB_GetHotSeatExecutionFilterSQL(HOTSEAT_FILTER_TYPE Filter)
    {
      switch (Filter)
      {
        case HOTSEAT_FILTER_TYPE.BY_ID:
          return "   WHERE HSE_ID = @pHotSeatExecutionId";
        default:
          return String.Empty;
      }
    }

    private Boolean DB_HotSeatExecutionDataMapper(SqlDataReader SqlReader)
    {
      return DB_HotSeatExecutionDataMapper(this, SqlReader);
    }

    /// <summary>
    /// Copies one reader row onto the given run and rebuilds its HotSeat from the stored columns.
    /// The HotSeat therefore shows the filters saved with the run, not the hot seat's current
    /// setup. HSE_ID and HSE_HOT_SEAT_ID are read as Int64 and the filter columns as Int32, so a
    /// different column type makes the Get call throw, which lands in the catch.
    /// </summary>
    private Boolean DB_HotSeatExecutionDataMapper(HotSeatExecution HotSeatExecution, SqlDataReader SqlReader)
    {
      try
      {
        HotSeatExecution.Id = SqlReader.GetInt64(DB_HSE_ID);
        HotSeatExecution.ExecutionStatus = (ExecuteHotSeatStatus)SqlReader.GetInt32(DB_HSE_STATUS);
        HotSeatExecution.ExecutionDate = SqlReader.GetDateTime(DB_HSE_DATETIME);
        HotSeatExecution.StartDate = SqlReader.GetDateTime(DB_HSE_START_DATE);
        HotSeatExecution.EndDate = SqlReader.GetDateTime(DB_HSE_END_DATE);
        // A NULL last update becomes WGDB.MinDate, and NULL terminal ids become an empty string.
        HotSeatExecution.LastUpdate = SqlReader.IsDBNull(DB_HSE_LAST_UPDATE) ? WGDB.MinDate : SqlReader.GetDateTime(DB_HSE_LAST_UPDATE);
        HotSeatExecution.TerminalIds = SqlReader.IsDBNull(DB_HSE_TERMINAL_IDS) ? String.Empty : SqlReader.GetString(DB_HSE_TERMINAL_IDS);
        // The filter type is looked up through HotSeatConfiguration by the execution id, not read
        // from this row.
        HotSeatExecution.TerminalFilterType = (TerminalList.TerminalListType)HotSeatConfiguration.GetTerminalsFilterType(HotSeatExecution.Id);

        // The HotSeat built from the id then has its fields overwritten with the values stored
        // with the run.
        HotSeatExecution.HotSeat = new HotSeat(SqlReader.GetInt64(DB_HSE_HOT_SEAT_ID));
        HotSeatExecution.HotSeat.Id = SqlReader.GetInt64(DB_HSE_HOT_SEAT_ID);
        HotSeatExecution.HotSeat.IsoCode = SqlReader.GetString(DB_HSE_ISO_CODE);
        HotSeatExecution.HotSeat.Gender = (GENDER)(SqlReader.IsDBNull(DB_HSE_BY_GENDER) ? 0 : SqlReader.GetInt32(DB_HSE_BY_GENDER));
        HotSeatExecution.HotSeat.DateOfBirthFilter = SqlReader.GetInt32(DB_HSE_BY_DATE_OF_BIRTH);
        HotSeatExecution.HotSeat.Vip = (Jackpot.PrizeAwards.AwardCustomerVipType)(SqlReader.IsDBNull(DB_HSE_VIP) ? 0 : SqlReader.GetInt32(DB_HSE_VIP));
        HotSeatExecution.HotSeat.Level = SqlReader.GetInt32(DB_HSE_BY_LEVEL);
        // LevelList is derived from Level, so Level must be assigned first; SetAgeFilters runs
        // only after all filter fields are assigned.
        HotSeatExecution.HotSeat.LevelList = HotSeatExecution.HotSeat.GetLevelList(HotSeatExecution.HotSeat.ConvertLevel(HotSeatExecution.HotSeat.Level));
        HotSeatExecution.HotSeat.SetAgeFilters();

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error("Error on DB_HotSeatExecutionDataMapper");
        Log.Exception(_ex);
      }


      // This clears only the local parameter; the caller's object keeps the fields assigned before
      // the failure.
      HotSeatExecution = null;
      return false;

    }

    /// <summary>
    /// Both flag tables are reset before the query, so after a failed read they are empty rather
    /// than holding old rows. HotSeat must already be set, because these assignments sit outside
    /// the try.
    /// </summary>
    private Boolean DB_GetHotSeatExecutionFlags(SqlTransaction Trx)
    {
      StringBuilder _sb;
      DataSet _ds = new DataSet();
      HotSeat.FlagsAwarded = new DataTable();
      HotSeat.FlagsRequired = new DataTable();

      try
      {

        // Two SELECTs run in one batch, so Fill puts the awarded flags in Tables[0] and the
        // required flags in Tables[1], each ordered by flag id. Their columns come back as
        // HSEF_FLAG_ID and HSEF_FLAG_COUNT.
        _sb = new StringBuilder();
        _sb.AppendLine("SELECT   HSEF_FLAG_ID                                       ");
        _sb.AppendLine("       , HSEF_FLAG_COUNT                                    ");
        _sb.AppendLine("  FROM   HOT_SEAT_EXECUTIONS_FLAGS                          ");
        _sb.AppendLine("  WHERE  HSEF_HOT_SEAT_EXECUTION_ID = @pHotSeatExecutionId  ");
        _sb.AppendLine("    AND  HSEF_TYPE = @pAwarded                              ");
        _sb.AppendLine("  ORDER  BY  HSEF_FLAG_ID                                   ");
        _sb.AppendLine("SELECT   HSEF_FLAG_ID                                       ");
        _sb.AppendLine("       , HSEF_FLAG_COUNT                                    ");
        _sb.AppendLine("  FROM   HOT_SEAT_EXECUTIONS_FLAGS                          ");
        _sb.AppendLine("  WHERE  HSEF_HOT_SEAT_EXECUTION_ID = @pHotSeatExecutionId  ");
        _sb.AppendLine("    AND  HSEF_TYPE = @pRequired                             ");
        _sb.AppendLine("  ORDER  BY  HSEF_FLAG_ID                                   ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pHotSeatExecutionId", SqlDbType.BigInt).Value = this.Id;
          _cmd.Parameters.Add("@pAwarded", SqlDbType.Int).Value = HOT_SEAT_FLAG_TYPE.AWARDED;
          _cmd.Parameters.Add("@pRequired", SqlDbType.Int).Value = HOT_SEAT_FLAG_TYPE.REQUIRED;

          using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
          {
            _da.Fill(_ds);
          }

          HotSeat.FlagsAwarded = _ds.Tables[0];
          HotSeat.FlagsRequired = _ds.Tables[1];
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
    /// The LEFT JOINs start from the execution row. A run with no winner still returns one row with
    /// NULL terminal and account columns, and a run with several winning participants returns one
    /// row per winner.
    /// </summary>
    private static DataTable DB_GetWinnerDetail(Int64 hotSeatExecutionID, SqlTransaction trx)
    {

      StringBuilder _sb;
      DataTable _dataTable = new DataTable();

      _sb = new StringBuilder();
      _sb.AppendLine(" SELECT TE_PROVIDER_ID                                                                      ");
      _sb.AppendLine(", TE_TERMINAL_ID                                                                            ");
      _sb.AppendLine(", TE_BASE_NAME                                                                              ");
      _sb.AppendLine(", TE_FLOOR_ID                                                                               ");
      _sb.AppendLine(", HSW_ACCOUNT_ID                                                                            ");
      _sb.AppendLine(", AC_HOLDER_NAME                                                                            ");
      _sb.AppendLine(", HSW_PLAY_SESSION_ID                                                                       ");
      _sb.AppendLine("FROM HOT_SEAT_EXECUTIONS                                                                    ");
      _sb.AppendLine("LEFT JOIN HOT_SEATS_PARTICIPANTS ON HSE_ID = HSW_HOT_SEAT_EXECUTION_ID AND HSW_WINNER = 1   ");
      _sb.AppendLine("LEFT JOIN TERMINALS ON HSW_TERMINAL_ID = TE_TERMINAL_ID                                     ");
      _sb.AppendLine("LEFT JOIN ACCOUNTS ON HSW_ACCOUNT_ID = AC_ACCOUNT_ID                                        ");
      _sb.AppendLine("WHERE  HSE_ID = @pHotSeatExecutionID                                                        ");

      using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), trx.Connection, trx))
      {
        _cmd.Parameters.Add("@pHotSeatExecutionID", SqlDbType.BigInt).Value = hotSeatExecutionID;
        using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
        {
          _da.Fill(_dataTable);
        }
      }
      // Rows with a play session but no holder name get the anonymous account label; a row for a
      // run with no winner has a NULL session and is left untouched.
      SetHolderName(_dataTable, "AC_HOLDER_NAME", "HSW_PLAY_SESSION_ID");

      return _dataTable;
    }

    /// <summary>
    /// Inner joins keep only flags that match a FLAGS row. Awarded and required flags come back
    /// mixed with no type column, and a run with no flags gives an empty table.
    /// </summary>
    private static DataTable DB_GetFlags(Int64 hotSeatExecutionID, SqlTransaction trx)
    {
      StringBuilder _sb;
      DataTable _dataTable = new DataTable();

      _sb = new StringBuilder();
      _sb.AppendLine("SELECT FL_COLOR, FL_NAME, HSEF_FLAG_COUNT                                ");
      _sb.AppendLine("FROM HOT_SEAT_EXECUTIONS                                                        ");
      _sb.AppendLine("INNER JOIN HOT_SEAT_EXECUTIONS_FLAGS ON HSE_ID = HSEF_HOT_SEAT_EXECUTION_ID     ");
      _sb.AppendLine("INNER JOIN FLAGS F ON HSEF_FLAG_ID = F.FL_FLAG_ID                               ");
      _sb.AppendLine("WHERE HSE_ID = @pHotSeatExecutionID                                             ");

      using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), trx.Connection, trx))
      {
        _cmd.Parameters.Add("@pHotSeatExecutionID", SqlDbType.BigInt).Value = hotSeatExecutionID;
        using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
        {
          _da.Fill(_dataTable);
        }
      }
      return _dataTable;
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Fills columnHolderName with the localized anonymous-account string on rows that have a play
    /// session but no holder name; both named columns must exist. A DBNull cell's ToString() is
    /// empty, so database NULLs count as empty. For example, session 42 with a NULL name gets the
    /// label, while a NULL session leaves the row as it is.
    /// </summary>
    public static void SetHolderName(DataTable dataTable, String columnHolderName, String columnPlaySession)
    {
      foreach (DataRow _row in dataTable.Rows)
      {
        if (_row[columnPlaySession] != null && _row[columnPlaySession].ToString() != String.Empty)
        {
          if (_row[columnHolderName] == null || _row[columnHolderName].ToString() == String.Empty)
          {
            _row[columnHolderName] = Resource.String("STR_UC_CARD_ANONYMOUS_ACCOUNT");
          }
        }
      }
    }
    #endregion

    /// <summary>
    /// Expands the selection XML into a terminal table through GroupsService, then drops five
    /// columns so only the rest are written into TerminalIds. The primary key is cleared first,
    /// because a column cannot be removed while it is part of the key. Columns.Remove throws when a
    /// column is absent, so the table must have all five.
    /// </summary>
    private DataTable GetTerminalIds(HotSeat HotSeat)
    {
      DataTable _dt;

      GroupsService.GetTerminalListFromXml(HotSeat.Terminals.ToXml(), out _dt, EXPLOIT_ELEMENT_TYPE.JACKPOT);

      _dt.PrimaryKey = null;
      _dt.Columns.Remove("MASTER_ID");
      _dt.Columns.Remove("TYPE");
      _dt.Columns.Remove("ENABLED");
      _dt.Columns.Remove("PARENT_ID");
      _dt.Columns.Remove("PARENT_TYPE");

      return _dt;
    }

    #region UPDATE
    /// <summary>
    /// Thin wrapper that keeps UpdateStatus apart from the overridable DB_Update.
    /// </summary>
    private Boolean DB_UpdateHotSeatExecution(SqlTransaction SqlTrx)
    {
      if (DB_Update(SqlTrx))
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Rewrites only status and last update for the current Id. It returns true only when exactly
    /// one row changes, so an Id with no row, such as -1, gives false after logging.
    /// </summary>
    internal override Boolean DB_Update(SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();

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
        Log.Error(String.Format("HotseatExecution.DB_Update -> HotseatExecution ID: {0}", Id));
        Log.Exception(_ex);
      }

      Log.Error(String.Format("HotseatExecution.DB_Update -> HotseatExecution ID: {0}", Id));

      return false;

    }
    #endregion

    /// <summary>
    /// The join matches only when the stored hot seat still has the same iso code, gender, birth
    /// date, level and VIP values as the run. Any difference, a missing hot seat or a NULL on
    /// either side of one of these comparisons gives no row, and so false. Only when a row is found
    /// are the two terminal XMLs compared.
    /// </summary>
    private Boolean DB_IsSameHotSeatConfiguration(SqlTransaction sqlTrx)
    {
      Boolean _same_configuration;

      try
      {
        String _exec_terminals = String.Empty;
        String _conf_terminals = String.Empty;
        _same_configuration = false;


        StringBuilder _sb;

        _sb = new StringBuilder();
        // NULL terminal XML is read as an empty string on both sides, so the String casts below
        // never meet DBNull.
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

          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {
            if (_sql_reader.Read())
            {
              _exec_terminals = (String)_sql_reader["A_TERMINALS"];
              _conf_terminals = (String)_sql_reader["B_TERMINALS"];
              _same_configuration = true;
            }
          }
        }

        if (_same_configuration)
        {
          _same_configuration = IsSameHotSeatConfigurationTerminals(_exec_terminals, _conf_terminals);
        }
      }
      catch (Exception _ex)
      {
        _same_configuration = false;
        Log.Exception(_ex);
      }

      return _same_configuration;
    }

    /// <summary>
    /// Parses both terminal XMLs into TerminalList objects and leaves the comparison to
    /// TerminalList.Equals.
    /// </summary>
    private Boolean IsSameHotSeatConfigurationTerminals(String execTerminals, String confTerminals)
    {
      TerminalList _executed_terminal_list = new TerminalList();
      TerminalList _new_terminal_list = new TerminalList();

      _executed_terminal_list.FromXml(execTerminals);
      _new_terminal_list.FromXml(confTerminals);

      return _executed_terminal_list.Equals(_new_terminal_list);
    }
    
  }
}
