/*
 * Reads meter configuration and terminal meter values from SQL Server and renders meters as XML
 * items. ReadTerminalMeters builds one of two query shapes depending on whether the Mexico route
 * is enabled and reads each row into a TerminalMeter. GetMetersXml then turns a list of those into
 * a Meters element with one Meter child per item. Comma separated meter codes from callers pass
 * through SanitizeMeterCodes, which keeps only numeric values, before they are placed into an SQL
 * IN list. The reads run in the caller's transaction and log exceptions instead of throwing,
 * returning an empty result or false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text;
using WELVOLIA.Common;
using WELVOLIA.CommonA;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public static class TerminalMetersInfo
  {
    public static DataSet ReadPCDConfiguration (SqlTransaction Trx, Int64 PCDConfigurationId)
    {
      StringBuilder _sb;
      // The DataSet is created up front and returned on every path, so a failure yields an empty
      // or partly filled set rather than null.
      DataSet _ds = new DataSet();

      try
      {
        _sb = new StringBuilder();
        // The batch holds two SELECTs, and Fill loads each result set into its own table of the
        // DataSet in order: configuration first, translations second.
        _sb.AppendLine("SELECT   SC_CONFIGURATION_ID ");
        _sb.AppendLine("       , SC_NAME ");
        _sb.AppendLine("       , SC_DESCRIPTION ");
        _sb.AppendLine("  FROM   SMIB_CONFIGURATION ");
        _sb.AppendLine(" WHERE   SC_CONFIGURATION_ID = @pPCDConfigurationId ");
        // Only configurations of the PULSES communication type match. Another type gives an empty
        // first table, while the second SELECT has no type filter and still returns that id's
        // translation rows.
        _sb.AppendLine("   AND   SC_COMM_TYPE = @pCommType ");
        _sb.AppendLine(";");
        _sb.AppendLine("SELECT   PMT_CONFIGURATION_ID ");
        _sb.AppendLine("       , PMT_PCD_IO_NUMBER ");
        _sb.AppendLine("       , PMT_PCD_IO_TYPE ");
        _sb.AppendLine("       , PMT_EGM_NUMBER ");
        _sb.AppendLine("       , PMT_EGM_NUMBER_MULTIPLIER ");
        _sb.AppendLine("       , PMT_OUPUT_TIME_PULSE_DOWN ");
        _sb.AppendLine("       , PMT_OUPUT_TIME_PULSE_UP ");
        _sb.AppendLine("  FROM   PCD_METERS_TRANSLATION ");
        _sb.AppendLine(" WHERE   PMT_CONFIGURATION_ID = @pPCDConfigurationId ");
        _sb.AppendLine(" ORDER BY PMT_EGM_NUMBER ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pPCDConfigurationId", SqlDbType.BigInt).Value = PCDConfigurationId;
          _cmd.Parameters.Add("@pCommType", SqlDbType.Int).Value = SMIB_COMMUNICATION_TYPE.PULSES;

          using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
          {
            _da.TableMappings.Add("SMIB_CONFIGURATION", "SMIB_CONFIGURATION");
            _da.TableMappings.Add("PCD_METERS_TRANSLATION", "PCD_METERS_TRANSLATION");
            _da.Fill(_ds);
          }
        }
      }
      catch (Exception ex)
      {
        // Errors are only logged, so callers must inspect the returned tables to tell a failure
        // from missing data.
        Log.Message(ex.Message);
      }

      return _ds;
    }

    public static DataTable ReadSASMeters(SqlTransaction Trx, String MetersSelected)
    {
      StringBuilder _sb;
      DataTable _dt = new DataTable();

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("  SELECT   SMCG_GROUP_ID                                               ");
        _sb.AppendLine("         , SMCG_METER_CODE                                             ");
        _sb.AppendLine("         , SMC_DESCRIPTION                                             ");
        _sb.AppendLine("         , SMG_NAME                                                    ");
        _sb.AppendLine("         , ISNULL(SMC_NAME, '') AS CATALOG_NAME                        ");
        _sb.AppendLine("    FROM   SAS_METERS_CATALOG_PER_GROUP                                ");
        _sb.AppendLine("   INNER   JOIN SAS_METERS_CATALOG ON SMC_METER_CODE = SMCG_METER_CODE ");
        _sb.AppendLine("   INNER   JOIN SAS_METERS_GROUPS ON SMCG_GROUP_ID = SMG_GROUP_ID      ");
        // The group id 3 is fixed in the query; ReadTerminalMeters passes the same value as
        // @pMeterGroupId.
        _sb.AppendLine("   WHERE   SMCG_GROUP_ID = 3                                           ");
        // Without a selection, every meter of that group is returned; with one, only codes kept by
        // SanitizeMeterCodes are used. A selection with no numeric code yields an empty IN list,
        // the statement fails, and the logged exception leaves the returned table empty.
        if (!String.IsNullOrEmpty(MetersSelected))
        {
          _sb.AppendLine("   AND   SMCG_METER_CODE IN (" + SanitizeMeterCodes(MetersSelected) + " )");
        }
        _sb.AppendLine("ORDER BY   SMCG_GROUP_ID ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
          {
            _da.Fill(_dt);
          }
        }
      }
      catch (Exception ex)
      {
        Log.Message(ex.Message);
      }

      return _dt;
    }

    #region Terminal Meters

    private const Int32 CONNECTION_EXCEPTION_TIME_OUT = -2; // Error for Timeout (execution)
    /// <summary>
    /// Written as the Value of a meter item whose value is null or empty.
    /// </summary>
    public const Int32 NOT_READED_METER_VALUE = -1;

    /// <summary>
    /// Keeps only the numeric meter codes of a comma separated list.
    /// </summary>
    /// <param name="MeterCodes">Comma separated meter codes.</param>
    /// <returns>Comma separated list of numeric meter codes.</returns>
    private static String SanitizeMeterCodes (String MeterCodes)
    {
      List<String> _codes;
      Int64 _code;

      _codes = new List<String>();

      if (MeterCodes == null)
      {
        return String.Empty;
      }

      // Each item must parse as a whole 64-bit integer, though surrounding whitespace and a
      // leading sign are accepted, and any other item is dropped. Kept items are rewritten in
      // invariant form, e.g. " 804, 5a,-2,+7,804" gives "804,-2,7,804", with duplicates kept.
      foreach (String _item in MeterCodes.Split(','))
      {
        if (Int64.TryParse(_item, NumberStyles.Integer, CultureInfo.InvariantCulture, out _code))
        {
          _codes.Add(_code.ToString(CultureInfo.InvariantCulture));
        }
      }

      // Null input, empty input or no valid items all give an empty string.
      return String.Join(",", _codes);
    }

    /// <summary>
    /// Read the terminal's meter data.
    /// </summary>
    /// <param name="TerminalId">Terminal identifier.</param>
    /// <param name="MeterCodes">Comma separated meter codes to read.</param>
    /// <param name="TerminalMeters">Collection of terminal meters.</param>
    /// <param name="Trx">DB Transaction.</param>
    /// <returns>Method success (true false).</returns>
    public static Boolean ReadTerminalMeters (Int32 TerminalId,
                                               String MeterCodes,
                                              out List<TerminalMeter> TerminalMeters,
                                              SqlTransaction Trx)
    {
      String sql;
      String meter_codes;
      TerminalMeter meter;

      TerminalMeters = new List<TerminalMeter>();
      try
      {
        using (SqlCommand sql_cmd = new SqlCommand())
        {
          // The codes are pasted into the IN list as text. An empty result produces "IN ()", which
          // SQL Server rejects, so the method then returns false.
          meter_codes = SanitizeMeterCodes (MeterCodes);

          sql = " SELECT                                                             ";
          sql += "     tsm_terminal_id                                                ";
          sql += "   , tsm_last_reported                                              ";
          sql += "   , tsm_last_modified                                              ";
          // With the Mexico route enabled, meters come from the per-group catalog limited to group
          // 3, and column 4 is the group name. Otherwise they come from the plain catalog and
          // column 4 is NULL, so GroupName ends up null.
          if (WELVOLIA.CommonA.Misc.IsMexicoRouteEnabled())
            sql += "   , smcg_meter_code";
          else
            sql += "   , smc_meter_code";
          if (WELVOLIA.CommonA.Misc.IsMexicoRouteEnabled()) 
            sql += "   , smg_name";
          else sql += "   , NULL" ;
          sql += "   , smc_description                                                ";
          sql += "   , tsm_meter_value                                                ";
          sql += "   , tsm_meter_max_value                                            ";
          sql += "   , tsm_sas_accounting_denom                                       ";
          if (WELVOLIA.CommonA.Misc.IsMexicoRouteEnabled())
            sql += " FROM sas_meters_catalog_per_group ";
          else
            sql += " FROM sas_meters_catalog ";

          if (WELVOLIA.CommonA.Misc.IsMexicoRouteEnabled())
          {
            sql += " INNER JOIN sas_meters_groups                                       ";
            sql += "   ON  smg_group_id = smcg_group_id                                 ";
            sql += " INNER JOIN sas_meters_catalog                                      ";
            sql += "   ON  smc_meter_code = smcg_meter_code                             ";
          }

            // Only terminal meters with denomination 0 are joined, and the terminal must also
            // exist in TERMINALS.
            sql += " INNER JOIN terminal_sas_meters                                     ";
          if (WELVOLIA.CommonA.Misc.IsMexicoRouteEnabled())
            sql += "   ON  tsm_meter_code = smcg_meter_code ";
          else
            sql += "   ON  tsm_meter_code = smc_meter_code ";
          sql += "   AND tsm_denomination = 0                                         ";
          sql += " INNER JOIN terminals                                               ";
          sql += "   ON  te_terminal_id = tsm_terminal_id                             ";
          sql += " WHERE 1=1                                                          ";
          if (WELVOLIA.CommonA.Misc.IsMexicoRouteEnabled())
            sql += "   AND smcg_group_id = @pMeterGroupId                               ";
          sql += "   AND tsm_terminal_id = @pTerminalId                               ";
          if(WELVOLIA.CommonA.Misc.IsMexicoRouteEnabled())
            sql += "  AND smcg_meter_code IN ("+ meter_codes +")";
          else
            sql += "  AND smc_meter_code IN (" + meter_codes + ")";

          sql_cmd.CommandText = sql;
          sql_cmd.Connection = Trx.Connection;
          sql_cmd.Transaction = Trx;

          // Parameters assignation
          sql_cmd.Parameters.Add ("@pTerminalId", SqlDbType.Int).Value = TerminalId;
          // @pMeterGroupId is added only when the query text refers to it.
          if (WELVOLIA.CommonA.Misc.IsMexicoRouteEnabled())
            sql_cmd.Parameters.Add ("@pMeterGroupId", SqlDbType.Int).Value = 3;

          using (SqlDataReader reader = sql_cmd.ExecuteReader())
          {
            // Reader indexes follow the SELECT order: id, reported, modified, code, group name,
            // description, value, max value, denomination. Changing the column list means changing
            // these indexes.
            while (reader.Read())
            {
              meter = new TerminalMeter();
              // Columns 0, 1, 3, 6 and 7 are read without a null check, so a NULL in any of them
              // throws; the exception is caught below, logged, and the method returns false.
              meter.TerminalId = reader.GetInt32 (0);
              meter.LastReported = reader.GetDateTime (1);
              meter.LastModified = !reader.IsDBNull (2) ? (DateTime?)reader.GetDateTime (2)
                                                        : null;
              meter.MeterCode = reader.GetInt32 (3);

              meter.GroupName = reader.IsDBNull (4) ? null
                                                        : reader.GetString (4);

              meter.CatalogDescription = reader.IsDBNull (5) ? null
                                                             : reader.GetString (5);
              meter.MeterValue = reader.GetInt64 (6);
              meter.MeterMaxValue = reader.GetInt64 (7);
              // A NULL denomination becomes 0.
              meter.MeterSasAccountDenom = reader.IsDBNull(8) ? 0 : reader.GetDecimal(8);

              TerminalMeters.Add (meter);
            }

            // True is returned even when no rows match, leaving the list empty.
            return true;
          }
        }
      }
      catch (SqlException ex)
      {
        // Timeouts are dropped without logging, while any other SQL error is logged as a warning
        // with its stack trace. In both cases false is returned, and the list keeps whatever
        // meters were read before the failure.
        if (ex.Number != CONNECTION_EXCEPTION_TIME_OUT)
          Log.Warning (" *** Sql Exception: Number: " + ex.Number.ToString () + ". " + ex.Message.ToString () + " *** Details: \r\n" + ex.StackTrace + "\r\n");
      }
      catch (Exception ex)
      {
        Log.Exception (ex);
      }

      return false;
    }


    /// <summary>
    /// Builds a meter item's XML representation.
    /// </summary>
    /// <param name="Code">Meter code.</param>
    /// <param name="Value">Meter value.</param>
    /// <param name="Action">Action to perform upon the meter condition. Is optional.</param>
    /// <returns>XML representation of meter item.</returns>
    public static String GetMeterXml (Object Code, Object Value, Object Action)
    {
      StringBuilder meterXml;
      String _VALUE;

      _VALUE = Value == null ? null : Value.ToString();

      // A null or empty value is written as NOT_READED_METER_VALUE; e.g. Code 804 with Value null
      // gives <Meter Code="804" Value="-1" />.
      if (Value == null || String.IsNullOrEmpty(Value.ToString()))
      {
        _VALUE = NOT_READED_METER_VALUE.ToString();
      }

      // The unboxing cast needs Action to be a boxed Byte or a Byte-based enum, otherwise it
      // throws InvalidCastException. A REMOVE action blanks the value, giving Value="".
      if (Action != null && (Byte)Action == (Byte)WCP_ActionMeter.REMOVE)
      {
        _VALUE = String.Empty;
      }

      meterXml = new StringBuilder(String.Format("<Meter Code=\"{0}\" Value=\"{1}\"", Code, _VALUE));


      if (Action != null)
      {
        // The attribute text comes from Action.ToString(), so an enum value prints its name and a
        // Byte prints its number.
        meterXml.AppendFormat (" Action=\"{0}\"", Action);
      }

      meterXml.Append (" />");

      return meterXml.ToString ();
    }

    /// <summary>
    /// Builds a meter item's XML representation.
    /// </summary>
    /// <param name="TerminalMeter">Terminal's meter.</param>
    /// <returns>XML representation of meter item.</returns>
    public static String GetMeterXml (TerminalMeter TerminalMeter)
    {
      // No action is passed, so the item has no Action attribute. MeterValue is an Int64, so it is
      // never null and is written as its number.
      return GetMeterXml (TerminalMeter.MeterCode, TerminalMeter.MeterValue, null);
    }

    /// <summary>
    /// Builds a meter item's XML representation.
    /// </summary>
    /// <param name="TerminalMeters">Terminal collection of meter items.</param>
    /// <returns>XML representation of collection of meter item.</returns>
    /// <remarks>
    /// E.g. <Meters>
    ///       <Meter Code="804" Value="514" />
    ///      </Meters>
    /// </remarks>
    public static String GetMetersXml (IEnumerable<TerminalMeter> TerminalMeters)
    {
      StringBuilder metersXml;

      // An empty sequence gives <Meters></Meters>, and a null sequence throws at the foreach.
      metersXml = new StringBuilder("<Meters>");

      foreach (TerminalMeter _meter in TerminalMeters)
      {
        metersXml.Append(GetMeterXml (_meter));
      }

      metersXml.Append("</Meters>");

      return metersXml.ToString ();
    }

    #endregion
  }

}
