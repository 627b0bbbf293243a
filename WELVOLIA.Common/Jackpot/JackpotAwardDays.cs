/*
 * Loads and stores one jackpot's weekly awarding schedule: a From and To integer for each day of
 * the week, kept as a row of JACKPOTS_SETTINGS_AWARDING. Read finds the row by jackpot id inside a
 * transaction, and DB_JackpotAwardDaysDataMapper copies its columns into the properties by fixed
 * ordinal. DB_Insert writes a new row and takes back the generated key into Id. DB_Update then
 * rewrites that row by Id, so Id must come from a read or an insert first. The constructor, the
 * mapper and Clone share the same defaults for empty values: From 0, To DEFAULT_TIME_TO_VALUE,
 * dates WGDB.MinDate.
 */
namespace WELVOLIA.Common.Jackpot
{
  using System;
  using System.Data;
  using System.Data.SqlClient;
  using System.Text;
  using Bralavia.Database;
  using Bralavia.Logger;

  /// <summary>
  /// Holds one awarding row; Id, LastUpdate and LastModification come from JackpotBase and are set
  /// here, while JackpotId links the row to its jackpot.
  /// </summary>
  public class JackpotAwardDays : JackpotBase
  {
    #region Class Attributes
    /// <summary>
    /// Column ordinals for the reader, counting from 0, so DB_LAST_UPDATE ends at 16; they must
    /// follow the SELECT list in DB_JackpotAwardDaysQuery_Select column for column, or the mapper
    /// reads the wrong field or throws.
    /// </summary>
    private const Int32 DB_ID = 0;
    private const Int32 DB_JACKPOT_ID = DB_ID + 1;
    private const Int32 DB_MONDAY_FROM = DB_JACKPOT_ID + 1;
    private const Int32 DB_MONDAY_TO = DB_MONDAY_FROM + 1;
    private const Int32 DB_TUESDAY_FROM = DB_MONDAY_TO + 1;
    private const Int32 DB_TUESDAY_TO = DB_TUESDAY_FROM + 1;
    private const Int32 DB_WEDNESDAY_FROM = DB_TUESDAY_TO + 1;
    private const Int32 DB_WEDNESDAY_TO = DB_WEDNESDAY_FROM + 1;
    private const Int32 DB_THURSDAY_FROM = DB_WEDNESDAY_TO + 1;
    private const Int32 DB_THURSDAY_TO = DB_THURSDAY_FROM + 1;
    private const Int32 DB_FRIDAY_FROM = DB_THURSDAY_TO + 1;
    private const Int32 DB_FRIDAY_TO = DB_FRIDAY_FROM + 1;
    private const Int32 DB_SATURDAY_FROM = DB_FRIDAY_TO + 1;
    private const Int32 DB_SATURDAY_TO = DB_SATURDAY_FROM + 1;
    private const Int32 DB_SUNDAY_FROM = DB_SATURDAY_TO + 1;
    private const Int32 DB_SUNDAY_TO = DB_SUNDAY_FROM + 1;
    private const Int32 DB_LAST_UPDATE = DB_SUNDAY_TO + 1;
    #endregion

    #region Properties
    /// <summary>
    /// Foreign key searched by Read; the constructor leaves it at 0, while Reset sets it to -1.
    /// </summary>
    public int JackpotId { get; set; }

    /// <summary>
    /// Each day has a From/To pair written to and read from the matching JSA_ column; no check ties
    /// From to To here.
    /// </summary>
    public int MondayFrom { get; set; }
    public int MondayTo { get; set; }

    public int TuesdayFrom { get; set; }
    public int TuesdayTo { get; set; }

    public int WednesdayFrom { get; set; }
    public int WednesdayTo { get; set; }

    public int ThursdayFrom { get; set; }
    public int ThursdayTo { get; set; }

    public int FridayFrom { get; set; }
    public int FridayTo { get; set; }

    public int SaturdayFrom { get; set; }
    public int SaturdayTo { get; set; }

    public int SundayFrom { get; set; }
    public int SundayTo { get; set; }
    #endregion

    /// <summary>
    /// Sets every day to the full default range so a new object matches what the mapper yields for
    /// NULL columns.
    /// </summary>
    public JackpotAwardDays()
    {
      // -1 marks a row not yet stored; DB_Update with this Id matches no row and returns false.
      Id = -1;
      MondayFrom = 0;
      // The same default the mapper uses when a To column is NULL.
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
     
      // WGDB.MinDate stands for "no date": DB_Insert turns a MinDate LastUpdate into NULL, and the
      // mapper turns NULL back into MinDate.
      LastUpdate = WGDB.MinDate;
      LastModification = WGDB.MinDate;
    }

    /// <summary>
    /// Opens its own DB_TRX for the read and disposes it when the using block ends; returns the
    /// internal read's result.
    /// </summary>
    public Boolean Read(int JackpotId)
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return DB_GetJackpotAwardDays_Internal(JackpotId, _db_trx.SqlTransaction);
      }
    }

    /// <summary>
    /// Reads inside the caller's transaction, so the caller owns its commit and disposal.
    /// </summary>
    public Boolean Read(int JackpotId, SqlTransaction SqlTrx)
    {
      return DB_GetJackpotAwardDays_Internal(JackpotId, SqlTrx);
    }

    /// <summary>
    /// Turns a minute count into a time today: the time part of WGDB.Now is cut to midnight and the
    /// minutes are added, so 90 gives today at 01:30 and 1440 gives tomorrow at 00:00.
    /// </summary>
    private DateTime HourInMinutesToDate(Int32 Minutes)
    {
      DateTime _date = WGDB.Now;
      // Rebuilding the date from year, month and day keeps only the date part of now.
      _date = new DateTime(_date.Year, _date.Month, _date.Day);
      return _date.AddMinutes(Minutes);
    }

    /// <summary>
    /// Clears base state first, then this override sets only JackpotId; the day fields keep their
    /// values.
    /// </summary>
    public override void Reset()
    {
      base.Reset();
      JackpotId = -1;
    }

    #region DB_Metods

    /// <summary>
    ///   Function that gets the award days of one jackpot from DB
    /// </summary>
    /// <param name="JackpotId">Jackpot ID to Get/Query</param>
    /// <param name="SqlTrx">SQL Transaction context</param>
    private Boolean DB_GetJackpotAwardDays_Internal(int JackpotId, SqlTransaction SqlTrx)
    {
      // Returns true only when a row was found and mapped. No row, a mapper failure or any
      // exception yields false, and an exception is logged with the jackpot id. When no row is
      // found the properties stay as they were.
      try
      {
        using (SqlCommand _cmd = new SqlCommand(DB_JackpotAwardDaysQuery_Select(), SqlTrx.Connection, SqlTrx))
        {
          // The id goes in as a typed parameter, not as text in the query.
          _cmd.Parameters.Add("@pJackpotId", SqlDbType.Int).Value = JackpotId;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            // Only the first row is read; if more rows share the jackpot id, the rest are ignored.
            if (_reader.Read())
            {
              // The mapper assigns fields one by one, so on failure any fields set before the
              // error keep their new values.
              if (!DB_JackpotAwardDaysDataMapper(_reader)) return false;

              return true;
            }
          }
        }
      }
      catch (Exception ex)
      {
        Log.Error(string.Format("JackpotAwardDays.DB_GetJackpot -> JackpotAwardDaysId: {0}", JackpotId));
        Log.Exception(ex);
      }
      return false;
    }

    /// <summary>
    ///  Function that add values to the JackpotAwardDays Object
    /// </summary>
    /// <param name="SqlReader">Data object of a jackpotAwardDays</param>
    private bool DB_JackpotAwardDaysDataMapper(SqlDataReader SqlReader)
    {
      // Any read error is caught and logged here, and false goes back to
      // DB_GetJackpotAwardDays_Internal.
      try
      {
        // Id and JackpotId are read with no NULL check; a NULL in either makes GetInt32 throw,
        // which lands in the catch and returns false.
        Id = (Int32)SqlReader.GetInt32(DB_ID);
        JackpotId = (Int32)SqlReader.GetInt32(DB_JACKPOT_ID);

        // NULL in a From column gives 0 and NULL in a To column gives DEFAULT_TIME_TO_VALUE, as
        // the constructor does. The order of these assignments does not matter, since each one
        // uses its own ordinal.
        FridayFrom = SqlReader.IsDBNull(DB_FRIDAY_FROM) ? 0 : (Int32)SqlReader.GetInt32(DB_FRIDAY_FROM);
        FridayTo = SqlReader.IsDBNull(DB_FRIDAY_TO) ? DEFAULT_TIME_TO_VALUE : (Int32)SqlReader.GetInt32(DB_FRIDAY_TO);
        MondayFrom = SqlReader.IsDBNull(DB_MONDAY_FROM) ? 0 : (Int32)SqlReader.GetInt32(DB_MONDAY_FROM);
        MondayTo = SqlReader.IsDBNull(DB_MONDAY_TO) ? DEFAULT_TIME_TO_VALUE : (Int32)SqlReader.GetInt32(DB_MONDAY_TO);
        TuesdayFrom = SqlReader.IsDBNull(DB_TUESDAY_FROM) ? 0 : (Int32)SqlReader.GetInt32(DB_TUESDAY_FROM);
        TuesdayTo = SqlReader.IsDBNull(DB_TUESDAY_TO) ? DEFAULT_TIME_TO_VALUE : (Int32)SqlReader.GetInt32(DB_TUESDAY_TO);
        WednesdayFrom = SqlReader.IsDBNull(DB_WEDNESDAY_FROM) ? 0 : (Int32)SqlReader.GetInt32(DB_WEDNESDAY_FROM);
        WednesdayTo = SqlReader.IsDBNull(DB_WEDNESDAY_TO) ? DEFAULT_TIME_TO_VALUE : (Int32)SqlReader.GetInt32(DB_WEDNESDAY_TO);
        ThursdayFrom = SqlReader.IsDBNull(DB_THURSDAY_FROM) ? 0 : (Int32)SqlReader.GetInt32(DB_THURSDAY_FROM);
        ThursdayTo = SqlReader.IsDBNull(DB_THURSDAY_TO) ? DEFAULT_TIME_TO_VALUE : (Int32)SqlReader.GetInt32(DB_THURSDAY_TO);
        SaturdayFrom = SqlReader.IsDBNull(DB_SATURDAY_FROM) ? 0 : (Int32)SqlReader.GetInt32(DB_SATURDAY_FROM);
        SaturdayTo = SqlReader.IsDBNull(DB_SATURDAY_TO) ? DEFAULT_TIME_TO_VALUE : (Int32)SqlReader.GetInt32(DB_SATURDAY_TO);
        SundayFrom = SqlReader.IsDBNull(DB_SUNDAY_FROM) ? 0 : (Int32)SqlReader.GetInt32(DB_SUNDAY_FROM);
        SundayTo = SqlReader.IsDBNull(DB_SUNDAY_TO) ? DEFAULT_TIME_TO_VALUE : (Int32)SqlReader.GetInt32(DB_SUNDAY_TO);
       
        // LastModification is not read, so it keeps whatever value it had before the read.
        LastUpdate = SqlReader.IsDBNull(DB_LAST_UPDATE) ? WGDB.MinDate : SqlReader.GetDateTime(DB_LAST_UPDATE);
        return true;
      }
      catch (Exception _ex)
      {
        Log.Error("Error on DB_JackpotDataMapper");
        Log.Exception(_ex);
      }
      return false;
    }

    /// <summary>
    ///   Query of a JackpotAwardDays
    /// </summary>
    /// <returns>Query String Builder</returns>
    private string DB_JackpotAwardDaysQuery_Select()
    {
      // Builds the SELECT whose column order the DB_ constants index; @pJackpotId is bound by the
      // caller.
      StringBuilder _sql_txt;

      _sql_txt = new StringBuilder();

      _sql_txt.AppendLine("    SELECT   JSA_ID                       ");
      _sql_txt.AppendLine("           , JSA_JACKPOT_ID               ");
      _sql_txt.AppendLine("           , JSA_MONDAY_FROM              ");
      _sql_txt.AppendLine("           , JSA_MONDAY_TO                ");
      _sql_txt.AppendLine("           , JSA_TUESDAY_FROM             ");
      _sql_txt.AppendLine("           , JSA_TUESDAY_TO               ");
      _sql_txt.AppendLine("           , JSA_WEDNESDAY_FROM           ");
      _sql_txt.AppendLine("           , JSA_WEDNESDAY_TO             ");
      _sql_txt.AppendLine("           , JSA_THURSDAY_FROM            ");
      _sql_txt.AppendLine("           , JSA_THURSDAY_TO              ");
      _sql_txt.AppendLine("           , JSA_FRIDAY_FROM              ");
      _sql_txt.AppendLine("           , JSA_FRIDAY_TO                ");
      _sql_txt.AppendLine("           , JSA_SATURDAY_FROM            ");
      _sql_txt.AppendLine("           , JSA_SATURDAY_TO              ");
      _sql_txt.AppendLine("           , JSA_SUNDAY_FROM              ");
      _sql_txt.AppendLine("           , JSA_SUNDAY_TO                ");
      _sql_txt.AppendLine("           , JSA_LAST_UPDATE              ");
     
      _sql_txt.AppendLine("      FROM   JACKPOTS_SETTINGS_AWARDING   ");
      // Filters on the jackpot id, not the row key, so the result depends on how many rows a
      // jackpot has.
      _sql_txt.AppendLine("     WHERE   JSA_JACKPOT_ID = @pJackpotId ");

      return _sql_txt.ToString();
    }

    /// <summary>
    /// Inserts the object as a new row and on success stores the generated key in Id. Returns false
    /// if the row count is not 1 or an exception occurs, and logs both cases.
    /// </summary>
    internal override Boolean DB_Insert(SqlTransaction SqlTrx)
    {
      StringBuilder _sql_txt;

      try
      {
        _sql_txt = new StringBuilder();
        _sql_txt.AppendLine(" INSERT INTO   JACKPOTS_SETTINGS_AWARDING   ");
        _sql_txt.AppendLine("             ( JSA_JACKPOT_ID               ");
        _sql_txt.AppendLine("             , JSA_MONDAY_FROM              ");
        _sql_txt.AppendLine("             , JSA_MONDAY_TO                ");
        _sql_txt.AppendLine("             , JSA_TUESDAY_FROM             ");
        _sql_txt.AppendLine("             , JSA_TUESDAY_TO               ");
        _sql_txt.AppendLine("             , JSA_WEDNESDAY_FROM           ");
        _sql_txt.AppendLine("             , JSA_WEDNESDAY_TO             ");
        _sql_txt.AppendLine("             , JSA_THURSDAY_FROM            ");
        _sql_txt.AppendLine("             , JSA_THURSDAY_TO              ");
        _sql_txt.AppendLine("             , JSA_FRIDAY_FROM              ");
        _sql_txt.AppendLine("             , JSA_FRIDAY_TO                ");
        _sql_txt.AppendLine("             , JSA_SATURDAY_FROM            ");
        _sql_txt.AppendLine("             , JSA_SATURDAY_TO              ");
        _sql_txt.AppendLine("             , JSA_SUNDAY_FROM              ");
        _sql_txt.AppendLine("             , JSA_SUNDAY_TO                ");
        _sql_txt.AppendLine("             , JSA_LAST_UPDATE      )       ");
      
        _sql_txt.AppendLine("      VALUES                                ");
        _sql_txt.AppendLine("             ( @pJackpotId                  ");
        _sql_txt.AppendLine("             , @pJackpotMondayFrom          ");
        _sql_txt.AppendLine("             , @pJackpotMondayTo            ");
        _sql_txt.AppendLine("             , @pJackpotTuesdayFrom         ");
        _sql_txt.AppendLine("             , @pJackpotTuesdayTo           ");
        _sql_txt.AppendLine("             , @pJackpotWednesdayFrom       ");
        _sql_txt.AppendLine("             , @pJackpotWednesdayTo         ");
        _sql_txt.AppendLine("             , @pJackpotThursdayFrom        ");
        _sql_txt.AppendLine("             , @pJackpotThursdayTo          ");
        _sql_txt.AppendLine("             , @pJackpotFridayFrom          ");
        _sql_txt.AppendLine("             , @pJackpotFridayTo            ");
        _sql_txt.AppendLine("             , @pJackpotSaturdayFrom        ");
        _sql_txt.AppendLine("             , @pJackpotSaturdayTo          ");
        _sql_txt.AppendLine("             , @pJackpotSundayFrom          ");
        _sql_txt.AppendLine("             , @pJackpotSundayTo            ");
        _sql_txt.AppendLine("             , @pLastUpdate           )     ");
        // SCOPE_IDENTITY() returns the identity made by the INSERT just above in the same batch
        // and puts it into the output parameter @pId.
        _sql_txt.AppendLine(" SET     @pId = SCOPE_IDENTITY()            ");

        using (SqlCommand _cmd = new SqlCommand(_sql_txt.ToString(), SqlTrx.Connection, SqlTrx))
        {
          // Parameters are matched by name, so adding To before From here does not affect which
          // column gets which value.
          _cmd.Parameters.Add("@pJackpotId", SqlDbType.Int).Value = JackpotId;
          _cmd.Parameters.Add("@pJackpotMondayTo", SqlDbType.Int).Value = MondayTo;
          _cmd.Parameters.Add("@pJackpotMondayFrom", SqlDbType.Int).Value = MondayFrom;
          _cmd.Parameters.Add("@pJackpotTuesdayTo", SqlDbType.Int).Value = TuesdayTo;
          _cmd.Parameters.Add("@pJackpotTuesdayFrom", SqlDbType.Int).Value = TuesdayFrom;
          _cmd.Parameters.Add("@pJackpotWednesdayTo", SqlDbType.Int).Value = WednesdayTo;
          _cmd.Parameters.Add("@pJackpotWednesdayFrom", SqlDbType.Int).Value = WednesdayFrom;
          _cmd.Parameters.Add("@pJackpotThursdayTo", SqlDbType.Int).Value = ThursdayTo;
          _cmd.Parameters.Add("@pJackpotThursdayFrom", SqlDbType.Int).Value = ThursdayFrom;
          _cmd.Parameters.Add("@pJackpotFridayTo", SqlDbType.Int).Value = FridayTo;
          _cmd.Parameters.Add("@pJackpotFridayFrom", SqlDbType.Int).Value = FridayFrom;
          _cmd.Parameters.Add("@pJackpotSaturdayTo", SqlDbType.Int).Value = SaturdayTo;
          _cmd.Parameters.Add("@pJackpotSaturdayFrom", SqlDbType.Int).Value = SaturdayFrom;
          _cmd.Parameters.Add("@pJackpotSundayTo", SqlDbType.Int).Value = SundayTo;
          _cmd.Parameters.Add("@pJackpotSundayFrom", SqlDbType.Int).Value = SundayFrom;
         
          // A LastUpdate still at WGDB.MinDate is stored as NULL; the cast to Object lets both
          // branches of the conditional share one type.
          _cmd.Parameters.Add("@pLastUpdate", SqlDbType.DateTime).Value = LastUpdate == WGDB.MinDate ? DBNull.Value : (Object)LastUpdate;


          // Output parameter that receives the new key after the batch runs.
          SqlParameter _outputId = new SqlParameter("@pId", SqlDbType.Int);
          _outputId.Direction = ParameterDirection.Output;
          _cmd.Parameters.Add(_outputId);

          // The INSERT adds a single row, so any count other than 1 is treated as failure, and Id
          // is left unchanged.
          if (_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error(string.Format("JackpotAwardDays.DB_Insert -> JackpotId: {0}", JackpotId));
            return false;
          }
          // Read only after ExecuteNonQuery, once the server has filled in the output value.
          Id = (int)_outputId.Value;
          return true;
        }
      }
      catch (Exception ex)
      {
        Log.Error(string.Format("JackpotAwardDays.DB_Insert -> JackpotId: {0}", JackpotId));
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Rewrites every column of the row whose JSA_ID equals Id, including JSA_JACKPOT_ID. Returns
    /// true only if exactly one row changed, and logs failures and exceptions.
    /// </summary>
    internal override Boolean DB_Update(SqlTransaction SqlTrx)
    {
      StringBuilder _sql_txt;
      try
      {
        _sql_txt = new StringBuilder();
        _sql_txt.AppendLine(" UPDATE   JACKPOTS_SETTINGS_AWARDING                    ");
        _sql_txt.AppendLine("    SET   JSA_JACKPOT_ID      = @pJackpotId             ");
        _sql_txt.AppendLine("        , JSA_MONDAY_FROM     = @pJackpotMondayFrom     ");
        _sql_txt.AppendLine("        , JSA_MONDAY_TO       = @pJackpotMondayTo       ");
        _sql_txt.AppendLine("        , JSA_TUESDAY_FROM    = @pJackpotTuesdayFrom    ");
        _sql_txt.AppendLine("        , JSA_TUESDAY_TO      = @pJackpotTuesdayTo      ");
        _sql_txt.AppendLine("        , JSA_WEDNESDAY_FROM  = @pJackpotWednesdayFrom  ");
        _sql_txt.AppendLine("        , JSA_WEDNESDAY_TO    = @pJackpotWednesdayTo    ");
        _sql_txt.AppendLine("        , JSA_THURSDAY_FROM   = @pJackpotThursdayFrom   ");
        _sql_txt.AppendLine("        , JSA_THURSDAY_TO     = @pJackpotThursdayTo     ");
        _sql_txt.AppendLine("        , JSA_FRIDAY_FROM     = @pJackpotFridayFrom     ");
        _sql_txt.AppendLine("        , JSA_FRIDAY_TO       = @pJackpotFridayTo       ");
        _sql_txt.AppendLine("        , JSA_SATURDAY_FROM   = @pJackpotSaturdayFrom   ");
        _sql_txt.AppendLine("        , JSA_SATURDAY_TO     = @pJackpotSaturdayTo     ");
        _sql_txt.AppendLine("        , JSA_SUNDAY_FROM     = @pJackpotSundayFrom     ");
        _sql_txt.AppendLine("        , JSA_SUNDAY_TO       = @pJackpotSundayTo       ");
        _sql_txt.AppendLine("        , JSA_LAST_UPDATE     = @pLastUpdate            ");
        // Matches on the row key, so Id must hold a real key from Read or DB_Insert.
        _sql_txt.AppendLine("  WHERE   JSA_ID              = @pId                    ");

        using (SqlCommand _cmd = new SqlCommand(_sql_txt.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pId", SqlDbType.Int).Value = Id;
          _cmd.Parameters.Add("@pJackpotId", SqlDbType.Int).Value = JackpotId;
          _cmd.Parameters.Add("@pJackpotMondayTo", SqlDbType.Int).Value = MondayTo;
          _cmd.Parameters.Add("@pJackpotMondayFrom", SqlDbType.Int).Value = MondayFrom;
          _cmd.Parameters.Add("@pJackpotTuesdayTo", SqlDbType.Int).Value = TuesdayTo;
          _cmd.Parameters.Add("@pJackpotTuesdayFrom", SqlDbType.Int).Value = TuesdayFrom;
          _cmd.Parameters.Add("@pJackpotWednesdayTo", SqlDbType.Int).Value = WednesdayTo;
          _cmd.Parameters.Add("@pJackpotWednesdayFrom", SqlDbType.Int).Value = WednesdayFrom;
          _cmd.Parameters.Add("@pJackpotThursdayTo", SqlDbType.Int).Value = ThursdayTo;
          _cmd.Parameters.Add("@pJackpotThursdayFrom", SqlDbType.Int).Value = ThursdayFrom;
          _cmd.Parameters.Add("@pJackpotFridayTo", SqlDbType.Int).Value = FridayTo;
          _cmd.Parameters.Add("@pJackpotFridayFrom", SqlDbType.Int).Value = FridayFrom;
          _cmd.Parameters.Add("@pJackpotSaturdayTo", SqlDbType.Int).Value = SaturdayTo;
          _cmd.Parameters.Add("@pJackpotSaturdayFrom", SqlDbType.Int).Value = SaturdayFrom;
          _cmd.Parameters.Add("@pJackpotSundayTo", SqlDbType.Int).Value = SundayTo;
          _cmd.Parameters.Add("@pJackpotSundayFrom", SqlDbType.Int).Value = SundayFrom;
          // LastUpdate takes LastModification's value before it is sent, and it keeps that value
          // even if the UPDATE then fails. This value goes to the parameter without the
          // MinDate-to-NULL step that DB_Insert applies.
          LastUpdate = LastModification;
          _cmd.Parameters.Add("@pLastUpdate", SqlDbType.DateTime).Value = LastUpdate;

          // Zero rows, as with Id -1 or a row already deleted, and more than one row both count as
          // failure.
          if (_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error(string.Format("JackpotAwardDays.DB_Update -> JackpotContributionId: {0}", Id));
            return false;
          }
          return true;
        }
      }
      catch (Exception ex)
      {
        Log.Error(string.Format("JackpotAwardDays.DB_Update -> JackpotAwardDaysId: {0}", Id));
        Log.Exception(ex);
      }

      return false;
    }

    #endregion

    #region Clone

    /// <summary>
    /// Copies Id, JackpotId, all fourteen day values and LastUpdate into a new object.
    /// LastModification is not copied, so it stays at WGDB.MinDate from the constructor. The day
    /// values are ints, so the copy shares no state with this object.
    /// </summary>
    internal JackpotAwardDays Clone()
    {
      JackpotAwardDays _clone = new JackpotAwardDays()
      {
        Id = Id,

        JackpotId = JackpotId,

        MondayFrom = MondayFrom,
        MondayTo = MondayTo,

        TuesdayFrom = TuesdayFrom,
        TuesdayTo = TuesdayTo,

        WednesdayFrom = WednesdayFrom,
        WednesdayTo = WednesdayTo,

        ThursdayFrom = ThursdayFrom,
        ThursdayTo = ThursdayTo,

        FridayFrom = FridayFrom,
        FridayTo = FridayTo,

        SaturdayFrom = SaturdayFrom,
        SaturdayTo = SaturdayTo,

        SundayTo = SundayTo,
        SundayFrom = SundayFrom,
        
        LastUpdate = LastUpdate
      };

      // The clone keeps the same Id, so a DB_Update on it writes to the same row as the original.
      return _clone;
    }

    #endregion
  }
}
