/*
 * Keeps draw prize offers ("happy hours") in an in-memory DataTable and computes the prize factor
 * N / M that applies to an account at a given time. DrawOfferList owns the table and its DataSet.
 * AddOffer builds each row's composite key and rejects duplicates. GetOffer copies a row into a
 * read-only DrawOffer, and ToXml and FromXml move the whole table to and from XML through Misc.
 * Email writes the inherited VoucherHTML to a file, and CoinInReport fills that HTML from resource
 * templates with coin-in figures for one site or a table of many sites.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Windows.Forms;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Read-only snapshot of one offer row; the fields are internal so DrawOfferList.GetOffer can
  /// fill them directly, and changing them does not touch the table.
  /// </summary>
  public class DrawOffer
  {
    /// <summary>
    /// Composite key built by AddOffer, for example "20130310-15-18" for a single day or
    /// "002-09-12" for a weekday mask.
    /// </summary>
    internal String  m_key;
    /// <summary>
    /// Together with m_m gives the prize factor N / M; an M of zero yields a factor of 0, not a
    /// division error.
    /// </summary>
    internal Int32   m_n;
    internal Int32   m_m;
    internal DrawGenderFilter m_gender_filter;
    /// <summary>
    /// Bit mask of 1 &lt;&lt; DayOfWeek values; 0 means the offer applies only on m_day.
    /// </summary>
    internal Int32   m_weekday;
    internal DateTime m_day;
    internal Int32  m_time_from;
    internal Int32  m_time_to;

    public String Key
    {
      get
      {
        return m_key;
      }
    }

    public Int32 N
    {
      get
      {
        return m_n;
      }
    }

    public Int32 M
    {
      get
      {
        return m_m;
      }
    }

    public DrawGenderFilter GenderFilter
    {
      get
      {
        return m_gender_filter;
      }
    }

    public Int32 Weekday
    {
      get
      {
        return m_weekday;
      }
    }

    public DateTime Day
    {
      get
      {
        return m_day;
      }
    }

    public Int32 TimeFrom
    {
      get
      {
        return m_time_from;
      }
    }

    public Int32 TimeTo
    {
      get
      {
        return m_time_to;
      }
    }

  }

  /// <summary>
  /// Owns one DataSet holding one table of offers; Init, called by the constructor, must build the
  /// schema before any other member touches m_offer.
  /// </summary>
  public class DrawOfferList
  {
    DataTable m_offer;
    DataSet m_ds;

    #region Constructor

    public DrawOfferList()
    {
      Init();
    }

    #endregion

    #region Public methods

    /// <param name="N">Total number of tickets</param>
    /// <param name="M">Total number of tickets with prize</param>
    /// <param name="Weekday">
    /// Weekday bit mask (1 << DayOfWeek: 1 == SUNDAY, 2 == MONDAY, ... 64 == SATURDAY);
    ///   it value 0     no checking by weekday
    /// </param>
    /// <param name="Day">Only used if weekday is ZERO. Happy hour in a concrete day</param>
    /// <param name="TimeFrom">Happy hour starting time</param>
    /// <param name="TimeTo">Happy hour finishing time</param>
    /// <returns>null if already exists, the key</returns>
    public string AddOffer(Int32 N,
                           Int32 M,
                           DrawGenderFilter GenderFilter,
                           Int32 Weekday,
                           DateTime Day,
                           Int32 TimeFrom,
                           Int32 TimeTo)
    {
      // The row is filled before the key is known; on a duplicate it is simply dropped without
      // being added.
      DataRow _new_row;
      _new_row = m_offer.NewRow();
      _new_row["N"] = N;
      _new_row["M"] = M;
      _new_row["GenderFilter"] = GenderFilter;
      _new_row["Weekday"] = Weekday;
      // Day is stored as text and read back by DateTimeParse, which keeps only the part before any
      // 'T'.
      _new_row["Day"] = Day.ToString("yyyy-MM-dd");
      _new_row["TimeFrom"] = TimeFrom;
      _new_row["TimeTo"] = TimeTo;

      // Key is the date (Weekday 0) or the three-digit mask, then the two-digit hours, then the
      // filter's integer value unless it is ALL; e.g. Weekday 2, 9 to 12, ALL gives "002-09-12".
      // When Weekday is nonzero, Day is not in the key, so two offers that differ only in Day
      // collide.
      String _key;
      _key = "";
      if (Weekday == 0)
      {
        _key += Day.ToString("yyyyMMdd");
      }
      else
      {
        _key += Weekday.ToString("000");
      }
      _key += "-" + TimeFrom.ToString("00") + "-" + TimeTo.ToString("00");
      if ( GenderFilter != DrawGenderFilter.ALL )
      {
        _key += "-" + (Int32)GenderFilter;
      }
      _new_row["Key"] = _key;

      // Key is the table's primary key, so Rows.Add would throw on a duplicate; this check returns
      // null instead.
      if (SeekOffer(_key) != null)
      {
        return null;
      }

      m_offer.Rows.Add(_new_row);

      return _key;
    }

    /// <summary>
    /// An unknown key is ignored.
    /// </summary>
    public void RemoveOffer(string Key)
    {
      DataRow _row;

      _row = SeekOffer(Key);
      if (_row != null)
      {
        _row.Delete();
        // AcceptChanges removes the row marked deleted from Rows, so Count and index positions
        // used by GetOffer stay consistent; it also commits every other pending change in the
        // table.
        m_offer.AcceptChanges();
      }
    } // RemoveOffer

    /// <summary>
    /// Index is the position in Rows; out-of-range values return null instead of throwing.
    /// </summary>
    public DrawOffer GetOffer(Int32 Index)
    {
      DataRow _row;
      DrawOffer _offer;

      if (Index >= m_offer.Rows.Count || Index < 0)
      {
        return null;
      }

      _row = m_offer.Rows[Index];

      _offer = new DrawOffer();

      _offer.m_key = (String)_row["Key"];
      _offer.m_n = (Int32)_row["N"];
      _offer.m_m = (Int32)_row["M"];
      _offer.m_gender_filter = (DrawGenderFilter)_row["GenderFilter"];
      _offer.m_weekday = (Int32)_row["Weekday"];
      _offer.m_day = DateTimeParse((String)_row["Day"]);
      _offer.m_time_from = (Int32)_row["TimeFrom"];
      _offer.m_time_to = (Int32)_row["TimeTo"];

      return _offer;
    } // GetOffer

    /// <summary>
    /// Exact match only: asking for ALL does not find gender-specific rows, and the reverse.
    /// </summary>
    public Boolean ExistGenderOffers(DrawGenderFilter GenderFilter)
    {
      foreach (DataRow _row in this.m_offer.Rows )
      {
        if ( (DrawGenderFilter)_row["GenderFilter"] == GenderFilter )
        {
          return true;
        }
      }

      return false;
    } // ExistsGenderOffers

    public Int32 Count
    {
      get { return this.m_offer.Rows.Count; }
    } // Count

    public String ToXml()
    {

      // An empty list gives null rather than an empty document; FromXml treats null as empty, so
      // the round trip still works.
      if (this.m_offer.Rows.Count == 0)
      {
        return null;
      }

      return Misc.DataSetToXml(m_ds, XmlWriteMode.IgnoreSchema);

    } // ToXML

    public void FromXml(string Xml)
    {
      // Clears first so the loaded rows replace the current ones instead of adding to them.
      this.m_offer.Clear();

      if (Xml == null)
      {
        return;
      }
      Misc.DataSetFromXml(m_ds, Xml, XmlReadMode.IgnoreSchema);

    } // FromXML

    #endregion

    #region Private methods

    /// <summary>
    /// The GenderFilter column is typed with the enum, defaults to ALL and forbids nulls, so the
    /// enum casts used on this column elsewhere find a value.
    /// </summary>
    private void Init()
    {
      DataColumn _column_gender_filter;
      DrawGenderFilter _const0;

      _const0 = DrawGenderFilter.ALL;

      m_ds = new DataSet("DrawOfferList");

      m_offer = new DataTable("DrawOffer");
      m_offer.Columns.Add("Key", System.Type.GetType("System.String"));
      m_offer.Columns.Add("N", System.Type.GetType("System.Int32"));
      m_offer.Columns.Add("M", System.Type.GetType("System.Int32"));
      _column_gender_filter = m_offer.Columns.Add("GenderFilter", _const0.GetType());
      _column_gender_filter.DefaultValue = DrawGenderFilter.ALL;
      _column_gender_filter.AllowDBNull = false;
      m_offer.Columns.Add("Weekday", System.Type.GetType("System.Int32"));
      m_offer.Columns.Add("Day", System.Type.GetType("System.String"));
      m_offer.Columns.Add("TimeFrom", System.Type.GetType("System.Int32"));
      m_offer.Columns.Add("TimeTo", System.Type.GetType("System.Int32"));

      m_offer.PrimaryKey = new DataColumn[] {this.m_offer.Columns["Key"] };

      this.m_ds.Tables.Add(this.m_offer);
    }

    /// <summary>
    /// Linear, case-sensitive scan; Key must not be null, because Key.Equals would throw.
    /// </summary>
    private DataRow SeekOffer(string Key)
    {
      DataRow _row;

      for (Int32 _idx = 0; _idx < m_offer.Rows.Count; _idx++)
      {
        _row = m_offer.Rows[_idx];

        if (Key.Equals((string)_row["Key"]))
        {
          return _row;
        }
      }

      return null;
    }

    /// <summary>
    ///           Start
    ///             |
    ///             |
    /// {|-------- MAX --------|} Prize factor
    ///      1      |      2
    ///             |
    ///             |
    ///          (Hour)
    /// </summary>
    public decimal GetFactor (Int32 AccountGender, DateTime Start, DateTime End)
    {
      // Minutes and seconds are dropped from both ends, and every whole hour from start through
      // end inclusive is checked; e.g. 14:40 to 16:10 checks 14:00, 15:00 and 16:00 and keeps the
      // largest factor.
      decimal _max_factor = decimal.MinusOne;

      //Compare hour by hour, because the maximum gain is the best offer. Ignore minutes
      DateTime _start = new DateTime (Start.Year, Start.Month, Start.Day, Start.Hour, 0, 0);
      DateTime _end = new DateTime (End.Year, End.Month, End.Day, End.Hour, 0, 0);
      for (; _start <= _end; _start = _start.AddHours (1))
      {
        _max_factor = Math.Max (_max_factor, GetFactor (AccountGender, _start));
      }

      // Still -1 when no hour was checked, e.g. End's hour earlier than Start's; the neutral
      // factor 1 is returned then.
      if (_max_factor < 0) { _max_factor = 1; }

      return _max_factor;
    }

    /// <summary>
    /// Factor for one instant: 1 when nothing matches. A matching single-day offer (Weekday 0)
    /// beats any weekday offer. Among matches of the same kind, the last row in table order wins.
    /// E.g. N 10, M 4 gives 2.5.
    /// </summary>
    private decimal GetFactor(Int32 AccountGender, DateTime DateTime)
    {
      Int32 _today_offer_weekday;
      Int32 _offer_weekday;
      decimal _ticket_prize_factor;
      decimal _today_ticket_prize_factor;
      DateTime _today;
      Int32 _N;
      Int32 _M;
      Int32 _time_from;
      Int32 _time_to;
      DateTime _offer_day;
      bool _there_are_today_offer;

      //
      // Initialize
      //
      _ticket_prize_factor = 1;
      _today_ticket_prize_factor = 1;

      //
      // DATE
      // 
      //   Hours Before D-Day Opening Time are considered D-1 Opening Time
      //     Ex: The normal opening Time is at 3 p.m. 2013/03/10. So a DateTime at 
      //         2013/03/11 2am will be considered 2013/03/10 + 24h
      //  
      _today = Misc.Opening(DateTime);
      // Midnight time is needed so the equality test against the parsed offer day can succeed.
      _today = _today.Date; // Remove Time 

      //
      // Today Weekday
      //
      _today_offer_weekday = 1 << (int)_today.DayOfWeek;

      //
      // Seek for matching offers
      //

      _there_are_today_offer = false;

      foreach (DataRow _row in this.m_offer.Rows)
      {

        // A weekday row matches when the day's bit is set in its mask and the hour is in range;
        // e.g. mask 65 (Sunday 1 + Saturday 64) on a Saturday: 64 & 65 = 64.
        _offer_weekday = (Int32)_row["Weekday"];
        _time_from = (Int32)_row["TimeFrom"];
        _time_to = (Int32)_row["TimeTo"];
        _N = (Int32)_row["N"];
        _M = (Int32)_row["M"];

        switch( (DrawGenderFilter)_row["GenderFilter"] )
        {
          // Men-only rows apply only to AccountGender 1 and women-only rows only to 2; any other
          // value skips them.
          case DrawGenderFilter.MEN_ONLY:
            if ( AccountGender != 1 /* DrawConfiguration.Gender.MALE*/ )
            {
              continue;
            }
            break;
          case DrawGenderFilter.WOMEN_ONLY:
            if ( AccountGender != 2 /* DrawConfiguration.Gender.FEMALE*/ )
            {
              continue;
            }
            break;
          case DrawGenderFilter.ALL:
          default:
            break;
        }


        // Today?
        if (_offer_weekday == 0)
        {
          _offer_day = DateTimeParse((String)_row["Day"]);
          // The date comes from the opening-adjusted day, but the time test uses the unadjusted
          // time of day of the instant.
          if (_today == _offer_day && ScheduleDay.IsTimeInRange(DateTime.TimeOfDay, _time_from, _time_to))
          {
            // Prize Factor
            _today_ticket_prize_factor = _M == 0 ? 0 : ((decimal)_N / (decimal)_M);

            _there_are_today_offer = true;
          }

        } // Weekday
        else if ((_today_offer_weekday & _offer_weekday) == _today_offer_weekday &&
                 ScheduleDay.IsTimeInRange(DateTime.TimeOfDay, _time_from, _time_to))
        {
          // Prize Factor
          _ticket_prize_factor = _M == 0 ? 0 : ((decimal)_N / (decimal)_M);
        }

      } // foreach

      // The flag, not the factor value, decides precedence, so a single-day offer with factor 0
      // still overrides a matching weekday offer.
      if (_there_are_today_offer == false )
      {
        return _ticket_prize_factor;
      }

      return _today_ticket_prize_factor;
    } // GetFactor

    private DateTime DateTimeParse(string StrDate)
    {
      // Throws FormatException when the text before 'T' is not exactly yyyy-MM-dd.
      return DateTime.ParseExact(StrDate.Split('T')[0], "yyyy-MM-dd", null);
    }

    #endregion

  }

  /// <summary>
  /// Adds file output to the HTML held in the inherited VoucherHTML.
  /// </summary>
  public  class Email : Voucher
  {
    public Email()
    {
    }

    /// <summary>
    /// Writes VoucherHTML to Email.html in the current working directory, overwriting any existing
    /// file. Write errors are logged and not rethrown, so VoucherFileName is set and the path
    /// returned even when writing failed.
    /// </summary>
    public string GetFileName()
    {
      StreamWriter sw = null;
      string fileName = "Email.html";

      try
      {
        fileName = System.IO.Directory.GetCurrentDirectory() + "\\" + fileName;

        sw = new StreamWriter(new FileStream(fileName, FileMode.Create, FileAccess.Write));
        sw.BaseStream.Seek(0, SeekOrigin.Begin);
        sw.Write(VoucherHTML);
      }
      catch (Exception ex)
      {
        Log.Error("Email.GetFileName. Error writing html. File: " + fileName.ToString());
        Log.Exception(ex);
      }
      finally
      {
        if (sw != null)
        {
          sw.Close();
        }
        VoucherFileName = fileName;
      }

      return fileName;
    } // GetFileName

    public string GetHTML()
    {
       return VoucherHTML;
    }
  }
}

namespace WELVOLIA.Common
{
  public class CoinInReport:  Email
  {
    /// <summary>
    /// this constructor is for No Detail
    /// </summary>
    /// <param name="MailingReport"></param>
    public CoinInReport(TYPE_MAILING_COIN_IN_REPORT MailingReport)
    {
      // Resource is initialized with "en" before the template is read; the labels below are also
      // fixed English text.
      Resource.Init("en");

      // The single-site template is loaded first; each following call passes a tag name and a
      // value to an inherited helper chosen by type (string, currency, percent, integer).
      this.VoucherHTML = Resource.StringNoVoucherMode("HourlyEmailReport");
      AddString("DATE_FROM", MailingReport.date_from.ToString("g"));
      AddString("DATE_TO", MailingReport.date_to.ToString("g"));
      AddString("NSITE", "Site");
      AddString("NCOININ", "Coin In");
      AddString("NTAKEOUTPCT", "Take Out %");
      AddString("NTAKEOUTCURRENCY", "Take Out ($)");
      AddString("NTAKEOUTPERUNIT", "Take Out per Unit");
      AddString("NFREEPLAY", "Free Play ($)");
      AddString("NHEADCOUNT", "Head Count");
      AddString("SITE_NAME", MailingReport.site_name);
      AddCurrency("COININ", MailingReport.coinin);
      AddCurrency("TAKEOUTCURRENCY", MailingReport.take_out_win);
      AddStringPercent("TAKEOUTPCT", MailingReport.take_out_percentage, 2);
      AddCurrency("TAKEOUTPERUNIT", MailingReport.take_out_win_per_unit);
      AddCurrency("FREEPLAY", MailingReport.free_play);
      AddInteger("HEADCOUNT", MailingReport.head_count);
    }

    /// <summary>
    /// this constructor is for Detail. One C.I. report per site
    /// </summary>
    /// <param name="coinInReports"></param>
    /// <param name="dateTimeFrom"></param>
    /// <param name="dateTimeTo"></param>
    public CoinInReport(IList<TYPE_MAILING_COIN_IN_REPORT> coinInReports, DateTime dateTimeFrom, DateTime dateTimeTo)
    {
      // Multi-site variant: header labels go through AddString, while each site becomes one <tr>
      // built here and placed where the template has "@ROWS". Values use plain ToString in the
      // current culture, and the percentage is rounded to two decimals, e.g. 12.3456 gives "12.35
      // %".
      StringBuilder rows;

      Resource.Init("en");
      this.VoucherHTML = Resource.StringNoVoucherMode("HourlyEmailMultiSiteReport");

      rows = new StringBuilder();

      AddString("DATE_FROM", dateTimeFrom.ToString("g"));
      AddString("DATE_TO", dateTimeTo.ToString("g"));
      AddString("HSITENAME", "Site");
      AddString("HCOININ", "Coin In");
      AddString("HTAKEOUTPCT", "Take Out %");
      AddString("HTAKEOUTCURRENCY", "Take Out ($)");
      AddString("HTAKEOUTPERUNIT", "Take Out per Unit");
      AddString("HFREEPLAY", "Free Play ($)");
      AddString("HHEADCOUNT", "Head Count");

      foreach (TYPE_MAILING_COIN_IN_REPORT coinInReport in coinInReports)
      {
        rows.AppendLine("<tr>");
        rows.AppendLine(this.GetDetailCell("left", coinInReport.site_name, true));
        rows.AppendLine(this.GetDetailCell("right", coinInReport.coinin.ToString(), false));
        rows.AppendLine(this.GetDetailCell("right", Convert.ToString(Math.Round(coinInReport.take_out_percentage, 2)) + " %", false));
        rows.AppendLine(this.GetDetailCell("right", coinInReport.take_out_win.ToString(), false));
        rows.AppendLine(this.GetDetailCell("right", coinInReport.take_out_win_per_unit.ToString(), false));
        rows.AppendLine(this.GetDetailCell("right", coinInReport.free_play.ToString(),false));
        rows.AppendLine(this.GetDetailCell("right", coinInReport.head_count.ToString(), false));
        rows.AppendLine("</tr>");
      }

      string rowsValue = rows.ToString();
      // Replace substitutes every "@ROWS"; an empty list leaves an empty string there.
      this.VoucherHTML = this.VoucherHTML.Replace("@ROWS", rowsValue);
    }

    /// <summary>
    /// Builds one &lt;td&gt; aligned by inline style; bold wraps the value in &lt;b&gt;, used for
    /// the site name. E.g. ("right", "5", false) gives &lt;td
    /// style="text-align:right"&gt;5&lt;/td&gt;.
    /// </summary>
    private string GetDetailCell(string alignment, string value, bool isBold)
    {
      string cell = string.Empty;
      if (isBold)
      {
        cell = string.Format("<td style=\"text-align:{0}\"><b>{1}</b></td>", alignment, value);
      }
      else
      {
        cell = string.Format("<td style=\"text-align:{0}\">{1}</td>", alignment, value);
      }

      return cell;
    }
  }
}
