/*
 * Supplies postal-code data from two tables. COUNTRY_ZIP_CODE_SETTINGS holds per-country rules,
 * used to check whether a country uses the default mode and whether a code matches its regex.
 * COUNTRY_ZIP_CODE_LIST fills cascading address choices. GetFilterToAddress turns an Address into
 * a DataView row filter, and GetDataTableToAddress applies it. A FederalEntity call filters the
 * whole list and keeps the filtered rows in m_zip_list_filter, and Delegation, Colony and City
 * calls then narrow those kept rows, so the FederalEntity call has to come first. The settings are
 * reread after 300000 ticks; the list is read once and kept while it has rows.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Text.RegularExpressions;

namespace WELVOLIA.Common
{
  public static class Zip
  {
    /// <summary>
    /// The whole COUNTRY_ZIP_CODE_LIST as loaded; nothing in this class rereads it once it has
    /// rows.
    /// </summary>
    private static DataTable m_zip_list = null;
    /// <summary>
    /// Rows left by the last FederalEntity call of GetDataTableToAddress. The other address levels
    /// filter this table, and m_zip_list_lock guards its reads and its replacement.
    /// </summary>
    private static DataTable m_zip_list_filter = null;
    private static readonly object m_zip_list_lock = new object();
    private static int m_tick_read_list = 0;

    /// <summary>
    /// COUNTRY_ZIP_CODE_SETTINGS rows, reread by LoadZipSetting once they are 300000 or more ticks
    /// old.
    /// </summary>
    private static DataTable m_zip_setting = null;
    private static int m_tick_read_setting = 0;

    /// <summary>
    /// Column names of the loaded list, used to build filters and to pick result columns.
    /// </summary>
    public const string SQL_COUNTRY_ISO2    = "CZL_COUNTRY_ISO2";
    public const string SQL_ZIP_CODE        = "CZL_ZIP_CODE";
    public const string SQL_ID              = "ID";
    public const string SQL_ADDR            = "ADDR";
    public const string SQL_FEDERAL_ENTITY  = "CZL_ADDR_04";
    public const string SQL_DELEGATION      = "CZL_ADDR_03";
    /// <summary>
    /// COLONY is not a stored column; the list query builds it from CZL_ADDR_01 and CZL_ADDR_02
    /// joined by one space.
    /// </summary>
    public const string SQL_COLONY          = "COLONY";
    public const string SQL_CITY            = "CZL_ADDR_05";

    public const string TABLE_NAME      = "ADDRESS";

    /// <summary>
    /// Accepted values of the ParameterFilter argument of GetDataTableToAddress.
    /// </summary>
    public const string CASE_FEDERAL_ENTITY = "FederalEntity";
    public const string CASE_DELEGATION     = "Delegation";
    public const string CASE_COLONY         = "Colony";
    public const string CASE_CITY           = "City";

    /// <summary>
    /// Input for GetFilterToAddress. Each non-empty text field adds one equality condition, and
    /// CountryId 0 means no country condition.
    /// </summary>
    public struct Address
    { 
      public Int32 CountryId;
      public String Zip;
      public String FederalEntity;
      public String Delegation;
      public String Colony;
      public String City;
      public String Street;
      public String ExtNum;
    }

    // PURPOSE: Clone m_zip_setting
    //
    //  PARAMS:
    //      - INPUT:
    //          - 
    //
    //      - OUTPUT:
    //          - 
    //
    // RETURNS:
    //      DataTable: m_zip_setting.
    // 
    internal static DataTable CloneZipSetting()
    {
      LoadZipSetting();

      if (m_zip_setting != null)
      {
        // Returns a copy so callers can change it without affecting the cache. If no read has
        // succeeded, an empty table with no columns is returned instead.
        return m_zip_setting.Copy();
      }

      return new DataTable();
    } // CloneZipSetting

    // PURPOSE: Read COUNTRY_ZIP_CODE_SETTINGS from Database.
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
    private static void LoadZipSetting()
    {
      try
      {
        // Returns early while the cached settings are under 300000 ticks old.
        if (m_zip_setting != null && Misc.GetElapsedTicks(m_tick_read_setting) < 300000)
        {
          return;
        }

        using (DB_TRX _db_trx = new DB_TRX())
        {
          DataTable _table;
          StringBuilder _sb;

          _table = new DataTable();

          _sb = new StringBuilder();
          _sb.AppendLine("   SELECT   CZS_COUNTRY_ISO2          ");
          _sb.AppendLine("          , CZS_MODE                  ");
          _sb.AppendLine("          , CZS_FORMAT                ");
          _sb.AppendLine("          , CZS_REGEX                 ");
          _sb.AppendLine("          , CZS_ADDR_01               ");
          _sb.AppendLine("          , CZS_ADDR_02               ");
          _sb.AppendLine("          , CZS_ADDR_03               ");
          _sb.AppendLine("          , CZS_ADDR_04               ");
          _sb.AppendLine("          , CZS_ADDR_05               ");
          _sb.AppendLine("     FROM   COUNTRY_ZIP_CODE_SETTINGS ");

          using (DB_TRX _trx = new DB_TRX())
          {
            using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _trx.SqlTransaction.Connection, _trx.SqlTransaction))
            {
              using (SqlDataAdapter _sql_da = new SqlDataAdapter(_cmd))
              {
                // Filled into a local table, so a failed read keeps the old settings and tick, and
                // the next call retries.
                _sql_da.Fill(_table);
              }
            }
          }

          m_zip_setting = _table;
          m_tick_read_setting = Misc.GetTickCount();
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
    } // LoadZipSetting

    // PURPOSE: Clone m_zip_list
    //
    //  PARAMS:
    //      - INPUT:
    //          - 
    //
    //      - OUTPUT:
    //          - 
    //
    // RETURNS:
    //      DataTable: m_zip_list.
    // 
    internal static DataTable CloneZipList()
    {
      LoadZipList();

      if (m_zip_list != null)
      {
        return m_zip_list.Copy();
      }

      return new DataTable();
    } // CloneZipList

    // PURPOSE: Read COUNTRY_ZIP_CODE_LIST from Database.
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
    private static void LoadZipList()
    {
      try
      {
        // Unlike the settings, there is no age test: a list with rows is kept, and only a null or
        // empty list is read again.
        if (m_zip_list != null && m_zip_list.Rows.Count > 0)
        {
          return;
        }

        using (DB_TRX _db_trx = new DB_TRX())
        {
          DataTable _table;
          StringBuilder _sb;

          _table = new DataTable();

          _sb = new StringBuilder();
          _sb.AppendLine("   SELECT   CZL_COUNTRY_ISO2                            ");
          _sb.AppendLine("          , CZL_ZIP_CODE                                ");
          _sb.AppendLine("          , CZL_ADDR_01 + ' ' + CZL_ADDR_02 AS COLONY   ");
          _sb.AppendLine("          , CZL_ADDR_03                                 ");
          _sb.AppendLine("          , CZL_ADDR_04                                 ");
          _sb.AppendLine("          , CZL_ADDR_05                                 ");
          _sb.AppendLine("     FROM   COUNTRY_ZIP_CODE_LIST                       ");

          using (DB_TRX _trx = new DB_TRX())
          {
            using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _trx.SqlTransaction.Connection, _trx.SqlTransaction))
            {
              using (SqlDataAdapter _sql_da = new SqlDataAdapter(_cmd))
              {
                _sql_da.Fill(_table);
              }
            }
          }

          m_zip_list = _table;
          m_tick_read_list = Misc.GetTickCount();
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
    } // LoadZipList

    // PURPOSE: Determina if the given country the default CZS_MODE.
    //
    //  PARAMS:
    //      - INPUT:
    //          - CountryId: int
    //
    //      - OUTPUT:
    //          - 
    //
    // RETURNS:
    //      Bool: True if CZS_MODE is the default for the given country, otherwise False.
    // 
    public static bool ValidationCountryDefault(int CountryId)
    {
      DataRow[] _rows;
      string _country_iso2;
      string _country_iso3;
      string _country_name;
      int _zip_selector;

      _zip_selector = (int)ZIP_CODE_SELECTOR_TYPE.DEFAULT;

      // Resolves the id to its ISO2 code, which is the key of COUNTRY_ZIP_CODE_SETTINGS.
      Countries.GetCountryInfo(CountryId, out _country_name, out _country_iso3, out _country_iso2);

      LoadZipSetting();

      if (m_zip_setting == null)
      {
        return false;
      }

      try
      {
        // Returns true when any settings row exists for that ISO2 code with CZS_MODE equal to
        // ZIP_CODE_SELECTOR_TYPE.DEFAULT. A Select error is logged and gives false.
        _rows = m_zip_setting.Select("CZS_COUNTRY_ISO2 = '" + _country_iso2 + "' AND " + "CZS_MODE = " + _zip_selector);
        if (_rows != null && _rows.Length > 0)
        {
          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // ValidationCountryDefault

    // PURPOSE: Validate if the Zip format is correct.
    //
    //  PARAMS:
    //      - INPUT:
    //          - CountryId: Int
    //          - Zip: String
    //
    //      - OUTPUT:
    //          - 
    //
    // RETURNS:
    //      Bool: True if the Zip format is correct, otherwise False.
    // 
    public static bool ValidationZip(int CountryId, String Zip)
    {
      string _zip_regex;
      DataRow[] _rows;
      string _country_iso2;
      string _country_iso3;
      string _country_name;
      int _zip_selector;

      _zip_selector = (int)ZIP_CODE_SELECTOR_TYPE.DEFAULT;

      Countries.GetCountryInfo(CountryId, out _country_name, out _country_iso3, out _country_iso2);

      LoadZipSetting();

      if (m_zip_setting == null)
      {
        return false;
      }

      try
      {
        _rows = m_zip_setting.Select("CZS_COUNTRY_ISO2 = '" + _country_iso2 + "' AND " + "CZS_MODE = " + _zip_selector);
        if (_rows != null && _rows.Length > 0)
        {
          // Only the first default-mode row's regex is used; a NULL regex fails the cast, is
          // logged, and gives false.
          _zip_regex = (String)_rows[0]["CZS_REGEX"];
          // IsMatch succeeds on a match anywhere in Zip, so the stored pattern needs ^ and $ to
          // reject longer text. A null Zip throws and also ends in false.
          if (System.Text.RegularExpressions.Regex.IsMatch(Zip, _zip_regex))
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
    } // ValidationZip

    // PURPOSE: Get filter for Address based on org.
    //
    //  PARAMS:
    //      - INPUT:
    //          - Address : Address
    //          - ForceZipFilter: 
    //      - OUTPUT:
    //          - 
    //
    // RETURNS:
    //      String: the filter that was set.
    // 
    public static String GetFilterToAddress(Address Address, bool ForceZipFilter)
    {
      string _country_iso2;
      string _country_iso3;
      string _country_name;

      Countries.GetCountryInfo(Address.CountryId, out _country_name, out _country_iso3, out _country_iso2);

      // FilterCountryIso
      String _filter;
      _filter = null;
      // CountryId 0 leaves out the country condition, so the filter spans all countries.
      if (Address.CountryId != 0)
      {
        _filter = SQL_COUNTRY_ISO2 + " = '" + _country_iso2 + "'";
      }

      // ForceZipFilter adds the zip condition even for an empty or null Zip. That gives
      // CZL_ZIP_CODE = '', which matches only rows with an empty code.
      if (!String.IsNullOrEmpty(Address.Zip) | ForceZipFilter)
      {
        // Conditions are joined with AND in a fixed order, so ISO2 'AA' and zip '12345' give
        // CZL_COUNTRY_ISO2 = 'AA' AND CZL_ZIP_CODE = '12345'.
        _filter += (String.IsNullOrEmpty(_filter) ? "" : " AND ")
                  + SQL_ZIP_CODE + " = '" + Address.Zip + "'";
      }

      if (!String.IsNullOrEmpty(Address.FederalEntity))
      {
        _filter += (String.IsNullOrEmpty(_filter) ? "" : " AND ")
                  + SQL_FEDERAL_ENTITY + " = '" + Address.FederalEntity + "'";
      }

      if (!String.IsNullOrEmpty(Address.Delegation))
      {
        _filter += (String.IsNullOrEmpty(_filter) ? "" : " AND ")
                  + SQL_DELEGATION + " = '" + Address.Delegation + "'";
      }

      if (!String.IsNullOrEmpty(Address.Colony))
      {
        _filter += (String.IsNullOrEmpty(_filter) ? "" : " AND ")
                  + SQL_COLONY + " = '" + Address.Colony + "'";
      }

      if (!String.IsNullOrEmpty(Address.City))
      {
        _filter += (String.IsNullOrEmpty(_filter) ? "" : " AND ")
                  + SQL_CITY + " = '" + Address.City + "'";
      }

      // Null when no condition was added; a DataView treats a null RowFilter as no filter.
      return _filter;
    } // GetFilterToAddress

    // PURPOSE: Get datatable Address with given filter.
    //
    //  PARAMS:
    //      - INPUT:
    //          - ParameterFilter
    //          - Filter
    //
    //      - OUTPUT:
    //          - 
    //
    // RETURNS:
    //      DataTable: dtAddreess
    // 
    public static DataTable GetDataTableToAddress(String ParameterFilter, String Filter)
    {
      DataTable _dataTableReturn;
      DataView _dataView;

      LoadZipList();

      _dataTableReturn = new DataTable();

      // A failed list read leaves m_zip_list null, and an empty table is returned.
      if (m_zip_list == null)
      {
        return _dataTableReturn;
      }

      // The lock stops one caller from replacing m_zip_list_filter while another builds a view
      // over it.
      lock (m_zip_list_lock)
      {
      try
      {
        // Only the FederalEntity level starts from the whole list; the other levels read the rows
        // kept by the last FederalEntity call.
        if (ParameterFilter == CASE_FEDERAL_ENTITY)
        {
          _dataView = new DataView(m_zip_list);
        }
        else
        {
          _dataView = new DataView(m_zip_list_filter);
        }

        // The RowFilter is set on a view used only by this call.
        _dataView.RowFilter = Filter;

        switch (ParameterFilter)
        {
          case CASE_FEDERAL_ENTITY:
            // Returns the distinct CZL_ADDR_04 values of the filtered rows in a table named
            // ADDRESS, while the full filtered rows are kept for the next levels.
            _dataTableReturn = _dataView.ToTable(TABLE_NAME, true, SQL_FEDERAL_ENTITY);
            m_zip_list_filter = _dataView.ToTable();
            break;

          case CASE_DELEGATION:
            _dataTableReturn = _dataView.ToTable(TABLE_NAME, true, SQL_DELEGATION);
            break;

          case CASE_COLONY:
            _dataTableReturn = _dataView.ToTable(TABLE_NAME, true, SQL_COLONY);
            break;

          case CASE_CITY:
            _dataTableReturn = _dataView.ToTable(TABLE_NAME, true, SQL_CITY);
            break;

          default:
            // Any other ParameterFilter returns every column of the filtered rows, and the first
            // column, CZL_COUNTRY_ISO2, is then renamed ADDR.
            _dataTableReturn = _dataView.ToTable();
            break;
        }

        DataColumn _column = new DataColumn();
        _column.DataType = System.Type.GetType("System.Int32");
        _column.ColumnName = SQL_ID;
        _dataTableReturn.Columns.Add(_column);
        // Renaming column 0 gives every level the same ADDR/ID shape, whatever the source column.
        _dataTableReturn.Columns[0].ColumnName = SQL_ADDR;

        // IDs are row positions: distinct values A and B give rows (A, 0) and (B, 1).
        for (Int32 _i = 0; _i < _dataTableReturn.Rows.Count; _i++)
        {
          _dataTableReturn.Rows[_i][SQL_ID] = _i;
        }
      }
      catch (Exception _ex)
      {
        // Errors are logged, and the returned table is whatever was built before the failure,
        // possibly the empty one from above.
        Log.Exception(_ex);
      }
      }

      return _dataTableReturn;
    } // GetDataTableToAddress
  }
}
