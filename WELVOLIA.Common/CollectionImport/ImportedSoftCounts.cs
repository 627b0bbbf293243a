/*
 * Keeps a set of soft counts keyed by string id in memory, with running bill and ticket totals,
 * and stores the set as one SOFT_COUNTS row plus up to two IMPORTED_FILES rows. The add, update
 * and remove methods change the dictionary and the two totals together, so the totals stay the sum
 * of the stored counts. SaveImported turns the counts, money collection ids and warnings into XML
 * strings held in private fields. It then inserts a new row when m_imported_soft_count_id is zero
 * and updates that row otherwise; SetCollectedStatus fills the collection fields and then goes
 * through SaveImported. Loading runs the other way: LoadSoftCount reads the row into the fields
 * and XML strings, and Deserialization rebuilds the dictionary through AddOrUpdateSoftCount, which
 * recomputes the totals. Most failures are logged and turned into a false or null result instead
 * of an exception.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Data.SqlClient;
using WELVOLIA.Common.Model;
using WELVOLIA.Common.Enums;
using System.IO;
using System.Xml.Serialization;
using System.Data;
using WELVOLIA.Common.CollectionImport;
using Bralavia.Logger;
using Bralavia.Database;
using Bralavia.Constants;
using Bralavia.Constants.Legacy.FileCollection;

namespace WELVOLIA.Common.CollectionImport
{
  /// <summary>
  /// Imported soft count
  /// </summary>
  public class ImportedSoftCounts : IImported
    {

    /// <summary>
    /// name of the first file imported
    /// </summary>
    public String m_file1_name; 

    /// <summary>
    /// First file imported
    /// </summary>
    public byte[] m_file1_binary;

    /// <summary>
    /// name of the second file imported
    /// </summary>
    public String m_file2_name; 

    /// <summary>
    /// Second file imported
    /// </summary>
    public byte[] m_file2_binary;

    /// <summary>
    /// Self-assigned name of the collection
    /// </summary>
    public String m_name;

    /// <summary>
    /// Collection date and time
    /// </summary>
    public DateTime m_collection_datetime;

    /// <summary>
    /// User Id who made collection
    /// </summary>
    public int m_collection_user_id;
    
    /// <summary>
    /// Import date and time
    /// </summary>
    public DateTime m_import_datetime;

    /// <summary>
    /// Import user Id
    /// </summary>
    public int m_import_user_id;

    /// <summary>
    /// Cancel date and time
    /// </summary>
    public DateTime m_cancel_datetime;

    /// <summary>
    /// Cancel user Id
    /// </summary>
    public int m_cancel_user_id;

    /// <summary>
    /// Delete date and time
    /// </summary>
    public DateTime m_delete_datetime;

    /// <summary>
    /// Delete user Id
    /// </summary>
    public int m_delete_user_id;
    
    /// <summary>
    /// Status of the collection
    /// </summary>
    public SoftCountStatus m_status;

    /// <summary>
    /// Cage working day
    /// </summary>
    public DateTime m_working_day;
    
    /// <summary>
    /// Cage session related with money collection
    /// </summary>
    public Int64 m_cage_session_id;
    
    /// <summary>
    /// identification of soft count in database
    /// </summary>
    public Int64 m_imported_soft_count_id;

    /// <summary>
    /// Total amount of money in bills
    /// </summary>
    public decimal m_total_bills;
    
    /// <summary>
    /// Total amount of money in tickets
    /// </summary>
    public decimal m_total_tickets;

    /// <summary>
    /// Origin of partial collection if is necessary
    /// </summary>
    public PartialCollectionType m_partial_type;
    
    /// <summary>
    /// Id of the IMPORTED_FILES row holding the first file; zero means none is stored yet.
    /// InsertNewSoftCount and UpdateSoftCount write it back through their ref parameter, and
    /// UpdateSoftCount inserts the file only while it is zero.
    /// </summary>
    public long m_file1_id;
    
    /// <summary>
    /// Same as m_file1_id, for the second file and its IMPORTED_FILES row.
    /// </summary>
    public long m_file2_id;



    /// <summary>
    /// List of soft counts that are imported
    /// </summary>
    public Dictionary<string, SoftCount> m_soft_count;
    
    public Dictionary<int, DataTable> m_merged_details;
   
    /// <summary>
    /// List of money collections that have been generated with this soft count
    /// </summary>
    public List<Int64> m_money_collection;

    /// <summary>
    /// List of warnings and errors
    /// </summary>
    public List<string> m_warning_errors;
    /// <summary>
    /// XML text of the count list. SaveImported or LoadSoftCount writes it, and InsertNewSoftCount,
    /// UpdateSoftCount or Deserialization reads it, so it must be filled before those run.
    /// </summary>
    private string m_xml_soft_count;
    /// <summary>
    /// XML text of m_money_collection, filled and read by the same methods as m_xml_soft_count.
    /// </summary>
    private string m_xml_money_collections;
    /// <summary>
    /// XML text of m_warning_errors, filled and read by the same methods as m_xml_soft_count.
    /// </summary>
    private string m_xml_warning_errors;


    /// <summary>
    /// Starts an empty set with zero totals and id zero, so the first SaveImported inserts a new
    /// row. Status defaults to Imported; passing Collected makes SaveImported refuse to insert,
    /// since the id is still zero.
    /// </summary>
    public ImportedSoftCounts(SoftCountStatus Status = SoftCountStatus.Imported)
    {
      m_soft_count = new Dictionary<string, SoftCount>();
      m_merged_details = new Dictionary<int, DataTable>();
      m_money_collection = new List<long>();
      m_warning_errors = new List<string>();
      m_status = Status;
    }


    /// <summary>
    /// Loads an existing soft count in its own transaction. If the row is missing or loading fails,
    /// the object keeps the id but has empty collections and zero totals, and no error is reported.
    /// </summary>
    public ImportedSoftCounts(Int64 SoftCountId)
    {
      m_soft_count = new Dictionary<string, SoftCount>();
      m_merged_details = new Dictionary<int, DataTable>();
      m_money_collection = new List<long>();
      m_warning_errors = new List<string>();
      // The id must be set before loading because LoadSoftCount selects the row by this field, not
      // by its argument.
      m_imported_soft_count_id = SoftCountId;

      using (DB_TRX _db_trx = new DB_TRX())
      {
        LoadSoftCount(SoftCountId, _db_trx.SqlTransaction);
      }
    }

    /// <summary>
    /// Returns the same constant on every call, telling IImported callers that this is a soft count
    /// import.
    /// </summary>
    public WELVOLIA.Common.Enums.SharedDefinitions.ImportedType GetImportedType()
    {
      return WELVOLIA.Common.Enums.SharedDefinitions.ImportedType.SoftCount;
    } 

    /// <summary>
    /// Inserts or replaces the count under Id while keeping the totals equal to the sum of the
    /// stored counts. A replace first takes out the old entry's amounts and then adds the new ones.
    /// With m_total_bills at 500 and an old entry of 200 replaced by one of 350, the total becomes
    /// 500 - 200 + 350 = 650. A null Id or an exception while reading the amounts is logged and
    /// gives false.
    /// </summary>
    public bool AddOrUpdateSoftCount(SoftCount Imported, String Id)
    {
      try
      {
        if (m_soft_count == null)
        {
          m_soft_count = new Dictionary<string, SoftCount>();
        }

        SoftCount _soft_count;
        if(m_soft_count.TryGetValue(Id, out _soft_count))
        {
          // Subtracting has to come before the assignment: once the entry is overwritten, the old
          // amounts can no longer be reached.
          m_total_bills -= _soft_count.TotalBillsAmount;
          m_total_tickets -= _soft_count.TicketList.m_total_tickets_amount;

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
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }

      return true;
    }

    /// <summary>
    /// Adds only a new Id; an existing Id leaves the dictionary and totals untouched and gives
    /// false. An exception also gives false, so the result alone does not tell a duplicate from an
    /// error.
    /// </summary>
    public bool AddSoftCount(SoftCount Imported, String Id)
    {
      try
      {
        if (m_soft_count == null)
        {
          m_soft_count = new Dictionary<string, SoftCount>();
        }

        SoftCount _soft_count;
        if (!m_soft_count.TryGetValue(Id, out _soft_count))
        {
          this.m_soft_count.Add(Id, Imported);
          this.m_total_bills += Imported.TotalBillsAmount;
          this.m_total_tickets += Imported.TicketList.m_total_tickets_amount;
        }
        else
        {
          // Add Soft Count fails: Exist an element with the same key
          return false;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }

      return true;
    }

    /// <summary>
    /// Removes every count whose target collection is in the list. The loops walk a copy because
    /// removing from a Dictionary while enumerating it throws. m_total_bills and m_total_tickets
    /// are reduced by the amounts of each removed count.
    /// </summary>
    public void RemoveSoftCountByCollectionId(List<long> CollectionsListToRemove)
    {
      Dictionary<string, SoftCount> _copiedDictionary = new Dictionary<string, SoftCount>(m_soft_count);
      // Each id in the list gets a full pass over the copy, matching every count whose
      // m_target_collection_id equals it.
      foreach (long _item in CollectionsListToRemove)
      {
        foreach (KeyValuePair<string, SoftCount> _values in _copiedDictionary)
        {
          if (_values.Value.m_target_collection_id == _item)
          {
            // Remove returns false for a key an earlier pass already took out. An id listed twice,
            // e.g. {7, 7}, therefore subtracts each matching count's amounts only once.
            if (this.m_soft_count.Remove(_values.Key))
            {
              this.m_total_bills -= _values.Value.TotalBillsAmount;
              this.m_total_tickets -= _values.Value.TicketList.m_total_tickets_amount;
            }
          }
        }
      }
      _copiedDictionary.Clear();
    }

    /// <summary>
    /// Returns false and sets Imported to the type's default when Id is absent. There is no try
    /// block here, unlike the add methods, so a null Id throws to the caller.
    /// </summary>
    public bool GetSoftCount(String Id, out SoftCount Imported)
    {
      return m_soft_count.TryGetValue(Id, out Imported);
    } 

    /// <summary>
    /// Copies the keys into a new list, so the caller may change it, and it does not follow later
    /// changes to the dictionary.
    /// </summary>
    public List<String> GetSoftCountIds()
    {
      return new List<string>(m_soft_count.Keys);
    }

    /// <summary>
    /// Serializes the three lists first, so Xml receives the count list's XML even when the method
    /// then returns false. A stored set is updated. A new one is inserted and its id is written
    /// into m_imported_soft_count_id, so the next call updates it instead.
    /// </summary>
    public bool SaveImported(SqlTransaction Trx, out string Xml)
    {
      Xml = string.Empty;

      try
      {
       
        m_xml_soft_count = SerializationSoftCount(m_soft_count);
        m_xml_money_collections = Serialize(m_money_collection);
        m_xml_warning_errors = Serialize(m_warning_errors);

        Xml = m_xml_soft_count;

        // SetCollectedStatus sets Collected before calling here, so a set must have been inserted
        // once with another status before it can be saved as collected.
        if (m_imported_soft_count_id == 0 && m_status == SoftCountStatus.Collected)
        {
          return false;
        }

        if (m_imported_soft_count_id != 0)
        {
          return this.UpdateSoftCount(Trx, ref m_file1_id, ref m_file2_id);
        }
        // The insert stores no totals, collection user or cage session; only UpdateSoftCount
        // writes those columns, so they reach the table on a later save.
        return this.InsertNewSoftCount(Trx, out m_imported_soft_count_id, ref m_file1_id, ref m_file2_id);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Sets the soft count as collected and saves it in the database
    /// </summary>
    public bool SetCollectedStatus(SqlTransaction Trx, int UserId, long CageSession, List<Int64> MoneyCollections, PartialCollectionType KeepingImportData, PartialCollectionType PartialType = PartialCollectionType.NoPartialCloseCashDesk)
    {
      // The list is kept by reference, so later changes the caller makes to MoneyCollections show
      // in this object.
      m_money_collection = MoneyCollections;
      m_collection_user_id = UserId;
      m_cage_session_id = CageSession;
      m_status = SoftCountStatus.Collected;
      // Reset first so that the stored type is the non-partial one whatever PartialType says,
      // unless the partial close setting is on and a partial type is asked for.
      m_partial_type = PartialCollectionType.NoPartialCloseCashDesk;

      // The partial type is picked from which file names are set. Only the first gives File1, only
      // the second gives File2, and both give Both_File; with neither set it stays
      // NoPartialCloseCashDesk.
      if(WELVOLIA.CommonA.Misc.IsSoftCountPartialClose() && PartialType != PartialCollectionType.NoPartialCloseCashDesk)
      {
        if (!String.IsNullOrEmpty(m_file1_name) && String.IsNullOrEmpty(m_file2_name))
        {
          m_partial_type = PartialCollectionType.PartialCloseCashDesk_File1;
        }
        else if (String.IsNullOrEmpty(m_file1_name) && !String.IsNullOrEmpty(m_file2_name))
        {
          m_partial_type = PartialCollectionType.PartialCloseCashDesk_File2;
        }
        else if(!String.IsNullOrEmpty(m_file1_name) && !String.IsNullOrEmpty(m_file2_name))
        {
          m_partial_type = PartialCollectionType.PartialCloseCashDesk_Both_File;
        }
      }
      

      // Any KeepingImportData value other than NoPartialCloseCashDesk returns true without saving,
      // so the changes above stay in memory only.
      if(KeepingImportData != PartialCollectionType.NoPartialCloseCashDesk)
      {
        return true;
      }

      // Passing m_xml_soft_count as the out argument stores the same XML that SaveImported already
      // put there.
      return this.SaveImported(Trx, out m_xml_soft_count);

    }


    /// <summary>
    /// Builds one SQL batch: an IMPORTED_FILES insert for each file whose name is set, then the
    /// SOFT_COUNTS insert using the file ids captured by scope_identity(). _num_querys counts the
    /// INSERT statements, and ExecuteNonQuery returns the total rows they affected. With both files
    /// present, 3 is expected, and any other count gives false.
    /// </summary>
    private Boolean InsertNewSoftCount(SqlTransaction Trx, out Int64 SoftCountID, ref Int64 File1ID, ref Int64 File2ID)
    {
      SoftCountID = 0;
      // The ref and out values are zeroed first, so a failed insert called from SaveImported
      // leaves m_imported_soft_count_id, m_file1_id and m_file2_id at zero.
      File1ID = 0;
      File2ID = 0;

      StringBuilder _sb;
      int _num_querys = 0;

      try
      {
        _sb = new StringBuilder();

        // SET @pIdFile1 comes right after its own INSERT so scope_identity() returns that file's
        // id and not one from a later statement.
        if(!String.IsNullOrEmpty(m_file1_name))
        {
          _num_querys++;
          _sb.AppendLine("INSERT INTO  IMPORTED_FILES           ");
          _sb.AppendLine("   			    (IF_NAME                  ");
          _sb.AppendLine("   			   , IF_TYPE                  ");
          _sb.AppendLine("   			   , IF_IMPORT_DATETIME       ");
          _sb.AppendLine("   			   , IF_FILE_CONTENT)         ");
          _sb.AppendLine("   	 VALUES                           ");
          _sb.AppendLine("   			    (@pNameFile1              ");
          _sb.AppendLine("   			   , @pTypeFile1              ");
          _sb.AppendLine("   			   , GETDATE()                ");
          _sb.AppendLine("   			   , @pFile1)                 ");
          _sb.AppendLine("   	   SET @pIdFile1 = scope_identity()");
         
        }
        if(!String.IsNullOrEmpty(m_file2_name))
        {
          _num_querys++;
          _sb.AppendLine("INSERT INTO  IMPORTED_FILES           ");
          _sb.AppendLine("   			    (IF_NAME                  ");
          _sb.AppendLine("   			   , IF_TYPE                  ");
          _sb.AppendLine("   			   , IF_IMPORT_DATETIME       ");
          _sb.AppendLine("   			   , IF_FILE_CONTENT)         ");
          _sb.AppendLine("     VALUES                           ");
          _sb.AppendLine("   			    (@pNameFile2              ");
          _sb.AppendLine("   			   , @pTypeFile2              ");
          _sb.AppendLine("   			   , GETDATE()                ");
          _sb.AppendLine("   			   , @pFile2)                 ");
          _sb.AppendLine("   		 SET @pIdFile2 = scope_identity()");
        }

        // When a file is skipped, its output parameter is never set, and its id is read back below
        // as 0 through the DBNull check.
        _num_querys++;
        _sb.AppendLine("                                      ");
        _sb.AppendLine("INSERT INTO SOFT_COUNTS               ");
        _sb.AppendLine("           (SC_TYPE                   ");
        _sb.AppendLine("           ,SC_NAME                   ");
        _sb.AppendLine("           ,SC_IMPORT_DATETIME        ");
        _sb.AppendLine("           ,SC_IMPORT_USER_ID         ");
        _sb.AppendLine("           ,SC_STATUS                 ");
        _sb.AppendLine("           ,SC_FILE1_ID               ");
        _sb.AppendLine("           ,SC_FILE2_ID               ");
        _sb.AppendLine("           ,SC_WORKING_DAY            ");
        _sb.AppendLine("           ,SC_DATA                   ");
        _sb.AppendLine("           ,SC_MONEY_COLLECTIONS      ");
        _sb.AppendLine("           ,SC_WARNINGS_ERRORS        ");
        _sb.AppendLine("           ,SC_PARTIAL_TYPE           ");
        _sb.AppendLine("           )                          ");
        _sb.AppendLine("     VALUES                           ");
        _sb.AppendLine("           (                          ");
        _sb.AppendLine("             @pType                   ");
        _sb.AppendLine("            ,@pName                   ");
        _sb.AppendLine("            ,@pImportDate             ");
        _sb.AppendLine("            ,@pImportUserId           ");
        _sb.AppendLine("            ,@pStatus                 ");
        _sb.AppendLine("            ,@pIdFile1                ");
        _sb.AppendLine("            ,@pIdFile2                ");
        _sb.AppendLine("            ,@pWorkingDay             ");
        _sb.AppendLine("            ,@pXmlData                ");
        _sb.AppendLine("            ,@pXmlMoneyCollections    ");
        _sb.AppendLine("            ,@pXmlWarning             ");
        _sb.AppendLine("            ,@pPartialType            ");
        _sb.AppendLine("           )                          ");
        _sb.AppendLine("         SET   @pSoftCountId = SCOPE_IDENTITY()   ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          if (!String.IsNullOrEmpty(m_file1_name))
          {
            _sql_cmd.Parameters.Add("@pNameFile1", SqlDbType.VarChar).Value = m_file1_name;
            _sql_cmd.Parameters.Add("@pTypeFile1", SqlDbType.Int).Value = TypeImportedFiles.MetersAndSoftCounts;
            _sql_cmd.Parameters.Add("@pFile1", SqlDbType.VarBinary).Value = m_file1_binary;
          }

          if (!String.IsNullOrEmpty(m_file2_name))
          {
            _sql_cmd.Parameters.Add("@pNameFile2", SqlDbType.VarChar).Value = m_file2_name;
            _sql_cmd.Parameters.Add("@pTypeFile2", SqlDbType.Int).Value = TypeImportedFiles.MetersAndSoftCounts;
            _sql_cmd.Parameters.Add("@pFile2", SqlDbType.VarBinary).Value = m_file2_binary;
          }

          _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = TypeSoftCounts.Concepts;
          _sql_cmd.Parameters.Add("@pName", SqlDbType.VarChar).Value = m_name;
          _sql_cmd.Parameters.Add("@pImportUserId", SqlDbType.Int).Value = m_import_user_id;
          // SC_IMPORT_DATETIME takes the client-side m_import_datetime, while IF_IMPORT_DATETIME
          // uses the server's GETDATE(), so the two times can differ.
          _sql_cmd.Parameters.Add("@pImportDate", SqlDbType.DateTime).Value = m_import_datetime;
          _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = m_status;
          _sql_cmd.Parameters.Add("@pWorkingDay", SqlDbType.DateTime).Value = m_working_day;
          _sql_cmd.Parameters.Add("@pXmlData", SqlDbType.Xml).Value = m_xml_soft_count;
          _sql_cmd.Parameters.Add("@pXmlMoneyCollections", SqlDbType.Xml).Value = m_xml_money_collections;
          _sql_cmd.Parameters.Add("@pXmlWarning", SqlDbType.Xml).Value = m_xml_warning_errors;
          _sql_cmd.Parameters.Add("@pPartialType", SqlDbType.Int).Value = m_partial_type;


          SqlParameter _parameter_id_sc = _sql_cmd.Parameters.Add("@pSoftCountId", SqlDbType.BigInt);
          _parameter_id_sc.Direction = ParameterDirection.Output;


          SqlParameter _id_file1 = _sql_cmd.Parameters.Add("@pIdFile1", SqlDbType.BigInt);
          _id_file1.Direction = ParameterDirection.Output;

          SqlParameter _id_file2 = _sql_cmd.Parameters.Add("@pIdFile2", SqlDbType.BigInt);
          _id_file2.Direction = ParameterDirection.Output;


          if (_sql_cmd.ExecuteNonQuery() == _num_querys)
          {
            // Output values are read only after a matching row count; otherwise the method falls
            // through to false with the ids still zero.
            SoftCountID = Convert.ToInt64(_parameter_id_sc.Value);
            File1ID = _id_file1.Value == DBNull.Value ? 0: Convert.ToInt64(_id_file1.Value);
            File2ID = _id_file2.Value == DBNull.Value ? 0 : Convert.ToInt64(_id_file2.Value);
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
    /// Updates the row that m_imported_soft_count_id names, in one batch. A file is inserted only
    /// when its name is set and its stored id is still 0. Otherwise a SELECT copies the existing
    /// SC_FILEn_ID into the output parameter; that affects no rows and is not counted. The UPDATE
    /// adds one, so a new second file with a stored first file expects a total of 2.
    /// </summary>
    private Boolean UpdateSoftCount(SqlTransaction Trx, ref Int64 File1ID, ref Int64 File2ID)
    {
      StringBuilder _sb;
      int _num_querys = 0;
      try
      {
        _sb = new StringBuilder();

        //FILE 1
        if(!String.IsNullOrEmpty(m_file1_name) && m_file1_id == 0)
        {
          _num_querys ++;
          _sb.AppendLine("INSERT INTO  IMPORTED_FILES                  ");
          _sb.AppendLine("   			    (IF_NAME                         ");
          _sb.AppendLine("   			   , IF_TYPE                         ");
          _sb.AppendLine("   			   , IF_IMPORT_DATETIME              ");
          _sb.AppendLine("   			   , IF_FILE_CONTENT)                ");
          _sb.AppendLine("   	 VALUES                                  ");
          _sb.AppendLine("   			    (@pNameFile1                     ");
          _sb.AppendLine("   			   , @pTypeFile1                     ");
          _sb.AppendLine("   			   , GETDATE()                       ");
          _sb.AppendLine("   			   , @pFile1)                        ");
          _sb.AppendLine("   	   SET   @pIdFile1 = scope_identity()    ");
        }
        else
        {
          _sb.AppendLine("       SET   @pIdFile1 =                     ");
          _sb.AppendLine("            (SELECT   SC_FILE1_ID            ");
          _sb.AppendLine("               FROM   SOFT_COUNTS            ");
          _sb.AppendLine("              WHERE   SC_ID = @pSoftCountId) ");
        }


        //FILE 2
        if(!String.IsNullOrEmpty(m_file2_name) && m_file2_id == 0)
        {
           _num_querys ++;
          _sb.AppendLine("INSERT INTO  IMPORTED_FILES                  ");
          _sb.AppendLine("   			    (IF_NAME                         ");
          _sb.AppendLine("   			   , IF_TYPE                         ");
          _sb.AppendLine("   			   , IF_IMPORT_DATETIME              ");
          _sb.AppendLine("   			   , IF_FILE_CONTENT)                ");
          _sb.AppendLine("     VALUES                                  ");
          _sb.AppendLine("   			    (@pNameFile2                     ");
          _sb.AppendLine("   			   , @pTypeFile2                     ");
          _sb.AppendLine("   			   , GETDATE()                       ");
          _sb.AppendLine("   			   , @pFile2)                        ");
          _sb.AppendLine("   		 SET   @pIdFile2 = scope_identity()    ");
        }
        else
        {
          _sb.AppendLine("       SET   @pIdFile2 =                     ");
          _sb.AppendLine("            (SELECT   SC_FILE2_ID            ");
          _sb.AppendLine("               FROM   SOFT_COUNTS            ");
          _sb.AppendLine("              WHERE   SC_ID = @pSoftCountId) ");
        }

        // If no row has this SC_ID, the UPDATE affects zero rows, the count falls short and the
        // method returns false.
        _num_querys ++;

        _sb.AppendLine("UPDATE   SOFT_COUNTS                                                                        ");
        _sb.AppendLine("   SET   SC_TYPE = @pType                                                                   ");
        _sb.AppendLine("       , SC_NAME = @pName                                                                   ");
        _sb.AppendLine("       , SC_STATUS = @pStatus                                                               ");
        _sb.AppendLine("       , SC_WORKING_DAY = @pWorkingDay                                                      ");
        _sb.AppendLine("       , SC_DATA = @pXmlData                                                                ");
        _sb.AppendLine("       , SC_MONEY_COLLECTIONS = @pXmlMoneyCollections                                       ");
        _sb.AppendLine("       , SC_WARNINGS_ERRORS = @pXmlWarning                                                  ");
        // Zero means leave unchanged here. With m_cage_session_id at 0, the collection time and
        // cage session keep their stored values; with a non-zero session, the time becomes the
        // server's GETDATE(). An m_collection_user_id of 0 likewise keeps the stored user.
        _sb.AppendLine("       , SC_COLLECTION_DATETIME = CASE WHEN @pCageSession = 0 THEN SC_COLLECTION_DATETIME   ");
        _sb.AppendLine("                            ELSE GETDATE() END                                              ");
        _sb.AppendLine("       , SC_COLLECTION_USER_ID = CASE WHEN @pUserId = 0 THEN SC_COLLECTION_USER_ID          ");
        _sb.AppendLine("                            ELSE @pUserId END                                               ");
        _sb.AppendLine("       , SC_CAGE_SESSION_ID = CASE WHEN @pCageSession = 0 THEN SC_CAGE_SESSION_ID           ");
        _sb.AppendLine("                            ELSE @pCageSession END                                          ");
        // Totals are written from the in-memory running sums, not recomputed from the XML.
        _sb.AppendLine("       , SC_TOTAL_BILLS = @pTotalBills                                                      ");
        _sb.AppendLine("       , SC_TOTAL_TICKETS = @pTotalTickets                                                  ");
        // A file id already in the row is never replaced; only a NULL one is filled.
        _sb.AppendLine("       , SC_FILE1_ID = CASE WHEN SC_FILE1_ID IS NULL THEN @pIdFile1                         ");
        _sb.AppendLine("                            ELSE SC_FILE1_ID END                                            ");
        _sb.AppendLine("       , SC_FILE2_ID = CASE WHEN SC_FILE2_ID IS NULL THEN @pIdFile2                         ");
        _sb.AppendLine("                            ELSE SC_FILE2_ID END                                            ");
        _sb.AppendLine("       , SC_PARTIAL_TYPE = @pPartialType                                                    ");
        _sb.AppendLine(" WHERE   SC_ID = @pSoftCountId                                                              ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {

          // File parameters are added whenever a name is set, even when the batch took the SELECT
          // branch and does not read them.
          if(!String.IsNullOrEmpty(m_file1_name))
          {
            _sql_cmd.Parameters.Add("@pNameFile1", SqlDbType.VarChar).Value = m_file1_name;
            _sql_cmd.Parameters.Add("@pTypeFile1", SqlDbType.Int).Value = TypeImportedFiles.MetersAndSoftCounts;
            _sql_cmd.Parameters.Add("@pFile1", SqlDbType.VarBinary).Value = m_file1_binary;
          }

          if(!String.IsNullOrEmpty(m_file2_name))
          {
            _sql_cmd.Parameters.Add("@pNameFile2", SqlDbType.VarChar).Value = m_file2_name;
            _sql_cmd.Parameters.Add("@pTypeFile2", SqlDbType.Int).Value = TypeImportedFiles.MetersAndSoftCounts;
            _sql_cmd.Parameters.Add("@pFile2", SqlDbType.VarBinary).Value = m_file2_binary;
          }

          _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = TypeSoftCounts.Concepts;
          _sql_cmd.Parameters.Add("@pName", SqlDbType.VarChar).Value = m_name;
          _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = m_status;
          _sql_cmd.Parameters.Add("@pWorkingDay", SqlDbType.DateTime).Value = m_working_day;
          _sql_cmd.Parameters.Add("@pXmlData", SqlDbType.Xml).Value = m_xml_soft_count;
          _sql_cmd.Parameters.Add("@pXmlMoneyCollections", SqlDbType.Xml).Value = m_xml_money_collections;
          _sql_cmd.Parameters.Add("@pXmlWarning", SqlDbType.Xml).Value = m_xml_warning_errors;
          _sql_cmd.Parameters.Add("@pSoftCountId", SqlDbType.BigInt).Value = m_imported_soft_count_id;
          _sql_cmd.Parameters.Add("@pUserId", SqlDbType.BigInt).Value = m_collection_user_id;
          _sql_cmd.Parameters.Add("@pCageSession", SqlDbType.BigInt).Value = m_cage_session_id;
          _sql_cmd.Parameters.Add("@pTotalBills", SqlDbType.Decimal).Value = this.m_total_bills;
          _sql_cmd.Parameters.Add("@pTotalTickets", SqlDbType.Decimal).Value = this.m_total_tickets;
          _sql_cmd.Parameters.Add("@pPartialType", SqlDbType.Int).Value = this.m_partial_type;

          SqlParameter _id_file1 = _sql_cmd.Parameters.Add("@pIdFile1", SqlDbType.BigInt);
          _id_file1.Direction = ParameterDirection.Output;

          SqlParameter _id_file2 = _sql_cmd.Parameters.Add("@pIdFile2", SqlDbType.BigInt);
          _id_file2.Direction = ParameterDirection.Output;


          // File1ID and File2ID receive the id just inserted or the one read from the row; a NULL
          // column reads back as 0.
          if (_sql_cmd.ExecuteNonQuery() == _num_querys)
          {
            File1ID = _id_file1.Value == DBNull.Value ? 0: Convert.ToInt64(_id_file1.Value);
            File2ID = _id_file2.Value == DBNull.Value ? 0 : Convert.ToInt64(_id_file2.Value);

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
    /// Only the dictionary's values are written, in enumeration order, and the keys are dropped.
    /// Deserialization re-keys each count by m_soft_count_machine_id, so an Id given to
    /// AddSoftCount survives a save and load only when it equals that field. A null softCount or a
    /// serialization failure is logged and gives null.
    /// </summary>
    public string SerializationSoftCount(Dictionary<string, SoftCount> softCount)
    {
      try
      {
        List<SoftCount> _list_key = new List<SoftCount>(softCount.Values);

        
        string _xml_soft_count = Serialize(_list_key);

        return _xml_soft_count;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return null;
      }

    }

    /// <summary>
    /// XmlSerializer is built from the runtime type of _value, so List&lt;long&gt; and
    /// List&lt;string&gt; each get their own serializer. A null _value throws here, before the try,
    /// so that exception reaches the caller; failures while writing are logged and give null.
    /// </summary>
    public string Serialize(object _value)
    {
      XmlSerializer _serializer = new XmlSerializer(_value.GetType());

      try
      {
        using (StringWriter _textWriter = new StringWriter())
        {
          _serializer.Serialize(_textWriter, _value);

          return _textWriter.ToString();
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return null;
      }
    }

    /// <summary>
    /// Selects by m_imported_soft_count_id, not by SoftCountId, so that field must already hold the
    /// wanted id; SoftCountId is only handed on to Deserialization. Returns false when no row
    /// matches or on an exception.
    /// </summary>
    public Boolean LoadSoftCount(Int64 SoftCountId, SqlTransaction Trx)
    {
      try
      {
        StringBuilder _sb = new StringBuilder();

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
        _sb.AppendLine("        , IF1.IF_NAME IF1_NAME     ");
        _sb.AppendLine("        , IF2.IF_NAME IF2_NAME     ");
        _sb.AppendLine("        , IF1.IF_FILE_CONTENT IF1_FILE     ");
        _sb.AppendLine("        , IF2.IF_FILE_CONTENT IF2_FILE     ");
        _sb.AppendLine("        , SC_PARTIAL_TYPE        ");
        _sb.AppendLine("        , SC_FILE1_ID            ");
        _sb.AppendLine("        , SC_FILE2_ID            ");
        _sb.AppendLine("   FROM   SOFT_COUNTS            ");
        // The LEFT JOINs keep the soft count row when either file id is NULL; that file's name
        // then reads as empty and its content as null.
        _sb.AppendLine("   LEFT JOIN   IMPORTED_FILES IF1   ON SC_FILE1_ID = IF1.IF_ID         ");
        _sb.AppendLine("   LEFT JOIN   IMPORTED_FILES IF2   ON SC_FILE2_ID = IF2.IF_ID         ");
        _sb.AppendLine("  WHERE   SC_ID = @pSoftCountId  ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Clear();

          _cmd.Parameters.Add("@pSoftCountId", SqlDbType.BigInt).Value = m_imported_soft_count_id;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            if (!_reader.Read())
            {
              return false;
            }

            // Columns are read by position, so these ordinals must match the order of the SELECT
            // list above.
            m_name = _reader.IsDBNull(0) ? "" : _reader.GetString(0);
            m_import_datetime = _reader.IsDBNull(1) ? DateTime.MinValue : _reader.GetDateTime(1);
            m_import_user_id = _reader.IsDBNull(2) ? 0 : _reader.GetInt32(2);
            m_collection_datetime = _reader.IsDBNull(3) ? DateTime.MinValue : _reader.GetDateTime(3);
            m_collection_user_id = _reader.IsDBNull(4) ? 0 : _reader.GetInt32(4);
            // Totals are zeroed instead of read from SC_TOTAL_BILLS and SC_TOTAL_TICKETS because
            // Deserialization rebuilds them by adding each count through AddOrUpdateSoftCount.
            // Reading them here as well would count every amount twice.
            m_total_bills = 0;
            m_total_tickets = 0;
            m_delete_datetime = _reader.IsDBNull(7) ? DateTime.MinValue : _reader.GetDateTime(7);
            m_delete_user_id = _reader.IsDBNull(8) ? 0 : _reader.GetInt32(8);
            m_status = _reader.IsDBNull(9) ? SoftCountStatus.Imported : (SoftCountStatus)_reader.GetInt32(9);
            m_working_day = _reader.IsDBNull(10) ? DateTime.MinValue : _reader.GetDateTime(10);
            m_cage_session_id = _reader.IsDBNull(11) ? 0 : _reader.GetInt64(11);
            // A NULL XML column becomes an empty string, which the XmlSerializer cannot parse, so
            // Deserialization then returns false.
            m_xml_soft_count = _reader.IsDBNull(12) ? "" : _reader.GetString(12).ToString();
            m_xml_money_collections = _reader.IsDBNull(13) ? "" : _reader.GetString(13).ToString();
            m_xml_warning_errors = _reader.IsDBNull(14) ? "" : _reader.GetString(14).ToString();
            m_file1_name = _reader.IsDBNull(15) ? "" : _reader.GetString(15).ToString();
            m_file2_name = _reader.IsDBNull(16) ? "" : _reader.GetString(16).ToString();
            m_file1_binary = _reader.IsDBNull(17) ? null : (byte[])_reader.GetSqlBinary(17);
            m_file2_binary = _reader.IsDBNull(18) ? null : (byte[])_reader.GetSqlBinary(18);
            m_partial_type = _reader.IsDBNull(19) ? PartialCollectionType.NoPartialCloseCashDesk: (PartialCollectionType)_reader.GetInt32(19);
            m_file1_id = _reader.IsDBNull(20) ? 0 : _reader.GetInt64(20);
            m_file2_id = _reader.IsDBNull(21) ? 0 : _reader.GetInt64(21);

            // The result is not checked, so LoadSoftCount returns true even when the XML could not
            // be rebuilt.
            this.Deserialization(SoftCountId);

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
    /// Rebuilds the lists from the XML fields in a fixed order: counts, then money collection ids,
    /// then warnings. An exception stops at that step and gives false, so the lists after it keep
    /// their earlier contents. m_imported_soft_count_id is set to SoftCountId only once the counts
    /// are loaded.
    /// </summary>
    public Boolean Deserialization(Int64 SoftCountId)
    {
      try
      {
      
        List<SoftCount> _list = new List<SoftCount>();
        StringReader _reader = new StringReader(m_xml_soft_count);
        XmlSerializer _serializer = new XmlSerializer(_list.GetType());

        foreach (SoftCount _item in _serializer.Deserialize(_reader) as List<SoftCount>)
        {
          // Each count is keyed by its own m_soft_count_machine_id. A repeated id replaces the
          // earlier count and its amounts, so the totals still match the dictionary.
          AddOrUpdateSoftCount(_item, _item.m_soft_count_machine_id);
        }


        this.m_imported_soft_count_id = SoftCountId;
        // The fresh list only supplies the type for the serializer; the deserialized list then
        // replaces it.
        m_money_collection = new List<long>();
        _reader = new StringReader(m_xml_money_collections);
        _serializer = new XmlSerializer(m_money_collection.GetType());
        m_money_collection = _serializer.Deserialize(_reader) as List<Int64>;

        m_warning_errors = new List<string>();
        _reader = new StringReader(m_xml_warning_errors);
        _serializer = new XmlSerializer(m_warning_errors.GetType());
        m_warning_errors = _serializer.Deserialize(_reader) as List<string>;


        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }
    }
  }
}
