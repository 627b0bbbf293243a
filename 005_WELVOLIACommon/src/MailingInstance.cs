/*
 * Builds and runs scheduled mailing instances. Create reads a stored instance through
 * Mailing.ReadInstance and picks a nested subclass from its programming type, and Process then
 * drives that object through one database transaction. Process writes a first status update, loads
 * the site identity from general parameters, calls the subclass's Execute override to gather data
 * and render m_body (HTML from a report class or XML from a DataSet), fills the subject
 * placeholders with FormatMsgSubject, and writes subject and body back before committing. The
 * fields on the base class are the state they share: constructors seed name, schedule, type and
 * subject, and Execute sets the report window and the body.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common.ExtentionMethods;
using WELVOLIA.Common.GenericReport;
using WELVOLIA.Common.TITO;
using WELVOLIA.Common.WinUp;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Base of the mailing kinds built by Create. Each nested subclass sets the shared fields in its
  /// constructor and overrides Execute to produce the body and, usually, the report window.
  /// </summary>
  internal class MailingInstance
  {
    #region Attributes
    /// <summary>
    /// Key of the stored instance, used by both status updates and by the subject lookup.
    /// </summary>
    private Int64 m_mailing_instance_id;
    private String m_name;
    /// <summary>
    /// Scheduled time read with the instance; most Execute overrides derive their report window
    /// from it through Misc.Opening.
    /// </summary>
    private DateTime m_scheduled;
    private MAILING_PROGRAMMING_TYPE m_type;
    /// <summary>
    /// Subject template with @ placeholders. If it is empty when Process runs it is reloaded from
    /// the programming row, and it is rewritten in place once Execute succeeds.
    /// </summary>
    private String m_subject;
    /// <summary>
    /// Body written back to the instance row. Most subclasses start it empty and fill it in
    /// Execute; validation and pattern mailings keep the stored body unchanged.
    /// </summary>
    private String m_body;

    private DateTime m_date_from;
    private DateTime m_date_to;
    private String m_site_id;
    private String m_site_name;


    #endregion

    #region Constructor Class

    /// <summary>
    /// Factory that turns a stored instance id into the subclass for its type. Returns null when
    /// the instance can't be read, when the type is SCORE_REPORT but gaming-table win/loss or
    /// player tracking is disabled, or when the type has no case here and lies outside 101–199.
    /// Only validation and pattern mailings receive the stored body; every other subclass starts
    /// with an empty one.
    /// </summary>
    public static MailingInstance Create (Int64 MailingInstanceId)
    {
      String _name;
      DateTime _scheduled;
      MAILING_PROGRAMMING_TYPE _type;
      String _subject;
      String _body;

      if (!Mailing.ReadInstance (MailingInstanceId, out _name, out _scheduled, out _type, out _subject, out _body))
      {
        return null;
      }

      switch (_type)
      {
        case MAILING_PROGRAMMING_TYPE.MAILING_VALIDATION:
          return new EmailValidation (MailingInstanceId, _name, _scheduled, _type, _subject, _body);
        case MAILING_PROGRAMMING_TYPE.CASH_INFORMATION:
          return new CashInformation (MailingInstanceId, _name, _scheduled, _type, _subject);
        case MAILING_PROGRAMMING_TYPE.WELVOLIA_STATISTICS:
          return new WelvoliaStatistics (MailingInstanceId, _name, _scheduled, _type, _subject);
        case MAILING_PROGRAMMING_TYPE.CONNECTED_TERMINALS:
          return new ConnectedTerminals (MailingInstanceId, _name, _scheduled, _type, _subject);
        case MAILING_PROGRAMMING_TYPE.ACCOUNT_MOVEMENTS:
          return new AccountMovements (MailingInstanceId, _name, _scheduled, _type, _subject);
        case MAILING_PROGRAMMING_TYPE.TERMINALS_WITHOUT_ACTIVITY:
          return new TerminalsWithoutActivity (MailingInstanceId, _name, _scheduled, _type, _subject);
        case MAILING_PROGRAMMING_TYPE.PATTERNS:
          return new PatternsMailingAlarms (MailingInstanceId, _name, _scheduled, _type, _subject, _body);
        case MAILING_PROGRAMMING_TYPE.TITO_TICKET_OUT_REPORT:
          return new TITOTicketOutReport (MailingInstanceId, _name, _scheduled, _type, _subject);
        case MAILING_PROGRAMMING_TYPE.MACHINE_AND_GAME_REPORT:
          return new MachineAndGameReport (MailingInstanceId, _name, _scheduled, _type, _subject);
        case MAILING_PROGRAMMING_TYPE.TITO_HOLD_VS_WIN:
          return new TITOHoldvsWin (MailingInstanceId, _name, _scheduled, _type, _subject);
        case MAILING_PROGRAMMING_TYPE.WIN_UP_FEEDBACK:
          return new WINUPFeedbackReport(MailingInstanceId, _name, _scheduled, _type, _subject);
        case MAILING_PROGRAMMING_TYPE.SCORE_REPORT:
          // Both gaming-table features must be enabled; if either one is off, no instance is built
          // for the hourly score report.
          if (!GamingTableBusinessLogic.IsEnabledGTWinLoss() || !GamingTableBusinessLogic.IsEnabledGTPlayerTracking())
          {
            return null;
          }
          return new HourlyScoreReport(MailingInstanceId, _name, _scheduled, _type, _subject);
        case MAILING_PROGRAMMING_TYPE.BIRTHDAY_REPORT:
          return new BirthdayReport(MailingInstanceId, _name, _scheduled, _type, _subject);
        case MAILING_PROGRAMMING_TYPE.TAKE_OUT_REPORT:
          return new CoinInReport(MailingInstanceId, _name, _scheduled, _type, _subject);

        default:
          // Numeric types strictly between 100 and 200 (101 to 199) are generic report-tool
          // mailings. For example, type 150 becomes report-tool report 50 in
          // MailingForReportToolGeneric.
          if (((int)_type > 100 &&
              (int)_type < 200))
          {
            return new MailingForReportToolGeneric(MailingInstanceId, _name, _scheduled, _type, _subject);
          }
          break;
      }
      // Reached for types that match no case and fall outside the generic range.
      return null;

    } // Create

    #endregion

    #region Public Methods

    /// <summary>
    /// Base behaviour reports failure, so any type without an override ends as ERROR_PROCESSING in
    /// Process. An override must fill m_body and, where the subject needs them, m_date_from and
    /// m_date_to, and must return true on success. It receives Process's transaction, but several
    /// overrides open their own connection or DB_TRX instead.
    /// </summary>
    public virtual Boolean Execute (SqlTransaction SqlTrx)
    {
      return false;
    } // Execute

    /// <summary>
    /// Runs the whole instance inside one transaction. It first calls DB_UpdateInstance with
    /// PENDING and READY, the subject and an empty body. It then runs Execute and calls
    /// DB_UpdateInstance again with READY and the outcome status, the formatted subject and the
    /// body. The result is whether Execute succeeded, except that a failed first update or an
    /// exception from the connection, the first update or the commit returns false.
    /// </summary>
    public Boolean Process ()
    {
      MAILING_INSTANCES_STATUS _initial_status;
      MAILING_INSTANCES_STATUS _final_status;
      SqlConnection _sql_conn;
      SqlTransaction _sql_trx;

      _sql_conn = null;
      _sql_trx = null;

      try
      {
        _sql_conn = WGDB.Connection ();
        _sql_trx = _sql_conn.BeginTransaction ();

        // Set Pending.
        _initial_status = MAILING_INSTANCES_STATUS.PENDING;
        _final_status = MAILING_INSTANCES_STATUS.READY;

        try
        {
          // An empty subject is reloaded from the programming row before the first update, so
          // FormatMsgSubject has placeholders to fill later. If the lookup finds nothing, the
          // subject stays empty.
          if (String.IsNullOrEmpty (m_subject))
          {
            m_subject = GetMailingProgrammingSubject (m_mailing_instance_id, _sql_trx);
          }

          // First write, with an empty body. If it reports failure the method returns false and
          // the finally block rolls the transaction back, so nothing is persisted.
          if (!Mailing.DB_UpdateInstance (m_mailing_instance_id, _initial_status, _final_status, m_subject, "", _sql_trx))
          {
            return false;
          }

          // From here the default outcome is ERROR_PROCESSING. Only a true result from Execute
          // switches it back to READY, so an exception thrown inside Execute is logged by the
          // inner catch and still recorded as an error.
          _initial_status = MAILING_INSTANCES_STATUS.READY;
          _final_status = MAILING_INSTANCES_STATUS.ERROR_PROCESSING;

          // Loaded before Execute because CashInformation, TITOHoldvsWin and CoinInReport build
          // their site label from these two fields during Execute.
          m_site_id = GeneralParam.Value ("Site", "Identifier");
          m_site_name = GeneralParam.Value ("Site", "Name");

          if (Execute (_sql_trx))
          {
            _final_status = MAILING_INSTANCES_STATUS.READY;
            // Placeholders are filled only on success, using the window Execute has just set. On
            // failure the stored subject keeps its raw @ tokens.
            FormatMsgSubject (m_type, m_name, m_site_id, m_site_name, m_date_from, m_date_to, ref m_subject);
          }
        }
        catch (Exception _ex)
        {
          Log.Exception (_ex);
        }

        // Second write stores subject and body. If it reports failure there is no commit, so the
        // finally block rolls back both writes, yet the return value still mirrors _final_status.
        if (!Mailing.DB_UpdateInstance (m_mailing_instance_id, _initial_status, _final_status, m_subject, m_body, _sql_trx))
        {
          return _final_status == MAILING_INSTANCES_STATUS.READY;
        }
        // The commit happens only after both writes; an exception here goes to the outer catch and
        // returns false.
        _sql_trx.Commit ();
      }
      catch (Exception _ex)
      {
        Log.Exception (_ex);
        return false;
      }
      finally
      {
        // After a successful Commit, SqlTransaction.Connection returns null, so Rollback runs only
        // on paths that left the transaction open. Its exceptions are swallowed so that the
        // connection is still closed.
        if (_sql_trx != null)
        {
          if (_sql_trx.Connection != null)
          {
            try { _sql_trx.Rollback (); }
            catch { ; }
          }
          _sql_trx.Dispose ();
          _sql_trx = null;
        }

        if (_sql_conn != null)
        {
          try { _sql_conn.Close (); }
          catch { ; }
          _sql_conn = null;
        }
      }

      // Reached after the commit. The result is READY only when Execute returned true.
      return _final_status == MAILING_INSTANCES_STATUS.READY;
    } // Process

    public static void FormatMsgSubject (MAILING_PROGRAMMING_TYPE Type, String Name, String SiteId,
                                         String SiteName, DateTime DateFrom, DateTime DateTo,
                                         ref String Subject)
    {
      string _name_mailing;

      switch (Type)
      {
        case MAILING_PROGRAMMING_TYPE.CASH_INFORMATION:
          _name_mailing = Resource.String ("STR_MAILING_TYPE_CASH_INFORMATION");

          break;

        case MAILING_PROGRAMMING_TYPE.WELVOLIA_STATISTICS:
          _name_mailing = Resource.String ("STR_MAILING_TYPE_WELVOLIA_STATISTICS");

          break;

        case MAILING_PROGRAMMING_TYPE.CONNECTED_TERMINALS:
          _name_mailing = Resource.String ("STR_MAILING_TYPE_CONNECTED_TERMINALS");

          break;

        case MAILING_PROGRAMMING_TYPE.ACCOUNT_MOVEMENTS:
          _name_mailing = Resource.String ("STR_MAILING_TYPE_ACCOUNT_MOVEMENTS");

          break;

        case MAILING_PROGRAMMING_TYPE.TERMINALS_WITHOUT_ACTIVITY:
          _name_mailing = Resource.String ("STR_MAILING_TYPE_TERMINALS_WITHOUT_ACTIVITY");

          break;

        case MAILING_PROGRAMMING_TYPE.WXP_MACHINE_METERS:
          _name_mailing = Resource.String ("STR_MAILING_WXP_MACHINE_METERS_TITLE");

          break;

        case MAILING_PROGRAMMING_TYPE.MACHINE_AND_GAME_REPORT:
          _name_mailing = Resource.String ("STR_MAILING_MACHINE_AND_GAME_REPORT_TITLE");

          break;

        case MAILING_PROGRAMMING_TYPE.TITO_HOLD_VS_WIN:
          _name_mailing = Resource.String ("STR_TITO_HOLD_VS_WIN_REPORT_TITLE");

          break;

        case MAILING_PROGRAMMING_TYPE.WIN_UP_FEEDBACK:
          _name_mailing = Resource.String ("STR_MAILING_WIN_UP_FEEDBACK_REPORT_TITLE");

          break;

        case MAILING_PROGRAMMING_TYPE.SCORE_REPORT:
          _name_mailing = Resource.String ("STR_MAILING_HOURLY_SCORE_REPORT");

          break;

        case MAILING_PROGRAMMING_TYPE.BIRTHDAY_REPORT:
          _name_mailing = Resource.String ("STR_MAILING_BIRTHDAY_REPORT");

          break;

        default:
          if ((int)Type > 100 &&
              (int)Type < 200)
          {
            _name_mailing = Name;
          }
          else
          {
            _name_mailing = "*** UNKNOWN TYPE ***";
          }
          break;
      }

      // @Name is replaced first. A replacement value that itself contains a later token, such as a
      // Name holding "@SiteId", is replaced again by the later calls.
      Subject = Subject.Replace ("@Name", Name);
      Subject = Subject.Replace ("@Type", _name_mailing);

      Subject = Subject.Replace ("@SiteId", SiteId);
      Subject = Subject.Replace ("@SiteName", SiteName);

      Subject = Subject.Replace ("@FromDate", DateFrom.ToShortDateString ());
      Subject = Subject.Replace ("@ToDate", DateTo.ToShortDateString ());

      Subject = Subject.Replace ("@FromTime", DateFrom.ToShortTimeString ());
      Subject = Subject.Replace ("@ToTime", DateTo.ToShortTimeString ());

      // @AtDate and @AtTime are both taken from DateTo, so they read the same as @ToDate and
      // @ToTime.
      Subject = Subject.Replace ("@AtDate", DateTo.ToShortDateString ());
      Subject = Subject.Replace ("@AtTime", DateTo.ToShortTimeString ());
    } // FormatMsgSubject

    /// <summary>
    /// Looks up the subject of the programming row the instance points to, joining on MI_PROG_ID =
    /// MP_PROG_ID, inside the caller's transaction. Returns an empty string when no row matches,
    /// when the column is NULL, or when the query throws; the exception is logged and not rethrown.
    /// </summary>
    private String GetMailingProgrammingSubject (Int64 MailingInstanceId, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      Object _obj;
      String _subject;
      _subject = "";

      try
      {
        _sb = new StringBuilder ();

        _sb.Append ("SELECT   MP_SUBJECT ");
        _sb.Append ("  FROM   MAILING_INSTANCES ");
        _sb.Append ("       , MAILING_PROGRAMMING ");
        _sb.Append (" WHERE   MI_PROG_ID             = MP_PROG_ID ");
        _sb.Append ("   AND   MI_MAILING_INSTANCE_ID = @pMailingInstanceId ");

        using (SqlCommand _sql_comm = new SqlCommand (_sb.ToString (), SqlTrx.Connection, SqlTrx))
        {
          _sql_comm.Parameters.Add ("@pMailingInstanceId", SqlDbType.BigInt).Value = MailingInstanceId;

          _obj = _sql_comm.ExecuteScalar ();

          if (_obj != null && _obj != DBNull.Value)
          {
            _subject = (String)_obj;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception (_ex);
      }

      return _subject;
    } // GetMailingProgrammingSubject

    #endregion

    #region Class CashInformation

    /// <summary>
    /// Renders an HTML cash and activity summary through StatsMailingReport, covering the span from
    /// the rounded opening to the scheduled hour.
    /// </summary>
    private class CashInformation : MailingInstance
    {
      #region Constructor Class

      internal CashInformation (Int64 MailingInstanceId, String Name, DateTime DateSched, MAILING_PROGRAMMING_TYPE Type, String Subject)
      {
        this.m_mailing_instance_id = MailingInstanceId;
        this.m_name = Name;
        this.m_scheduled = DateSched;
        this.m_type = Type;
        this.m_subject = Subject;
        this.m_body = "";

        this.m_date_from = DateTime.MinValue;
        this.m_date_to = DateTime.MaxValue;
        this.m_site_id = "";
        this.m_site_name = "";
      } // CashInformation

      #endregion

      #region Public Methods Override

      /// <summary>
      /// Fills a TYPE_MAILING_REPORT from cashier session totals, jackpot, occupation, capacity,
      /// account figures and per-provider statistics, then renders it to HTML. Returns false with
      /// no body when liabilities can't be updated or when any of the three provider tables comes
      /// back null.
      /// </summary>
      public override Boolean Execute (SqlTransaction SqlTrx)
      {
        TYPE_MAILING_REPORT _data;
        Cashier.TYPE_CASHIER_SESSION_STATS _cashier_stats;
        DataTable _site_jackpot;
        DataTable _num_connected_by_provider;
        DataTable _sales;
        DataTable _net_win;
        TYPE_MAILING_PROVIDER_STATS[] _provider_stats;
        TYPE_MAILING_PROVIDER_STATS _provider;
        StatsMailingReport _report;

        _data = new TYPE_MAILING_REPORT ();
        _data.site_name = m_site_id + " - " + m_site_name;
        _data.date_from = Misc.Opening (m_scheduled);
        // AddMinutes(-Minute) drops only the minutes; any seconds or milliseconds returned by
        // Misc.Opening are kept.
        _data.date_from = _data.date_from.AddMinutes (-_data.date_from.Minute);  // Round to hour.

        // The end is the scheduled time cut to the hour. Example: an opening at 08:30 gives a
        // start of 08:00. If the scheduled time is 08:15 the end is also 08:00 on the same day, so
        // the start moves back one day and the window covers 24 hours.
        _data.date_to = new DateTime (m_scheduled.Year, m_scheduled.Month, m_scheduled.Day, m_scheduled.Hour, 0, 0);

        if (_data.date_to == _data.date_from)
        {
          // Previous day.
          _data.date_from = _data.date_from.AddDays (-1);
        }
        // Runs before any data is read. On failure the method returns before the window fields are
        // set, and Process records the instance as an error.
        if (!Accounts.UpdateHourlyLiabilities ())
        {
          Log.Error (" Mailing.CashInformation: Can't obtain liabilities.");

          return false;
        }

        // Copied into the instance fields so FormatMsgSubject shows the same window the report
        // used.
        m_date_from = _data.date_from;
        m_date_to = _data.date_to;
        _cashier_stats = new Cashier.TYPE_CASHIER_SESSION_STATS ();
        Cashier.ReadCashierSessionData (SqlTrx, m_date_from, m_date_to, ref _cashier_stats);
        _data.cashier_inputs = _cashier_stats.total_cash_in;
        // Cash-in tax is the sum of the two split taxes.
        _data.cashier_cash_in_tax = _cashier_stats.cash_in_tax_split1 + _cashier_stats.cash_in_tax_split2;
        _data.tax_provisions = _cashier_stats.tax_provisions;
        _data.cashier_outputs = _cashier_stats.total_cash_out;
        _data.cashier_prize_gross = _cashier_stats.prize_gross;
        _data.cashier_prize_taxes = _cashier_stats.prize_taxes;
        _data.cashier_result = _cashier_stats.result_cashier;
        _data.liabilities_from = _cashier_stats.liabilities_from;
        _data.liabilities_to = _cashier_stats.liabilities_to;
        _data.chips_sale = _cashier_stats.chips_sale_total;
        _data.chips_purchase = _cashier_stats.chips_purchase_total;
        _data.game_profit = 0;
        _data.input_chips = _cashier_stats.input_chips;
        _data.output_chips = _cashier_stats.output_chips;
        _data.total_drop_gamming_table = _cashier_stats.total_drop_gamming_table;
        _data.total_drop_cashier = _cashier_stats.total_drop_cashier;
        _data.total_drop = _cashier_stats.total_drop;

        // game_profit stays 0 unless a casino-chip currency is present. If several are present,
        // the last one enumerated wins.
        foreach (KeyValuePair<CurrencyIsoType, Decimal> _currency in _cashier_stats.currency_game_profit)
        {
          if (_currency.Key.IsCasinoChip)
          {
            _data.game_profit = _currency.Value;
          }
        }

        _data.site_jackpot = 0;

        // Called here with true and below with false for the provider net win. Only the first row
        // of this result is used, and the jackpot is the absolute value of CashIn minus CashOut:
        // 100 in and 130 out gives 30.
        _site_jackpot = SqlStatistics.GetNetWinByProvider(m_date_from, m_date_to, true, SqlTrx);

        if (_site_jackpot != null && _site_jackpot.Rows.Count > 0)
        {
          _data.site_jackpot = Math.Abs((Decimal)_site_jackpot.Rows[0]["CashIn"] - (Decimal)_site_jackpot.Rows[0]["CashOut"]);
        }

        _data.occupation = new TYPE_OCCUPATION_SESSION_STATS();
        Occupation.ReadOccupationSessionData(SqlTrx, m_date_from, m_date_to, ref _data.occupation);

        _data.capacity_stats = new TYPE_CAPACITY_SESSION_STATS();
        Occupation.ReadCapacitySessionData(SqlTrx, m_date_from, m_date_to, ref _data.capacity_stats);

        _data.accounts_stats = new TYPE_ACCOUNTS_SESSION_STATS();
        Accounts.ReadAccountsSessionData(SqlTrx, m_date_from, m_date_to, ref _data.accounts_stats);

        // Each of the three provider tables is required. A null result logs the problem and aborts
        // the report.
        _num_connected_by_provider = SqlStatistics.GetNumTerminalsConnectedByProvider(m_date_from, m_date_to, false, SqlTrx);

        if (_num_connected_by_provider == null)
        {
          Log.Error(" Mailing.CashInformation: Can't obtain NumTerminalsConnectedByProvider.");

          return false;
        }

        _sales = SqlStatistics.GetSalesByProvider(m_date_from, m_date_to, SqlTrx);

        if (_sales == null)
        {
          Log.Error(" Mailing.CashInformation: Can't obtain SalesByProvider.");

          return false;
        }

        _net_win = SqlStatistics.GetNetWinByProvider(m_date_from, m_date_to, false, SqlTrx);

        if (_net_win == null)
        {
          Log.Error(" Mailing.CashInformation: Can't obtain NetWinByProvider.");

          return false;
        }

        // The sales and net-win tables are merged into the terminal-count table. The loop below
        // then reads NumTerminals, Provider, PAmount, WAmount, CashIn and CashOut from the merged
        // rows, so all of these columns must be present after the merge.
        _num_connected_by_provider.Merge(_sales);
        _num_connected_by_provider.Merge(_net_win);

        _provider_stats = new TYPE_MAILING_PROVIDER_STATS[0];

        foreach (DataRow _row in _num_connected_by_provider.Rows)
        {
          Int32 _num_terminals;
          // Rows with no terminals or zero terminals are left out of the report. The casts need
          // the columns to hold exactly Int32 and Decimal values; missing amounts become 0.
          _num_terminals = _row["NumTerminals"] == DBNull.Value ? 0 : (Int32)_row["NumTerminals"];

          if (_num_terminals > 0)
          {
            _provider = new TYPE_MAILING_PROVIDER_STATS();
            _provider.name = (String)_row["Provider"];
            _provider.played = _row["PAmount"] == DBNull.Value ? 0.0m : (Decimal)_row["PAmount"];
            _provider.won = _row["WAmount"] == DBNull.Value ? 0.0m : (Decimal)_row["WAmount"];
            _provider.netwin = 0;
            // Net win is computed only when both CashIn and CashOut are present. If either is
            // missing the value stays 0: CashIn 500 with CashOut NULL gives 0, not 500.
            if (_row["CashIn"] != DBNull.Value && _row["CashOut"] != DBNull.Value)
            {
              _provider.netwin = (Decimal)_row["CashIn"] - (Decimal)_row["CashOut"];
            }
            _provider.num_terminals = _num_terminals;

            // The array grows by one for each kept provider, which preserves the row order.
            Array.Resize(ref _provider_stats, _provider_stats.Length + 1);
            _provider_stats.SetValue(_provider, _provider_stats.Length - 1);
          }
        }

        _data.provider_stats = _provider_stats;

        _report = new StatsMailingReport(_data);

        m_body = _report.GetHTML();

        return true;
      } // Execute

      #endregion Public Methods Override
    } // CashInformation

    #endregion

    #region Class WelvoliaStatistics

    /// <summary>
    /// Sends the previous seven days of game sales and winning-terminal counts as XML with the
    /// schema included.
    /// </summary>
    private class WelvoliaStatistics : MailingInstance
    {
      #region Constructor Class

      internal WelvoliaStatistics (Int64 MailingInstanceId, String Name, DateTime DateSched, MAILING_PROGRAMMING_TYPE Type, String Subject)
      {
        this.m_mailing_instance_id = MailingInstanceId;
        this.m_name = Name;
        this.m_scheduled = DateSched;
        this.m_type = Type;
        this.m_subject = Subject;
        this.m_body = "";

        this.m_date_from = DateTime.MinValue;
        this.m_date_to = DateTime.MaxValue;
        this.m_site_id = "";
        this.m_site_name = "";
      } // WelvoliaStatistics

      #endregion

      #region Public Methods Override

      public override Boolean Execute (SqlTransaction SqlTrx)
      {
        DataSet _data;

        DataTable _num_terminals_connected_by_game;
        DataTable _num_win_terminals_connected_by_day;
        DateTime _next_day;

        _next_day = Misc.Opening (m_scheduled);
        _next_day = _next_day.AddMinutes (-_next_day.Minute); // Round to hour.

        // The window is the seven days ending at the rounded opening. An opening at 08:40 gives a
        // range from 08:00 seven days earlier up to 08:00 on the opening day.
        m_date_from = _next_day.AddDays (-7);
        m_date_to = _next_day;

        _num_terminals_connected_by_game = SqlStatistics.GetGamesInfoSales (m_date_from, m_date_to, SqlTrx);
        if (_num_terminals_connected_by_game == null)
        {
          Log.Error (" Mailing.WelvoliaStatistics: Can't obtain GamesInfoSales.");

          return false;
        }

        _num_win_terminals_connected_by_day = SqlStatistics.GetNumWinTerminalsConnectedByDay (m_date_from, m_date_to, SqlTrx);
        if (_num_win_terminals_connected_by_day == null)
        {
          Log.Error (" Mailing.WelvoliaStatistics: Can't obtain NumWinTerminalsConnectedByDay.");

          return false;
        }

        // Both tables go into a new DataSet, which DataSetToXml serializes together with its
        // schema.
        _data = new DataSet ();
        _data.Tables.Add (_num_terminals_connected_by_game);
        _data.Tables.Add (_num_win_terminals_connected_by_day);

        m_body = Misc.DataSetToXml (_data, XmlWriteMode.WriteSchema);

        return true;
      } // Execute

      #endregion Public Methods Override
    }

    #endregion

    #region Class EmailValidation

    /// <summary>
    /// Keeps the stored body as it is. Execute does nothing and succeeds, so Process only formats
    /// the subject and writes the body back. The window stays MinValue to MaxValue, and any date
    /// tokens in the subject show those values.
    /// </summary>
    private class EmailValidation : MailingInstance
    {
      #region Constructor Class

      internal EmailValidation (Int64 MailingInstanceId, String Name, DateTime DateSched,
                                MAILING_PROGRAMMING_TYPE Type, String Subject, String Body)
      {
        this.m_mailing_instance_id = MailingInstanceId;
        this.m_name = Name;
        this.m_scheduled = DateSched;
        this.m_type = Type;
        this.m_subject = Subject;
        this.m_body = Body;

        this.m_date_from = DateTime.MinValue;
        this.m_date_to = DateTime.MaxValue;
        this.m_site_id = "";
        this.m_site_name = "";
      } // EmailValidation

      #endregion

      #region Public Methods Override

      public override Boolean Execute (SqlTransaction SqlTrx)
      {
        return true;
      } // Execute

      #endregion Public Methods Override
    }

    #endregion

    #region Class ConnectedTerminals

    /// <summary>
    /// Sends terminal counts by provider and day for the previous month and the current month, plus
    /// gaming-table activity for each month when gaming tables are enabled, as one XML document
    /// with schema.
    /// </summary>
    private class ConnectedTerminals : MailingInstance
    {
      #region Constructor Class

      internal ConnectedTerminals (Int64 MailingInstanceId, String Name, DateTime DateSched, MAILING_PROGRAMMING_TYPE Type, String Subject)
      {
        this.m_mailing_instance_id = MailingInstanceId;
        this.m_name = Name;
        this.m_scheduled = DateSched;
        this.m_type = Type;
        this.m_subject = Subject;
        this.m_body = "";

        this.m_date_from = DateTime.MinValue;
        this.m_date_to = DateTime.MaxValue;
        this.m_site_id = "";
        this.m_site_name = "";
      } // ConnectedTerminals

      #endregion

      #region Public Methods Override

      public override Boolean Execute (SqlTransaction SqlTrx)
      {
        DataSet _data;
        DataTable _num_terminals_connected_by_provider_day;
        DataTable _activity_tables;
        DateTime _next_day;

        _next_day = Misc.Opening (m_scheduled);
        _next_day = _next_day.AddMinutes (-_next_day.Minute); // Round to hour.

        _data = new DataSet ();

        // Previous Month
        DateTime _previous_date_from;
        DateTime _previous_date_to;     // date_from + 1 month.

        // AddDays(-Day + 1) moves to the first of the month at the rounded opening hour: the 17th
        // at 08:00 becomes the 1st at 08:00. AddMonths(-1) then gives the 1st of the previous
        // month, and the end is one month later, the 1st of the current month.
        _previous_date_from = _next_day.AddDays (-_next_day.Day + 1).AddMonths (-1);
        _previous_date_to = _previous_date_from.AddMonths (1);

        _num_terminals_connected_by_provider_day = SqlStatistics.GetNumTerminalsConnectedByProviderAndDay (_previous_date_from, _previous_date_to, SqlTrx);
        if (_num_terminals_connected_by_provider_day == null)
        {
          Log.Error (" Mailing.ConnectedTerminals: Can't obtain PREVIOUS NumTerminalsConnectedByProviderAndDay.");

          return false;
        }
        // Table names within a DataSet must be unique, so each result of the same query is renamed
        // before it is added.
        _num_terminals_connected_by_provider_day.TableName = "CONNECTED_TERMINALS_PREVIOUS_MONTH";
        _data.Tables.Add (_num_terminals_connected_by_provider_day);

        if (FeatureChips.IsGamingTablesEnabled)
        {
          // Gaming-table activity is queried by start date only. Its table name joins a fixed
          // prefix with a localized label.
          _activity_tables = SqlStatistics.GetActivityTables(_previous_date_from, SqlTrx);
          if (_activity_tables == null)
          {
            Log.Error(" Mailing.ConnectedTerminals: Can't obtain PREVIOUS ActivityTables.");

            return false;
          }
          _activity_tables.TableName = "P_ACTIVITYTABLES " + Resource.String("STR_REPORT_ACTIVITY_TABLES");
          _data.Tables.Add(_activity_tables);
        }

        // Current Month
        m_date_from = _next_day.AddDays (-_next_day.Day + 1);
        m_date_to = _next_day;

        // The query end is one month after the rounded opening rather than m_date_to itself, so
        // the current-month table is queried up to a month past the send time.
        _num_terminals_connected_by_provider_day = SqlStatistics.GetNumTerminalsConnectedByProviderAndDay (m_date_from, m_date_to.AddMonths (1), SqlTrx);
        if (_num_terminals_connected_by_provider_day == null)
        {
          Log.Error (" Mailing.ConnectedTerminals: Can't obtain CURRENT NumTerminalsConnectedByProviderAndDay.");

          return false;
        }

        _num_terminals_connected_by_provider_day.TableName = "CONNECTED_TERMINALS_CURRENT_MONTH";
        _data.Tables.Add (_num_terminals_connected_by_provider_day);

        if (FeatureChips.IsGamingTablesEnabled)
        {
          _activity_tables = SqlStatistics.GetActivityTables(m_date_from, SqlTrx);
          if (_activity_tables == null)
          {
            Log.Error(" Mailing.ConnectedTerminals: Can't obtain CURRENT ActivityTables.");

            return false;
          }
          _activity_tables.TableName = "C_ACTIVITYTABLES " + Resource.String("STR_REPORT_ACTIVITY_TABLES");
          _data.Tables.Add(_activity_tables);
        }

        m_body = Misc.DataSetToXml (_data, XmlWriteMode.WriteSchema);

        return true;
      } // Execute

      #endregion Public Methods Override
    }

    #endregion

    #region Class TerminalsWithoutActivity

    /// <summary>
    /// Sends the current list of terminals without activity as XML without schema. The query takes
    /// no dates.
    /// </summary>
    private class TerminalsWithoutActivity : MailingInstance
    {
      #region Constructor Class

      internal TerminalsWithoutActivity (Int64 MailingInstanceId, String Name, DateTime DateSched, MAILING_PROGRAMMING_TYPE Type, String Subject)
      {
        this.m_mailing_instance_id = MailingInstanceId;
        this.m_name = Name;
        this.m_scheduled = DateSched;
        this.m_type = Type;
        this.m_subject = Subject;
        this.m_body = "";

        this.m_date_from = DateTime.MinValue;
        this.m_date_to = DateTime.MaxValue;
        this.m_site_id = "";
        this.m_site_name = "";
      } // TerminalsWithoutActivity

      #endregion

      #region Public Methods Override

      public override Boolean Execute (SqlTransaction SqlTrx)
      {
        DataSet _data;

        DataTable _tables;

        _data = new DataSet ();

        // Both window ends are set to the scheduled time, so every date token in the subject shows
        // the send time.
        m_date_from = m_scheduled;
        m_date_to = m_date_from;

        _tables = SqlStatistics.GetTerminalsWithoutActivity (SqlTrx);
        if (_tables == null)
        {
          Log.Error (" Mailing.TerminalsWithoutActivity: Can't obtain PREVIOUS TerminalsWithoutActivity.");
          return false;
        }
        _data.Tables.Add (_tables);

        m_body = Misc.DataSetToXml (_data, XmlWriteMode.IgnoreSchema);

        return true;
      } // Execute

      #endregion Public Methods Override
    }

    #endregion

    #region Class AccountMovements

    /// <summary>
    /// Sends a one-day account movement report as XML without schema.
    /// </summary>
    private class AccountMovements : MailingInstance
    {
      #region Constructor Class

      internal AccountMovements (Int64 MailingInstanceId, String Name, DateTime DateSched, MAILING_PROGRAMMING_TYPE Type, String Subject)
      {
        this.m_mailing_instance_id = MailingInstanceId;
        this.m_name = Name;
        this.m_scheduled = DateSched;
        this.m_type = Type;
        this.m_subject = Subject;
        this.m_body = "";

        this.m_date_from = DateTime.MinValue;
        this.m_date_to = DateTime.MaxValue;
        this.m_site_id = "";
        this.m_site_name = "";
      } // AccountMovements

      #endregion

      #region Public Methods Override

      public override Boolean Execute (SqlTransaction SqlTrx)
      {
        DataSet _data;

        // CajaUnicaOneDayReport returns the DataSet and sets both window ends from the scheduled
        // time through its out parameters. There is no failure path here, so any exception goes to
        // the catch in Process.
        _data = XMLReport.CajaUnicaOneDayReport (m_scheduled, out m_date_from, out m_date_to);

        m_body = Misc.DataSetToXml (_data, XmlWriteMode.IgnoreSchema);

        return true;
      } // Execute

      #endregion Public Methods Override
    }

    #endregion

    #region Class PatternsMailingAlarms

    /// <summary>
    /// Works like EmailValidation: the stored body is passed through unchanged and Execute always
    /// succeeds.
    /// </summary>
    private class PatternsMailingAlarms : MailingInstance
    {
      #region Constructor Class

      internal PatternsMailingAlarms (Int64 MailingInstanceId, String Name, DateTime DateSched, MAILING_PROGRAMMING_TYPE Type,
                                      String Subject, String Body)
      {
        this.m_mailing_instance_id = MailingInstanceId;
        this.m_name = Name;
        this.m_scheduled = DateSched;
        this.m_type = Type;
        this.m_subject = Subject;
        this.m_body = Body;

        this.m_date_from = DateTime.MinValue;
        this.m_date_to = DateTime.MaxValue;
        this.m_site_id = "";
        this.m_site_name = "";
      } // PatternsMailingAlarms

      #endregion

      #region Public Methods Override

      public override Boolean Execute (SqlTransaction SqlTrx)
      {
        return true;
      } // Execute

      #endregion Public Methods Override
    }

    #endregion

    #region class BirthdayReport
    /// <summary>
    /// Lists accounts whose birthday falls within an upcoming period and sends them as XML without
    /// schema.
    /// </summary>
    public class BirthdayReport : MailingInstance
    {
      #region constructor

      internal BirthdayReport(Int64 MailingInstanceId, String Name, DateTime DateSched, MAILING_PROGRAMMING_TYPE Type, String Subject)
      {
        this.m_mailing_instance_id = MailingInstanceId;
        // The stored name is replaced by a localized title. The window starts at today's date from
        // WGDB.Now and keeps MaxValue as its end.
        this.m_name = Resource.String("STR_MAILING_BIRTHDAY_REPORT");
        this.m_scheduled = DateSched;
        this.m_type = Type;
        this.m_subject = Subject;
        this.m_body = "";

        this.m_date_from = WGDB.Now.Date;
        this.m_date_to = DateTime.MaxValue;
        this.m_site_id = "";
        this.m_site_name = "";
      }

      #endregion

      #region public methods

      /// <summary>
      /// Uses a fresh connection from WGDB.Connection instead of SqlTrx, so its reads happen
      /// outside Process's transaction. A connection that is null or not open aborts with false. An
      /// empty result also returns false, so a period with no birthdays ends as ERROR_PROCESSING in
      /// Process.
      /// </summary>
      public override Boolean Execute(SqlTransaction SqlTrx)
      {
        SqlConnection _sql_conn;
        DataSet _ds_birthdays;

        _sql_conn = null;

        try
        {
          _sql_conn = WGDB.Connection();

          if (_sql_conn == null)
          {
            return false;
          }

          // A connection that is not open is closed unless it is already broken, then disposed and
          // cleared, so the finally block skips it.
          if (_sql_conn.State != ConnectionState.Open)
          {
            if (_sql_conn.State != ConnectionState.Broken)
            {
              _sql_conn.Close();
            }

            _sql_conn.Dispose();
            _sql_conn = null;

            return false;
          }

          _ds_birthdays = LoadData(_sql_conn);

          // When LoadData fails it returns a DataSet with no tables. Tables[0] then throws
          // IndexOutOfRangeException, which the catch below logs, so that case also returns false.
          if (_ds_birthdays == null || _ds_birthdays.Tables[0] == null
            || _ds_birthdays.Tables[0].Rows.Count == 0)
          {
            return false;
          }

          m_body = Misc.DataSetToXml(_ds_birthdays, XmlWriteMode.IgnoreSchema);

          return true;
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);

          return false;
        }
        finally
        {
          // Close errors are ignored so that the result already chosen is still returned.
          if (_sql_conn != null)
          {
            try
            {
              _sql_conn.Close();
            }
            catch { ; }

            _sql_conn = null;
          }
        }
      } // Execute

      #endregion

      #region public static methods

      /// <summary>
      /// Builds and runs the birthday query on the given connection, using localized labels as
      /// column aliases. On success it returns a DataSet holding one table named Birthdays. After
      /// logging an exception it returns an empty DataSet with no tables.
      /// </summary>
      public static DataSet LoadData(SqlConnection SqlConn)
      {
        StringBuilder _sql;
        DataTable _dt_birthdays;
        DataSet _ds;

        _dt_birthdays = new DataTable("Birthdays");
        _ds = new DataSet();

        try
        {
          _sql = new StringBuilder();

          // Single quotes in each label are doubled so the alias stays inside its SQL string
          // literal. For example, Player's name becomes Player''s name.
          _sql.AppendFormat("    SELECT   AC.AC_ACCOUNT_ID AS '{0}'", Resource.String("STR_ACCOUNT_PERSONAL_DATA_ACCOUNT_NUMBER").Replace("'", "''"));
          _sql.AppendFormat("           , AC.AC_HOLDER_NAME AS '{0}'", Resource.String("STR_ACCOUNT_PERSONAL_DATA_PLAYER_NAME").Replace("'", "''"));
          // Style 103 formats the birth date as dd/mm/yyyy.
          _sql.AppendFormat("           , CONVERT(varchar, AC.AC_HOLDER_BIRTH_DATE, 103) AS '{0}'", Resource.String("STR_MAILING_BIRTHDAY_DATE").Replace("'", "''"));
          // Age is the number of hours since birth divided by 8766, which is 365.25 × 24,
          // truncated by integer division: 219,150 hours gives 25.
          _sql.AppendFormat("           , DATEDIFF(hour, AC.AC_HOLDER_BIRTH_DATE,GETDATE())/8766 AS '{0}'", Resource.String("STR_ACCOUNT_PERSONAL_DATA_AGE").Replace("'", "''"));
          _sql.AppendFormat("           , GP.GP_KEY_VALUE AS '{0}'", Resource.String("STR_ACCOUNT_PERSONAL_DATA_LEVEL").Replace("'", "''"));
          _sql.AppendFormat("           , CASE WHEN AC.ac_blocked = 1 THEN '{0}'", Resource.String("STR_FORMAT_GENERAL_BUTTONS_YES").Replace("'", "''"));
          _sql.AppendFormat("                  ELSE '{0}' ", Resource.String("STR_FORMAT_GENERAL_BUTTONS_NO").Replace("'", "''"));          
          _sql.AppendFormat("             END AS '{0}'", Resource.String("STR_ACCOUNT_PERSONAL_DATA_BLOCKED").Replace("'", "''"));
          _sql.AppendFormat("      FROM   ACCOUNTS AC");
          // The level name comes from a PlayerTracking general parameter whose subject key is
          // built as Level0, then the level, then .Name, so level 2 matches Level02.Name. The LEFT
          // JOIN keeps accounts that have no such row, with a NULL level.
          _sql.AppendFormat(" LEFT JOIN   GENERAL_PARAMS GP ON(GP.GP_GROUP_KEY = 'PlayerTracking' AND 'Level0' + CAST(AC.AC_HOLDER_LEVEL AS varchar(10)) + '.Name' = GP.GP_SUBJECT_KEY)");

          // Default mode applies when the parameter is missing or true. The difference in whole
          // years between GETDATE()+7 and GETDATE()−1 is 1 only when an anniversary falls after
          // yesterday and up to a week ahead. Years are measured as 365.25 days, so days near the
          // edges of the window are approximate.
          if (GeneralParam.GetBoolean("Reports", "Birthday", true))
          {
            _sql.AppendLine(@" WHERE 1 = 
                               (FLOOR(DATEDIFF(dd, ac_holder_birth_date, GETDATE() + 7) / 365.25))
                                -
                               (FLOOR(DATEDIFF(dd, ac_holder_birth_date, GETDATE() - 1) / 365.25))");
          }
          else
          {
            // Week mode: each clause finds the start of the current week by counting the weeks
            // since a base New Year's day and adding them back to that day. The base year decides
            // the weekday that starts the week.
            Int32 _first_day_of_year = GetFirstDayOfWeekSQL();
            _sql.AppendLine(" WHERE ");
            //Current Day
            _sql.AppendLine(" (MONTH(ac_holder_birth_date) = MONTH(DATEADD(WEEK, DATEDIFF(WEEK, '" + _first_day_of_year + "-01-01', CURRENT_TIMESTAMP), '" + _first_day_of_year + "-01-01')) AND DAY(ac_holder_birth_date) = DAY(DATEADD(WEEK, DATEDIFF(WEEK, '" + _first_day_of_year + "-01-01', CURRENT_TIMESTAMP), '" + _first_day_of_year + "-01-01'))) ");
            _sql.AppendLine(" OR ");
            //The differents days until the weekend
            for (int _add_days = 1; _add_days <= 6; _add_days++)
            {
              _sql.AppendLine(" (MONTH(ac_holder_birth_date) = MONTH(DATEADD(dd, " + _add_days + ", DATEADD(WEEK, DATEDIFF(WEEK, '" + _first_day_of_year + "-01-01', CURRENT_TIMESTAMP), '" + _first_day_of_year + "-01-01'))) AND DAY(ac_holder_birth_date) = DAY(DATEADD(dd, " + _add_days + ", DATEADD(WEEK, DATEDIFF(WEEK, '" + _first_day_of_year + "-01-01', CURRENT_TIMESTAMP), '" + _first_day_of_year + "-01-01')))) ");

              if (_add_days < 6)
              {
                _sql.AppendLine(" OR ");
              }
            }

          }

          using (SqlCommand _cmd = new SqlCommand(_sql.ToString(), SqlConn))
          {
            using (SqlDataAdapter _sql_adap = new SqlDataAdapter(_cmd))
            {
              _sql_adap.Fill(_dt_birthdays);
            }
          }
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);

          return _ds;
        }

        _ds = new DataSet();
        _ds.Tables.Add(_dt_birthdays);

        return _ds;
      }

      //Function to know what day is the first day of the week, to do the report
      private static int GetFirstDayOfWeekSQL()
      {
        // Returns a year, not a day: 1900 when the configured language's week starts on Monday and
        // 1905 otherwise. 1 January 1900 fell on a Monday and 1 January 1905 on a Sunday, so the
        // base date carries the first weekday into the SQL.
        Int32 _first_day_sql;
        _first_day_sql = 1905;

        if (System.DateTime.Now.FirstDayOfWeek(GeneralParam.GetString("BralaviaGUI", "Language")).DayOfWeek == System.DayOfWeek.Monday)
        {
          _first_day_sql = 1900;
        }

        return _first_day_sql;
      }
      #endregion
    }
    #endregion

    #region Class TITOTicketOutReport

    /// <summary>
    /// Sends one day of ticket-out figures, from yesterday's closing time to today's, as XML
    /// without schema.
    /// </summary>
    public class TITOTicketOutReport : MailingInstance
    {
      #region Constants

      // Formatted data
      private const Int32 FORMATTED_DATETIME = 0;
      /// <summary>
      /// Ordinals into the formatted table. They must match the order of the Columns.Add calls in
      /// LoadFormattedData.
      /// </summary>
      private const Int32 FORMATTED_PREVIOUS_CREATED_COUNT = 1;
      private const Int32 FORMATTED_PREVIOUS_CREATED_AMOUNT = 2;
      private const Int32 FORMATTED_PREVIOUS_CASHED_COUNT = 3;
      private const Int32 FORMATTED_PREVIOUS_CASHED_AMOUNT = 4;
      private const Int32 FORMATTED_PREVIOUS_EXPIRED_COUNT = 5;
      private const Int32 FORMATTED_PREVIOUS_EXPIRED_AMOUNT = 6;
      private const Int32 FORMATTED_PREVIOUS_VALID_COUNT = 7;
      private const Int32 FORMATTED_PREVIOUS_VALID_AMOUNT = 8;
      private const Int32 FORMATTED_CURRENT_NOT_CASHED_COUNT = 9;
      private const Int32 FORMATTED_CURRENT_NOT_CASHED_AMOUNT = 10;
      private const Int32 FORMATTED_CURRENT_VALID_COUNT = 11;
      private const Int32 FORMATTED_CURRENT_VALID_AMOUNT = 12;

      #endregion Constants

      #region Constructor Class

      internal TITOTicketOutReport(Int64 MailingInstanceId, String Name, DateTime DateSched, MAILING_PROGRAMMING_TYPE Type, String Subject)
      {
        this.m_mailing_instance_id = MailingInstanceId;
        this.m_name = Name;
        this.m_scheduled = DateSched;
        this.m_type = Type;
        this.m_subject = Subject;
        this.m_body = "";
        // The window is set in the constructor from WGDB.Now, not from the scheduled time:
        // yesterday at midnight plus ClosingTime hours and ClosingTimeMinutes, one day long. With
        // 8 and 30 it runs from yesterday 08:30 to today 08:30.
        this.m_date_from = WGDB.Now.Date.AddDays(-1);
        this.m_date_from = this.m_date_from.AddHours(GeneralParam.GetInt32("BralaviaGUI", "ClosingTime"));
        this.m_date_from = this.m_date_from.AddMinutes(GeneralParam.GetInt32("BralaviaGUI", "ClosingTimeMinutes"));
        this.m_date_to = this.m_date_from.AddDays(1);
        this.m_site_id = "";
        this.m_site_name = "";
      }

      #endregion Constructor Class

      #region Public Methods Override

      public override Boolean Execute(SqlTransaction SqlTrx)
      {
        DataSet _datatable_data;

        if (!TITOTicketOutReport.LoadFormattedData(out _datatable_data, m_date_from, m_date_to))
        {
          return false;
        }

        m_body = Misc.DataSetToXml(_datatable_data, XmlWriteMode.IgnoreSchema);

        return true;
      }     //Execute

      /// <summary>
      /// Public static, so it can be called without an instance. Returns false with an empty
      /// DataSet when the raw report can't be read. Otherwise it returns one localized table of
      /// thirteen columns, with one row per raw row.
      /// </summary>
      public static Boolean LoadFormattedData(out DataSet DsTicketOutReport, DateTime DateFrom, DateTime DateTo)
      {
        DataTable _raw_data;
        DataTable _dt_formatted_data;
        DataRow _new_row;
        Int32 _diff_count;
        Decimal _diff_amount;

        DsTicketOutReport = new DataSet();

        if (!TicketsReports.GetTicketOutReport(DateFrom, DateTo, out _raw_data))
        {
          return false;
        }

        _dt_formatted_data = new DataTable(Resource.String("STR_MAILING_TICKET_OUT_REPORT_TITLE"));
        _dt_formatted_data.Columns.Add(Resource.String("STR_MAILING_TICKET_OUT_REPORT_COLUMN_00"), Type.GetType("System.DateTime"));
        _dt_formatted_data.Columns.Add(Resource.String("STR_MAILING_TICKET_OUT_REPORT_COLUMN_01"), Type.GetType("System.Int32"));
        _dt_formatted_data.Columns.Add(Resource.String("STR_MAILING_TICKET_OUT_REPORT_COLUMN_02"), Type.GetType("System.Decimal"));
        _dt_formatted_data.Columns.Add(Resource.String("STR_MAILING_TICKET_OUT_REPORT_COLUMN_03"), Type.GetType("System.Int32"));
        _dt_formatted_data.Columns.Add(Resource.String("STR_MAILING_TICKET_OUT_REPORT_COLUMN_04"), Type.GetType("System.Decimal"));
        _dt_formatted_data.Columns.Add(Resource.String("STR_MAILING_TICKET_OUT_REPORT_COLUMN_05"), Type.GetType("System.Int32"));
        _dt_formatted_data.Columns.Add(Resource.String("STR_MAILING_TICKET_OUT_REPORT_COLUMN_06"), Type.GetType("System.Decimal"));
        _dt_formatted_data.Columns.Add(Resource.String("STR_MAILING_TICKET_OUT_REPORT_COLUMN_07"), Type.GetType("System.Int32"));
        _dt_formatted_data.Columns.Add(Resource.String("STR_MAILING_TICKET_OUT_REPORT_COLUMN_08"), Type.GetType("System.Decimal"));
        _dt_formatted_data.Columns.Add(Resource.String("STR_MAILING_TICKET_OUT_REPORT_COLUMN_09"), Type.GetType("System.Int32"));
        _dt_formatted_data.Columns.Add(Resource.String("STR_MAILING_TICKET_OUT_REPORT_COLUMN_10"), Type.GetType("System.Decimal"));
        _dt_formatted_data.Columns.Add(Resource.String("STR_MAILING_TICKET_OUT_REPORT_COLUMN_11"), Type.GetType("System.Int32"));
        _dt_formatted_data.Columns.Add(Resource.String("STR_MAILING_TICKET_OUT_REPORT_COLUMN_12"), Type.GetType("System.Decimal"));

        // Raw columns are read by position. Columns 1–6 are copied into the previous-period count
        // and amount pairs, 7–8 into the current not-cashed pair, and 9–10 are used only in
        // subtractions.
        foreach (DataRow _row in _raw_data.Rows)
        {
          _new_row = _dt_formatted_data.NewRow();

          _new_row[FORMATTED_DATETIME] = (DateTime)_row[0];

          _new_row[FORMATTED_PREVIOUS_CREATED_COUNT] = (Int32)_row[1];
          _new_row[FORMATTED_PREVIOUS_CREATED_AMOUNT] = (Decimal)_row[2];

          _new_row[FORMATTED_PREVIOUS_CASHED_COUNT] = _row[3];
          _new_row[FORMATTED_PREVIOUS_CASHED_AMOUNT] = _row[4];

          _new_row[FORMATTED_PREVIOUS_EXPIRED_COUNT] = _row[5];
          _new_row[FORMATTED_PREVIOUS_EXPIRED_AMOUNT] = _row[6];

          // The previous valid count is column 1 minus column 3 minus column 5: 10, 4 and 1 give
          // 5. The casts throw on DBNull or any other type, and nothing here catches that, so the
          // exception reaches the catch in Process.
          _diff_count = (Int32)_row[1] - (Int32)_row[3] - (Int32)_row[5];
          _new_row[FORMATTED_PREVIOUS_VALID_COUNT] = _diff_count;

          _diff_amount = (Decimal)_row[2] - (Decimal)_row[4] - (Decimal)_row[6];
          _new_row[FORMATTED_PREVIOUS_VALID_AMOUNT] = _diff_amount;

          _new_row[FORMATTED_CURRENT_NOT_CASHED_COUNT] = _row[7];
          _new_row[FORMATTED_CURRENT_NOT_CASHED_AMOUNT] = _row[8];

          // The current valid count is column 7 minus column 9, and the amount is column 8 minus
          // column 10: counts of 6 and 2 give 4.
          _diff_count = (Int32)_row[7] - (Int32)_row[9];
          _new_row[FORMATTED_CURRENT_VALID_COUNT] = _diff_count;

          _diff_amount = (Decimal)_row[8] - (Decimal)_row[10];
          _new_row[FORMATTED_CURRENT_VALID_AMOUNT] = _diff_amount;

          _dt_formatted_data.Rows.Add(_new_row);
        }

        DsTicketOutReport.Tables.Add(_dt_formatted_data);

        return true;
      }     //LoadFormattedData
      #endregion Public Methods Override
    }     //TITOTicketOutReport

    #endregion class TITOTicketOutReport

    #region class MachineAndGameReport

    /// <summary>
    /// Runs the MachineAndGameReport stored procedure for the day before the opening and sends its
    /// rows, with localized headings and row-kind labels, as XML without schema.
    /// </summary>
    private class MachineAndGameReport : MailingInstance 
    {
      #region Constructor

      internal MachineAndGameReport(Int64 MailingInstanceId, String Name, DateTime DateSched, MAILING_PROGRAMMING_TYPE Type, String Subject)
      {
        this.m_mailing_instance_id = MailingInstanceId;
        this.m_name = Name;
        this.m_scheduled = DateSched;
        this.m_type = Type;
        this.m_subject = Subject;
        this.m_body = "";
        // Temporary start value; Execute replaces both window ends.
        this.m_date_from = WGDB.Now.Date;
        this.m_date_to = DateTime.MaxValue;
        this.m_site_id = "";
        this.m_site_name = "";
      }

      #endregion

      #region Public Methods Override

      public override Boolean Execute(SqlTransaction SqlTrx)
      {
        DataSet _csv_details;
        DateTime _day_to_do_report;
        DataTable _machine_and_games;
        DataRow _new_row_csv_details;
        DataTable _temp_data;
        StringBuilder _sb;       

        _temp_data = new DataTable();
        _day_to_do_report = Misc.Opening(m_scheduled);
        // The window is the 24 hours that end at the opening of the scheduled day.
        m_date_from = _day_to_do_report.AddDays(-1);
        m_date_to = _day_to_do_report;

        _sb = new StringBuilder();

        try
        {
          //Generating data
          _sb.AppendLine("EXEC MachineAndGameReport @pDateFrom, @pDateTo, 1");

          // Uses its own DB_TRX instead of SqlTrx, and the third procedure argument is always 1. A
          // failure is logged and returns false before any table is built.
          using (DB_TRX _trx = new DB_TRX())
          {
            using (SqlCommand _cmd_acc_to = new SqlCommand(_sb.ToString(), _trx.SqlTransaction.Connection, _trx.SqlTransaction))
            {
              _cmd_acc_to.Parameters.Add("@pDateFrom", System.Data.SqlDbType.DateTime).Value = m_date_from;
              _cmd_acc_to.Parameters.Add("@pDateTo", System.Data.SqlDbType.DateTime).Value = m_date_to;

              using (SqlDataAdapter _da = new SqlDataAdapter(_cmd_acc_to))
              {
                _da.Fill(_temp_data);
              }
            }
          }
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
          return false;
        }

        _machine_and_games = new DataTable(Resource.String("STR_MAILING_MACHINE_AND_GAME_REPORT_TITLE"));
        _machine_and_games.Columns.Add(Resource.String("STR_MAILING_MACHINE_AND_GAME_REPORT_COLUMN_01"), Type.GetType("System.String"));
        _machine_and_games.Columns.Add(Resource.String("STR_MAILING_MACHINE_AND_GAME_REPORT_COLUMN_02"), Type.GetType("System.String"));
        _machine_and_games.Columns.Add(Resource.String("STR_MAILING_MACHINE_AND_GAME_REPORT_COLUMN_03"), Type.GetType("System.String"));
        _machine_and_games.Columns.Add(Resource.String("STR_MAILING_MACHINE_AND_GAME_REPORT_COLUMN_04"), Type.GetType("System.Decimal"));
        _machine_and_games.Columns.Add(Resource.String("STR_MAILING_MACHINE_AND_GAME_REPORT_COLUMN_05"), Type.GetType("System.Decimal"));
        _machine_and_games.Columns.Add(Resource.String("STR_MAILING_MACHINE_AND_GAME_REPORT_COLUMN_06"), Type.GetType("System.Decimal"));
        _machine_and_games.Columns.Add(Resource.String("STR_MAILING_MACHINE_AND_GAME_REPORT_COLUMN_07"), Type.GetType("System.Decimal"));

        foreach (DataRow _dr in _temp_data.Rows)
        {
          _new_row_csv_details = _machine_and_games.NewRow();
          _new_row_csv_details[0] = (String)_dr[0];          
          // Column 1 holds a row-kind code: 1, 2 and 3 map to the by-machine, by-game and total
          // labels, and any other value leaves the label empty. The cast needs an Int32.
          switch ((Int32)_dr[1])
          {
            case 1:
              _new_row_csv_details[1] = Resource.String("STR_MAILING_MACHINE_AND_GAME_REPORT_BYMACHINE");
              break;
            case 2:
              _new_row_csv_details[1] = Resource.String("STR_MAILING_MACHINE_AND_GAME_REPORT_BYGAME");
              break;
            case 3:
              _new_row_csv_details[1] = Resource.String("STR_MAILING_MACHINE_AND_GAME_REPORT_TOTAL");
              break;
            default:
              _new_row_csv_details[1] = "";
              break;
          }
          // Columns 2–6 are copied unchanged. Target columns 3–6 are Decimal, so their values must
          // convert to Decimal.
          _new_row_csv_details[2] = _dr[2];
          _new_row_csv_details[3] = _dr[3];
          _new_row_csv_details[4] = _dr[4];
          _new_row_csv_details[5] = _dr[5];
          _new_row_csv_details[6] = _dr[6];

          _machine_and_games.Rows.Add(_new_row_csv_details);
        }

        _csv_details = new DataSet();
        _csv_details.Tables.Add(_machine_and_games);
        m_body = Misc.DataSetToXml(_csv_details, XmlWriteMode.IgnoreSchema); 
        return true;
      } // Execute

      #endregion Public Methods Override

    }

    #endregion

    #region Class TITOHoldvsWin

    /// <summary>
    /// Builds an HTML hold-versus-win report for the day ending at the opening of the scheduled
    /// day.
    /// </summary>
    private class TITOHoldvsWin : MailingInstance
    {
      #region Constructor Class

      internal TITOHoldvsWin (Int64 MailingInstanceId, String Name, DateTime DateSched, MAILING_PROGRAMMING_TYPE Type, String Subject)
      {
        this.m_mailing_instance_id = MailingInstanceId;
        this.m_name = Name;
        this.m_scheduled = DateSched;
        this.m_type = Type;
        this.m_subject = Subject;
        this.m_body = "";

        this.m_date_from = DateTime.MinValue;
        this.m_date_to = DateTime.MaxValue;
        this.m_site_id = "";
        this.m_site_name = "";
      } // TITOHoldvsWin

      #endregion

      #region Public Methods Override

      public override Boolean Execute(SqlTransaction SqlTrx)
      {
        TYPE_MAILING_HOLDVSWIN _data;
        _data = new TYPE_MAILING_HOLDVSWIN();

        DateTime _today_opening;

        _data.site_name = m_site_id + " - " + m_site_name;

        _today_opening = Misc.Opening(m_scheduled);

        _data.date_to = _today_opening;
        _data.date_from = _data.date_to.AddDays(-1);

        m_date_from = _data.date_from;
        m_date_to = _data.date_to;

        // All three calls fill parts of _data before it is rendered. Reception data is read with
        // no dates, cashier data with both window ends, and the main figures with the start only.
        Cashier.ReadHoldvsWinReceptionData(SqlTrx, ref _data.reception_data); 
        Cashier.ReadHoldvsWinCashierData(m_date_from, m_date_to, SqlTrx, ref _data.cashier_data);  
        Cashier.ReadHoldvsWinData(m_date_from, SqlTrx, ref _data);

        HoldvsWinReport _hold_report;

        _hold_report = new HoldvsWinReport(_data);

        m_body = _hold_report.GetHTML();

        return true;
      } // Execute

      #endregion Public Methods Override
    }

    #endregion

    #region Class MailingForReportToolGeneric

    /// <summary>
    /// Runs a report-tool report chosen by type minus 100 and sends its first data set, plus a
    /// parameters_report table, as XML with schema.
    /// </summary>
    private class MailingForReportToolGeneric : MailingInstance
    {
      #region Constructor Class

      internal MailingForReportToolGeneric(Int64 MailingInstanceId, String Name, DateTime DateSched, MAILING_PROGRAMMING_TYPE Type, String Subject)
      {
        this.m_mailing_instance_id = MailingInstanceId;
        this.m_name = Name;
        this.m_scheduled = DateSched;
        this.m_type = Type;
        this.m_subject = Subject;
        this.m_body = "";

        this.m_date_from = DateTime.MinValue;
        this.m_date_to = DateTime.MaxValue;
        this.m_site_id = "";
        this.m_site_name = "";
      } // MailingForReportToolGeneric

      #endregion

      #region Public Methods Override

      public override Boolean Execute(SqlTransaction SqlTrx)
      {
        DataSet _data;
        DataTable _parameter_report_table;
        DataRow _new_row;
        WELVOLIA.Common.GenericReport.ReportToolGetDataResponse _repDataResp;
        WELVOLIA.Common.GenericReport.ReportToolFilterType _typeFilter;
        String _nameReport; 
        
        // The report id is the type minus 100, so type 105 runs report 5, and the window comes
        // back through the out parameters. GetReportData returns null when no config matches or a
        // custom filter fails; the Success check then throws, and Process catches it and records
        // an error.
        _repDataResp = GetReportData( (Int32)this.m_type - 100, out  _nameReport,out _typeFilter, out  m_date_from, out  m_date_to);
        if (_repDataResp.Success)
        {
          // Only the first metadata entry's DataSet is sent, and the parameter table is added to
          // that same DataSet.
          _data = _repDataResp.MetaDatas[0].DataReport.DataSet;
         
          _parameter_report_table = new DataTable("parameters_report");
          _parameter_report_table.Columns.Add("parameter", Type.GetType("System.String"));
          _parameter_report_table.Columns.Add("value", Type.GetType("System.String"));

          // Crear nuevos datos para agregar a la tabla     
          // Name report
          _new_row = _parameter_report_table.NewRow();
          _new_row[0] = "nameReport";
          _new_row[1] = _nameReport;
          _parameter_report_table.Rows.Add(_new_row);

          // Type Filter
          _new_row = _parameter_report_table.NewRow(); ;
          _new_row[0] = "typeFilter";
          // The filter type is written as its hash code, converted to a string.
          _new_row[1] = _typeFilter.GetHashCode().ToString();
          _parameter_report_table.Rows.Add(_new_row);

          // Month/year and custom filters record Month from the start and Year from the end; both
          // ends are today's opening in those cases. Every other filter type records dateFrom and
          // dateTo in yyyy-MM-dd HH:mm:ss format.
          if (_typeFilter == WELVOLIA.Common.GenericReport.ReportToolFilterType.MonthYear || _typeFilter == WELVOLIA.Common.GenericReport.ReportToolFilterType.CustomFilters)
          {
            // Month
            _new_row = _parameter_report_table.NewRow(); ;
            _new_row[0] = "Month";
            _new_row[1] = m_date_from.Month.ToString();
            _parameter_report_table.Rows.Add(_new_row);

            // Year
            _new_row = _parameter_report_table.NewRow();
            _new_row[0] = "Year";
            _new_row[1] = m_date_to.Year.ToString();
            _parameter_report_table.Rows.Add(_new_row);

          }
          else
          {
            // Date From
            _new_row = _parameter_report_table.NewRow();
            _new_row[0] = "dateFrom";
            _new_row[1] = m_date_from.ToString("yyyy-MM-dd HH:mm:ss");
            _parameter_report_table.Rows.Add(_new_row);

            // Date To
            _new_row = _parameter_report_table.NewRow();
            _new_row[0] = "dateTo";
            _new_row[1] = m_date_to.ToString("yyyy-MM-dd HH:mm:ss");
            _parameter_report_table.Rows.Add(_new_row);
          }

          _data.Tables.Add(_parameter_report_table);
          m_body = Misc.DataSetToXml(_data, XmlWriteMode.WriteSchema);
        }
        else 
        {
          return false;
        }

        return true;
    }

    /// <summary>
    /// Loads the report-tool configs for the id and disposes the config service. It then builds a
    /// request from the first config whose ReportID matches and runs it. Returns null when the
    /// config call fails, no config matches, or a custom filter value can't be converted. The out
    /// values stay FromToDate, MinValue, MaxValue and an empty name unless a matching config
    /// changes them.
    /// </summary>
    private GenericReport.ReportToolGetDataResponse GetReportData(Int32 reportId,out String _nameReport, out WELVOLIA.Common.GenericReport.ReportToolFilterType _typeFilter, out DateTime _fromDate, out DateTime _toDate)
    {
      WELVOLIA.Common.GenericReport.ReportToolConfigService _tool_report_configs;
      WELVOLIA.Common.GenericReport.IReportToolConfigService _config_service;
      WELVOLIA.Common.GenericReport.ReportToolConfigResponse _reports;
      WELVOLIA.Common.GenericReport.GetDataBaseReportRequest _get_report_request;
      WELVOLIA.Common.GenericReport.ReportToolMonthYearFilter _filter_month_year;
      WELVOLIA.Common.GenericReport.ReportToolFromToDateFilter _filter_from_to_date;
      WELVOLIA.Common.GenericReport.ReportToolCustomFilter _custom_filter;
      WELVOLIA.Common.GenericReport.IReportToolGetDataService _get_report_data;

      _tool_report_configs = new WELVOLIA.Common.GenericReport.ReportToolConfigService();
      _config_service = _tool_report_configs;

      // The service is disposed as soon as the configs are read; only _reports is used after that.
      using (_tool_report_configs)
      {
        _reports = _config_service.GetReportToolConfig(reportId);

      }

      _get_report_request = new WELVOLIA.Common.GenericReport.GetDataBaseReportRequest();
      _get_report_data = new WELVOLIA.Common.GenericReport.ReportToolGetDataService();

      // Get Id of de report and parameters
      _typeFilter = WELVOLIA.Common.GenericReport.ReportToolFilterType.FromToDate;
      _fromDate = DateTime.MinValue;
      _toDate = DateTime.MaxValue;
      _nameReport = "";

      if (_reports.Success) 
      {
        foreach (WELVOLIA.Common.GenericReport.ReportToolConfigDTO _cfg in _reports.ReportToolConfigs) 
        {
          if (_cfg.ReportID == reportId)
          {
            _get_report_request.Report = _cfg;
            _nameReport = _cfg.ReportName;

            switch (_cfg.Filters.FilterType)
            {
              // Month and year both come from today's opening, so the report covers the month that
              // contains it.
              case WELVOLIA.Common.GenericReport.ReportToolFilterType.MonthYear:
                _fromDate = Misc.TodayOpening();
                _toDate = Misc.TodayOpening();
                _filter_month_year = new WELVOLIA.Common.GenericReport.ReportToolMonthYearFilter();
                _filter_month_year.FilterType = _get_report_request.Report.Filters.FilterType;
                _filter_month_year.Month = _fromDate.Month;
                _filter_month_year.Year = _toDate.Year;
                _typeFilter = WELVOLIA.Common.GenericReport.ReportToolFilterType.MonthYear;
                _get_report_request.Report.Filters = _filter_month_year;
                break;
              case WELVOLIA.Common.GenericReport.ReportToolFilterType.FromToDate:
                // The range runs from yesterday's opening to today's opening.
                _fromDate = Misc.TodayOpening().AddDays(-1);
                _toDate = Misc.TodayOpening();
                _filter_from_to_date = new WELVOLIA.Common.GenericReport.ReportToolFromToDateFilter();
                _filter_from_to_date.FilterType = _get_report_request.Report.Filters.FilterType;
                _filter_from_to_date.From = _fromDate;
                _filter_from_to_date.To = _toDate;
                _typeFilter = WELVOLIA.Common.GenericReport.ReportToolFilterType.FromToDate;
                _get_report_request.Report.Filters = _filter_from_to_date;
                break;
              case WELVOLIA.Common.GenericReport.ReportToolFilterType.CustomFilters:
                // Each design filter becomes a SqlParameter converted according to its control
                // type. Both window ends are today's opening and are used only in the parameter
                // table.
                _fromDate = Misc.TodayOpening();
                _toDate = Misc.TodayOpening();
                SqlParameter[] _parameteres;
                Int32 _n;

                // The array has one slot per filter. A filter with a blank default is skipped with
                // a warning, but _n still advances, so its slot stays null and positions keep
                // lining up with the filters.
                _parameteres = new SqlParameter[_get_report_request.Report.Filters.Filters.Length];

                try
                {
                  _n = 0;
                  foreach (WELVOLIA.Common.GenericReport.ReportToolDesignFilter _rtdf in _get_report_request.Report.Filters.Filters)
                  {
                    if (_rtdf.Value.Trim() == "")
                    {
                      Log.Warning("The value default for parameter " + _rtdf.TextControl.Label + " is empty.");
                    }
                    else
                    {
                      _parameteres[_n] = new SqlParameter();
                      _parameteres[_n].ParameterName = _rtdf.ParameterStoredProcedure.Name;
                      _parameteres[_n].SqlDbType = _rtdf.ParameterStoredProcedure.Type;
                      // Control types other than the four listed leave the parameter's Value
                      // unset. A value that won't convert, such as "abc" for a combo, throws; the
                      // exception is logged and null is returned.
                      switch (_rtdf.TypeControl)
                      {
                        case WELVOLIA.Common.GenericReport.ReportToolTypeControl.CheckBox:
                        case WELVOLIA.Common.GenericReport.ReportToolTypeControl.RadioButton:
                          _parameteres[_n].Value = Convert.ToBoolean(_rtdf.Value);
                          break;
                        case WELVOLIA.Common.GenericReport.ReportToolTypeControl.uc_combo:
                          _parameteres[_n].Value = Convert.ToInt32(_rtdf.Value);
                          break;
                        case WELVOLIA.Common.GenericReport.ReportToolTypeControl.uc_date_picker:
                          _parameteres[_n].Value = Misc.GetValueDateTimeReportTool(_rtdf.Value);
                          break;
                        case WELVOLIA.Common.GenericReport.ReportToolTypeControl.uc_entry_field:
                          _parameteres[_n].Value = _rtdf.Value;
                          break;
                      }
                    }

                    _n++;
                  }

                  _custom_filter = new WELVOLIA.Common.GenericReport.ReportToolCustomFilter();
                  _custom_filter.FilterType = _get_report_request.Report.Filters.FilterType;
                  _custom_filter.dbParameters = _parameteres;
                  _typeFilter = WELVOLIA.Common.GenericReport.ReportToolFilterType.CustomFilters;
                  _get_report_request.Report.Filters = _custom_filter;

                }
                catch (Exception _ex)
                {
                  Log.Exception(_ex);
                  return null;
                }

                break;
            }

            // Runs for the first matching config only; later configs with the same id are never
            // reached. Filter types not handled by the switch keep the config's own filters.
            return _get_report_data.GetDataBaseReport(_get_report_request);
          }
        }
      }
        

      return null;
    }


      #endregion Public Methods Override
    }

    #endregion

    #region class WINUPFeedbackReport

    /// <summary>
    /// Sends one day of feedback entries, using the same closing-time window as the ticket-out
    /// report, as XML without schema.
    /// </summary>
    public class WINUPFeedbackReport : MailingInstance
    {
      #region Constants

      /// <summary>
      /// Ordinals of the five string columns. They must match the order of the Columns.Add calls.
      /// </summary>
      private const Int32 FORMATTED_NAME = 0;
      private const Int32 FORMATTED_EMAIL = 1;
      private const Int32 FORMATTED_TELEPHONE = 2;
      private const Int32 FORMATTED_SUBJECT = 3;
      private const Int32 FORMATTED_MESSAGE = 4;

      #endregion Constants

      #region Constructor Class

      internal WINUPFeedbackReport(Int64 MailingInstanceId, String Name, DateTime DateSched, MAILING_PROGRAMMING_TYPE Type, String Subject)
      {
        this.m_mailing_instance_id = MailingInstanceId;
        this.m_name = Name;
        this.m_scheduled = DateSched;
        this.m_type = Type;
        this.m_subject = Subject;
        this.m_body = "";
        // Computed from WGDB.Now at construction: yesterday's closing time up to today's.
        this.m_date_from = WGDB.Now.Date.AddDays(-1);
        this.m_date_from = this.m_date_from.AddHours(GeneralParam.GetInt32("BralaviaGUI", "ClosingTime"));
        this.m_date_from = this.m_date_from.AddMinutes(GeneralParam.GetInt32("BralaviaGUI", "ClosingTimeMinutes"));
        this.m_date_to = this.m_date_from.AddDays(1);
        this.m_site_id = "";
        this.m_site_name = "";
      }

      #endregion Constructor Class

      #region Public Methods Override

      public override Boolean Execute(SqlTransaction SqlTrx)
      {
        DataSet _datatable_data;

        if (!WINUPFeedbackReport.LoadFormattedData(out _datatable_data, m_date_from, m_date_to))
        {
          return false;
        }

        m_body = Misc.DataSetToXml(_datatable_data, XmlWriteMode.IgnoreSchema);

        return true;
      }

      /// <summary>
      /// Returns false with an empty DataSet when the raw feedback can't be read. Otherwise it
      /// copies the first five raw columns of every row, by position, into a localized five-column
      /// string table.
      /// </summary>
      public static Boolean LoadFormattedData(out DataSet DsFeedbackReport, DateTime DateFrom, DateTime DateTo)
      {
        DataTable _raw_data;
        DataTable _dt_formatted_data;
        DataRow _new_row;

        DsFeedbackReport = new DataSet();

        if (!FeedbackReports.GetFeedbackReport(DateFrom, DateTo, out _raw_data))
        {
          return false;
        }

        _dt_formatted_data = new DataTable(Resource.String("STR_MAILING_WIN_UP_FEEDBACK_REPORT_TITLE"));
        _dt_formatted_data.Columns.Add(Resource.String("STR_MAILING_WIN_UP_FEEDBACK_COLUMN_00"), Type.GetType("System.String"));
        _dt_formatted_data.Columns.Add(Resource.String("STR_MAILING_WIN_UP_FEEDBACK_COLUMN_01"), Type.GetType("System.String"));
        _dt_formatted_data.Columns.Add(Resource.String("STR_MAILING_WIN_UP_FEEDBACK_COLUMN_02"), Type.GetType("System.String"));
        _dt_formatted_data.Columns.Add(Resource.String("STR_MAILING_WIN_UP_FEEDBACK_COLUMN_03"), Type.GetType("System.String"));
        _dt_formatted_data.Columns.Add(Resource.String("STR_MAILING_WIN_UP_FEEDBACK_COLUMN_04"), Type.GetType("System.String"));

        foreach (DataRow _row in _raw_data.Rows)
        {
          _new_row = _dt_formatted_data.NewRow();

          _new_row[FORMATTED_NAME] = _row[0];

          _new_row[FORMATTED_EMAIL] = _row[1];

          _new_row[FORMATTED_TELEPHONE] = _row[2];

          _new_row[FORMATTED_SUBJECT] = _row[3];

          _new_row[FORMATTED_MESSAGE] = _row[4];

          _dt_formatted_data.Rows.Add(_new_row);
        }

        DsFeedbackReport.Tables.Add(_dt_formatted_data);

        return true;
      }

      #endregion Public Methods Override
    }
    #endregion

    #region Class HourlyScoreReport

    /// <summary>
    /// Sends figures for each gaming-table session, split into hourly column groups that start at
    /// the opening hour, as XML without schema.
    /// </summary>
    public class HourlyScoreReport : MailingInstance
    {
      #region Constructor Class

      internal HourlyScoreReport(Int64 MailingInstanceId, String Name, DateTime DateSched, MAILING_PROGRAMMING_TYPE Type, String Subject)
      {
        this.m_mailing_instance_id = MailingInstanceId;
        this.m_name = Name;
        this.m_scheduled = DateSched;
        this.m_type = Type;
        this.m_subject = Subject;
        this.m_body = "";
        // The window runs from today's opening to the scheduled time.
        this.m_date_from = Misc.TodayOpening();
        this.m_date_to = this.m_scheduled;
        this.m_site_id = "";
        this.m_site_name = "";
      }
      #endregion Constructor Class

      #region Public Methods Override
      public override Boolean Execute(SqlTransaction SqlTrx)
      {
        DataSet _datatable_data;

        // Only the start is passed; m_date_to is used just for the subject.
        if (!HourlyScoreReport.LoadFormattedData(out _datatable_data, m_date_from))
        {
          return false;
        }

        m_body = Misc.DataSetToXml(_datatable_data, XmlWriteMode.IgnoreSchema);

        return true;
      }
      #endregion
      
      public static Boolean LoadFormattedData(out DataSet DsHourlyScoreReport, DateTime DateFrom)
      {
        // Twenty-four hourly groups plus one final group keyed 9999, each with four columns,
        // giving 100 hour columns after the nine fixed ones.
        const int NUM_DINAMICAL_GROUP_HOURS = 25;
        DataTable _raw_data;
        DataRow _new_row;
        DataTable _dt_formatted_data;
        Int32 _hour;
        // The hour code is the opening hour followed by 00: hour 8 gives "800", read as 800, and
        // hour 0 gives "000", read as 0.
        Int32.TryParse(Misc.TodayOpening().Hour.ToString() + "00", out _hour);

        DsHourlyScoreReport = new DataSet();

        // Any exception, including a column name missing from the raw data, returns false without
        // being logged.
        try
        {
          // Reads through its own DB_TRX, not through Process's transaction.
          using (DB_TRX _trx = new DB_TRX())
          {
            SqlStatistics.GetHourlyScoreReport(_trx.SqlTransaction, DateFrom, out _raw_data);
          }

          _dt_formatted_data = new DataTable(Resource.String("STR_MAILING_HOURLY_SCORE_REPORT"));
          _dt_formatted_data.Columns.Add("TYPE_NAME", Type.GetType("System.String"));
          _dt_formatted_data.Columns.Add("TABLE_NAME", Type.GetType("System.String"));
          _dt_formatted_data.Columns.Add("OPENING_DATE", Type.GetType("System.DateTime"));
          _dt_formatted_data.Columns.Add("CLOSING_DATE", Type.GetType("System.DateTime"));
          _dt_formatted_data.Columns.Add("GAMING_TABLE_SESSION_ID", Type.GetType("System.Int32"));
          _dt_formatted_data.Columns.Add("SESION_NAME", Type.GetType("System.String"));
          _dt_formatted_data.Columns.Add("INITIAL_BALANCE", Type.GetType("System.Decimal"));
          _dt_formatted_data.Columns.Add("FINAL_BALANCE", Type.GetType("System.Decimal"));
          _dt_formatted_data.Columns.Add("NUM_SEATS_IN_TABLE", Type.GetType("System.Int32"));

          // Column groups run from the opening hour up to 2300, wrap to 0000 and continue. With
          // opening hour 8 the order is 0800 to 2300, then 0000 to 0700, then 9999. PadLeft turns
          // 800 into "0800".
          for (int _i = 1; _i <= NUM_DINAMICAL_GROUP_HOURS; _i++ )
          {
            if (_i == NUM_DINAMICAL_GROUP_HOURS)
            {
              _hour = 9999;
            }
            _dt_formatted_data.Columns.Add(_hour.ToString().PadLeft(4, '0') + "-GT_DROP", Type.GetType("System.Decimal"));
            _dt_formatted_data.Columns.Add(_hour.ToString().PadLeft(4, '0') + "-GT_WIN_LOSS", Type.GetType("System.Decimal"));
            _dt_formatted_data.Columns.Add(_hour.ToString().PadLeft(4, '0') + "-GT_HOLD", Type.GetType("System.Decimal"));
            _dt_formatted_data.Columns.Add(_hour.ToString().PadLeft(4, '0') + "-GT_OCCUPATION_NUMBER", Type.GetType("System.Decimal"));

            // After the 9999 group the code adds 100, giving 10099. That value is never used,
            // because _hour is reset before the next loop.
            if (_hour == 2300)
            {
              _hour = 0;
            }
            else
            {
              _hour += 100;
            }
          }

          // Reset so the row loop walks the same hour sequence in which the columns were created.
          Int32.TryParse(Misc.TodayOpening().Hour.ToString() + "00", out _hour);
          foreach (DataRow _row in _raw_data.Rows)
          {
            _new_row = _dt_formatted_data.NewRow();

            _new_row["TYPE_NAME"] = _row["TYPE_NAME"];
            _new_row["TABLE_NAME"] = _row["TABLE_NAME"];
            _new_row["OPENING_DATE"] = _row["OPENING_DATE"];
            _new_row["CLOSING_DATE"] = _row["CLOSING_DATE"];
            _new_row["GAMING_TABLE_SESSION_ID"] = _row["GAMING_TABLE_SESSION_ID"];
            _new_row["SESION_NAME"] = _row["SESION_NAME"];
            _new_row["INITIAL_BALANCE"] = _row["INITIAL_BALANCE"];
            _new_row["FINAL_BALANCE"] = _row["FINAL_BALANCE"];
            _new_row["NUM_SEATS_IN_TABLE"] = _row["NUM_SEATS_IN_TABLE"];

            // The row is added before its hour values are set; changes made to a DataRow after Add
            // still land in the table.
            _dt_formatted_data.Rows.Add(_new_row);
            for (int _i = 1; _i <= NUM_DINAMICAL_GROUP_HOURS; _i++ )
            {
              if (_i == NUM_DINAMICAL_GROUP_HOURS)
              {
                _hour = 9999;
              }
              // The raw table must have columns with exactly these names; otherwise the lookup
              // throws and the method returns false.
              _new_row[_hour.ToString().PadLeft(4, '0') + "-GT_DROP"] = _row[_hour.ToString().PadLeft(4, '0') + "-GT_DROP"];
              _new_row[_hour.ToString().PadLeft(4, '0') + "-GT_WIN_LOSS"] = _row[_hour.ToString().PadLeft(4, '0') + "-GT_WIN_LOSS"];
              _new_row[_hour.ToString().PadLeft(4, '0') + "-GT_HOLD"] = _row[_hour.ToString().PadLeft(4, '0') + "-GT_HOLD"];
              _new_row[_hour.ToString().PadLeft(4, '0') + "-GT_OCCUPATION_NUMBER"] = _row[_hour.ToString().PadLeft(4, '0') + "-GT_OCCUPATION_NUMBER"];
              
              if (_hour == 2300)
              {
                _hour = 0;
              }
              else
              {
                _hour += 100;
              }

              // Reset after the 9999 group so the next raw row starts again at the opening hour.
              if (_i == NUM_DINAMICAL_GROUP_HOURS)
              {
                Int32.TryParse(Misc.TodayOpening().Hour.ToString() + "00", out _hour);
              }
            }
          }

          DsHourlyScoreReport.Tables.Add(_dt_formatted_data);
        }
        catch (Exception)
        {
          return false;
        }
        
        return true;
      }
    }
    #endregion

    #region Class CoinInReport

    /// <summary>
    /// Renders an HTML take report from the first row returned by the sp_TakeReport stored
    /// procedure.
    /// </summary>
    public class CoinInReport : MailingInstance
    {
      #region Constructor Class

      internal CoinInReport (Int64 MailingInstanceId, String Name, DateTime DateSched, MAILING_PROGRAMMING_TYPE Type, String Subject)
      {
        this.m_mailing_instance_id = MailingInstanceId;
        this.m_name = Name;
        this.m_scheduled = DateSched;
        this.m_type = Type;
        this.m_subject = Subject;
        this.m_body = "";

        this.m_date_from = DateTime.MinValue;
        this.m_date_to = DateTime.MaxValue;
        this.m_site_id = "";
        this.m_site_name = "";
      } // CoinInReport

      #endregion

      #region Public Methods Override

      public override Boolean Execute (SqlTransaction SqlTrx)
      {
        TYPE_MAILING_COIN_IN_REPORT coint_in_data;
        coint_in_data = new TYPE_MAILING_COIN_IN_REPORT();
        // The site label is built from the fields Process filled before calling Execute.
        coint_in_data.site_name = string.Format("{0} - {1}", m_site_id, m_site_name);

        // On failure the method returns before touching the window. On success both window ends
        // come from the procedure's row.
        if (!LoadFormattedData(ref coint_in_data))
        {
          return false;
        }
        m_date_from = coint_in_data.date_from;
        m_date_to = coint_in_data.date_to;

        // Fully qualified because, inside this nested class, the simple name CoinInReport would
        // resolve to the nested class itself and not to the HTML report class.
        WELVOLIA.Common.CoinInReport _coin_in_report;

        _coin_in_report = new WELVOLIA.Common.CoinInReport(coint_in_data);

        m_body = _coin_in_report.GetHTML();

        return true;
      } // Execute
      #endregion Public Methods Override

      #region Private Methods
      /// <summary>
      /// Calls sp_TakeReport with no parameters and a 60-second timeout under its own DB_TRX, then
      /// reads the first row by position: 1 free play, 4 coin-in, 5 take-out win, 6 percentage, 7
      /// win per unit, 8 head count, and 10 and 11 the window. Returns false only after logging an
      /// exception; an empty result leaves CoininData unchanged and still returns true.
      /// </summary>
      public static Boolean LoadFormattedData(ref TYPE_MAILING_COIN_IN_REPORT CoininData)
      {
        DataTable _dt_coint_in;
        String _sql_query;
        StringBuilder _sb;

        _sql_query = "sp_TakeReport";
        _sb = new StringBuilder();        

        try
        {
          using (DB_TRX _db_trx = new DB_TRX()) 
          {
            // The command is created with the empty builder text; its type, timeout, transaction
            // and text are set before Fill.
            using (SqlCommand _sql_include = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection))
            {
              using (SqlDataAdapter _sql_da = new SqlDataAdapter())
              {
                _dt_coint_in = new DataTable("TakeReport");
                _sql_include.CommandType = CommandType.StoredProcedure;
                _sql_include.CommandTimeout = 60;
                _sql_include.Transaction = _db_trx.SqlTransaction;
                _sql_include.CommandText = _sql_query;
                _sql_da.SelectCommand = _sql_include;
                _sql_da.Fill(_dt_coint_in);
              }
            }
          }

          if (_dt_coint_in != null && _dt_coint_in.Rows.Count > 0)
          {
            // A DBNull number becomes 0. For columns 10 and 11 a DBNull becomes the integer 0,
            // which Convert.ToDateTime rejects with InvalidCastException, so the catch returns
            // false.
            CoininData.coinin = Convert.ToDecimal(_dt_coint_in.Rows[0].ItemArray[4] == DBNull.Value ? 0 : _dt_coint_in.Rows[0].ItemArray[4]);
            CoininData.take_out_win = Convert.ToDecimal (_dt_coint_in.Rows[0].ItemArray[5] == DBNull.Value ? 0 : _dt_coint_in.Rows[0].ItemArray[5]);
            CoininData.take_out_percentage = Convert.ToDecimal(_dt_coint_in.Rows[0].ItemArray[6] == DBNull.Value ? 0 : _dt_coint_in.Rows[0].ItemArray[6]);
            CoininData.take_out_win_per_unit = Convert.ToDecimal(_dt_coint_in.Rows[0].ItemArray[7] == DBNull.Value ? 0 : _dt_coint_in.Rows[0].ItemArray[7]);
            CoininData.head_count = Convert.ToInt32(_dt_coint_in.Rows[0].ItemArray[8] == DBNull.Value ? 0 : _dt_coint_in.Rows[0].ItemArray[8]);
            CoininData.free_play = Convert.ToDecimal(_dt_coint_in.Rows[0].ItemArray[1] == DBNull.Value ? 0 : _dt_coint_in.Rows[0].ItemArray[1]);
            CoininData.date_from = Convert.ToDateTime(_dt_coint_in.Rows[0].ItemArray[10] == DBNull.Value ? 0 : _dt_coint_in.Rows[0].ItemArray[10]);
            CoininData.date_to = Convert.ToDateTime(_dt_coint_in.Rows[0].ItemArray[11] == DBNull.Value ? 0 : _dt_coint_in.Rows[0].ItemArray[11]);
          }

        } catch (Exception _ex)
        {
          Log.Exception(_ex); 
          return false; 
        }

        return true;
      }
      #endregion  Private Methods

    } // CoinInReport
    #endregion

  } // MailingInstance
} // WELVOLIA.Common
