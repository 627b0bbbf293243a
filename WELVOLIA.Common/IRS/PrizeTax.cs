/*
 * Settings and database access for the 1099 miscellaneous income tax form feature. Most methods
 * read one value from the 1099MiscIncomeTaxForm general parameter group, with a fixed fallback.
 * GetAvailableYears builds a per-year status report from the PRIZE_TAX_FORM_PROCESS table. The two
 * update methods stamp the print or e-file time on PRIZE_TAX_FORM_RESULT rows. Each database
 * method opens and owns its own transaction.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common;
using Bralavia.Database;
using Bralavia.Database.GeneralParamSpace;
using Bralavia.Logger;

namespace WELVOLIA.Common.IRS
{
  public class PrizeTax
  {
    /// <summary>
    /// Plain record of one account's result within a process run, holding the amount and the last
    /// print and e-file times.
    /// </summary>
    public struct PRIZE_TAX_HISTORIC
    {
      public Int64 ProcessId;
      public Int64 AccountId;
      public String HolderName;
      public Decimal Amount;
      public DateTime LastPrint;
      public DateTime LastEFile;
      public String OutputMessage;
    }
    /// <summary>
    /// True if the 1099MiscIncomeTaxForm feature General param is Enabled. 
    /// </summary>
    /// <returns></returns>
    public static bool IsEnabled()
    {
      return GeneralParam.GetBoolean("Features", "1099MiscIncomeTaxForm", false);
    }

    /// <summary>
    /// Get threshold from General param
    /// </summary>
    /// <returns></returns>
    public static Decimal GetThreshold()
    {
      return GeneralParam.GetDecimal("1099MiscIncomeTaxForm", "Threshold", 0);
    }

    /// <summary>
    /// Get repository path from General param
    /// </summary>
    /// <returns></returns>
    public static String GetRepositoryPath()
    {
      return GeneralParam.GetString("1099MiscIncomeTaxForm", "RepositoryPath", String.Empty);
    }

    /// <summary>
    /// Get fiscal year from General param
    /// </summary>
    /// <returns></returns>
    public static String GetFiscalYear()
    {
      // The fallback string is returned unchanged when the parameter is unset; no parsing happens
      // here.
      return GeneralParam.GetString("1099MiscIncomeTaxForm", "FiscalYearStart.MMDDHH", "010108");
    }

    public static int GetNumberOfPreviousYear()
    {
      // Defaults to zero, which makes GetAvailableYears return an empty table.
      return GeneralParam.GetInt32("1099MiscIncomeTaxForm", "NumberOfPreviousYear", 0);
    }

    /// <summary>
    /// Get the base API Address from General param
    /// </summary>
    /// <returns></returns>
    public static String GetApiBaseAddress()
    {
      return GeneralParam.GetString("1099MiscIncomeTaxForm", "APIBaseAddress", String.Empty);
    }

    /// <summary>
    /// Get the API IP from General param
    /// </summary>
    /// <returns></returns>
    public static String GetAPIIp()
    {
      return GeneralParam.GetString("1099MiscIncomeTaxForm", "APIIp", String.Empty);
    }

    /// <summary>
    /// Get Yearlist sets start in @pYear and ends in the year of the system. 
    /// Get last status by year for current System, for each year.
    /// </summary>
    /// <returns></returns>
    public static DataTable GetAvailableYears()
    {
      StringBuilder _sb;
      Int32 _from; 
      DataTable _table;

      // The window covers the last N years including the current one. With N = 3 and current year
      // Y, _from is Y-2 and the years Y-2, Y-1 and Y are reported. An N of zero or less puts _from
      // past the current year, giving an empty table with no query.
      _from = DateTime.Today.Year - PrizeTax.GetNumberOfPreviousYear() + 1;

      _table = new DataTable();
      if (_from > DateTime.Today.Year)
      {
        return _table;
      }
      _sb = new StringBuilder();
    
      _sb.AppendLine("  DECLARE @pYear AS INT                        "); 
      _sb.AppendLine("      SET @pYear = " + _from + ";        ");
      // The recursive CTE lists every year from @pYear up to the database server's current year,
      // while the loop below uses the client's clock, so each side decides its own range.
      _sb.AppendLine("  WITH YEARLIST AS                             ");
      _sb.AppendLine("  (                                            ");
      _sb.AppendLine("      SELECT   @pYear AS YEAR                  ");
      _sb.AppendLine("   UNION ALL                                   ");
      _sb.AppendLine("      SELECT   YL.YEAR + 1 AS YEAR             ");
      _sb.AppendLine("        FROM   YEARLIST YL                     ");
      _sb.AppendLine("       WHERE   YL.YEAR + 1 <= YEAR(GETDATE())  ");
      _sb.AppendLine("  )                                            ");

      // One SELECT per year is appended, joined by UNION, so the result holds one row per year.
      for (Int32 _index = _from; _index <= DateTime.Today.Year; _index++)
      {
        if (_index != _from)
          _sb.AppendLine("   UNION                                                         ");

        _sb.AppendLine("(                                                                  ");
        _sb.AppendLine("    SELECT   TYEARS.YEAR_WL                                        ");
        _sb.AppendLine("           , TVALUES.PTFP_STATUS                                   ");
        _sb.AppendLine("           , TVALUES.PTFP_END_DATETIME                             ");
        _sb.AppendLine("      FROM ( SELECT   YEAR AS YEAR_WL                              ");
        _sb.AppendLine("               FROM   YEARLIST) AS TYEARS                          ");
        // TOP 1 with ORDER BY PTFP_ID DESC picks the latest process row of that year. The LEFT
        // JOIN keeps years that have no process, and those come back with a NULL status and date.
        _sb.AppendLine(" LEFT JOIN ( SELECT   TOP 1 PTFP_YEAR AS YEAR_WL                   ");

        // The status column shows the status message when one is present, otherwise the numeric
        // status cast to a single character.
        _sb.AppendLine(" 			             , CASE WHEN ISNULL(PTFP_STATUS_MESSAGE,'') = '' ");
        _sb.AppendLine("                          THEN CAST(PTFP_STATUS AS NVARCHAR(1))    ");
        _sb.AppendLine("                          ELSE ISNULL(PTFP_STATUS_MESSAGE,'')      ");
        _sb.AppendLine("                           END AS PTFP_STATUS                      ");

        // For status 0 the execution time is reported instead of the end time.
        _sb.AppendLine(" 			             , CASE WHEN PTFP_STATUS = 0                     ");
        _sb.AppendLine("                          THEN PTFP_EXECUTION_DATETIME             ");
        _sb.AppendLine("                          ELSE PTFP_END_DATETIME                   ");
        _sb.AppendLine("                          END PTFP_END_DATETIME                    ");

        _sb.AppendLine("               FROM   PRIZE_TAX_FORM_PROCESS                       ");
        _sb.AppendLine("              WHERE   PTFP_YEAR = " + _index + "                    ");
        _sb.AppendLine("          ORDER BY    PTFP_ID DESC                                 ");
        _sb.AppendLine("           ) AS TVALUES                                            ");
        _sb.AppendLine("        ON   TYEARS.YEAR_WL = TVALUES.YEAR_WL                      ");
        _sb.AppendLine("     WHERE   TYEARS.YEAR_WL      = " + _index + "                   ");
        _sb.AppendLine(")                                                                  ");
      }

      // This ORDER BY applies to the whole union, putting the newest year first.
      _sb.AppendLine("    ORDER BY   YEAR_WL DESC                                          ");

      // The transaction is only read from and never committed.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
        {
          using (SqlDataAdapter _sql_da = new SqlDataAdapter(_cmd))
          {
            _sql_da.Fill(_table);
          }
        }
      }

      return _table;
    } // GetAvailableYears

    /// <summary>
    /// Stamps the server's current time as the last print of this account's result within the
    /// process, in its own transaction.
    /// </summary>
    public static Boolean UpdatePrizeTaxFormResultLastPrint(Int64 ProcessId, Int64 AccountId)
    {
      StringBuilder _sb;
      Boolean _updated;

      _sb = new StringBuilder();
      _updated = false;

      _sb.AppendLine("  UPDATE   PRIZE_TAX_FORM_RESULT                            ");
      _sb.AppendLine("     SET   PTFR_LAST_PRINT_DATETIME = GETDATE()             ");
      _sb.AppendLine("   WHERE   PTFR_PROCESS_ID = @pProcessId                    ");
      _sb.AppendLine("     AND   PTFR_ACCOUNT_ID = @pAccountId                    ");

      using (DB_TRX _db_trx = new DB_TRX())
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
        {
          _sql_cmd.Parameters.Add("@pProcessId", SqlDbType.BigInt).Value = ProcessId;
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

          // The commit happens only when at least one row matched; otherwise no commit is issued
          // and false is returned.
          if ((Int32)_sql_cmd.ExecuteNonQuery() >= 1)
          {
            _db_trx.SqlTransaction.Commit();
            _updated = true;
          }
        }
      }

      return _updated;
    }

    /// <summary>
    /// Works the same way as UpdatePrizeTaxFormResultLastPrint but for the last e-file time, and
    /// again commits only when a row matched.
    /// </summary>
    public static Boolean UpdatePrizeTaxFormResultLastEFile(Int64 ProcessId, Int64 AccountId)
    {
      StringBuilder _sb;
      Boolean _updated;

      _sb = new StringBuilder();
      _updated = false;

      _sb.AppendLine("  UPDATE   PRIZE_TAX_FORM_RESULT                            ");
      _sb.AppendLine("     SET   PTFR_LAST_EFILE_DATETIME = GETDATE()             ");
      _sb.AppendLine("   WHERE   PTFR_PROCESS_ID = @pProcessId                    ");
      _sb.AppendLine("     AND   PTFR_ACCOUNT_ID = @pAccountId                    ");

      using (DB_TRX _db_trx = new DB_TRX())
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
        {
          _sql_cmd.Parameters.Add("@pProcessId", SqlDbType.BigInt).Value = ProcessId;
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

          if ((Int32)_sql_cmd.ExecuteNonQuery() >= 1)
          {
            _db_trx.SqlTransaction.Commit();
            _updated = true;
          }
        }
      }

      return _updated;

    }
  }
}
