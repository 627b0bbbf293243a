/*
 * Extension helpers of two kinds: calendar helpers that move a date to the start or end of its
 * week or month, and ADO.NET helpers that add parameters to an IDbCommand or create a SQL Server
 * command. The week helpers find the week start from the current thread culture or from a short
 * language code, and add six days to get the end. The month helpers build day 1 of the month and
 * then shift it by months and days. The parameter helpers return the same command, so calls can be
 * chained. CreateIDbCommand binds to the given transaction or, when none is given, to the static
 * CurrentConnection, which callers must set first.
 */
using System;
using System.Data.SqlClient;
using System.Transactions;
using System.Data;
using System.Threading;
using System.Globalization;

namespace WELVOLIA.Common.ExtentionMethods
{
  public static class ExtentionMethods
  {
    #region GetDay
    public static DateTime FirstDayOfWeek(this DateTime dt)
    {
      return GetDayOfWeek(dt);
    }

    public static DateTime FirstDayOfWeek(this DateTime dt, string culture)
    {
      return GetDayOfWeek(dt, culture);
    }

    public static DateTime LastDayOfWeek(this DateTime dt)
    {
      DateTime first = GetDayOfWeek(dt);

      // Six days after the week start. The time is midnight because the start is taken from Date.
      return first.AddDays(6);
    }

    public static DateTime LastDayOfWeek(this DateTime dt, string culture)
    {
      DateTime first = GetDayOfWeek(dt, culture);

      return first.AddDays(6);
    }

    public static DateTime FirstDayOfMonth(this DateTime dt)
    {
      return GetDayOfMonth(dt);
    }

    public static DateTime LastDayOfMonth(this DateTime dt)
    {
      // Day 1, plus one month, minus one day: a 31-day month yields day 31 and a 30-day month
      // yields day 30, always at midnight.
      DateTime first = GetDayOfMonth(dt);
      first = first.AddMonths(1);
      return first.AddDays(-1);
    }

    public static DateTime FirstDayOfNextMonth(this DateTime dt)
    {
      DateTime first = GetDayOfMonth(dt);

      return first.AddMonths(1);
    }

    /// <summary>
    /// Builds day 1 of the same year and month, so the time of day is dropped and Kind is
    /// Unspecified.
    /// </summary>
    private static DateTime GetDayOfMonth(DateTime dt)
    {

      return new DateTime(dt.Year, dt.Month, 1);
    }

    private static DateTime GetDayOfWeek(this DateTime dt)
    {
      //FirstDayOfWeek
      CultureInfo ci = Thread.CurrentThread.CurrentCulture;
      // DayOfWeek counts Sunday as 0. With Monday as the first day, a Wednesday gives 3-1=2 and
      // steps back two days. A Sunday gives -1, corrected to 6, which lands on the previous
      // Monday.
      int diff = dt.DayOfWeek - ci.DateTimeFormat.FirstDayOfWeek;
      if (diff < 0)
      {
        diff += 7;
      }
      // Date removes the time, so the result is midnight of the start day.
      return dt.AddDays(-diff).Date;
    }

    private static DateTime GetDayOfWeek(this DateTime dt, string culture_gui)
    {

      #region [ Get culture given the GUI ]
      // Only ES, FR and EN are mapped, ignoring case and surrounding spaces; anything else falls
      // back to the current thread culture. A null argument throws at Trim.
      switch (culture_gui.Trim().ToUpper())
      {
        case "ES":
          culture_gui = "es-MX";
          break;

        case "FR":
          culture_gui = "fr-CA";
          break;

        case "EN":
          culture_gui = "en-US";
          break;

        default:
          culture_gui = Thread.CurrentThread.CurrentCulture.TextInfo.CultureName;
          break;
      } 
      #endregion

      //FirstDayOfWeek
      CultureInfo ci = new CultureInfo(culture_gui, true);
      // The culture is built with user overrides allowed, and then the same subtraction as in the
      // current-culture version applies.
      int diff = dt.DayOfWeek - ci.DateTimeFormat.FirstDayOfWeek;
      if (diff < 0)
      {
        diff += 7;
      }
      return dt.AddDays(-diff).Date;
    }
    #endregion

    /// <summary>
    /// Static and shared by every caller in the process. CreateIDbCommand uses it whenever no
    /// SqlTransaction is passed, so it must be assigned beforehand.
    /// </summary>
    public static SqlConnection CurrentConnection { get; set; }

    #region "IDbCommand"

    //
    // Parameters
    //

    public static IDbCommand AddParameter<T>(this IDbCommand Cmd, string ParamName, DbType Type, T Value)
    {
      // Creates the parameter through the command so that it matches the command's provider, fills
      // it, appends it and returns the command for chaining.
      System.Data.IDbDataParameter param;

      param = Cmd.CreateParameter();
      param.ParameterName = ParamName;
      param.DbType = Type;
      param.Value = Value;

      Cmd.Parameters.Add(param);

      return Cmd;
    }

    /// <summary>
    /// The output parameter gets no value; the caller keeps the out reference and reads Value after
    /// the command executes.
    /// </summary>
    public static IDbCommand AddOutputParameter(this IDbCommand Cmd, string ParamName, DbType Type, out IDbDataParameter Param)
    {
      Param = Cmd.CreateParameter();
      Param.ParameterName = ParamName;
      Param.DbType = Type;
      Param.Direction = ParameterDirection.Output;

      Cmd.Parameters.Add(Param);

      return Cmd;
    }

    /// <summary>
    /// Same as the previous overload, but SourceColumn also maps the output to a DataTable column
    /// when a data adapter uses the command.
    /// </summary>
    public static IDbCommand AddOutputParameter(this IDbCommand Cmd, string ParamName, DbType Type, out IDbDataParameter Param, string SrcCol)
    {
      Param = Cmd.CreateParameter();
      Param.ParameterName = ParamName;
      Param.DbType = Type;
      Param.Direction = ParameterDirection.Output;
      Param.SourceColumn = SrcCol;

      Cmd.Parameters.Add(Param);

      return Cmd;
    }

    /// <summary>
    /// Size bounds the length sent for variable-length types such as strings.
    /// </summary>
    public static IDbCommand AddParameter<T>(this IDbCommand Cmd, string ParamName, DbType Type, int Length, T Value)
    {
      System.Data.IDbDataParameter param;

      param = Cmd.CreateParameter();
      param.ParameterName = ParamName;
      param.DbType = Type;
      param.Value = Value;
      param.Size = Length;

      Cmd.Parameters.Add(param);

      return Cmd;
    }

    public static IDbCommand AddParameter<T>(this IDbCommand Cmd, string ParamName, DbType Type, string SrcCol, int Length, T Value)
    {
      System.Data.IDbDataParameter param;

      param = Cmd.CreateParameter();
      param.ParameterName = ParamName;
      param.DbType = Type;
      param.Value = Value;
      param.SourceColumn = SrcCol;
      param.Size = Length;

      Cmd.Parameters.Add(param);

      return Cmd;
    }
    //
    // Data Sources
    //
    public static IDbCommand AddSourceParameter(this IDbCommand Cmd, string ParamName, DbType Type, string SrcCol, int Length)
    {
      // No Value is set: when a data adapter uses the command, each row's value is read from the
      // SrcCol column.
      System.Data.IDbDataParameter param;

      param = Cmd.CreateParameter();
      param.ParameterName = ParamName;
      param.DbType = Type;
      param.SourceColumn = SrcCol;
      param.Size = Length;

      Cmd.Parameters.Add(param);

      return Cmd;
    }

    public static IDbCommand AddSourceParameter(this IDbCommand Cmd, string ParamName, DbType Type, string SrcCol)
    {
      System.Data.IDbDataParameter param;

      param = Cmd.CreateParameter();
      param.ParameterName = ParamName;
      param.DbType = Type;
      param.SourceColumn = SrcCol;

      Cmd.Parameters.Add(param);

      return Cmd;
    }

    //
    // Other Methods
    //
    public static IDbCommand CreateIDbCommand(SqlTransaction Trx, string _sql_query)
    {
      //
      // As IDbCommand, creates a normal SqlCommand as SqlCommand
      //
      SqlCommand _sql_cmd = new SqlCommand();
      // With a transaction, the command comes from that transaction's connection and is enlisted
      // in it; otherwise it uses CurrentConnection.
      if (Trx != null)
      {
        _sql_cmd = Trx.Connection.CreateCommand();
        _sql_cmd.Connection = Trx.Connection;
        _sql_cmd.Transaction = Trx;
        _sql_cmd.CommandText = _sql_query;
      }
      else
      {
        // Support for ambient System.Transactions transactions
        if (Transaction.Current != null)
        {
          _sql_cmd.Connection = CurrentConnection;
          _sql_cmd.CommandText = _sql_query;
          // The shared connection is enlisted in the ambient System.Transactions transaction so
          // the command runs inside it.
          _sql_cmd.Connection.EnlistTransaction(Transaction.Current);
        }
        else
        {
          _sql_cmd.Connection = CurrentConnection;
          _sql_cmd.CommandText = _sql_query;
        }
      }

      return _sql_cmd;
    }

    #endregion
  }
}
