/*
 * Loads, saves and deletes rows of the JACKPOTS_SETTINGS_CONTRIBUTION table and picks the
 * contribution value that applies today. Every read goes through one SELECT, built by
 * DB_JackpotContributionQuery_Select, with a WHERE or JOIN clause chosen by a
 * TYPE_JACKPOT_CONTRIBUTION_GET value. Each row is copied into an object by
 * DB_JackpotContributionDataMapper, using the column ordinal constants. DB_Insert and DB_Update
 * write zero decimals and empty terminal lists as NULL, and the mapper reads NULL back as zero or
 * empty, so those values come back unchanged. Most methods run inside a caller-supplied
 * SqlTransaction; only the id-only constructor opens its own DB_TRX.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Database;
using Bralavia.Logger;


namespace WELVOLIA.Common.Jackpot
{
  public class JackpotContribution : JackpotBase
  {
    #region Constantes

    //DB jackpots_settings_contribution column constants
    private const Int32 DB_ID = 0;
    private const Int32 DB_JACKPOT_ID = 1;
    private const Int32 DB_NAME = 2;
    private const Int32 DB_TYPE = 3;
    private const Int32 DB_FIXED_CONTRIBUTION = 4;
    private const Int32 DB_MONDAY = 5;
    private const Int32 DB_TUESDAY = 6;
    private const Int32 DB_WEDNESDAY = 7;
    private const Int32 DB_THURSDAY = 8;
    private const Int32 DB_FRIDAY = 9;
    private const Int32 DB_SATURDAY = 10;
    private const Int32 DB_SUNDAY = 11;
    private const Int32 DB_TERMINALS = 12;
    private const Int32 DB_LAST_UPDATE = 13;

    /// <summary>
    /// Matches the state the default constructor assigns. Rows loaded through the mapper are set to
    /// InUse instead.
    /// </summary>
    public const ContributionGroupState DEFAULT_CONTRIBUTION_GROUP_STATE = ContributionGroupState.NotInUse;
    /// <summary>
    /// Name given to objects built with the default constructor.
    /// </summary>
    public const String DEFAULT_NAME_VALUE = "1";

    #endregion Constantes

    #region Enumerators
    /// <summary>
    /// Selects which filter GetJackpotContributionCondition appends to the shared SELECT, and which
    /// parameter the caller must add to the command.
    /// </summary>
    private enum TYPE_JACKPOT_CONTRIBUTION_GET
    {
      ID          = 0,
      JACKPOT_ID  = 1,
      ALL_ENABLED = 2,
    }

    #endregion

    #region Properties
    public int JackpotId { get; set; }
    public String Name { get; set; }
    public ContributionType Type { get; set; }
    public decimal FixedContribution { get; set; }
    public decimal Monday { get; set; }
    public decimal Tuesday { get; set; }
    public decimal Wednesday { get; set; }
    public decimal Thursday { get; set; }
    public decimal Friday { get; set; }
    public decimal Saturday { get; set; }
    public decimal Sunday { get; set; }
    /// <summary>
    /// Sent to the database as an XML parameter. A null or empty string is stored as NULL and read
    /// back as String.Empty.
    /// </summary>
    public string Terminals { get; set; }
    /// <summary>
    /// Not stored in the table. The mapper sets it to InUse for every loaded row, while the default
    /// constructor leaves it NotInUse.
    /// </summary>
    public ContributionGroupState ContributionState { get; set; }

    #endregion

    #region Constructors
    /// <summary>
    /// Builds an unsaved contribution of type Fixed with all values zero. Id -1 marks that no row
    /// exists yet, so DB_Update and DB_Delete would match no row and return false.
    /// </summary>
    public JackpotContribution()
    {
      Id = -1;
      Name = DEFAULT_NAME_VALUE;
      Type = ContributionType.Fixed;
      FixedContribution = decimal.Zero;
      Monday = decimal.Zero;
      Tuesday = decimal.Zero;
      Wednesday = decimal.Zero;
      Thursday = decimal.Zero;
      Friday = decimal.Zero;
      Saturday = decimal.Zero;
      Sunday = decimal.Zero;
      Terminals = string.Empty;
      LastUpdate = WGDB.MinDate;
      LastModification = WGDB.MinDate;
      ContributionState = ContributionGroupState.NotInUse;
    }
    /// <summary> Constructor by Name</summary>
    /// <param name="Name"></param>
    public JackpotContribution(String Name)
    {
      // Only the ids, Name and dates are set. Type, the decimals, Terminals and ContributionState
      // keep their language defaults: enum value 0, zero and null. A null Terminals is still
      // written as NULL by DB_Insert.
      Id = -1;
      JackpotId = -1;
      this.Name = Name;
      LastUpdate = WGDB.MinDate;
      LastModification = WGDB.MinDate;
    }

    /// <summary> Constructor by JackpotContribution Id</summary>
    /// <param name="JackpotContributionId"></param>
    public JackpotContribution(Int32 JackpotContributionId)
    {
      // The Boolean result of the load is discarded. If no row has this id, the properties keep
      // their language defaults, and the caller cannot tell that from a loaded object.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        DB_GetJackpotContribution_Internal(JackpotContributionId, _db_trx.SqlTransaction);
      }
    }
    public JackpotContribution(Int32 JackpotContributionId, SqlTransaction SqlTrx)
    {
      DB_GetJackpotContribution_Internal(JackpotContributionId, SqlTrx);
    }
    #endregion

    #region Public Methods

    /// <summary>
    /// The out list is never null. It is empty when no rows match, and may hold the rows read so
    /// far when false is returned.
    /// </summary>
    public Boolean GetAllJackpotContributionByJackpotId(int JackpotId, out List<JackpotContribution> JackpotContributionList, SqlTransaction SqlTrx)
    {
      return DB_GetAllJackpotContribution_Internal(JackpotId, out JackpotContributionList, SqlTrx);
    }
    /// <summary>
    /// Returns the contributions of every jackpot whose JACKPOTS_SETTINGS row has JS_ENABLED = 1,
    /// ordered by JSC_NAME.
    /// </summary>
    public Boolean GetAllJackpotContributionEnabled(out List<JackpotContribution> JackpotContributionList, SqlTransaction SqlTrx)
    {
      return DB_GetEnabledJackpotContribution_Internal(out JackpotContributionList, SqlTrx);
    }

    /// <summary>
    /// Removes the row whose JSC_ID equals the current Id. It returns false unless exactly one row
    /// was deleted.
    /// </summary>
    public Boolean Delete(SqlTransaction SqlTrx)
    {
      return DB_Delete(SqlTrx);
    }

    /// <summary>
    /// Fixed returns FixedContribution. Weekly returns the value for the weekday of the date given
    /// by Misc.TodayOpening, rather than the calendar date now. For example, if that date is a
    /// Saturday, Saturday is returned. All seven weekdays are handled, so only other types reach
    /// the warning and zero result.
    /// </summary>
    public decimal GetContributionPercentatge()
    {
      if (Type == ContributionType.Fixed)
      {
        return FixedContribution;
      }
      else if (Type == ContributionType.Weekly)
      {
        switch (WELVOLIA.CommonA.Misc.TodayOpening().DayOfWeek)
        {
          case DayOfWeek.Monday:
            return Monday;

          case DayOfWeek.Tuesday:
            return Tuesday;

          case DayOfWeek.Wednesday:
            return Wednesday;

          case DayOfWeek.Thursday:
            return Thursday;

          case DayOfWeek.Friday:
            return Friday;

          case DayOfWeek.Saturday:
            return Saturday;

          case DayOfWeek.Sunday:
            return Sunday;
        }
      }

      Log.Warning("JackpotContyribution.GetContributionPercentatge Contribution not defined. Type = " + (Int32)Type);
      return decimal.Zero;
    }
    public override void Reset()
    {
      // Only JackpotId is cleared. Every other property keeps its value.
      JackpotId = -1;
    }
    #endregion

    #region private Methods

    /// <summary>
    /// Fills this instance from the first row that matches Id. It returns false when no row exists,
    /// when mapping fails, or when the query throws; the exception is logged, not rethrown.
    /// </summary>
    private Boolean DB_GetJackpotContribution_Internal(Int32 Id, SqlTransaction SqlTrx)
    {
      try
      {
        using (SqlCommand _cmd = new SqlCommand(DB_JackpotContributionQuery_Select(TYPE_JACKPOT_CONTRIBUTION_GET.ID), SqlTrx.Connection, SqlTrx))
        {
          // The parameter name must match the @pId placeholder added by
          // GetJackpotContributionCondition for the ID case.
          _cmd.Parameters.Add("@pId", SqlDbType.Int).Value = Id;

          using (SqlDataReader _sql_read = _cmd.ExecuteReader())
          {
            if (_sql_read.Read())
            {
              if (!DB_JackpotContributionDataMapper(_sql_read))
              {
                return false;
              }

              return true;
            }
          }
        }
      }
      catch (Exception ex)
      {
        Log.Error(String.Format("JackpotContribution.DB_GetJackpotContribution_Internal -> JackpotContributionId: {0}", Id));
        Log.Exception(ex);
      }

      return false;
    }
    private Boolean DB_GetAllJackpotContribution_Internal(int JackpotId, out List<JackpotContribution> JackpotContributionList, SqlTransaction SqlTrx)
    {
      // The list is created before the try, so the out value is a valid list even when the query
      // fails.
      JackpotContributionList = new List<JackpotContribution>();

      try
      {
        JackpotContribution _data;
        using (SqlCommand _cmd = new SqlCommand(DB_JackpotContributionQuery_Select(TYPE_JACKPOT_CONTRIBUTION_GET.JACKPOT_ID), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pJackpotId", SqlDbType.Int).Value = JackpotId;

          using (SqlDataReader _sql_read = _cmd.ExecuteReader())
          {
            while (_sql_read.Read())
            {
              // Each row becomes a new object. This instance is used only to run the query and is
              // not changed.
              _data = JackpotContributionMappFromSqlReader(_sql_read);
              if (_data != null)
              {
                JackpotContributionList.Add(_data);
              }
            }
          }
        }
        return true;
      }
      catch (Exception ex)
      {
        Log.Error(String.Format("JackpotContribution.DB_GetAllJackpotContribution_Internal -> JackpotId: {0}", JackpotId));
        Log.Exception(ex);
      }

      return false;
    }
    private Boolean DB_GetEnabledJackpotContribution_Internal(out List<JackpotContribution> JackpotContributionList, SqlTransaction SqlTrx)
    {
      JackpotContributionList = new List<JackpotContribution>();

      try
      {
        JackpotContribution _data;
        // The ALL_ENABLED filter is a join with a constant condition and has no placeholders, so
        // no parameters are added.
        using (SqlCommand _cmd = new SqlCommand(DB_JackpotContributionQuery_Select(TYPE_JACKPOT_CONTRIBUTION_GET.ALL_ENABLED), SqlTrx.Connection, SqlTrx))
        {
          using (SqlDataReader _sql_read = _cmd.ExecuteReader())
          {
            while (_sql_read.Read())
            {
              _data = JackpotContributionMappFromSqlReader(_sql_read);
              if (_data != null)
              {
                JackpotContributionList.Add(_data);
              }
            }
          }
        }
        return true;
      }
      catch (Exception ex)
      {
        Log.Error(String.Format("JackpotContribution.DB_GetAllJackpotContribution_Internal -> JackpotId: {0}", JackpotId));
        Log.Exception(ex);
      }

      return false;
    }
    /// <summary>
    /// Maps the current reader row into a new instance made by the default constructor. If mapping
    /// fails, the error is logged with the row's JSC_ID and the instance is still returned. It
    /// holds the columns mapped before the failure plus the constructor defaults.
    /// </summary>
    private JackpotContribution JackpotContributionMappFromSqlReader(SqlDataReader SqlReader)
    {
      JackpotContribution _newJackpotContribution = new JackpotContribution();

      if (!DB_JackpotContributionDataMapper(_newJackpotContribution, SqlReader))
      {
        Log.Error(String.Format("JackpotContribution.DB_GetAllJackpotContribution_Internal -> Error on load JackpotContributionId: {0}", SqlReader.GetInt32(DB_ID)));
      }

      return _newJackpotContribution;
    }
    private Boolean DB_Delete(SqlTransaction SqlTrx)
    {
      StringBuilder _sql_strb;

      try
      {
        _sql_strb = new StringBuilder();

        // The delete is keyed only on JSC_ID, so the current Id must come from a loaded or
        // inserted row.
        _sql_strb.AppendLine(" DELETE FROM   JACKPOTS_SETTINGS_CONTRIBUTION ");
        _sql_strb.AppendLine("       WHERE   JSC_ID                 = @pId  ");
        using (SqlCommand _sql_cmd = new SqlCommand(_sql_strb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pId", SqlDbType.Int).Value = Id;

          // A count other than 1 means the row was already gone, or Id is -1 on an unsaved object.
          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error(String.Format("JackpotContribution.DB_Delete -> JackpotContributionId: {0}", Id));
            return false;
          }

          return true;
        }
      }
      catch (Exception ex)
      {
        Log.Error(String.Format("JackpotContribution.DB_Delete -> JackpotContributionId: {0}", Id));

        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Maps the current reader row onto this instance. It is used by the loading constructors.
    /// </summary>
    private bool DB_JackpotContributionDataMapper(SqlDataReader SqlReader)
    {
      return DB_JackpotContributionDataMapper(this, SqlReader);
    }
    /// <summary>
    /// Reads the columns by ordinal. NULL decimals become zero, NULL strings become empty, a NULL
    /// type becomes enum value 0, and a NULL last update becomes WGDB.MinDate. The NULL-to-zero
    /// rule reverses the zero-to-NULL rule in DB_Insert and DB_Update. Any read error is logged and
    /// returns false, and the fields assigned before the failing column keep their new values.
    /// </summary>
    private bool DB_JackpotContributionDataMapper(JackpotContribution JackpotContribution, SqlDataReader SqlReader)
    {
      try
      {
        // JSC_ID and JSC_JACKPOT_ID are read without a NULL check, so a NULL in either throws and
        // mapping fails.
        JackpotContribution.Id = SqlReader.GetInt32(DB_ID);
        JackpotContribution.JackpotId = SqlReader.GetInt32(DB_JACKPOT_ID);
        JackpotContribution.Name = SqlReader.IsDBNull(DB_NAME) ? String.Empty : SqlReader.GetString(DB_NAME);
        JackpotContribution.Type = (ContributionType)(SqlReader.IsDBNull(DB_TYPE) ? 0 : SqlReader.GetInt32(DB_TYPE));
        JackpotContribution.FixedContribution = SqlReader.IsDBNull(DB_FIXED_CONTRIBUTION) ? decimal.Zero : SqlReader.GetDecimal(DB_FIXED_CONTRIBUTION);
        JackpotContribution.Monday = SqlReader.IsDBNull(DB_MONDAY) ? decimal.Zero : SqlReader.GetDecimal(DB_MONDAY);
        JackpotContribution.Tuesday = SqlReader.IsDBNull(DB_TUESDAY) ? decimal.Zero : SqlReader.GetDecimal(DB_TUESDAY);
        JackpotContribution.Wednesday = SqlReader.IsDBNull(DB_WEDNESDAY) ? decimal.Zero : SqlReader.GetDecimal(DB_WEDNESDAY);
        JackpotContribution.Thursday = SqlReader.IsDBNull(DB_THURSDAY) ? decimal.Zero : SqlReader.GetDecimal(DB_THURSDAY);
        JackpotContribution.Friday = SqlReader.IsDBNull(DB_FRIDAY) ? decimal.Zero : SqlReader.GetDecimal(DB_FRIDAY);
        JackpotContribution.Saturday = SqlReader.IsDBNull(DB_SATURDAY) ? decimal.Zero : SqlReader.GetDecimal(DB_SATURDAY);
        JackpotContribution.Sunday = SqlReader.IsDBNull(DB_SUNDAY) ? decimal.Zero : SqlReader.GetDecimal(DB_SUNDAY);
        JackpotContribution.Terminals = SqlReader.IsDBNull(DB_TERMINALS) ? String.Empty : SqlReader.GetString(DB_TERMINALS);
        JackpotContribution.LastUpdate = SqlReader.IsDBNull(DB_LAST_UPDATE) ? WGDB.MinDate : SqlReader.GetDateTime(DB_LAST_UPDATE);
        JackpotContribution.ContributionState = ContributionGroupState.InUse;

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error("Error on DB_JackpotContributionDataMapper");
        Log.Exception(_ex);
      }
      JackpotContribution = null;
      return false;
    }
    /// <summary>
    /// The column list defines the ordinals used by the mapper. The filter is placed between FROM
    /// and ORDER BY, so every list comes back sorted by name.
    /// </summary>
    private String DB_JackpotContributionQuery_Select(TYPE_JACKPOT_CONTRIBUTION_GET Type)
    {
      StringBuilder _sql_sb;

      _sql_sb = new StringBuilder();

      _sql_sb.AppendLine("    SELECT   JSC_ID                         ");
      _sql_sb.AppendLine("           , JSC_JACKPOT_ID                 ");
      _sql_sb.AppendLine("           , JSC_NAME                       ");
      _sql_sb.AppendLine("           , JSC_TYPE                       ");
      _sql_sb.AppendLine("           , JSC_FIXED_CONTRIBUTION         ");
      _sql_sb.AppendLine("           , JSC_MONDAY                     ");
      _sql_sb.AppendLine("           , JSC_TUESDAY                    ");
      _sql_sb.AppendLine("           , JSC_WEDNESDAY                  ");
      _sql_sb.AppendLine("           , JSC_THURSDAY                   ");
      _sql_sb.AppendLine("           , JSC_FRIDAY                     ");
      _sql_sb.AppendLine("           , JSC_SATURDAY                   ");
      _sql_sb.AppendLine("           , JSC_SUNDAY                     ");
      _sql_sb.AppendLine("           , JSC_TERMINALS                  ");
      _sql_sb.AppendLine("           , JSC_LAST_UPDATE                ");
      _sql_sb.AppendLine("      FROM   JACKPOTS_SETTINGS_CONTRIBUTION ");

      // For ALL_ENABLED this adds an INNER JOIN rather than a WHERE clause. It still sits in the
      // right place because it follows FROM directly.
      _sql_sb.AppendLine(GetJackpotContributionCondition(Type));

      _sql_sb.AppendLine("  ORDER BY   JSC_NAME                       ");
      return _sql_sb.ToString();
    }
    /// <summary>
    /// Returns the text that narrows the shared SELECT. An enum value not handled by the switch
    /// returns an empty string, which leaves the query unfiltered and returns every row.
    /// </summary>
    private String GetJackpotContributionCondition(TYPE_JACKPOT_CONTRIBUTION_GET Type)
    {
      StringBuilder _sql_strb;
      _sql_strb = new StringBuilder();

      switch (Type)
      {
        case TYPE_JACKPOT_CONTRIBUTION_GET.ID:
          _sql_strb.AppendLine("   WHERE   JSC_ID = @pId");
          break;

        case TYPE_JACKPOT_CONTRIBUTION_GET.JACKPOT_ID:
          _sql_strb.AppendLine("   WHERE   JSC_JACKPOT_ID = @pJackpotId");
          break;

        // The join keeps only contributions whose jackpot row has JS_ENABLED = 1. A contribution
        // whose jackpot has no JACKPOTS_SETTINGS row is dropped as well.
        case TYPE_JACKPOT_CONTRIBUTION_GET.ALL_ENABLED:
          _sql_strb.AppendLine(" INNER JOIN   JACKPOTS_SETTINGS              ");
          _sql_strb.AppendLine("         ON   JSC_JACKPOT_ID = JS_JACKPOT_ID ");
          _sql_strb.AppendLine("        AND   JS_ENABLED = 1                 ");
          break;
      }

      return _sql_strb.ToString();
    }

    /// <summary>
    /// Inserts a new row from the current properties and stores the generated key in Id. Id is read
    /// back through an output parameter that SCOPE_IDENTITY fills within the same batch. It returns
    /// false, after logging, when the insert does not report exactly one row or when it throws.
    /// </summary>
    internal override Boolean DB_Insert(SqlTransaction SqlTrx)
    {
      StringBuilder _sql_strb;

      try
      {
        _sql_strb = new StringBuilder();
        _sql_strb.AppendLine(" INSERT INTO   JACKPOTS_SETTINGS_CONTRIBUTION ");
        _sql_strb.AppendLine("             ( JSC_JACKPOT_ID                 ");
        _sql_strb.AppendLine("             , JSC_NAME                       ");
        _sql_strb.AppendLine("             , JSC_TYPE                       ");
        _sql_strb.AppendLine("             , JSC_FIXED_CONTRIBUTION         ");
        _sql_strb.AppendLine("             , JSC_MONDAY                     ");
        _sql_strb.AppendLine("             , JSC_TUESDAY                    ");
        _sql_strb.AppendLine("             , JSC_WEDNESDAY                  ");
        _sql_strb.AppendLine("             , JSC_THURSDAY                   ");
        _sql_strb.AppendLine("             , JSC_FRIDAY                     ");
        _sql_strb.AppendLine("             , JSC_SATURDAY                   ");
        _sql_strb.AppendLine("             , JSC_SUNDAY                     ");
        _sql_strb.AppendLine("             , JSC_TERMINALS                  ");
        _sql_strb.AppendLine("             , JSC_LAST_UPDATE        )       ");
        _sql_strb.AppendLine("      VALUES                                  ");
        _sql_strb.AppendLine("             ( @pJackpotId                    ");
        _sql_strb.AppendLine("             , @pName                         ");
        _sql_strb.AppendLine("             , @pType                         ");
        _sql_strb.AppendLine("             , @pFixedContribution            ");
        _sql_strb.AppendLine("             , @pMonday                       ");
        _sql_strb.AppendLine("             , @pTuesday                      ");
        _sql_strb.AppendLine("             , @pWednesday                    ");
        _sql_strb.AppendLine("             , @pThursday                     ");
        _sql_strb.AppendLine("             , @pFriday                       ");
        _sql_strb.AppendLine("             , @pSaturday                     ");
        _sql_strb.AppendLine("             , @pSunday                       ");
        _sql_strb.AppendLine("             , @pTerminals                    ");
        _sql_strb.AppendLine("             , @pLastUpdate            )      ");
        // Assigning the output parameter does not change the row count, so ExecuteNonQuery still
        // reports 1 for a successful insert.
        _sql_strb.AppendLine(" SET     @pId = SCOPE_IDENTITY()              ");
        using (SqlCommand _sql_cmd = new SqlCommand(_sql_strb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pJackpotId", SqlDbType.Int).Value = JackpotId;
          _sql_cmd.Parameters.Add("@pName", SqlDbType.NVarChar).Value = Name;
          _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = Type;
          // Zero is stored as NULL in every money column. For example, a Fixed contribution with
          // Monday = 0 writes NULL to JSC_MONDAY, and the mapper later reads it back as zero.
          _sql_cmd.Parameters.Add("@pFixedContribution", SqlDbType.Money).Value = FixedContribution == decimal.Zero ? (object)DBNull.Value : FixedContribution;
          _sql_cmd.Parameters.Add("@pMonday", SqlDbType.Money).Value = Monday == decimal.Zero ? (object)DBNull.Value : Monday;
          _sql_cmd.Parameters.Add("@pTuesday", SqlDbType.Money).Value = Tuesday == decimal.Zero ? (object)DBNull.Value : Tuesday;
          _sql_cmd.Parameters.Add("@pWednesday", SqlDbType.Money).Value = Wednesday == decimal.Zero ? (object)DBNull.Value : Wednesday;
          _sql_cmd.Parameters.Add("@pThursday", SqlDbType.Money).Value = Thursday == decimal.Zero ? (object)DBNull.Value : Thursday;
          _sql_cmd.Parameters.Add("@pFriday", SqlDbType.Money).Value = Friday == decimal.Zero ? (object)DBNull.Value : Friday;
          _sql_cmd.Parameters.Add("@pSaturday", SqlDbType.Money).Value = Saturday == decimal.Zero ? (object)DBNull.Value : Saturday;
          _sql_cmd.Parameters.Add("@pSunday", SqlDbType.Money).Value = Sunday == decimal.Zero ? (object)DBNull.Value : Sunday;
          _sql_cmd.Parameters.Add("@pTerminals", SqlDbType.Xml).Value = !String.IsNullOrEmpty(Terminals) ? Terminals : (object)DBNull.Value;
          // LastUpdate is set in memory before the command runs, so it keeps the new time even if
          // the insert fails.
          LastUpdate = WGDB.Now;
          _sql_cmd.Parameters.Add("@pLastUpdate", SqlDbType.DateTime).Value = LastUpdate;

          SqlParameter _dbSqlParam;
          _dbSqlParam = new SqlParameter("@pId", SqlDbType.Int);
          _dbSqlParam.Direction = ParameterDirection.Output;
          _sql_cmd.Parameters.Add(_dbSqlParam);

          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error(String.Format("JackpotContribution.DB_Insert -> JackpotId: {0}", JackpotId));
            return false;
          }

          // The output value is read only after a successful execute. On success the object then
          // refers to its new row, and DB_Update and DB_Delete can use it.
          Id = (Int32)_dbSqlParam.Value;
          return true;
        }
      }
      catch (Exception ex)
      {
        Log.Error(String.Format("JackpotContribution.DB_Insert -> JackpotId: {0}", JackpotId));

        Log.Exception(ex);
      }
      return false;
    }
    /// <summary>
    /// Overwrites every column of the row matching Id with the current properties. It returns false
    /// when no single row matches, for example with Id -1 on an unsaved object, or when the command
    /// throws.
    /// </summary>
    internal override Boolean DB_Update(SqlTransaction SqlTrx)
    {
      StringBuilder _sql_strb;

      try
      {
        _sql_strb = new StringBuilder();
        _sql_strb.AppendLine(" UPDATE   JACKPOTS_SETTINGS_CONTRIBUTION               ");
        _sql_strb.AppendLine("    SET                                                ");
        _sql_strb.AppendLine("          JSC_JACKPOT_ID         = @pJackpotId         ");
        _sql_strb.AppendLine("        , JSC_NAME               = @pName              ");
        _sql_strb.AppendLine("        , JSC_TYPE               = @pType              ");
        _sql_strb.AppendLine("        , JSC_FIXED_CONTRIBUTION = @pFixedContribution ");
        _sql_strb.AppendLine("        , JSC_MONDAY             = @pMonday            ");
        _sql_strb.AppendLine("        , JSC_TUESDAY            = @pTuesday           ");
        _sql_strb.AppendLine("        , JSC_WEDNESDAY          = @pWednesday         ");
        _sql_strb.AppendLine("        , JSC_THURSDAY           = @pThursday          ");
        _sql_strb.AppendLine("        , JSC_FRIDAY             = @pFriday            ");
        _sql_strb.AppendLine("        , JSC_SATURDAY           = @pSaturday          ");
        _sql_strb.AppendLine("        , JSC_SUNDAY             = @pSunday            ");
        _sql_strb.AppendLine("        , JSC_TERMINALS          = @pTerminals         ");
        _sql_strb.AppendLine("        , JSC_LAST_UPDATE        = @pLastUpdate        ");
        _sql_strb.AppendLine("  WHERE   JSC_ID                 = @pId                ");
        using (SqlCommand _sql_cmd = new SqlCommand(_sql_strb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pId", SqlDbType.Int).Value = Id;
          _sql_cmd.Parameters.Add("@pJackpotId", SqlDbType.Int).Value = JackpotId;
          _sql_cmd.Parameters.Add("@pName", SqlDbType.NVarChar).Value = Name;
          _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = Type;
          // Uses the same zero-to-NULL and empty-to-NULL rules as DB_Insert, so an update and a
          // later reload give back the same values.
          _sql_cmd.Parameters.Add("@pFixedContribution", SqlDbType.Money).Value = FixedContribution == decimal.Zero ? (object)DBNull.Value : FixedContribution;
          _sql_cmd.Parameters.Add("@pMonday", SqlDbType.Money).Value = Monday == decimal.Zero ? (object)DBNull.Value : Monday;
          _sql_cmd.Parameters.Add("@pTuesday", SqlDbType.Money).Value = Tuesday == decimal.Zero ? (object)DBNull.Value : Tuesday;
          _sql_cmd.Parameters.Add("@pWednesday", SqlDbType.Money).Value = Wednesday == decimal.Zero ? (object)DBNull.Value : Wednesday;
          _sql_cmd.Parameters.Add("@pThursday", SqlDbType.Money).Value = Thursday == decimal.Zero ? (object)DBNull.Value : Thursday;
          _sql_cmd.Parameters.Add("@pFriday", SqlDbType.Money).Value = Friday == decimal.Zero ? (object)DBNull.Value : Friday;
          _sql_cmd.Parameters.Add("@pSaturday", SqlDbType.Money).Value = Saturday == decimal.Zero ? (object)DBNull.Value : Saturday;
          _sql_cmd.Parameters.Add("@pSunday", SqlDbType.Money).Value = Sunday == decimal.Zero ? (object)DBNull.Value : Sunday;
          _sql_cmd.Parameters.Add("@pTerminals", SqlDbType.Xml).Value = !String.IsNullOrEmpty(Terminals) ? Terminals : (object)DBNull.Value;
          // The stored last update comes from LastModification, not the current time. Whatever
          // that property holds before the call, WGDB.MinDate after construction, is what gets
          // written.
          LastUpdate = LastModification;
          _sql_cmd.Parameters.Add("@pLastUpdate", SqlDbType.DateTime).Value = LastUpdate;

          // A count other than 1 means no row with this Id exists, so the change is reported as
          // failed.
          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error(String.Format("JackpotContribution.DB_Update -> JackpotContributionId: {0}", Id));
            return false;
          }

          return true;
        }
      }
      catch (Exception ex)
      {
        Log.Error(String.Format("JackpotContribution.DB_Update -> JackpotContributionId: {0}", Id));

        Log.Exception(ex);
      }

      return false;
    }
    /// <summary>
    /// Returns a copy with the same values, including Id, so the copy refers to the same row.
    /// LastModification is not copied and stays at the WGDB.MinDate set by the default constructor.
    /// Name and Terminals share their string references, which cannot change in place.
    /// </summary>
    internal JackpotContribution Clone()
    {
      return new JackpotContribution
      {
        Id = this.Id,
        JackpotId = this.JackpotId,
        Name = this.Name,
        Type = this.Type,
        FixedContribution = this.FixedContribution,
        Monday = this.Monday,
        Tuesday = this.Tuesday,
        Wednesday = this.Wednesday,
        Thursday = this.Thursday,
        Friday = this.Friday,
        Saturday = this.Saturday,
        Sunday = this.Sunday,
        Terminals = this.Terminals,
        LastUpdate = this.LastUpdate,
        ContributionState = this.ContributionState
      };
    }
    #endregion
  }
}
