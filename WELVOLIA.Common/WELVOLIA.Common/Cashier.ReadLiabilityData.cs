// Cashier, part: the liabilities (the accounts' balances) at one moment, as the hourly snapshot refreshed by
// Accounts.UpdateHourlyLiabilities (LIABILITIES_BY_HOUR) holds them at each site's last hour not after it.
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class Cashier
  {
    /// <summary>
    /// Fills Liabilities with the snapshot of SiteId ("" for every site) in FloorDualCurrencyIsoCode (every currency
    /// when empty) at Date (DateTime.MaxValue: the last one), each site's amounts at its own rate when
    /// HideChipsAndCurrenciesConcepts. has_data stays false when no snapshot is that old.
    /// </summary>
    private static void ReadLiabilityData(String SiteId,
                                          DateTime Date,
                                          ref TYPE_LIABILITIES Liabilities,
                                          DataTable CurrenciesTable,
                                          Boolean HideChipsAndCurrenciesConcepts,
                                          String FloorDualCurrencyIsoCode,
                                          SqlTransaction Trx)
    {
      StringBuilder _sb;
      StringBuilder _filter;
      DataTable _dt;
      DataTable _converted;
      ArrayList _columns;

      // Liabilities is replaced at once, so an early return or a failed query hands back an empty
      // value with has_data false, and nothing the caller passed in is added to.
      Liabilities = new TYPE_LIABILITIES();

      // A start before SQL's first date is an open start: nothing was snapshotted then
      if (Date < SqlDateTime.MinValue.Value)
      {
        return;
      }

      // The same filter text goes into the query twice. Inside the subquery it makes MAX find each
      // site's last hour within the date, site and currency limits. In the outer WHERE it keeps
      // only the rows meeting those limits at that hour. Example: site A has snapshots at 10:00
      // and 11:00 and Date is 10:30, so A's 10:00 rows are returned.
      _filter = new StringBuilder();
      // DateTime.MaxValue adds no date bound, so each site's newest snapshot is taken.
      if (Date != DateTime.MaxValue)
      {
        _filter.AppendLine("    AND   LBH_DATETIME <= @pDate      ");
      }
      if (!String.IsNullOrEmpty(SiteId))
      {
        _filter.AppendLine("    AND   LBH_SITE_ID   = @pSiteId    ");
      }
      // Without an ISO code a site can return one row per currency at its last hour, and
      // AddLiabilityRows sums every one of them.
      if (!String.IsNullOrEmpty(FloorDualCurrencyIsoCode))
      {
        _filter.AppendLine("    AND   LBH_ISO_CODE  = @pIsoCode   ");
      }

      _sb = new StringBuilder();
      _sb.AppendLine(" SELECT   LBH_SITE_ID AS CM_SITE_ID            ");
      _sb.AppendLine("        , LBH_DATETIME                         ");
      _sb.AppendLine("        , LBH_RE_BALANCE                       ");
      _sb.AppendLine("        , LBH_PROMO_RE_BALANCE                 ");
      _sb.AppendLine("        , LBH_PROMO_NR_BALANCE                 ");
      _sb.AppendLine("        , LBH_IN_SESSION_RE_TO_GM              ");
      _sb.AppendLine("        , LBH_IN_SESSION_PROMO_RE_TO_GM        ");
      _sb.AppendLine("        , LBH_IN_SESSION_PROMO_NR_TO_GM        ");
      _sb.AppendLine("        , LBH_POINTS                           ");
      _sb.AppendLine("        , LBH_NUM_ACCOUNTS                     ");
      _sb.AppendLine("        , LBH_NUM_ACCOUNTS_IN_SESSION          ");
      _sb.AppendLine("        , LBH_RE_BUCKETS                       ");
      _sb.AppendLine("        , LBH_NR_BALANCE                       ");
      _sb.AppendLine("        , LBH_NR_BUCKETS                       ");
      _sb.AppendLine("        , LBH_EX_POINTS                        ");
      _sb.AppendLine("        , LBH_TIER_POINTS                      ");
      _sb.AppendLine("   FROM   LIABILITIES_BY_HOUR LBH              ");
      _sb.AppendLine("  WHERE   LBH_DATETIME = (SELECT   MAX(LBH_DATETIME)     ");
      _sb.AppendLine("                            FROM   LIABILITIES_BY_HOUR   ");
      // Correlating on LBH.LBH_SITE_ID gives a last hour per site rather than one over all sites,
      // so sites snapshotted at different hours each still contribute.
      _sb.AppendLine("                           WHERE   LBH_SITE_ID = LBH.LBH_SITE_ID ");
      _sb.Append(_filter.ToString());
      _sb.AppendLine("                         )                    ");
      _sb.Append(_filter.ToString());

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          // All three parameters are always added. Those whose condition left them out of the
          // filter text are never referenced, so their DBNull values never reach a comparison.
          _cmd.Parameters.Add("@pDate", SqlDbType.DateTime).Value = Date == DateTime.MaxValue ? (Object)DBNull.Value : Date;
          _cmd.Parameters.Add("@pSiteId", SqlDbType.NVarChar).Value = String.IsNullOrEmpty(SiteId) ? (Object)DBNull.Value : SiteId;
          _cmd.Parameters.Add("@pIsoCode", SqlDbType.NVarChar).Value = String.IsNullOrEmpty(FloorDualCurrencyIsoCode) ? (Object)DBNull.Value : FloorDualCurrencyIsoCode;

          _dt = new DataTable("LIABILITIES_BY_HOUR");
          using (SqlDataAdapter _sql_da = new SqlDataAdapter(_cmd))
          {
            _sql_da.Fill(_dt);
          }
        }

        // Exchange happens only when asked for and a currency table is given. Only the money
        // columns listed below are converted; points and account counts stay as stored.
        if (HideChipsAndCurrenciesConcepts && CurrenciesTable != null)
        {
          _columns = new ArrayList();
          _columns.Add("LBH_RE_BALANCE");
          _columns.Add("LBH_PROMO_RE_BALANCE");
          _columns.Add("LBH_PROMO_NR_BALANCE");
          _columns.Add("LBH_IN_SESSION_RE_TO_GM");
          _columns.Add("LBH_IN_SESSION_PROMO_RE_TO_GM");
          _columns.Add("LBH_IN_SESSION_PROMO_NR_TO_GM");
          _columns.Add("LBH_RE_BUCKETS");
          _columns.Add("LBH_NR_BALANCE");
          _columns.Add("LBH_NR_BUCKETS");

          // When the conversion reports failure, the unconverted table is summed instead.
          if (ApplyExchangeRatesToDtatable(_dt, CurrenciesTable, _columns, out _converted))
          {
            _dt = _converted;
          }
        }

        // Every returned row is added, whatever its site or currency, so the result is a total
        // over all of them.
        AddLiabilityRows(_dt, ref Liabilities);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
    } // ReadLiabilityData

    /// <summary>
    /// Adds the snapshot rows (one per site) into Liabilities; its datetime is the latest of them.
    /// </summary>
    private static void AddLiabilityRows(DataTable Snapshots, ref TYPE_LIABILITIES Liabilities)
    {
      foreach (DataRow _row in Snapshots.Rows)
      {
        // The first row sets datetime and later rows can only raise it. Example: site A at 10:00
        // and site B at 09:00 give 10:00.
        if (!Liabilities.has_data || (DateTime)_row["LBH_DATETIME"] > Liabilities.datetime)
        {
          Liabilities.datetime = (DateTime)_row["LBH_DATETIME"];
        }
        // has_data becomes true as soon as any row is read, even one whose amounts are all NULL.
        Liabilities.has_data = true;
        Liabilities.re_balance += LiabilityAmount(_row, "LBH_RE_BALANCE");
        Liabilities.promo_re_balance += LiabilityAmount(_row, "LBH_PROMO_RE_BALANCE");
        Liabilities.promo_nr_balance += LiabilityAmount(_row, "LBH_PROMO_NR_BALANCE");
        Liabilities.in_session_re_to_gm += LiabilityAmount(_row, "LBH_IN_SESSION_RE_TO_GM");
        Liabilities.in_session_promo_re_to_gm += LiabilityAmount(_row, "LBH_IN_SESSION_PROMO_RE_TO_GM");
        Liabilities.in_session_promo_nr_to_gm += LiabilityAmount(_row, "LBH_IN_SESSION_PROMO_NR_TO_GM");
        Liabilities.points = (Decimal)Liabilities.points + LiabilityAmount(_row, "LBH_POINTS");
        // The account counts come through LiabilityAmount as Decimal and are cast to Int32 before
        // being added.
        Liabilities.num_accounts += (Int32)LiabilityAmount(_row, "LBH_NUM_ACCOUNTS");
        Liabilities.num_accounts_in_session += (Int32)LiabilityAmount(_row, "LBH_NUM_ACCOUNTS_IN_SESSION");
        Liabilities.re_buckets += LiabilityAmount(_row, "LBH_RE_BUCKETS");
        Liabilities.nr_balance += LiabilityAmount(_row, "LBH_NR_BALANCE");
        Liabilities.nr_buckets += LiabilityAmount(_row, "LBH_NR_BUCKETS");
        Liabilities.ex_points += LiabilityAmount(_row, "LBH_EX_POINTS");
        Liabilities.tier_points += LiabilityAmount(_row, "LBH_TIER_POINTS");
      }
    } // AddLiabilityRows

    /// <summary>
    /// Reads one column of a snapshot row as Decimal, for both amounts and counts.
    /// </summary>
    private static Decimal LiabilityAmount(DataRow Row, String Column)
    {
      // A NULL column counts as 0, so a snapshot with, for example, no bucket value adds nothing
      // there instead of failing on a DBNull conversion.
      return Row.IsNull(Column) ? 0 : Convert.ToDecimal(Row[Column]);
    } // LiabilityAmount
  } // Cashier
}
