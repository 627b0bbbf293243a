/*
 * Caches the IDENTIFICATION_TYPES table in static DataTables and answers lookups on it: names by
 * id, ids by name or scanned text, display order, enabled state, and filtered lists for selection
 * controls. It keeps three caches: the types of the country in Resource.CountryISOCode2
 * (m_identification_types), every country's types (m_all_identification_types), and a second
 * country copy read for ShowSSNFunctionalities. The two country caches share m_tick_read, and a
 * loader rereads once its tick is 300000 or more ticks old. Public lookups call a loader first,
 * then filter the cached table with DataTable.Select. Whole tables go out as copies. A failed load
 * is logged and leaves the previous table in place.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common.Reports;

namespace WELVOLIA.Common
{
  public static class IdentificationTypes
  {
    #region Variables

    /// <summary>
    /// Country-filtered cache filled by LoadIdentificationTypes. It is null until the first
    /// successful read, and a failed reread keeps its last content.
    /// </summary>
    private static DataTable m_identification_types = null;
    /// <summary>
    /// Types of every country, used only by CloneTableAllData, with its own read tick.
    /// </summary>
    private static DataTable m_all_identification_types = null;
    /// <summary>
    /// GetTickCount value taken at the last successful read of m_all_identification_types.
    /// </summary>
    private static int m_tick_read_all = 0;
    /// <summary>
    /// Country-filtered copy read by LoadIdentificationTypesByIsoCode2. ShowSSNFunctionalities
    /// loads it only while it is null, so after that it changes only when GetIdentificationTypes
    /// runs with RemoveSSN.
    /// </summary>
    private static DataTable m_identification_types_by_iso_code2 = null;
    /// <summary>
    /// Shared by LoadIdentificationTypes and LoadIdentificationTypesByIsoCode2, so a successful
    /// read by either one restarts the age check of both.
    /// </summary>
    private static int m_tick_read = 0;
    /// <summary>
    /// IDT_ID of the first country row with IDT_ORDER &gt;= 100, returned as the fallback by the
    /// name and scanned-text lookups. It stays 0 until a read finds such a row, and it keeps its
    /// old value when a later read finds none.
    /// </summary>
    private static int m_other_id = 0;
    public static int OtherId
    {
      get { return m_other_id; }
    }   
    #endregion


    #region Public Methods

    // PURPOSE: Clone m_identification_types
    //
    //  PARAMS:
    //      - INPUT:
    //          - 
    //
    //      - OUTPUT:
    //          - 
    //
    // RETURNS:
    //      DataTable: m_identification_types.
    // 
    internal static DataTable CloneTableAllData()
    {
      // Loads every country's types into a field separate from the country-filtered cache.
      LoadAllIdentificationTypes();

      // Stays null only if no read of all types has ever succeeded; the caller then gets an empty
      // table with no columns.
      if (m_all_identification_types != null)
      {
        // Copy duplicates schema and rows, so the caller may edit or remove rows without changing
        // the cache.
        return m_all_identification_types.Copy();
      }

      return new DataTable();
    } // CloneTableAllData

    //  PARAMS:
    //      - INPUT:
    //          - 
    //
    //      - OUTPUT:
    //          - 
    //
    // RETURNS:
    //      DataTable: m_identification_types.
    // 
    internal static DataTable CloneTable()
    {
      LoadIdentificationTypes();

      // As in CloneTableAllData, a null cache after the load means no read has succeeded, and a
      // column-less empty table is returned.
      if (m_identification_types != null)
      {
        return m_identification_types.Copy();
      }

      return new DataTable();
    } // CloneTable

    // PURPOSE: Read IDENTIFICATIONT_TYPES from Database.
    //
    //  PARAMS:
    //      - INPUT:
    //          - 
    //
    //      - OUTPUT:
    //          - 
    //
    // RETURNS:
    //      
    // 
    private static void LoadAllIdentificationTypes()
    {
      try
      {
        // Returns without a new read when the table is less than 300000 ticks old.
        if (m_all_identification_types != null && Misc.GetElapsedTicks(m_tick_read_all) < 300000)
        {
          return;
        }

        DataTable _table;
        StringBuilder _sb;

        _table = new DataTable();

        _sb = new StringBuilder();
        _sb.AppendLine("   SELECT   IDT_ID                                         ");
        _sb.AppendLine("          , IDT_NAME                                       ");
        _sb.AppendLine("          , IDT_ENABLED                                    ");
        _sb.AppendLine("          , IDT_DESCRIPTION                                ");
        _sb.AppendLine("          , IDT_REGEX                                      ");
        _sb.AppendLine("          , IDT_AUX_NAME                                   ");
        _sb.AppendLine("          , IDT_ORDER                                      ");
        _sb.AppendLine("     FROM   IDENTIFICATION_TYPES                           ");
        // Enabled rows come first, then lowest IDT_ORDER, then name, so consumers receive display
        // order without sorting.
        _sb.AppendLine("   ORDER BY IDT_ENABLED DESC,                              ");
        _sb.AppendLine("            IDT_ORDER   ASC,                               ");
        _sb.AppendLine("            IDT_NAME    ASC                                ");

        using (DB_TRX _trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _trx.SqlTransaction.Connection, _trx.SqlTransaction))
          {
            using (SqlDataAdapter _sql_da = new SqlDataAdapter(_cmd))
            {
              // Fill goes into a fresh local table, so a read that throws never touches the cached
              // table.
              _sql_da.Fill(_table);
            }
          }
        }

        m_all_identification_types = _table;
        // m_other_id is left to the country-filtered loader, so it stays the configured country's.

        m_tick_read_all = Misc.GetTickCount();
      }
      catch (Exception _ex)
      {
        // Errors are only logged; the old table and tick stay, so the next call tries the read
        // again.
        Log.Exception(_ex);
      }
    } // LoadAllIdentificationTypes

    private static void LoadIdentificationTypes()
    {
      try
      {
        // Same 300000-tick window as the all-countries loader, measured from m_tick_read.
        if (m_identification_types != null && Misc.GetElapsedTicks(m_tick_read) < 300000)
        {
          return;
        }

        DataTable _table;
        StringBuilder _sb;
        DataRow[] _rows;

        _table = new DataTable();

        _sb = new StringBuilder();
        _sb.AppendLine("   SELECT   IDT_ID                                         ");
        _sb.AppendLine("          , IDT_NAME                                       ");
        _sb.AppendLine("          , IDT_ENABLED                                    ");
        _sb.AppendLine("          , IDT_DESCRIPTION                                ");
        _sb.AppendLine("          , IDT_REGEX                                      ");
        _sb.AppendLine("          , IDT_AUX_NAME                                   ");
        _sb.AppendLine("          , IDT_ORDER                                      ");
        _sb.AppendLine("     FROM   IDENTIFICATION_TYPES                           ");
        // Only rows of the configured country; the ISO code is passed as a parameter.
        _sb.AppendLine("    WHERE   IDT_COUNTRY_ISO_CODE2 = @pCountry_iso_code     ");
        _sb.AppendLine("   ORDER BY IDT_ENABLED DESC,                              ");
        _sb.AppendLine("            IDT_ORDER   ASC,                               ");
        _sb.AppendLine("            IDT_NAME    ASC                                ");

        using (DB_TRX _trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _trx.SqlTransaction.Connection, _trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pCountry_iso_code", SqlDbType.NVarChar).Value = WELVOLIA.Common.Resource.CountryISOCode2;

            using (SqlDataAdapter _sql_da = new SqlDataAdapter(_cmd))
            {
              _sql_da.Fill(_table);
            }
          }
        }

        m_identification_types = _table;
        // Select keeps the rows in their fill order, enabled first then lowest IDT_ORDER. So
        // _rows[0] is the enabled type with the lowest order of 100 or more, if any enabled one
        // qualifies.
        _rows = m_identification_types.Select("IDT_ORDER >= 100");
        if (_rows != null && _rows.Length > 0)
        {
          m_other_id = (int)_rows[0]["IDT_ID"];
        }

        // Set only after a read succeeds, so the age check restarts only then.
        m_tick_read = Misc.GetTickCount();
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
    } // LoadIdentificationTypes

    //------------------------------------------------------------------------------
    // PURPOSE: Get Identification name. 
    //
    //  PARAMS:
    //      - INPUT:  
    //            - Id    
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      - String with identification name  
    internal static string GetIdentificationName(Int32 Id)
    {
      string _name = String.Empty;

      // Loads or refreshes the country cache, so lookups see only the configured country's types.
      LoadIdentificationTypes();
      if (m_identification_types == null)
      {
        return String.Empty;
      }

      // Id is an integer, so concatenating it gives a valid numeric filter such as IDT_ID = 5.
      DataRow[] _rows = m_identification_types.Select("IDT_ID = " + Id);

      if (_rows != null && _rows.Length > 0)
      {
        // The first match wins; an unknown id leaves the empty string.
        _name = (string)_rows[0]["IDT_NAME"];
      }
      return _name;

    } // GetIdentificationName

    /// <summary>
    /// Reads the name straight from the database on every call, bypassing both the cache and the
    /// country filter.
    /// </summary>
    public static string GetName(int id)
    {
      StringBuilder _sb;
      string _name = String.Empty;

      _sb = new StringBuilder();
      // ISNULL turns a NULL name into an empty string. When no row has the id, ExecuteScalar
      // returns null and so does this method.
      _sb.AppendLine("SELECT ISNULL(IDT_NAME, '')                                  ");
      _sb.AppendLine("FROM IDENTIFICATION_TYPES                                    ");
      _sb.AppendLine("WHERE  IDT_ID = @pID                                         ");

      using (DB_TRX _db_trx = new DB_TRX())
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
        {
          _sql_cmd.Parameters.Add("@pID", SqlDbType.Int).Value = id;

          _name = (String)_sql_cmd.ExecuteScalar();
        }
      }

      return _name;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Get Identification name. 
    //
    //  PARAMS:
    //      - INPUT:  
    //            - Id    
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      - String with identification name  
    //
    //   NOTES:
    //
    public static String GetIdentificationName(ACCOUNT_HOLDER_ID_TYPE Id)
    {
      // The enum value goes through the Int32 overload, so it uses the same cached country lookup.
      return GetIdentificationName((Int32)Id);
    } // GetIdentificationName

    //------------------------------------------------------------------------------
    // PURPOSE: Get Id Type ID For Safekeeping Document.
    //
    //  PARAMS:
    //      - INPUT:  
    //            - String
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      - Int32 
    public static Int32 GetIdentificationIDBySafeKeeping(String Name)
    {
      LoadIdentificationTypes();

      if (m_identification_types == null)
      {
        // With no cache, the fallback is m_other_id, which is still 0 if no read has ever found a
        // row with IDT_ORDER >= 100.
        return m_other_id;
      }

      DataRow[] _rows;

      // Single quotes are doubled to stay inside the expression literal, so A'B becomes 'A''B'.
      // The match is on IDT_NAME whatever IDT_ENABLED holds, and a null Name throws at Replace.
      _rows = m_identification_types.Select("IDT_NAME = '" + Name.Replace("'", "''") + "'");

      if (_rows != null && _rows.Length > 0)
      {
        return (Int32)_rows[0]["IDT_ID"];
      }

      return m_other_id;
    } // GetIdentificationIDBySafeKeeping

    //------------------------------------------------------------------------------
    // PURPOSE: Get Id Type ID For Safekeeping Document.
    //
    //  PARAMS:
    //      - INPUT:  
    //            - String
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      - Int32 
    public static Int32 GetIdentificationID(String Name)
    {
      // Maps a numeric code in text form to a fixed IDT_ID without reading the cache. For example,
      // "3" gives 204, "12" gives 23, and "" or any number outside 1 to 12 gives 20.
      if (Name != "")
      {
        // int.Parse throws for text that is not an integer, and also for null, which is not equal
        // to "" and so reaches this call; nothing here catches it.
        switch (int.Parse(Name))
        {
          case 1:
            return 22;
          case 2:
            return 21;
          case 3:
            return 204;
          case 4:
            return 205;
          case 5:
            return 206;
          case 6:
            return 207;
          case 7:
            return 208;
          case 8:
            return 209;
          case 9:
            return 210;
          case 10:
            return 211;
          case 11:
            return 212;
          case 12:
            return 23;
          default:
            return 20;
        }
      }
      else
      {
        return 20;
      }
    } // GetIdentificationID

    //------------------------------------------------------------------------------
    // PURPOSE: Transform the value of a scanned document into 
    //          an internal Document ID type - Id3 in Undo mode
    //
    //  PARAMS:
    //      - INPUT:  
    //            - Scanned Document original Value
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      - Int: Internal Document Type  
    //
    //   NOTES:
    //
    public static Int32 ScannedTypeToID(String ScannedType)
    {
      LoadIdentificationTypes();
      if (m_identification_types == null)
      {
        return m_other_id;
      }

      // Matches the scanned value against IDT_AUX_NAME, with quotes doubled as in
      // GetIdentificationIDBySafeKeeping.
      DataRow[] _rows = m_identification_types.Select("IDT_AUX_NAME = '" + ScannedType.Replace("'", "''") + "'");

      // Only the first matching row is checked. Because rows keep the enabled-first order, a
      // disabled first match means no enabled row matched, and m_other_id is returned.
      if (_rows != null && _rows.Length > 0 && ((Boolean)_rows[0]["IDT_ENABLED"]) == true)
      {
        return (Int32)_rows[0]["IDT_ID"];
      }

      return m_other_id;
    } // ScannedTypeToID

    //------------------------------------------------------------------------------
    // PURPOSE: Return the order set for the Identification
    //
    //  PARAMS:
    //      - INPUT:  
    //            - Id Account Holder ID Type
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      - Int: Order ID  
    //
    //   NOTES:
    //
    public static Int32 GetOrderFromID(ACCOUNT_HOLDER_ID_TYPE Id)
    {
      Int32 _value;
      _value = 0;

      LoadIdentificationTypes();
      if (m_identification_types == null)
      {
        // 0 comes back both when nothing is cached and when the id is not among the country's
        // types.
        return _value;
      }

      DataRow[] _rows = m_identification_types.Select("IDT_ID = " + (Int32)Id);

      if (_rows != null && _rows.Length > 0)
      {
        _value = (Int32)_rows[0]["IDT_ORDER"];
      }

      return _value;

    } // GetOrderFromID

    //------------------------------------------------------------------------------
    // PURPOSE: Return a DataTable following de order set
    //
    //  PARAMS:
    //      - INPUT:  
    //            - None
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      - DataTable  
    //
    //   NOTES:
    //
    public static DataTable GetIdentificationTypes(Boolean RemoveRFCCurp, Boolean RemoveSSN = false)
    {
      DataRow[] _rows;
      DataTable _DataTable;

      // Works on a copy, so removing rows here leaves the cache intact.
      _DataTable = IdentificationTypes.CloneTable();

      if (_DataTable.Rows.Count < 0)
      {
        return _DataTable;
      }

      if (RemoveRFCCurp)
      {
        // Drops the RFC and CURP enum ids and every disabled row. Select returns an array, so
        // removing rows while looping over it does not disturb the loop.
        _rows = _DataTable.Select("IDT_ID IN (" + (int)ACCOUNT_HOLDER_ID_TYPE.RFC + ", " + (int)ACCOUNT_HOLDER_ID_TYPE.CURP + ") OR IDT_ENABLED=FALSE");

        foreach (DataRow _row in _rows)
        {
          _DataTable.Rows.Remove(_row);
        }
      }

      if (RemoveSSN == true)
      {
        // Ids 23 and 190 are removed along with disabled rows. Rows already dropped in the
        // RFC/CURP step are no longer in the table and are not selected again.
        _rows = _DataTable.Select("IDT_ID IN (23, 190) OR IDT_ENABLED=FALSE");

        // Used only to ask for ShowSSNFunctionalities
        LoadIdentificationTypesByIsoCode2();
      }
      else
      {
        // Without RemoveSSN only disabled rows go, so every path returns enabled types only.
        _rows = _DataTable.Select("IDT_ENABLED=FALSE");
      }

      foreach (DataRow _row in _rows)
      {
        _DataTable.Rows.Remove(_row);
      }

      return _DataTable;
    } // GetIdentificationTypes

    //------------------------------------------------------------------------------
    // PURPOSE: Return if should show SSN functionallities
    //
    //  PARAMS:
    //      - INPUT:  
    //            - None
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      - Boolean 
    //
    //   NOTES:
    //
    public static Boolean ShowSSNFunctionalities()
    {
      Boolean _value = false;
      DataRow[] _rows;

      try
      {
        // Loaded here only while null. If that first load fails, the table stays null, the Select
        // below throws, and the catch logs it and returns false.
        if (m_identification_types_by_iso_code2 == null)
        {
          LoadIdentificationTypesByIsoCode2();
        }

        _rows = m_identification_types_by_iso_code2.Select("IDT_ORDER >= 100");
        // Returns true only when the first row with id 23 or 190 is enabled, and false when
        // neither id exists for the country.
        _rows = m_identification_types_by_iso_code2.Select("IDT_ID IN (23, 190) ");

        if (_rows != null && _rows.Length > 0)
        {
          _value = ((Boolean)_rows[0]["IDT_ENABLED"]);
        }

        return _value;

      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
      return _value;

    } // ShowSSNFunctionalities

    private static void LoadIdentificationTypesByIsoCode2()
    {
      try
      {
        // The age test reads m_tick_read, which LoadIdentificationTypes also sets, so a recent
        // read of the main country cache counts as fresh for this one too.
        if (m_identification_types_by_iso_code2 != null && Misc.GetElapsedTicks(m_tick_read) < 300000)
        {
          return;
        }

        DataTable _table;
        StringBuilder _sb;
        DataRow[] _rows;

        _table = new DataTable();

        _sb = new StringBuilder();
        _sb.AppendLine("   SELECT   IDT_ID                                         ");
        _sb.AppendLine("          , IDT_NAME                                       ");
        _sb.AppendLine("          , IDT_ENABLED                                    ");
        _sb.AppendLine("          , IDT_DESCRIPTION                                ");
        _sb.AppendLine("          , IDT_REGEX                                      ");
        _sb.AppendLine("          , IDT_AUX_NAME                                   ");
        _sb.AppendLine("          , IDT_ORDER                                      ");
        _sb.AppendLine("     FROM   IDENTIFICATION_TYPES                           ");
        _sb.AppendLine("    WHERE   IDT_COUNTRY_ISO_CODE2 = @pCountry_iso_code     ");
        _sb.AppendLine("   ORDER BY IDT_ENABLED DESC,                              ");
        _sb.AppendLine("            IDT_ORDER   ASC,                               ");
        _sb.AppendLine("            IDT_NAME    ASC                                ");

        using (DB_TRX _trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _trx.SqlTransaction.Connection, _trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pCountry_iso_code", SqlDbType.NVarChar).Value = WELVOLIA.Common.Resource.CountryISOCode2;
            using (SqlDataAdapter _sql_da = new SqlDataAdapter(_cmd))
            {
              _sql_da.Fill(_table);
            }
          }
        }

        m_identification_types_by_iso_code2 = _table;
        _rows = m_identification_types_by_iso_code2.Select("IDT_ORDER >= 100");      

        // Setting the shared tick here also postpones the next reread of m_identification_types.
        m_tick_read = Misc.GetTickCount();
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
    }
    /// <summary>
    /// get table with identification types for user
    /// </summary>
    /// <param name="docsUser"></param>
    /// <returns></returns>
    public static DataTable GetIdentificationTypesForUser(List<WELVOLIA.Common.Entrances.Entities.CustomerScannedDocument> docsUser)
    {
      // Builds a two-column Id/Name table from the renamed document list. Both columns are added
      // without a type, so they hold strings.
      using (DataTable _tableReturn = new DataTable())
      {
        _tableReturn.Columns.Add("Id");// Detail id
        _tableReturn.Columns.Add("Name");// Detail document type description

        List<WELVOLIA.Common.Entrances.Entities.CustomerScannedDocument> listReturn;
        // Document types that occur more than once come back with numbered names.
        GetDuplicatedDocsNames(docsUser, out listReturn);

        foreach (WELVOLIA.Common.Entrances.Entities.CustomerScannedDocument _item in listReturn)
          _tableReturn.Rows.Add(_item.DetailId, _item.DocumentTypeDescription);
        return _tableReturn;
      }
    }
    /// <summary>
    /// Numbers the descriptions of documents that share the same type description
    /// </summary>
    /// <param name="list"></param>
    /// <param name="duplicatedDocsUserList"></param>
    private static void GetDuplicatedDocsNames(List<WELVOLIA.Common.Entrances.Entities.CustomerScannedDocument> list, out List<WELVOLIA.Common.Entrances.Entities.CustomerScannedDocument> duplicatedDocsUserList)
    {
      List<WELVOLIA.Common.Entrances.Entities.CustomerScannedDocument> _list =
        new List<WELVOLIA.Common.Entrances.Entities.CustomerScannedDocument>();
      // Descriptions already handled; once a description is in this list, later documents with it
      // add nothing.
      List<string> _typesChecked = new List<string>(); 
      foreach (WELVOLIA.Common.Entrances.Entities.CustomerScannedDocument _doc in list)
      {
        // The Contains test looks at _doc, not d, so it has the same result for every element, and
        // an already handled description yields an empty match list.
        var _listLocal=list.FindAll(d => d.DocumentTypeDescription == _doc.DocumentTypeDescription
            && !_typesChecked.Contains(_doc.DocumentTypeDescription));
        // Example with descriptions [A, B, A]: the first A finds both A documents and adds A(1)
        // and A(2). B is alone and added as is. The second A is already handled and adds nothing,
        // so the result is [A(1), A(2), B].
        if (_listLocal?.Count>1)
        {
          int i = 1;
          foreach (var item in _listLocal)
          {
            // Numbered entries are new objects carrying only DetailId and the description, so the
            // caller's documents keep their names. Single documents are added as the original
            // objects.
            WELVOLIA.Common.Entrances.Entities.CustomerScannedDocument _docName = new WELVOLIA.Common.Entrances.Entities.CustomerScannedDocument()
            { DetailId = item.DetailId, DocumentTypeDescription = item.DocumentTypeDescription };
            _docName.DocumentTypeDescription = string.Format("{0}({1})", _docName.DocumentTypeDescription, i);
            _list.Add(_docName);
          i++;
          }
        }
        else if(!_typesChecked.Contains(_doc.DocumentTypeDescription))
          _list.Add(_doc);
        // May add the same description more than once, which only repeats a Contains hit.
        _typesChecked.Add(_doc.DocumentTypeDescription);
      }
      duplicatedDocsUserList = _list;
    }
    /// <summary>
    /// Get identification types for payment orders
    /// </summary>
    /// <param name="DocTypes1"></param>
    /// <param name="DocTypes2"></param>
    public static void GetIdentificationTypesPaymentOrders(out DataTable DocTypes1, out DataTable DocTypes2)
    {

      // If its parameter is empty, an output stays an empty table with no columns.
      DocTypes1 = new DataTable();
      DocTypes2 = new DataTable();

      DataTable _identification_types;

      // return all identification types
      _identification_types = IdentificationTypes.CloneTable();

      string _str_section;
      string _select;
      DataRow[] _rows;

      // Identification types for Pay Cash - Bank Card Tax
      _str_section = GeneralParam.GetString("PaymentOrder", "AllowedDocuments1");
      if (!string.IsNullOrEmpty(_str_section))
      {
        // CloneTable followed by Clear keeps the columns and drops the rows, so ImportRow copies
        // matching rows into the same schema.
        DocTypes1 = IdentificationTypes.CloneTable();
        DocTypes1.Clear();
        // The parameter text goes into the IN list as is, so '1,5,20' gives IDT_ID IN (1,5,20) AND
        // IDT_ENABLED = TRUE. Text that is not a valid list makes Select throw, and nothing here
        // catches it.
        _select = "IDT_ID IN (" + _str_section + ") AND IDT_ENABLED = TRUE";
        _rows = _identification_types.Select(_select);
        foreach (DataRow _row in _rows)
        {
          DocTypes1.ImportRow(_row);
        }
      }

      // Identification types for No Tax Payment
      _str_section = GeneralParam.GetString("PaymentOrder", "AllowedDocuments2");
      if (!string.IsNullOrEmpty(_str_section))
      {
        DocTypes2 = IdentificationTypes.CloneTable();
        DocTypes2.Clear();
        _select = "IDT_ID IN (" + _str_section + ") AND IDT_ENABLED = TRUE";

        _rows = _identification_types.Select(_select);
        foreach (DataRow _row in _rows)
        {
          DocTypes2.ImportRow(_row);
        }

      }

    }

    /// <summary>
    /// Maps each enabled country type's IDT_ID to its row. The rows belong to a copy of the cache,
    /// so editing them leaves the cache alone, and a repeated IDT_ID would make Dictionary.Add
    /// throw.
    /// </summary>
    public static Dictionary<Int32, DataRow> GetIdentificationTypesProps()
    {
      // retrieve all identificationtypes
      DataTable _identification_types = IdentificationTypes.CloneTable();

      // Create dictionary of all valid and enabled identification types
      Dictionary<Int32, DataRow> _dic_doc_types = new Dictionary<int, DataRow>();

      foreach (DataRow _row in _identification_types.Rows)
      {
        if ((Boolean)_row["IDT_ENABLED"])
        {
          _dic_doc_types.Add((Int32)_row["IDT_ID"], _row);
        }
      }


      return _dic_doc_types;
    }
    /// <summary>
    /// Same walk as GetIdentificationTypesProps but keeps only the name. With no cache loaded, the
    /// copy has no rows and the dictionary is empty.
    /// </summary>
    public static Dictionary<Int32, String> GetIdentificationTypes()
    {
      // retrieve all identificationtypes
      DataTable _identification_types = IdentificationTypes.CloneTable();

      // Create dictionary of all valid and enabled identification types
      Dictionary<Int32, String> _dic_doc_types = new Dictionary<int, String>();

      foreach (DataRow _row in _identification_types.Rows)
      {
        if ((Boolean)_row["IDT_ENABLED"])
        {
          _dic_doc_types.Add((Int32)_row["IDT_ID"], (String)_row["IDT_NAME"]);
        }
      }


      return _dic_doc_types;
    }

    /// <summary>
    /// Is Identificaction enabled 
    /// </summary>
    /// <param name="Id"></param>
    /// <returns></returns>
    public static bool IsIdentificationEnabled(ACCOUNT_HOLDER_ID_TYPE Id)
    {
      Boolean _value;
      _value = false;
      
      LoadIdentificationTypes();
      if (m_identification_types == null)
      {
        return _value;
      }

      DataRow[] _rows = m_identification_types.Select("IDT_ID = " + (Int32)Id);

      // Returns false when nothing is cached, when the id is not among the country's types, and
      // when the row is disabled.
      if (_rows != null && _rows.Length > 0)
      {
        _value = ((Boolean)_rows[0]["IDT_ENABLED"]);
      }

      return _value;

    } // IsIdentificationEnabled

    //------------------------------------------------------------------------------
    // PURPOSE: Return Typed Id of Document Code Description.
    //
    //
    //  PARAMS:
    //      - INPUT:  
    //          :
    //           - DocId  :  identification Code document
    //      - OUTPUT:
    //
    //  RETURNS:
    //         String
    //
    public static string DocIdTypeString(Int32 DocId)
    {
      return GetIdentificationName(DocId);
    } // DocIdTypeString

    //------------------------------------------------------------------------------
    // PURPOSE: Return Typed Id of Document Code Description.
    //
    //
    //  PARAMS:
    //      - INPUT:  
    //          :
    //           - Value  :  identification Code document
    //      - OUTPUT:
    //
    //  RETURNS:
    //         String
    //
    public static String DocIdTypeString(ACCOUNT_HOLDER_ID_TYPE Value)
    {
      return GetIdentificationName(Value);
    } // DocIdTypeString

    //------------------------------------------------------------------------------
    // PURPOSE: Return Typed Id of Document list concatenated. Ej. 1,2,3 to "Passport, DNI, Driver License"
    //
    //
    //  PARAMS:
    //      - INPUT:  
    //          :
    //           - Id3Types  :  identification Code document list
    //      - OUTPUT:
    //
    //  RETURNS:
    //         String
    //
    public static String DocIdTypeStringList(String Id3Types)
    {
      String _name;
      _name = "";
      String[] _id3_available_array;
      Int32 _DocID;

      try
      {
        if (String.IsNullOrEmpty(Id3Types))
        {
          return "";
        }

        // Empty pieces from doubled commas are dropped, so "1,,2" gives two entries.
        _id3_available_array = Id3Types.Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

        foreach (String _id3 in _id3_available_array)
        {
          // Entries that are not integers are skipped. TryParse and Convert.ToInt32 both accept
          // surrounding spaces, so " 2" counts as 2.
          if (Int32.TryParse(_id3, out _DocID))
          {
            // An unknown id resolves to an empty name. While _name is still empty, the next name
            // replaces it, so unknown ids before the first known one leave no trace, while later
            // ones add an empty item after a comma.
            if (!String.IsNullOrEmpty(_name))
            {
              _name = String.Format("{0}, {1}", _name, DocIdTypeString((ACCOUNT_HOLDER_ID_TYPE)Convert.ToInt32(_id3)));
            }
            else
            {
              _name = DocIdTypeString((ACCOUNT_HOLDER_ID_TYPE)Convert.ToInt32(_id3));
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Any failure is logged, and the names joined so far are returned.
        Log.Error(String.Format(" CardData.DocIdTypeStringList - Retrieving Document Type - '{0}'", ex.Message));
      }

      return _name;

    } // DocIdTypeStringList

    //------------------------------------------------------------------------------
    // PURPOSE: Return Typed Id of Document list concatenated. Ej. 1,2,3 to "Passport, DNI, Driver License"
    //
    //
    //  PARAMS:
    //      - INPUT:  
    //          :
    //           - Id3Types  :  Document identification list Code
    //           - UniqueDocuments
    //      - OUTPUT:
    //
    //  RETURNS:
    //         String
    //
    public static String DocIdTypeStringList(String Id3Types, Boolean UniqueDocuments)
    {
      // Without UniqueDocuments this is the plain list overload.
      if (!UniqueDocuments)
      {
        return IdentificationTypes.DocIdTypeStringList(Id3Types);
      }
      List<String> _typeIdsUsed = new List<String>();

      String _name = "";
      String _id3;
      String[] _id3_available_array;

      try
      {
        if (String.IsNullOrEmpty(Id3Types))
        {
          return "";
        }

        _id3_available_array = Id3Types.Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

        foreach (String _id3_available in _id3_available_array)
        {
          _id3 = _id3_available;

          // Duplicates are compared on the raw text, so "1,1" yields one name but "1, 1" yields
          // two, since " 1" differs from "1".
          if (!_typeIdsUsed.Contains(_id3))
          {
            _typeIdsUsed.Add(_id3);
            if (!String.IsNullOrEmpty(_name))
            {
              // There is no TryParse here: a non-numeric entry makes Convert.ToInt32 throw, the
              // catch logs it, and the names built so far are returned.
              _name = String.Format("{0}, {1}", _name, DocIdTypeString((ACCOUNT_HOLDER_ID_TYPE)Convert.ToInt32(_id3)));
            }
            else
            {
              _name = DocIdTypeString((ACCOUNT_HOLDER_ID_TYPE)Convert.ToInt32(_id3));
            }
          }
        }
      }
      catch (Exception ex)
      {
        Log.Error(String.Format(" CardData.DocIdTypeStringList - Retrieving Document Type - '{0}'", ex.Message));
      }

      return _name;

    } // DocIdTypeStringList

    //------------------------------------------------------------------------------
    // PURPOSE: Get Identification name. 
    //
    //  PARAMS:
    //      - INPUT:  
    //            - Id    
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      - String with identification name  
    public static String GetIdentificationName(Int64 p)
    {
      try
      {
        // Narrows to Int32 before the cached lookup.
        return GetIdentificationName((Int32)p);

      }
      catch (Exception ex)
      {
        throw ex;
      }

    } // GetIdentificationName

    #endregion
  }
}
