/*
 * Fills the "StatsMailingReport" voucher template from one TYPE_MAILING_REPORT snapshot, and all
 * of the work happens inside the constructor. After the template is loaded, each @ marker is
 * replaced through AddString, AddCurrency, AddInteger or SetParameterValue. Optional blocks are
 * inserted first as HTML that carries its own inner markers, and those inner markers are filled
 * afterwards, so the order of calls matters. GeneralParam settings choose the cash-in tax row, one
 * of three liability layouts, the extra account rows and the cage summary. Provider figures are
 * summed into a total block, and gaming-table drop is converted to national currency for the
 * summary.
 */
using System;
using static WELVOLIA.Common.Tax.SpecialTaxes;


namespace WELVOLIA.Common
{
  /// <summary>
  /// Builds the statistics mail from one report snapshot. Each placeholder is filled either with a
  /// value or with a fallback ("---", an empty string or an "unavailable" label), so a missing
  /// source figure never leaves a raw marker in the mail.
  /// </summary>
  public class StatsMailingReport : Email
  {
    /// <summary>
    /// The mail is complete once the constructor returns. LoadVoucher runs before every placeholder
    /// call, and every later step assumes the markers of that template are present.
    /// </summary>
    public StatsMailingReport(TYPE_MAILING_REPORT MailingReport)
    {
      // Holds one provider block at a time, then the Total block, before each is appended to
      // _provider_stats.
      string _total_played_greeting;
      // Reused: it first holds the liability table HTML and later holds the optional account rows.
      string _accounts_stats;
      // Reused: it first holds the liability-increase table and later holds the concatenated
      // provider blocks.
      string _provider_stats;
      // Holds the machine totals block built after the provider loop.
      string _machines_stats;
      // Reused: it first holds the per-currency gaming-table rows and later holds the cage summary
      // HTML.
      string _gt_stats;
      // This is the accumulator for every provider in the loop. Its fields are assigned one by one
      // before they are read.
      TYPE_MAILING_PROVIDER_STATS _total_provider_stats;

      // These labels are read once and shared by every provider block, the Total block and the
      // machine totals block.
      string _played_header;
      string _netwin_header;
      string _avg_netwin_header;
      string _num_terminals_header;
      string _hold_header;

      // Holds the optional cash-in tax table row, which carries its own @CASHIER_CASH_IN_TAX
      // marker.
      String _cash_in_tax_str;
      // Holds the indentation prefix used on every generated row from the provider section
      // onwards.
      String _empty_line;

      // Set by the first liability layout that runs. It stops the later layouts from overwriting
      // the same markers.
      Boolean _liabilities_done;

      _played_header = Resource.String("STR_MAILING_PLAYED_LABEL");
      _netwin_header = Resource.String("STR_MAILING_NETWIN_LABEL");
      _avg_netwin_header = Resource.String("STR_MAILING_NETWIN_PER_TERMINAL_LABEL");
      _num_terminals_header = Resource.String("STR_MAILING_NUM_TERMINALS");
      _hold_header = Resource.String("STR_MAILING_HOLD");

      // _hold and _avg_netwin are overwritten for each provider and again for the totals. The
      // machine block reads whatever the totals step left in them.
      Percentage _hold;
      Currency _avg_netwin;
      // Accumulates gaming-table drop in national currency. It is read only by the cage summary.
      Currency _cajon_result;

      // Loads the template whose markers are filled by every later call.
      LoadVoucher("StatsMailingReport");

      // The dates use the "g" format, which is the short date plus short time of the current
      // culture.
      AddString("SITE_NAME", MailingReport.site_name);
      AddString("DATE_FROM", MailingReport.date_from.ToString("g"));
      AddString("DATE_TO", MailingReport.date_to.ToString("g"));
      // SetParameterValue takes the full "@" marker, while the Add methods take the name without
      // the "@".
      AddCurrency("CASHIER_INPUT_AMOUNT", MailingReport.cashier_inputs);

      // The row is added only when the cashier cash-in tax is enabled. Its @CASHIER_CASH_IN_TAX
      // marker is set into the voucher before AddCurrency supplies the amount. When the tax is
      // off, the marker is replaced by an empty string, so no row shows.
      if (Tax.SpecialTaxes.BillIn.IsCashierCashInTaxEnabled())
      {
        // The row is built as a single table row so that it drops into the surrounding template
        // table.
        _cash_in_tax_str = "<tr>";
        // The row label comes from the tax's configured name, not from a resource string.
        _cash_in_tax_str += "<td>" + GeneralParam.GetString("Cashier", "CashInTax.Name") + ":</td>" + "<td align=\"right\">@CASHIER_CASH_IN_TAX</td>";
        _cash_in_tax_str += "</tr>";

        // This call has to come before AddCurrency below, because the @CASHIER_CASH_IN_TAX marker
        // exists only after this row is inserted.
        SetParameterValue("@CASHIER_CASH_IN_TAX", _cash_in_tax_str);

        AddCurrency("CASHIER_CASH_IN_TAX", MailingReport.cashier_cash_in_tax);
      }
      else
      {
        AddString("CASHIER_CASH_IN_TAX", String.Empty);
      }

      // Tax provisions are always blanked in this report.
      AddString("CASHIER_TAX_PROVISIONS", String.Empty);
      // Cashier outputs and prize taxes are filled unconditionally, whatever the tax setting.
      AddCurrency("CASHIER_OUTPUT_AMOUNT", MailingReport.cashier_outputs);
      AddCurrency("CASHIER_PRIZE_TAXES_AMOUNT", MailingReport.cashier_prize_taxes);

      // The cashier result is used again later as one term of the cage summary's day result.
      AddCurrency("CASHIER_RESULT_AMOUNT", MailingReport.cashier_result);

      // Only one of the three liability layouts below fills the liability placeholders. This flag
      // makes them exclusive, and the default layout runs only when neither mode-specific layout
      // applied.
      _liabilities_done = false;

      // Show Bucket Liabilities
      if (GeneralParam.GetBoolean("Liabilities", "ShowBucketsLiability", false))
      {
        // This is the bucket layout. It applies to system mode 1, or to mode 4 with MICO3 enabled.
        // The mode 0 layout below takes the other mode 4 case.
        if (GeneralParam.GetInt32("Site", "SystemMode", 0) == 1
            || (GeneralParam.GetInt32("Site", "SystemMode", 0) == 4 && GeneralParam.GetBoolean("MICO3", "Enabled", false)))
        {
          // Sets the headers and titles used by the bucket layout. Both titles use the same
          // non-redeemable label.
          SetParameterValue("@HEADER_FOR_LIABILITIES", Resource.String("STR_VOUCHER_EMAIL_TITO_LIABILITIES") + ":");
          SetParameterValue("@HEADER_FOR_INCREASE_LIABILITIES", Resource.String("STR_VOUCHER_EMAIL_TITO_LIABILITIES_INCREASE") + ":");
          SetParameterValue("@TITLE_LIABILITY", Resource.String("STR_VOUCHER_EMAIL_NON_REDEEMABLE"));
          SetParameterValue("@INCREASE_TITLE_LIABILITY", Resource.String("STR_VOUCHER_EMAIL_NON_REDEEMABLE"));

          // These are declared outside the has_data branch so that the increase step below can
          // reuse the closing totals.
          Currency _re_to;
          Currency _non_re_to;

          // If no closing snapshot exists, the figures show "---". The end values are zeroed so
          // that the increase below is never computed from unset data.
          if (MailingReport.liabilities_to.has_data)
          {
            // The redeemable liability is promotional redeemable plus redeemable balance. For
            // example, 100 + 250 = 350.
            _re_to = (Currency)(MailingReport.liabilities_to.promo_re_balance + MailingReport.liabilities_to.re_balance);
            // In this layout, the non-redeemable liability is the promotional non-redeemable
            // balance alone.
            _non_re_to = MailingReport.liabilities_to.promo_nr_balance;

            // Shown only when the closing snapshot has data.
            AddCurrency("LIABILITIES_DATE_TO_RE", _re_to);
            AddCurrency("LIABILITIES_DATE_TO_NR", _non_re_to);
          }
          else
          {
            _re_to = 0;
            _non_re_to = 0;
            AddString("LIABILITIES_DATE_TO_RE", "---");
            AddString("LIABILITIES_DATE_TO_NR", "---");
          }

          // The increase needs both snapshots. For example, a closing 350 and an opening 300 show
          // an increase of 50.
          if (MailingReport.liabilities_from.has_data && MailingReport.liabilities_to.has_data)
          {
            // These four values exist only while both snapshots have data.
            Currency _re_from;
            Currency _non_re_from;
            Currency _re_diffs;
            Currency _non_re_diffs;

            // Uses the same promo_re_balance plus re_balance sum as the closing total, so the two
            // can be compared.
            _re_from = (Currency)(MailingReport.liabilities_from.promo_re_balance + MailingReport.liabilities_from.re_balance);
            _non_re_from = MailingReport.liabilities_from.promo_nr_balance;

            // The increase can be negative. For example, a closing 80 against an opening 120 gives
            // -40.
            _re_diffs = (Currency)(_re_to - _re_from);
            _non_re_diffs = (Currency)(_non_re_to - _non_re_from);

            AddCurrency("LIABILITIES_INCREASE_RE", _re_diffs);
            AddCurrency("LIABILITIES_INCREASE_NR", _non_re_diffs);
          }
          else
          {
            // Without both snapshots, both increase cells show "---" instead of a number.
            AddString("LIABILITIES_INCREASE_RE", "---");
            AddString("LIABILITIES_INCREASE_NR", "---");
          }

          // This HTML carries its own @ markers. It has to be inserted through @LIABILITY before
          // the AddCurrency and AddString calls below can fill those markers.
          _accounts_stats = "";
          // Bucket table: each value cell is a marker (@NR_CREDIT_BUCKET, @RE_CREDIT_BUCKET,
          // @RD_POINTS, @TR_POINTS) that is filled after the table is inserted.
          _accounts_stats += "<b>" + Resource.String("STR_VOUCHER_BUCKET_LIABILITIES") + "</b>" + Environment.NewLine;
          _accounts_stats += "<table width='100%' cellspacing='0' cellpadding ='2'>" + Environment.NewLine;
          _accounts_stats += " <tr>" + Environment.NewLine;
          _accounts_stats += "   <td>" + Resource.String("STR_VOUCHER_EMAIL_NR_CREDIT") + "</td>" + Environment.NewLine;
          _accounts_stats += "   <td align='right'>@NR_CREDIT_BUCKET</td>" + Environment.NewLine;
          _accounts_stats += " </tr> " + Environment.NewLine;
          _accounts_stats += " <tr>" + Environment.NewLine;
          _accounts_stats += "   <td>" + Resource.String("STR_VOUCHER_EMAIL_RE_CREDIT") + "</td>" + Environment.NewLine;
          _accounts_stats += "   <td align='right'>@RE_CREDIT_BUCKET</td>" + Environment.NewLine;
          _accounts_stats += " </tr>" + Environment.NewLine;
          _accounts_stats += " <tr>" + Environment.NewLine;
          _accounts_stats += "   <td>" + Resource.String("STR_VOUCHER_EMAIL_REDEMPTION_POINTS") + " </td>" + Environment.NewLine;
          _accounts_stats += "   <td align='right'>@RD_POINTS</td>" + Environment.NewLine;
          _accounts_stats += " </tr>" + Environment.NewLine;
          _accounts_stats += " <tr>" + Environment.NewLine;
          _accounts_stats += "   <td>" + Resource.String("STR_VOUCHER_TIER_POINTS") + "</td>" + Environment.NewLine;
          _accounts_stats += "   <td align='right'>@TR_POINTS</td>" + Environment.NewLine;
          _accounts_stats += " </tr>" + Environment.NewLine;
          _accounts_stats += "</table>" + Environment.NewLine;
          _accounts_stats += "<br />" + Environment.NewLine;

          // The increase table is built into _provider_stats. That variable is reset to "" before
          // the provider loop, so reusing it here is harmless.
          _provider_stats = "";
          // Increase table: its four markers are filled by the increase calls further down.
          _provider_stats += "<b>" + Resource.String("STR_VOUCHER_EMAIL_BUCKET_LIABILITIES_INCREASE") + "</b>" + Environment.NewLine;
          _provider_stats += "<table width='100%' cellspacing='0' cellpadding = '2'>" + Environment.NewLine;
          _provider_stats += "<tr>" + Environment.NewLine;
          _provider_stats += "  <td>" + Resource.String("STR_VOUCHER_EMAIL_NR_CREDIT") + "</td>" + Environment.NewLine;
          _provider_stats += "  <td align='right'>@NR_INCREASE_CREDIT</td>" + Environment.NewLine;
          _provider_stats += "</tr>" + Environment.NewLine;
          _provider_stats += "<tr>" + Environment.NewLine;
          _provider_stats += "  <td>" + Resource.String("STR_VOUCHER_EMAIL_RE_CREDIT") + "</td>" + Environment.NewLine;
          _provider_stats += "  <td align='right'>@RE_INCREASE_CREDIT</td>" + Environment.NewLine;
          _provider_stats += "</tr>" + Environment.NewLine;
          _provider_stats += "<tr>" + Environment.NewLine;
          _provider_stats += "  <td>" + Resource.String("STR_VOUCHER_EMAIL_REDEMPTION_POINTS") + "</td>" + Environment.NewLine;
          _provider_stats += "  <td align='right'>@RD_INCREASE_POINTS</td>" + Environment.NewLine;
          _provider_stats += "</tr>" + Environment.NewLine;
          _provider_stats += "<tr>" + Environment.NewLine;
          _provider_stats += "  <td>" + Resource.String("STR_VOUCHER_TIER_POINTS") + "</td>" + Environment.NewLine;
          _provider_stats += "  <td align='right'>@TR_INCREASE_POINTS</td>" + Environment.NewLine;
          _provider_stats += "</tr>" + Environment.NewLine;
          _provider_stats += "</table>" + Environment.NewLine;
          _provider_stats += "<br />" + Environment.NewLine;

          // Both tables must be inserted before the AddCurrency and AddString calls below, because
          // those calls fill markers that exist only inside these tables.
          SetParameterValue("@LIABILITY", _accounts_stats);

          SetParameterValue("@INCREASE_LIABILITY", _provider_stats);

          // The bucket cells take the closing snapshot values as they are. They are not guarded by
          // has_data like the balances above.
          AddCurrency("NR_CREDIT_BUCKET", MailingReport.liabilities_to.nr_buckets);
          AddCurrency("RE_CREDIT_BUCKET", MailingReport.liabilities_to.re_buckets);
          // Points are passed through the Currency ToString(false) overload rather than
          // AddCurrency.
          AddString("RD_POINTS", MailingReport.liabilities_to.ex_points.ToString(false));
          AddString("TR_POINTS", MailingReport.liabilities_to.tier_points.ToString(false));

          // Each increase is closing minus opening. For example, buckets of 500 closing and 450
          // opening show 50.
          AddCurrency("NR_INCREASE_CREDIT", (Currency)(MailingReport.liabilities_to.nr_buckets - MailingReport.liabilities_from.nr_buckets));
          AddCurrency("RE_INCREASE_CREDIT", (Currency)(MailingReport.liabilities_to.re_buckets - MailingReport.liabilities_from.re_buckets));

          // Point differences are held as Currency so that they can use the same ToString(false)
          // formatting as the point totals.
          Currency _ex_points = (Currency)(MailingReport.liabilities_to.ex_points - MailingReport.liabilities_from.ex_points);
          Currency _tier_points = (Currency)(MailingReport.liabilities_to.tier_points - MailingReport.liabilities_from.tier_points);
          AddString("RD_INCREASE_POINTS", _ex_points.ToString(false));
          AddString("TR_INCREASE_POINTS", _tier_points.ToString(false));

          // Marks the liability markers as filled, so the non-redeemable and default layouts are
          // skipped.
          _liabilities_done = true;
        }

      }

      // Show Bucket Liabilities
      if (!_liabilities_done && GeneralParam.GetBoolean("Liabilities", "ShowBucketsLiability", false))
      {
        // This is the non-redeemable layout. It applies to system mode 0, or to mode 4 with MICO3
        // off. It is the complement of the bucket layout above.
        if (GeneralParam.GetInt32("Site", "SystemMode", 0) == 0
            || (GeneralParam.GetInt32("Site", "SystemMode", 0) == 4 && !GeneralParam.GetBoolean("MICO3", "Enabled", false)))
        {
          // Sets the headers and titles for the non-redeemable layout. Both titles use the
          // redeemable credit buckets label.
          SetParameterValue("@HEADER_FOR_LIABILITIES", Resource.String("STR_VOUCHER_EMAIL_RE_LIABILITY") + ":");
          SetParameterValue("@HEADER_FOR_INCREASE_LIABILITIES", Resource.String("STR_VOUCHER_EMAIL_RE_LIABILITY_INCREASE") + ":");
          SetParameterValue("@TITLE_LIABILITY", Resource.String("STR_VOUCHER_EMAIL_RE_CREDIT_BUCKETS"));
          SetParameterValue("@INCREASE_TITLE_LIABILITY", Resource.String("STR_VOUCHER_EMAIL_RE_CREDIT_BUCKETS"));

          // _nr_field holds the opening redeemable total, and _re_field holds the closing one.
          Currency _nr_field;
          Currency _re_field;

          if (MailingReport.liabilities_to.has_data)
          {
            // re_balance plus promo_re_balance is the same sum that the other layouts use, only
            // written in a different order.
            _re_field = (Currency)(MailingReport.liabilities_to.re_balance + MailingReport.liabilities_to.promo_re_balance);
            AddCurrency("LIABILITIES_DATE_TO_RE", _re_field);
            // In this layout, the "NR" liability slot shows redeemable buckets, not a promotional
            // non-redeemable balance.
            AddCurrency("LIABILITIES_DATE_TO_NR", MailingReport.liabilities_to.re_buckets);
            // The increase is shown only when the opening snapshot also exists. Otherwise both
            // increase cells show "---".
            if (MailingReport.liabilities_from.has_data)
            {
              // The opening redeemable total uses the same sum as the closing one, so the
              // difference is like for like.
              _nr_field = (Currency)(MailingReport.liabilities_from.re_balance + MailingReport.liabilities_from.promo_re_balance);
              AddCurrency("LIABILITIES_INCREASE_RE", (Currency)(_re_field - _nr_field));
              // The "NR" increase here is the change in redeemable buckets. For example, 700
              // closing and 650 opening shows 50.
              AddCurrency("LIABILITIES_INCREASE_NR", (Currency)(MailingReport.liabilities_to.re_buckets - MailingReport.liabilities_from.re_buckets));
            }
            else
            {
              AddString("LIABILITIES_INCREASE_RE", "---");
              AddString("LIABILITIES_INCREASE_NR", "---");
            }
          }
          else
          {
            // Without a closing snapshot, all four liability cells show "---", including the
            // increases.
            AddString("LIABILITIES_DATE_TO_RE", "---");
            AddString("LIABILITIES_DATE_TO_NR", "---");
            AddString("LIABILITIES_INCREASE_RE", "---");
            AddString("LIABILITIES_INCREASE_NR", "---");
          }

          // Non-redeemable table: its markers @NR_CREDIT, @NR_BALANCE, @EXCHANGE_POINTS and
          // @TIER_POINTS are filled after insertion.
          _accounts_stats = "";
          _accounts_stats += "<b>" + Resource.String("STR_VOUCHER_NR_LIABILITIES") + "</b>" + Environment.NewLine;
          _accounts_stats += "<table width='100%' cellspacing='0' cellpadding ='2'>" + Environment.NewLine;
          _accounts_stats += " <tr>" + Environment.NewLine;
          _accounts_stats += "   <td>" + Resource.String("STR_VOUCHER_EMAIL_NR_CREDIT_BUCKETS") + "</td>" + Environment.NewLine;
          _accounts_stats += "   <td align='right'>@NR_CREDIT</td>" + Environment.NewLine;
          _accounts_stats += " </tr>" + Environment.NewLine;
          _accounts_stats += " <tr>" + Environment.NewLine;
          _accounts_stats += "   <td>" + Resource.String("STR_VOUCHER_NR_BALANCE") + " </td>" + Environment.NewLine;
          _accounts_stats += "   <td align='right'>@NR_BALANCE</td>" + Environment.NewLine;
          _accounts_stats += " </tr>" + Environment.NewLine;
          _accounts_stats += " <tr>" + Environment.NewLine;
          _accounts_stats += "   <td>" + Resource.String("STR_VOUCHER_EMAIL_EXCHANGE_POINTS") + " </td>" + Environment.NewLine;
          _accounts_stats += "   <td align='right'>@EXCHANGE_POINTS</td>" + Environment.NewLine;
          _accounts_stats += " </tr>" + Environment.NewLine;
          _accounts_stats += " <tr>" + Environment.NewLine;
          _accounts_stats += "   <td>" + Resource.String("STR_VOUCHER_TIER_POINTS") + "</td>" + Environment.NewLine;
          _accounts_stats += "   <td align='right'>@TIER_POINTS</td>" + Environment.NewLine;
          _accounts_stats += " </tr> " + Environment.NewLine;
          _accounts_stats += "</table>" + Environment.NewLine;
          _accounts_stats += "<br />" + Environment.NewLine;

          // Increase table: its four markers are filled by the increase calls below.
          _provider_stats = "";
          _provider_stats += "<b>" + Resource.String("STR_VOUCHER_EMAIL_NR_LIABILITIES_INCREASE") + "</b>" + Environment.NewLine;
          _provider_stats += "<table width='100%' cellspacing='0' cellpadding ='2'>" + Environment.NewLine;
          _provider_stats += "   <tr>" + Environment.NewLine;
          _provider_stats += "       <td>" + Resource.String("STR_VOUCHER_EMAIL_NR_CREDIT_BUCKETS") + " </td><td align='right'>@NR_INCREASE_BUCKET</td>" + Environment.NewLine;
          _provider_stats += "   </tr>" + Environment.NewLine;
          _provider_stats += "   <tr>" + Environment.NewLine;
          _provider_stats += "       <td>" + Resource.String("STR_VOUCHER_NR_BALANCE") + "</td><td align='right'>@NR_INCREASE_BALANCE</td>" + Environment.NewLine;
          _provider_stats += "   </tr>" + Environment.NewLine;
          _provider_stats += "   <tr>" + Environment.NewLine;
          _provider_stats += "       <td>" + Resource.String("STR_VOUCHER_EMAIL_EXCHANGE_POINTS") + "</td><td align='right'>@EXCHANGE_INCREASE_POINTS</td>" + Environment.NewLine;
          _provider_stats += "   </tr>" + Environment.NewLine;
          _provider_stats += "   <tr>" + Environment.NewLine;
          _provider_stats += "     <td>" + Resource.String("STR_VOUCHER_TIER_POINTS") + "</td><td align='right'>@TIER_INCREASE_POINTS</td>" + Environment.NewLine;
          _provider_stats += "   </tr>" + Environment.NewLine;
          _provider_stats += "</table>" + Environment.NewLine;
          _provider_stats += "<br />" + Environment.NewLine;

          // Both tables must be inserted before their inner markers are filled below.
          SetParameterValue("@LIABILITY", _accounts_stats);

          SetParameterValue("@INCREASE_LIABILITY", _provider_stats);

          // These cells use the closing snapshot directly, with no has_data fallback.
          AddCurrency("NR_CREDIT", MailingReport.liabilities_to.nr_buckets);
          AddCurrency("NR_BALANCE", MailingReport.liabilities_to.nr_balance);
          AddString("EXCHANGE_POINTS", MailingReport.liabilities_to.ex_points.ToString(false));
          AddString("TIER_POINTS", MailingReport.liabilities_to.tier_points.ToString(false));

          // Each increase is closing minus opening. For example, an nr_balance of 400 against 300
          // shows 100.
          AddCurrency("NR_INCREASE_BALANCE", (Currency)(MailingReport.liabilities_to.nr_balance - MailingReport.liabilities_from.nr_balance));
          AddCurrency("NR_INCREASE_BUCKET", (Currency)(MailingReport.liabilities_to.nr_buckets - MailingReport.liabilities_from.nr_buckets));

          // Point differences are converted to Currency and formatted with ToString(false), like
          // the point totals.
          Currency _ex_points = (Currency)(MailingReport.liabilities_to.ex_points - MailingReport.liabilities_from.ex_points);
          Currency _tier__points = (Currency)(MailingReport.liabilities_to.tier_points - MailingReport.liabilities_from.tier_points);
          AddString("EXCHANGE_INCREASE_POINTS", _ex_points.ToString(false));
          AddString("TIER_INCREASE_POINTS", _tier__points.ToString(false));

          // Marks the liability markers as filled, so the default layout is skipped.
          _liabilities_done = true;
        }
      }

      // Default
      if (!_liabilities_done)
      {
        // The default layout runs when ShowBucketsLiability is off, or when it is on but
        // SystemMode is none of 0, 1 or 4. Here each title ends with a colon.
        SetParameterValue("@HEADER_FOR_LIABILITIES", Resource.String("STR_VOUCHER_EMAIL_LIABILITIES") + ":");
        SetParameterValue("@HEADER_FOR_INCREASE_LIABILITIES", Resource.String("STR_VOUCHER_EMAIL_LIABILITIES_INCREASE") + ":");
        SetParameterValue("@TITLE_LIABILITY", Resource.String("STR_VOUCHER_EMAIL_NON_REDEEMABLE") + ":");
        SetParameterValue("@INCREASE_TITLE_LIABILITY", Resource.String("STR_VOUCHER_EMAIL_NON_REDEEMABLE") + ":");

        // These keep the closing totals, or 0 when there is no closing snapshot, for the increase
        // step below.
        Currency _re_liab;
        Currency _nre_liab;

        if (MailingReport.liabilities_to.has_data)
        {
          // The redeemable total is the promotional redeemable balance plus the redeemable
          // balance. The non-redeemable total is the promotional non-redeemable balance alone.
          _re_liab = (Currency)(MailingReport.liabilities_to.promo_re_balance + MailingReport.liabilities_to.re_balance);
          _nre_liab = MailingReport.liabilities_to.promo_nr_balance;

          AddCurrency("LIABILITIES_DATE_TO_RE", _re_liab);
          AddCurrency("LIABILITIES_DATE_TO_NR", _nre_liab);
        }
        else
        {
          _re_liab = 0;
          _nre_liab = 0;
          AddString("LIABILITIES_DATE_TO_RE", "---");
          AddString("LIABILITIES_DATE_TO_NR", "---");
        }

        // Same rule as above: an increase is shown only when both the opening and closing
        // snapshots have data.
        if (MailingReport.liabilities_from.has_data && MailingReport.liabilities_to.has_data)
        {
          // These four locals hold the opening totals and the two differences.
          Currency _re_liab2;
          Currency _nre_liab2;
          Currency _re_liab_increase2;
          Currency _nre_liab_increase2;

          _re_liab2 = (Currency)(MailingReport.liabilities_from.promo_re_balance + MailingReport.liabilities_from.re_balance);
          _nre_liab2 = MailingReport.liabilities_from.promo_nr_balance;

          // For example, a closing redeemable total of 350 against an opening 300 gives an
          // increase of 50.
          _re_liab_increase2 = (Currency)(_re_liab - _re_liab2);
          _nre_liab_increase2 = (Currency)(_nre_liab - _nre_liab2);

          AddCurrency("LIABILITIES_INCREASE_RE", _re_liab_increase2);
          AddCurrency("LIABILITIES_INCREASE_NR", _nre_liab_increase2);

        }
        else
        {
          AddString("LIABILITIES_INCREASE_RE", "---");
          AddString("LIABILITIES_INCREASE_NR", "---");
        }

        // These are blanked so that the @LIABILITY and @INCREASE_LIABILITY markers do not appear
        // in the mail.
        SetParameterValue("@LIABILITY", String.Empty);
        SetParameterValue("@INCREASE_LIABILITY", String.Empty);
      }

      // The site jackpot amount is filled in every configuration.
      AddCurrency("CASHIER_SITE_JACKPOT_AMOUNT", MailingReport.site_jackpot);

      // Each occupancy figure carries an is_set flag. If the flag is unset, the value is replaced
      // by the "unavailable" label rather than printed as zero.
      AddString("OCCUPATION_SESSIONS", MailingReport.occupation.is_set_num_opened_sessions ? MailingReport.occupation.num_opened_sessions.ToString() : Resource.String("STR_MAILING_UNAVAILABLE_DATA"));
      // Each of these follows the same is_set fallback as the sessions figure above.
      AddString("OCCUPATION_NOW", MailingReport.occupation.is_set_now ? MailingReport.occupation.now.ToString() : Resource.String("STR_MAILING_UNAVAILABLE_DATA"));
      AddString("OCCUPATION_LAST_HOUR", MailingReport.occupation.is_set_last_hour ? MailingReport.occupation.last_hour.ToString() : Resource.String("STR_MAILING_UNAVAILABLE_DATA"));
      AddString("OCCUPATION_TILL_NOW", MailingReport.occupation.is_set_till_now ? MailingReport.occupation.till_now.ToString() : Resource.String("STR_MAILING_UNAVAILABLE_DATA"));

      // The three capacity counts are filled as integers, straight from the snapshot.
      AddInteger("CAPACITY_SESSIONS_MALES", MailingReport.capacity_stats.male_capacity);
      AddInteger("CAPACITY_SESSIONS_FEMALES", MailingReport.capacity_stats.female_capacity);
      AddInteger("CAPACITY_SESSIONS_ANONYMOUS", MailingReport.capacity_stats.anonymous_capacity);
      // The total is the sum of the three categories, so the shown parts always add up to it.
      AddInteger("CAPACITY_SESSIONS_TOTAL", MailingReport.capacity_stats.male_capacity
                                            + MailingReport.capacity_stats.female_capacity
                                            + MailingReport.capacity_stats.anonymous_capacity);


      // These account counts are filled unconditionally. The inactive count and the record total
      // appear only in the optional rows below.
      AddInteger("ACCOUNTS_SESSIONS_CREATED", MailingReport.accounts_stats.accounts_created);
      AddInteger("ACCOUNTS_SESSIONS_ACTIVE30", MailingReport.accounts_stats.accounts_active30);
      AddInteger("ACCOUNTS_SESSIONS_ACTIVE90", MailingReport.accounts_stats.accounts_active90);
      AddInteger("ACCOUNTS_SESSIONS_ACTIVE180", MailingReport.accounts_stats.accounts_active180);

      // The optional rows carry their own markers. They are inserted before the counts are added
      // so the counts land in them.
      if (GeneralParam.GetBoolean("Mailing", "CashReport.IncludeTotalNumberOfAccounts", false))
      {
        // Two table rows whose value cells are the markers @ACCOUNTS_SESSION_INACTIVE and
        // @ACCOUNTS_SESSION_TOTAL.
        _accounts_stats = "<tr>";
        _accounts_stats += "<td>" + Resource.String("STR_MAILING_CASH_SUMMARY_ACCOUNTS_INACTIVE") + ":</td>" + "<td align=\"right\">@ACCOUNTS_SESSION_INACTIVE</td>";
        _accounts_stats += "</tr>";

        _accounts_stats += "<tr>";
        _accounts_stats += "<td>" + Resource.String("STR_MAILING_CASH_SUMMARY_ACCOUNTS_RECORDS") + ":</td>" + "<td align=\"right\">@ACCOUNTS_SESSION_TOTAL</td>";
        _accounts_stats += "</tr>";

        // Inserting the rows first creates the markers that the two AddInteger calls below fill.
        SetParameterValue("@ACCOUNTS_SESSION_DATA", _accounts_stats);

        AddInteger("ACCOUNTS_SESSION_INACTIVE", MailingReport.accounts_stats.accounts_inactive);
        // The record total is active30 + active90 + active180 + inactive. For example, 10 + 20 +
        // 30 + 40 = 100.
        AddInteger("ACCOUNTS_SESSION_TOTAL", MailingReport.accounts_stats.accounts_active30 + MailingReport.accounts_stats.accounts_active90 + MailingReport.accounts_stats.accounts_active180 + MailingReport.accounts_stats.accounts_inactive);
      }
      else
      {
        // With the setting off, the marker is emptied so that neither optional row appears.
        AddString("ACCOUNTS_SESSION_DATA", String.Empty);
      }

      // The running total is formatted as one more provider block named "Total:".
      _total_provider_stats.name = "Total:";
      // The accumulator starts at zero, so the Total block shows 0 values when there are no
      // providers.
      _total_provider_stats.played = 0;
      _total_provider_stats.netwin = 0;
      _total_provider_stats.num_terminals = 0;

      // Provider blocks are appended here in the order of MailingReport.provider_stats.
      _provider_stats = "";
      // This is only indentation for the generated HTML rows.
      _empty_line = "          ";

      // With an empty provider list, only the Total block appears, with all values at 0.
      foreach (TYPE_MAILING_PROVIDER_STATS _provider in MailingReport.provider_stats)
      {
        // A provider with no terminals shows an average of 0 instead of dividing by zero. For
        // example, netwin 1,200 over 4 terminals gives 300.
        _avg_netwin = _provider.num_terminals > 0 ? _provider.netwin / _provider.num_terminals : 0;
        // Hold is netwin divided by played, and 0 when nothing was played. For example, 500 /
        // 10,000 = 0.05.
        _hold = _provider.played > 0 ? _provider.netwin / _provider.played : 0.00m;

        // Save stats for provider detail
        _total_provider_stats.played += _provider.played;
        _total_provider_stats.netwin += _provider.netwin;
        _total_provider_stats.num_terminals += _provider.num_terminals;

        // Detail
        _total_played_greeting = String.Concat(_empty_line,
                                               "<tr>", Environment.NewLine,
                                               _empty_line, "  <td colspan=\"2\"><b>", _provider.name, "</b></td>", Environment.NewLine,
                                               _empty_line, "</tr>", Environment.NewLine,
                                               _empty_line, "<tr>", Environment.NewLine,
                                               _empty_line, "  <td>", _played_header, "</td>", Environment.NewLine,
                                               _empty_line, "  <td align=\"right\">", _provider.played, "</td>", Environment.NewLine,
                                               _empty_line, "</tr>", Environment.NewLine,
                                               _empty_line, "<tr>", Environment.NewLine,
                                               _empty_line, "  <td>", _netwin_header, "</td>", Environment.NewLine,
                                               _empty_line, "  <td align=\"right\">", _provider.netwin, "</td>", Environment.NewLine,
                                               _empty_line, "</tr>", Environment.NewLine,
                                               _empty_line, "<tr>", Environment.NewLine,
                                               _empty_line, "  <td>", _avg_netwin_header, "</td>", Environment.NewLine,
                                               _empty_line, "  <td align=\"right\">", _avg_netwin, "</td>", Environment.NewLine,
                                               _empty_line, "</tr>", Environment.NewLine,
                                               _empty_line, "<tr>", Environment.NewLine,
                                               _empty_line, "  <td>", _num_terminals_header, "</td>", Environment.NewLine,
                                               _empty_line, "  <td align=\"right\">", _provider.num_terminals, "</td>", Environment.NewLine,
                                               _empty_line, "</tr>", Environment.NewLine,
                                               _empty_line, "<tr>", Environment.NewLine,
                                               _empty_line, "  <td>", _hold_header, "</td>", Environment.NewLine,
                                               _empty_line, "  <td align=\"right\">", _hold.ToString(), "</td>", Environment.NewLine,
                                               _empty_line, "</tr>", Environment.NewLine);

        // Appends this provider's block after the previous ones.
        _provider_stats += _total_played_greeting;
      }

      // Totals
      _avg_netwin = _total_provider_stats.num_terminals > 0 ? _total_provider_stats.netwin / _total_provider_stats.num_terminals : 0;
      // The total hold is summed netwin over summed played, so a provider with more play weighs
      // more.
      _hold = _total_provider_stats.played > 0 ? _total_provider_stats.netwin / _total_provider_stats.played : 0;

      // Uses the same layout as each provider block, with the name "Total:".
      _total_played_greeting = String.Concat(_empty_line,
                                             "<tr>", Environment.NewLine,
                                             _empty_line, "  <td colspan=\"2\"><b>", _total_provider_stats.name, "</b></td>", Environment.NewLine,
                                             _empty_line, "</tr>", Environment.NewLine,
                                             _empty_line, "<tr>", Environment.NewLine,
                                             _empty_line, "  <td>", _played_header, "</td>", Environment.NewLine,
                                             _empty_line, "  <td align=\"right\">", _total_provider_stats.played, "</td>", Environment.NewLine,
                                             _empty_line, "</tr>", Environment.NewLine,
                                             _empty_line, "<tr>", Environment.NewLine,
                                             _empty_line, "  <td>", _netwin_header, "</td>", Environment.NewLine,
                                             _empty_line, "  <td align=\"right\">", _total_provider_stats.netwin, "</td>", Environment.NewLine,
                                             _empty_line, "</tr>", Environment.NewLine,
                                             _empty_line, "<tr>", Environment.NewLine,
                                             _empty_line, "  <td>", _avg_netwin_header, "</td>", Environment.NewLine,
                                             _empty_line, "  <td align=\"right\">", _avg_netwin, "</td>", Environment.NewLine,
                                             _empty_line, "</tr>", Environment.NewLine,
                                             _empty_line, "<tr>", Environment.NewLine,
                                             _empty_line, "  <td>", _num_terminals_header, "</td>", Environment.NewLine,
                                             _empty_line, "  <td align=\"right\">", _total_provider_stats.num_terminals, "</td>", Environment.NewLine,
                                             _empty_line, "</tr>", Environment.NewLine,
                                             _empty_line, "<tr>", Environment.NewLine,
                                             _empty_line, "  <td>", _hold_header, "</td>", Environment.NewLine,
                                             _empty_line, "  <td align=\"right\">", _hold.ToString(), "</td>", Environment.NewLine,
                                             _empty_line, "</tr>", Environment.NewLine);

      // The Total block is appended last, after all provider blocks.
      _provider_stats += _total_played_greeting;

      // One marker receives every provider block together with the Total block.
      SetParameterValue("@PROVIDER_STATS", _provider_stats);

      // This must come after the totals are computed, because it reuses _avg_netwin and _hold as
      // set for the totals.
      _machines_stats = String.Concat(_empty_line,
                                      "<tr>", Environment.NewLine,
                                      _empty_line, "  <td>", _played_header, "</td>", Environment.NewLine,
                                      _empty_line, "  <td align=\"right\">", _total_provider_stats.played, "</td>", Environment.NewLine,
                                      _empty_line, "</tr>", Environment.NewLine,
                                      _empty_line, "<tr>", Environment.NewLine,
                                      _empty_line, "  <td>", _netwin_header, "</td>", Environment.NewLine,
                                      _empty_line, "  <td align=\"right\">", _total_provider_stats.netwin, "</td>", Environment.NewLine,
                                      _empty_line, "</tr>", Environment.NewLine,
                                      _empty_line, "<tr>", Environment.NewLine,
                                      _empty_line, "  <td>", _avg_netwin_header, "</td>", Environment.NewLine,
                                      _empty_line, "  <td align=\"right\">", _avg_netwin, "</td>", Environment.NewLine,
                                      _empty_line, "</tr>", Environment.NewLine,
                                      _empty_line, "<tr>", Environment.NewLine,
                                      _empty_line, "  <td>", _num_terminals_header, "</td>", Environment.NewLine,
                                      _empty_line, "  <td align=\"right\">", _total_provider_stats.num_terminals, "</td>", Environment.NewLine,
                                      _empty_line, "</tr>", Environment.NewLine,
                                      _empty_line, "<tr>", Environment.NewLine,
                                      _empty_line, "  <td>", _hold_header, "</td>", Environment.NewLine,
                                      _empty_line, "  <td align=\"right\">", _hold.ToString(), "</td>", Environment.NewLine,
                                      _empty_line, "</tr>", Environment.NewLine);

      // This block has the same rows as the Total block but without the name row.
      SetParameterValue("@TOTAL_MACHINES_STATS", _machines_stats);

      // This accumulates gaming-table drop in the national currency for the optional day summary.
      _cajon_result = 0;
      // Rebuilt from empty. Nothing from earlier use is kept.
      _gt_stats = "";

      int _count_currency;
      string _national_currency;

      // The national ISO code decides both which format is used and whether the drop needs
      // conversion.
      _national_currency = WELVOLIA.Common.CurrencyExchange.GetNationalCurrency();
      // Counts only the currency blocks that are written, not every table entry.
      _count_currency = 0;
      // Tables in currencies that are not enabled are skipped entirely. They add no rows and
      // contribute nothing to the drop summary.
      foreach (TYPE_MAILING_REPORT_GT_STATS _gt_data in MailingReport.gt_stats)
      {
        // Cleared when the table's ISO code is not in gt_currencies_enabled, so the whole block is
        // skipped.
        var _increment = true;
        // Exclude GT if its currency is not enabled
        if (!MailingReport.gt_currencies_enabled.Contains(_gt_data.iso_code))
        {
          _increment = false;
        }

        if (_increment)
        {
          // A spacer row goes only between currency blocks, never before the first one.
          if (_count_currency > 0)
          {
            _gt_stats = _gt_stats + _empty_line + "<tr><td>&nbsp;</td></tr>" + Environment.NewLine;
          }


          // The table result is game profit plus drop. For example, 300 + 2,000 = 2,300.
          Currency _result_chips = (Currency)(_gt_data.game_profit + _gt_data.total_drop);


          // By default, amounts use Currency.ToString(true). The branch below replaces them for
          // foreign currencies.
          string _cash_in_chips_str = _gt_data.input_chips.ToString(true);
          string _cash_out_chips_str = _gt_data.output_chips.ToString(true);
          string _game_profit_str = _gt_data.game_profit.ToString(true);
          string _total_drop_str = _gt_data.total_drop.ToString(true);
          string _result_chips_str = _result_chips.ToString(true);

          // Amounts in a foreign currency are formatted with their own ISO code rather than the
          // national format.
          if (_gt_data.iso_code != _national_currency)
          {
            // Currency.Format formats the decimal value with the table's own ISO code.
            _cash_in_chips_str = Currency.Format((Decimal)_gt_data.input_chips, _gt_data.iso_code);
            _cash_out_chips_str = Currency.Format((Decimal)_gt_data.output_chips, _gt_data.iso_code);
            _game_profit_str = Currency.Format((Decimal)_gt_data.game_profit, _gt_data.iso_code);
            _total_drop_str = Currency.Format((Decimal)_gt_data.total_drop, _gt_data.iso_code);
            _result_chips_str = Currency.Format((Decimal)_result_chips, _gt_data.iso_code);
          }

          // One currency block has five rows: chips in, chips out, game profit, drop and result.
          _gt_stats = _gt_stats + _empty_line + "<tr>" + Environment.NewLine +
                        _empty_line + "  <td>" + Resource.String("STR_UC_BANK_MOVEMENTS_SUMMARY_CASH_IN_CHIPS") + "</td>" + Environment.NewLine +
                        _empty_line + "  <td align=\"right\">" + _cash_in_chips_str + "</td>" + Environment.NewLine +
                      _empty_line + "</tr>" + Environment.NewLine +
                      _empty_line + "<tr>" + Environment.NewLine +
                        _empty_line + "  <td>" + Resource.String("STR_UC_BANK_MOVEMENTS_SUMMARY_CASH_OUT_CHIPS") + "</td>" + Environment.NewLine +
                        _empty_line + "  <td align=\"right\">" + _cash_out_chips_str + "</td>" + Environment.NewLine +
                      _empty_line + "</tr>" + Environment.NewLine +
                      _empty_line + "<tr>" + Environment.NewLine +
                        _empty_line + "  <td>" + Resource.String("STR_VOUCHER_OVERVIEW_GAME_PROFIT") + "</td>" + Environment.NewLine +
                        _empty_line + "  <td align=\"right\">" + _game_profit_str + "</td>" + Environment.NewLine +
                      _empty_line + "</tr>" + Environment.NewLine +
                      _empty_line + "<tr>" + Environment.NewLine +
                        _empty_line + "  <td>" + Resource.String("STR_GAMING_TABLE_REPORT_DROP") + "</td>" + Environment.NewLine +
                        _empty_line + "  <td align=\"right\">" + _total_drop_str + "</td>" + Environment.NewLine +
                      _empty_line + "</tr>" + Environment.NewLine +
                      _empty_line + "<tr>" + Environment.NewLine +
                        _empty_line + "  <td>" + Resource.String("STR_VOUCHER_CAGESESSIONREPORT_RESULT") + "</td>" + Environment.NewLine +
                        _empty_line + "  <td align=\"right\">" + _result_chips_str + "</td>" + Environment.NewLine;

          // This counts only blocks actually written, which drives the spacer row above.
          _count_currency++;

          // National-currency drop is added as is. Foreign drop is converted first through
          // ApplyExchange at the rate read for the table's currency, and its GrossAmount is added.
          if (_gt_data.iso_code == _national_currency)
          {
            // Drop already in national currency is added without conversion.
            _cajon_result += _gt_data.total_drop;
          }
          else
          {
            WELVOLIA.CommonA.CurrencyExchange _currency_exchage;
            CurrencyExchangeResult _result_exchange = new CurrencyExchangeResult();

            // Reads the exchange settings of type CURRENCY for this table's ISO code into
            // _currency_exchage.
            WELVOLIA.CommonA.CurrencyExchange.ReadCurrencyExchange(Bralavia.Enums.CurrencyExchangeType.CURRENCY, _gt_data.iso_code, out _currency_exchage);

            // ApplyExchange converts the drop, and only GrossAmount from the result is added to
            // the total.
            _currency_exchage.ApplyExchange((Decimal)_gt_data.total_drop, out _result_exchange);
            _cajon_result += _result_exchange.GrossAmount;
          }
        }
      }
      // Set even when no table qualifies, in which case the marker receives an empty string.
      SetParameterValue("@TOTAL_GAMING_TABLE_STATS", _gt_stats);

      // CAGE SUMMARY
      if (GeneralParam.GetBoolean("Mailing", "CageSummaryMode", false))
      {
        // The summary table has three rows whose values are the markers
        // @SUMMARY_CASHIER_RESULT_AMOUNT, @SUMMARY_GAMING_TABLE_DROP and @SUMMARY_RESULT.
        _gt_stats = "<b>" + Resource.String("STR_VOUCHER_EMAIL_WORKING_DAY_SUMMARY") + ":</b>";
        _gt_stats += "<table width=\"100%\" cellspacing=\"0\" cellpadding =\"2\">";
        _gt_stats += "<tr>";
        _gt_stats += "<td>" + Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_TOTAL_CASH_DESK") + "</td>" + "<td align=\"right\">@SUMMARY_CASHIER_RESULT_AMOUNT</td>";
        _gt_stats += "</tr>";

        _gt_stats += "<tr>";
        _gt_stats += "<td>" + Resource.String("STR_GAMING_TABLE_REPORT_DROP")
                          + "</td>"
                          + "<td align=\"right\">@SUMMARY_GAMING_TABLE_DROP</td>";
        _gt_stats += "</tr>";

        _gt_stats += "<tr>";
        _gt_stats += "<td>" + Resource.String("STR_VOUCHER_CAGESESSIONREPORT_RESULT") + "</td>"
                          + "<td align=\"right\">@SUMMARY_RESULT</td>";
        _gt_stats += "</tr>";
        _gt_stats += "</table>";

        _gt_stats += "<br />";

        // The summary HTML must be inserted before the three AddCurrency calls below, which fill
        // its markers.
        SetParameterValue("@SUMMARY_DATA", _gt_stats);

        // Reuses the cashier result that was already shown earlier in the mail.
        AddCurrency("SUMMARY_CASHIER_RESULT_AMOUNT", MailingReport.cashier_result);
        // Shows the drop total from the gaming-table loop, with foreign drop already converted.
        AddCurrency("SUMMARY_GAMING_TABLE_DROP", _cajon_result);
        // The day result is the cashier result plus the table drop converted to national currency.
        // For example, 5,000 + 2,000 = 7,000.
        AddCurrency("SUMMARY_RESULT", (Currency)(MailingReport.cashier_result + _cajon_result));
      }
      else
      {
        // With the summary off, the marker is emptied so that no summary appears.
        AddString("SUMMARY_DATA", String.Empty);
      }
    }
  } // StatsMailingReport

} // WELVOLIA.Common
