/*
 * Inserts one ALARMS row per call and reports success or failure as a Boolean instead of throwing.
 * The overloads chain downward: the shortest fixes severity at Info, the next opens its own DB_TRX
 * and commits it, the next supplies the reported-time defaults and discards the new id, and only
 * the last builds and runs the INSERT. Callers that pass their own SqlTransaction must commit or
 * roll it back themselves. AlarmName turns the numeric code into the text stored beside it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Constants.Legacy;
using Bralavia.Logger;

namespace Bralavia.Database
{
  // Alarm: writes an alarm row into ALARMS (source, code, description, severity, date and report time).
  // The short forms open their own transaction; a date of DateTime.MinValue means "now" (the database clock).
  public class Alarm
  {
    #region Public Methods

    public static Boolean Register(AlarmSourceCode SourceCode, Int64 SourceId, String SourceName, AlarmCode Code, String Description)
    {
      // The enum is widened to its UInt32 value so typed and raw codes share one path.
      return Register(SourceCode, SourceId, SourceName, (UInt32)Code, Description, AlarmSeverity.Info);
    } // Register

    public static Boolean Register(AlarmSourceCode SourceCode, Int64 SourceId, String SourceName, UInt32 Code, String Description, AlarmSeverity Severity)
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        // A null transaction means DB_TRX got no connection, so nothing is attempted.
        if (_db_trx.SqlTransaction == null)
        {
          return false;
        }

        // On this early return the uncommitted insert is undone when the using block disposes
        // DB_TRX.
        if (!Register(SourceCode, SourceId, SourceName, Code, Description, Severity, DateTime.MinValue, _db_trx.SqlTransaction))
        {
          return false;
        }

        // Commit's own result is returned.
        return _db_trx.Commit();
      }
    } // Register

    public static Boolean Register(AlarmSourceCode SourceCode, Int64 SourceId, String SourceName, UInt32 Code, String Description,
                                   AlarmSeverity Severity, DateTime AlarmDateTime, SqlTransaction SqlTrx)
    {
      Int64 _alarm_id;

      // Reported false makes AL_REPORTED the current time; the alarm id is not needed here.
      return Register(SourceCode, SourceId, SourceName, Code, Description, Severity, AlarmDateTime, false, DateTime.MinValue, out _alarm_id, SqlTrx);
    } // Register

    // Reported: when true, ReportedDateTime is the time the alarm was reported (AL_REPORTED);
    // otherwise the alarm counts as reported now.
    public static Boolean Register(AlarmSourceCode SourceCode, Int64 SourceId, String SourceName, UInt32 Code, String Description,
                                   AlarmSeverity Severity, DateTime AlarmDateTime, Boolean Reported, DateTime ReportedDateTime,
                                   out Int64 AlarmId, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      SqlParameter _param_id;
      DateTime _now;

      // Set first so the out value is 0 on every failure path.
      AlarmId = 0;

      if (SqlTrx == null)
      {
        return false;
      }

      try
      {
        // Read once so a defaulted AL_REPORTED and AL_DATETIME get the identical instant.
        _now = WGDB.Now;

        _sb = new StringBuilder();
        _sb.AppendLine("INSERT INTO   ALARMS                  ");
        _sb.AppendLine("            ( AL_SOURCE_CODE          ");
        _sb.AppendLine("            , AL_SOURCE_ID            ");
        _sb.AppendLine("            , AL_SOURCE_NAME          ");
        _sb.AppendLine("            , AL_ALARM_CODE           ");
        _sb.AppendLine("            , AL_ALARM_NAME           ");
        _sb.AppendLine("            , AL_ALARM_DESCRIPTION    ");
        _sb.AppendLine("            , AL_SEVERITY             ");
        _sb.AppendLine("            , AL_REPORTED             ");
        _sb.AppendLine("            , AL_DATETIME )           ");
        _sb.AppendLine("     VALUES ( @pSourceCode            ");
        _sb.AppendLine("            , @pSourceId              ");
        _sb.AppendLine("            , @pSourceName            ");
        _sb.AppendLine("            , @pAlarmCode             ");
        _sb.AppendLine("            , @pAlarmName             ");
        _sb.AppendLine("            , @pDescription           ");
        _sb.AppendLine("            , @pSeverity              ");
        _sb.AppendLine("            , @pReported              ");
        _sb.AppendLine("            , @pDateTime )            ");
        // SCOPE_IDENTITY gives the identity created by this INSERT, not one created by a trigger.
        _sb.AppendLine("SET @pAlarmId = SCOPE_IDENTITY()      ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pSourceCode", SqlDbType.Int).Value = (Int32)SourceCode;
          _cmd.Parameters.Add("@pSourceId", SqlDbType.BigInt).Value = SourceId;
          _cmd.Parameters.Add("@pSourceName", SqlDbType.NVarChar).Value = SourceName ?? String.Empty;
          _cmd.Parameters.Add("@pAlarmCode", SqlDbType.Int).Value = (Int32)Code;
          _cmd.Parameters.Add("@pAlarmName", SqlDbType.NVarChar).Value = AlarmName(Code);
          _cmd.Parameters.Add("@pDescription", SqlDbType.NVarChar).Value = Description ?? String.Empty;
          _cmd.Parameters.Add("@pSeverity", SqlDbType.Int).Value = (Int32)Severity;
          // ReportedDateTime is used only when Reported is true and it is not MinValue; e.g.
          // Reported true with MinValue still stores _now.
          _cmd.Parameters.Add("@pReported", SqlDbType.DateTime).Value = (Reported && ReportedDateTime != DateTime.MinValue) ? ReportedDateTime : _now;
          _cmd.Parameters.Add("@pDateTime", SqlDbType.DateTime).Value = (AlarmDateTime == DateTime.MinValue) ? _now : AlarmDateTime;

          _param_id = _cmd.Parameters.Add("@pAlarmId", SqlDbType.BigInt);
          _param_id.Direction = ParameterDirection.Output;

          // Anything other than one affected row counts as failure, leaving AlarmId at 0.
          if (_cmd.ExecuteNonQuery() != 1)
          {
            return false;
          }

          // A missing identity yields 0 rather than an exception.
          AlarmId = (_param_id.Value == null || _param_id.Value == DBNull.Value) ? 0 : Convert.ToInt64(_param_id.Value);
        }

        return true;
      }
      catch (Exception _ex)
      {
        // Errors are logged and swallowed; the caller's transaction is left as it is for the
        // caller to roll back.
        Log.Exception(_ex);
      }

      return false;
    } // Register

    // Name of the text resource that describes an alarm code, e.g. "STR_ALARM_CASHIER_CASHDESKCLOSINGDIFFERENCES"
    public static String ResourceId(AlarmCode Code)
    {
      return "STR_ALARM_" + Code.ToString().ToUpperInvariant();
    } // ResourceId

    #endregion

    #region Private Methods

    // The code's name when it is one of AlarmCode, else its number in hexadecimal
    private static String AlarmName(UInt32 Code)
    {
      // For a code that is not one of AlarmCode, such as 6699, the name becomes "0x1A2B".
      if (Enum.IsDefined(typeof(AlarmCode), (Int32)Code))
      {
        return ((AlarmCode)Code).ToString();
      }

      return "0x" + Code.ToString("X");
    } // AlarmName

    #endregion
  } // Alarm
}
