//------------------------------------------------------------------------------
// 
//   MODULE NAME: Zip.cs
// 
//   DESCRIPTION: Management of zip codes for validation, filters, etc..
// 
//------------------------------------------------------------------------------
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Text.RegularExpressions;
using Bralavia.Utilities;
using Bralavia.Logger;
using WELVOLIA.Common;
using Bralavia.Database;
using Bralavia.Accounts.Application.BusinessLayer.Countries;
using Bralavia.Accounts.Application.BusinessLayer.Countries.Dtos;
using Bralavia.Accounts.Application.Controllers;
using Bralavia.Accounts.Application.Controllers.Interfaces;
using System.Linq;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Caches zip code settings and the zip code list read from the database, and validates zip codes
  /// against a country's regex or a stored procedure. Also builds filters for choosing an address
  /// level by level: federal entity first, then delegation, colony or city.
  /// </summary>
  public static class Zip
  {
    #region Constants Variables
    
    /// <summary>
    /// Column names as returned by the LoadZipList query; COLONY is the alias that joins
    /// CZL_ADDR_01 and CZL_ADDR_02 with a space. SQL_ID and SQL_ADDR name the two columns
    /// GetDataTableToAddress adds or renames, and TABLE_NAME names its result.
    /// </summary>
    public const string SQL_COUNTRY_ISO2 = "CZL_COUNTRY_ISO2";
    public const string SQL_ZIP_CODE = "CZL_ZIP_CODE";
    public const string SQL_ID = "ID";
    public const string SQL_ADDR = "ADDR";
    public const string SQL_FEDERAL_ENTITY = "CZL_ADDR_04";
    public const string SQL_DELEGATION = "CZL_ADDR_03";
    public const string SQL_COLONY = "COLONY";
    public const string SQL_CITY = "CZL_ADDR_05";
    public const string TABLE_NAME = "ADDRESS";

    /// <summary>
    /// Accepted values of ParameterFilter in GetDataTableToAddress.
    /// </summary>
    public const string CASE_FEDERAL_ENTITY = "FederalEntity";
    public const string CASE_DELEGATION = "Delegation";
    public const string CASE_COLONY = "Colony";
    public const string CASE_CITY = "City";

    #endregion

    #region Struct

    /// <summary>
    /// Input to GetFilterToAddress: each nonempty field adds one condition, and CountryId 0 adds
    /// none. Street and ExtNum are not read there.
    /// </summary>
    public struct Address
    {
      public int CountryId;
      public string Zip;
      public string FederalEntity;
      public string Delegation;
      public string Colony;
      public string City;
      public string Street;
      public string ExtNum;
    }

    #endregion

    #region Members

    /// <summary>
    /// Both tables are shared by every caller. Filters run one at a time under m_zip_list_lock; a
    /// reload replaces m_zip_list with a new table and can run beside a filter.
    /// </summary>
    private static DataTable m_zip_list = null;
    /// <summary>
    /// Result of the last CASE_FEDERAL_ENTITY call, shared by all callers. The other cases filter
    /// this table, so a federal entity step must come first, and any caller's later one replaces
    /// it.
    /// </summary>
    private static DataTable m_zip_list_filter = null;
    private static readonly object m_zip_list_lock = new object();
    private static int m_tick_read_list = 0;

    //    CZS_COUNTRY_ISO2 CZS_MODE CZS_FORMAT      CZS_REGEX                    
    //    ---------------- -------- ---------------- -------- ---------------     
    //    MX               1        #-#####-#-#      ^\d\d\d\d\d$                 
    //    US               1        -                ^\d\d\d\d\d(-\d\d\d\d)?$     
    private static DataTable m_zip_setting = null;
    /// <summary>
    /// Tick of the last successful settings load; LoadZipSetting rereads the table once 300000 ms
    /// (five minutes) have passed.
    /// </summary>
    private static int m_tick_read_setting = 0;
    #endregion

    /// <summary>
    /// Each read builds a new controller with the shared logger.
    /// </summary>
    private static Bralavia.Accounts.Application.Controllers.Interfaces.ICountriesController _countriesController
    {
      get
      {
        return new CountriesController(Log.GetLogger());
      }
    }


    #region Internal Functions

    /// <summary>
    /// Returns a copy so callers can change it without touching the cache. If the settings could
    /// not be loaded, it returns an empty table with no columns.
    /// </summary>
    internal static DataTable CloneZipSetting()
    {
      LoadZipSetting();

      if (m_zip_setting != null)
      {
        return m_zip_setting.Copy();
      }

      return new DataTable();
    } // CloneZipSetting

    private static void LoadZipSetting()
    {
      StringBuilder _str_bld;
      DataTable _data_table;

      try
      {
        // Example: settings loaded 200000 ms ago return at once, while 300000 ms or more queries
        // again. A failed reload keeps the old table and leaves the tick unchanged, so the next
        // call retries.
        if (m_zip_setting != null && Tools.GetElapsedTicks(m_tick_read_setting) < 300000)
        {
          return;
        }

        using (DB_TRX _db_trx = new DB_TRX())
        {
          _data_table = new DataTable();

          _str_bld = new StringBuilder();
          _str_bld.AppendLine("   SELECT   CZS_COUNTRY_ISO2          ");
          _str_bld.AppendLine("          , CZS_MODE                  ");
          _str_bld.AppendLine("          , CZS_FORMAT                ");
          _str_bld.AppendLine("          , CZS_REGEX                 ");
          _str_bld.AppendLine("          , CZS_ADDR_01               ");
          _str_bld.AppendLine("          , CZS_ADDR_02               ");
          _str_bld.AppendLine("          , CZS_ADDR_03               ");
          _str_bld.AppendLine("          , CZS_ADDR_04               ");
          _str_bld.AppendLine("          , CZS_ADDR_05               ");
          _str_bld.AppendLine("     FROM   COUNTRY_ZIP_CODE_SETTINGS ");
          using (DB_TRX _trx = new DB_TRX())
          {
            using (SqlCommand _sql_command = new SqlCommand(_str_bld.ToString(), _trx.SqlTransaction.Connection, _trx.SqlTransaction))
            {
              using (SqlDataAdapter _sql_adapter = new SqlDataAdapter(_sql_command))
              {
                _sql_adapter.Fill(_data_table);
              }
            }
          }

          // The new table is assigned only after Fill completes, so readers see either the old
          // table or the full new one.
          m_zip_setting = _data_table;
          m_tick_read_setting = Tools.GetTickCount();
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
    } // LoadZipSetting

    /// <summary>
    /// Works like CloneZipSetting, but for the zip code list.
    /// </summary>
    internal static DataTable CloneZipList()
    {
      LoadZipList();

      if (m_zip_list != null)
      {
        return m_zip_list.Copy();
      }

      return new DataTable();
    } // CloneZipList

    private static void LoadZipList()
    {
      StringBuilder _str_bld;
      DataTable _data_table;

      try
      {
        // Unlike the settings, the list is loaded once and kept for the life of the process; only
        // a null or empty list makes the next call query again.
        if (m_zip_list != null && m_zip_list.Rows.Count > 0)
        {
          return;
        }

        using (DB_TRX _db_trx = new DB_TRX())
        {
          _data_table = new DataTable();

          _str_bld = new StringBuilder();
          _str_bld.AppendLine("   SELECT   CZL_COUNTRY_ISO2                            ");
          _str_bld.AppendLine("          , CZL_ZIP_CODE                                ");
          _str_bld.AppendLine("          , CZL_ADDR_01 + ' ' + CZL_ADDR_02 AS COLONY   ");
          _str_bld.AppendLine("          , CZL_ADDR_03                                 ");
          _str_bld.AppendLine("          , CZL_ADDR_04                                 ");
          _str_bld.AppendLine("          , CZL_ADDR_05                                 ");
          _str_bld.AppendLine("     FROM   COUNTRY_ZIP_CODE_LIST                       ");
          using (DB_TRX _trx = new DB_TRX())
          {
            using (SqlCommand _sql_command = new SqlCommand(_str_bld.ToString(), _trx.SqlTransaction.Connection, _trx.SqlTransaction))
            {
              using (SqlDataAdapter _sql_adapter = new SqlDataAdapter(_sql_command))
              {
                _sql_adapter.Fill(_data_table);
              }
            }
          }

          m_zip_list = _data_table;
          m_tick_read_list = Tools.GetTickCount();
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
    } // LoadZipList

    /// <summary>
    /// Returns true when the country's ISO2 code has a settings row in ZIP_ACTIVATE mode. The
    /// country lookup runs outside the try block, so its exception reaches the caller.
    /// </summary>
    public static bool ValidationCountryDefault(int CountryId)
    {
      String _country_name;
      String _abv;
      String _iso2;

      var country = GetCountryInfoDto(CountryId);
      _country_name = country.Name;
      _abv = country.Adjective;
      _iso2 = country.Iso2;

      LoadZipSetting();

      // Null only when no settings load has ever succeeded.
      if (m_zip_setting == null)
      {
        return false;
      }

      try
      {
        if (m_zip_setting.Select("CZS_COUNTRY_ISO2 = '" + _iso2 + "' AND CZS_MODE = " + (int)ENUM_COUNTRY_ZIP_CODE_MODE.ZIP_ACTIVATE).Length > 0)
        {
          return true;
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    } // ValidationCountryDefault

    /// <summary>
    /// Asks SP_ZipCode_check_against_DB whether the code exists for the country. Any failure,
    /// including a scalar that is not a boolean, is logged and gives false.
    /// </summary>
    public static bool CheckZipAgainstDB(string iso2, string zip)
    {
      bool _result = false;

      try
      {
        using (DB_TRX _trx = new DB_TRX())
        {
          using (SqlCommand _sql_command = new SqlCommand("SP_ZipCode_check_against_DB", _trx.SqlTransaction.Connection, _trx.SqlTransaction))
          {
            _sql_command.CommandType = CommandType.StoredProcedure;

            _sql_command.Parameters.Add("@country_iso2", SqlDbType.VarChar, 2).Value = iso2;
            _sql_command.Parameters.Add("@PostalCode", SqlDbType.VarChar, 200).Value = zip;

            _result = (bool)_sql_command.ExecuteScalar();
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error("Error: " + _ex.ToString());
      }

      return _result;
    }

    /// <summary>
    /// Uses the stored procedure only when againstDB is true and the ValidateZip/againstDB general
    /// parameter reads as an empty string; otherwise it uses the regex of the country's active
    /// settings row. A country without such a row gives false.
    /// </summary>
    public static bool ValidationZip(int CountryId, string Zip, bool againstDB = false)
    {
      String _country_name;
      String _abv;
      String _iso2;
      String _regex;

      if (Zip == null)
      {
        return false;
      }

      var country = GetCountryInfoDto(CountryId);
      _country_name = country.Name;
      _abv = country.Adjective;
      _iso2 = country.Iso2;

      try
      {
        if (againstDB && GeneralParam.GetString("ValidateZip", "againstDB") == "")
        {
          return CheckZipAgainstDB(_iso2, Zip);
        }
        else
        {
          LoadZipSetting();

          DataRow[] _data_row;
          // If the settings were never loaded, m_zip_setting is null here, and the resulting
          // exception is caught below, giving false.
          _data_row = m_zip_setting.Select("CZS_COUNTRY_ISO2 = '" + _iso2 + "' AND CZS_MODE = " + (int)ENUM_COUNTRY_ZIP_CODE_MODE.ZIP_ACTIVATE);

          if (_data_row != null && _data_row.Length > 0)
          {
            // Only the first matching row counts. With the US pattern ^\d\d\d\d\d(-\d\d\d\d)?$,
            // "12345" and "12345-6789" pass and "1234" fails.
            _regex = (String)_data_row[0]["CZS_REGEX"];
            if (Regex.IsMatch(Zip, _regex))
            {
              return true;
            }
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    } // ValidationZip

    /// <summary>
    /// Builds a DataView RowFilter expression that joins the conditions with AND, and returns null
    /// when no field adds a condition. The country lookup runs even when CountryId is 0 and throws
    /// if it fails.
    /// </summary>
    public static String GetFilterToAddress(Address Address, Boolean ForceZipFilter)
    {
      String _filter;
      String _abv;
      String _iso2;

      var country = GetCountryInfoDto(Address.CountryId);
      _abv = country.Adjective;
      _iso2 = country.Iso2;

      _filter = null;

      if (Address.CountryId != 0)
      {
        _filter = "CZL_COUNTRY_ISO2 = '" + _iso2 + "'";
      }

      // ForceZipFilter adds the zip condition even for an empty or null Zip, giving CZL_ZIP_CODE =
      // '' so that only rows with an empty zip match. Example: CountryId 0, Zip "06600" and Colony
      // "Centro" give CZL_ZIP_CODE = '06600' AND COLONY = 'Centro'.
      if (!String.IsNullOrEmpty(Address.Zip) | ForceZipFilter)
      {
        _filter += (String.IsNullOrEmpty(_filter) ? "" : " AND ") + "CZL_ZIP_CODE = '" + Address.Zip + "'";
      }

      if (!String.IsNullOrEmpty(Address.FederalEntity))
      {
        _filter += (String.IsNullOrEmpty(_filter) ? "" : " AND ") + "CZL_ADDR_04 = '" + Address.FederalEntity + "'";
      }

      if (!String.IsNullOrEmpty(Address.Delegation))
      {
        _filter += (String.IsNullOrEmpty(_filter) ? "" : " AND ") + "CZL_ADDR_03 = '" + Address.Delegation + "'";
      }

      if (!String.IsNullOrEmpty(Address.Colony))
      {
        _filter += (String.IsNullOrEmpty(_filter) ? "" : " AND ") + "COLONY = '" + Address.Colony + "'";
      }

      if (!String.IsNullOrEmpty(Address.City))
      {
        _filter += (String.IsNullOrEmpty(_filter) ? "" : " AND ") + "CZL_ADDR_05 = '" + Address.City + "'";
      }

      return _filter;
    } // GetFilterToAddress

    /// <summary>
    /// Returns the distinct values of one address level, renamed ADDR, plus an ID column numbered
    /// from 0. Example: a filter matching three federal entities gives rows with ID 0, 1 and 2. The
    /// default case returns every column of every matching row, with the first column, the country
    /// code, renamed ADDR.
    /// </summary>
    public static DataTable GetDataTableToAddress(String ParameterFilter, String Filter)
    {
      DataTable         _dataTable_item;
      DataColumn        _dataColumn;

      LoadZipList();

      _dataTable_item = new DataTable();

      // The list could not be loaded, so the result is an empty table with no columns.
      if (m_zip_list == null)
      {
        return _dataTable_item;
      }

      lock (m_zip_list_lock)
      {
      try
      {
        DataView _dataView = null;
        switch (ParameterFilter)
        {
          case CASE_FEDERAL_ENTITY:
            // The RowFilter is set on a view used only by this call.
            _dataView = new DataView(m_zip_list);
            _dataView.RowFilter = Filter;

            _dataTable_item = _dataView.ToTable(TABLE_NAME, true, SQL_FEDERAL_ENTITY);
            // Saves the full matching rows, with all columns and not made distinct, for the later
            // steps to narrow.
            m_zip_list_filter = _dataView.ToTable();
            break;
          case CASE_DELEGATION:
            _dataView = new DataView(m_zip_list_filter);
            _dataView.RowFilter = Filter;
            _dataTable_item = _dataView.ToTable(TABLE_NAME, true, SQL_DELEGATION);
            break;

          case CASE_COLONY:
            _dataView = new DataView(m_zip_list_filter);
            _dataView.RowFilter = Filter;
            _dataTable_item = _dataView.ToTable(TABLE_NAME, true, SQL_COLONY);
            break;

          case CASE_CITY:
            _dataView = new DataView(m_zip_list_filter);
            _dataView.RowFilter = Filter;
            _dataTable_item = _dataView.ToTable(TABLE_NAME, true, SQL_CITY);
            break;

          default:
            _dataView = new DataView(m_zip_list_filter);
            _dataView.RowFilter = Filter;
            _dataTable_item = _dataView.ToTable();
            break;
        }

        _dataColumn = new DataColumn();
        _dataColumn.DataType = System.Type.GetType("System.Int32");
        _dataColumn.ColumnName = SQL_ID;

        _dataTable_item.Columns.Add(_dataColumn);
        // The distinct column is the only one before ID, which was added last, so renaming index 0
        // renames that column.
        _dataTable_item.Columns[0].ColumnName = SQL_ADDR;

        for (int _item = 0; _item < _dataTable_item.Rows.Count; _item++) 
        {
          _dataTable_item.Rows[_item][SQL_ID] = _item;
        }
      }
      catch (Exception ex)
      {
        // A bad filter expression, for example, ends here. Whatever _dataTable_item holds at that
        // point is returned, which may be the empty initial table.
        Log.Exception(ex);
      }
      }

      return _dataTable_item;
    } // GetDataTableToAddress
    #endregion

    #region Private Methods

    //------------------------------------------------------------------------------
    // PURPOSE: Get CountryInfoDto by CountryId
    //
    //  PARAMS:
    //     - INPUT:
    //          - CountryId
    //     - OUTPUT:
    //          - None
    //
    // RETURNS:
    //   - The Country Info Dto
    //
    private static CountryInfoDto GetCountryInfoDto(int countryId)
    {
      // Builds a new controller on every call, through _countriesController, and asks it for
      // cached country data.
      var response = _countriesController.CountriesBusinessLogic.GetCountryInfoCache(countryId);

      if (!response.Success)
      {
        // Thrown to the caller; none of the methods here catch it around their country lookup.
        throw new InvalidOperationException("Zip --> GetCountryInfoDto() --> GetCountryInfoCache() operation was not successful.");
      }

      return response.DataOut;
    }

    #endregion
  }
}
