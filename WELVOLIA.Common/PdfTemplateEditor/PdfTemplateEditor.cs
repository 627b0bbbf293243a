/*
 * Loads, checks, inserts, updates and deletes a template row in JACKPOT_TAX_TEMPLATE together with
 * its key mappings in JACKPOT_TAX_DOCUMENT_MAPPER, holding the row's values in the editor's own
 * properties. Each public method opens its own DB_TRX and hands its transaction to a private
 * worker, and the write paths call Commit only when that worker returns true. Mapping rows are
 * keyed not by template id but by year and by a document type derived from Type through
 * GetMappingTypeByTemplate. Every save replaces them as a whole, deleting that type and year and
 * then reinserting the current Mappings list.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Database;
using Bralavia.Logger;
using WELVOLIA.Common.IRS;

namespace WELVOLIA.Common.PdfTemplateEditor
{
  public class PdfTemplateEditor:PdfTemplateEditorBase
  {
    #region Constants

    /// <summary>
    /// Column ordinals for the reader built from DB_GetTemplateQuery_Select; the mapper reads by
    /// position, so these must follow that SELECT's column order.
    /// </summary>
    private const Int32 DB_TEMPLATE_ID = 0;
    private const Int32 DB_TEMPLATE_TYPE = 1;
    private const Int32 DB_TEMPLATE_YEAR = 2;
    private const Int32 DB_TEMPLATE_TEMPLATE = 3;
    private const Int32 DB_TEMPLATE_DESCRIPTION = 4;

    /// <summary>
    /// Ordinals for DB_GetMappingsQuery_Select, used by position in the same way.
    /// </summary>
    private const Int32 DB_TEMPLATE_MAPPINGS_TYPE = 0;
    private const Int32 DB_TEMPLATE_MAPPINGS_YEAR = 1;
    private const Int32 DB_TEMPLATE_MAPPINGS_PDF_KEY = 2;
    private const Int32 DB_TEMPLATE_MAPPINGS_BRALAVIA_KEY = 3;
    #endregion

    #region Public Properties/Fields
    /// <summary>
    /// Template type, stored as is in JTT_TYPE, but cast to IRSFormTax.IRS_TAX_FORMS and converted
    /// to a document type whenever mapping rows are read or saved.
    /// </summary>
    public Int32 Type
    {
      get;
      set;
    }
    public Int32 Year
    {
      get;
      set;
    }
    /// <summary>
    /// Raw template bytes written to and read from JTT_TEMPLATE.
    /// </summary>
    public byte[] Template
    {
      get;
      set;
    }
    public String Description
    {
      get;
      set;
    }
    /// <summary>
    /// Key pairs for this template's type and year; SaveMappings writes this list back as the
    /// complete set, so an item removed here is removed from the table on the next save.
    /// </summary>
    public List<PdfTemplateEditorMapping> Mappings
    {
      get;
      set;
    }

    #endregion

    #region Constructors

    /// <summary>
    /// Defaults for a template not yet stored: Id -1 equals DEFAULT_ID_VALUE, and the empty array,
    /// string and list give the insert parameters and SaveMappings non-null values.
    /// </summary>
    public PdfTemplateEditor()
    {
      Id = -1;
      Type = 0;
      Year = 0;
      Template = new byte[0];
      Description = String.Empty;
      Mappings = new List<PdfTemplateEditorMapping>();
    }
    /// <summary>
    /// Unlike the parameterless constructor it sets no defaults, so Mappings starts null until
    /// DB_MappingsDataMapper creates it for the first mapping row; a failed load is only logged,
    /// leaving the object partly filled or not filled at all.
    /// </summary>
    public PdfTemplateEditor(Int64 TemplateId)
    {
      if (!DB_GetTemplateByID(TemplateId))
      {
        Log.Error(String.Format("Error on load Template. TemplateId {0}", TemplateId));
      }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Reloads by the current Id, reading the template row and then its mappings inside one
    /// transaction.
    /// </summary>
    public Boolean GetTemplate()
    {
      return DB_GetTemplateByID(Id);
    } // GetTemplate

    /// <summary>
    /// True when a template row already exists for the current Type and Year; also false when the
    /// query throws, because the exception is only logged.
    /// </summary>
    public Boolean GetExistingTemplate()
    {
      return DB_GetExistingTemplate();
    } // GetExistingTemplate

    /// <summary>
    /// Each write method below returns true only after its worker succeeded and the transaction was
    /// committed.
    /// </summary>
    public Boolean UpdateTemplate()
    {
      return DB_UpdateTemplate();
    } // UpdateTemplate

    public Boolean InsertTemplate()
    {
      return DB_InsertTemplate();
    } // InsertTemplate

    /// <summary>
    /// Removes every template row with the current Type and Year, not only the one with this Id,
    /// and then its mappings.
    /// </summary>
    public Boolean DeleteTemplate()
    {
      return DB_DeleteTemplate();
    } // DeleteTemplate

    #endregion

    #region Get

    /// <summary>
    /// Get Template By Id
    /// </summary>
    /// <param name="TemplateId"></param>
    private Boolean DB_GetTemplateByID(Int64 TemplateId)
    {
      // The read runs in a DB_TRX that is disposed without Commit, since nothing is written.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return DB_GetTemplateByID(TemplateId, _db_trx.SqlTransaction);
      }
    }// DB_GetTemplateByID

    /// <summary>
    /// Check if existing
    /// </summary>
    private Boolean DB_GetExistingTemplate()
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return DB_GetExistingTemplate(_db_trx.SqlTransaction);
      }
    }// DB_GetExistingTemplate

    /// <summary>
    /// Get Template
    /// </summary>
    /// <param name="TemplateId"></param>
    /// <param name="SqlTrx"></param>
    private Boolean DB_GetTemplateByID(Int64 TemplateId, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        _sb.Append(DB_GetTemplateQuery_Select());

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pTemplateId", SqlDbType.BigInt).Value = TemplateId;

          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {
            // Only the first row is read; if none matches, the properties keep their current
            // values and the method still goes on to load mappings for the existing Type and Year.
            if (_sql_reader.Read())
            {
              if (!DB_TemplateDataMapper(_sql_reader))
              {
                return false;
              }
            }
          }
        }

        _sb = new StringBuilder();
        _sb.Append(DB_GetMappingsQuery_Select());

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          // Mappings are selected by the mapped document type and the year taken from the row just
          // read; for example, a FW2G template selects mapper rows with JTDM_DOC_TYPE 4 and that
          // year, each appended to Mappings.
          _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = GetMappingTypeByTemplate(Type);
          _sql_cmd.Parameters.Add("@pYear", SqlDbType.Int).Value = Year;

          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {
            while (_sql_reader.Read())
            {
              // A row that fails to map stops the load with false, and any mappings added before
              // it stay in the list.
              if (!DB_MappingsDataMapper(_sql_reader))
              {
                return false;
              }
            }
          }
        }

        return true;
      }
      catch (Exception ex)
      {
        // Any SQL or reader exception is logged and turned into a false result.
        Log.Exception(ex);
      }

      return false;
    }// DB_GetTemplateByID

    /// <summary>
    /// Get Template
    /// </summary>
    /// <param name="SqlTrx"></param>
    private Boolean DB_GetExistingTemplate(SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        _sb.Append(DB_GetExistingTemplate_Select());

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          // The raw Type is used here, unlike in the mapping queries, because JTT_TYPE stores the
          // template type itself.
          _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = Type;
          _sql_cmd.Parameters.Add("@pYear", SqlDbType.Int).Value = Year;

          // ExecuteScalar returns the COUNT, so any number of matching rows above zero means the
          // type and year are already taken.
          if (Convert.ToInt64(_sql_cmd.ExecuteScalar()) > 0)
          {
            return true;
          }

          return false;
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }// DB_GetExistingTemplate
    #endregion

    #region Update/Insert/Delete
    private Boolean DB_UpdateTemplate()
    {
      // Commit runs only when DB_Update reports success; otherwise the transaction is disposed
      // without Commit, along with the mapping delete and insert done inside it.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        if (DB_Update(_db_trx.SqlTransaction))
        {
          _db_trx.Commit();

          return true;
        }

        return false;
      }
    }// DB_UpdateTemplate


    private Boolean DB_InsertTemplate()
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        // Same rule: the template row and its mappings are committed together or not at all.
        if (DB_Insert(_db_trx.SqlTransaction))
        {
          _db_trx.Commit();

          return true;
        }

        return false;
      }
    }// DB_InsertTemplate

    private Boolean DB_DeleteTemplate()
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        if (DB_Delete(_db_trx.SqlTransaction))
        {
          _db_trx.Commit();

          return true;
        }

        return false;
      }
    }// DB_DeleteTemplate
    #endregion

    #region Auxiliar methods

    /// <summary>
    /// Get Template By Id
    /// </summary>
    private String DB_GetTemplateQuery_Select()
    {
      StringBuilder _sb;

      _sb = new StringBuilder();

      _sb.AppendLine("    SELECT   JTT_ID              ");
      _sb.AppendLine("           , JTT_TYPE            ");
      _sb.AppendLine("           , JTT_YEAR            ");
      _sb.AppendLine("           , JTT_TEMPLATE        ");
      _sb.AppendLine("           , JTT_DESCRIPTION     ");
      _sb.AppendLine("      FROM JACKPOT_TAX_TEMPLATE  ");
      _sb.AppendLine("     WHERE JTT_ID = @pTemplateId ");

      return _sb.ToString();
    }// DB_GetTemplateQuery_Select

    /// <summary>
    /// Build class with data reader and set in/out variables
    /// </summary>
    /// <param name="SqlReader"></param>
    private Boolean DB_TemplateDataMapper(SqlDataReader SqlReader)
    {
      // Fills this instance from the reader's current row.
      return DB_TemplateDataMapper(this, SqlReader);
    } //DB_TemplateDataMapper
    private Boolean DB_TemplateDataMapper(PdfTemplateEditor Template, SqlDataReader SqlReader)
    {
      try
      {
        // GetInt64, GetInt32 and GetString throw on a NULL column, as does the byte[] cast on
        // DBNull; the catch turns any of these into false.
        Template.Id = SqlReader.GetInt64(DB_TEMPLATE_ID);
        Template.Type = SqlReader.GetInt32(DB_TEMPLATE_TYPE);
        Template.Year = SqlReader.GetInt32(DB_TEMPLATE_YEAR);
        Template.Template = (byte[])SqlReader.GetValue(DB_TEMPLATE_TEMPLATE);
        Template.Description = SqlReader.GetString(DB_TEMPLATE_DESCRIPTION);

        return true;
      }
      catch (Exception ex)
      {
        Log.Error("Error on DB_TemplateDataMapper");
        Log.Exception(ex);
      }

      Template = null;

      return false;
    }//DB_TemplateDataMapper

    /// <summary>
    /// Get Mappings By Type & Year
    /// </summary>
    private String DB_GetMappingsQuery_Select()
    {
      StringBuilder _sb;

      _sb = new StringBuilder();

      _sb.AppendLine("    SELECT   JTDM_DOC_TYPE             ");
      _sb.AppendLine("           , JTDM_YEAR                 ");
      _sb.AppendLine("           , JTDM_PDF_KEY              ");
      _sb.AppendLine("           , JTDM_BRALAVIA_KEY            ");
      _sb.AppendLine("      FROM JACKPOT_TAX_DOCUMENT_MAPPER ");
      _sb.AppendLine("     WHERE JTDM_DOC_TYPE = @pType      ");
      _sb.AppendLine("       AND JTDM_YEAR = @pYear          ");

      return _sb.ToString();
    }// DB_GetMappingsQuery_Select

    /// <summary>
    /// Get Existing Template By Type & Year
    /// </summary>
    private String DB_GetExistingTemplate_Select()
    {
      StringBuilder _sb;

      _sb = new StringBuilder();

      // Counts rows instead of fetching them, which is all DB_GetExistingTemplate needs.
      _sb.AppendLine("    SELECT COUNT(JTT_ID)               ");
      _sb.AppendLine("      FROM JACKPOT_TAX_TEMPLATE        ");
      _sb.AppendLine("     WHERE JTT_TYPE = @pType           ");
      _sb.AppendLine("       AND JTT_YEAR = @pYear           ");

      return _sb.ToString();
    }// DB_GetExistingTemplate_Select

    /// <summary>
    /// Build class with data reader and set in/out variables
    /// </summary>
    /// <param name="SqlReader"></param>
    private Boolean DB_MappingsDataMapper(SqlDataReader SqlReader)
    {
      return DB_MappingsDataMapper(this, SqlReader);
    } //DB_MappingsDataMapper
    private Boolean DB_MappingsDataMapper(PdfTemplateEditor Template, SqlDataReader SqlReader)
    {
      try
      {
        // Created on demand because the constructor that loads by id leaves Mappings null.
        if (Template.Mappings == null) { Template.Mappings = new List<PdfTemplateEditorMapping>(); }

        // Columns are read by ordinal, so the mapping constants must match
        // DB_GetMappingsQuery_Select.
        Template.Mappings.Add(new PdfTemplateEditorMapping
        {
          Type = SqlReader.GetInt32(DB_TEMPLATE_MAPPINGS_TYPE),
          Year = SqlReader.GetInt32(DB_TEMPLATE_MAPPINGS_YEAR),
          PdfKey = SqlReader.GetString(DB_TEMPLATE_MAPPINGS_PDF_KEY),
          BralaviaKey = SqlReader.GetString(DB_TEMPLATE_MAPPINGS_BRALAVIA_KEY)
        });

        return true;
      }
      catch (Exception ex)
      {
        Log.Error("Error on DB_MappingsDataMapper");
        Log.Exception(ex);
      }

      Template = null;

      return false;
    }//DB_MappingsDataMapper

    /// <summary>
    /// Save Mappings
    /// </summary>
    /// <param name="SqlTrx"></param>
    private Boolean SaveMappings(SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      Boolean _first;
      Int32 _idx;

      _sb = new StringBuilder();
      _first = true;

      try
      {
        // DELETE
        Int32 _type = GetMappingTypeByTemplate(Type);

        _sb.AppendLine(" DELETE    FROM JACKPOT_TAX_DOCUMENT_MAPPER ");
        _sb.AppendLine("  WHERE    JTDM_DOC_TYPE = @pType           ");
        _sb.AppendLine("    AND    JTDM_YEAR = @pYear               ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = _type;
          _sql_cmd.Parameters.Add("@pYear", SqlDbType.Int).Value = Year;


          // The row count only chooses the log text, so deleting nothing, as on a first insert,
          // does not make the save fail.
          if (_sql_cmd.ExecuteNonQuery() > 0)
          {
            WELVOLIA.CommonA.Misc.WriteLog("PdfTemplateEditor.Delete - Table JACKPOT_TAX_DOCUMENT_MAPPER - OK", Log.Type.Message);
          }
          else
          {
            WELVOLIA.CommonA.Misc.WriteLog("PdfTemplateEditor.Delete - Table JACKPOT_TAX_DOCUMENT_MAPPER - ERROR", Log.Type.Message);
          }
        }

        // With no mappings the save ends after the delete, which is how DB_Delete clears a
        // template's mapper rows.
        if (Mappings == null || Mappings.Count == 0)
        {
          return true;
        }

        // INSERT
        _sb = new StringBuilder();

        _sb.AppendLine(" INSERT INTO  JACKPOT_TAX_DOCUMENT_MAPPER                                ");
        _sb.AppendLine("              ( JTDM_DOC_TYPE, JTDM_YEAR, JTDM_PDF_KEY, JTDM_BRALAVIA_KEY ) ");
        _sb.AppendLine("      VALUES                                                             ");

        _idx = 0;
        // Builds one multi-row VALUES list with numbered key parameters; for three mappings it
        // yields (@pType, @pYear, @pPdfKey0, @pBralaviaKey0),(@pType, @pYear, @pPdfKey1,
        // @pBralaviaKey1),(@pType, @pYear, @pPdfKey2, @pBralaviaKey2), all sharing @pType and
        // @pYear.
        foreach (PdfTemplateEditorMapping _item in Mappings)
        {
          if (_first)
          {
            _sb.Append(String.Format("(@pType, @pYear, @pPdfKey{0}, @pBralaviaKey{0})", _idx));

            _first = false;
          }
          else
          {
            _sb.Append(String.Format(",(@pType, @pYear, @pPdfKey{0}, @pBralaviaKey{0})", _idx));
          }
          _idx++;
        }

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = _type;
          _sql_cmd.Parameters.Add("@pYear", SqlDbType.Int).Value = Year;

          _idx = 0;
          // This loop must visit Mappings in the same order and count as the one above so that
          // every numbered parameter exists; each item's own Type and Year are not used, only the
          // editor's.
          foreach (PdfTemplateEditorMapping _item in Mappings)
          {
            // A null key is stored as an empty string.
            _sql_cmd.Parameters.Add("@pPdfKey" + _idx, SqlDbType.NVarChar).Value = (Object)_item.PdfKey ?? String.Empty;
            _sql_cmd.Parameters.Add("@pBralaviaKey" + _idx, SqlDbType.NVarChar).Value = (Object)_item.BralaviaKey ?? String.Empty;
            _idx++;
          }

          if (_sql_cmd.ExecuteNonQuery() > 0)
          {
            WELVOLIA.CommonA.Misc.WriteLog("PdfTemplateEditor.Insert - Table JACKPOT_TAX_DOCUMENT_MAPPER - OK", Log.Type.Message);
          }
          else
          {
            WELVOLIA.CommonA.Misc.WriteLog("PdfTemplateEditor.Insert - Table JACKPOT_TAX_DOCUMENT_MAPPER - ERROR", Log.Type.Message);
          }
        }
      }
      catch (Exception _ex)
      {
        // Logs the mapped document type and year; the false result lets DB_Insert and DB_Update
        // return false, so their caller does not commit.
        Log.Error(String.Format("PdfTemplateEditor.SaveMappings -> DocType: {0}, Year: {1}", GetMappingTypeByTemplate(Type), Year));
        Log.Exception(_ex);

        return false;
      }

      return true;
    }// SaveMappings

    /// <summary>
    /// Get Mapping Code by Template Type
    /// </summary>
    /// <param name="type"></param>
    private Int32 GetMappingTypeByTemplate(Int32 type)
    {
      Int32 _mapping;
      _mapping = 0;

      // FW2G maps to 4, F1042 to 5 and F1099 to 7; any other value falls through and returns 0.
      switch ((IRSFormTax.IRS_TAX_FORMS)type)
      {
        case IRSFormTax.IRS_TAX_FORMS.FW2G:
          _mapping = 4;
          break;

        case IRSFormTax.IRS_TAX_FORMS.F1042:
          _mapping = 5;
          break;

        case IRSFormTax.IRS_TAX_FORMS.F1099:
          _mapping = 7;
          break;
      }

      return _mapping;
    }// GetMappingTypeByTemplate
    #endregion

    #region Override methods
    internal override Boolean DB_Insert(SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" INSERT INTO    JACKPOT_TAX_TEMPLATE                             ");
        _sb.AppendLine("              ( JTT_ID                                           ");
        _sb.AppendLine("              , JTT_TYPE                                         ");
        _sb.AppendLine("              , JTT_YEAR                                         ");
        _sb.AppendLine("              , JTT_TEMPLATE                                     ");
        _sb.AppendLine("              , JTT_DESCRIPTION )                                ");
        _sb.AppendLine("      OUTPUT inserted.JTT_ID                                              ");
        _sb.AppendLine("      VALUES                                                     ");
        // The new id is taken as the current maximum plus one inside the same statement; on an
        // empty table it starts at 1, and the table stays locked until the transaction ends.
        _sb.AppendLine("              (( SELECT ISNULL(MAX(JTT_ID), 0) + 1 FROM JACKPOT_TAX_TEMPLATE WITH (UPDLOCK, HOLDLOCK) ) ");
        _sb.AppendLine("              , @pType                                           ");
        _sb.AppendLine("              , @pYear                                           ");
        _sb.AppendLine("              , @pTemplate                                       ");
        _sb.AppendLine("              , @pDescription )                                  ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = Type;
          _sql_cmd.Parameters.Add("@pYear", SqlDbType.Int).Value = Year;
          _sql_cmd.Parameters.Add("@pTemplate", SqlDbType.VarBinary).Value = Template;
          _sql_cmd.Parameters.Add("@pDescription", SqlDbType.NVarChar).Value = Description;

          // OUTPUT inserted.JTT_ID makes ExecuteScalar return the new id, which is copied into Id;
          // if nothing comes back, Id keeps its old value and the method still goes on to save
          // mappings.
          Object _obj = _sql_cmd.ExecuteScalar();

          if (_obj != null)
          {
            Id = Convert.ToInt64(_obj);
            WELVOLIA.CommonA.Misc.WriteLog("PdfTemplateEditor.Insert - Table JACKPOT_TAX_TEMPLATE - OK", Log.Type.Message);
          }
          else
          {
            WELVOLIA.CommonA.Misc.WriteLog("PdfTemplateEditor.Insert - Table JACKPOT_TAX_TEMPLATE - ERROR", Log.Type.Message);
          }
        }

        // Save Mappings
        if (!SaveMappings(SqlTrx))
        {
          // Returning false here makes DB_InsertTemplate skip Commit, so the template row and its
          // mappings are not committed apart.
          return false;
        }
      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("PdfTemplateEditor.DB_Insert -> Type: {0}, Year: {1}", Type, Year));
        Log.Exception(_ex);

        return false;
      }

      return true;
    }// DB_Insert

    internal override Boolean DB_Update(SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        // Only the template bytes and description change; the stored type and year stay, while the
        // mappings below are saved under the editor's current Type and Year.
        _sb.AppendLine(" UPDATE   JACKPOT_TAX_TEMPLATE            ");
        _sb.AppendLine("   SET    JTT_TEMPLATE = @pTemplate,      ");
        _sb.AppendLine("          JTT_DESCRIPTION = @pDescription ");
        _sb.AppendLine(" WHERE    JTT_ID = @pTemplateId           ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pTemplateId", SqlDbType.BigInt).Value = Id;
          _sql_cmd.Parameters.Add("@pDescription", SqlDbType.NVarChar).Value = Description;
          _sql_cmd.Parameters.Add("@pTemplate", SqlDbType.VarBinary).Value = Template;

          // Exactly one affected row counts as OK, but the count only chooses the log text and
          // does not stop the mapping save.
          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            WELVOLIA.CommonA.Misc.WriteLog("PdfTemplateEditor.Update - Table JACKPOT_TAX_TEMPLATE - OK", Log.Type.Message);
          }
          else
          {
            WELVOLIA.CommonA.Misc.WriteLog("PdfTemplateEditor.Update - Table JACKPOT_TAX_TEMPLATE - ERROR", Log.Type.Message);
          }
        }

        // Save Mappings
        if (!SaveMappings(SqlTrx))
        {
          return false;
        }
      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("PdfTemplateEditor.DB_Update -> Template Id: {0}", Id));
        Log.Exception(_ex);

        return false;
      }

      // Reached only when the update and the mapping save both succeeded, so the caller commits
      // the whole update.
      return true;
    }// DB_Update

    internal override Boolean DB_Delete(SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        // Deletes by year and type rather than by Id, so every template row with that pair is
        // removed.
        _sb.AppendLine(" DELETE FROM [jackpot_tax_template]                 ");
        _sb.AppendLine(" WHERE [jtt_year] = @pYear AND [jtt_type] = @pType  ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = Type;
          _sql_cmd.Parameters.Add("@pYear", SqlDbType.Int).Value = Year;

          Int32 _rows = _sql_cmd.ExecuteNonQuery();

          if (_rows > 0)
          {
            WELVOLIA.CommonA.Misc.WriteLog("PdfTemplateEditor.Delete - Table JACKPOT_TAX_TEMPLATE - OK", Log.Type.Message);
          }
          else
          {
            WELVOLIA.CommonA.Misc.WriteLog("PdfTemplateEditor.Delete - Table JACKPOT_TAX_TEMPLATE - ERROR", Log.Type.Message);
          }
        }

        // Clear Mappings
        if (Mappings != null)
        {
          // Emptying the list makes the SaveMappings call that follows run only its delete step
          // for this type and year.
          Mappings.Clear();
        }

        // Save Mappings
        SaveMappings(SqlTrx);
      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("PdfTemplateEditor.DB_Insert -> Type: {0}, Year: {1}", Type, Year));
        Log.Exception(_ex);

        return false;
      }

      return true;
    }// DB_Delete
    #endregion
  }
  /// <summary>
  /// Holds Id and the default write workers, each of which returns false, so a subclass that does
  /// not override one has no path that reaches Commit for it.
  /// </summary>
  public class PdfTemplateEditorBase
  {
    #region Public Constants
    /// <summary>
    /// Same -1 that the parameterless PdfTemplateEditor constructor gives Id for a template not yet
    /// stored.
    /// </summary>
    public const Int32 DEFAULT_ID_VALUE = -1;
    public const Int32 DEFAULT_INT_VALUE = 0;
    public const Int64 DEFAULT_LONG_VALUE = 0;
    public const Decimal DEFAULT_DECIMAL_VALUE = 0;
    #endregion

    #region Public Properties/Fields
    public Int64 Id { get; set; }
    #endregion

    #region Internal Methods
    internal virtual Boolean DB_Insert(SqlTransaction SqlTrx) { return false; }
    internal virtual Boolean DB_Update(SqlTransaction SqlTrx) { return false; }
    internal virtual Boolean DB_Delete(SqlTransaction SqlTrx) { return false; }
    #endregion
  }
  /// <summary>
  /// One mapper row pairing a PDF key with a Bralavia key; SaveMappings writes only the two keys
  /// and takes the type and year from the editor.
  /// </summary>
  public class PdfTemplateEditorMapping
  {
    #region Properties
    public Int32 Type
    {
      get;
      set;
    }
    public String PdfKey
    {
      get;
      set;
    }
    public String BralaviaKey
    {
      get;
      set;
    }
    public Int32 Year
    {
      get;
      set;
    }
    #endregion
  }
};
