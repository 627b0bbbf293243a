/*
 * Builds a mailing body as XML for two periods, the whole previous month and the current month up
 * to the scheduled hour, each with a terminals-per-day table plus an activity-tables table when
 * gaming tables are enabled. Execute derives both periods from one truncated time, queries in a
 * fixed order, stops with false at the first null table, and stores the current period in the
 * instance fields.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Logger;
using Bralavia.Constants.Legacy;
using Bralavia.CommonExtended;

namespace WELVOLIA.Common
{
  internal partial class MailingInstance
  {
    /// <summary>
    /// Body holds the previous whole month and the current month so far, plus activity tables when
    /// gaming tables are enabled.
    /// </summary>
    private class ConnectedTerminals : MailingInstance
    {

      /// <summary>
      /// Dates start as MinValue and MaxValue and the body as empty; Execute replaces the dates
      /// with the current period, and sets the body only when every query succeeds.
      /// </summary>
      internal ConnectedTerminals(Int64 MailingInstanceId, String Name, DateTime DateSched, MAILING_PROGRAMMING_TYPE Type, String Subject)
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
      } // ConnectedTerminals

      public override Boolean Execute(SqlTransaction SqlTrx)
      {
        DataSet _dataset;
        DataTable _dt_terminals_by_day;
        DataTable _dt_activity_tables;
        DateTime _now;
        DateTime _date_from;
        DateTime _date_to;

        // Calculate dates with one-hour truncate. Truncate minutes and seconds.
        _now = WELVOLIA.CommonA.Misc.Opening(m_scheduled);
        // Only minutes are removed here; for example, 10:37 on day 15 becomes 10:00 on day 15.
        _now = _now.AddMinutes(-_now.Minute);

        _dataset = new DataSet();

        // Report previous month!

        // Calculate PERIOD values
        _date_from = _now.AddDays(-_now.Day + 1).AddMonths(-1);
        // The end is the first of the current month at the same hour. From 10:00 on day 15, the
        // start is day 1 of the previous month at 10:00 and the end is day 1 of this month at
        // 10:00.
        _date_to = _date_from.AddMonths(1);;

        _dt_terminals_by_day = SqlStatistics.GetNumTerminalsConnectedByProviderAndDay(_date_from,
                                                                                      _date_to,
                                                                                      SqlTrx);
        // A null table is the failure signal; returning here leaves m_body unset.
        if (_dt_terminals_by_day == null)
        {
          Log.Error(" Mailing.ConnectedTerminals: Can't obtain PREVIOUS NumTerminalsConnectedByProviderAndDay.");

          return false;
        }
        // Table names label the sections, so a consumer that reads them depends on these names.
        _dt_terminals_by_day.TableName = "CONNECTED_TERMINALS_PREVIOUS_MONTH";
        _dataset.Tables.Add(_dt_terminals_by_day);

        // Tables are added in the order previous terminals, previous activity, current terminals,
        // current activity.
        if (FeatureChips.IsGamingTablesEnabled())
        {
          _dt_activity_tables = SqlStatistics.GetActivityTables(_date_from, SqlTrx);
          if (_dt_activity_tables == null)
          {
            Log.Error(" Mailing.ConnectedTerminals: Can't obtain PREVIOUS ActivityTables.");

            return false;
          }
          _dt_activity_tables.TableName = "P_ACTIVITYTABLES " + Resource.String("STR_REPORT_ACTIVITY_TABLES");
          _dataset.Tables.Add(_dt_activity_tables);
        }

        // Report current month!

        // Calculate PERIOD values
        m_date_from = _now.AddDays(-_now.Day + 1);
        m_date_to = _now;

        // The upper bound passed is one month after _now, while m_date_to itself stays at _now.
        _dt_terminals_by_day = SqlStatistics.GetNumTerminalsConnectedByProviderAndDay(m_date_from,
                                                                                      m_date_to.AddMonths(1),
                                                                                      SqlTrx);
        if (_dt_terminals_by_day == null)
        {
          Log.Error(" Mailing.ConnectedTerminals: Can't obtain CURRENT NumTerminalsConnectedByProviderAndDay.");

          return false;
        }
        _dt_terminals_by_day.TableName = "CONNECTED_TERMINALS_CURRENT_MONTH";
        _dataset.Tables.Add(_dt_terminals_by_day);

        if (FeatureChips.IsGamingTablesEnabled())
        {
          _dt_activity_tables = SqlStatistics.GetActivityTables(m_date_from, SqlTrx);
          if (_dt_activity_tables == null)
          {
            Log.Error(" Mailing.ConnectedTerminals: Can't obtain CURRENT ActivityTables.");

            return false;
          }
          _dt_activity_tables.TableName = "C_ACTIVITYTABLES " + Resource.String("STR_REPORT_ACTIVITY_TABLES");
          _dataset.Tables.Add(_dt_activity_tables);
        }

        // WriteSchema stores the table names and column types along with the rows.
        m_body = Misc.DataSetToXml(_dataset, XmlWriteMode.WriteSchema);

        return true;
      } // Execute

    } // ConnectedTerminals
  } // MailingInstance
} // WELVOLIA.Common
