/*
 * Holds one player notification rule as read from the database, with its schedule window, mailing
 * options, level, country and flag filters, and detection counters. It can also record a new
 * detection for the rule. UpdateDetections runs one UPDATE in its own DB_TRX, keyed only by Id, so
 * Id must be set before it is called. It does not change the in-memory Last_find or Detections.
 */
using System;
using Bralavia.Logger;
using Bralavia.Database;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace WELVOLIA.Common
{
    public class PlayerNotificationConfiguration
    {
        #region Atributos
        //DataBase (PLAYER_NOTIFICATION_CONFIGURATION)
        private Int64 m_id;
        private String m_name;
        private String m_description;
        private DateTime m_datetime;
        private Int32 m_severity;
        private Boolean m_filter_period_active;
        /// <summary>
        /// Loaded only when the period filter is active; otherwise both stay 0.
        /// </summary>
        private Int32 m_schedule_time_from;
        private Int32 m_schedule_time_to;
        private Boolean m_active;
        private Boolean m_active_mailing;
        private List<String> m_address_list;
        private String m_subject;
        private UInt32 m_eventId;
        private Boolean m_vip;
        private Int32 m_filter_levels;
        /// <summary>
        /// Stays null when the stored country filter is empty.
        /// </summary>
        private NationalityList m_filter_countries;
        //DataBase (PLAYER_NOTIFICATION_FLAGS)
        private DataTable m_filter_flags;
        private DateTime m_last_find;
        private Int32 m_detections;

        #endregion
        #region Propiedades

        public Int64 Id { get { return m_id; } set { m_id = value; } }

        public String Name { get { return m_name; } set { m_name = value; } }

        public String Description { get { return m_description; } set { m_description = value; } }

        public DateTime Datetime { get { return m_datetime; } set { m_datetime = value; } }

        public Int32 Severity { get { return m_severity; } set { m_severity = value; } }

        public Boolean Filter_period_active { get { return m_filter_period_active; } set { m_filter_period_active = value; } }

        public Int32 Schedule_time_from { get { return m_schedule_time_from; } set { m_schedule_time_from = value; } }

        public Int32 Schedule_time_to { get { return m_schedule_time_to; } set { m_schedule_time_to = value; } }

        public Boolean Active { get { return m_active; } set { m_active = value; } }

        public Boolean Active_mailing { get { return m_active_mailing; } set { m_active_mailing = value; } }

        public List<String> Address_list { get { return m_address_list; } set { m_address_list = value; } }

        public String Subject { get { return m_subject; } set { m_subject = value; } }

        public UInt32 EventId { get { return m_eventId; } set { m_eventId = value; } }

        public Boolean Vip { get { return m_vip; } set { m_vip = value; } }

        public Int32 Filter_levels { get { return m_filter_levels; } set { m_filter_levels = value; } }

        public NationalityList Filter_countries { get { return m_filter_countries; } set { m_filter_countries = value; } }

        /// <summary>
        /// Rows of flag id, count and excluded count for the rule's required flags; null if loading
        /// them failed.
        /// </summary>
        public DataTable Filter_flags { get { return m_filter_flags; } set { m_filter_flags = value; } }

        public DateTime Last_find { get { return m_last_find; } set { m_last_find = value; } }

        public Int32 Detections { get { return m_detections; } set { m_detections = value; } }


        #endregion
        #region "Public Functions"

        /// <summary>
        /// Replaces any earlier list with a new one whose only entry is the given string. The text
        /// is not split or parsed, so the whole stored address value becomes a single element.
        /// </summary>
        public void GetAddressList(String xml)
        {
            Address_list = new List<String>();
            Address_list.Add(xml);
        }

        #endregion
        #region "Database Access Functions"

        public void UpdateDetections()
        {
            StringBuilder _sb;

            try
            {
                _sb = new StringBuilder();

                _sb.AppendLine(" UPDATE   PLAYER_NOTIFICATION_CONFIGURATION  ");
                // GETDATE takes the time from the database server's clock, not from this process.
                _sb.AppendLine("    SET   PNC_LAST_FIND = GETDATE()          ");
                // The counter is incremented inside the database rather than written back from
                // m_detections, so this object's Detections value is not used or updated.
                _sb.AppendLine("        , PNC_DETECTIONS = PNC_DETECTIONS +1 ");
                _sb.AppendLine("  WHERE   PNC_ID = @pId                      ");

                using (DB_TRX _trx = new DB_TRX())
                {
                    using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), _trx.SqlTransaction.Connection, _trx.SqlTransaction))
                    {
                        // Only Id identifies the row; an Id that matches no row updates nothing
                        // and raises no error.
                        _sql_command.Parameters.Add("@pId", SqlDbType.BigInt).Value = Id;

                        _sql_command.ExecuteNonQuery();
                    }

                    // Commit is reached only if ExecuteNonQuery did not throw.
                    _trx.Commit();
                }
            }
            catch (Exception _ex)
            {
                // Failures are logged and swallowed, so the caller gets no sign that the counter
                // was not updated.
                Log.Exception(_ex);
            }
        } // UpdateDetections

        #endregion

    }

}
