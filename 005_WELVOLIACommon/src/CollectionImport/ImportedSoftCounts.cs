/*
 * Holds one batch of soft counts keyed by a string id, keeps running bill and ticket totals in
 * step with those entries, and stores the batch as one SOFT_COUNTS row. Entries arrive through
 * AddSoftCount or AddOrUpdateSoftCount, or through the Int64 constructor, which runs LoadSoftCount
 * and then Deserialization to rebuild them from the row's XML columns. SaveImported turns the
 * dictionary and both lists into XML strings held in private fields. It then inserts a new row,
 * with up to two IMPORTED_FILES rows, when the id is zero, and updates the existing row otherwise.
 * SetCollectedStatus stamps the collection data and status, then saves. Most methods catch
 * exceptions, log them and return false or null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Xml.Serialization;
using System.IO;

namespace WELVOLIA.Common.CollectionImport
{
  /// <summary>
  /// A container for all softcounts imported on a given moment.
  /// </summary>
  public class ImportedSoftCounts : IImported
  {
    #region Public Members

    /// <summary>
    /// A file is stored only when its name is non-empty, and its bytes go into IF_FILE_CONTENT. The
    /// same name check decides both the SQL text and the parameters, so name and binary should be
    /// set together.
    /// </summary>
    public String m_file1_name;
    public Byte[] m_file1_binary;

    public String m_file2_name;
    public Byte[] m_file2_binary;

    /// <summary>
    /// Written to SC_NAME on insert and update, and read back as an empty string when the column is
    /// NULL.
    /// </summary>
    public String m_name;

    /// <summary>
    /// LoadSoftCount fills this, but UpdateSoftCount stamps SC_COLLECTION_DATETIME with the
    /// server's GETDATE() instead of this value.
    /// </summary>
    public DateTime m_collection_datetime;
    public Int32 m_collection_user_id;

    /// <summary>
    /// Sent only by InsertNewSoftCount. UpdateSoftCount leaves the import columns of an existing
    /// row unchanged.
    /// </summary>
    public DateTime m_import_datetime;
    public Int32 m_import_user_id;

    public DateTime m_cancel_datetime;
    public Int32 m_cancel_user_id;

    /// <summary>
    /// Only LoadSoftCount sets these, and neither save path writes them.
    /// </summary>
    public DateTime m_delete_datetime;
    public Int32 m_delete_user_id;

    /// <summary>
    /// Stored as an int. A new instance starts as PendingCollection, and a NULL column also loads
    /// as PendingCollection.
    /// </summary>
    public SoftCountStatus m_status;

    public DateTime m_working_day;
    public Int64 m_cage_session_id;
    /// <summary>
    /// Zero means no row exists yet, and SaveImported uses this to choose insert or update. A
    /// successful insert writes the new identity back here.
    /// </summary>
    public Int64 m_imported_soft_count_id;

    /// <summary>
    /// Running sums over the entries in m_soft_count, kept in step by the add methods.
    /// UpdateSoftCount writes them to the row, and InsertNewSoftCount does not.
    /// </summary>
    public Decimal m_total_bills;
    public Decimal m_total_tickets;

    #endregion

    #region Private Members

    /// <summary>
    /// Should only be affected by DB results or Serialization actions.
    /// Other cases use Dictionaries.
    /// </summary>
    private String m_xml_soft_count;
    /// <summary>
    /// These strings are overwritten by every SaveImported call and filled from the row by
    /// LoadSoftCount. Deserialization reads them to rebuild the two lists.
    /// </summary>
    private String m_xml_money_collections;
    private String m_xml_warning_errors;

    #endregion

    #region Dictionaries

    /// <summary>
    /// The key is whatever id the caller passes. After a load, the keys are rebuilt from each
    /// entry's m_soft_count_machine_id.
    /// </summary>
    public Dictionary<String, SoftCount> m_soft_count;
    public Dictionary<Int32, DataTable> m_merged_details;
    /// <summary>
    /// Serialized into SC_MONEY_COLLECTIONS. SetCollectedStatus replaces this reference with the
    /// caller's list.
    /// </summary>
    public List<Int64> m_money_collection;
    /// <summary>
    /// Serialized into SC_WARNINGS_ERRORS.
    /// </summary>
    public List<String> m_warning_errors;

    #endregion

    #region Constructor

    /// <summary>
    /// Default constructor: Collection Id and Name should be set.
    /// </summary>
    public ImportedSoftCounts()
    {
      // Empty collections let the add and serialize methods run at once on a new instance. The id
      // stays 0, so the first SaveImported inserts.
      m_soft_count = new Dictionary<String, SoftCount>();
      m_merged_details = new Dictionary<Int32, DataTable>();
      m_money_collection = new List<Int64>();
      m_warning_errors = new List<String>();

      m_status = SoftCountStatus.PendingCollection;
    }

    /// <summary>
    /// Constructor given a Collection ID. Will attempt
    /// to load the Id from the database.
    /// </summary>
    /// <param name="SoftCountId"></param>
    public ImportedSoftCounts(Int64 SoftCountId)
    {
      // The id must be set before LoadSoftCount, which reads this field for its query parameter.
      // The dictionaries are created before loading.
      m_soft_count = new Dictionary<String, SoftCount>();
      m_merged_details = new Dictionary<Int32, DataTable>();
      m_money_collection = new List<Int64>();
      m_warning_errors = new List<String>();
      m_imported_soft_count_id = SoftCountId;
      // The DB_TRX lives only for this load and is disposed when the using block ends. The Boolean
      // from LoadSoftCount is ignored, so a missing row leaves an object with the given id, empty
      // collections and default fields.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        LoadSoftCount(SoftCountId, _db_trx.SqlTransaction);
      }
    }

    #endregion

    #region IImported

    /// <summary>
    /// Identifies this container as the soft-count kind to code that works through IImported.
    /// </summary>
    public ImportedType GetImportedType()
    {
      return ImportedType.SoftCount;
    }


    #endregion

    #region Public Methods

    /// <summary>
    /// A replace keeps the totals consistent by removing the old entry's amounts before adding the
    /// new ones. For example, with total bills at 100 and the old entry at 40, a replacement worth
    /// 25 leaves 100 - 40 + 25 = 85. A null Id or a null Imported throws inside the try, which logs
    /// it and returns false.
    /// </summary>
    public Boolean AddOrUpdateSoftCount(SoftCount Imported,
                                        String Id)
    {
      try
      {
        // The dictionary may not exist yet, so it is created here on first use.
        if (m_soft_count == null)
        {
          m_soft_count = new Dictionary<string, SoftCount>();
        }

        SoftCount sc;
        if (m_soft_count.TryGetValue(Id, out sc))
        {
          m_total_bills -= sc.TotalBillsAmount;
          m_total_tickets -= sc.TicketList.m_total_tickets_amount;
          m_soft_count[Id] = Imported;
          m_total_bills += Imported.TotalBillsAmount;
          m_total_tickets += Imported.TicketList.m_total_tickets_amount;
        }
        else
        {
          m_soft_count.Add(Id, Imported);
          m_total_bills += Imported.TotalBillsAmount;
          m_total_tickets += Imported.TicketList.m_total_tickets_amount;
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
    /// Unlike AddOrUpdateSoftCount, this refuses an id that already exists. It returns false and
    /// leaves both the entry and the totals unchanged.
    /// </summary>
    public Boolean AddSoftCount(SoftCount Imported,
                                String Id)
    {
      try
      {
        if (m_soft_count == null)
        {
          m_soft_count = new Dictionary<string, SoftCount>();
        }

        SoftCount _sc;
        if (!m_soft_count.TryGetValue(Id, out _sc))
        {
          m_soft_count.Add(Id, Imported);

          m_total_bills += Imported.TotalBillsAmount;
          m_total_tickets += Imported.TicketList.m_total_tickets_amount;
        }
        else
        {
          return false;
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
        return false;
      }

      return true;
    }

    public Boolean GetSoftCount(String Id,
                                out SoftCount Imported)
    {
      // Throws if m_soft_count is still null.
      return m_soft_count.TryGetValue(Id, out Imported);
    }

    /// <summary>
    /// Returns a copy of the keys, so callers can change the dictionary while looping over the
    /// result. The order follows the dictionary's enumeration, and a null dictionary throws.
    /// </summary>
    public List<String> GetSoftCountIds()
    {
      return new List<string>(m_soft_count.Keys);
    }

    /// <summary>
    /// Serializes first so that both insert and update send the current contents. The out Xml
    /// receives the soft-count XML, or stays empty when an exception occurs before it is assigned.
    /// </summary>
    public Boolean SaveImported(SqlTransaction Trx, out String Xml)
    {

      Xml = String.Empty;

      try
      {
        m_xml_soft_count = SerializationSoftCount(m_soft_count);
        m_xml_money_collections = Serialize(m_money_collection);
        m_xml_warning_errors = Serialize(m_warning_errors);

        Xml = m_xml_soft_count;

        // InsertNewSoftCount sets its out argument to 0 before anything else. A failed insert
        // therefore leaves the id at 0, and the next save tries an insert again. A successful
        // insert makes later saves update that row.
        if (m_imported_soft_count_id != 0)
        {
          return UpdateSoftCount(Trx);
        }
        else
        {
          return InsertNewSoftCount(Trx, out m_imported_soft_count_id);
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// The fields are set before saving so the update carries them. If the id is still 0, the
    /// insert path runs instead, and that path does not write the collection user, cage session or
    /// totals. Passing m_xml_soft_count as the out argument simply stores the same soft-count XML
    /// back into it.
    /// </summary>
    public Boolean SetCollectedStatus(SqlTransaction Trx, int UserId, Int64 CageSession, List<Int64> MoneyCollections)
    {
      m_money_collection = MoneyCollections;
      m_collection_user_id = UserId;
      m_cage_session_id = CageSession;
      m_status = SoftCountStatus.Collected;

      return SaveImported(Trx, out m_xml_soft_count);
    }

    private Boolean InsertNewSoftCount(SqlTransaction Trx,
                                       out Int64 SoftCountID)
    {
      SoftCountID = 0;

      StringBuilder _sql;

      SqlParameter _id;
      Int32 _num_rows_inserted = 0;

      try
      {
        _sql = new StringBuilder();

        // Both variables start as NULL, so SC_FILE1_ID or SC_FILE2_ID stays NULL when its file is
        // skipped.
        _sql.AppendLine("DECLARE @pIdFile1 BIGINT;             ");
        _sql.AppendLine("DECLARE @pIdFile2 BIGINT;             ");
        _sql.AppendLine("                                      ");
        _sql.AppendLine("SET @pIdFile1 = NULL                  ");
        _sql.AppendLine("SET @pIdFile2 = NULL                  ");
        _sql.AppendLine("                                      ");

        // SAVE FILES
        if (!String.IsNullOrEmpty(m_file1_name))
        {
          _num_rows_inserted++;

          _sql.AppendLine("INSERT INTO  IMPORTED_FILES           ");
          _sql.AppendLine("   			    (IF_NAME                  ");
          _sql.AppendLine("   			   , IF_TYPE                  ");
          _sql.AppendLine("   			   , IF_IMPORT_DATETIME       ");
          _sql.AppendLine("   			   , IF_FILE_CONTENT)         ");
          _sql.AppendLine("   	 VALUES                           ");
          _sql.AppendLine("   			    (@pNameFile1              ");
          _sql.AppendLine("   			   , @pTypeFile1              ");
          _sql.AppendLine("   			   , GETDATE()                ");
          _sql.AppendLine("   			   , @pFile1)                 ");
          _sql.AppendLine("   	   SET @pIdFile1 = scope_identity()");


        }

        if (!String.IsNullOrEmpty(m_file2_name))
        {
          _num_rows_inserted++;

          _sql.AppendLine("INSERT INTO  IMPORTED_FILES           ");
          _sql.AppendLine("   			    (IF_NAME                  ");
          _sql.AppendLine("   			   , IF_TYPE                  ");
          _sql.AppendLine("   			   , IF_IMPORT_DATETIME       ");
          _sql.AppendLine("   			   , IF_FILE_CONTENT)         ");
          _sql.AppendLine("     VALUES                           ");
          _sql.AppendLine("   			    (@pNameFile2              ");
          _sql.AppendLine("   			   , @pTypeFile2              ");
          _sql.AppendLine("   			   , GETDATE()                ");
          _sql.AppendLine("   			   , @pFile2)                 ");
          _sql.AppendLine("   		 SET @pIdFile2 = scope_identity()");
        }

        _num_rows_inserted++;

        _sql.AppendLine("                                      ");
        _sql.AppendLine("INSERT INTO SOFT_COUNTS               ");
        _sql.AppendLine("           (SC_TYPE                   ");
        _sql.AppendLine("           ,SC_NAME                   ");
        _sql.AppendLine("           ,SC_IMPORT_DATETIME        ");
        _sql.AppendLine("           ,SC_IMPORT_USER_ID         ");
        _sql.AppendLine("           ,SC_STATUS                 ");
        _sql.AppendLine("           ,SC_FILE1_ID               ");
        _sql.AppendLine("           ,SC_FILE2_ID               ");
        _sql.AppendLine("           ,SC_WORKING_DAY            ");
        _sql.AppendLine("           ,SC_DATA                   ");
        _sql.AppendLine("           ,SC_MONEY_COLLECTIONS      ");
        _sql.AppendLine("           ,SC_WARNINGS_ERRORS)       ");
        _sql.AppendLine("     VALUES                           ");
        _sql.AppendLine("           (                          ");
        _sql.AppendLine("             @pType                   ");
        _sql.AppendLine("            ,@pName                   ");
        _sql.AppendLine("            ,@pImportDate             ");
        _sql.AppendLine("            ,@pImportUserId           ");
        _sql.AppendLine("            ,@pStatus                 ");
        _sql.AppendLine("            ,@pIdFile1                ");
        _sql.AppendLine("            ,@pIdFile2                ");
        _sql.AppendLine("            ,@pWorkingDay             ");
        _sql.AppendLine("            ,@pXmlData                ");
        _sql.AppendLine("            ,@pXmlMoneyCollections    ");
        _sql.AppendLine("            ,@pXmlWarning             ");
        _sql.AppendLine("           )                          ");
        // SCOPE_IDENTITY returns the identity of the last insert in this scope, which is the
        // SOFT_COUNTS row and not a file row, and it is returned through the output parameter.
        _sql.AppendLine("         SET   @pSoftCountId = SCOPE_IDENTITY()   ");

        using (SqlCommand _cmd = new SqlCommand(_sql.ToString(), Trx.Connection, Trx))
        {
          if (!String.IsNullOrEmpty(m_file1_name))
          {
            _cmd.Parameters.Add("@pNameFile1", SqlDbType.VarChar).Value = m_file1_name;
            _cmd.Parameters.Add("@pTypeFile1", SqlDbType.Int).Value = TypeImportedFiles.SoftCount;
            _cmd.Parameters.Add("@pFile1", SqlDbType.VarBinary).Value = m_file1_binary;
          }

          if (!String.IsNullOrEmpty(m_file2_name))
          {
            _cmd.Parameters.Add("@pNameFile2", SqlDbType.VarChar).Value = m_file2_name;
            _cmd.Parameters.Add("@pTypeFile2", SqlDbType.Int).Value = TypeImportedFiles.SoftCount;
            _cmd.Parameters.Add("@pFile2", SqlDbType.VarBinary).Value = m_file2_binary;
          }

          // SC_TYPE marks the row as coming from imported files. Both save paths write the same
          // value.
          _cmd.Parameters.Add("@pType", SqlDbType.Int).Value = TypeSoftCounts.ImportedFiles;
          _cmd.Parameters.Add("@pName", SqlDbType.VarChar).Value = m_name;
          _cmd.Parameters.Add("@pImportUserId", SqlDbType.Int).Value = m_import_user_id;
          _cmd.Parameters.Add("@pImportDate", SqlDbType.DateTime).Value = m_import_datetime;
          _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = m_status;
          _cmd.Parameters.Add("@pWorkingDay", SqlDbType.DateTime).Value = m_working_day;
          _cmd.Parameters.Add("@pXmlData", SqlDbType.Xml).Value = m_xml_soft_count;
          _cmd.Parameters.Add("@pXmlMoneyCollections", SqlDbType.Xml).Value = m_xml_money_collections;
          _cmd.Parameters.Add("@pXmlWarning", SqlDbType.Xml).Value = m_xml_warning_errors;
          _id = _cmd.Parameters.Add("@pSoftCountId", SqlDbType.BigInt);
          _id.Direction = ParameterDirection.Output;
          // If the affected count differs, the method returns false and SoftCountID stays 0.
          if (_cmd.ExecuteNonQuery() == _num_rows_inserted)
          {
            SoftCountID = Convert.ToInt64(_id.Value);

            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Overwrites the row matching m_imported_soft_count_id with the current status, XML,
    /// collection user, cage session and totals. The import fields and file ids are left alone. It
    /// succeeds only when exactly one row is affected, so an id with no row returns false.
    /// </summary>
    private Boolean UpdateSoftCount(SqlTransaction Trx)
    {
      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();

        _sb.AppendLine("UPDATE   SOFT_COUNTS                                  ");
        _sb.AppendLine("   SET   SC_TYPE = @pType                             ");
        _sb.AppendLine("       , SC_NAME = @pName                             ");
        _sb.AppendLine("       , SC_STATUS = @pStatus                         ");
        _sb.AppendLine("       , SC_WORKING_DAY = @pWorkingDay                ");
        _sb.AppendLine("       , SC_DATA = @pXmlData                          ");
        _sb.AppendLine("       , SC_MONEY_COLLECTIONS = @pXmlMoneyCollections ");
        _sb.AppendLine("       , SC_WARNINGS_ERRORS = @pXmlWarning            ");
        _sb.AppendLine("       , SC_COLLECTION_DATETIME = GETDATE()           ");
        _sb.AppendLine("       , SC_COLLECTION_USER_ID = @pUserId             ");
        _sb.AppendLine("       , SC_CAGE_SESSION_ID = @pCageSession           ");
        _sb.AppendLine("       , SC_TOTAL_BILLS = @pTotalBills                ");
        _sb.AppendLine("       , SC_TOTAL_TICKETS = @pTotalTickets            ");
        _sb.AppendLine(" WHERE   SC_ID = @pSoftCountId                        ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pType", SqlDbType.Int).Value = TypeSoftCounts.ImportedFiles;
          _cmd.Parameters.Add("@pName", SqlDbType.VarChar).Value = m_name;
          _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = m_status;
          _cmd.Parameters.Add("@pWorkingDay", SqlDbType.DateTime).Value = m_working_day;
          _cmd.Parameters.Add("@pXmlData", SqlDbType.Xml).Value = m_xml_soft_count;
          _cmd.Parameters.Add("@pXmlMoneyCollections", SqlDbType.Xml).Value = m_xml_money_collections;
          _cmd.Parameters.Add("@pXmlWarning", SqlDbType.Xml).Value = m_xml_warning_errors;
          _cmd.Parameters.Add("@pSoftCountId", SqlDbType.BigInt).Value = m_imported_soft_count_id;
          _cmd.Parameters.Add("@pUserId", SqlDbType.BigInt).Value = m_collection_user_id;
          _cmd.Parameters.Add("@pCageSession", SqlDbType.BigInt).Value = m_cage_session_id;
          _cmd.Parameters.Add("@pTotalBills", SqlDbType.Decimal).Value = m_total_bills;
          _cmd.Parameters.Add("@pTotalTickets", SqlDbType.Decimal).Value = m_total_tickets;
          if (_cmd.ExecuteNonQuery() == 1)
          {
            return true;
          }
        }

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Only the values are serialized, as a List&lt;SoftCount&gt;, and the keys are dropped. On
    /// load, Deserialization re-keys each entry by its m_soft_count_machine_id, so an entry added
    /// under a different id comes back under its machine id. A null dictionary is logged and gives
    /// null.
    /// </summary>
    public String SerializationSoftCount(Dictionary<string, SoftCount> softCount)
    {
      try
      {
        List<SoftCount> _list_soft_counts = new List<SoftCount>(softCount.Values);

        return Serialize(_list_soft_counts);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        return null;
      }
    }
    
    /// <summary>
    /// The XmlSerializer is built from the runtime type outside the try, so a null argument or an
    /// unserializable type throws to the caller. Because the text is written through a
    /// StringWriter, the XML declaration names utf-16.
    /// </summary>
    public String Serialize(Object _value)
    {
      XmlSerializer _xml_ser;

      _xml_ser = new XmlSerializer(_value.GetType());

      try
      {
        using (StringWriter _tw = new StringWriter())
        {
          _xml_ser.Serialize(_tw, _value);

          return _tw.ToString();
        }
      }
      catch (Exception e)
      {
        Log.Exception(e);
        return null;
      }
    }

    /// <summary>
    /// The query uses m_imported_soft_count_id, not SoftCountId, which only reaches
    /// Deserialization. The field must therefore hold the wanted id before this is called. It
    /// returns false when no row matches. The reader ordinals below depend on the column order of
    /// this SELECT.
    /// </summary>
    public Boolean LoadSoftCount(Int64 SoftCountId, SqlTransaction Trx)
    {
      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();

        _sb.AppendLine(" SELECT   SC_NAME                ");
        _sb.AppendLine("        , SC_IMPORT_DATETIME     ");
        _sb.AppendLine("        , SC_IMPORT_USER_ID      ");
        _sb.AppendLine("        , SC_COLLECTION_DATETIME ");
        _sb.AppendLine("        , SC_COLLECTION_USER_ID  ");
        _sb.AppendLine("        , SC_TOTAL_BILLS         ");
        _sb.AppendLine("        , SC_TOTAL_TICKETS       ");
        _sb.AppendLine("        , SC_DELETE_DATETIME     ");
        _sb.AppendLine("        , SC_DELETE_USER_ID      ");
        _sb.AppendLine("        , SC_STATUS              ");
        _sb.AppendLine("        , SC_WORKING_DAY         ");
        _sb.AppendLine("        , SC_CAGE_SESSION_ID     ");
        _sb.AppendLine("        , SC_DATA                ");
        _sb.AppendLine("        , SC_MONEY_COLLECTIONS   ");
        _sb.AppendLine("        , SC_WARNINGS_ERRORS     ");
        _sb.AppendLine("   FROM   SOFT_COUNTS            ");
        _sb.AppendLine("  WHERE   SC_ID = @pSoftCountId  ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pSoftCountId", SqlDbType.BigInt).Value = m_imported_soft_count_id;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            if (!_reader.Read())
            {
              return false;
            }

            // NOTE: should use the underlying data as direct as possible
            // to avoid unmatched field related exceptions.
            m_name = _reader.IsDBNull(0) ? "" : _reader.GetString(0);
            // Each NULL column becomes a fixed default: DateTime.MinValue, 0 or an empty string.
            m_import_datetime = _reader.IsDBNull(1) ? DateTime.MinValue : _reader.GetDateTime(1);
            m_import_user_id = _reader.IsDBNull(2) ? 0 : _reader.GetInt32(2);
            m_collection_datetime = _reader.IsDBNull(3) ? DateTime.MinValue : _reader.GetDateTime(3);
            m_collection_user_id = _reader.IsDBNull(4) ? 0 : _reader.GetInt32(4);
            m_total_bills = _reader.IsDBNull(5) ? 0 : _reader.GetDecimal(5);
            m_total_tickets = _reader.IsDBNull(6) ? 0 : _reader.GetDecimal(6);
            m_delete_datetime = _reader.IsDBNull(7) ? DateTime.MinValue : _reader.GetDateTime(7);
            m_delete_user_id = _reader.IsDBNull(8) ? 0 : _reader.GetInt32(8);
            // The stored int is cast to SoftCountStatus without a range check.
            m_status = _reader.IsDBNull(9) ? SoftCountStatus.PendingCollection : (SoftCountStatus)_reader.GetInt32(9);
            m_working_day = _reader.IsDBNull(10) ? DateTime.MinValue : _reader.GetDateTime(10);
            m_cage_session_id = _reader.IsDBNull(11) ? 0 : _reader.GetInt64(11);
            m_xml_soft_count = _reader.IsDBNull(12) ? "" : _reader.GetString(12).ToString();
            m_xml_money_collections = _reader.IsDBNull(13) ? "" : _reader.GetString(13).ToString();
            m_xml_warning_errors = _reader.IsDBNull(14) ? "" : _reader.GetString(14).ToString();

            // AddOrUpdateSoftCount adds each deserialized entry's amounts to the totals, so the
            // stored totals are read again afterwards.
            Deserialization(SoftCountId);
            // The Boolean from Deserialization is ignored. If parsing fails, the scalar fields and
            // XML strings stay loaded and this method still returns true.
            m_total_bills = _reader.IsDBNull(5) ? 0 : _reader.GetDecimal(5);
            m_total_tickets = _reader.IsDBNull(6) ? 0 : _reader.GetDecimal(6);

            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Rebuilds the dictionary and both lists from the three private XML strings, so those strings
    /// must be filled first. Each entry goes through AddOrUpdateSoftCount, so a repeated machine id
    /// keeps only the last entry and every entry raises the totals. This is why LoadSoftCount reads
    /// the totals again afterwards.
    /// </summary>
    public Boolean Deserialization(Int64 SoftCountId)
    {
      try
      {
        List<SoftCount> _list_soft_counts = new List<SoftCount>();
        // An empty string, which is what a NULL SC_DATA column loads as, makes Deserialize throw.
        // The catch then logs it and returns false before the id or the lists are touched.
        StringReader _reader = new StringReader(m_xml_soft_count);
        XmlSerializer _xml_ser = new XmlSerializer(_list_soft_counts.GetType());

        List<SoftCount> _deserialize = _xml_ser.Deserialize(_reader) as List<SoftCount>;

        foreach (SoftCount _sc in _deserialize)
        {
          AddOrUpdateSoftCount(_sc, _sc.m_soft_count_machine_id);
        }

        // Set only after the soft-count list has been parsed and added.
        m_imported_soft_count_id = SoftCountId;

        // NOT included in m_soft_count XML: 
        m_money_collection = new List<Int64>();
        _reader = new StringReader(m_xml_money_collections);
        _xml_ser = new XmlSerializer(m_money_collection.GetType());
        m_money_collection = (List<Int64>)_xml_ser.Deserialize(_reader);

        m_warning_errors = new List<String>();
        _reader = new StringReader(m_xml_warning_errors);
        _xml_ser = new XmlSerializer(m_warning_errors.GetType());
        m_warning_errors = (List<String>)_xml_ser.Deserialize(_reader);

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);

        return false;
      }
    }

    #endregion
  }
} // WELVOLIA.Common
