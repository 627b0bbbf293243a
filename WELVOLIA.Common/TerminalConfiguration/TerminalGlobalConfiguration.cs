/*
 * Reads terminal settings records from TERMINAL_SETTINGS and pushes their values to rows of
 * TERMINALS, which are linked to a record through TE_TERMINAL_SETTINGS_ID. The readers map each
 * row through BuildGlobalConfigurationData, and the overloads without a transaction open a DB_TRX
 * and delegate to the transaction versions. AssignConfigurationToTerminals looks up a settings
 * record and writes both its id and its collection type onto the listed terminals, while
 * UpdateRelatedTerminals copies a changed collection type to terminals already linked to each
 * record. Each method that takes a transaction logs any exception and then rethrows it, so
 * failures reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Database;
using Bralavia.Enums.TerminalConfiguration.Entities;
using Bralavia.Logger;
using WELVOLIA.Common.TerminalConfiguration.Entities;

namespace WELVOLIA.Common.TerminalConfiguration
{
  public class TerminalGlobalConfiguration
  {
    /// <summary>
    /// Update related terminals with new collection type
    /// </summary>
    /// <param name="configurations"></param>
    public static void UpdateRelatedTerminals(List<TerminalGlobalConfigurationData> configurations, SqlTransaction sqlTrx)
    {
      try
      {
        StringBuilder sql = new StringBuilder();
        sql.AppendLine(" UPDATE   TERMINALS			   ");
        sql.AppendLine("    SET   TE_COLLECTION_TYPE = @pCollectionType ");
        sql.AppendLine("  WHERE   TE_TERMINAL_SETTINGS_ID = @terminalGlobalConfigurationID ");

        // Runs one UPDATE per configuration, each setting TE_COLLECTION_TYPE on every terminal
        // whose TE_TERMINAL_SETTINGS_ID equals that configuration's Id. An empty list issues no
        // statements.
        foreach (var configuration in configurations)
        {
          using (var cmd = new SqlCommand(sql.ToString(), sqlTrx.Connection, sqlTrx))
          {
            // The enum is sent as its integer value.
            cmd.Parameters.Add("@pCollectionType", SqlDbType.Int).Value = (int)configuration.CollectionType;
            cmd.Parameters.Add("@terminalGlobalConfigurationID", SqlDbType.Int).Value = configuration.Id;
            cmd.ExecuteNonQuery();
          }
        } 
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
        throw ex;
      }
    }

    /// <summary>
    /// Update configuration id in terminals
    /// </summary>
    /// <param name="configurationId"></param>
    /// <param name="sqlTrx"></param>
    /// <param name="terminalIds"></param>
    public static void AssignConfigurationToTerminals(long configurationId, List<long> terminalIds, SqlTransaction sqlTrx)
    {
      try
      {
        // Terminal ids become decimal text and are joined into the IN list; e.g. ids 3, 7 and 12
        // give "IN ( 3,7,12 )". An empty list gives "IN (  )", which the server rejects, so the
        // error is logged and rethrown.
        List<string> list = terminalIds.ConvertAll<string>(delegate (long i) {
          return i.ToString();
        });

        // Returns null when no settings row has this id, and reading its properties below then
        // throws NullReferenceException, which is logged and rethrown before any update runs.
        TerminalGlobalConfigurationData globalConfiguration = GetGlobalConfiguration(configurationId, sqlTrx);

        StringBuilder sql = new StringBuilder();
        sql.AppendLine(" UPDATE   TERMINALS			   ");
        sql.AppendLine("    SET   TE_COLLECTION_TYPE = @pCollectionType, ");
        sql.AppendLine("    TE_TERMINAL_SETTINGS_ID = @terminalGlobalConfigurationID ");
        sql.AppendLine(string.Format("  WHERE   TE_TERMINAL_ID IN ( {0} ) ", string.Join(",", list.ToArray())));

        using (var cmd = new SqlCommand(sql.ToString(), sqlTrx.Connection, sqlTrx))
        {
          cmd.Parameters.Add("@pCollectionType", SqlDbType.Int).Value = globalConfiguration.CollectionType;
          cmd.Parameters.Add("@terminalGlobalConfigurationID", SqlDbType.Int).Value = globalConfiguration.Id;
          cmd.ExecuteNonQuery();
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
        throw ex;
      }
    }

    /// <summary>
    /// Exist related terminals
    /// </summary>
    /// <param name="configurationId"></param>
    /// <param name="sqlTrx"></param>
    /// <returns></returns>
    public static bool ExistRelatedTerminals(long configurationId, SqlTransaction sqlTrx)
    {
      StringBuilder sql = new StringBuilder();

      sql.AppendLine("  SELECT  COUNT(TE_TERMINAL_ID) AS COUNT ");
      sql.AppendLine("  FROM    TERMINALS  ");
      sql.AppendLine("  WHERE   TE_TERMINAL_SETTINGS_ID = @terminalGlobalConfigurationID  ");

      try
      {
        using (var _sql_cmd = new SqlCommand(sql.ToString(), sqlTrx.Connection, sqlTrx))
        {
          _sql_cmd.Parameters.Add("@terminalGlobalConfigurationID", SqlDbType.BigInt).Value = configurationId;

          using (var sql_Reader = _sql_cmd.ExecuteReader())
          {
            // COUNT returns exactly one int row, so the first Read finds it and the unboxing cast
            // matches; e.g. zero linked terminals gives 0 and the method returns false.
            sql_Reader.Read();

            return ((int)sql_Reader["COUNT"] > 0);
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
        throw ex;
      }
    }

    /// <summary>
    /// Get configuration by id
    /// </summary>
    /// <param name="ConfigurationId"></param>
    /// <returns></returns>
    public static TerminalGlobalConfigurationData GetGlobalConfiguration(long ConfigurationId)
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        // The result is fully read before the DB_TRX is disposed at the end of the using block.
        return GetGlobalConfiguration(ConfigurationId, _db_trx.SqlTransaction);
      }
    }

    public static TerminalGlobalConfigurationData GetGlobalConfiguration(long ConfigurationId, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      _sb = new StringBuilder();

      TerminalGlobalConfigurationData _return = null;

      _sb.AppendLine("  SELECT  TS_ID, ");
      _sb.AppendLine("          TS_NAME, ");
      _sb.AppendLine("          TS_DESCRIPTION, ");
      _sb.AppendLine("          TS_TIPO_RECAUDACION ");
      _sb.AppendLine("  FROM    TERMINAL_SETTINGS  ");
      _sb.AppendLine("  WHERE   TS_ID = @terminalGlobalConfigurationID  ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@terminalGlobalConfigurationID", SqlDbType.BigInt).Value = ConfigurationId;

          using (SqlDataReader sql_Reader = _sql_cmd.ExecuteReader())
          {
            // Returns null when no row matches or TS_ID is NULL; only the first row read is used.
            if (sql_Reader.Read() && !sql_Reader.IsDBNull(0))
            {
              _return = BuildGlobalConfigurationData(sql_Reader);
            }
          }
        }
        return _return;
      }
      catch (Exception ex)
      {
        Log.Error("GetGlobalCOnfiguration: There was an error getting global configuration");
        Log.Exception(ex);
        // Rethrowing with throw; keeps the original stack trace after the error has been logged.
        throw;
      }
    }

    /// <summary>
    /// Get list of availables configurations
    /// </summary>
    /// <returns></returns>
    public static List<TerminalGlobalConfigurationData> GetActive()
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return GetActive(_db_trx.SqlTransaction);
      }
    }

    public static List<TerminalGlobalConfigurationData> GetActive(SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      List<TerminalGlobalConfigurationData> _return;
      _sb = new StringBuilder();
      _return = new List<TerminalGlobalConfigurationData>();

      _sb.AppendLine("  SELECT  TS_ID, ");
      _sb.AppendLine("          TS_NAME, ");
      _sb.AppendLine("          TS_DESCRIPTION, ");
      _sb.AppendLine("          TS_TIPO_RECAUDACION ");
      // With no WHERE clause every TERMINAL_SETTINGS row is returned, in no specified order.
      _sb.AppendLine("  FROM    TERMINAL_SETTINGS  ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          using (SqlDataReader sql_reader = _sql_cmd.ExecuteReader())
          {
            // An empty table yields an empty list, never null.
            if (sql_reader.HasRows)
            {
              while (sql_reader.Read())
              {
                _return.Add(BuildGlobalConfigurationData(sql_reader));
              }
            }
          }
        }
        return _return;
      }
      catch (Exception ex)
      {
        Log.Error("GetActive: There was an error getting global configurations");
        Log.Exception(ex);
        throw;
      }
    }

    /// <summary>
    /// Build global configuration parameters from data reader
    /// </summary>
    /// <param name="Reader"></param>
    /// <returns></returns>
    private static TerminalGlobalConfigurationData BuildGlobalConfigurationData(SqlDataReader Reader)
    {
      // TS_ID must hold an int and TS_TIPO_RECAUDACION a value that unboxes to CollectionType. A
      // NULL name or description arrives as DBNull and the string cast throws
      // InvalidCastException, which the calling method logs and rethrows.
      return new TerminalGlobalConfigurationData {
        Id = (int)Reader["TS_ID"],
        Name = (string)Reader["TS_NAME"],
        Description = (string)Reader["TS_DESCRIPTION"],
        CollectionType = (CollectionType)Reader["TS_TIPO_RECAUDACION"]
      };
    }


  }
}
