// Statistics of one cash information mailing (CashInformation builds it, StatsMailingReport turns
// it into the mail's HTML): the period, cashier totals and liabilities, gaming table totals by
// currency, site jackpot, occupation, capacity, accounts and per-provider figures. A struct with
// fields, like the other TYPE_MAILING_* types (the readers fill its parts by ref).
using System;
using System.Collections.Generic;

namespace WELVOLIA.Common
{
  public struct TYPE_MAILING_REPORT
  {
    public String site_name;
    public DateTime date_from;
    public DateTime date_to;

    public Currency cashier_inputs;
    public Currency cashier_cash_in_tax;
    public Currency tax_provisions;
    public Currency cashier_outputs;
    public Currency cashier_prize_gross;
    public Currency cashier_prize_taxes;
    public Currency cashier_result;

    public Cashier.TYPE_LIABILITIES liabilities_from;
    public Cashier.TYPE_LIABILITIES liabilities_to;

    public Currency chips_sale;
    public Currency chips_purchase;
    public List<String> gt_currencies_enabled;
    public List<TYPE_MAILING_REPORT_GT_STATS> gt_stats;

    public Currency site_jackpot;

    public TYPE_OCCUPATION_SESSION_STATS occupation;
    public TYPE_CAPACITY_SESSION_STATS capacity_stats;
    public TYPE_ACCOUNTS_SESSION_STATS accounts_stats;

    public TYPE_MAILING_PROVIDER_STATS[] provider_stats;
  } // TYPE_MAILING_REPORT
}
