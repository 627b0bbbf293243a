/*
 * Builds the HTML body of a coin-in email report from a list of report rows. Each constructor
 * loads an HTML template through Resource and fills in any missing period bounds. It passes the
 * period and the column header texts to AddString, renders one table row per record with
 * GetDetailCell, and puts the rows in place of the @ROWS marker in VoucherHTML. The first
 * constructor takes the period from the first row and shows one name column; the second takes the
 * period as arguments and adds a site id column.
 */
namespace WELVOLIA.Common
{
  public class CoinInReport : Email
  {
    /// <summary>
    /// Reads the period from the first element, so the list must hold at least one row; the dates
    /// on later rows are ignored.
    /// </summary>
    public CoinInReport(System.Collections.Generic.IList<TYPE_MAILING_COIN_IN_REPORT> coinInReports)
    {
      System.Text.StringBuilder _rows;
      System.DateTime _dateTimeTo;
      System.DateTime _dateTimeFrom;

      _rows = new System.Text.StringBuilder();
      _dateTimeTo = coinInReports[0].date_to;
      _dateTimeFrom = coinInReports[0].date_from;

      // Initialised with "en" before the template is fetched on the next step.
      Resource.Init("en");

      VoucherHTML = Resource.StringNoVoucherMode("HourlyEmailReport");

      // A MinValue start means none was given, so TodayOpening is used instead.
      if (coinInReports[0].date_from == System.DateTime.MinValue)
      {
        _dateTimeFrom = WELVOLIA.CommonA.Misc.TodayOpening();
      }

      // With no end given, the current local time truncated to the hour is used, e.g. 14:37
      // becomes 14:00.
      if (coinInReports[0].date_to == System.DateTime.MinValue)
      {
        _dateTimeTo = new System.DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day, System.DateTime.Now.Hour, 0, 0);
      }

      // The "g" format gives the short date and short time of the current culture.
      this.AddString("DATE_FROM", _dateTimeFrom.ToString("g"));
      this.AddString("DATE_TO", _dateTimeTo.ToString("g"));
      this.AddString("HSITENAME", "Name");
      this.AddString("HLASTREPORTEDDATE", "Last Reported Date");
      this.AddString("HCOININ", "Coin In");
      this.AddString("HTAKEOUTPCT", "Take Out %");
      this.AddString("HTAKEOUTCURRENCY", "Take Out ($)");
      this.AddString("HTAKEOUTPERUNIT", "Take Out per Unit");
      this.AddString("HFREEPLAY", "Free Play ($)");
      this.AddString("HHEADCOUNT", "Head Count");

      foreach (TYPE_MAILING_COIN_IN_REPORT _row in coinInReports)
      {
        int _temp;
        // A null or non-numeric site_id leaves _temp at 0, so only an id that parses to 9999 sets
        // _terminal.
        System.Int32.TryParse(_row.site_id, out _temp);

        bool _terminal = (_temp == 9999);
        // An empty name falls back to the "Site"/"Name" general parameter.
        string _sitename = (string.IsNullOrEmpty(_row.site_name)) ? GeneralParam.GetString("Site", "Name") : _row.site_name;

        _rows.AppendLine("<tr>");
        _rows.AppendLine(GetDetailCell("left", _sitename, true));
        // Rows flagged _terminal show an empty last reported date.
        _rows.AppendLine(GetDetailCell("left", _terminal ? string.Empty : _row.last_reported_date.ToString("g"), true));

        _rows.AppendLine(GetDetailCell("right", _row.coinin.ToString(), false));
        // Rounded to two decimals, e.g. 12.3456 becomes "12.35 %".
        _rows.AppendLine(GetDetailCell("right", System.Convert.ToString(System.Math.Round(_row.take_out_percentage, 2)) + " %", false));

        _rows.AppendLine( GetDetailCell("right", _row.take_out_win.ToString(), false));
        _rows.AppendLine(GetDetailCell("right", _row.take_out_win_per_unit.ToString(), false));

        _rows.AppendLine(GetDetailCell("right", _row.free_play.ToString(), false));
        _rows.AppendLine(GetDetailCell("right", _row.head_count.ToString(), false));

        _rows.AppendLine("</tr>");
      }

      string _contentRows = _rows.ToString();

      // Replace substitutes every @ROWS occurrence in the template with the built rows.
      VoucherHTML = VoucherHTML.Replace("@ROWS", _contentRows);
    }


    /// <summary>
    /// The period comes from the arguments, so an empty list gives a table with no rows.
    /// </summary>
    public CoinInReport(System.Collections.Generic.IList<TYPE_MAILING_COIN_IN_REPORT> coinInReports, System.DateTime dateTimeFrom, System.DateTime dateTimeTo)
    {
      Resource.Init("en");

      VoucherHTML = Resource.StringNoVoucherMode("HourlyEmailMultiSiteReport");

      if (dateTimeFrom == System.DateTime.MinValue)
      {
        dateTimeFrom = WELVOLIA.CommonA.Misc.TodayOpening();
      }

      if (dateTimeTo == System.DateTime.MinValue)
      {
        dateTimeTo = new System.DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day, System.DateTime.Now.Hour, 0, 0);
      }

      System.Text.StringBuilder _rows = new System.Text.StringBuilder();
      // Unlike the first constructor, the end is truncated to the hour even when supplied, e.g.
      // 09:45 shows as 09:00; the start is shown as given.
      System.DateTime _dateToFormatted = new System.DateTime(dateTimeTo.Year, dateTimeTo.Month, dateTimeTo.Day, dateTimeTo.Hour, 0, 0);

      this.AddString("DATE_FROM", dateTimeFrom.ToString("g"));
      this.AddString("DATE_TO", _dateToFormatted.ToString("g"));
      // This template has separate id and name columns, headed "Site" and "Name".
      this.AddString("HSITENAME", "Site");
      this.AddString("HSITE", "Name");
      this.AddString("HLASTREPORTEDDATE", "Last Reported Date");
      this.AddString("HCOININ", "Coin In");
      this.AddString("HTAKEOUTPCT", "Take Out %");
      this.AddString("HTAKEOUTCURRENCY", "Take Out ($)");
      this.AddString("HTAKEOUTPERUNIT", "Take Out per Unit");
      this.AddString("HFREEPLAY", "Free Play ($)");
      this.AddString("HHEADCOUNT", "Head Count");

      foreach (TYPE_MAILING_COIN_IN_REPORT _row in coinInReports)
      {
        int _temp;
        System.Int32.TryParse(_row.site_id, out _temp);
        bool _terminal = (_temp == 9999);

        _rows.AppendLine("<tr>");
        // The site id is centred and left blank for _terminal rows.
        _rows.AppendLine(GetDetailCell("center", (_terminal) ? string.Empty : _row.site_id, true));
        // No fallback for an empty site name here, unlike the first constructor.
        _rows.AppendLine(GetDetailCell("left", _row.site_name, true));
        _rows.AppendLine(GetDetailCell("left", _terminal ? string.Empty : _row.last_reported_date.ToString("g"), true));

        _rows.AppendLine(GetDetailCell("right", _row.coinin.ToString(), false));
        _rows.AppendLine(GetDetailCell("right", System.Convert.ToString(System.Math.Round(_row.take_out_percentage, 2)) + " %", false));

        _rows.AppendLine( GetDetailCell("right", _row.take_out_win.ToString(), false));
        _rows.AppendLine(GetDetailCell("right", _row.take_out_win_per_unit.ToString(), false));

        _rows.AppendLine(GetDetailCell("right", _row.free_play.ToString(), false));
        _rows.AppendLine(GetDetailCell("right", _row.head_count.ToString(), false));

        _rows.AppendLine("</tr>");
      }

      string _contentRows = _rows.ToString();

      VoucherHTML = VoucherHTML.Replace("@ROWS", _contentRows);
    }

    /// <summary>
    /// Wraps the value in a td with the given text-align, e.g. ("right", "12", false) gives &lt;td
    /// style="text-align:right"&gt;12&lt;/td&gt;; bold cells add a b element inside.
    /// </summary>
    private string GetDetailCell(string alignment, string value, bool isBold)
    {
      string _detailItem = string.Empty;

      if (isBold)
      {
        _detailItem = string.Format("<td style=\"text-align:{0}\"><b>{1}</b></td>", alignment, value);
        
      }
      else
      {
        _detailItem = string.Format("<td style=\"text-align:{0}\">{1}</td>", alignment, value);
      }

      return _detailItem;

    } 
  } // class CoinInReport
} // WELVOLIA.Common
