/*
 * Reads the multi-site currency settings from general parameters and loads site currency data from
 * the database. The flag and string getters return false or an empty string when the parameter
 * default applies. GetAllFilteredSitesCurrencies joins site currencies to exchange rates over a
 * date window; its short overload opens a DB_TRX and passes that transaction to the long one. Both
 * loaders log any exception and return false. The out table is created before the query runs, so
 * callers receive a DataTable even on failure.
 */
namespace WELVOLIA.Common
{
  using System;
  using System.Data;
  using System.Text;
  using System.Data.SqlClient;
  using Bralavia.Logger;
  using Bralavia.Database;
  public class CurrencyMultisite
  {
      public static Boolean IsEnabledMultiCurrency()
      {
          return GeneralParam.GetBoolean("MultiSite.Multicurrency", "Enabled", false);
      } // IsEnabledMultiCurrency

      public static Boolean IsCenterAndMultiCurrency()
      {
          // The && short-circuits, so the multicurrency flag is read only when this site is the
          // center.
          return GeneralParam.GetBoolean("MultiSite", "IsCenter", false) && CurrencyMultisite.IsEnabledMultiCurrency();

      } // IsCenterAndMultiCurrency

      public static String GetMainCurrency()
      {
          return GeneralParam.GetString("MultiSite.Multicurrency", "MainCurrency", String.Empty);
      } // GetMainCurrency

      public static Boolean GetDisplayMode()
      {
          return GeneralParam.GetBoolean("MultiSite.Multicurrency", "DisplayMode", false);
      } // GetDisplayMode

      public static Boolean GetAllFilteredSitesCurrencies(DateTime DateFrom, DateTime DateTo, out DataTable DtSitesCurrencies)
      {
          using (DB_TRX _db_trx = new DB_TRX())
          {
            return GetAllFilteredSitesCurrencies(DateFrom, DateTo, out DtSitesCurrencies, _db_trx.SqlTransaction);
          }
      }

      public static Boolean GetAllFilteredSitesCurrencies(DateTime DateFrom, DateTime DateTo, out DataTable DtSitesCurrencies, SqlTransaction Trx)
      {
        DtSitesCurrencies = new DataTable();
        try
        {
          StringBuilder _sb = new StringBuilder();
          _sb.AppendLine("   SELECT   ER_CHANGE ");
          _sb.AppendLine("           ,ER_ISO_CODE ");
          _sb.AppendLine("           ,ER_WORKING_DAY ");
          _sb.AppendLine("     FROM   SITE_CURRENCIES ");
          // A currency with no exchange-rate row gets a null ER_WORKING_DAY, which fails either
          // WHERE filter below, so it drops out of the result.
          _sb.AppendLine("LEFT JOIN   EXCHANGE_RATES  ");
          _sb.AppendLine("       ON   SC_ISO_CODE = ER_ISO_CODE");
          // On the same calendar day the match is exact against midnight of DateFrom. Otherwise
          // the range is half-open, [DateFrom, DateTo), and keeps the times, so DateFrom at 10:00
          // on day 1 excludes a row stamped at midnight on day 1.
          if(DateFrom.Date.Equals(DateTo.Date))
          {
            _sb.AppendLine("  WHERE   ER_WORKING_DAY = @pDateFrom ");
          }
          else
          {
            _sb.AppendLine("  WHERE   ER_WORKING_DAY >= @pDateFrom ");
            _sb.AppendLine("    AND   ER_WORKING_DAY < @pDateTo ");
          }
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
          {
            // This test must match the one that built the WHERE clause, or the SQL would reference
            // a parameter that was never added.
            if (DateFrom.Date.Equals(DateTo.Date))
            {
              _sql_cmd.Parameters.Add("@pDateFrom", SqlDbType.DateTime).Value = DateFrom.Date;
            }
            else
            {
              _sql_cmd.Parameters.Add("@pDateFrom", SqlDbType.DateTime).Value = DateFrom;
              _sql_cmd.Parameters.Add("@pDateTo", SqlDbType.DateTime).Value = DateTo;
            }

            using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
            {
              DtSitesCurrencies.Load(_sql_reader);
              // True is returned even when no rows match, so an empty table means no rates in the
              // range, not a failure.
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


      public static bool GetSiteCurrencies(out DataTable DtSiteCurrency)
      {
        DtSiteCurrency = new DataTable();

        try
        {
          StringBuilder _sb = new StringBuilder();

          // Lists each distinct ISO code and site pair with SC_TYPE 1, plus a constant 0 third
          // column, ordered by site. Unlike the range query, it always opens its own DB_TRX.
          _sb.AppendLine("   SELECT DISTINCT    SC_ISO_CODE ");
          _sb.AppendLine("                     ,SC_SITE_ID ");
          _sb.AppendLine("                     ,0 ");
          _sb.AppendLine("              FROM    SITE_CURRENCIES ");
          _sb.AppendLine("             WHERE    SC_TYPE = 1");
          _sb.AppendLine("          ORDER BY    SC_SITE_ID ");

          using (DB_TRX _db_trx = new DB_TRX())
          {
            using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
            {
              using (SqlDataAdapter _sql_adapter = new SqlDataAdapter(_sql_cmd))
              {
                _sql_adapter.Fill(DtSiteCurrency);

                return true;
              }
            }
          }
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }
        return false;
      }
  }
}
