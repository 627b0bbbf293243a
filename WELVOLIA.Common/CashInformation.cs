/*
 * Builds the HTML body of the cash information mail for one scheduled instance. Execute first
 * derives a report window that ends at the scheduled hour and refreshes the hourly liabilities. It
 * then fills a TYPE_MAILING_REPORT from cashier session statistics, the site jackpot, the
 * occupation, capacity and account readers, and a per-provider list merged from three statistics
 * queries, all read through the caller's transaction. The window is stored in m_date_from and
 * m_date_to, which Process later uses to format the subject. If the liabilities refresh fails or
 * any provider query returns null, Execute returns false and m_body stays empty.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Logger;
using Bralavia.Constants.Legacy;

namespace WELVOLIA.Common
{
  internal partial class MailingInstance
  {
    /// <summary>
    /// Nested in MailingInstance, so it can assign the base class's private fields directly; Create
    /// builds it for CASH_INFORMATION.
    /// </summary>
    private class CashInformation : MailingInstance
    {
      /// <summary>
      /// The dates start as MinValue and MaxValue and the site values as empty strings; Execute and
      /// Process overwrite them before the subject is formatted.
      /// </summary>
      internal CashInformation(Int64 MailingInstanceId, String Name, DateTime DateSched,
                                MAILING_PROGRAMMING_TYPE Type, String Subject)
      {
        m_mailing_instance_id = MailingInstanceId;
        m_name = Name;
        m_scheduled = DateSched;
        m_type = Type;
        m_subject = Subject;
        m_body = "";
        m_date_from = DateTime.MinValue;
        m_date_to = DateTime.MaxValue;
        m_site_id = "";
        m_site_name = "";
      } // CashInformation

      public override Boolean Execute(SqlTransaction SqlTrx)
      {
        TYPE_MAILING_REPORT _rpt_data;
        TYPE_MAILING_PROVIDER_STATS _stats;
        Cashier.TYPE_CASHIER_SESSION_STATS _cashier_stats;
        DataTable _dt_num_terminals;
        DataTable _dt_sales;
        DataTable _dt_play_won;
        DataTable _dt_site_jackpot;

        _rpt_data = new TYPE_MAILING_REPORT();

        // Process sets m_site_id and m_site_name before it calls Execute, so this header joins the
        // configured site id and name with " - ".
        _rpt_data.site_name = m_site_id + " - " + m_site_name;

        // Calculate dates with one-hour truncate. Truncate minutes and seconds.
        _rpt_data.date_from = WELVOLIA.CommonA.Misc.Opening(m_scheduled);
        // Removes only the Minute component of the opening time; seconds and smaller parts
        // returned by Opening are left as they are.
        _rpt_data.date_from = _rpt_data.date_from.AddMinutes(-_rpt_data.date_from.Minute);
        // The end is the scheduled time truncated to the whole hour, e.g. 08:40 becomes 08:00.
        _rpt_data.date_to = new DateTime(m_scheduled.Year, m_scheduled.Month, m_scheduled.Day, m_scheduled.Hour, 0, 0);
        // If the truncated opening equals the end, the window would be empty, so the start moves
        // back one day. For example, an opening of 08:15 and a schedule of 08:40 both give 08:00,
        // and the report then covers 08:00 of the previous day to 08:00.
        if (_rpt_data.date_to == _rpt_data.date_from)
        {
          _rpt_data.date_from = _rpt_data.date_from.AddDays(-1);
        }

        // Terminal accounts liabilities
        if (!Accounts.UpdateHourlyLiabilities())
        {
          // Liabilities are refreshed before any statistics are read; on failure nothing is read,
          // m_body stays empty and Process saves the instance as failed.
          Log.Error(" Mailing.CashInformation: Can't obtain liabilities.");
          return false;
        }

        // The window is copied to the instance fields only after the liabilities check, so a run
        // that stops there keeps the MinValue and MaxValue dates.
        m_date_from = _rpt_data.date_from;
        m_date_to = _rpt_data.date_to;

        #region Cashier Session

        _cashier_stats = new Cashier.TYPE_CASHIER_SESSION_STATS();
        // Fills the statistics structure through ref for the window, using the caller's
        // transaction.
        Cashier.ReadCashierSessionData(SqlTrx, m_date_from, m_date_to, ref _cashier_stats);

        _rpt_data.cashier_inputs = _cashier_stats.total_cash_in;
        // The cash-in tax shown in the report is the sum of the two tax split parts.
        _rpt_data.cashier_cash_in_tax = _cashier_stats.cash_in_tax_split1 + _cashier_stats.cash_in_tax_split2;
        _rpt_data.tax_provisions = _cashier_stats.tax_provisions;
        _rpt_data.cashier_outputs = _cashier_stats.total_cash_out;
        _rpt_data.cashier_prize_gross = _cashier_stats.prize_gross;
        _rpt_data.cashier_prize_taxes = _cashier_stats.prize_taxes;
        _rpt_data.cashier_result = _cashier_stats.result_cashier;

        // Hourly liabilities
        _rpt_data.liabilities_from = _cashier_stats.liabilities_from;
        _rpt_data.liabilities_to = _cashier_stats.liabilities_to;


        _rpt_data.chips_sale = _cashier_stats.chips_sale_total;
        _rpt_data.chips_purchase = _cashier_stats.chips_purchase_total;

        _rpt_data.gt_currencies_enabled = new List<String>();
        // The enabled currencies are copied one by one into a new list owned by the report data.
        foreach (String _gt_currencies_enabled in _cashier_stats.gt_currencies_enabled)
        {
          _rpt_data.gt_currencies_enabled.Add(_gt_currencies_enabled);
        }

        _rpt_data.gt_stats = new List<TYPE_MAILING_REPORT_GT_STATS>();
        // Each table-game entry is copied with game_profit reduced by total_drop, e.g. a profit of
        // 500 and a drop of 200 are reported as 300.
        foreach (Cashier.TYPE_CASHIER_SESSION_GT_STATS _gt_session_stats in _cashier_stats.gt_stats)
        {
          _rpt_data.gt_stats.Add(new TYPE_MAILING_REPORT_GT_STATS()
            {
              iso_code = _gt_session_stats.iso_code,
              input_chips = _gt_session_stats.input_chips,
              output_chips = _gt_session_stats.output_chips,
              game_profit = _gt_session_stats.game_profit - _gt_session_stats.total_drop,
              total_drop = _gt_session_stats.total_drop
            });
        }

        #endregion

        #region Site Jackpot

        // Defaults to 0 so that the report still has a value when the query returns null or no
        // rows.
        _rpt_data.site_jackpot = 0;

        _dt_site_jackpot = SqlStatistics.GetNetWinByProvider(m_date_from, m_date_to, true, SqlTrx);
        if (_dt_site_jackpot != null && _dt_site_jackpot.Rows.Count > 0)
        {
          // Only the first row is used, and Math.Abs keeps the jackpot non-negative: CashIn 100
          // and CashOut 130 give 30. This call passes true as the third argument; the provider
          // net-win query below passes false.
          _rpt_data.site_jackpot = Math.Abs((Decimal)_dt_site_jackpot.Rows[0]["CashIn"] - (Decimal)_dt_site_jackpot.Rows[0]["CashOut"]);
        }
      
        #endregion

        // Site Occupation
        _rpt_data.occupation = new TYPE_OCCUPATION_SESSION_STATS();
        // This reader and the two below fill freshly created report structures in place through
        // ref, for the same window and transaction.
        Occupation.ReadOccupationSessionData(SqlTrx, m_date_from, m_date_to, ref _rpt_data.occupation);

        // Site Capacity
        _rpt_data.capacity_stats = new TYPE_CAPACITY_SESSION_STATS();
        Occupation.ReadCapacitySessionData(SqlTrx, m_date_from, m_date_to, ref _rpt_data.capacity_stats);

        // Site Accounting
        _rpt_data.accounts_stats = new TYPE_ACCOUNTS_SESSION_STATS();
        Accounts.ReadAccountsSessionData(SqlTrx, m_date_from, m_date_to, ref _rpt_data.accounts_stats);

        #region WorkingTerminals & Sales & Winnings

        // Provider terminals, sales and net win come from three separate queries; a null from any
        // one of them logs an error and aborts the report.
        _dt_num_terminals = SqlStatistics.GetNumTerminalsConnectedByProvider(m_date_from, m_date_to, false, SqlTrx);
        if (_dt_num_terminals == null)
        {
          Log.Error(" Mailing.CashInformation: Can't obtain NumTerminalsConnectedByProvider.");

          return false;
        }

        _dt_sales = SqlStatistics.GetSalesByProvider(m_date_from, m_date_to, SqlTrx);
        if (_dt_sales == null)
        {
          Log.Error(" Mailing.CashInformation: Can't obtain SalesByProvider.");

          return false;
        }

        _dt_play_won = SqlStatistics.GetNetWinByProvider(m_date_from, m_date_to, false, SqlTrx);
        if (_dt_play_won == null)
        {
          Log.Error(" Mailing.CashInformation: Can't obtain NetWinByProvider.");

          return false;
        }

        // The sales and net-win rows are merged into the terminals table so that PAmount, WAmount,
        // CashIn and CashOut can be read from one row set; how the rows line up depends on the
        // keys of the tables the queries return.
        _dt_num_terminals.Merge(_dt_sales);
        _dt_num_terminals.Merge(_dt_play_won);

        _rpt_data.provider_stats = new TYPE_MAILING_PROVIDER_STATS[0];
        // Rows whose NumTerminals is null or 0 are skipped, so providers with no connected
        // terminals do not appear in the report.
        foreach (DataRow _provider_data in _dt_num_terminals.Rows)
        {
          int num_terminals = _provider_data["NumTerminals"] == DBNull.Value
                           ? 0
                           : (Int32)_provider_data["NumTerminals"];

          if (num_terminals > 0)
          {
            _stats = new TYPE_MAILING_PROVIDER_STATS();

            _stats.name = (String)_provider_data["Provider"];
            // A null played or won amount is counted as 0.
            _stats.played = _provider_data["PAmount"] == DBNull.Value
                                ? 0.0m 
                                : (Decimal)_provider_data["PAmount"];
            _stats.won = _provider_data["WAmount"] == DBNull.Value 
                                ? 0.0m 
                                : (Decimal)_provider_data["WAmount"];
            _stats.netwin = 0;
            // Net win is set only when both CashIn and CashOut are present; if either is null it
            // stays 0, e.g. CashIn 500 with CashOut null gives 0.
            if (_provider_data["CashIn"] != DBNull.Value && _provider_data["CashOut"] != DBNull.Value)
            {
              _stats.netwin = (Decimal)_provider_data["CashIn"] - (Decimal)_provider_data["CashOut"] ;
            }
            
            _stats.num_terminals = num_terminals;

            // The array grows by one element for each provider that is kept, so its order follows
            // the row order of the merged table.
            Array.Resize(ref _rpt_data.provider_stats, _rpt_data.provider_stats.Length + 1);
            _rpt_data.provider_stats.SetValue(_stats, _rpt_data.provider_stats.Length - 1);
          }
        }

        #endregion

        StatsMailingReport _rpt;
        _rpt = new StatsMailingReport(_rpt_data);

        // m_body is set only here, so any earlier return leaves it empty.
        m_body = _rpt.GetHTML();

        return true;
      } // Execute
    
    } // class
  } // class
} // namespace
