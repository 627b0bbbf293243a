/*
 * Loads every active notification rule into List. One query reads rule columns joined to their
 * flag rows, and each new rule Id is turned into a PlayerNotificationConfiguration. For each rule,
 * ReadAlarmFlags opens a separate transaction to fetch the flags whose type is 1. Errors are
 * logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Constants;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public class PlayerNotificationConfigurations
  {
    private List<PlayerNotificationConfiguration> m_list;

    /// <summary>
    /// Callers may read or replace the list; GetPlayerNotificationConfigurations always replaces it
    /// with a new one.
    /// </summary>
    public List<PlayerNotificationConfiguration> List
    {
      get
      {
        return m_list;
      }
      set
      {
        m_list = value;
      }
    }

    public void GetPlayerNotificationConfigurations()
    {
      StringBuilder _sb;

      // The list is reset before the query runs, so after a failure it holds only the rules read
      // before the exception, never the earlier contents.
      m_list = new List<PlayerNotificationConfiguration>();

      _sb = new StringBuilder();

      _sb.AppendLine("   SELECT   PNC_ID                                                          ");
      _sb.AppendLine("          , PNC_NAME                                                        ");
      _sb.AppendLine("          , PNC_DESCRIPTION                                                 ");
      _sb.AppendLine("          , PNC_DATETIME                                                    ");
      _sb.AppendLine("          , PNC_SEVERITY                                                    ");
      _sb.AppendLine("          , PNC_FILTER_PERIOD_ACTIVE                                        ");
      _sb.AppendLine("          , PNC_SCHEDULE_TIME_FROM                                          ");
      _sb.AppendLine("          , PNC_SCHEDULE_TIME_TO                                            ");
      _sb.AppendLine("          , PNC_ACTIVE                                                      ");
      _sb.AppendLine("          , PNC_ACTIVE_MAILING                                              ");
      _sb.AppendLine("          , PNC_ADDRESS_LIST                                                ");
      _sb.AppendLine("          , PNC_SUBJECT                                                     ");
      _sb.AppendLine("          , PNC_EVENT_ID                                                    ");
      _sb.AppendLine("          , PNC_VIP                                                         ");
      _sb.AppendLine("          , PNC_FILTER_LEVELS                                               ");
      // A missing country filter comes back as an empty string, which the check on column 15
      // treats as no filter.
      _sb.AppendLine("          , isNull(PNC_FILTER_COUNTRIES,'') AS  PNC_FILTER_COUNTRIES        ");
      _sb.AppendLine("          , PNC_LAST_FIND                                                   ");
      _sb.AppendLine("          , PNC_DETECTIONS                                                  ");
      _sb.AppendLine("          , PNF_TYPE                                                        ");
      _sb.AppendLine("          , PNF_FLAG_ID                                                     ");
      _sb.AppendLine("          , PNF_FLAG_COUNT                                                  ");
      _sb.AppendLine("          , PNF_FLAG_COUNT_EXCLUDED                                         ");
      _sb.AppendLine("     FROM   PLAYER_NOTIFICATION_CONFIGURATION                               ");
      // The LEFT JOIN yields one row per flag row, so a rule with several flag rows appears on
      // several rows; only its first row is added to the list. Flags are reloaded per rule by
      // ReadAlarmFlags, and the joined PNF columns are not read.
      _sb.AppendLine("LEFT JOIN   PLAYER_NOTIFICATION_FLAGS                                       ");
      _sb.AppendLine("       ON   PNC_ID = PNF_PLAYER_NOTIFICATION_CONFIGURATION_ID               ");
      // Only active rules are selected, so the Active value read from column 8 is always true.
      _sb.AppendLine("    WHERE   PNC_ACTIVE = 1                                                  ");

      try
      {
        using (DB_TRX _trx = new DB_TRX())
        {
          using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), _trx.SqlTransaction.Connection, _trx.SqlTransaction))
          {
            using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
            {
              PlayerNotificationConfiguration _player_notification_configuration;

              while (_sql_reader.Read())
              {
                Int64 _row_id = _sql_reader.GetInt64(0);
                // Skips further joined rows of a rule that has already been added. Exists scans
                // the whole list, so each row costs time in proportion to the rules loaded so far.
                if (m_list.Exists(x => x.Id == _row_id))
                {
                  continue;
                }

                _player_notification_configuration = new PlayerNotificationConfiguration();

                // Column 8 overwrites this value below.
                _player_notification_configuration.Active = true;


                //DataBase (PLAYER_NOTIFICATION_CONFIGURATION)
                _player_notification_configuration.Id = _sql_reader.GetInt64(0);
                _player_notification_configuration.Name = _sql_reader.GetString(1);
                _player_notification_configuration.Description = _sql_reader.GetString(2);
                _player_notification_configuration.Datetime = _sql_reader.GetDateTime(3);
                _player_notification_configuration.Severity = _sql_reader.GetInt32(4);
                _player_notification_configuration.Filter_period_active = _sql_reader.GetBoolean(5);
                // When the period filter is off, the schedule columns are not read and both values
                // keep 0.
                if (_player_notification_configuration.Filter_period_active)
                {
                  _player_notification_configuration.Schedule_time_from = _sql_reader.GetInt32(6);
                  _player_notification_configuration.Schedule_time_to = _sql_reader.GetInt32(7);
                }
                _player_notification_configuration.Active = _sql_reader.GetBoolean(8);
                _player_notification_configuration.Active_mailing = _sql_reader.GetBoolean(9);
                // The whole address column becomes the single entry of Address_list.
                _player_notification_configuration.GetAddressList(_sql_reader.GetString(10));
                _player_notification_configuration.Subject = _sql_reader.GetString(11);
                // The int column is cast to UInt32 in the default unchecked context, so, for
                // example, -1 would become 4294967295.
                _player_notification_configuration.EventId = (UInt32)_sql_reader.GetInt32(12);
                _player_notification_configuration.Vip = _sql_reader.GetBoolean(13);
                _player_notification_configuration.Filter_levels = _sql_reader.GetInt32(14);

                // Countries are parsed only from non-empty text; for '' Filter_countries stays
                // null.
                if (!_sql_reader.IsDBNull(15) &&
                     (String)_sql_reader.GetValue(15) != String.Empty)
                {
                  _player_notification_configuration.Filter_countries = new NationalityList();
                  _player_notification_configuration.Filter_countries.FromXml(_sql_reader.GetString(15));
                }

                DataTable _alarm_flag_required;
                // ReadAlarmFlags runs while this reader is still open, in its own DB_TRX. If it
                // fails, a warning is logged, Filter_flags stays null and the rule is still added.
                if (!ReadAlarmFlags(_player_notification_configuration.Id, out _alarm_flag_required))
                {
                  Log.Warning("ReadAlarmData: Error ocurred trying to get Flags dependencies from PlayerNotificationConfigurationId " + _player_notification_configuration.Id);
                }
                else
                {
                  _player_notification_configuration.Filter_flags = _alarm_flag_required;
                }


                m_list.Add(_player_notification_configuration);
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Any exception ends the whole load here, including the one GetString, GetInt32 and
        // similar methods throw on a database null.
        Log.Exception(ex);
      }
    } // GetPlayerNotificationConfigurations

    /// <summary>
    /// Read flags dependencies from PlayerNotification Configuration
    /// </summary>
    /// <param name="playerNotificationId"></param>
    /// <param name="required"></param>
    /// <returns></returns>
    private static bool ReadAlarmFlags(Int64 playerNotificationId, out DataTable required)
    {
      // required is given an empty table first so the out value is set even when the query fails;
      // the caller ignores it in that case.
      DataSet _dataset = new DataSet();
      required = new DataTable();
      try
      {
        StringBuilder _sb = new StringBuilder();

        _sb.AppendLine("   SELECT   PNF_FLAG_ID, PNF_FLAG_COUNT, PNF_FLAG_COUNT_EXCLUDED               ");
        _sb.AppendLine("     FROM   PLAYER_NOTIFICATION_FLAGS                                          ");
        _sb.AppendLine("    WHERE   PNF_PLAYER_NOTIFICATION_CONFIGURATION_ID = @pPlayerNotificationId  ");
        // Only flag rows whose PNF_TYPE equals 1, the value bound to @pRequired below, are loaded
        // for the rule.
        _sb.AppendLine("      AND   PNF_TYPE = @pRequired                                              ");
        // Rows come back sorted by flag id.
        _sb.AppendLine(" ORDER BY   PNF_FLAG_ID                                                        ");

        using (DB_TRX trx = new DB_TRX())
        {
          using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), trx.SqlTransaction.Connection, trx.SqlTransaction))
          {
            _sql_command.Parameters.Add("@pPlayerNotificationId", SqlDbType.BigInt).Value = playerNotificationId;
            _sql_command.Parameters.Add("@pRequired", SqlDbType.Int).Value = 1;
            using (SqlDataAdapter _sql_data_adapter = new SqlDataAdapter(_sql_command))
            {
              // Fill adds a table with the query's columns even when no rows match, so a rule
              // without flags gets an empty table rather than null.
              _sql_data_adapter.Fill(_dataset);
            }

            // The single SELECT fills exactly one table, which becomes the out value.
            required = _dataset.Tables[0];
          }
        }
        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      // Reached only after an exception has been logged; required then holds the empty table
      // created above.
      return false;

    } // ReadAlarmFlags


  }
}
