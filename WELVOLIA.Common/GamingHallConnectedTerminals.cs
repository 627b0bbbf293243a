/*
 * Builds an XML body of connected-terminal counts per provider and day for the previous calendar
 * month and for the current month so far. For the previous month it also adds activity tables when
 * gaming tables are enabled. Both periods are derived from the opening of the scheduled time with
 * its minutes removed. Each table is renamed before it is added, which keeps the tables apart in
 * the XML. A null from any query logs an error and returns false without a body.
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
    private class GamingHallConnectedTerminals : MailingInstance
    {

      internal GamingHallConnectedTerminals(Int64 MailingInstanceId, String Name, DateTime DateSched, MAILING_PROGRAMMING_TYPE Type, String Subject)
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
      } // GamingHallConnectedTerminals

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
        _now = _now.AddMinutes(-_now.Minute);

        _dataset = new DataSet();

        // Report previous month!

        // Calculate PERIOD values
        _date_from = _now.AddDays(-_now.Day + 1).AddMonths(-1);
        // _date_from is day 1 of the previous month at the opening's time of day: on day 17 at
        // 06:00, AddDays(-16) gives day 1 at 06:00, then one month is subtracted. _date_to is one
        // month later, day 1 of the current month, and it is the argument of the current-month
        // query below.
        _date_to = _date_from.AddMonths(1);;

        _dt_terminals_by_day = SqlStatistics.GetNumTerminalsConnectedByProviderAndDayGamingHall(_date_from, SqlTrx);
        if (_dt_terminals_by_day == null)
        {
          Log.Error(" Mailing.ConnectedTerminals: Can't obtain PREVIOUS NumTerminalsConnectedByProviderAndDay.");

          return false;
        }
        _dt_terminals_by_day.TableName = "GAMINGHALL_CONNECTED_TERMINALS_PREVIOUS_MONTH";
        _dataset.Tables.Add(_dt_terminals_by_day);

        // Activity tables are added only when the gaming tables feature is on, so the dataset
        // holds either two or three tables.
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
        // The subject window is the current month, from day 1 up to the truncated opening time.
        m_date_to = _now;

        // The variable now refers to a new table returned by this call; the previous-month table
        // remains in the dataset.
        _dt_terminals_by_day = SqlStatistics.GetNumTerminalsConnectedByProviderAndDayGamingHall(_date_to, SqlTrx);
        if (_dt_terminals_by_day == null)
        {
          Log.Error(" Mailing.ConnectedTerminals: Can't obtain CURRENT NumTerminalsConnectedByProviderAndDay.");

          return false;
        }
        _dt_terminals_by_day.TableName = "GAMINGHALL_CONNECTED_TERMINALS_CURRENT_MONTH";
        _dataset.Tables.Add(_dt_terminals_by_day);

        // WriteSchema stores the column types in the XML together with the data.
        m_body = Misc.DataSetToXml(_dataset, XmlWriteMode.WriteSchema);

        return true;
      } // Execute

    } // class
  } // class
} // namespace
