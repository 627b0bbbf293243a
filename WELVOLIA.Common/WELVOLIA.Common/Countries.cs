// Countries: the countries of the current language (COUNTRIES: CO_COUNTRY_ID, CO_NAME, CO_ADJECTIVE,
// CO_ISO2), read once and kept; the holder data lists them and looks a country up by id or by its
// ISO2 code. GetCountryInfo gives name, adjective (nationality) and ISO2 in that order, as the older
// CardData.CountriesString and NationalitiesString read them.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public static class Countries
  {
    private static readonly Object m_lock = new Object();
    private static DataTable m_countries;

    // The countries table, read from the database the first time.
    private static DataTable Table()
    {
      DataTable _table;
      StringBuilder _sb;

      lock (m_lock)
      {
        if (m_countries != null)
        {
          return m_countries;
        }

        _table = new DataTable("COUNTRIES");
        _sb = new StringBuilder();
        _sb.AppendLine("SELECT   CO_COUNTRY_ID                    ");
        _sb.AppendLine("       , CO_NAME                          ");
        _sb.AppendLine("       , CO_ADJECTIVE                     ");
        _sb.AppendLine("       , CO_ISO2                          ");
        _sb.AppendLine("  FROM   COUNTRIES                        ");
        _sb.AppendLine(" WHERE   CO_LANGUAGE_ID = @pLanguageId    ");
        _sb.AppendLine(" ORDER BY CO_NAME                         ");

        try
        {
          using (DB_TRX _db_trx = new DB_TRX())
          {
            using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
            {
              _cmd.Parameters.Add("@pLanguageId", SqlDbType.Int).Value = Resource.LanguageId;
              using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
              {
                _da.Fill(_table);
              }
            }
          }
          m_countries = _table;
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);

          return _table;
        }

        return m_countries;
      }
    } // Table

    // Callers (CardData.GetNationalitiesList) rename CO_NAME to CO_ADJECTIVE on the copy, so it has no CO_ADJECTIVE.
    public static DataTable CloneTable()
    {
      DataTable _copy;

      _copy = Table().Copy();
      if (_copy.Columns.Contains("CO_ADJECTIVE"))
      {
        _copy.Columns.Remove("CO_ADJECTIVE");
      }

      return _copy;
    } // CloneTable

    public static Boolean GetCountryInfo(Int32 CountryId, out String Name, out String Adjective, out String Iso2)
    {
      DataRow[] _rows;

      Name = String.Empty;
      Adjective = String.Empty;
      Iso2 = String.Empty;
      _rows = Table().Select("CO_COUNTRY_ID = " + CountryId);
      if (_rows.Length == 0)
      {
        return false;
      }
      Name = _rows[0].IsNull("CO_NAME") ? String.Empty : (String)_rows[0]["CO_NAME"];
      Adjective = _rows[0].IsNull("CO_ADJECTIVE") ? String.Empty : (String)_rows[0]["CO_ADJECTIVE"];
      Iso2 = _rows[0].IsNull("CO_ISO2") ? String.Empty : (String)_rows[0]["CO_ISO2"];

      return true;
    } // GetCountryInfo

    public static Boolean ISO2ToCountryId(String Iso2, out Int32 CountryId)
    {
      CountryId = -1;
      if (String.IsNullOrEmpty(Iso2))
      {
        return false;
      }
      foreach (DataRow _row in Table().Rows)
      {
        if (!_row.IsNull("CO_ISO2") && String.Equals((String)_row["CO_ISO2"], Iso2.Trim(), StringComparison.OrdinalIgnoreCase))
        {
          CountryId = Convert.ToInt32(_row["CO_COUNTRY_ID"]);

          return true;
        }
      }

      return false;
    } // ISO2ToCountryId

    // The ISO2 code of an ISO3 country code (USA -> US), from the framework's region list; empty
    // when the code is unknown. (Handpays and the blacklist delegates call it.)
    public static String ISO3toISO2(String Iso3)
    {
      if (String.IsNullOrEmpty(Iso3))
      {
        return String.Empty;
      }

      foreach (System.Globalization.CultureInfo _culture in System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.SpecificCultures))
      {
        System.Globalization.RegionInfo _region;

        try
        {
          _region = new System.Globalization.RegionInfo(_culture.Name);
        }
        catch (ArgumentException)
        {
          continue;
        }

        if (String.Equals(_region.ThreeLetterISORegionName, Iso3.Trim(), StringComparison.OrdinalIgnoreCase))
        {
          return _region.TwoLetterISORegionName;
        }
      }

      return String.Empty;
    } // ISO3toISO2
  } // Countries
}
