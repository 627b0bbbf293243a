/*
 * Caches rows of the IDENTIFICATION_TYPES table in static DataTables and answers lookups over
 * them: names, orders, enabled flags, and IDs found by name or scanned type. Two loaders fill
 * country-filtered tables, one for general lookups and one read for the SSN check, and a third
 * loads every country. Each loader skips the database while its table exists and its tick is
 * younger than 300,000. Each also logs rather than throws on failure, which leaves the previous
 * table in place. Table-returning getters work on copies from CloneTable, so callers can edit rows
 * without touching the cache. Lookups that miss fall back to OtherId, an empty string, 0 or false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using Bralavia.Logger;
using Bralavia.Utilities;

namespace WELVOLIA.Common
{
  public static class IdentificationTypes
  {

    #region Members

    /// <summary>
    /// Holds only the venue country's types; every country's types are kept apart, in
    /// m_all_identification_types.
    /// </summary>
    private static DataTable m_identification_types;
    /// <summary>
    /// Types of every country, used only by CloneTableAllData, with its own read tick.
    /// </summary>
    private static DataTable m_all_identification_types;
    private static int m_tick_read_all;
    /// <summary>
    /// Second country-filtered table, filled only by LoadIdentificationTypesByIsoCode2 and read
    /// only by ShowSSNFunctionalities.
    /// </summary>
    private static DataTable m_identification_types_by_iso_code2;
    /// <summary>
    /// Tick count of the last successful country-filtered load. Either of the two loaders resets
    /// it, so one refresh can keep the other table stale for up to five minutes.
    /// </summary>
    private static int m_tick_read;
    /// <summary>
    /// ID of the first row with IDT_ORDER of at least 100 from the last country-filtered load. It
    /// is 0 until some load finds such a row, and it keeps its previous value when a later load
    /// finds none.
    /// </summary>
    private static int m_other_id;

    #endregion Members

    #region Properties
    /// <summary>
    /// Read without triggering a load, so it is still 0 before any lookup has loaded the country
    /// table.
    /// </summary>
    public static int OtherId
    {
      get { return m_other_id; }
    }

    #endregion Properties

    #region Internal & Private Methods

    /// <summary>
    /// Returns a copy, so callers may change rows without altering the cache. When no load has ever
    /// succeeded, an empty table with no columns comes back instead.
    /// </summary>
    internal static DataTable CloneTableAllData()
    {
      // Loads every country's types into a field separate from the country-filtered cache.
      LoadAllIdentificationTypes();

      if (m_all_identification_types != null)
      {
        return m_all_identification_types.Copy();
      }
      else
      {
        return new DataTable();
      }
    } // CloneTableAllData

    /// <summary>
    /// Same as CloneTableAllData but over the country-filtered cache that the lookups below share.
    /// </summary>
    internal static DataTable CloneTable()
    {
      LoadIdentificationTypes();

      if (m_identification_types != null)
      {
        return m_identification_types.Copy();
      }
      else
      {
        return new DataTable();
      }
    } // CloneTable

    private static void LoadAllIdentificationTypes()
    {
      try
      {
        // A cached table younger than 300,000 ticks is reused. A null table always forces a query,
        // so a failed first load is retried on the next call.
        if (m_all_identification_types != null && Tools.GetElapsedTicks(m_tick_read_all) < 5 * 60 * 1000)
        {
          return;
        }

        DataTable _dt;
        StringBuilder _sql_txt = new StringBuilder();
        _dt = new DataTable();

        _sql_txt.AppendLine("   SELECT   IDT_ID                                         ");
        _sql_txt.AppendLine("          , IDT_NAME                                       ");
        _sql_txt.AppendLine("          , IDT_ENABLED                                    ");
        _sql_txt.AppendLine("          , IDT_DESCRIPTION                                ");
        _sql_txt.AppendLine("          , IDT_REGEX                                      ");
        _sql_txt.AppendLine("          , IDT_AUX_NAME                                   ");
        _sql_txt.AppendLine("          , IDT_ORDER                                      ");
        _sql_txt.AppendLine("     FROM   IDENTIFICATION_TYPES                           ");
        // Enabled types come first, then rows sort by IDT_ORDER and name; lookups that take the
        // first matching row rely on this order.
        _sql_txt.AppendLine("   ORDER BY IDT_ENABLED DESC,                              ");
        _sql_txt.AppendLine("            IDT_ORDER   ASC,                               ");
        _sql_txt.AppendLine("            IDT_NAME    ASC                                ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sql_txt.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
            {
              _da.Fill(_dt);
            }
          }
        }

        // Assigned only after Fill completes, so a failed query keeps the previous table.
        m_all_identification_types = _dt;
        // m_other_id is left to the country-filtered loader, so it stays the configured country's.

        m_tick_read_all = Tools.GetTickCount();
      }
      catch (Exception _ex)
      {
        // Errors are logged and swallowed; callers then see the old table, or null if nothing ever
        // loaded.
        Log.Exception(_ex);
      }
    } // LoadAllIdentificationTypes

    /// <summary>
    /// Same query as LoadAllIdentificationTypes but limited to the venue's country, and it writes
    /// its own cache field.
    /// </summary>
    private static void LoadIdentificationTypes()
    {
      try
      {
        if (m_identification_types != null && Tools.GetElapsedTicks(m_tick_read) < 5 * 60 * 1000)
        {
          return;
        }

        DataTable _dt;
        StringBuilder _sql_txt = new StringBuilder();
        _dt = new DataTable();

        _sql_txt.AppendLine("   SELECT   IDT_ID                                         ");
        _sql_txt.AppendLine("          , IDT_NAME                                       ");
        _sql_txt.AppendLine("          , IDT_ENABLED                                    ");
        _sql_txt.AppendLine("          , IDT_DESCRIPTION                                ");
        _sql_txt.AppendLine("          , IDT_REGEX                                      ");
        _sql_txt.AppendLine("          , IDT_AUX_NAME                                   ");
        _sql_txt.AppendLine("          , IDT_ORDER                                      ");
        _sql_txt.AppendLine("     FROM   IDENTIFICATION_TYPES                           ");
        _sql_txt.AppendLine("    WHERE   IDT_COUNTRY_ISO_CODE2 = @pCountry_iso_code     ");
        _sql_txt.AppendLine("   ORDER BY IDT_ENABLED DESC,                              ");
        _sql_txt.AppendLine("            IDT_ORDER   ASC,                               ");
        _sql_txt.AppendLine("            IDT_NAME    ASC                                ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sql_txt.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            // The country code is read from Resource.CountryISOCode2 on each reload.
            _cmd.Parameters.Add("@pCountry_iso_code", SqlDbType.NVarChar).Value = Resource.CountryISOCode2;
            using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
            {
              _da.Fill(_dt);
            }
          }
        }

        m_identification_types = _dt;

        DataRow[] _result = null;
        //Get default 'OTHER' id
        _result = m_identification_types.Select(@"IDT_ORDER >= 100");     // "OTHER" identifications starts at 100
        // Because rows are sorted enabled-first and then by IDT_ORDER, the first match is the
        // enabled row with the lowest order at or above 100. For example, enabled rows ordered 100
        // and 105 yield the ID of the one ordered 100.
        if (_result != null && _result.Length > 0)
          m_other_id = (int)_result[0]["IDT_ID"];

        // The tick is stamped only on success, so after a failure the cache stays due for reload.
        m_tick_read = Tools.GetTickCount();
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
    } // LoadIdentificationTypes

    //------------------------------------------------------------------------------
    // PURPOSE: Get the name from the ID.
    // RETURNS:
    //      - Name as string. Empty if the id is not found.

    internal static String GetIdentificationName(int Id)
    {
      String _name = String.Empty;
      LoadIdentificationTypes();
      if (m_identification_types == null)
      {
        return String.Empty;
      }

      // Id is an int, so concatenating it gives a plain numeric filter. Only the venue country's
      // types are searched, so an ID belonging to another country yields an empty string.
      DataRow[] _dt = m_identification_types.Select("IDT_ID = " + Id);

      if (_dt != null && _dt.Length != 0)
      {
        _name = ((String)_dt[0]["IDT_NAME"]);
      }

      return _name;
    } // GetIdentificationName

    //------------------------------------------------------------------------------
    // PURPOSE: Get identification name from Database value.
    //
    // PARAMS:
    //      - INPUT: 
    //          - ID
    //
    public static string GetName(int id)
    {
      // Unlike the cached lookups, this queries the database on every call and without a country
      // filter. ISNULL turns a null name into ''. When no row matches, ExecuteScalar returns null
      // and the cast passes that null through. Database errors are not caught here.
      StringBuilder _sql_txt;
      string _name = string.Empty;

      _sql_txt = new StringBuilder();
      _sql_txt.AppendLine("SELECT ISNULL(IDT_NAME, '')                                  ");
      _sql_txt.AppendLine("FROM IDENTIFICATION_TYPES                                    ");
      _sql_txt.AppendLine("WHERE  IDT_ID = @pID                                         ");

      using (DB_TRX _db_trx = new DB_TRX())
      {
        using (SqlCommand _sql_command = new SqlCommand(_sql_txt.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
        {
          _sql_command.Parameters.Add("@pID", SqlDbType.Int).Value = id;

          _name = (string)_sql_command.ExecuteScalar();
        }
      }

      return _name;
    } // GetName

    //------------------------------------------------------------------------------
    // PURPOSE: Get the name from the ID.
    // RETURNS:
    //      - Name as string. Empty if the id is not found.

    public static String GetIdentificationName(ACCOUNT_HOLDER_ID_TYPE Id)
    {
      return GetIdentificationName((int)Id);
    } // GetIdentificationName

    //------------------------------------------------------------------------------
    // PURPOSE: Get the ID from the name.
    // RETURNS:
    //      - ID as int.

    public static int GetIdentificationIDBySafeKeeping(string Name)
    {
      // Exact match on IDT_NAME in the country cache, disabled types included. It falls back to
      // OtherId when the cache is empty or no name matches.
      LoadIdentificationTypes();
      if (m_identification_types == null)
      {
        return m_other_id;
      }

      // Single quotes are doubled so the name forms one DataTable filter literal; e.g. O'Brien
      // becomes 'O''Brien'. A null Name throws at Replace.
      DataRow[] _dt = m_identification_types.Select("IDT_NAME = '" + Name.Replace("'", "''") + "'");

      if (_dt != null && _dt.Length != 0)
      {
        return ((int)_dt[0]["IDT_ID"]);
      }
      else
      {
        return m_other_id;
      }
    } // GetIdentificationIDBySafeKeeping

    // PURPOSE: Get the ID type from the name.
    //
    //  PARAMS:
    //      - INPUT: Name
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      - ID as int.
    //

    public static int GetIdentificationIDType(string Name)
    {
      // Only the empty string takes the OTHER branch directly; any other non-numeric text, or
      // null, makes int.Parse throw, uncaught here. A number equal to one of the listed enum
      // values is returned unchanged and any other number becomes OTHER, with no database lookup.
      if (Name != "")
      {
        switch (int.Parse(Name))
        {
          case (int)ACCOUNT_HOLDER_ID_TYPE.PC1:
            return (int)ACCOUNT_HOLDER_ID_TYPE.PC1;

          case (int)ACCOUNT_HOLDER_ID_TYPE.PC2:
            return (int)ACCOUNT_HOLDER_ID_TYPE.PC2;

          case (int)ACCOUNT_HOLDER_ID_TYPE.PC3:
            return (int)ACCOUNT_HOLDER_ID_TYPE.PC3;

          case (int)ACCOUNT_HOLDER_ID_TYPE.PC4:
            return (int)ACCOUNT_HOLDER_ID_TYPE.PC4;

          case (int)ACCOUNT_HOLDER_ID_TYPE.PC5:
            return (int)ACCOUNT_HOLDER_ID_TYPE.PC5;

          case (int)ACCOUNT_HOLDER_ID_TYPE.PC6:
            return (int)ACCOUNT_HOLDER_ID_TYPE.PC6;

          case (int)ACCOUNT_HOLDER_ID_TYPE.PC7:
            return (int)ACCOUNT_HOLDER_ID_TYPE.PC7;

          case (int)ACCOUNT_HOLDER_ID_TYPE.PC8:
            return (int)ACCOUNT_HOLDER_ID_TYPE.PC8;

          case (int)ACCOUNT_HOLDER_ID_TYPE.PC9:
            return (int)ACCOUNT_HOLDER_ID_TYPE.PC9;

          case (int)ACCOUNT_HOLDER_ID_TYPE.PC10:
            return (int)ACCOUNT_HOLDER_ID_TYPE.PC10;

          case (int)ACCOUNT_HOLDER_ID_TYPE.PC11:
            return (int)ACCOUNT_HOLDER_ID_TYPE.PC11;

          case (int)ACCOUNT_HOLDER_ID_TYPE.PC12:
            return (int)ACCOUNT_HOLDER_ID_TYPE.PC12;

          case (int)ACCOUNT_HOLDER_ID_TYPE.CURP:
            return (int)ACCOUNT_HOLDER_ID_TYPE.CURP;

          case (int)ACCOUNT_HOLDER_ID_TYPE.RFC_HOMOCLAVE:
            return (int)ACCOUNT_HOLDER_ID_TYPE.RFC_HOMOCLAVE;

          case (int)ACCOUNT_HOLDER_ID_TYPE.RFC:
            return (int)ACCOUNT_HOLDER_ID_TYPE.RFC;


          default:
            return (int)ACCOUNT_HOLDER_ID_TYPE.OTHER;
        }
      }
      else
      {
        return (int)ACCOUNT_HOLDER_ID_TYPE.OTHER;
      }
    } // GetIdentificationIDType

    public static int GetIdentificationID(string Name)
    {
      if (Name != "")
      {
        // Maps the literal numbers 1 to 12 onto the members PC1 to PC12 and returns those members'
        // values, so "3" gives (int)PC3. Other numbers give OTHER, and non-numeric text throws
        // from int.Parse.
        switch (int.Parse(Name))
        {
          case 1:
            return (int)ACCOUNT_HOLDER_ID_TYPE.PC1;

          case 2:
            return (int)ACCOUNT_HOLDER_ID_TYPE.PC2;

          case 3:
            return (int)ACCOUNT_HOLDER_ID_TYPE.PC3;

          case 4:
            return (int)ACCOUNT_HOLDER_ID_TYPE.PC4;

          case 5:
            return (int)ACCOUNT_HOLDER_ID_TYPE.PC5;

          case 6:
            return (int)ACCOUNT_HOLDER_ID_TYPE.PC6;

          case 7:
            return (int)ACCOUNT_HOLDER_ID_TYPE.PC7;

          case 8:
            return (int)ACCOUNT_HOLDER_ID_TYPE.PC8;

          case 9:
            return (int)ACCOUNT_HOLDER_ID_TYPE.PC9;

          case 10:
            return (int)ACCOUNT_HOLDER_ID_TYPE.PC10;

          case 11:
            return (int)ACCOUNT_HOLDER_ID_TYPE.PC11;

          case 12:
            return (int)ACCOUNT_HOLDER_ID_TYPE.PC12;

          default:
            return (int)ACCOUNT_HOLDER_ID_TYPE.OTHER;
        }
      }
      else
      {
        return (int)ACCOUNT_HOLDER_ID_TYPE.OTHER;
      }
    } // GetIdentificationID
    
    //------------------------------------------------------------------------------
    // PURPOSE: Get an ID type from scanned type.
    // RETURNS:
    //      - ID as int.

    public static int ScannedTypeToID(String ScannedType)
    {
      LoadIdentificationTypes();
      if (m_identification_types == null)
      {
        return m_other_id;
      }

      // Matches IDT_AUX_NAME, with quotes doubled as in GetIdentificationIDBySafeKeeping.
      DataRow[] _dt = m_identification_types.Select("IDT_AUX_NAME = '" + ScannedType.Replace("'", "''") + "'");

      // Only the first match counts, and it must be enabled, otherwise OtherId is returned. Since
      // rows sort enabled-first, a disabled row comes first only when no enabled row shares the
      // aux name.
      if (_dt != null && _dt.Length != 0 && (bool)_dt[0]["IDT_ENABLED"])
      {
        return ((int)_dt[0]["IDT_ID"]);
      }
      else
      {
        return m_other_id;
      }
    } // ScannedTypeToID

    //------------------------------------------------------------------------------
    // PURPOSE: Get the order from the ID.
    // RETURNS:
    //      - Order as int. 
    //
    public static Int32 GetOrderFromID(ACCOUNT_HOLDER_ID_TYPE Id)
    {
      Int32 _order;

      _order = 0;
      LoadIdentificationTypes();
      if (m_identification_types == null)
      {
        return 0;
      }

      // Returns 0 when the cache is empty or the ID is not among the venue country's types.
      DataRow[] _dt = m_identification_types.Select("IDT_ID = " + (Int32)Id);

      if (_dt != null && _dt.Length != 0)
      {
        _order = ((Int32)_dt[0]["IDT_ORDER"]);
      }

      return _order;
    } // GetOrderFromID

    #endregion Internal & Private Methods

    #region Public Methods

    public static DataTable GetIdentificationTypes(Boolean RemoveRFCCurp, Boolean RemoveSSN = false)
    {
      DataTable _dt;

      using (_dt = CloneTable())
      {
        if (_dt.Rows.Count >= 0)
        {
          List<DataRow> _remove_list = new List<DataRow>();
          StringBuilder _filter = new StringBuilder();
          // Disabled types are always removed. On request, RFC and CURP, and SSN with
          // RFC_HOMOCLAVE, are added to an IN list. For example, both flags true build
          // IDT_ENABLED=FALSE OR IDT_ID IN (RFC, CURP, SSN, RFC_HOMOCLAVE), with the enum values
          // written in place of the names.
          _filter.Append("IDT_ENABLED=FALSE");
          if (RemoveRFCCurp || RemoveSSN)
          {
            _filter.Append(" OR IDT_ID IN (");
            if (RemoveRFCCurp)
            {
              _filter.Append((Int32)ACCOUNT_HOLDER_ID_TYPE.RFC + ", " + (Int32)ACCOUNT_HOLDER_ID_TYPE.CURP);
            }
            if (RemoveSSN)
            {
              // The separator is needed only when the RFC/CURP pair already opened the list.
              if (RemoveRFCCurp)
              {
                _filter.Append(", ");
              }
              _filter.Append((Int32)ACCOUNT_HOLDER_ID_TYPE.SSN + ", " + (Int32)ACCOUNT_HOLDER_ID_TYPE.RFC_HOMOCLAVE);
            }
            _filter.Append(")");
          }
          // Matches are gathered first and removed afterwards, from the copy made by CloneTable,
          // so the cache keeps all its rows.
          _remove_list.AddRange(_dt.Select(_filter.ToString()));

          // Refreshes the table read by ShowSSNFunctionalities when the SSN flag is set.
          if (RemoveSSN) { LoadIdentificationTypesByIsoCode2(); }

          foreach (DataRow _rd in _remove_list)
          {
            _dt.Rows.Remove(_rd);
          }
        }
        return _dt;
      }
    } // GetIdentificationTypes

    public static bool ShowSSNFunctionalities()
    {
      Boolean _show_SSN = false;
      try
      {
      // Loaded only while still null, so this method never refreshes an existing table itself. If
      // the load fails the table stays null, the Select below throws, and the exception is logged
      // with false returned.
      if (m_identification_types_by_iso_code2 == null)
      {
        LoadIdentificationTypesByIsoCode2();
      }

      // True when SSN or RFC_HOMOCLAVE is an enabled type for the venue country; the loop stops at
      // the first enabled one.
      DataRow[] _result = m_identification_types_by_iso_code2.Select(@"IDT_ID IN (" + (int)ACCOUNT_HOLDER_ID_TYPE.SSN + ", " + (int)ACCOUNT_HOLDER_ID_TYPE.RFC_HOMOCLAVE + ") ");
        foreach (DataRow _rw in _result)
        {
        if ((Boolean)_rw["IDT_ENABLED"])
        {
          _show_SSN = true;
          break;
        }
      }
    return _show_SSN;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return _show_SSN;
    }

    private static void LoadIdentificationTypesByIsoCode2()
    {
      try
      {
        if (m_identification_types_by_iso_code2 != null && Tools.GetElapsedTicks(m_tick_read) < 5 * 60 * 1000)
        {
          return;
        }

        DataTable _dt;
        StringBuilder _sql_txt = new StringBuilder();
        _dt = new DataTable();

        _sql_txt.AppendLine("   SELECT   IDT_ID                                         ");
        _sql_txt.AppendLine("          , IDT_NAME                                       ");
        _sql_txt.AppendLine("          , IDT_ENABLED                                    ");
        _sql_txt.AppendLine("          , IDT_DESCRIPTION                                ");
        _sql_txt.AppendLine("          , IDT_REGEX                                      ");
        _sql_txt.AppendLine("          , IDT_AUX_NAME                                   ");
        _sql_txt.AppendLine("          , IDT_ORDER                                      ");
        _sql_txt.AppendLine("     FROM   IDENTIFICATION_TYPES                           ");
        _sql_txt.AppendLine("    WHERE   IDT_COUNTRY_ISO_CODE2 = @pCountry_iso_code     ");
        _sql_txt.AppendLine("   ORDER BY IDT_ENABLED DESC,                              ");
        _sql_txt.AppendLine("            IDT_ORDER   ASC,                               ");
        _sql_txt.AppendLine("            IDT_NAME    ASC                                ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sql_txt.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pCountry_iso_code", SqlDbType.NVarChar).Value = Resource.CountryISOCode2;
            using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
            {
              _da.Fill(_dt);
            }
          }
        }

        m_identification_types_by_iso_code2 =  _dt;

        DataRow[] _dr_result = null;
        //Get default 'OTHER' id
        _dr_result = m_identification_types_by_iso_code2.Select(@"IDT_ORDER >= 100");     // "OTHER" identifications starts at 100
        m_tick_read = Tools.GetTickCount();
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
    } // LoadIdentificationTypesByIsoCode2

    /// <summary>
    /// Builds an Id/Name table of the user's scanned documents, one row per entry from
    /// GetDuplicatedDocsNames, so repeated document types appear with numbered names.
    /// </summary>
    public static DataTable GetIdentificationTypesForUser(List<Entrances.Entities.CustomerScannedDocument> docsUser)
    {
      using (DataTable _dt = new DataTable())
      {
        // Columns are added without a type, so they hold strings and DetailId is stored as text.
        _dt.Columns.Add("Id");
        _dt.Columns.Add("Name");        
                
        List<Entrances.Entities.CustomerScannedDocument> _types_names_duplicated;
        GetDuplicatedDocsNames(docsUser, out _types_names_duplicated);
        foreach (Entrances.Entities.CustomerScannedDocument userDoc in _types_names_duplicated)
        {
          _dt.Rows.Add(userDoc.DetailId, userDoc.DocumentTypeDescription);
        }
        return _dt;
      }      
    }

    /// <summary>
    /// A description used by one document is returned once, as the original instance. For a
    /// description shared by several documents, new copies of all of them are returned, suffixed
    /// (1), (2) and so on in list order. For example, descriptions A, B, A give A(1) and A(2) on
    /// reaching the first A, then B; the second A adds nothing because A was already checked.
    /// </summary>
    private static void GetDuplicatedDocsNames(List<Entrances.Entities.CustomerScannedDocument> docsUser,
                                                         out List<Entrances.Entities.CustomerScannedDocument> duplicatedDocsUserList)
    {
      List<Entrances.Entities.CustomerScannedDocument> _new_list = new List<Entrances.Entities.CustomerScannedDocument>();
      List<String> _types_checked = new List<String>();
      foreach (Entrances.Entities.CustomerScannedDocument _doc in docsUser)
      {
        // The predicate tests _doc's description against _types_checked, so once a description has
        // been checked the search returns nothing for it.
        List<Entrances.Entities.CustomerScannedDocument> _coincidences = docsUser.FindAll(delegate (Entrances.Entities.CustomerScannedDocument d) { return d.DocumentTypeDescription == _doc.DocumentTypeDescription && !_types_checked.Contains(_doc.DocumentTypeDescription); });
        if (_coincidences?.Count > 1)
        {
          Int32 i = 1;
          foreach (Entrances.Entities.CustomerScannedDocument coincidence in _coincidences)
          {
            // Copies are renamed so the caller's documents keep their original descriptions.
            Entrances.Entities.CustomerScannedDocument _newDoc = new Entrances.Entities.CustomerScannedDocument()
            {
              DetailId = coincidence.DetailId,
              DocumentTypeDescription = coincidence.DocumentTypeDescription
            };
            _newDoc.DocumentTypeDescription = string.Format("{0}({1})", _newDoc.DocumentTypeDescription, i);
            _new_list.Add(_newDoc);
            i++;
          }          
        }
        else if (!_types_checked.Contains(_doc.DocumentTypeDescription))
        {
          _new_list.Add(_doc);
        }
        // Recorded after handling so that later documents with this description are skipped.
        _types_checked.Add(_doc.DocumentTypeDescription);
        
      }
      duplicatedDocsUserList = _new_list;
    }

    /// <summary>
    /// Splits the enabled country types into two tables, whose allowed IDs come from the
    /// PaymentOrder general parameters AllowedDocuments1 and AllowedDocuments2.
    /// </summary>
    public static void GetIdentificationTypesPaymentOrders(out DataTable DocTypes1, out DataTable DocTypes2)
    {
      DataRow[] _dr_idts;
      DataTable _dt_idts;
      String _doc_types;

      DocTypes1 = new DataTable();
      DocTypes2 = new DataTable();

      _dt_idts = CloneTable();

      // The parameter is a comma-separated ID list placed verbatim in an IN filter; e.g. '1,3'
      // gives IDT_ID IN (1,3) AND IDT_ENABLED = TRUE.
      _doc_types = GeneralParam.GetString("PaymentOrder", "AllowedDocuments1");

      if (!String.IsNullOrEmpty(_doc_types))
      {
        // Cloned and then cleared to get the cache's columns with no rows, so ImportRow can copy
        // the matches in. An empty parameter leaves the output as a table with no columns.
        DocTypes1 = CloneTable();
        DocTypes1.Clear();

        _dr_idts = _dt_idts.Select("IDT_ID IN (" + _doc_types + ") AND IDT_ENABLED = TRUE");

        foreach (DataRow _dr in _dr_idts)
        {
          DocTypes1.ImportRow(_dr);
        }
      }

      _doc_types = GeneralParam.GetString("PaymentOrder", "AllowedDocuments2");

      if (!String.IsNullOrEmpty(_doc_types))
      {
        DocTypes2 = CloneTable();
        DocTypes2.Clear();

        _dr_idts = _dt_idts.Select("IDT_ID IN (" + _doc_types + ") AND IDT_ENABLED = TRUE");

        foreach (DataRow _dr in _dr_idts)
        {
          DocTypes2.ImportRow(_dr);
        }
      }
    } // GetIdentificationTypesPaymentOrders

    /// <summary>
    /// Maps each enabled type's ID to its row. The rows belong to a fresh copy, so editing them
    /// leaves the cache unchanged. A repeated IDT_ID would make Dictionary.Add throw.
    /// </summary>
    public static Dictionary<Int32, DataRow> GetIdentificationTypesProps()
    {
      DataTable _dt_idts;
      Dictionary<Int32, DataRow> _dict_idTypes;

      _dt_idts = CloneTable();
      _dict_idTypes = new Dictionary<Int32, DataRow>();

      foreach (DataRow _dr_item in _dt_idts.Rows)
      {
        if ((Boolean)_dr_item["IDT_ENABLED"] == true)
        {
          _dict_idTypes.Add((Int32)_dr_item["IDT_ID"], _dr_item);
        }
      }
      return _dict_idTypes;
    }

    /// <summary>
    /// Same as GetIdentificationTypesProps, but maps each enabled ID to its IDT_NAME.
    /// </summary>
    public static Dictionary<Int32, String> GetIdentificationTypes()
    {
      DataTable _dt_idts;
      Dictionary<Int32, String> _dict_idTypes;

      _dt_idts = CloneTable();
      _dict_idTypes = new Dictionary<Int32, String>();

      foreach(DataRow _dr_item in _dt_idts.Rows)
      {
        if ((Boolean)_dr_item["IDT_ENABLED"] == true)
        {
          _dict_idTypes.Add((Int32)_dr_item["IDT_ID"], (String)_dr_item["IDT_NAME"]);
        }
      }
      return _dict_idTypes;
    } // GetIdentificationTypes

    public static Boolean IsIdentificationEnabled(ACCOUNT_HOLDER_ID_TYPE Id)
    {
      Boolean _enabled;

      _enabled = false;
      // Returns false when the cache is empty or the ID is absent, exactly as for a disabled type.
      LoadIdentificationTypes();
      if (m_identification_types == null)
      {
        return false;
      }

      DataRow[] _dt = m_identification_types.Select("IDT_ID = " + (Int32)Id);

      if (_dt != null && _dt.Length != 0)
      {
        _enabled = ((Boolean)_dt[0]["IDT_ENABLED"]);
      }

      return _enabled;
    } // IsIdentificationEnabled

    #endregion


    //------------------------------------------------------------------------------
    // PURPOSE: Returns the identification name corresponding to a Document Id
    //
    public static string DocIdTypeString(Int32 DocId)
    {
      return GetIdentificationName(DocId);
    }

    public static string DocIdTypeString(ACCOUNT_HOLDER_ID_TYPE Value)
    {
      return GetIdentificationName(Value);
    }

    /// <summary>
    /// Turns a comma-separated list of type IDs into their names joined by ', '. Entries that are
    /// not integers are skipped, and IDs outside the venue country's types contribute empty names.
    /// For example, '1,x,3' yields the names of 1 and 3 separated by ', '.
    /// </summary>
    public static String DocIdTypeStringList(String Id3Types)
    {
      String _text;
      Int32 _document_id;
      String[] _id3_to_array;
      Char[] _separator = { ',' };

      _text = String.Empty;

      try
      {
        if (String.IsNullOrEmpty(Id3Types))
        {
          return String.Empty;
        }

        _id3_to_array = Id3Types.Split(_separator, StringSplitOptions.RemoveEmptyEntries);

        foreach (String _id3 in _id3_to_array)
        {
          if (Int32.TryParse(_id3, out _document_id))
          {
            // A separator is added only once _text is non-empty, so if the first name is empty the
            // next name starts the string without one.
            if (!String.IsNullOrEmpty(_text))
            {
              _text = String.Format("{0}, {1}", _text, DocIdTypeString((ACCOUNT_HOLDER_ID_TYPE)Convert.ToInt32(_id3)));
            } // if
            else
            {
              _text = DocIdTypeString((ACCOUNT_HOLDER_ID_TYPE)Convert.ToInt32(_id3));
            } // else
          } // if
        } // foreach()
      } // try
      catch (Exception _ex)
      {
        Log.Error(String.Format(" CardData.DocIdTypeStringList - Retrieving Document Type - '{0}'", _ex.Message));
      } // catch

      return _text;
    }

    public static String DocIdTypeStringList(String Id3Types, Boolean UniqueDocuments)
    {
      String _text;
      List<String> _id3_list;
      String[] _id3_to_array;
      Char[] _separator = { ',' };

      // With UniqueDocuments false, this is the plain overload.
      if (!UniqueDocuments)
      {
        return DocIdTypeStringList(Id3Types);
      }

      _id3_list = new List<String>();
      _text = String.Empty;

      try
      {
        if (String.IsNullOrEmpty(Id3Types))
        {
          return String.Empty;
        }

        _id3_to_array = Id3Types.Split(_separator, StringSplitOptions.RemoveEmptyEntries);

        foreach (String _id3 in _id3_to_array)
        {
          // Duplicates are judged on the raw token text, so ' 3' and '3' count as different.
          // Tokens are not pre-checked, so a non-numeric one makes Convert.ToInt32 throw, and
          // after logging the names gathered so far are returned.
          if (!_id3_list.Contains(_id3))
          {
            _id3_list.Add(_id3);
            if (!String.IsNullOrEmpty(_text))
            {
              _text = String.Format("{0}, {1}", _text, DocIdTypeString((ACCOUNT_HOLDER_ID_TYPE)Convert.ToInt32(_id3)));
            } // if
            else
            {
              _text = DocIdTypeString((ACCOUNT_HOLDER_ID_TYPE)Convert.ToInt32(_id3));
            } // else
          } // if
        } // foreach()
      } // try
      catch (Exception _ex)
      {
        Log.Error(String.Format(" CardData.DocIdTypeStringList - Retrieving Document Type - '{0}'", _ex.Message));
      } // catch

      return _text;
    }

    // PURPOSE: Get the name from the ID.
    //
    //  PARAMS:
    //      - INPUT: 
    //          - ID
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      - Name as string. Empty if the id is not found.
    //
    public static String GetIdentificationName(Int64 p)
    {
      try
      {
        // Narrows the 64-bit value to Int32 before the int lookup.
        return GetIdentificationName((Int32)p);
      }
      catch(Exception _ex)
      {
        throw _ex;
      }
    }
  }
}
