/*
 * Loads, saves and deletes per-user report filter templates for one form and form mode, using the
 * tables filter_templates and filter_templates_default. A template row holds the name, filter,
 * owner and generic flag. A separate per-user row holds whether the template is that user's
 * default. Each public operation opens its own DB_TRX and passes its SqlTransaction to a private
 * DB_ method. Writes commit only when that method reports success. Before an insert or update,
 * DB_OverrideDefaults can clear the user's other defaults for the same form and mode. FromXml and
 * ToXml convert filter datasets to and from XML text.
 */
using System;
using System.Text;
using WELVOLIA.Common;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common.ReportTemplates
{
  /// <summary>
  /// Class for template reports
  /// </summary>
  public class ReportTemplate : IDisposable
  {
    #region Contants

    /// <summary>
    /// The indexes match the column order of the SELECT in DB_GetReportTemplate and
    /// DB_GetReportTemplates. Reordering those SELECT lists breaks DB_ReportTemplateDataMapper.
    /// </summary>
    public const Int32 SQL_COLUMN_TEMPLATES_FILTER_ID = 0;
    public const Int32 SQL_COLUMN_TEMPLATES_NAME = 1;
    public const Int32 SQL_COLUMN_TEMPLATES_DESCRIPTION = 2;
    public const Int32 SQL_COLUMN_TEMPLATES_FORM_ID = 3;
    public const Int32 SQL_COLUMN_TEMPLATES_FORM_MODE = 4;
    public const Int32 SQL_COLUMN_TEMPLATES_USER_ID = 5;
    /// <summary>
    /// Column 6 is ISNULL(ftd_default, 0), so it reads as false when the user has no row in
    /// filter_templates_default.
    /// </summary>
    public const Int32 SQL_COLUMN_TEMPLATES_DEFAULT = 6;
    public const Int32 SQL_COLUMN_TEMPLATES_GENERIC = 7;
    public const Int32 SQL_COLUMN_TEMPLATES_OWNER = 8;
    public const Int32 SQL_COLUMN_TEMPLATES_FILTER = 9;
    public const Int32 SQL_COLUMN_TEMPLATES_CREATED = 10;
    public const Int32 SQL_COLUMN_TEMPLATES_LAST_UPDATED = 11;

    #endregion Contants

    public Int64 Id { get; set; }
    public String Name { get; set; }
    public String Description { get; set; }
    public Int32 FormId { get; set; }
    public Int32 FormMode { get; set; }
    public Int32 UserId { get; set; }
    public Boolean IsGeneric { get; set; }
    public Boolean IsDefault { get; set; }
    public Int32 Owner { get; set; }
    public String Filter { get; set; }
    public DateTime Created { get; set; }
    public DateTime LastUpdated { get; set; }
    /// <summary>
    /// Filled by DB_GetReportTemplates. It is created only by the three-argument constructor.
    /// </summary>
    public DataTable Templates { get; set; }
    /// <summary>
    /// When true, inserting or updating first clears this user's default flag on every template for
    /// the same FormId and FormMode.
    /// </summary>
    public bool OverrideDefault { get; set; }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="formId"></param>
    /// <param name="formMode"></param>
    public ReportTemplate(Int32 userId, Int32 formId, Int32 formMode)
    {
      // These three values scope every query. Id must also be set before GetReportTemplate or
      // UpdateReportTemplate.
      UserId = userId;
      FormId = formId;
      FormMode = formMode;
      Templates = new DataTable();
      OverrideDefault = false;
    }

    /// <summary>
    /// Constructor
    /// </summary>
    public ReportTemplate()
    {
    }

    /// <summary>
    /// Returns all templates
    /// </summary>
    /// <returns></returns>
    public bool GetReportTemplates()
    {
      using (var _db_trx = new DB_TRX())
      {
        // This is a read-only path, so the transaction is disposed without a commit.
        return DB_GetReportTemplates(_db_trx.SqlTransaction);
      }
    }

    /// <summary>
    /// Returns one template
    /// </summary>
    /// <returns></returns>
    public bool GetReportTemplate()
    {
      using (var _db_trx = new DB_TRX())
      {
        // On success, Name, Description, flags, Filter and dates are filled from the row matching
        // Id and UserId.
        return DB_GetReportTemplate(_db_trx.SqlTransaction);
      }
    }
 
    /// <summary>
    /// Inserts a template in DataBase
    /// </summary>
    /// <returns></returns>
    public bool InsertReportTemplate()
    {
      var _status = false;

      using (var _db_trx = new DB_TRX())
      {
        try
        {
          // DB_InsertReportTemplate catches its own exceptions and returns false, so a failed
          // insert reaches the Rollback branch here.
          _status = DB_InsertReportTemplate(_db_trx.SqlTransaction);

          if (_status)
          {
            _db_trx.Commit();
          }
          else
          {
            _db_trx.Rollback();
          }
        }
        catch (Exception _ex)
        {
          // Any exception from Commit or Rollback is logged, and the status already computed is
          // returned.
          Log.Exception(_ex);
        }
      }

      return _status;
    }

    /// <summary>
    /// Updates a template in DataBase
    /// </summary>
    /// <returns></returns>
    public bool UpdateReportTemplate()
    {
      var _status = false;

      using (var _db_trx = new DB_TRX())
      {
        try
        {
          // For a non-owner, this only updates or creates that user's default row, because the
          // template columns are changed only when Owner equals UserId.
          _status = DB_UpdateReportTemplate(_db_trx.SqlTransaction);

          if (_status)
          {
            _db_trx.Commit();
          }
          else
          {
            _db_trx.Rollback();
          }
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }
      }

      return _status;
    }

    /// <summary>
    /// Deletes a template in DataBase
    /// </summary>
    /// <returns></returns>
    public bool DeleteReportTemplate(Int64 templateId)
    {
      var _status = false;

      using (var _db_trx = new DB_TRX())
      {
        try
        {
          // Deletes by the templateId argument, not by the Id property.
          _status = DB_DeleteReportTemplate(templateId, _db_trx.SqlTransaction);

          if (_status)
          {
            _db_trx.Commit();
          }
          else
          {
            _db_trx.Rollback();
          }
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }
      }

      return _status;
    }

    /// <summary>
    /// Checks whether a template can be the default one
    /// </summary>
    /// <returns></returns>
    public static bool CanBeDefault(Int64 _templateid, Int32 _formId, Int32 _formMode, Int32 _userId)
    {
      // Starts as true, so an exception while opening the transaction yields true. The inner
      // method catches its own errors and returns false instead.
      var _status = true;

      try
      {
        using (var _db_trx = new DB_TRX())
        {
          // For example, if the user's default for this form and mode is template 7, asking for 7
          // gives true and asking for 9 gives false. With no default, the answer is true.
          _status = DB_GetDefaultReportTemplate(_templateid, _formId, _formMode, _userId, _db_trx.SqlTransaction);
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _status;
    }

    public static DataSet FromXml(String Body)
    {
      DataSet _ds = new DataSet();

      // XmlReadMode.Auto lets the reader use an inline schema if the text has one and otherwise
      // infer the columns.
      Misc.DataSetFromXml(_ds, Body, XmlReadMode.Auto);

      return _ds;
    }

    public static String ToXml(DataSet ds)
    {
      // IgnoreSchema writes data only, so reading the text back through FromXml infers column
      // types instead of restoring the original schema.
      return Misc.DataSetToXml(ds, XmlWriteMode.IgnoreSchema);
    }

    #region Private methods

    /// <summary>
    /// Get's the default template for a form and user
    /// </summary>
    /// <returns></returns>
    private static bool DB_GetDefaultReportTemplate(Int64 _templateId, Int32 _formId, Int32 _formMode, Int32 _userId, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      var _status = false;

      try
      {
        _sb = new StringBuilder();

        // The INNER JOIN keeps only templates that have a default row for the user.
        _sb.AppendLine("     SELECT   ft_filter_template_id                          ");
        _sb.AppendLine("       FROM   filter_templates                               ");
        _sb.AppendLine(" INNER JOIN   filter_templates_default                       ");
        _sb.AppendLine("         ON   ft_filter_template_id = ftd_filter_template_id ");
        _sb.AppendLine("      WHERE   ftd_user_id = @pUserId                         ");
        _sb.AppendLine("        AND   ftd_default = 1                                ");
        _sb.AppendLine("        AND   ft_form_id = @pFormId                          ");
        _sb.AppendLine("        AND   ft_form_mode = @pFormMode                      ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = _userId;
          _sql_cmd.Parameters.Add("@pFormId", SqlDbType.Int).Value = _formId;
          _sql_cmd.Parameters.Add("@pFormMode", SqlDbType.Int).Value = _formMode;

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            // Only the first row is read. If more than one default exists, the remaining rows are
            // ignored.
            if (_reader.Read())
            {
              if (_templateId == _reader.GetInt64(0))
              {
                _status = true;
              }
            }
            else
            {
              _status = true;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _status;
    }

    /// <summary>
    /// Selects all templates 
    /// </summary>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    private Boolean DB_GetReportTemplates(SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      Boolean _status = false;

      try
      {
        _sb = new StringBuilder();

        _sb.AppendLine("    SELECT   ft_filter_template_id                           ");
        _sb.AppendLine("           , ft_name                                         ");
        _sb.AppendLine("           , ft_description                                  ");
        _sb.AppendLine("           , ft_form_id                                      ");
        _sb.AppendLine("           , ft_form_mode                                    ");
        _sb.AppendLine("           , ISNULL(ftd_user_id, 0)                          ");
        _sb.AppendLine("           , ISNULL(ftd_default, 0)                          ");
        _sb.AppendLine("           , ft_generic                                      ");
        _sb.AppendLine("           , ft_owner                                        ");
        _sb.AppendLine("           , ft_filter                                       ");
        _sb.AppendLine("           , ft_created                                      ");
        _sb.AppendLine("           , ft_last_updated                                 ");
        _sb.AppendLine("      FROM   filter_templates                                ");
        // The user condition sits in the ON clause, so each template joins to at most this user's
        // default row. Templates without one get NULL, which ISNULL turns into 0.
        _sb.AppendLine(" LEFT JOIN   filter_templates_default                        ");
        _sb.AppendLine("        ON   ft_filter_template_id = ftd_filter_template_id  ");
        _sb.AppendLine("       AND   ftd_user_id = @pUserId                          ");
        _sb.AppendLine("     WHERE   ft_form_id = @pFormId                           ");
        _sb.AppendLine("       AND   ft_form_mode = @pFormMode                       ");
        // A template is listed if the user has a default row for it, whether set or not, or if it
        // is generic.
        _sb.AppendLine("       AND  (ftd_user_id = @pUserId                          ");
        _sb.AppendLine("        OR   ft_generic = 1)                                 ");
        _sb.AppendLine("  ORDER BY   ft_name ASC                                     ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = UserId;
          _sql_cmd.Parameters.Add("@pFormId", SqlDbType.Int).Value = FormId;
          _sql_cmd.Parameters.Add("@pFormMode", SqlDbType.Int).Value = FormMode;

          using (SqlDataAdapter _da = new SqlDataAdapter(_sql_cmd))
          {
            // Fill adds rows to the existing Templates table. It is not cleared first, so repeated
            // calls accumulate rows.
            _da.Fill(Templates);
            if (Templates != null)
            {
              _status = true;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _status;
    }

    /// <summary>
    /// Selects one template 
    /// </summary>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    private Boolean DB_GetReportTemplate(SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      Boolean _status = false;

      try
      {
        _sb = new StringBuilder();

        _sb.AppendLine("    SELECT   ft_filter_template_id                           ");
        _sb.AppendLine("           , ft_name                                         ");
        _sb.AppendLine("           , ft_description                                  ");
        _sb.AppendLine("           , ft_form_id                                      ");
        _sb.AppendLine("           , ft_form_mode                                    ");
        _sb.AppendLine("           , ISNULL(ftd_user_id, 0)                          ");
        _sb.AppendLine("           , ISNULL(ftd_default, 0)                          ");
        _sb.AppendLine("           , ft_generic                                      ");
        _sb.AppendLine("           , ft_owner                                        ");
        _sb.AppendLine("           , ft_filter                                       ");
        _sb.AppendLine("           , ft_created                                      ");
        _sb.AppendLine("           , ft_last_updated                                 ");
        _sb.AppendLine("      FROM   filter_templates                                ");
        _sb.AppendLine(" LEFT JOIN   filter_templates_default                        ");
        _sb.AppendLine("        ON   ft_filter_template_id = ftd_filter_template_id  ");
        _sb.AppendLine("       AND   ftd_user_id = @pUserId                          ");
        // Filtered by template id only, so FormId and FormMode here are overwritten from the row
        // rather than used as filters.
        _sb.AppendLine("     WHERE   ft_filter_template_id = @pfilterId              ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pfilterId", SqlDbType.BigInt).Value = Id;
          _sql_cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = UserId;

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            // Success needs both a matching row and a mapping without exceptions.
            if (_reader.Read() && DB_ReportTemplateDataMapper(_reader))
            {
              _status = true;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _status;
    }
    
    /// <summary>
    /// Maps DataReader into object data
    /// </summary>
    /// <param name="SqlReader"></param>
    /// <returns></returns>
    private bool DB_ReportTemplateDataMapper(SqlDataReader SqlReader)
    {
      Boolean _status = false;

      try
      {
        // Id and the user-id column are not mapped, so Id keeps the value that was queried and
        // UserId keeps the caller's user.
        Name = SqlReader.GetString(ReportTemplate.SQL_COLUMN_TEMPLATES_NAME);
        Description = SqlReader.GetString(ReportTemplate.SQL_COLUMN_TEMPLATES_DESCRIPTION);
        FormId = SqlReader.GetInt32(ReportTemplate.SQL_COLUMN_TEMPLATES_FORM_ID);
        FormMode = SqlReader.GetInt32(ReportTemplate.SQL_COLUMN_TEMPLATES_FORM_MODE);
        IsDefault = SqlReader.GetBoolean(ReportTemplate.SQL_COLUMN_TEMPLATES_DEFAULT);
        IsGeneric = SqlReader.GetBoolean(ReportTemplate.SQL_COLUMN_TEMPLATES_GENERIC);
        Owner = SqlReader.GetInt32(ReportTemplate.SQL_COLUMN_TEMPLATES_OWNER);
        // GetString throws on NULL, so a NULL name, description or filter makes the mapper return
        // false.
        Filter = SqlReader.GetString(ReportTemplate.SQL_COLUMN_TEMPLATES_FILTER);
        // A NULL date becomes WGDB.MinDate instead of throwing.
        Created = SqlReader.IsDBNull(SQL_COLUMN_TEMPLATES_CREATED) ? WGDB.MinDate : SqlReader.GetDateTime(SQL_COLUMN_TEMPLATES_CREATED);
        LastUpdated = SqlReader.IsDBNull(SQL_COLUMN_TEMPLATES_LAST_UPDATED) ? WGDB.MinDate : SqlReader.GetDateTime(SQL_COLUMN_TEMPLATES_LAST_UPDATED);
        _status = true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _status;
    }

    /// <summary>
    /// Inserts a report template in DB
    /// </summary>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    private bool DB_InsertReportTemplate(SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      SqlParameter _template_id;
      Boolean _status = false;

      try
      {
        //There can only be 1 default template per user per Form and FormMode
        DB_OverrideDefaults(SqlTrx);

        // One batch inserts the template, captures its identity into @pId, then inserts the
        // creator's default row using that id, all inside the caller's transaction.
        _sb = new StringBuilder();
        _sb.AppendLine(" INSERT INTO   filter_templates	         ");
        _sb.AppendLine("             ( ft_name					         ");
        _sb.AppendLine("             , ft_description		         ");
        _sb.AppendLine("             , ft_form_id				         ");
        _sb.AppendLine("             , ft_form_mode			         ");
        _sb.AppendLine("             , ft_generic				         ");
        _sb.AppendLine("             , ft_owner					         ");
        _sb.AppendLine("             , ft_filter				         ");
        _sb.AppendLine("             , ft_created				         ");
        _sb.AppendLine("             , ft_last_updated )         ");
        _sb.AppendLine("     VALUES  (                           ");
        _sb.AppendLine("               @pName					           ");
        _sb.AppendLine("             , @pDescription		         ");
        _sb.AppendLine("             , @pFormId					         ");
        _sb.AppendLine("             , @pFormMode				         ");
        _sb.AppendLine("             , @pGeneric				         ");
        _sb.AppendLine("             , @pOwner					         ");
        _sb.AppendLine("             , @pFilter					         ");
        _sb.AppendLine("             , GETDATE()				         ");
        _sb.AppendLine("             , GETDATE()  )              ");
        // SCOPE_IDENTITY returns the identity generated by the preceding INSERT in this batch, so
        // identities from triggers do not reach @pId.
        _sb.AppendLine(" SET     @pId = SCOPE_IDENTITY()         ");

        _sb.AppendLine(" INSERT INTO   filter_templates_default	 ");
        _sb.AppendLine("             ( ftd_filter_template_id		 ");
        _sb.AppendLine("             , ftd_user_id		         ");
        _sb.AppendLine("             , ftd_default)			       ");
        _sb.AppendLine("     VALUES  (                           ");
        _sb.AppendLine("               @pId					             ");
        _sb.AppendLine("             , @pUserId		               ");
        _sb.AppendLine("             , @pDefault)			         ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.AddRange(new SqlParameter[]
          {
            new SqlParameter("@pName", Name),
            new SqlParameter("@pDescription", Description),
            new SqlParameter("@pFormId", FormId),
            new SqlParameter("@pFormMode", FormMode),
            new SqlParameter("@pUserId", UserId),
            new SqlParameter("@pDefault", IsDefault),
            new SqlParameter("@pGeneric", IsGeneric),
            new SqlParameter("@pOwner", UserId),
            new SqlParameter("@pFilter", Filter)
          });

          _template_id = new SqlParameter("@pId", SqlDbType.BigInt);
          _template_id.Direction = ParameterDirection.Output;

          _sql_cmd.Parameters.Add(_template_id);

          // The affected count covers both inserts. Id is refreshed from the output parameter only
          // when it is positive.
          if (_sql_cmd.ExecuteNonQuery() > 0)
          {
            Id = (Int64)_template_id.Value;
          }
        }

        _status = true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _status;
    }

    /// <summary>
    /// Updates a report template in DB
    /// </summary>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    private Boolean DB_UpdateReportTemplate(SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      Boolean _status = false;

      try
      {
        //There can only be 1 default template per user per Form and FormMode
        DB_OverrideDefaults(SqlTrx);

        _sb = new StringBuilder();

        // Only the owner can change the template's own columns. For example, if user 5 saves
        // template 12 owned by user 3, only user 5's ftd_default row is written.
        if (Owner == UserId)
        {
          _sb.AppendLine(" UPDATE filter_templates																				      ");
          _sb.AppendLine(" SET ft_filter			= @pFilter																	      ");
          _sb.AppendLine("   , ft_description = @pDescription												      ");
          _sb.AppendLine("   , ft_name				= @pName																				      ");
          _sb.AppendLine("   , ft_generic			= @pGeneric																			      ");
          _sb.AppendLine("   , ft_last_updated = GETDATE()																	      ");
          _sb.AppendLine(" WHERE 1=1																														      ");
          _sb.AppendLine("   AND ft_filter_template_id = @pTemplateId;	                          ");
        }

        // This is an upsert of the user's default row. It inserts one when none exists for this
        // user and template; otherwise it updates ftd_default.
        _sb.AppendLine(" IF (SELECT   COUNT(*)                                ");
        _sb.AppendLine("       FROM   filter_templates_default               ");
        _sb.AppendLine("      WHERE   ftd_user_id = @pUserId                    ");
        _sb.AppendLine("        AND   ftd_filter_template_id = @pTemplateId) = 0        ");
        _sb.AppendLine("      INSERT INTO   filter_templates_default	 ");
        _sb.AppendLine("                  ( ftd_filter_template_id		 ");
        _sb.AppendLine("                  , ftd_user_id		         ");
        _sb.AppendLine("                  , ftd_default)			       ");
        _sb.AppendLine("          VALUES  (                           ");
        _sb.AppendLine("                    @pTemplateId					             ");
        _sb.AppendLine("                  , @pUserId		               ");
        _sb.AppendLine("                  , @pDefault)			         ");
        _sb.AppendLine(" ELSE                                        ");
        _sb.AppendLine("      UPDATE   filter_templates_default				 ");
        _sb.AppendLine("         SET   ftd_default = @pDefault			 ");
        _sb.AppendLine("       WHERE   ftd_filter_template_id = @pTemplateId	");
        _sb.AppendLine("         AND   ftd_user_id = @pUserId				 ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.AddRange(new SqlParameter[]
          {
            new SqlParameter("@pFilter", Filter),
            new SqlParameter("@pDescription", Description),
            new SqlParameter("@pName", Name),
            new SqlParameter("@pGeneric", IsGeneric),
            new SqlParameter("@pDefault", IsDefault),
            new SqlParameter("@pUserId", UserId),
            new SqlParameter("@pTemplateId", Id)
          });

          _sql_cmd.ExecuteNonQuery();
        }
        _status = true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _status;
    }

    /// <summary>
    /// Overrides default template for favors the new one
    /// </summary>
    /// <param name="SqlTrx"></param>
    private void DB_OverrideDefaults(SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();

      // No try block here, so an exception propagates to the caller's catch, which returns false.
      if (OverrideDefault)
      {
        _sb.AppendLine(" UPDATE   filter_templates_default				           ");
        _sb.AppendLine("    SET   ftd_default = 0                      ");
        _sb.AppendLine("  WHERE   ftd_User_id = @pUserId               ");
        // The default flag is also cleared on the template being saved, and the following
        // statement then sets it from IsDefault.
        _sb.AppendLine("    AND   ftd_filter_template_id IN            ");
        _sb.AppendLine("         (SELECT   ft_filter_template_id       ");
        _sb.AppendLine("            FROM   filter_templates    			         ");
        _sb.AppendLine("           WHERE   ft_form_id = @pFormId			     ");
        _sb.AppendLine("             AND   ft_form_mode = @pFormMode)  ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.AddRange(new SqlParameter[]
          {
            new SqlParameter("@pFormId", FormId),
            new SqlParameter("@pFormMode", FormMode),
            new SqlParameter("@pUserId", UserId)
          });

          _sql_cmd.ExecuteNonQuery();
        }
      }
    }

    /// <summary>
    /// Deletes report templates
    /// </summary>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    private Boolean DB_DeleteReportTemplate(Int64 templateId, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      Boolean _status = false;

      try
      {
        _sb = new StringBuilder();
        // Only the filter_templates row is deleted by this statement. The status is true even when
        // no row matched, because the affected count is ignored.
        _sb.AppendLine(" DELETE FROM filter_templates																				  ");
        _sb.AppendLine(" WHERE 1=1																														  ");
        _sb.AppendLine("   AND ft_filter_template_id = @pTemplateId;	                      ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pTemplateId", SqlDbType.BigInt).Value = templateId;

          _sql_cmd.ExecuteNonQuery();
          _status = true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _status;
    }

    #endregion

    public void Dispose()
    {
      // No connection is held between calls, because each method opens its own DB_TRX. Disposal
      // only resets the scope values and drops the Templates reference.
      UserId = -1;
      FormId = -1;
      Templates = null;
    }
  }
}
