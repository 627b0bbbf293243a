/*
 * Loads and saves one row of per-weekday from/to values for a jackpot in the
 * JACKPOTS_SETTINGS_AWARDING table. Both Read overloads go through
 * DB_GetJackpotAwardDays_Internal, which builds the SELECT, runs it for one jackpot id and hands
 * the first row to DB_JackpotAwardDaysDataMapper, which fills the properties by column ordinal.
 * DB_Insert and DB_Update write the same properties back inside a caller's transaction. DB_Insert
 * sets Id from the new identity, and DB_Update finds its row by Id, so the object needs an Id from
 * an earlier read or insert before an update can match a row. NULL columns read back as the same
 * defaults the constructor assigns.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace WELVOLIA.Common.Jackpot
{
  //JackpotAwardDays
  public class JackpotAwardDays : JackpotBase
  {
    #region  Members

    /// <summary>
    /// Column ordinals for the reader, matched by position to the column list in
    /// DB_JackpotAwardDaysQuery_Select. Adding, removing or reordering a selected column means
    /// renumbering these, or the mapper reads the wrong field or fails a cast.
    /// </summary>
    private const Int32 DB_ID = 0;
    private const Int32 DB_JACKPOT_ID = 1;
    private const Int32 DB_MONDAY_FROM = 2;
    private const Int32 DB_MONDAY_TO = 3;
    private const Int32 DB_TUESDAY_FROM = 4;
    private const Int32 DB_TUESDAY_TO = 5;
    private const Int32 DB_WEDNESDAY_FROM = 6;
    private const Int32 DB_WEDNESDAY_TO = 7;
    private const Int32 DB_THURSDAY_FROM = 8;
    private const Int32 DB_THURSDAY_TO = 9;
    private const Int32 DB_FRIDAY_FROM = 10;
    private const Int32 DB_FRIDAY_TO = 11;
    private const Int32 DB_SATURDAY_FROM = 12;
    private const Int32 DB_SATURDAY_TO = 13;
    private const Int32 DB_SUNDAY_FROM = 14;
    private const Int32 DB_SUNDAY_TO = 15;
    /// <summary>
    /// Last ordinal. The SELECT returns 17 columns, so the indexes run from 0 to 16.
    /// </summary>
    private const Int32 DB_LAST_UPDATE = 16;


    #endregion

    #region  Properties

    /// <summary>
    /// Foreign key to the owning jackpot. Read and the SELECT filter on it, while DB_Update finds
    /// its row by Id instead.
    /// </summary>
    public Int32 JackpotId { get; set; }
    /// <summary>
    /// Each weekday has a From/To pair. The mapper fills From with 0 and To with
    /// DEFAULT_TIME_TO_VALUE when the column is NULL.
    /// </summary>
    public Int32 MondayFrom { get; set; }
    public Int32 MondayTo { get; set; }
    public Int32 TuesdayFrom { get; set; }
    public Int32 TuesdayTo { get; set; }
    public Int32 WednesdayFrom { get; set; }
    public Int32 WednesdayTo { get; set; }
    public Int32 ThursdayFrom { get; set; }
    public Int32 ThursdayTo { get; set; }
    public Int32 FridayFrom { get; set; }
    public Int32 FridayTo { get; set; }
    public Int32 SaturdayFrom { get; set; }
    public Int32 SaturdayTo { get; set; }
    public Int32 SundayFrom { get; set; }
    public Int32 SundayTo { get; set; }
  
    #endregion

    #region Constructor

    public JackpotAwardDays()
    {
      // -1 means no stored row yet. DB_Insert replaces it with the identity value, and DB_Update
      // with Id -1 matches no row and returns false.
      Id = -1;
      MondayFrom = 0;
      // Every day starts as the same pair: From 0 and To DEFAULT_TIME_TO_VALUE. These match the
      // mapper's NULL fallbacks, so a new object and a row full of NULLs end up with the same
      // values.
      MondayTo = DEFAULT_TIME_TO_VALUE;
      TuesdayFrom = 0;
      TuesdayTo = DEFAULT_TIME_TO_VALUE;
      WednesdayFrom = 0;
      WednesdayTo = DEFAULT_TIME_TO_VALUE;
      ThursdayFrom = 0;
      ThursdayTo = DEFAULT_TIME_TO_VALUE;
      FridayFrom = 0;
      FridayTo = DEFAULT_TIME_TO_VALUE;
      SaturdayFrom = 0;
      SaturdayTo = DEFAULT_TIME_TO_VALUE;
      SundayFrom = 0;
      SundayTo = DEFAULT_TIME_TO_VALUE;
      // WGDB.MinDate marks an unset date. DB_Insert turns a LastUpdate equal to it into SQL NULL,
      // and the mapper turns NULL back into it.
      LastUpdate = WGDB.MinDate;
      LastModification = WGDB.MinDate;
    }//JackpotAwardDays

    #endregion

    #region Public Methods

    /// <summary>
    /// Retrieves Jackpot AwardDays
    /// </summary>
    /// <param name="JackpotId"></param>
    /// <returns></returns>
    public Boolean Read(Int32 JackpotId)
    {
      // Opens its own DB_TRX for the read and disposes it when the method returns, including on
      // the early return from inside the using block.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return DB_GetJackpotAwardDays_Internal(JackpotId, _db_trx.SqlTransaction);
      }
    }//Read
    /// <summary>
    /// Retrieves Jackpot AwardDays with transaction param
    /// </summary>
    /// <param name="JackpotId"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public Boolean Read(Int32 JackpotId, SqlTransaction SqlTrx)
    {
      // Use this overload when the caller already holds a transaction, for example to read in the
      // same unit of work as an insert or update.
      return DB_GetJackpotAwardDays_Internal(JackpotId, SqlTrx);
    }//Read

    /// <summary>
    /// Gets the preformated Hour for each day
    /// </summary>
    /// <returns></returns>
    private DateTime HourInMinutesToDate(Int32 Minutes)
    {
      // Returns midnight of the current WGDB.Now date plus the given minutes. For example, 90
      // gives 01:30 today, and 1440 rolls over to 00:00 tomorrow, because AddMinutes carries into
      // the next day.
      return (new DateTime(WGDB.Now.Year, WGDB.Now.Month, WGDB.Now.Day)).AddMinutes(Minutes);
    }//HourInMinutesToDate

    /// <summary>
    /// Reset Jackpot from DB values
    /// </summary>
    public override void Reset()
    {
        // The base reset runs first, and then this class clears its own key back to -1.
        base.Reset();
        JackpotId = -1;
    } // Reset

    #endregion

    #region private Methods

    /// <summary>
    /// Executes a query of a JackpotAwardDays
    /// </summary>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    private Boolean DB_GetJackpotAwardDays_Internal(Int32 JackpotId, SqlTransaction SqlTrx)
    {
      // Returns true only when a row exists and the mapper succeeds. A missing row, a mapping
      // failure or an exception all return false, so callers cannot tell these cases apart from
      // the result.
      String _sql;

      _sql = DB_JackpotAwardDaysQuery_Select();

      try
      {
        // The command joins the caller's transaction and uses its connection, so SqlTrx must be
        // open and not yet committed or rolled back.
        using (SqlCommand _sql_cmd = new SqlCommand(_sql, SqlTrx.Connection, SqlTrx))
        {
          // The jackpot id is sent as a typed parameter, not concatenated into the SQL text.
          _sql_cmd.Parameters.Add("@pJackpotId", SqlDbType.Int).Value = JackpotId;

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            // Only the first row is read. If several rows share a JSA_JACKPOT_ID, the others are
            // ignored and the order among them is not defined, because the query has no ORDER BY.
            if (_reader.Read())
            {
              // If the mapper fails partway, properties it already set keep their new values,
              // because assignment is not rolled back.
              if (!DB_JackpotAwardDaysDataMapper(_reader))
              {
                return false;
              }

              return true;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        // The exception is logged and swallowed, and control falls through to return false.
        Log.Error(String.Format("JackpotAwardDays.DB_GetJackpot -> JackpotAwardDaysId: {0}", JackpotId));
        Log.Exception(_ex);
      }

      // Reached when no row matched or an exception was caught.
      return false;
    }//DB_GetJackpotAwardDays_Internal

    /// <summary>
    /// Maps de Row to Awarding Days Object
    /// </summary>
    /// <param name="SqlReader"></param>
    /// <returns></returns>
    private Boolean DB_JackpotAwardDaysDataMapper(SqlDataReader SqlReader)
    {
      try
      {
        // Id and JackpotId are read without a NULL check, so a NULL there throws and is caught
        // below, which makes the mapper return false.
        this.Id = SqlReader.GetInt32(DB_ID);
        this.JackpotId = SqlReader.GetInt32(DB_JACKPOT_ID);
        // Properties are assigned in a different order than the columns, which is fine because
        // each read uses an explicit ordinal constant.
        this.FridayFrom = SqlReader.IsDBNull(DB_FRIDAY_FROM) ? 0 : SqlReader.GetInt32(DB_FRIDAY_FROM);
        this.FridayTo = SqlReader.IsDBNull(DB_FRIDAY_TO) ? DEFAULT_TIME_TO_VALUE : SqlReader.GetInt32(DB_FRIDAY_TO);
        this.MondayFrom = SqlReader.IsDBNull(DB_MONDAY_FROM) ? 0 : SqlReader.GetInt32(DB_MONDAY_FROM);
        this.MondayTo = SqlReader.IsDBNull(DB_MONDAY_TO) ? DEFAULT_TIME_TO_VALUE : SqlReader.GetInt32(DB_MONDAY_TO);
        this.TuesdayFrom = SqlReader.IsDBNull(DB_TUESDAY_FROM) ? 0 : SqlReader.GetInt32(DB_TUESDAY_FROM);
        this.TuesdayTo = SqlReader.IsDBNull(DB_TUESDAY_TO) ? DEFAULT_TIME_TO_VALUE : SqlReader.GetInt32(DB_TUESDAY_TO);
        this.WednesdayFrom = SqlReader.IsDBNull(DB_WEDNESDAY_FROM) ? 0 : SqlReader.GetInt32(DB_WEDNESDAY_FROM);
        this.WednesdayTo = SqlReader.IsDBNull(DB_WEDNESDAY_TO) ? DEFAULT_TIME_TO_VALUE : SqlReader.GetInt32(DB_WEDNESDAY_TO);
        this.ThursdayFrom = SqlReader.IsDBNull(DB_THURSDAY_FROM) ? 0 : SqlReader.GetInt32(DB_THURSDAY_FROM);
        this.ThursdayTo = SqlReader.IsDBNull(DB_THURSDAY_TO) ? DEFAULT_TIME_TO_VALUE : SqlReader.GetInt32(DB_THURSDAY_TO);
        this.SaturdayFrom = SqlReader.IsDBNull(DB_SATURDAY_FROM) ? 0 : SqlReader.GetInt32(DB_SATURDAY_FROM);
        this.SaturdayTo = SqlReader.IsDBNull(DB_SATURDAY_TO) ? DEFAULT_TIME_TO_VALUE : SqlReader.GetInt32(DB_SATURDAY_TO);
        this.SundayFrom = SqlReader.IsDBNull(DB_SUNDAY_FROM) ? 0 : SqlReader.GetInt32(DB_SUNDAY_FROM);
        this.SundayTo = SqlReader.IsDBNull(DB_SUNDAY_TO) ? DEFAULT_TIME_TO_VALUE : SqlReader.GetInt32(DB_SUNDAY_TO);
        // A NULL LastUpdate becomes WGDB.MinDate, the same marker DB_Insert converts back to NULL,
        // so the value survives a read and insert round trip.
        this.LastUpdate = SqlReader.IsDBNull(DB_LAST_UPDATE) ? WGDB.MinDate : SqlReader.GetDateTime(DB_LAST_UPDATE);

        return true;
      }
      catch (Exception _ex)
      {
        // Any cast or NULL failure is logged here and reported as false instead of being thrown to
        // the caller.
        Log.Error("Error on DB_JackpotDataMapper");
        Log.Exception(_ex);
      }

      return false;
    }//DB_JackpotAwardDaysDataMapper

    /// <summary>
    /// Returns the string format of SQL Query
    /// </summary>
    /// <returns></returns>
    private String DB_JackpotAwardDaysQuery_Select()
    {
      // Column order in this list defines the DB_* ordinal constants. Keep them in step with each
      // other.
      StringBuilder _sql = new StringBuilder();

      _sql.AppendLine("    SELECT   JSA_ID                       ");
      _sql.AppendLine("           , JSA_JACKPOT_ID               ");
      _sql.AppendLine("           , JSA_MONDAY_FROM              ");
      _sql.AppendLine("           , JSA_MONDAY_TO                ");
      _sql.AppendLine("           , JSA_TUESDAY_FROM             ");
      _sql.AppendLine("           , JSA_TUESDAY_TO               ");
      _sql.AppendLine("           , JSA_WEDNESDAY_FROM           ");
      _sql.AppendLine("           , JSA_WEDNESDAY_TO             ");
      _sql.AppendLine("           , JSA_THURSDAY_FROM            ");
      _sql.AppendLine("           , JSA_THURSDAY_TO              ");
      _sql.AppendLine("           , JSA_FRIDAY_FROM              ");
      _sql.AppendLine("           , JSA_FRIDAY_TO                ");
      _sql.AppendLine("           , JSA_SATURDAY_FROM            ");
      _sql.AppendLine("           , JSA_SATURDAY_TO              ");
      _sql.AppendLine("           , JSA_SUNDAY_FROM              ");
      _sql.AppendLine("           , JSA_SUNDAY_TO                ");
      _sql.AppendLine("           , JSA_LAST_UPDATE              ");
      _sql.AppendLine("      FROM   JACKPOTS_SETTINGS_AWARDING   ");
      // @pJackpotId is bound in DB_GetJackpotAwardDays_Internal.
      _sql.AppendLine("     WHERE   JSA_JACKPOT_ID = @pJackpotId ");

      return _sql.ToString();
    }//DB_JackpotAwardDaysQuery_Select

    #endregion

    #region Override Methods

    /// <summary>
    /// Insert
    /// </summary>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    internal override Boolean DB_Insert(SqlTransaction SqlTrx)
    {
      // JSA_ID is left out of the insert so the database assigns it. The trailing SET statement
      // then returns it through the @pId output parameter.
      StringBuilder _sql;

      try
      {
        _sql = new StringBuilder();
        _sql.AppendLine(" INSERT INTO   JACKPOTS_SETTINGS_AWARDING   ");
        _sql.AppendLine("             ( JSA_JACKPOT_ID               ");
        _sql.AppendLine("             , JSA_MONDAY_FROM              ");
        _sql.AppendLine("             , JSA_MONDAY_TO                ");
        _sql.AppendLine("             , JSA_TUESDAY_FROM             ");
        _sql.AppendLine("             , JSA_TUESDAY_TO               ");
        _sql.AppendLine("             , JSA_WEDNESDAY_FROM           ");
        _sql.AppendLine("             , JSA_WEDNESDAY_TO             ");
        _sql.AppendLine("             , JSA_THURSDAY_FROM            ");
        _sql.AppendLine("             , JSA_THURSDAY_TO              ");
        _sql.AppendLine("             , JSA_FRIDAY_FROM              ");
        _sql.AppendLine("             , JSA_FRIDAY_TO                ");
        _sql.AppendLine("             , JSA_SATURDAY_FROM            ");
        _sql.AppendLine("             , JSA_SATURDAY_TO              ");
        _sql.AppendLine("             , JSA_SUNDAY_FROM              ");
        _sql.AppendLine("             , JSA_SUNDAY_TO                ");
        _sql.AppendLine("             , JSA_LAST_UPDATE      )       ");
        _sql.AppendLine("      VALUES                                ");
        _sql.AppendLine("             ( @pJackpotId                  ");
        _sql.AppendLine("             , @pJackpotMondayFrom          ");
        _sql.AppendLine("             , @pJackpotMondayTo            ");
        _sql.AppendLine("             , @pJackpotTuesdayFrom         ");
        _sql.AppendLine("             , @pJackpotTuesdayTo           ");
        _sql.AppendLine("             , @pJackpotWednesdayFrom       ");
        _sql.AppendLine("             , @pJackpotWednesdayTo         ");
        _sql.AppendLine("             , @pJackpotThursdayFrom        ");
        _sql.AppendLine("             , @pJackpotThursdayTo          ");
        _sql.AppendLine("             , @pJackpotFridayFrom          ");
        _sql.AppendLine("             , @pJackpotFridayTo            ");
        _sql.AppendLine("             , @pJackpotSaturdayFrom        ");
        _sql.AppendLine("             , @pJackpotSaturdayTo          ");
        _sql.AppendLine("             , @pJackpotSundayFrom          ");
        _sql.AppendLine("             , @pJackpotSundayTo            ");
        _sql.AppendLine("             , @pLastUpdate           )     ");
        // SCOPE_IDENTITY returns the identity created in the current scope, so triggers that
        // insert into other tables do not change the value returned.
        _sql.AppendLine(" SET     @pId = SCOPE_IDENTITY()            ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sql.ToString(), SqlTrx.Connection, SqlTrx))
        {
          // Parameters are matched by name, so their order here does not need to match the column
          // order in the INSERT text.
          _sql_cmd.Parameters.Add("@pJackpotId", SqlDbType.Int).Value = JackpotId;
          _sql_cmd.Parameters.Add("@pJackpotMondayTo", SqlDbType.Int).Value = MondayTo;
          _sql_cmd.Parameters.Add("@pJackpotMondayFrom", SqlDbType.Int).Value = MondayFrom;
          _sql_cmd.Parameters.Add("@pJackpotTuesdayTo", SqlDbType.Int).Value = TuesdayTo;
          _sql_cmd.Parameters.Add("@pJackpotTuesdayFrom", SqlDbType.Int).Value = TuesdayFrom;
          _sql_cmd.Parameters.Add("@pJackpotWednesdayTo", SqlDbType.Int).Value = WednesdayTo;
          _sql_cmd.Parameters.Add("@pJackpotWednesdayFrom", SqlDbType.Int).Value = WednesdayFrom;
          _sql_cmd.Parameters.Add("@pJackpotThursdayTo", SqlDbType.Int).Value = ThursdayTo;
          _sql_cmd.Parameters.Add("@pJackpotThursdayFrom", SqlDbType.Int).Value = ThursdayFrom;
          _sql_cmd.Parameters.Add("@pJackpotFridayTo", SqlDbType.Int).Value = FridayTo;
          _sql_cmd.Parameters.Add("@pJackpotFridayFrom", SqlDbType.Int).Value = FridayFrom;
          _sql_cmd.Parameters.Add("@pJackpotSaturdayTo", SqlDbType.Int).Value = SaturdayTo;
          _sql_cmd.Parameters.Add("@pJackpotSaturdayFrom", SqlDbType.Int).Value = SaturdayFrom;
          _sql_cmd.Parameters.Add("@pJackpotSundayTo", SqlDbType.Int).Value = SundayTo;
          _sql_cmd.Parameters.Add("@pJackpotSundayFrom", SqlDbType.Int).Value = SundayFrom;
          // An unset LastUpdate (WGDB.MinDate) is stored as NULL. Any other value is boxed to
          // Object so both branches of the conditional have the same type.
          _sql_cmd.Parameters.Add("@pLastUpdate", SqlDbType.DateTime).Value = LastUpdate == WGDB.MinDate ? DBNull.Value : (Object)LastUpdate;


          // This is an output parameter, so its Value is only filled in after ExecuteNonQuery
          // runs.
          SqlParameter _parameter_id = new SqlParameter("@pId", SqlDbType.Int);
          _parameter_id.Direction = ParameterDirection.Output;
          _sql_cmd.Parameters.Add(_parameter_id);

          // The SET statement does not count as an affected row, so a successful insert reports
          // exactly 1.
          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error(String.Format("JackpotAwardDays.DB_Insert -> JackpotId: {0}", JackpotId));
            return false;
          }

          // Id is overwritten only after a successful insert. On failure it keeps its old value,
          // which is normally -1.
          this.Id = (Int32)_parameter_id.Value;

          return true;
        }
      }
      catch (Exception ex)
      {
        // The exception is logged and swallowed, and the method returns false, leaving the
        // caller's transaction open for the caller to handle.
        Log.Error(String.Format("JackpotAwardDays.DB_Insert -> JackpotId: {0}",  JackpotId));
        Log.Exception(ex);
      }

      return false;
    }//DB_Insert

    /// <summary>
    /// Update
    /// </summary>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    internal override Boolean DB_Update(SqlTransaction SqlTrx)
    {
      StringBuilder _sql;
      try
      {
        _sql = new StringBuilder();
        _sql.AppendLine(" UPDATE   JACKPOTS_SETTINGS_AWARDING                    ");
        // JSA_JACKPOT_ID is rewritten along with the day values, so changing JackpotId before
        // calling DB_Update moves the row to another jackpot.
        _sql.AppendLine("    SET   JSA_JACKPOT_ID      = @pJackpotId             ");
        _sql.AppendLine("        , JSA_MONDAY_FROM     = @pJackpotMondayFrom     ");
        _sql.AppendLine("        , JSA_MONDAY_TO       = @pJackpotMondayTo       ");
        _sql.AppendLine("        , JSA_TUESDAY_FROM    = @pJackpotTuesdayFrom    ");
        _sql.AppendLine("        , JSA_TUESDAY_TO      = @pJackpotTuesdayTo      ");
        _sql.AppendLine("        , JSA_WEDNESDAY_FROM  = @pJackpotWednesdayFrom  ");
        _sql.AppendLine("        , JSA_WEDNESDAY_TO    = @pJackpotWednesdayTo    ");
        _sql.AppendLine("        , JSA_THURSDAY_FROM   = @pJackpotThursdayFrom   ");
        _sql.AppendLine("        , JSA_THURSDAY_TO     = @pJackpotThursdayTo     ");
        _sql.AppendLine("        , JSA_FRIDAY_FROM     = @pJackpotFridayFrom     ");
        _sql.AppendLine("        , JSA_FRIDAY_TO       = @pJackpotFridayTo       ");
        _sql.AppendLine("        , JSA_SATURDAY_FROM   = @pJackpotSaturdayFrom   ");
        _sql.AppendLine("        , JSA_SATURDAY_TO     = @pJackpotSaturdayTo     ");
        _sql.AppendLine("        , JSA_SUNDAY_FROM     = @pJackpotSundayFrom     ");
        _sql.AppendLine("        , JSA_SUNDAY_TO       = @pJackpotSundayTo       ");
        _sql.AppendLine("        , JSA_LAST_UPDATE     = @pLastUpdate            ");
        // The row is found by its own key, not by jackpot id.
        _sql.AppendLine("  WHERE   JSA_ID              = @pId                    ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sql.ToString(), SqlTrx.Connection, SqlTrx))
        {
          // this.Id must come from an earlier Read or DB_Insert. With -1 no row matches, and the
          // method logs an error and returns false.
          _sql_cmd.Parameters.Add("@pId", SqlDbType.Int).Value = this.Id;
          _sql_cmd.Parameters.Add("@pJackpotId", SqlDbType.Int).Value = this.JackpotId;
          _sql_cmd.Parameters.Add("@pJackpotMondayTo", SqlDbType.Int).Value = this.MondayTo;
          _sql_cmd.Parameters.Add("@pJackpotMondayFrom", SqlDbType.Int).Value = this.MondayFrom;
          _sql_cmd.Parameters.Add("@pJackpotTuesdayTo", SqlDbType.Int).Value = this.TuesdayTo;
          _sql_cmd.Parameters.Add("@pJackpotTuesdayFrom", SqlDbType.Int).Value = this.TuesdayFrom;
          _sql_cmd.Parameters.Add("@pJackpotWednesdayTo", SqlDbType.Int).Value = this.WednesdayTo;
          _sql_cmd.Parameters.Add("@pJackpotWednesdayFrom", SqlDbType.Int).Value = this.WednesdayFrom;
          _sql_cmd.Parameters.Add("@pJackpotThursdayTo", SqlDbType.Int).Value = this.ThursdayTo;
          _sql_cmd.Parameters.Add("@pJackpotThursdayFrom", SqlDbType.Int).Value = this.ThursdayFrom;
          _sql_cmd.Parameters.Add("@pJackpotFridayTo", SqlDbType.Int).Value = this.FridayTo;
          _sql_cmd.Parameters.Add("@pJackpotFridayFrom", SqlDbType.Int).Value = this.FridayFrom;
          _sql_cmd.Parameters.Add("@pJackpotSaturdayTo", SqlDbType.Int).Value = this.SaturdayTo;
          _sql_cmd.Parameters.Add("@pJackpotSaturdayFrom", SqlDbType.Int).Value = this.SaturdayFrom;
          _sql_cmd.Parameters.Add("@pJackpotSundayTo", SqlDbType.Int).Value = this.SundayTo;
          _sql_cmd.Parameters.Add("@pJackpotSundayFrom", SqlDbType.Int).Value = this.SundayFrom;
          // The chained assignment first copies LastModification into LastUpdate on this object
          // and then sends that value. LastUpdate therefore changes in memory even if the update
          // later fails, and unlike DB_Insert, WGDB.MinDate is sent as a date rather than NULL.
          _sql_cmd.Parameters.Add("@pLastUpdate", SqlDbType.DateTime).Value = this.LastUpdate = this.LastModification;

          // Exactly one row must change. Zero means no row has this Id.
          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error(String.Format("JackpotAwardDays.DB_Update -> JackpotContributionId: {0}", this.Id));
            return false;
          }

          return true;
        }
      }
      catch (Exception ex)
      {
        // The exception is logged with the row Id and swallowed, and the method returns false.
        Log.Error(String.Format("JackpotAwardDays.DB_Update -> JackpotAwardDaysId: {0}", this.Id));
        Log.Exception(ex);
      }

      return false;
    }//DB_Update

    /// <summary>
    /// Clone JackpotAwardDays to a new variable
    /// </summary>
    /// <returns></returns>
    internal JackpotAwardDays Clone()
    {
      // The object initializer runs after the parameterless constructor, so any property not
      // listed keeps its constructor default. LastModification is not listed, so it stays at
      // WGDB.MinDate in the copy.
      return new JackpotAwardDays()
      {
        Id = this.Id,
        JackpotId = this.JackpotId,
        MondayFrom = this.MondayFrom,
        MondayTo = this.MondayTo,
        TuesdayFrom = this.TuesdayFrom,
        TuesdayTo = this.TuesdayTo,
        WednesdayFrom = this.WednesdayFrom,
        WednesdayTo = this.WednesdayTo,
        ThursdayFrom = this.ThursdayFrom,
        ThursdayTo = this.ThursdayTo,
        FridayFrom = this.FridayFrom,
        FridayTo = this.FridayTo,
        SaturdayFrom = this.SaturdayFrom,
        SaturdayTo = this.SaturdayTo,
        SundayTo = this.SundayTo,
        SundayFrom = this.SundayFrom,
        LastUpdate = LastUpdate
      };
    }//Clone

    #endregion
  }
}
