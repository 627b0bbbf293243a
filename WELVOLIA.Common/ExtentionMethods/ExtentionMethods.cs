using System;
using System.Globalization;
using System.Threading;
using System.Data;
using System.Data.SqlClient;
using System.Transactions;

namespace WELVOLIA.Common.ExtentionMethods
{
  public static class ExtentionMethods
  {
    #region Dates extentions methods
    /// <summary>
    /// Returns the first day of the week that the specified
    /// date is in using the current culture. 
    /// </summary>
    /// <param name="dt">First day of the week</param>
    /// <returns></returns>
    public static DateTime FirstDayOfWeek(this DateTime dt)
    {
      return GetDayOfWeek(dt);
    }

    /// <summary>
    ///  Returns the first day of the week that the specified
    /// date is in using the culture of the GUI. If no GUI culture, use default.
    /// </summary>
    /// <param name="dt"> Date </param>
    /// <param name="culture"></param>
    /// <returns></returns>
    public static DateTime FirstDayOfWeek(this DateTime dt, String culture)
    {
      return GetDayOfWeek(dt, culture);
    }

    /// <summary>
    /// Returns the last day of the week that the specified
    /// date is in using the current culture. 
    /// </summary>
    /// <param name="dt">Last day of the week</param>
    /// <returns></returns>
    public static DateTime LastDayOfWeek(this DateTime dt)
    {
      return GetDayOfWeek(dt).AddDays(6);
    }

    /// <summary>
    /// Returns the last day of the week that the specified
    /// date is in using the culture of the GUI. If no GUI culture, use default.
    /// </summary>
    /// <param name="dt"> Date </param>
    /// <param name="culture"> get_gui_culture</param>
    /// <returns></returns>
    public static DateTime LastDayOfWeek(this DateTime dt, String culture)
    {
      return GetDayOfWeek(dt, culture).AddDays(6);
    }

    /// <summary>
    /// Returns the first day of the month that the specified
    /// date is in.
    /// </summary>
    /// <param name="dt">Day for calculate first day of the current month.</param>
    /// <returns>The first day for the month.</returns>
    public static DateTime FirstDayOfMonth(this DateTime dt)
    {
      return GetDayOfMonth(dt);
    }

    /// <summary>
    /// Returns the last day of the month that the specified
    /// date is in.
    /// </summary>
    /// <param name="dt">Day for calculate last day of the current month.</param>
    /// <returns>The las day for the month.</returns>
    public static DateTime LastDayOfMonth(this DateTime dt)
    {
      DateTime _date = GetDayOfMonth(dt);
      _date = _date.AddMonths(1);

      return _date.AddDays(-1);
    }

    /// <summary>
    /// Returns the first day of the next month that the specified
    /// date is in.
    /// </summary>
    /// <param name="dt">Day for calculate first day of the next month.</param>
    /// <returns>The first day for the month.</returns>
    public static DateTime FirstDayOfNextMonth(this DateTime dt)
    {
      return GetDayOfMonth(dt).AddMonths(1);
    }

    private static DateTime GetDayOfMonth(DateTime dt)
    {
      return new DateTime(dt.Year, dt.Month, 1);
    }

    /// <summary>
    /// The difference wraps into 0..6: with Monday as the first day, a Sunday gives -1 + 7 = 6, so
    /// the result is six days earlier; time of day is dropped.
    /// </summary>
    private static DateTime GetDayOfWeek(this DateTime dt)
    {
      CultureInfo culture = Thread.CurrentThread.CurrentCulture;
      int diff = dt.DayOfWeek - culture.DateTimeFormat.FirstDayOfWeek;
      if (diff < 0)
      {
        diff += 7;
      }

      return dt.AddDays(-diff).Date;
    }

    private static DateTime GetDayOfWeek(this DateTime dt, String culture_gui)
    {
      // Two-letter GUI codes map to fixed regional cultures; anything else uses the thread
      // culture. A null culture_gui throws here.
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

      CultureInfo _culture;

      // The true flag lets user overrides of that culture, including its first day of week, apply.
      _culture = new CultureInfo(culture_gui, true);

      int diff = dt.DayOfWeek - _culture.DateTimeFormat.FirstDayOfWeek;
      if (diff < 0)
      {
        diff += 7;
      }

      return dt.AddDays(-diff).Date;
    }
    #endregion

    public static SqlConnection CurrentConnection { get; set; }

    public static IDbCommand AddParameter<T>(this IDbCommand Cmd, String ParamName, DbType Type, T Value)
    {
      IDbDataParameter _param;

      _param = Cmd.CreateParameter();
      _param.ParameterName = ParamName;
      _param.DbType = Type;
      _param.Value = Value;

      Cmd.Parameters.Add(_param);

      return Cmd;
    }

    public static IDbCommand AddOutputParameter(this IDbCommand Cmd, String ParamName, DbType Type, out IDbDataParameter Param)
    {
      Param = Cmd.CreateParameter();
      Param.ParameterName = ParamName;
      Param.DbType = Type;
      Param.Direction = ParameterDirection.Output;

      Cmd.Parameters.Add(Param);

      return Cmd;
    }

    public static IDbCommand AddOutputParameter(this IDbCommand Cmd, String ParamName, DbType Type, out IDbDataParameter Param, String SrcCol)
    {
      Param = Cmd.CreateParameter();
      Param.ParameterName = ParamName;
      Param.DbType = Type;
      Param.Direction = ParameterDirection.Output;
      Param.SourceColumn = SrcCol;

      Cmd.Parameters.Add(Param);

      return Cmd;
    }

    public static IDbCommand AddParameter<T>(this IDbCommand Cmd, String ParamName, DbType Type, Int32 Length, T Value)
    {
      IDbDataParameter _param;

      _param = Cmd.CreateParameter();
      _param.ParameterName = ParamName;
      _param.DbType = Type;
      _param.Value = Value;
      _param.Size = Length;

      Cmd.Parameters.Add(_param);

      return Cmd;
    }

    public static IDbCommand AddParameter<T>(this IDbCommand Cmd, String ParamName, DbType Type, String SrcCol, Int32 Length, T Value)
    {
      IDbDataParameter _param;

      _param = Cmd.CreateParameter();
      _param.ParameterName = ParamName;
      _param.DbType = Type;
      _param.Value = Value;
      _param.SourceColumn = SrcCol;
      _param.Size = Length;

      Cmd.Parameters.Add(_param);

      return Cmd;
    }

    public static IDbCommand AddSourceParameter(this IDbCommand Cmd, String ParamName, DbType Type, String SrcCol, Int32 Length)
    {
      IDbDataParameter _param;

      _param = Cmd.CreateParameter();
      _param.ParameterName = ParamName;
      _param.DbType = Type;
      _param.SourceColumn = SrcCol;
      _param.Size = Length;

      Cmd.Parameters.Add(_param);

      return Cmd;
    }

    public static IDbCommand AddSourceParameter(this IDbCommand Cmd, String ParamName, DbType Type, String SrcCol)
    {
      IDbDataParameter _param;

      _param = Cmd.CreateParameter();
      _param.ParameterName = ParamName;
      _param.DbType = Type;
      _param.SourceColumn = SrcCol;

      Cmd.Parameters.Add(_param);

      return Cmd;
    }

    /// <summary>
    /// With a transaction the command joins it; otherwise, under an ambient System.Transactions
    /// scope, it uses CurrentConnection, which must be set and open for the enlistment to work;
    /// with neither, it uses CurrentConnection and the given text.
    /// </summary>
    public static IDbCommand CreateIDbCommand(this SqlTransaction Trx, String _sql_query)
    {
      if (Trx != null)
      {
        SqlCommand _command;

        _command = Trx.Connection.CreateCommand();
        _command.Connection = Trx.Connection;
        _command.Transaction = Trx;
        _command.CommandText = _sql_query;

        return _command;
      }

      if (System.Transactions.Transaction.Current != null)
      {
        SqlCommand _sql_cmd;
        _sql_cmd = new SqlCommand();
        _sql_cmd.Connection = CurrentConnection;
        _sql_cmd.CommandText = _sql_query;

        _sql_cmd.Connection.EnlistTransaction(System.Transactions.Transaction.Current);

        return _sql_cmd;
      }

      return new SqlCommand(_sql_query, CurrentConnection);
    }
  }
}
