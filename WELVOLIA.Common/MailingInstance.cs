/*
 * Base of all mailing kinds. Create reads a stored instance and chooses the nested subclass from
 * its programming type. Process then runs it inside one database transaction: it marks the
 * instance READY with an empty body, calls the subclass's Execute, formats the subject from the
 * fields Execute set, and saves the final status and body. The subclasses share the private fields
 * below: each constructor seeds them, Execute fills the dates and m_body, and Process fills the
 * site fields and the subject.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.CommonA;
using WELVOLIA.Common.GenericReport;
using Bralavia.Logger;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using WELVOLIA.Common.TITO;
using WELVOLIA.Common.WinUp;

namespace WELVOLIA.Common
{
  internal partial class MailingInstance
  {
    /// <summary>
    /// The nested subclasses assign these private fields directly, which C# allows because nested
    /// types can access their containing type's private members.
    /// </summary>
    private long m_mailing_instance_id;
    private String m_name;
    private DateTime m_scheduled;
    private MAILING_PROGRAMMING_TYPE m_type;
    private String m_subject;
    private String m_body;
    /// <summary>
    /// Most constructors start the dates as MinValue and MaxValue; whatever value they hold when
    /// Execute finishes is what the date and time placeholders of the subject show.
    /// </summary>
    private DateTime m_date_from;
    private DateTime m_date_to;
    private String m_site_id;
    private String m_site_name;

    //------------------------------------------------------------------------------
    // PURPOSE: Create the Mailing Instance Item.
    //
    //  PARAMS:
    //      - INPUT:
    //          - MailingInstanceId
    //
    //      - OUTPUT:
    //
    // RETURNS: Instance Item
    public static MailingInstance Create(long MailingInstanceId)
    {
      String _name;
      DateTime _date_sched;
      MAILING_PROGRAMMING_TYPE _type;
      String _subject;
      String _body;

      // Returns null when the read fails; it also returns null for a disabled hourly score report
      // and for any type that has no case and lies outside the report tool range.
      if (!Mailing.ReadInstance(MailingInstanceId, out _name, out _date_sched, out _type, out _subject, out _body))
      {
        return null;
      }

      switch (_type)
      {
        case MAILING_PROGRAMMING_TYPE.EMAIL_VALIDATION:
          return new EmailValidation(MailingInstanceId, _name, _date_sched, _type, _subject, _body);

        case MAILING_PROGRAMMING_TYPE.CASH_INFORMATION:
          return new CashInformation(MailingInstanceId, _name, _date_sched, _type, _subject);

        case MAILING_PROGRAMMING_TYPE.WELVOLIA_STATISTICS:
          return new WelvoliaStatistics(MailingInstanceId, _name, _date_sched, _type, _subject);

        case MAILING_PROGRAMMING_TYPE.CONNECTED_TERMINALS:
          return new ConnectedTerminals(MailingInstanceId, _name, _date_sched, _type, _subject);

        case MAILING_PROGRAMMING_TYPE.GAMINGHALL_CONNECTED_TERMINALS:
          return new GamingHallConnectedTerminals(MailingInstanceId, _name, _date_sched, _type, _subject);

        case MAILING_PROGRAMMING_TYPE.ACCOUNT_MOVEMENTS:
          return new AccountMovements(MailingInstanceId, _name, _date_sched, _type, _subject);

        case MAILING_PROGRAMMING_TYPE.TERMINALS_WITHOUT_ACTIVITY:
          return new TerminalsWithoutActivity(MailingInstanceId, _name, _date_sched, _type, _subject);

        case MAILING_PROGRAMMING_TYPE.PATTERN_ALARMS_REPORT:
          return new PatternsMailingAlarms(MailingInstanceId, _name, _date_sched, _type, _subject, _body);

        case MAILING_PROGRAMMING_TYPE.TICKET_OUT_REPORT:
          return new TITOTicketOutReport(MailingInstanceId, _name, _date_sched, _type, _subject);

        case MAILING_PROGRAMMING_TYPE.MACHINE_AND_GAME_REPORT:
          return new MachineAndGameReport(MailingInstanceId, _name, _date_sched, _type, _subject);

        case MAILING_PROGRAMMING_TYPE.TITO_HOLD_VS_WIN_REPORT:
          return new TITOHoldvsWin(MailingInstanceId, _name, _date_sched, _type, _subject);

        case MAILING_PROGRAMMING_TYPE.WINUP_FEEDBACK_REPORT:
          return new WINUPFeedbackReport(MailingInstanceId, _name, _date_sched, _type, _subject);

        case MAILING_PROGRAMMING_TYPE.HOURLY_SCORE_REPORT:
          // The hourly score report needs both gaming table win/loss and player tracking enabled;
          // otherwise no instance is created.
          if(!GamingTableBusinessLogic.IsEnabledGTWinLoss() || !GamingTableBusinessLogic.IsEnabledGTPlayerTracking())
          {
            return null;
          }

          return new HourlyScoreReport(MailingInstanceId, _name, _date_sched, _type, _subject);

        case MAILING_PROGRAMMING_TYPE.BIRTHDAY_REPORT:
          return new BirthdayReport(MailingInstanceId, _name, _date_sched, _type, _subject);
        case MAILING_PROGRAMMING_TYPE.COIN_IN_REPORT:
          return new CoinInReport(MailingInstanceId, _name, _date_sched, _type, _subject);

        case MAILING_PROGRAMMING_TYPE.CURRENT_CHIP_STOCK_ON_FLOOR:
          return new CurrentChipStockOnFloorReport(MailingInstanceId, _name, _date_sched, _type, _subject);
        default:
          // Report tool reports lie strictly between REPORT_TOOL and REPORT_TOOL_LIMIT
          if ((_type > MAILING_PROGRAMMING_TYPE.REPORT_TOOL) && (_type < MAILING_PROGRAMMING_TYPE.REPORT_TOOL_LIMIT))
          {
            // Any type strictly between the two bounds becomes a generic report tool instance.
            return new MailingForReportToolGeneric(MailingInstanceId, _name, _date_sched, _type, _subject);
          }

          break;

      }

      return null;
    } // Create
    
    //------------------------------------------------------------------------------
    // PURPOSE: Execute Mailing.
    //
    //  PARAMS:
    //      - INPUT:
    //          - DB_TRX SqlTrx
    //
    //      - OUTPUT:
    //          - 
    //
    // RETURNS:
    //      - Booleano
    // 

    public virtual Boolean Execute(SqlTransaction SqlTrx)
    {
      // The base implementation returns false, so a kind without an override always ends as
      // READY_ERROR.
      return false;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Process a Mailing.
    //
    //  PARAMS:
    //      - INPUT:
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      - Boolean
    public Boolean Process()
    {
      MAILING_INSTANCES_STATUS _prev_status;
      MAILING_INSTANCES_STATUS _new_status;
      SqlConnection _sql_conn;
      SqlTransaction _sql_trx;

      _sql_conn = null;
      _sql_trx = null;

      try
      {
        _sql_conn = WGDB.Connection();

        // Both status updates, and every Execute that uses SqlTrx, share this transaction, so
        // their writes are committed together or not at all.
        _sql_trx = _sql_conn.BeginTransaction();

        _prev_status = MAILING_INSTANCES_STATUS.PENDING;
        _new_status = MAILING_INSTANCES_STATUS.READY;

        try
        {
          // A stored instance without a subject takes the subject of its programming row; if none
          // is found it stays empty.
          if (String.IsNullOrEmpty(m_subject))
          {
            m_subject = GetMailingProgrammingSubject(m_mailing_instance_id, _sql_trx);
          }

          // The first step moves the instance from PENDING to READY with an empty body; if this
          // update fails the run stops and the finally block rolls back.
          if (!Mailing.DB_UpdateInstance(m_mailing_instance_id, _prev_status, _new_status, m_subject, "", _sql_trx))
          {
            return false;
          }

          // From here the expected status is READY and the default target is READY_ERROR, so an
          // exception or a false result from Execute saves READY_ERROR.
          _prev_status = MAILING_INSTANCES_STATUS.READY;
          _new_status = MAILING_INSTANCES_STATUS.READY_ERROR;
          // The site values are set before Execute because the report data can include them.
          m_site_id = GeneralParam.Value("Site", "Identifier");
          m_site_name = GeneralParam.Value("Site", "Name");
          if (Execute(_sql_trx))
          {
            _new_status = MAILING_INSTANCES_STATUS.READY;
            // The subject placeholders are replaced only on success, using the window that Execute
            // stored.
            FormatMsgSubject(m_type, m_name, m_site_id, m_site_name, m_date_from, m_date_to, ref m_subject);
          }
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }

        // The second update saves status, subject and body; the commit happens only if it
        // succeeds, otherwise finally rolls everything back, including the READY step.
        if (Mailing.DB_UpdateInstance(m_mailing_instance_id, _prev_status, _new_status, m_subject, m_body, _sql_trx))
        {
          _sql_trx.Commit();
        }

        // True only when Execute succeeded.
        return (_new_status == MAILING_INSTANCES_STATUS.READY);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      finally
      {
        if (_sql_trx != null)
        {
          // After a commit the transaction's Connection is null, so rollback is attempted only for
          // uncommitted work; errors from the rollback are swallowed.
          if (_sql_trx.Connection != null)
          {
            try
            {
              _sql_trx.Rollback();
            }
            catch
            { ;}
          }

          _sql_trx.Dispose();
          _sql_trx = null;
        }

        if (_sql_conn != null)
        {
          try
          {
            _sql_conn.Close();
          }
          catch
          { ;}
          _sql_conn = null;
        }
      }

      // Reached only after an exception outside the inner try.
      return false;
    } // Process

    //------------------------------------------------------------------------------
    // PURPOSE: Format subject of Msg.
    //
    //  PARAMS:
    //      - INPUT:
    //          - Type
    //          - Name
    //          - SiteId
    //          - SiteName
    //          - DateFrom
    //          - DateTo
    //
    //      - OUTPUT:
    //          - 
    //
    // RETURNS:
    //      - 
    public static void FormatMsgSubject(MAILING_PROGRAMMING_TYPE Type,
                                        String Name,
                                        String SiteId,
                                        String SiteName,
                                        DateTime DateFrom,
                                        DateTime DateTo,
                                        ref String Subject)
    {
      // Chooses the text for @Type: a localized title for the listed types, the instance name for
      // report tool types, and the literal unknown-type text otherwise.
      // GAMINGHALL_CONNECTED_TERMINALS, TICKET_OUT_REPORT and COIN_IN_REPORT, among others, have
      // no case here.
      String _text_to_replace;
      switch (Type)
      {
        case MAILING_PROGRAMMING_TYPE.CASH_INFORMATION:
          _text_to_replace = Resource.String("STR_MAILING_TYPE_CASH_INFORMATION");
          break;

        case MAILING_PROGRAMMING_TYPE.WELVOLIA_STATISTICS:
          _text_to_replace = Resource.String("STR_MAILING_TYPE_WELVOLIA_STATISTICS");
          break;

        case MAILING_PROGRAMMING_TYPE.CONNECTED_TERMINALS:
          _text_to_replace = Resource.String("STR_MAILING_TYPE_CONNECTED_TERMINALS");
          break;

        case MAILING_PROGRAMMING_TYPE.ACCOUNT_MOVEMENTS:
          _text_to_replace = Resource.String("STR_MAILING_TYPE_ACCOUNT_MOVEMENTS");
          break;

        case MAILING_PROGRAMMING_TYPE.TERMINALS_WITHOUT_ACTIVITY:
          _text_to_replace = Resource.String("STR_MAILING_TYPE_TERMINALS_WITHOUT_ACTIVITY");
          break;

        case MAILING_PROGRAMMING_TYPE.WXP_MACHINE_METERS:
          _text_to_replace = Resource.String("STR_MAILING_WXP_MACHINE_METERS_TITLE");
          break;

        case MAILING_PROGRAMMING_TYPE.MACHINE_AND_GAME_REPORT:
          _text_to_replace = Resource.String("STR_MAILING_MACHINE_AND_GAME_REPORT_TITLE");
          break;

        case MAILING_PROGRAMMING_TYPE.TITO_HOLD_VS_WIN_REPORT:
          _text_to_replace = Resource.String("STR_TITO_HOLD_VS_WIN_REPORT_TITLE");
          break;

        case MAILING_PROGRAMMING_TYPE.WINUP_FEEDBACK_REPORT:
          _text_to_replace = Resource.String("STR_MAILING_WIN_UP_FEEDBACK_REPORT_TITLE");
          break;

        case MAILING_PROGRAMMING_TYPE.HOURLY_SCORE_REPORT:
          _text_to_replace = Resource.String("STR_MAILING_HOURLY_SCORE_REPORT");
          break;

        case MAILING_PROGRAMMING_TYPE.BIRTHDAY_REPORT:
          _text_to_replace = Resource.String("STR_MAILING_BIRTHDAY_REPORT");
          break;

        case MAILING_PROGRAMMING_TYPE.CURRENT_CHIP_STOCK_ON_FLOOR:
          _text_to_replace = Resource.String("STR_MAILING_CURRENT_CHIP_STOCK_REPORT");
          break;

        default:
          // Report tool reports lie strictly between REPORT_TOOL and REPORT_TOOL_LIMIT
          if ((Type > MAILING_PROGRAMMING_TYPE.REPORT_TOOL) && (Type < MAILING_PROGRAMMING_TYPE.REPORT_TOOL_LIMIT))
          {
            _text_to_replace = Name;
          }
          else
          {
            _text_to_replace = "*** UNKNOWN TYPE ***";
          }

          break;
      }

      // Placeholders are replaced in this order by plain string replacement, and dates and times
      // use the current culture's short formats. @AtDate and @AtTime both take DateTo, and a date
      // left at MinValue prints that value; e.g. "@Type @SiteId" for site 5 becomes the type title
      // followed by 5.
      Subject = Subject.Replace("@Name", Name);
      Subject = Subject.Replace("@Type", _text_to_replace);
      Subject = Subject.Replace("@SiteId", SiteId);
      Subject = Subject.Replace("@SiteName", SiteName);
      Subject = Subject.Replace("@FromDate", DateFrom.ToShortDateString());
      Subject = Subject.Replace("@ToDate", DateTo.ToShortDateString());
      Subject = Subject.Replace("@FromTime", DateFrom.ToShortTimeString());
      Subject = Subject.Replace("@ToTime", DateTo.ToShortTimeString());
      Subject = Subject.Replace("@AtDate", DateTo.ToShortDateString());
      Subject = Subject.Replace("@AtTime", DateTo.ToShortTimeString());
    } // FormatMsgSubject

    /// <summary>
    /// Reads MP_SUBJECT from the programming row linked to the instance, in the given transaction;
    /// returns an empty string when there is no row, the value is null or an exception occurs.
    /// </summary>
    private String GetMailingProgrammingSubject(Int64 MailingInstanceId, SqlTransaction SqlTrx)
    {
      String _sql_command;
      Object _query_value;
      String _subject;

      _subject = "";
      try
      {
        _sql_command = "SELECT   MP_SUBJECT " +
                       "  FROM   MAILING_INSTANCES " +
                       "        , MAILING_PROGRAMMING " +
                       " WHERE   MI_PROG_ID             = MP_PROG_ID " +
                       "   AND   MI_MAILING_INSTANCE_ID = @pMailingInstanceId ";
        using (SqlCommand _sql_cmd = new SqlCommand(_sql_command, SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pMailingInstanceId", SqlDbType.BigInt).Value = MailingInstanceId;

          _query_value = _sql_cmd.ExecuteScalar();

          if ((_query_value != null) && (_query_value != DBNull.Value))
          {
            _subject = (String)_query_value;
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return _subject;
    } // GetMailingProgrammingSubject

  } // class
} // namespace
