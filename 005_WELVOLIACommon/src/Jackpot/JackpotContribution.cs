/*
 * Holds one jackpot contribution setting and reads and writes it in the
 * JACKPOTS_SETTINGS_CONTRIBUTION table. A setting is either one fixed rate or one rate per
 * weekday, plus a terminals value. The constructors and list methods build a SELECT from one
 * shared column list, add a clause chosen by the private enum, and pass each row through a single
 * mapper that reads columns by position. Insert, update and delete run on a caller-supplied
 * SqlTransaction, log any failure and return false instead of throwing. GetContributionPercentatge
 * picks the rate in effect for the current opening day. Zero rates and empty terminals are stored
 * as NULL and come back as 0 and an empty string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace WELVOLIA.Common.Jackpot
{
  /// <summary>
  /// Entity for one row of JACKPOTS_SETTINGS_CONTRIBUTION. Id, LastUpdate and LastModification are
  /// inherited from JackpotBase, which also declares the DB_Insert, DB_Update and Reset members
  /// overridden here.
  /// </summary>
  public class JackpotContribution : JackpotBase
  {
    enum TYPE_JACKPOT_CONTRIBUTION_GET
    {
      ID,
      JACKPOT_ID,
      ALL_ENABLED
    }

    #region Members

    /// <summary>
    /// Name given by the parameterless constructor to a contribution that has not been read from
    /// the database.
    /// </summary>
    public const string DEFAULT_NAME_VALUE = "1";
    /// <summary>
    /// New instances start as NotInUse. DB_JackpotContributionDataMapper switches each row it maps
    /// successfully to InUse, so the state separates loaded objects from freshly built ones.
    /// </summary>
    public const ContributionGroupState DEFAULT_CONTRIBUTION_GROUP_STATE = ContributionGroupState.NotInUse;

    #endregion

    #region Db Fields

    /// <summary>
    /// Column ordinals for the reader. They must follow the column order in
    /// DB_JackpotContributionQuery_Select, because the mapper reads by position, not by name.
    /// Adding a column to the SELECT without renumbering shifts every later read.
    /// </summary>
    const Int32 DB_ID = 0;
    const Int32 DB_JACKPOT_ID = 1;
    const Int32 DB_NAME = 2;
    const Int32 DB_TYPE = 3;
    const Int32 DB_FIXED_CONTRIBUTION = 4;
    const Int32 DB_MONDAY = 5;
    const Int32 DB_TUESDAY = 6;
    const Int32 DB_WEDNESDAY = 7;
    const Int32 DB_THURSDAY = 8;
    const Int32 DB_FRIDAY = 9;
    const Int32 DB_SATURDAY = 10;
    const Int32 DB_SUNDAY = 11;
    const Int32 DB_TERMINALS = 12;
    const Int32 DB_LAST_UPDATE = 13;

    #endregion DbFields

    #region Properties

    public Int32 JackpotId { get; set; }
    public String Name { get; set; }
    /// <summary>
    /// Decides which rate GetContributionPercentatge returns: FixedContribution for Fixed, or one
    /// of the seven weekday values for Weekly.
    /// </summary>
    public ContributionType Type { get; set; }
    public Decimal FixedContribution { get; set; }
    public Decimal Monday { get; set; }
    public Decimal Tuesday { get; set; }
    public Decimal Wednesday { get; set; }
    public Decimal Thursday { get; set; }
    public Decimal Friday { get; set; }
    public Decimal Saturday { get; set; }
    public Decimal Sunday { get; set; }
    /// <summary>
    /// Sent to the database as an Xml parameter. A null or empty value is stored as NULL and read
    /// back as an empty string.
    /// </summary>
    public String Terminals { get; set; }
    public ContributionGroupState ContributionState { get; set; }

    #endregion Properties

    #region Constructor

    /// <summary>
    /// Builds an unsaved contribution. Id -1 marks it as not yet inserted, all rates are zero and
    /// both timestamps are WGDB.MinDate. JackpotId is not set here.
    /// </summary>
    public JackpotContribution()
      : base()
    {
      this.Id = -1;
      this.Name = DEFAULT_NAME_VALUE;
      this.Type = ContributionType.Fixed;
      this.FixedContribution = 0;
      this.Monday = 0;
      this.Tuesday = 0;
      this.Wednesday = 0;
      this.Thursday = 0;
      this.Friday = 0;
      this.Saturday = 0;
      this.Sunday = 0;
      this.Terminals = String.Empty;
      this.LastUpdate = WGDB.MinDate;
      this.LastModification = WGDB.MinDate;
      this.ContributionState = DEFAULT_CONTRIBUTION_GROUP_STATE;
    }

    /// <summary>
    /// Sets only the identifiers, the name and the timestamps. Type, the rates, Terminals and
    /// ContributionState keep their type defaults, so Terminals stays null here, whereas the
    /// parameterless constructor sets it to an empty string.
    /// </summary>
    public JackpotContribution(String Name)
    {
      this.Id = -1;
      this.JackpotId = -1;
      this.Name = Name;
      this.LastUpdate = WGDB.MinDate;
      this.LastModification = WGDB.MinDate;
    }

    /// <summary>
    /// Retrieves a new instance of JackpotContribution quering the DB with the JackpotContributionId
    /// </summary>
    /// <param name="JackpotContributionId"></param>
    public JackpotContribution(Int32 JackpotContributionId)
    {
      // Opens its own DB_TRX only for this read and loads the row into this instance. The load
      // result is not passed back, so a missing id or a failed read leaves the properties unset by
      // this class, and callers must inspect the fields to tell.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        DB_GetJackpotContribution_Internal(JackpotContributionId, _db_trx.SqlTransaction);
      }
    }

    /// <summary>
    /// Retrieves a new instance of JackpotContribution quering the DB with the JackpotContributionId
    /// </summary>
    /// <param name="JackpotContributionId"></param>
    public JackpotContribution(Int32 JackpotContributionId, SqlTransaction SqlTrx)
    {
      // Same load as above, but inside the caller's transaction, so the read sees changes that
      // transaction has not yet committed.
      DB_GetJackpotContribution_Internal(JackpotContributionId, SqlTrx);
    }

    /// <summary>
    /// Uses none of this instance's fields. It fills a new list with the contributions of the given
    /// jackpot, ordered by name.
    /// </summary>
    public Boolean GetAllJackpotContributionByJackpotId(Int32 JackpotId, out List<JackpotContribution> JackpotContributionList, SqlTransaction SqlTrx)
    {
      return DB_GetAllJackpotContribution_Internal(JackpotId, out JackpotContributionList, SqlTrx);
    }

    /// <summary>
    /// Returns contributions across all jackpots whose jackpot row in JACKPOTS_SETTINGS has
    /// JS_ENABLED = 1, ordered by name.
    /// </summary>
    public Boolean GetAllJackpotContributionEnabled(out List<JackpotContribution> JackpotContributionList, SqlTransaction SqlTrx)
    {
      return DB_GetEnabledJackpotContribution_Internal(out JackpotContributionList, SqlTrx);
    }

    /// <summary>
    /// Deletes by this.Id only. It returns true only when exactly one row was removed, so an
    /// unsaved instance with Id -1 yields false.
    /// </summary>
    public Boolean Delete(SqlTransaction SqlTrx)
    {
      return DB_Delete(SqlTrx);
    }

    #endregion Constructor

    #region Public Methods

    /// <summary>
    /// Returns the rate in effect now. Fixed returns FixedContribution whatever the day. Weekly
    /// uses the DayOfWeek of Misc.TodayOpening(), so if that returns a Saturday the Saturday value
    /// comes back. Any other Type logs a warning and returns 0.
    /// </summary>
    public Decimal GetContributionPercentatge()
    {
      switch (this.Type)
      {
        case ContributionType.Fixed:
          {
            return this.FixedContribution;
          }
        case ContributionType.Weekly:
          {
            // The day comes from Misc.TodayOpening() rather than DateTime.Now, so the choice
            // follows whatever day that method reports as the current opening. All seven DayOfWeek
            // values are listed, so a Weekly type always returns from inside this switch.
            switch (Misc.TodayOpening().DayOfWeek)
            {
              case DayOfWeek.Monday:
                return this.Monday;
              case DayOfWeek.Tuesday:
                return this.Tuesday;
              case DayOfWeek.Wednesday:
                return this.Wednesday;
              case DayOfWeek.Thursday:
                return this.Thursday;
              case DayOfWeek.Friday:
                return this.Friday;
              case DayOfWeek.Saturday:
                return this.Saturday;
              case DayOfWeek.Sunday:
                return this.Sunday;
            }
          }
          break;
        default:
          // Type is cast to Int32 in the message, so an undefined enum value shows up as its
          // number.
          Log.Warning("JackpotContyribution.GetContributionPercentatge Contribution not defined. Type = " + (Int32)this.Type);
          break;
      }
      return 0;
    }

    #endregion

    /// <summary>
    /// Clears only the jackpot link; Id, the rates and all other fields keep their values.
    /// </summary>
    public override void Reset()
    {
      this.JackpotId = -1;
    }

    #region Database

    /// <summary>
    /// Runs the ID query and maps the first returned row into this instance. It returns false when
    /// no row matches, when mapping fails, or on an exception, which is logged.
    /// </summary>
    private Boolean DB_GetJackpotContribution_Internal(Int32 Id, SqlTransaction SqlTrx)
    {
      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(DB_JackpotContributionQuery_Select(TYPE_JACKPOT_CONTRIBUTION_GET.ID), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pId", SqlDbType.Int).Value = Id;

          using (SqlDataReader _sql_dr = _sql_cmd.ExecuteReader())
          {
            // No row means the id was not found. The method falls through to return false without
            // touching any property.
            if (_sql_dr.Read())
            {
              if (!DB_JackpotContributionDataMapper(_sql_dr))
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
        Log.Error(String.Format("JackpotContribution.DB_GetJackpotContribution_Internal -> JackpotContributionId: {0}", Id));
        Log.Exception(_ex);
      }

      return false;
    }

    private Boolean DB_GetAllJackpotContribution_Internal(Int32 JackpotId, out List<JackpotContribution> JackpotContributionList, SqlTransaction SqlTrx)
    {
      // The out list is assigned before the try, so callers always get a non-null list. When false
      // is returned, the list may still hold the rows added before the exception.
      JackpotContributionList = new List<JackpotContribution>();

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(DB_JackpotContributionQuery_Select(TYPE_JACKPOT_CONTRIBUTION_GET.JACKPOT_ID), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pJackpotId", SqlDbType.Int).Value = JackpotId;

          using (SqlDataReader _sql_dr = _sql_cmd.ExecuteReader())
          {
            while (_sql_dr.Read())
            {
              // JackpotContributionMappFromSqlReader always returns an object, so this check
              // always passes. A row whose mapping failed is still added, with whatever fields
              // were set before the failure.
              JackpotContribution _jackpot_contribution = JackpotContributionMappFromSqlReader(_sql_dr);

              if (_jackpot_contribution != null)
              {
                JackpotContributionList.Add(_jackpot_contribution);
              }
            }
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("JackpotContribution.DB_GetAllJackpotContribution_Internal -> JackpotId: {0}", JackpotId));
        Log.Exception(_ex);
      }

      return false;
    }

    private Boolean DB_GetEnabledJackpotContribution_Internal(out List<JackpotContribution> JackpotContributionList, SqlTransaction SqlTrx)
    {
      // Same contract as DB_GetAllJackpotContribution_Internal: the list is never null, and it may
      // hold rows read before an exception even when false is returned.
      JackpotContributionList = new List<JackpotContribution>();

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(DB_JackpotContributionQuery_Select(TYPE_JACKPOT_CONTRIBUTION_GET.ALL_ENABLED), SqlTrx.Connection, SqlTrx))
        {
          using (SqlDataReader _sql_dr = _sql_cmd.ExecuteReader())
          {
            while (_sql_dr.Read())
            {
              JackpotContribution _jackpot_contribution = JackpotContributionMappFromSqlReader(_sql_dr);

              if (_jackpot_contribution != null)
              {
                JackpotContributionList.Add(_jackpot_contribution);
              }
            }
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("JackpotContribution.DB_GetAllJackpotContribution_Internal -> JackpotId: {0}", this.JackpotId));
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Creates a fresh instance for each row and maps into it. The mapper's null assignment on
    /// failure changes only its own parameter, so this method still returns the partly filled
    /// object after logging the row id.
    /// </summary>
    private JackpotContribution JackpotContributionMappFromSqlReader(SqlDataReader SqlReader)
    {
      JackpotContribution _jackpot_contribution = new JackpotContribution();

      if (!DB_JackpotContributionDataMapper(_jackpot_contribution, SqlReader))
      {
        Log.Error(String.Format("JackpotContribution.DB_GetAllJackpotContribution_Internal -> Error on load JackpotContributionId: {0}", SqlReader.GetInt32(DB_ID)));
      }

      return _jackpot_contribution;
    }

    /// <summary>
    /// Parameterised delete keyed on this.Id. A row count other than one is logged and reported as
    /// false.
    /// </summary>
    private Boolean DB_Delete(SqlTransaction SqlTrx)
    {
      StringBuilder _sql_strb;

      try
      {
        _sql_strb = new StringBuilder();
        _sql_strb.AppendLine(" DELETE FROM   JACKPOTS_SETTINGS_CONTRIBUTION ");
        _sql_strb.AppendLine("       WHERE   JSC_ID                 = @pId  ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sql_strb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pId", SqlDbType.Int).Value = this.Id;

          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error(String.Format("JackpotContribution.DB_Delete -> JackpotContributionId: {0}", this.Id));

            return false;
          }

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("JackpotContribution.DB_Delete -> JackpotContributionId: {0}", this.Id));
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Overload that maps the current row into this instance; the single-row load uses it.
    /// </summary>
    private Boolean DB_JackpotContributionDataMapper(SqlDataReader SqlReader)
    {
      return DB_JackpotContributionDataMapper(this, SqlReader);
    }

    /// <summary>
    /// Reads every column by its DB_ ordinal. NULL rates become 0, a NULL name or terminals value
    /// becomes an empty string, a NULL type becomes enum value 0 and a NULL last update becomes
    /// WGDB.MinDate. Id and JackpotId are read without a NULL check, so a NULL in either throws and
    /// is caught below. ContributionState is set to InUse only after every column is read.
    /// </summary>
    private Boolean DB_JackpotContributionDataMapper(JackpotContribution JackpotContribution, SqlDataReader SqlReader)
    {
      try
      {
        JackpotContribution.Id = SqlReader.GetInt32(DB_ID);
        JackpotContribution.JackpotId = SqlReader.GetInt32(DB_JACKPOT_ID);
        JackpotContribution.Name = SqlReader.IsDBNull(DB_NAME) ? String.Empty : SqlReader.GetString(DB_NAME);
        JackpotContribution.Type = (ContributionType)(SqlReader.IsDBNull(DB_TYPE) ? 0 : SqlReader.GetInt32(DB_TYPE));
        JackpotContribution.FixedContribution = SqlReader.IsDBNull(DB_FIXED_CONTRIBUTION) ? 0 : SqlReader.GetDecimal(DB_FIXED_CONTRIBUTION);
        JackpotContribution.Monday = SqlReader.IsDBNull(DB_MONDAY) ? 0 : SqlReader.GetDecimal(DB_MONDAY);
        JackpotContribution.Tuesday = SqlReader.IsDBNull(DB_TUESDAY) ? 0 : SqlReader.GetDecimal(DB_TUESDAY);
        JackpotContribution.Wednesday = SqlReader.IsDBNull(DB_WEDNESDAY) ? 0 : SqlReader.GetDecimal(DB_WEDNESDAY);
        JackpotContribution.Thursday = SqlReader.IsDBNull(DB_THURSDAY) ? 0 : SqlReader.GetDecimal(DB_THURSDAY);
        JackpotContribution.Friday = SqlReader.IsDBNull(DB_FRIDAY) ? 0 : SqlReader.GetDecimal(DB_FRIDAY);
        JackpotContribution.Saturday = SqlReader.IsDBNull(DB_SATURDAY) ? 0 : SqlReader.GetDecimal(DB_SATURDAY);
        JackpotContribution.Sunday = SqlReader.IsDBNull(DB_SUNDAY) ? 0 : SqlReader.GetDecimal(DB_SUNDAY);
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

      // This assigns only the local parameter and does not affect the caller's reference, so
      // fields set before the exception stay on the object.
      JackpotContribution = null;
      return false;
    }

    /// <summary>
    /// Builds the shared column list, adds the clause for Type and sorts by JSC_NAME. The column
    /// order here defines the DB_ ordinals.
    /// </summary>
    private String DB_JackpotContributionQuery_Select(TYPE_JACKPOT_CONTRIBUTION_GET Type)
    {
      String _str_sql = String.Empty;
      StringBuilder _sb_query = new StringBuilder();
      _sb_query.AppendLine("    SELECT   JSC_ID                         ");
      _sb_query.AppendLine("           , JSC_JACKPOT_ID                 ");
      _sb_query.AppendLine("           , JSC_NAME                       ");
      _sb_query.AppendLine("           , JSC_TYPE                       ");
      _sb_query.AppendLine("           , JSC_FIXED_CONTRIBUTION         ");
      _sb_query.AppendLine("           , JSC_MONDAY                     ");
      _sb_query.AppendLine("           , JSC_TUESDAY                    ");
      _sb_query.AppendLine("           , JSC_WEDNESDAY                  ");
      _sb_query.AppendLine("           , JSC_THURSDAY                   ");
      _sb_query.AppendLine("           , JSC_FRIDAY                     ");
      _sb_query.AppendLine("           , JSC_SATURDAY                   ");
      _sb_query.AppendLine("           , JSC_SUNDAY                     ");
      _sb_query.AppendLine("           , JSC_TERMINALS                  ");
      _sb_query.AppendLine("           , JSC_LAST_UPDATE                ");
      _sb_query.AppendLine("      FROM   JACKPOTS_SETTINGS_CONTRIBUTION ");
      _sb_query.AppendLine(GetJackpotContributionCondition(Type));
      _sb_query.AppendLine("  ORDER BY   JSC_NAME                       ");
      _str_sql = _sb_query.ToString();

      return _str_sql;
    }

    /// <summary>
    /// Returns the filter fragment. For ALL_ENABLED it is an INNER JOIN, not a WHERE, so only
    /// contributions whose jackpot exists in JACKPOTS_SETTINGS with JS_ENABLED = 1 come back. An
    /// unhandled value gives an empty string, which leaves the SELECT unfiltered.
    /// </summary>
    private String GetJackpotContributionCondition(TYPE_JACKPOT_CONTRIBUTION_GET Type)
    {
      StringBuilder _sb_condition = new StringBuilder();
      switch (Type)
      {
        case TYPE_JACKPOT_CONTRIBUTION_GET.ID:
          _sb_condition.AppendLine("   WHERE   JSC_ID = @pId");
          break;
        case TYPE_JACKPOT_CONTRIBUTION_GET.JACKPOT_ID:
          _sb_condition.AppendLine("   WHERE   JSC_JACKPOT_ID = @pJackpotId");
          break;
        case TYPE_JACKPOT_CONTRIBUTION_GET.ALL_ENABLED:
          _sb_condition.AppendLine(" INNER JOIN   JACKPOTS_SETTINGS              ");
          _sb_condition.AppendLine("         ON   JSC_JACKPOT_ID = JS_JACKPOT_ID ");
          _sb_condition.AppendLine("        AND   JS_ENABLED = 1                 ");
          break;
        default:
          break;
      }

      return _sb_condition.ToString();

    }

    internal override Boolean DB_Insert(SqlTransaction SqlTrx)
    {
      StringBuilder _sql_strb;
      SqlParameter _param_id;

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
        // SCOPE_IDENTITY returns the identity created by the INSERT in this batch, not one created
        // by another session.
        _sql_strb.AppendLine(" SET     @pId = SCOPE_IDENTITY()              ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sql_strb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pJackpotId", SqlDbType.Int).Value = JackpotId;
          _sql_cmd.Parameters.Add("@pName", SqlDbType.NVarChar).Value = Name;
          _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = (Int32)Type;
          // Zero rates are written as NULL. The mapper turns NULL back into 0, so a rate of 0
          // survives a save and reload unchanged.
          _sql_cmd.Parameters.Add("@pFixedContribution", SqlDbType.Money).Value = FixedContribution == 0 ? (object)DBNull.Value : FixedContribution;
          _sql_cmd.Parameters.Add("@pMonday", SqlDbType.Money).Value = Monday == 0 ? (object)DBNull.Value : Monday;
          _sql_cmd.Parameters.Add("@pTuesday", SqlDbType.Money).Value = Tuesday == 0 ? (object)DBNull.Value : Tuesday;
          _sql_cmd.Parameters.Add("@pWednesday", SqlDbType.Money).Value = Wednesday == 0 ? (object)DBNull.Value : Wednesday;
          _sql_cmd.Parameters.Add("@pThursday", SqlDbType.Money).Value = Thursday == 0 ? (object)DBNull.Value : Thursday;
          _sql_cmd.Parameters.Add("@pFriday", SqlDbType.Money).Value = Friday == 0 ? (object)DBNull.Value : Friday;
          _sql_cmd.Parameters.Add("@pSaturday", SqlDbType.Money).Value = Saturday == 0 ? (object)DBNull.Value : Saturday;
          _sql_cmd.Parameters.Add("@pSunday", SqlDbType.Money).Value = Sunday == 0 ? (object)DBNull.Value : Sunday;
          _sql_cmd.Parameters.Add("@pTerminals", SqlDbType.Xml).Value = String.IsNullOrEmpty(Terminals) ? (object)DBNull.Value : Terminals;
          // LastUpdate is stamped before the command runs, so the instance keeps the new time even
          // if the insert then fails.
          LastUpdate = WGDB.Now;
          _sql_cmd.Parameters.Add("@pLastUpdate", SqlDbType.DateTime).Value = LastUpdate;

          _param_id = new SqlParameter("@pId", SqlDbType.Int);
          _param_id.Direction = ParameterDirection.Output;
          _sql_cmd.Parameters.Add(_param_id);

          // The SET statement adds nothing to the affected-row count, so a successful insert
          // returns exactly 1.
          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error(String.Format("JackpotContribution.DB_Insert -> JackpotId: {0}", this.JackpotId));

            return false;
          }

          // The output parameter holds the new identity only after ExecuteNonQuery has run.
          this.Id = (Int32)_param_id.Value;

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("JackpotContribution.DB_Insert -> JackpotId: {0}", this.JackpotId));
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Overwrites every column of the row with JSC_ID = this.Id, including JackpotId, so it can
    /// also move a contribution to another jackpot. It returns false when no row, or more than one
    /// row, matched.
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
          _sql_cmd.Parameters.Add("@pId", SqlDbType.Int).Value = this.Id;
          _sql_cmd.Parameters.Add("@pJackpotId", SqlDbType.Int).Value = this.JackpotId;
          _sql_cmd.Parameters.Add("@pName", SqlDbType.NVarChar).Value = this.Name;
          _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = (Int32)this.Type;
          // Same NULL-for-zero rule as DB_Insert. A value such as 0.00 also equals decimal.Zero
          // and is stored as NULL.
          _sql_cmd.Parameters.Add("@pFixedContribution", SqlDbType.Money).Value = this.FixedContribution == decimal.Zero ? (object)DBNull.Value : this.FixedContribution;
          _sql_cmd.Parameters.Add("@pMonday", SqlDbType.Money).Value = this.Monday == decimal.Zero ? (object)DBNull.Value : this.Monday;
          _sql_cmd.Parameters.Add("@pTuesday", SqlDbType.Money).Value = this.Tuesday == decimal.Zero ? (object)DBNull.Value : this.Tuesday;
          _sql_cmd.Parameters.Add("@pWednesday", SqlDbType.Money).Value = this.Wednesday == decimal.Zero ? (object)DBNull.Value : this.Wednesday;
          _sql_cmd.Parameters.Add("@pThursday", SqlDbType.Money).Value = this.Thursday == decimal.Zero ? (object)DBNull.Value : this.Thursday;
          _sql_cmd.Parameters.Add("@pFriday", SqlDbType.Money).Value = this.Friday == decimal.Zero ? (object)DBNull.Value : this.Friday;
          _sql_cmd.Parameters.Add("@pSaturday", SqlDbType.Money).Value = this.Saturday == decimal.Zero ? (object)DBNull.Value : this.Saturday;
          _sql_cmd.Parameters.Add("@pSunday", SqlDbType.Money).Value = this.Sunday == decimal.Zero ? (object)DBNull.Value : this.Sunday;
          _sql_cmd.Parameters.Add("@pTerminals", SqlDbType.Xml).Value = String.IsNullOrEmpty(this.Terminals) ? (object)DBNull.Value : this.Terminals;
          // Unlike DB_Insert, this stores LastModification rather than WGDB.Now, so the caller
          // must set LastModification before updating. Otherwise the value it already holds is
          // written, which is WGDB.MinDate for an instance from the parameterless constructor.
          this.LastUpdate = this.LastModification;
          _sql_cmd.Parameters.Add("@pLastUpdate", SqlDbType.DateTime).Value = this.LastUpdate;

          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error(String.Format("JackpotContribution.DB_Update -> JackpotContributionId: {0}", this.Id));
            return false;
          }

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("JackpotContribution.DB_Update -> JackpotContributionId: {0}", this.Id));
        Log.Exception(_ex);
      }

      return false;
    }

    #endregion

    /// <summary>
    /// Copies Id, LastUpdate and every property declared here into a new instance. LastModification
    /// is not copied and keeps the WGDB.MinDate set by the parameterless constructor. The string
    /// properties share the same immutable instances.
    /// </summary>
    internal JackpotContribution Clone()
    {
      JackpotContribution _jackpot_contribution = new JackpotContribution();
      _jackpot_contribution.Id = this.Id;
      _jackpot_contribution.JackpotId = this.JackpotId;
      _jackpot_contribution.Name = this.Name;
      _jackpot_contribution.Type = this.Type;
      _jackpot_contribution.FixedContribution = this.FixedContribution;
      _jackpot_contribution.Monday = this.Monday;
      _jackpot_contribution.Tuesday = this.Tuesday;
      _jackpot_contribution.Wednesday = this.Wednesday;
      _jackpot_contribution.Thursday = this.Thursday;
      _jackpot_contribution.Friday = this.Friday;
      _jackpot_contribution.Saturday = this.Saturday;
      _jackpot_contribution.Sunday = this.Sunday;
      _jackpot_contribution.Terminals = this.Terminals;
      _jackpot_contribution.LastUpdate = this.LastUpdate;
      _jackpot_contribution.ContributionState = this.ContributionState;

      return _jackpot_contribution;
    }
  }
}
