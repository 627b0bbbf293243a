/*
 * Keeps saved report filter templates per form and form mode: each template row holds a name,
 * description, owner, generic flag and filter text, and a separate per-user table records which
 * template is that user's default. Each public method opens a DB_TRX, calls a private DB_ method
 * on its transaction, and for writes commits on true and rolls back on false. The private methods
 * log and swallow their own exceptions and return false, and that false drives the rollback.
 * Filters travel as XML written from and read back into a DataSet.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common;

namespace WELVOLIA.Common.ReportTemplates
{
  /// <summary>
  /// Serves both as a query object for one user, form and mode, filling Templates with the choices
  /// available, and as the record of a single template, whose properties GetReportTemplate loads
  /// and the insert and update methods write.
  /// </summary>
  public class ReportTemplate : IDisposable
  {
    #region Members
    /// <summary>
    /// Ordinal positions of the columns in the SELECT lists of DB_GetReportTemplates and
    /// DB_GetReportTemplate. DB_ReportTemplateDataMapper reads by these indexes, so adding or
    /// reordering a selected column means shifting these values to match.
    /// </summary>
    public const int SQL_COLUMN_TEMPLATES_FILTER_ID = 0;
    public const int SQL_COLUMN_TEMPLATES_NAME = 1;
    public const int SQL_COLUMN_TEMPLATES_DESCRIPTION = 2;
    public const int SQL_COLUMN_TEMPLATES_FORM_ID = 3;
    public const int SQL_COLUMN_TEMPLATES_FORM_MODE = 4;
    public const int SQL_COLUMN_TEMPLATES_USER_ID = 5;
    public const int SQL_COLUMN_TEMPLATES_DEFAULT = 6;
    public const int SQL_COLUMN_TEMPLATES_GENERIC = 7;
    public const int SQL_COLUMN_TEMPLATES_OWNER = 8;
    public const int SQL_COLUMN_TEMPLATES_FILTER = 9;
    public const int SQL_COLUMN_TEMPLATES_CREATED = 10;
    public const int SQL_COLUMN_TEMPLATES_LAST_UPDATED = 11; 
    #endregion

    #region Properties
    public Int32 Id { get; set; }
    public String Name { get; set; }
    public String Description { get; set; }
    public Int32 FormId { get; set; }
    public Int32 FormMode { get; set; }
    public Int32 UserId { get; set; }
    public bool IsGeneric { get; set; }
    public bool IsDefault { get; set; }
    public Int32 Owner { get; set; }
    public String Filter { get; set; }
    public DateTime Created { get; set; }
    public DateTime LastUpdated { get; set; }
    /// <summary>
    /// Result of GetReportTemplates, one row per template in the SELECT column order; the
    /// three-argument constructor creates it empty.
    /// </summary>
    public DataTable Templates { get; set; }
    /// <summary>
    /// When true, an insert or update first clears the default flag on every template this user has
    /// for the same form and mode, so the saved template can become the only default.
    /// </summary>
    public bool OverrideDefault { get; set; }
    #endregion

    #region Constructor
    /// <summary>
    /// Sets the user, form and mode that the list query and the default handling filter on, and
    /// prepares an empty Templates table; OverrideDefault starts false.
    /// </summary>
    public ReportTemplate(Int32 userId, Int32 formId, Int32 formMode)
    {
      this.UserId = userId;
      this.FormId = formId;
      this.FormMode = formMode;
      this.Templates = new DataTable();
      this.OverrideDefault = false;
    }

    /// <summary>
    /// Leaves every property at its type default, so Templates is null and Id, UserId, FormId and
    /// FormMode are 0 until they are set.
    /// </summary>
    public ReportTemplate() { }
    #endregion

    #region Public methods
    /// <summary>
    /// Read only, so the DB_TRX is disposed without a commit; the result is whatever
    /// DB_GetReportTemplates returns.
    /// </summary>
    public bool GetReportTemplates()
    {
      using (DB_TRX _trx = new DB_TRX())
      {
        return DB_GetReportTemplates(_trx.SqlTransaction);
      }
    }

    /// <summary>
    /// Loads the template whose id is Id into this instance, as seen by UserId, so IsDefault
    /// reflects that user's default row.
    /// </summary>
    public bool GetReportTemplate()
    {
      using (DB_TRX _trx = new DB_TRX())
      {
        return DB_GetReportTemplate(_trx.SqlTransaction);
      }
    }

    /// <summary>
    /// Runs the insert in its own transaction and commits only when DB_InsertReportTemplate returns
    /// true. That method catches its own errors and returns false, so a failure after the defaults
    /// were cleared rolls back the clearing as well.
    /// </summary>
    public bool InsertReportTemplate()
    {
      Boolean _result = false;

      using (DB_TRX _trx = new DB_TRX())
      {
        try
        {
          _result = this.DB_InsertReportTemplate(_trx.SqlTransaction);

          if (_result)
          {
            _trx.Commit();
          }
          else
          {
            _trx.Rollback();
          }
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }
      }

      return _result;
    } // InsertReportTemplate

    /// <summary>
    /// Same commit-or-rollback wrapper as InsertReportTemplate, placed around
    /// DB_UpdateReportTemplate.
    /// </summary>
    public bool UpdateReportTemplate()
    {
      Boolean _result = false;

      using (DB_TRX _trx = new DB_TRX())
      {
        try
        {
          _result = this.DB_UpdateReportTemplate(_trx.SqlTransaction);

          if (_result)
          {
            _trx.Commit();
          }
          else
          {
            _trx.Rollback();
          }
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }
      }

      return _result;
    } // UpdateReportTemplate

    /// <summary>
    /// Deletes the template given by templateId rather than by Id. It commits when the delete
    /// statement ran and rolls back when it threw.
    /// </summary>
    public bool DeleteReportTemplate(Int32 templateId)
    {
      Boolean _result = false;

      using (DB_TRX _trx = new DB_TRX())
      {
        try
        {
          _result = this.DB_DeleteReportTemplate(templateId, _trx.SqlTransaction);

          if (_result)
          {
            _trx.Commit();
          }
          else
          {
            _trx.Rollback();
          }
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }
      }

      return _result;
    } // DeleteReportTemplate

    /// <summary>
    /// Tells whether a template may be marked as the default for a user, form and mode, by asking
    /// DB_GetDefaultReportTemplate inside a read-only DB_TRX.
    /// </summary>
    public static bool CanBeDefault(Int32 _templateid, Int32 _formId, Int32 _formMode, Int32 _userId)
    {
      bool _ret = true;

      try
      {
        using (DB_TRX _trx = new DB_TRX())
        {
          _ret = DB_GetDefaultReportTemplate(_templateid, _formId, _formMode, _userId, _trx.SqlTransaction);
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _ret;
    } // CanBeDefault

    /// <summary>
    /// Rebuilds a DataSet from the XML kept in a template's Filter. XmlReadMode.Auto uses an inline
    /// schema when the XML has one and otherwise infers the tables from the data.
    /// </summary>
    public static DataSet FromXml(string Body)
    {
      DataSet _def = new DataSet();

      Misc.DataSetFromXml(_def, Body, XmlReadMode.Auto);

      return _def;
    } // FromXml

    /// <summary>
    /// Turns a DataSet into the XML stored in Filter. IgnoreSchema writes only the data, so FromXml
    /// has to infer the structure when reading it back.
    /// </summary>
    public static string ToXml(DataSet ds)
    {
      return Misc.DataSetToXml(ds, XmlWriteMode.IgnoreSchema);
    } // ToXml
    #endregion

    #region Private methods
    /// <summary>
    /// Looks up the template this user already has flagged as default for the form and mode. It
    /// returns true when there is none, or when the first one found is _templateId. It returns
    /// false when another template holds the default or the query failed. With default template 12
    /// stored, asking for 12 gives true and asking for 15 gives false.
    /// </summary>
    private static bool DB_GetDefaultReportTemplate(Int32 _templateId, Int32 _formId, Int32 _formMode, Int32 _userId, SqlTransaction SqlTrx)
    {
      StringBuilder _StringBuilder = new StringBuilder();
      bool _ret = false;

      try
      {
        _StringBuilder.AppendLine("     SELECT   ft_filter_template_id                          ");
        _StringBuilder.AppendLine("       FROM   filter_templates                               ");
        _StringBuilder.AppendLine(" INNER JOIN   filter_templates_default                       ");
        _StringBuilder.AppendLine("         ON   ft_filter_template_id = ftd_filter_template_id ");
        _StringBuilder.AppendLine("      WHERE   ftd_user_id = @pUserId                         ");
        _StringBuilder.AppendLine("        AND   ftd_default = 1                                ");
        _StringBuilder.AppendLine("        AND   ft_form_id = @pFormId                          ");
        _StringBuilder.AppendLine("        AND   ft_form_mode = @pFormMode                      ");

        using (SqlCommand _cmd = new SqlCommand(_StringBuilder.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = _userId;
          _cmd.Parameters.Add("@pFormId", SqlDbType.Int).Value = _formId;
          _cmd.Parameters.Add("@pFormMode", SqlDbType.Int).Value = _formMode;

          using (SqlDataReader _sql_reader = _cmd.ExecuteReader())
          {
            if (_sql_reader.Read())
            {
              if (_templateId == _sql_reader.GetInt64(0))
              {
                _ret = true;
              }
            }
            else
            {
              // No default row means the slot is free, so any template may take it.
              _ret = true;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _ret;
    } // GetDefaultReportTemplate

    /// <summary>
    /// Fills Templates with the templates of FormId and FormMode that this user either has a
    /// default-table row for or that are generic, sorted by name.
    /// </summary>
    private bool DB_GetReportTemplates(SqlTransaction SqlTrx)
    {
      StringBuilder _StringBuilder = new StringBuilder();
      bool _ret = false;

      try
      {
        _StringBuilder.AppendLine("    SELECT   ft_filter_template_id                           ");
        _StringBuilder.AppendLine("           , ft_name                                         ");
        _StringBuilder.AppendLine("           , ft_description                                  ");
        _StringBuilder.AppendLine("           , ft_form_id                                      ");
        _StringBuilder.AppendLine("           , ft_form_mode                                    ");
        // ISNULL turns the NULL default columns of an unmatched join into 0, so a generic template
        // the user has no row for shows user 0 and is not a default.
        _StringBuilder.AppendLine("           , ISNULL(ftd_user_id, 0)                          ");
        _StringBuilder.AppendLine("           , ISNULL(ftd_default, 0)                          ");
        _StringBuilder.AppendLine("           , ft_generic                                      ");
        _StringBuilder.AppendLine("           , ft_owner                                        ");
        _StringBuilder.AppendLine("           , ft_filter                                       ");
        _StringBuilder.AppendLine("           , ft_created                                      ");
        _StringBuilder.AppendLine("           , ft_last_updated                                 ");
        _StringBuilder.AppendLine("      FROM   filter_templates                                ");
        // The user test sits in the join condition, so a template with no row for this user still
        // comes back, with its default columns NULL.
        _StringBuilder.AppendLine(" LEFT JOIN   filter_templates_default                        ");
        _StringBuilder.AppendLine("        ON   ft_filter_template_id = ftd_filter_template_id  ");
        _StringBuilder.AppendLine("       AND   ftd_user_id = @pUserId                          ");
        _StringBuilder.AppendLine("     WHERE   ft_form_id = @pFormId                           ");
        _StringBuilder.AppendLine("       AND   ft_form_mode = @pFormMode                       ");
        // Without this user's row, only a generic template passes this test.
        _StringBuilder.AppendLine("       AND  (ftd_user_id = @pUserId                          ");
        _StringBuilder.AppendLine("        OR   ft_generic = 1)                                 ");
        _StringBuilder.AppendLine("  ORDER BY   ft_name ASC                                     ");

        using (SqlCommand _cmd = new SqlCommand(_StringBuilder.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = this.UserId;
          _cmd.Parameters.Add("@pFormId", SqlDbType.Int).Value = this.FormId;
          _cmd.Parameters.Add("@pFormMode", SqlDbType.Int).Value = this.FormMode;

          using (SqlDataAdapter _sql_da = new SqlDataAdapter(_cmd))
          {
            // Fill adds the rows to whatever Templates already holds, so calling this twice on one
            // instance adds the rows again rather than replacing them.
            _sql_da.Fill(this.Templates);

            if (Templates != null)
            {
              _ret = true;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _ret;
    } // GetReportTemplates

    /// <summary>
    /// Reads one template by Id, together with UserId's default row for it, and copies the first
    /// row into the properties. It returns false when no template has that id or the mapping fails.
    /// </summary>
    private bool DB_GetReportTemplate(SqlTransaction SqlTrx)
    {
      StringBuilder _StringBuilder = new StringBuilder();
      bool _ret = false;

      try
      {
        _StringBuilder.AppendLine("    SELECT   ft_filter_template_id                           ");
        _StringBuilder.AppendLine("           , ft_name                                         ");
        _StringBuilder.AppendLine("           , ft_description                                  ");
        _StringBuilder.AppendLine("           , ft_form_id                                      ");
        _StringBuilder.AppendLine("           , ft_form_mode                                    ");
        _StringBuilder.AppendLine("           , ISNULL(ftd_user_id, 0)                          ");
        _StringBuilder.AppendLine("           , ISNULL(ftd_default, 0)                          ");
        _StringBuilder.AppendLine("           , ft_generic                                      ");
        _StringBuilder.AppendLine("           , ft_owner                                        ");
        _StringBuilder.AppendLine("           , ft_filter                                       ");
        _StringBuilder.AppendLine("           , ft_created                                      ");
        _StringBuilder.AppendLine("           , ft_last_updated                                 ");
        _StringBuilder.AppendLine("      FROM   filter_templates                                ");
        _StringBuilder.AppendLine(" LEFT JOIN   filter_templates_default                        ");
        _StringBuilder.AppendLine("        ON   ft_filter_template_id = ftd_filter_template_id  ");
        _StringBuilder.AppendLine("       AND   ftd_user_id = @pUserId                          ");
        // Because the match is on the template id, the left join still returns the template when
        // the user has no default row, and IsDefault is then read as false.
        _StringBuilder.AppendLine("     WHERE   ft_filter_template_id = @pfilterId              ");

        using (SqlCommand _cmd = new SqlCommand(_StringBuilder.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pfilterId", SqlDbType.Int).Value = this.Id;
          _cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = this.UserId;

          using (SqlDataReader _sql_reader = _cmd.ExecuteReader())
          {
            if (_sql_reader.Read())
            {
              if (DB_ReportTemplateDataMapper(_sql_reader))
              {
                _ret = true;
              }
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _ret;
    } // GetReportTemplate

    /// <summary>
    /// Copies the current reader row into the properties, using the column constants; Id and UserId
    /// keep the values that selected the row. A read that throws, such as a NULL name, description
    /// or filter reaching GetString, is logged and gives false, and the properties set before it
    /// keep their new values.
    /// </summary>
    private bool DB_ReportTemplateDataMapper(SqlDataReader SqlReader)
    {
      bool _ret = false;
      try
      {
        this.Name = SqlReader.GetString(SQL_COLUMN_TEMPLATES_NAME);
        this.Description = SqlReader.GetString(SQL_COLUMN_TEMPLATES_DESCRIPTION);
        this.FormId = SqlReader.GetInt32(SQL_COLUMN_TEMPLATES_FORM_ID);
        this.FormMode = SqlReader.GetInt32(SQL_COLUMN_TEMPLATES_FORM_MODE);
        this.IsDefault = SqlReader.GetBoolean(SQL_COLUMN_TEMPLATES_DEFAULT);
        this.IsGeneric = SqlReader.GetBoolean(SQL_COLUMN_TEMPLATES_GENERIC);
        this.Owner = SqlReader.GetInt32(SQL_COLUMN_TEMPLATES_OWNER);
        this.Filter = SqlReader.GetString(SQL_COLUMN_TEMPLATES_FILTER);
        // NULL creation or update dates become WGDB.MinDate instead of throwing, unlike the other
        // columns.
        this.Created = SqlReader.IsDBNull(SQL_COLUMN_TEMPLATES_CREATED) ? WGDB.MinDate : SqlReader.GetDateTime(SQL_COLUMN_TEMPLATES_CREATED);
        this.LastUpdated = SqlReader.IsDBNull(SQL_COLUMN_TEMPLATES_LAST_UPDATED) ? WGDB.MinDate : SqlReader.GetDateTime(SQL_COLUMN_TEMPLATES_LAST_UPDATED);

        _ret = true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _ret;
    } // DataMapper

    /// <summary>
    /// Inserts a new template owned by UserId and this user's default row for it in one batch,
    /// after optionally clearing the user's other defaults, and stores the new identity in Id.
    /// </summary>
    private bool DB_InsertReportTemplate(SqlTransaction SqlTrx)
    {
      StringBuilder _StringBuilder = new StringBuilder();
      SqlParameter _param;
      bool _ret = false;

      try
      {
        // Clearing runs before the insert so that, when OverrideDefault and IsDefault are both
        // set, the new row is the only default left for this user, form and mode.
        DB_OverrideDefaults(SqlTrx);

        _StringBuilder.AppendLine(" INSERT INTO   filter_templates	         ");
        _StringBuilder.AppendLine("             ( ft_name					         ");
        _StringBuilder.AppendLine("             , ft_description		         ");
        _StringBuilder.AppendLine("             , ft_form_id				         ");
        _StringBuilder.AppendLine("             , ft_form_mode			         ");
        _StringBuilder.AppendLine("             , ft_generic				         ");
        _StringBuilder.AppendLine("             , ft_owner					         ");
        _StringBuilder.AppendLine("             , ft_filter				         ");
        _StringBuilder.AppendLine("             , ft_created				         ");
        _StringBuilder.AppendLine("             , ft_last_updated )         ");
        _StringBuilder.AppendLine("     VALUES  (                           ");
        _StringBuilder.AppendLine("               @pName					           ");
        _StringBuilder.AppendLine("             , @pDescription		         ");
        _StringBuilder.AppendLine("             , @pFormId					         ");
        _StringBuilder.AppendLine("             , @pFormMode				         ");
        _StringBuilder.AppendLine("             , @pGeneric					       ");
        _StringBuilder.AppendLine("             , @pOwner					         ");
        _StringBuilder.AppendLine("             , @pFilter					         ");
        _StringBuilder.AppendLine("             , GETDATE()					       ");
        _StringBuilder.AppendLine("             , GETDATE()  )              ");
        // SCOPE_IDENTITY gives the id generated by the insert just above in this batch. The second
        // insert uses it as the template key, and it returns to C# through the output parameter
        // @pId.
        _StringBuilder.AppendLine(" SET     @pId = SCOPE_IDENTITY()         ");

        _StringBuilder.AppendLine(" INSERT INTO   filter_templates_default	 ");
        _StringBuilder.AppendLine("             ( ftd_filter_template_id		 ");
        _StringBuilder.AppendLine("             , ftd_user_id		           ");
        _StringBuilder.AppendLine("             , ftd_default)				       ");
        _StringBuilder.AppendLine("     VALUES  (                           ");
        _StringBuilder.AppendLine("               @pId					             ");
        _StringBuilder.AppendLine("             , @pUserId		               ");
        _StringBuilder.AppendLine("             , @pDefault)					       ");

        using (SqlCommand _cmd = new SqlCommand(_StringBuilder.ToString(), SqlTrx.Connection, SqlTrx))
        {
          // @pOwner takes UserId, not Owner, so the inserting user always becomes the owner.
          _cmd.Parameters.AddRange(new SqlParameter[] { 
              new SqlParameter("@pName", this.Name)
            , new SqlParameter("@pDescription", this.Description)
            , new SqlParameter("@pFormId", this.FormId)
            , new SqlParameter("@pFormMode", this.FormMode)
            , new SqlParameter("@pUserId", this.UserId)
            , new SqlParameter("@pDefault", this.IsDefault)
            , new SqlParameter("@pGeneric", this.IsGeneric)
            , new SqlParameter("@pOwner", this.UserId)
            , new SqlParameter("@pFilter", this.Filter)});

          _param = new SqlParameter("@pId", SqlDbType.Int);
          _param.Direction = ParameterDirection.Output;
          _cmd.Parameters.Add(_param);

          // ExecuteNonQuery counts the rows of both inserts, so a positive count means the batch
          // ran and @pId holds the new id.
          if (_cmd.ExecuteNonQuery() > 0)
          {
            this.Id = (Int32)_param.Value;
          }
        }
        
        _ret = true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _ret;
    } // InsertReportTemplate

    /// <summary>
    /// Saves this instance over template Id, after optionally clearing the user's other defaults
    /// for the form and mode.
    /// </summary>
    private bool DB_UpdateReportTemplate(SqlTransaction SqlTrx)
    {
      StringBuilder _StringBuilder = new StringBuilder();
      bool _ret = false;

      try
      {
        DB_OverrideDefaults(SqlTrx);

        // Only the owner changes the template's own columns; for any other user the batch starts
        // at the IF and touches nothing but that user's default row. For example, Owner 4 with
        // UserId 9 leaves the name, filter and generic flag as they are.
        if (Owner == UserId)
        {
          _StringBuilder.AppendLine(" UPDATE filter_templates											      ");
          _StringBuilder.AppendLine(" SET ft_filter			= @pFilter								      ");
          _StringBuilder.AppendLine("   , ft_description = @pDescription						      ");
          _StringBuilder.AppendLine("   , ft_name				= @pName									      ");
          _StringBuilder.AppendLine("   , ft_generic			= @pGeneric								      ");
          _StringBuilder.AppendLine("   , ft_last_updated = GETDATE()							      ");
          _StringBuilder.AppendLine(" WHERE 1=1																	      ");
          _StringBuilder.AppendLine("   AND ft_filter_template_id = @pTemplateId;	      ");
        }
        // Inserts this user's default row when the user has none for the template; otherwise it
        // only sets ftd_default on the existing row.
        _StringBuilder.AppendLine(" IF (SELECT   COUNT(*)                                ");
        _StringBuilder.AppendLine("       FROM   filter_templates_default               ");
        _StringBuilder.AppendLine("      WHERE   ftd_user_id = @pUserId                    ");
        _StringBuilder.AppendLine("        AND   ftd_filter_template_id = @pTemplateId) = 0        ");

        _StringBuilder.AppendLine("      INSERT INTO   filter_templates_default	 ");
        _StringBuilder.AppendLine("                  ( ftd_filter_template_id		 ");
        _StringBuilder.AppendLine("                  , ftd_user_id		           ");
        _StringBuilder.AppendLine("                  , ftd_default)				       ");
        _StringBuilder.AppendLine("          VALUES  (                           ");
        _StringBuilder.AppendLine("                    @pTemplateId					             ");
        _StringBuilder.AppendLine("                  , @pUserId		               ");
        _StringBuilder.AppendLine("                  , @pDefault)					       ");

        _StringBuilder.AppendLine(" ELSE                                        ");
        _StringBuilder.AppendLine("      UPDATE   filter_templates_default				 ");
        _StringBuilder.AppendLine("         SET   ftd_default = @pDefault			 ");
        _StringBuilder.AppendLine("       WHERE   ftd_filter_template_id = @pTemplateId	");
        _StringBuilder.AppendLine("         AND   ftd_user_id = @pUserId				 ");

        using (SqlCommand _cmd = new SqlCommand(_StringBuilder.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.AddRange(new SqlParameter[] { new SqlParameter("@pFilter", this.Filter)
                                                      , new SqlParameter("@pDescription", this.Description)
                                                      , new SqlParameter("@pName", this.Name)
                                                      , new SqlParameter("@pGeneric", this.IsGeneric)
                                                      , new SqlParameter("@pDefault", this.IsDefault)
                                                      , new SqlParameter("@pUserId", this.UserId)
                                                      , new SqlParameter("@pTemplateId", this.Id)});
          _cmd.ExecuteNonQuery();
        }

        _ret = true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _ret;
    } // UpdateReportTemplate

    /// <summary>
    /// Sets ftd_default to 0 on every default row of this user whose template belongs to FormId and
    /// FormMode, generic templates included; it does nothing when OverrideDefault is false. It has
    /// no catch of its own, so an error surfaces in the calling insert or update, which logs it and
    /// returns false.
    /// </summary>
    private void DB_OverrideDefaults(SqlTransaction SqlTrx)
    {
      StringBuilder _StringBuilder = new StringBuilder();

      if (OverrideDefault)
      {
        _StringBuilder.AppendLine(" UPDATE   filter_templates_default	           ");
        _StringBuilder.AppendLine("    SET   ftd_default = 0                      ");
        _StringBuilder.AppendLine("  WHERE   ftd_User_id = @pUserId               ");
        _StringBuilder.AppendLine("    AND   ftd_filter_template_id IN            ");
        _StringBuilder.AppendLine("         (SELECT   ft_filter_template_id       ");
        _StringBuilder.AppendLine("            FROM   filter_templates    	       ");
        _StringBuilder.AppendLine("           WHERE   ft_form_id = @pFormId	     ");
        _StringBuilder.AppendLine("             AND   ft_form_mode = @pFormMode)  ");

        using (SqlCommand _cmd = new SqlCommand(_StringBuilder.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.AddRange(new SqlParameter[] { 
              new SqlParameter("@pFormId", this.FormId)
            , new SqlParameter("@pFormMode", this.FormMode)
            , new SqlParameter("@pUserId", this.UserId)});

          _cmd.ExecuteNonQuery();
        }
      }
    } // DB_OverrideDefaults

    /// <summary>
    /// Removes the filter_templates row whose id is templateId.
    /// </summary>
    private bool DB_DeleteReportTemplate(Int32 templateId, SqlTransaction SqlTrx)
    {
      StringBuilder _StringBuilder = new StringBuilder();
      bool _ret = false;

      try
      {
        _StringBuilder.AppendLine(" DELETE FROM filter_templates									");
        _StringBuilder.AppendLine(" WHERE 1=1																	");
        _StringBuilder.AppendLine("   AND ft_filter_template_id = @pTemplateId;	");

        using (SqlCommand _cmd = new SqlCommand(_StringBuilder.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pTemplateId", SqlDbType.Int).Value = templateId;

          // True means the statement ran, not that a row matched, so deleting an unknown id also
          // returns true and commits.
          _cmd.ExecuteNonQuery();
          _ret = true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _ret;
    }
    #endregion
    /// <summary>
    /// Marks the instance as spent by setting UserId and FormId to -1 and dropping Templates. No
    /// database resource is held here, because each DB_TRX lives only inside one method call.
    /// </summary>
    public void Dispose()
    {
      this.UserId = -1;
      this.FormId = -1;
      this.Templates = null;
    }
  }
}
