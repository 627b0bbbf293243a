/*
 * Builds a monthly player segmentation report from play sessions, stores it as XML in the REPORTS
 * table and reads it back. SetReportSegmentationFromNewMonth drives the flow. It counts recent
 * open sessions, may return a stored report through CheckExistReport, and otherwise runs the batch
 * from GetQuerySegmentationReport, reshapes the result with TableFormat and saves it with
 * SaveTableXML before committing. Display names for every group code come from
 * GetLiteralsFromSegmentationAgroups, which merges database names and resource strings into an
 * AgroupNamesFromSegmentation. The size of each of its dictionaries decides how many rows that
 * section of the report gets. Most methods catch and log exceptions and report failure as false or
 * null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using WELVOLIA.Common;
using Bralavia.Database;
using Bralavia.Logger;


namespace WELVOLIA.Common
{
  /// <summary>
  /// Holds no state between calls: every method either opens its own DB_TRX or works on the
  /// SqlTransaction it is given, and the only fields are constants.
  /// </summary>
  public static class Reports
  {
    #region "Constants"

    /// <summary>
    /// Section keys for the five report groups. Each value must equal the TD_TABLE literal that the
    /// SQL batch emits for that group, because TableFormat filters query rows with these strings
    /// and GetAgroupName switches on them. Their order of use in TableFormat sets the order of
    /// sections in the output.
    /// </summary>
    public const String SR_SUBTABLE_NAME_HOLDER_LEVEL = "HOLDER_LEVEL";
    public const String SR_SUBTABLE_NAME_GAME_TYPE = "GAME_TYPE";
    public const String SR_SUBTABLE_NAME_HOLDER_GENDER = "HOLDER_GENDER";
    public const String SR_SUBTABLE_NAME_YEARS_OLD = "YEARS_OLD";
    public const String SR_SUBTABLE_NAME_ADT_GROUP = "ADT_GROUP";

    /// <summary>
    /// Column names of the query result, matching the aliases in the final SELECT of
    /// GetQuerySegmentationReport. The TYPE constant holds TD_TABLE, the column carrying the
    /// section key. The CODE constant holds TD_AGROUP, the numeric code within that section.
    /// </summary>
    public const String SR_SQL_COLUMN_TD_AGROUP_CODE = "TD_AGROUP";
    public const String SR_SQL_COLUMN_TD_AGROUP_TYPE = "TD_TABLE";
    public const String SR_SQL_COLUMN_TD_AFORO = "TD_AFORO";
    public const String SR_SQL_COLUMN_TD_THEORETICAL_HOLD = "TD_THEORETICAL_HOLD";
    public const String SR_SQL_COLUMN_TD_VISITS = "TD_VISITS";
    public const String SR_SQL_COLUMN_TD_ADT = "TD_ADT";
    /// <summary>
    /// Not produced by the SQL: TableFormat adds this string column to the query result and fills
    /// it with title, EMPTY and TOTAL markers or with each group's display name.
    /// </summary>
    public const String SR_SQL_COLUMN_TD_AGROUP_NAME = "TD_AGROUP_NAME";

    /// <summary>
    /// Value written to REP_TYPE by SaveTableXML and matched against it by CheckExistReport, so
    /// stored segmentation reports are told apart from other report types in REPORTS.
    /// </summary>
    public const int SEGMENTATION_REPORT_NAME = 0;

    #endregion

    #region "Public functions"
    /// <summary>
    /// Gets the names of the level from the general params.
    /// </summary>
    /// <param name="SqlTrx">The SQL TRX.</param>
    /// <returns></returns>
    public static DataTable GetLevelNames(SqlTransaction SqlTrx)
    {
      try
      {
        // Characters 6 and 7 of the subject key are cast to the level number, because 'Level'
        // fills the first five: a key of Level02.Name yields TD_LEVEL 2. Column 0 is this int and
        // column 1 is the name, the order in which GetLiteralsFromSegmentationAgroups reads them
        // by index.
        using (SqlCommand _sql_cmd = new SqlCommand(
        @"SELECT   CAST(SUBSTRING(GP_SUBJECT_KEY, 6, 2) AS INT) TD_LEVEL
                 , GP_KEY_VALUE 
             FROM   GENERAL_PARAMS 
              WHERE   GP_GROUP_KEY      = 'PlayerTracking'  
                AND   GP_SUBJECT_KEY LIKE 'Level%.Name' "
                      , SqlTrx.Connection
                      , SqlTrx))
        {
          DataTable _level_names = new DataTable();

          using (SqlDataAdapter _sql_da = new SqlDataAdapter())
          {
            _sql_da.SelectCommand = _sql_cmd;
            // The command is bound to the caller's connection and transaction, so the read takes
            // part in that transaction. The adapter is disposed after Fill, and the filled table
            // is kept.
            _sql_da.Fill(_level_names);
          }

          return _level_names;
        }
      }
      catch (Exception ex)
      {
        // On any failure the exception is logged and null is returned, so callers get null rather
        // than an empty table.
        Log.Exception(ex);
      }

      return null;
    } // GetLevelNames

    /// <summary>
    /// Gets the names of the game.
    /// </summary>
    /// <param name="SqlTrx">The SQL TRX.</param>
    /// <returns></returns>
    public static DataTable GetGameNames(SqlTransaction SqlTrx)
    {
      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(
               @"SELECT   GT_GAME_TYPE 
                       , GT_NAME 
                  FROM   GAME_TYPES 
                  WHERE  GT_LANGUAGE_ID = @pLanguageId"
                        , SqlTrx.Connection
                        , SqlTrx))
        {
          // Only rows for the language currently set in Resource.LanguageId are returned. Column 0
          // is the game type code and column 1 its name, read by index in
          // GetLiteralsFromSegmentationAgroups.
          _sql_cmd.Parameters.Add("@pLanguageId", SqlDbType.Int).Value = Resource.LanguageId;

          DataTable _game_names = new DataTable();

          using (SqlDataAdapter _sql_da = new SqlDataAdapter())
          {
            _sql_da.SelectCommand = _sql_cmd;
            _sql_da.Fill(_game_names);
          }

          return _game_names;
        }
      }
      catch (Exception ex)
      {
        // Same failure contract as GetLevelNames: the exception is logged, then null is returned.
        Log.Exception(ex);
      }

      return null;
    } // GetGameNames

    /// <summary>
    /// Sets the report segmentation from new month.
    /// </summary>
    /// <param name="DateMonth">The Date Month.</param>
    /// <param name="AgroupNames">The Agroup names.</param>
    /// <param name="CheckReport">if set to <c>true</c> [check report].</param>
    /// <param name="GetReportWithOpenSessions">if set to <c>true</c> [get report with open sessions].</param>
    /// <param name="DtRSegmentationMonth">The Dt R segmentation month.</param>
    /// <param name="ReportExistsInDB">if set to <c>true</c> [report exists in DB].</param>
    /// <param name="CurrentPlaySessions">The current play sessions.</param>
    /// <returns></returns>
    public static bool SetReportSegmentationFromNewMonth(DateTime DateMonth,
                                                         AgroupNamesFromSegmentation AgroupNames,                                                       
                                                         Boolean CheckReport,
                                                         Boolean GetReportWithOpenSessions,
                                                         out DataTable DtRSegmentationMonth,
                                                         out Boolean ReportExistsInDB,
                                                         out Int32 CurrentPlaySessions)
    {
      // The outputs are set first so that every return path, the exception path included, leaves
      // them defined: zero sessions, an empty table and not-in-database. The method returns true
      // when a report was read, built or deliberately skipped because sessions are open, and false
      // when a query or save failed. The outputs tell the true cases apart.
      CurrentPlaySessions = 0;
      DtRSegmentationMonth = new DataTable();
      ReportExistsInDB = false;
      try
      {
        DataTable _dt_report;
        DataSet _ds_set;
        Int32 _num_tries;

        // One transaction covers the lookup, the report query and the insert, and it is committed
        // only after a successful save. ExistsOpenedSessions, called first, opens a separate
        // DB_TRX of its own.
        using (DB_TRX _trx = new DB_TRX())
        {
          // STEP 1: Check if there are open and not expired play sessions. If there are, DO NOT create/update the report
          if (!ExistsOpenedSessions(DateMonth, out CurrentPlaySessions))
          {
            // False here means the session count could not be read, not that there are no
            // sessions; CurrentPlaySessions stays 0 in that case.
            ReportExistsInDB = false;
            return false;
          }

          // It exists opened Sessions and Report data is not needed, return CurrentplaySessions without get Report
          if (CurrentPlaySessions != 0 && !GetReportWithOpenSessions)
          {
            // With open sessions and no request for the data, only the session count is handed
            // back, and DtRSegmentationMonth is the empty table created at the start.
            ReportExistsInDB = false;
            return true;
          }

          // STEP 2: Create the report - try a max of 2 times
          for (_num_tries = 0; _num_tries < 2; _num_tries++)
          {
            // Each pass starts from a fresh table, since a first pass may already have filled and
            // formatted one before its save failed.
            _dt_report = new DataTable();

            // 2.A. If needs to check, see if the report exist at REPORTS table
            if (CheckReport)
            {
              // A stored report for the month's day ends the method at once, with no query and no
              // commit. On the first pass this check runs only if the caller asked for it. On the
              // second pass it always runs, because a failed save forces CheckReport to true.
              if (CheckExistReport((int)SEGMENTATION_REPORT_NAME, DateMonth, _trx.SqlTransaction,out _dt_report))
              {
                DtRSegmentationMonth = _dt_report;
                ReportExistsInDB = true;
                return true;
              }
            }

            // 2.B. Generate the report
            using (SqlCommand _sql_cmd = new SqlCommand(GetQuerySegmentationReport(), _trx.SqlTransaction.Connection, _trx.SqlTransaction))
            {

              // The month start is passed as given, time part included. The batch uses @pIniDate
              // both as the start of the one-month window and as the origin of its 24-hour day
              // blocks.
              _sql_cmd.Parameters.Add("@pIniDate", SqlDbType.DateTime).Value = DateMonth;
              // These two account type codes are referenced by the batch only when it was built in
              // TITO mode, where sessions of those account types are excluded.
              _sql_cmd.Parameters.Add("@pAcTypeVirtualUser", SqlDbType.Int).Value = (Int32)AccountType.ACCOUNT_VIRTUAL_TERMINAL;
              _sql_cmd.Parameters.Add("@pAcTypeVirtualCashier", SqlDbType.Int).Value = (Int32)AccountType.ACCOUNT_VIRTUAL_CASHIER;
                
              using (SqlDataAdapter _sql_da = new SqlDataAdapter())
              {
                _sql_da.SelectCommand = _sql_cmd;
                // The batch's last SELECT is the union of the five group summaries, so the table
                // receives the columns TD_TABLE, TD_AGROUP, TD_AFORO, TD_THEORETICAL_HOLD,
                // TD_VISITS and TD_ADT.
                _sql_da.Fill(_dt_report);
              }
            }

            // TableFormat returns a new table with section titles, zero rows for codes nobody fell
            // into, TOTAL rows and display names. As a side effect, the raw query table also gains
            // the name column.
            _dt_report = TableFormat(_dt_report, AgroupNames);

            // The table name holds the year and then the two-digit month, so month 3 ends in _03.
            // CheckExistReport renames loaded tables the same way, so fresh and stored reports
            // look alike to the caller.
            _dt_report.TableName = "T_" + DateMonth.Year + "_" + DateMonth.Month.ToString("00");

            // A report built while recent sessions are open is returned but neither saved nor
            // committed, in line with step 1's rule of not storing it then. ReportExistsInDB stays
            // false.
            if (CurrentPlaySessions != 0)
            {
              DtRSegmentationMonth = _dt_report;
              ReportExistsInDB = false;
              return true;
            }

            // 2.C. Save the report to XML format
            _ds_set = new DataSet();
            // The table is wrapped in a DataSet only so that GetXml can serialise it. That XML is
            // what REP_DATA stores and what CheckExistReport later parses back into a table.
            _ds_set.Tables.Add(_dt_report);

            // If the insert fails, the loop runs once more with CheckReport forced true, so a
            // report that now exists for this day is returned instead of being inserted again.
            // After two failed passes the loop ends and the method returns false without
            // committing.
            if (SaveTableXML(_ds_set.GetXml(), DateMonth, (int)SEGMENTATION_REPORT_NAME, _trx.SqlTransaction))
            {
              // Commit happens only after the insert affected exactly one row. The table is then
              // detached from the DataSet so the caller receives a table owned by no DataSet,
              // which it can add to one of its own.
              _trx.Commit();
              _ds_set.Tables.Remove(_dt_report);

              DtRSegmentationMonth = _dt_report;
              ReportExistsInDB = true;
              return true;
            }

            // If the report has not been saved, maybe it's because it exist, check it again
            CheckReport = true;
          }
        } // using
      }
      catch (Exception ex)
      {
        // Any exception, including one from TableFormat or from XML serialisation, is logged and
        // reported as false. CurrentPlaySessions keeps any count already read.
        Log.Exception(ex);
      } // catch

      ReportExistsInDB = false;
      return false;
    } 

    /// <summary>
    /// Saves the table XML.
    /// </summary>
    /// <param name="Xml">The XML.</param>
    /// <param name="ReportDate">The report date.</param>
    /// <param name="ReportName">Name of the report.</param>
    /// <param name="SqlTrx">The SQL TRX.</param>
    /// <returns></returns>
    public static Boolean SaveTableXML(String Xml, DateTime ReportDate,
                                       Int32 ReportName, SqlTransaction SqlTrx)
    {
      String _str_sql = null;

      // A plain insert with no existence check. Whether a second report for the same type and day
      // is rejected depends on the REPORTS table itself. The caller treats a failed insert as a
      // reason to look for an existing report.
      _str_sql = " INSERT INTO   REPORTS "
               + "           ( REP_TYPE "
               + "           , REP_DATE "
               + "           , REP_DATA "
               + "           ) VALUES "
               + "           ( @pReportName "
               + "           , @pReportDate "
               + "           , @pXml"
               + "           )";

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_str_sql, SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pReportName", SqlDbType.Int).Value = ReportName;
          // The time of day is dropped, so REP_DATE is the calendar day. CheckExistReport finds
          // the row with a one-day range starting at the same midnight.
          _sql_cmd.Parameters.Add("@pReportDate", SqlDbType.DateTime).Value = ReportDate.Date;
          _sql_cmd.Parameters.Add("@pXml", SqlDbType.Xml).Value = Xml;

          // Success means exactly one row was affected; any other count, or an exception, gives
          // false. Nothing is committed here, because the transaction belongs to the caller.
          if (_sql_cmd.ExecuteNonQuery() == 1)
            return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Checks the exist report.
    /// </summary>
    /// <param name="ReportType">What type of report to check</param>
    /// <param name="DateFromCheck">The date form check.</param>
    /// <param name="SqlTrx">The SQL TRX.</param>
    /// <param name="DtRSegmentationMonth"></param>
    /// <returns></returns>
    public static bool CheckExistReport(Int32 ReportType, DateTime DateFromCheck, SqlTransaction SqlTrx, out DataTable DtRSegmentationMonth)
    {
      // The out table starts empty, so a miss or an error still hands back a non-null table with
      // no columns.
      DtRSegmentationMonth = new DataTable();

      try
      {
        Object _xml_data;
        // The lookup matches any REP_DATE in the half-open range from midnight of DateFromCheck to
        // the next midnight. ExecuteScalar takes REP_DATA from the first matching row and yields
        // null when there are no rows.
        using (SqlCommand _sql_cmd = new SqlCommand(
                    " SELECT   REP_DATA "
                    + "  FROM   REPORTS "
                    + " WHERE   REP_TYPE  = @pReportType "
                    + "   AND   REP_DATE >= @pDateFromCheck "
                    + "   AND   REP_DATE  < @pDateToCheck ", SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pReportType", SqlDbType.Int).Value = ReportType;
          _sql_cmd.Parameters.Add("@pDateFromCheck", SqlDbType.DateTime).Value = DateFromCheck.Date;
          // Example: for a check time of 14:00 on some day, the range runs from 00:00 that day up
          // to, but not including, 00:00 the next day.
          _sql_cmd.Parameters.Add("@pDateToCheck", SqlDbType.DateTime).Value = DateFromCheck.Date.AddDays(1);
          _xml_data = _sql_cmd.ExecuteScalar();
        }
        // Both null (no matching row) and DBNull (a row whose REP_DATA is NULL) count as no
        // report.
        if (_xml_data != null && _xml_data != DBNull.Value)
        {
          DataSet _ds_report = new DataSet();
          Misc.DataSetFromXml(_ds_report, (String)_xml_data, XmlReadMode.Auto);
          // SaveTableXML stores a DataSet holding a single table, so the first table of the parsed
          // DataSet is taken as the report and renamed as in SetReportSegmentationFromNewMonth.
          DtRSegmentationMonth = _ds_report.Tables[0];
          DtRSegmentationMonth.TableName = "T_" + DateFromCheck.Year + "_" + DateFromCheck.Month.ToString("00");
          // The table is detached from the temporary DataSet so the caller can add it to another
          // DataSet, which a DataTable still owned by one would not allow.
          _ds_report.Tables.Remove(DtRSegmentationMonth);
          return true;
        }
      }
      catch (Exception _ex)
      {
        // Errors are logged and reported as false, the same result as a missing report, so the
        // return value alone cannot tell the two apart.
        Log.Exception(_ex);
      }

      return false;
    }
    #endregion

    #region "Private Functions"
    /// <summary>
    /// Checks the exists opened sessions.
    /// </summary>
    /// <param name="DateMonth">The date.</param>
    /// <param name="OpenSessions">The num of not expired opened session 
    /// that exist from the date.</param>
    /// <returns></returns>
    private static Boolean ExistsOpenedSessions(DateTime DateMonth, out Int32 OpenSessions)
    {
      // The Boolean result says whether the count could be read. The number of sessions goes to
      // OpenSessions, which stays 0 on failure.
      OpenSessions = 0;

      try
      {
        // Counts sessions with status 0 that started inside the month beginning at DateMonth and
        // whose start lies fewer than 24 hour boundaries before the server's current time.
        // Sessions with that status that started earlier are not counted.
        String _str_sql = "SELECT   COUNT(*) "
                          + "  FROM   PLAY_SESSIONS "
                          + " WHERE   PS_STATUS = 0 "
                          + "   AND   PS_STARTED >= @pDateStarted "
                          + "   AND   PS_STARTED  < DATEADD (MONTH, 1, @pDateStarted) "
                          + "   AND   DATEDIFF(HOUR, PS_STARTED, GETDATE()) < 24 ";

        // Runs in its own DB_TRX, independent of any caller's transaction. It only reads and calls
        // no Commit.
        using (DB_TRX _trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_str_sql, _trx.SqlTransaction.Connection, _trx.SqlTransaction))
          {
            // DateMonth is the window start as given, time part included; DATEADD in the query
            // ends the window one calendar month later.
            _sql_cmd.Parameters.Add("@pDateStarted", SqlDbType.DateTime).Value = DateMonth;

            // Count not expired opened sessions
            OpenSessions = (Int32)_trx.ExecuteScalar(_sql_cmd);

            // Reached only when the count was read; a count of zero and a positive count both
            // return true.
            return true;
          } // using SqlCommand
        } // using DB_TRX
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // ExistsOpenedSessions

    /// <summary>
    /// Saves the segmentation report
    /// </summary>
    /// <returns></returns>
    public static Boolean SegmentationReportSave(DateTime DateMonth, out Boolean ReportExistsInDb, out Int32 CurrentPlaySessions)
    {
      ReportExistsInDb = false;
      CurrentPlaySessions = 0;

      try
      {
        DataTable _dt_report;

        // Names are loaded before, and outside, the report's transaction. The size of each
        // dictionary sets how many rows that section of the saved report has.
        AgroupNamesFromSegmentation _agroupNames = GetLiteralsFromSegmentationAgroups();

        // CheckReport true avoids rebuilding a month that is already stored, and
        // GetReportWithOpenSessions false skips the report while recent sessions are open. The
        // built table is dropped because only saving matters here. A true result therefore covers
        // found, saved and skipped; ReportExistsInDb and CurrentPlaySessions tell which.
        return SetReportSegmentationFromNewMonth(DateMonth, _agroupNames, true, false, out _dt_report, out ReportExistsInDb, out CurrentPlaySessions);

      }
      catch (Exception _ex)
      {
        // The report call handles its own exceptions, so what reaches here comes mainly from
        // loading the names.
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Deletes reports that are created in the future.
    /// </summary>
    /// <returns></returns>
    public static Boolean DeleteReportsGeneratedOnTheFuture()
    {
      try
      {
        DateTime _now_date;
        StringBuilder _sb;

        // The cut-off is midnight of WGDB.Now. Reports dated today are deleted along with any
        // later ones, for every REP_TYPE, not only segmentation. Example: reports dated today and
        // tomorrow are removed, and yesterday's are kept.
        _now_date = WGDB.Now.Date;
        _sb = new StringBuilder();

        using (DB_TRX _trx = new DB_TRX())
        {
          _sb.AppendLine("DELETE                     ");
          _sb.AppendLine("  FROM   REPORTS           ");
          _sb.AppendLine(" WHERE   REP_DATE >= @pDate");

          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _trx.SqlTransaction.Connection, _trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pDate", SqlDbType.DateTime).Value = _now_date.Date;

            // The delete and its commit share one transaction. An exception before Commit skips
            // the commit, and the method returns false.
            _trx.ExecuteNonQuery(_sql_cmd);
          }

          _trx.Commit();
        }

        // Returns true even when no row was deleted.
        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Tables the format.
    /// </summary>
    /// <param name="DtRSegmentationMonth">The dt R segmentation month.</param>
    /// <param name="AgroupNames">The agroup names.</param>
    /// <returns></returns>
    private static DataTable TableFormat(DataTable DtRSegmentationMonth, AgroupNamesFromSegmentation AgroupNames)
    {

      // Builds a display table from the raw query result. For each of the five sections, in fixed
      // order, it writes an EMPTY separator (except before the first), a title row, one row per
      // code from 0 to the dictionary count minus one, and a TOTAL row. Marker rows carry only
      // TD_AGROUP_NAME, plus TD_TABLE on TOTAL rows, and their numeric columns stay null.
      DataTable _dt_formatted_report = null;
      DataRow _new_row = null;
      DataRow[] _rows;
      ArrayList _agroup_counts;

      // _i indexes both _table_names and _agroup_counts, which are filled in the same order, so
      // the two lists must stay aligned entry for entry.
      Int32 _i = 0;

      ///////////////////
      // AGROUPS BY TABLE

      ArrayList _table_names = new ArrayList();
      // The order of these adds is the order of sections in the formatted report.
      _table_names.Add(SR_SUBTABLE_NAME_HOLDER_LEVEL);
      _table_names.Add(SR_SUBTABLE_NAME_GAME_TYPE);
      _table_names.Add(SR_SUBTABLE_NAME_HOLDER_GENDER);
      _table_names.Add(SR_SUBTABLE_NAME_YEARS_OLD);
      _table_names.Add(SR_SUBTABLE_NAME_ADT_GROUP);

      // Agroups
      _agroup_counts = new ArrayList();
      // Counts come from the name dictionaries, not from the query, so a section lists exactly
      // that many codes. With the names built by GetLiteralsFromSegmentationAgroups, years_old has
      // ten entries. That gives codes 0 to 9, with zero rows for any band that no account fell
      // into.
      _agroup_counts.Add(AgroupNames.holder_level.Count);
      _agroup_counts.Add(AgroupNames.game_type.Count);
      _agroup_counts.Add(AgroupNames.holder_gender.Count);
      _agroup_counts.Add(AgroupNames.years_old.Count);
      _agroup_counts.Add(AgroupNames.adt_group.Count);

      //////////////////////
      // CREATE FORMAT TABLE

      DtRSegmentationMonth.Columns.Add(SR_SQL_COLUMN_TD_AGROUP_NAME, Type.GetType("System.String"));
      // The name column is added to the input table first so that Clone copies a schema that
      // includes it. Clone copies columns only, no rows, and the input table keeps the extra
      // column afterwards.
      _dt_formatted_report = DtRSegmentationMonth.Clone();

      ///////////////
      // CREATE TABLE
      foreach (String table_name in _table_names.ToArray())
      {
        // ADD EMPTY ROW
        if (_i != 0)
        {
          // Every section after the first is preceded by a separator row named EMPTY, so five
          // sections give four separators.
          _new_row = _dt_formatted_report.NewRow();
          _new_row[SR_SQL_COLUMN_TD_AGROUP_NAME] = "EMPTY";
          // Rows.Add with ItemArray inserts a copy of the values as a new row. The NewRow object
          // itself is never attached, and rows taken from the input table stay where they are.
          _dt_formatted_report.Rows.Add(_new_row.ItemArray);
        }

        // ADD TITLE ROW
        _new_row = _dt_formatted_report.NewRow();
        // A title row carries the section key plus _TITLE, for example GAME_TYPE_TITLE, and
        // nothing else.
        _new_row[SR_SQL_COLUMN_TD_AGROUP_NAME] = table_name + "_TITLE"; ;
        _dt_formatted_report.Rows.Add(_new_row.ItemArray);

        // ADD ROWS
        for (int x = 0; x <= (int)_agroup_counts[_i] - 1; x++)
        {
          // The filter is built from the section key and the code, for example TD_TABLE =
          // 'YEARS_OLD' AND TD_AGROUP = 3. A query row whose code lies outside 0 to count minus
          // one is never selected, so it does not appear in the output.
          _rows = DtRSegmentationMonth.Select("TD_TABLE = '" + table_name + "' AND TD_AGROUP = " + x);

          // The query groups each section by code, so at most one row matches. When none matches,
          // a row with zeros in every figure is made, so the section still lists every code.
          if (_rows.Length == 1)
          {
            // This is the input table's own row, so setting the name below also writes into the
            // input table before the values are copied.
            _new_row = (DataRow)_rows[0];
            
          }
          else
          {
            _new_row = _dt_formatted_report.NewRow();
            _new_row[SR_SQL_COLUMN_TD_AGROUP_TYPE] = table_name;
            _new_row[SR_SQL_COLUMN_TD_AGROUP_CODE] = x;
            _new_row[SR_SQL_COLUMN_TD_AFORO] = 0;
            _new_row[SR_SQL_COLUMN_TD_THEORETICAL_HOLD] = 0;
            _new_row[SR_SQL_COLUMN_TD_VISITS] = 0;
            _new_row[SR_SQL_COLUMN_TD_ADT] = 0;
          }

          // The name is the empty string when the section's dictionary has no entry for this code.
          _new_row[SR_SQL_COLUMN_TD_AGROUP_NAME] = GetAgroupName(table_name, x, AgroupNames);
          _dt_formatted_report.Rows.Add(_new_row.ItemArray);
        }

        // ADD TOTAL AGROUP ROW
        _new_row = _dt_formatted_report.NewRow();
        // The TOTAL row holds no sums here: only its name and section are filled, and the figures
        // stay null.
        _new_row[SR_SQL_COLUMN_TD_AGROUP_NAME] = "TOTAL";
        _new_row[SR_SQL_COLUMN_TD_AGROUP_TYPE] = table_name;
        _dt_formatted_report.Rows.Add(_new_row.ItemArray);

        _i += 1;
      }

     // The row count is the sum of the five dictionary counts plus five titles, five TOTAL rows
     // and four separators. With three gender names, that section alone takes six rows, its
     // separator included.
     return _dt_formatted_report;
    }

    /// <summary>
    /// Gets the name of the agroup.
    /// </summary>
    /// <param name="TableName">Name of the table.</param>
    /// <param name="Agrup">The agrup.</param>
    /// <param name="AgroupNames">The agroup names.</param>
    /// <returns></returns>
    private static String GetAgroupName(String TableName, int Agrup, AgroupNamesFromSegmentation AgroupNames)
    {

      // Dispatches on the section key to that section's dictionary. A known section whose code is
      // missing and a key that matches no case both fall through to the empty string below.
      switch (TableName)
      {
        case SR_SUBTABLE_NAME_HOLDER_LEVEL:

          if (AgroupNames.holder_level.ContainsKey(Agrup))
          {
            return AgroupNames.holder_level[Agrup];
          }
            
          break;

        case SR_SUBTABLE_NAME_GAME_TYPE:

          if (AgroupNames.game_type.ContainsKey(Agrup))
          {
            return AgroupNames.game_type[Agrup];
          }

          break;

        case SR_SUBTABLE_NAME_HOLDER_GENDER:

          if (AgroupNames.holder_gender.ContainsKey(Agrup))
          {
            return AgroupNames.holder_gender[Agrup];
          }

          break;

        case SR_SUBTABLE_NAME_YEARS_OLD:

          if (AgroupNames.years_old.ContainsKey(Agrup))
          {
            return AgroupNames.years_old[Agrup];
          }

          break;

        case SR_SUBTABLE_NAME_ADT_GROUP:

          if (AgroupNames.adt_group.ContainsKey(Agrup))
          {
            return AgroupNames.adt_group[Agrup];
          }

          break;
      }

      return "";
     
    }

    /// <summary>
    /// Gets the query segmentation.
    /// </summary>
    /// <returns></returns>
    private static String GetQuerySegmentationReport()
    {
      StringBuilder _sb;

      _sb = new StringBuilder();

      // Returns a T-SQL batch that builds three temporary tables in sequence and ends with one
      // SELECT that unions the per-section summaries. It needs @pIniDate, @pAcTypeVirtualUser and
      // @pAcTypeVirtualCashier. Its text depends on whether TITO mode is on when it is built.
      _sb.AppendLine("DECLARE @IniDate  as DateTime                                                                                                                                     ");
      _sb.AppendLine("DECLARE @FinDate  as DateTime                                                                                                                                     ");
      _sb.AppendLine("DECLARE @DefaultHold as Money                                                                                                                                     ");
      _sb.AppendLine("DECLARE @AcTypeVirtualUser as Integer                                                                                                                                     ");
      _sb.AppendLine("DECLARE @AcTypeVirtualCashier as Integer                                                                                                                                     ");
      _sb.AppendLine("                                                                                                                                                                  ");
      _sb.AppendLine("SET @IniDate   = @pIniDate                                                                                                                                        ");
      // The report window is one calendar month from @IniDate, with the start included and the end
      // excluded, as the PS_STARTED filter below applies it.
      _sb.AppendLine("SET @FinDate   = DATEADD (MONTH, 1, @IniDate)                                                                                                                     ");
      _sb.AppendLine("SET @AcTypeVirtualUser = @pAcTypeVirtualUser                                                                                                                           ");
      _sb.AppendLine("SET @AcTypeVirtualCashier = @pAcTypeVirtualCashier                                                                                                                           ");
      _sb.AppendLine("                                                                                                                                                                  ");
      // The default hold is one minus the configured default payout taken as a fraction, so a
      // TerminalDefaultPayout of 95 gives 0.05. It stands in for terminals whose
      // TE_THEORETICAL_HOLD is null.
      _sb.AppendLine("SET @DefaultHold = (SELECT   1 - CAST (GP_KEY_VALUE AS MONEY) / 100                                                                                               ");
      _sb.AppendLine("                      FROM   GENERAL_PARAMS                                                                                                                       ");
      _sb.AppendLine("                     WHERE   GP_GROUP_KEY = 'PlayerTracking'                                                                                                      ");
      _sb.AppendLine("                       AND   GP_SUBJECT_KEY = 'TerminalDefaultPayout')                                                                                            ");
      _sb.AppendLine("                                                                                                                                                                  ");
      _sb.AppendLine("                                                                                                                                                                  ");
      _sb.AppendLine("--------------------------------------------------------------------------                                                                                        ");
      _sb.AppendLine("-- TEMPORARY TABLES                                                                                                                                               ");
      _sb.AppendLine("--------------------------------------------------------------------------                                                                                        ");
      _sb.AppendLine("--                                                                                                                                                                ");
      _sb.AppendLine("-- #ACCOUNT_DAY                                                                                                                                                   ");
      _sb.AppendLine("--                                                                                                                                                                ");
      _sb.AppendLine("                                                                                                                                                                  ");
      _sb.AppendLine("SELECT   PS_ACCOUNT_ID                                                                                                                                            ");
      // Sessions are bucketed into 24-hour blocks counted from @IniDate, not by calendar day. A
      // session starting 30 hours after @IniDate gives 30 / 24 = 1 by integer division and lands
      // in the bucket @IniDate plus one day. Each #ACCOUNT_DAY row, one per account and bucket,
      // later counts as one visit.
      _sb.AppendLine("       , DATEADD (DAY, DATEDIFF (HOUR, @IniDate, PS_STARTED) / 24, @IniDate) DAY                                                                                  ");
      // Theoretical hold per session is the played amount times the terminal's hold, or
      // @DefaultHold when that is null. Play counts are split across game types 0 to 4 only, so
      // sessions on any other type add to the hold but to no count.
      _sb.AppendLine("       , SUM (PS_PLAYED_AMOUNT * ISNULL(TE_THEORETICAL_HOLD, @DefaultHold)) THEORETICAL_HOLD                                                                      ");
      _sb.AppendLine("       , SUM (CASE WHEN TE_GAME_TYPE = 0 THEN PS_PLAYED_COUNT ELSE 0 END) TD_GAME_TYPE_PLAYED_0                                                                   ");
      _sb.AppendLine("       , SUM (CASE WHEN TE_GAME_TYPE = 1 THEN PS_PLAYED_COUNT ELSE 0 END) TD_GAME_TYPE_PLAYED_1                                                                   ");
      _sb.AppendLine("       , SUM (CASE WHEN TE_GAME_TYPE = 2 THEN PS_PLAYED_COUNT ELSE 0 END) TD_GAME_TYPE_PLAYED_2                                                                   ");
      _sb.AppendLine("       , SUM (CASE WHEN TE_GAME_TYPE = 3 THEN PS_PLAYED_COUNT ELSE 0 END) TD_GAME_TYPE_PLAYED_3                                                                   ");
      _sb.AppendLine("       , SUM (CASE WHEN TE_GAME_TYPE = 4 THEN PS_PLAYED_COUNT ELSE 0 END) TD_GAME_TYPE_PLAYED_4                                                                   ");
      _sb.AppendLine("  INTO   #ACCOUNT_DAY                                                                                                                                             ");
      // Forces the index on PS_STARTED, the column of the month range filter below.
      _sb.AppendLine("  FROM   PLAY_SESSIONS WITH(INDEX(IX_ps_started))                                                                                                                                           ");
      _sb.AppendLine(" INNER   JOIN TERMINALS   ON  PS_TERMINAL_ID = TE_TERMINAL_ID                                                                                                     ");

      // In TITO mode the ACCOUNTS join is added so the virtual user and virtual cashier account
      // types can be filtered out; without TITO mode those sessions stay in. The two IsTitoMode
      // checks must agree, because the AC_TYPE filter needs the join.
      if (TITO.Utils.IsTitoMode())
      {
        _sb.AppendLine("INNER   JOIN ACCOUNTS   ON PS_ACCOUNT_ID = AC_ACCOUNT_ID                                                                                                        ");
      }

      _sb.AppendLine(" WHERE   PS_STARTED >= @IniDate                                                                                                                                   ");
      _sb.AppendLine("   AND   PS_STARTED <  @FinDate                                                                                                                                   ");

      if (TITO.Utils.IsTitoMode())
      {
        _sb.AppendLine(" AND   AC_TYPE NOT IN (@AcTypeVirtualUser,@AcTypeVirtualCashier)                                                                                                ");
      }

      // The grouping repeats the bucket expression because T-SQL does not accept the DAY alias
      // inside GROUP BY.
      _sb.AppendLine(" GROUP   BY PS_ACCOUNT_ID,   DATEADD (DAY, DATEDIFF (HOUR, @IniDate, PS_STARTED) / 24, @IniDate)                                                                  ");
      _sb.AppendLine("ORDER BY PS_ACCOUNT_ID, DAY                                                                                                                                       ");

      _sb.AppendLine("                                                                                                                                                                  ");
      _sb.AppendLine("--                                                                                                                                                                ");
      _sb.AppendLine("-- #ACCOUNT_VISITS1                                                                                                                                               ");
      _sb.AppendLine("--                                                                                                                                                                ");
      _sb.AppendLine("SELECT   PS_ACCOUNT_ID                                                                                                                                            ");
      // SUM(1) counts bucket rows, so PS_VISITS is the number of 24-hour blocks in which the
      // account played. Every grouped account has at least one row, so the ADT division never
      // divides by zero. Example: a hold of 300 over 3 visits gives an ADT_VALUE of 100.
      _sb.AppendLine("       , SUM(1) AS PS_VISITS                                                                                                                                      ");
      _sb.AppendLine("       , SUM(THEORETICAL_HOLD) AS THEORETICAL_HOLD                                                                                                                ");
      _sb.AppendLine("       , SUM(THEORETICAL_HOLD)/SUM(1) AS ADT_VALUE                                                                                                                ");
      _sb.AppendLine("       , SUM(TD_GAME_TYPE_PLAYED_0) AS TD_GAME_TYPE_PLAYED_0                                                                                                      ");
      _sb.AppendLine("       , SUM(TD_GAME_TYPE_PLAYED_1) AS TD_GAME_TYPE_PLAYED_1                                                                                                      ");
      _sb.AppendLine("       , SUM(TD_GAME_TYPE_PLAYED_2) AS TD_GAME_TYPE_PLAYED_2                                                                                                      ");
      _sb.AppendLine("       , SUM(TD_GAME_TYPE_PLAYED_3) AS TD_GAME_TYPE_PLAYED_3                                                                                                      ");
      _sb.AppendLine("       , SUM(TD_GAME_TYPE_PLAYED_4) AS TD_GAME_TYPE_PLAYED_4                                                                                                      ");
      _sb.AppendLine("  INTO   #ACCOUNT_VISITS1                                                                                                                                         ");
      _sb.AppendLine("  FROM   #ACCOUNT_DAY                                                                                                                                             ");
      _sb.AppendLine("GROUP BY PS_ACCOUNT_ID                                                                                                                                            ");
      _sb.AppendLine("ORDER BY PS_ACCOUNT_ID                                                                                                                                            ");
      _sb.AppendLine("                                                                                                                                                                  ");
      _sb.AppendLine("                                                                                                                                                                  ");
      _sb.AppendLine("--                                                                                                                                                                ");
      _sb.AppendLine("-- #ACCOUNT_VISITS                                                                                                                                                ");
      _sb.AppendLine("--                                                                                                                                                                ");
      _sb.AppendLine("SELECT   PS_ACCOUNT_ID                                                                                                                                            ");
      _sb.AppendLine("       , PS_VISITS                                                                                                                                                ");
      _sb.AppendLine("       , AC_HOLDER_LEVEL                                                                                                                                          ");
      // No plays at all gives 0. Otherwise the first of types 1, 2, 3 and 4 whose count is at
      // least every other count wins, so ties go to the lower code. Type 0 is reached only through
      // the final ELSE, when it strictly exceeds types 1 to 4. Example: counts 5, 5, 0, 0, 0 give
      // 1, and 7, 5, 0, 0, 0 give 0.
      _sb.AppendLine("       , CASE WHEN (TD_GAME_TYPE_PLAYED_0 = 0 AND TD_GAME_TYPE_PLAYED_1  = 0                                                                                      ");
      _sb.AppendLine("                                              AND TD_GAME_TYPE_PLAYED_2  = 0                                                                                      ");
      _sb.AppendLine("                                              AND TD_GAME_TYPE_PLAYED_3  = 0                                                                                      ");
      _sb.AppendLine("                                              AND TD_GAME_TYPE_PLAYED_4  = 0) THEN 0 ELSE                                                                         ");
      _sb.AppendLine("           CASE WHEN (TD_GAME_TYPE_PLAYED_1 >= TD_GAME_TYPE_PLAYED_0 AND TD_GAME_TYPE_PLAYED_1 >= TD_GAME_TYPE_PLAYED_2                                           ");
      _sb.AppendLine("                                                                     AND TD_GAME_TYPE_PLAYED_1 >= TD_GAME_TYPE_PLAYED_3                                           ");
      _sb.AppendLine("                                                                     AND TD_GAME_TYPE_PLAYED_1 >= TD_GAME_TYPE_PLAYED_4) THEN 1 ELSE                              ");
      _sb.AppendLine("           CASE WHEN (TD_GAME_TYPE_PLAYED_2 >= TD_GAME_TYPE_PLAYED_0 AND TD_GAME_TYPE_PLAYED_2 >= TD_GAME_TYPE_PLAYED_1                                           ");
      _sb.AppendLine("                                                                     AND TD_GAME_TYPE_PLAYED_2 >= TD_GAME_TYPE_PLAYED_3                                           ");
      _sb.AppendLine("                                                                     AND TD_GAME_TYPE_PLAYED_2 >= TD_GAME_TYPE_PLAYED_4) THEN 2 ELSE                              ");
      _sb.AppendLine("           CASE WHEN (TD_GAME_TYPE_PLAYED_3 >= TD_GAME_TYPE_PLAYED_0 AND TD_GAME_TYPE_PLAYED_3 >= TD_GAME_TYPE_PLAYED_1                                           ");
      _sb.AppendLine("                                                                     AND TD_GAME_TYPE_PLAYED_3 >= TD_GAME_TYPE_PLAYED_2                                           ");
      _sb.AppendLine("                                                                     AND TD_GAME_TYPE_PLAYED_3 >= TD_GAME_TYPE_PLAYED_4) THEN 3 ELSE                              ");
      _sb.AppendLine("           CASE WHEN (TD_GAME_TYPE_PLAYED_4 >= TD_GAME_TYPE_PLAYED_0 AND TD_GAME_TYPE_PLAYED_4 >= TD_GAME_TYPE_PLAYED_1                                           ");
      _sb.AppendLine("                                                                     AND TD_GAME_TYPE_PLAYED_4 >= TD_GAME_TYPE_PLAYED_2                                           ");
      _sb.AppendLine("                                                                     AND TD_GAME_TYPE_PLAYED_4 >= TD_GAME_TYPE_PLAYED_3) THEN 4 ELSE                              ");
      _sb.AppendLine("                                                                                                                              0 END END END END END AS GAME_TYPE  ");
      _sb.AppendLine("       , AC_HOLDER_GENDER                                                                                                                                         ");
      // The age band uses month boundaries between the birth date and @IniDate. No birth date
      // gives 0 and under 18 years gives 1. The bounds of 25, 35, 45, 55, 65, 75 and 85 years give
      // 2 to 8, and 85 years or more gives 9. Example: 360 months is below 35*12 = 420, so it
      // gives 3.
      _sb.AppendLine("       , CASE WHEN (DATEDIFF( month, AC_HOLDER_BIRTH_DATE,  @IniDate ) IS NULL) THEN 0 ELSE                                                                       ");
      _sb.AppendLine("          CASE WHEN (DATEDIFF( month, AC_HOLDER_BIRTH_DATE,  @IniDate ) < 18*12) THEN 1 ELSE                                                                      ");
      _sb.AppendLine("          CASE WHEN (DATEDIFF( month, AC_HOLDER_BIRTH_DATE,  @IniDate ) < 25*12) THEN 2 ELSE                                                                      ");
      _sb.AppendLine("          CASE WHEN (DATEDIFF( month, AC_HOLDER_BIRTH_DATE,  @IniDate ) < 35*12) THEN 3 ELSE                                                                      ");
      _sb.AppendLine("          CASE WHEN (DATEDIFF( month, AC_HOLDER_BIRTH_DATE,  @IniDate ) < 45*12) THEN 4 ELSE                                                                      ");
      _sb.AppendLine("          CASE WHEN (DATEDIFF( month, AC_HOLDER_BIRTH_DATE,  @IniDate ) < 55*12) THEN 5 ELSE                                                                      ");
      _sb.AppendLine("          CASE WHEN (DATEDIFF( month, AC_HOLDER_BIRTH_DATE,  @IniDate ) < 65*12) THEN 6 ELSE                                                                      ");
      _sb.AppendLine("          CASE WHEN (DATEDIFF( month, AC_HOLDER_BIRTH_DATE,  @IniDate ) < 75*12) THEN 7 ELSE                                                                      ");
      _sb.AppendLine("          CASE WHEN (DATEDIFF( month, AC_HOLDER_BIRTH_DATE,  @IniDate ) < 85*12) THEN 8 ELSE                                                                      ");
      _sb.AppendLine("                                                                                        9 END END END END END END END END END AS YEARS_OLD                        ");
      // ADT bands use the exclusive upper bounds 50, 100, 150, 250, 400 and 1000. An ADT_VALUE of
      // exactly 100 gives 2, and 1000 or more gives 6.
      _sb.AppendLine("       , CASE WHEN (ADT_VALUE <   50) THEN 0 ELSE                                                                                                                 ");
      _sb.AppendLine("          CASE WHEN (ADT_VALUE <  100) THEN 1 ELSE                                                                                                                ");
      _sb.AppendLine("          CASE WHEN (ADT_VALUE <  150) THEN 2 ELSE                                                                                                                ");
      _sb.AppendLine("          CASE WHEN (ADT_VALUE <  250) THEN 3 ELSE                                                                                                                ");
      _sb.AppendLine("          CASE WHEN (ADT_VALUE <  400) THEN 4 ELSE                                                                                                                ");
      _sb.AppendLine("          CASE WHEN (ADT_VALUE < 1000) THEN 5 ELSE                                                                                                                ");
      _sb.AppendLine("                                            6 END END END END END END AS ADT_GROUP                                                                                ");
      _sb.AppendLine("       , THEORETICAL_HOLD                                                                                                                                         ");
      _sb.AppendLine("       , ADT_VALUE                                                                                                                                                ");
      _sb.AppendLine("  INTO   #ACCOUNT_VISITS                                                                                                                                          ");
      _sb.AppendLine("  FROM   #ACCOUNT_VISITS1                                                                                                                                         ");
      // The inner join keeps only accounts present in ACCOUNTS. It supplies the holder level,
      // gender and birth date used by the bands above, and outside TITO mode it is the first join
      // to that table.
      _sb.AppendLine(" INNER   JOIN ACCOUNTS    ON PS_ACCOUNT_ID = AC_ACCOUNT_ID                                                                                                        ");
      _sb.AppendLine("ORDER BY PS_ACCOUNT_ID                                                                                                                                            ");
      _sb.AppendLine("                                                                                                                                                                  ");
      _sb.AppendLine("--------------------------------------------------------------------------                                                                                        ");
      _sb.AppendLine("-- AFORO, THEORETICAL, VISITS, ADT                                                                                                                                ");
      _sb.AppendLine("--------------------------------------------------------------------------                                                                                        ");
      // Each branch emits the same six columns, with the section key as a literal in TD_TABLE, so
      // the union forms one table that TableFormat splits back by TD_TABLE and TD_AGROUP. For each
      // group, TD_AFORO is the number of accounts, TD_VISITS their summed visits and TD_ADT their
      // summed hold divided by summed visits.
      _sb.AppendLine("SELECT * FROM (                                                                                                                                                   ");
      _sb.AppendLine("  --                                                                                                                                                              ");
      _sb.AppendLine("  -- HOLDER_LEVEL                                                                                                                                                 ");
      _sb.AppendLine("  --                                                                                                                                                              ");
      _sb.AppendLine("  SELECT                                                                                                                                                          ");
      _sb.AppendLine("          'HOLDER_LEVEL' AS TD_TABLE                                                                                                                              ");
      // Holder level is grouped by its stored value, without the null mapping that the gender
      // section applies.
      _sb.AppendLine("         , AC_HOLDER_LEVEL TD_AGROUP                                                                                                                              ");
      _sb.AppendLine("                                                                                                                                                                  ");
      _sb.AppendLine("         , COUNT(PS_VISITS)  TD_AFORO                                                                                                                             ");
      _sb.AppendLine("         , SUM(THEORETICAL_HOLD) TD_THEORETICAL_HOLD                                                                                                              ");
      _sb.AppendLine("         , SUM(PS_VISITS) TD_VISITS                                                                                                                               ");
      _sb.AppendLine("         , SUM(THEORETICAL_HOLD) / SUM(PS_VISITS) TD_ADT                                                                                                          ");
      _sb.AppendLine("  FROM     #ACCOUNT_VISITS                                                                                                                                        ");
      _sb.AppendLine("  GROUP BY AC_HOLDER_LEVEL                                                                                                                                        ");
      _sb.AppendLine("                                                                                                                                                                  ");
      _sb.AppendLine("  UNION ALL                                                                                                                                                       ");
      _sb.AppendLine("                                                                                                                                                                  ");
      _sb.AppendLine("  --                                                                                                                                                              ");
      _sb.AppendLine("  -- GAME_TYPE                                                                                                                                                    ");
      _sb.AppendLine("  --                                                                                                                                                              ");
      _sb.AppendLine("  SELECT                                                                                                                                                          ");
      _sb.AppendLine("           'GAME_TYPE' AS TD_TABLE                                                                                                                                ");
      _sb.AppendLine("         , GAME_TYPE AS TD_AGROUP                                                                                                                                 ");
      _sb.AppendLine("         , COUNT(PS_VISITS)  TD_AFORO                                                                                                                             ");
      _sb.AppendLine("         , SUM(THEORETICAL_HOLD) TD_THEORETICAL_HOLD                                                                                                              ");
      _sb.AppendLine("         , SUM(PS_VISITS) TD_VISITS                                                                                                                               ");
      _sb.AppendLine("         , SUM(THEORETICAL_HOLD) / SUM(PS_VISITS) TD_ADT                                                                                                          ");
      _sb.AppendLine("                                                                                                                                                                  ");
      _sb.AppendLine("    FROM   #ACCOUNT_VISITS                                                                                                                                        ");
      _sb.AppendLine("  GROUP BY GAME_TYPE                                                                                                                                              ");
      _sb.AppendLine("                                                                                                                                                                  ");
      _sb.AppendLine("  UNION ALL                                                                                                                                                       ");
      _sb.AppendLine("                                                                                                                                                                  ");
      _sb.AppendLine("  --                                                                                                                                                              ");
      _sb.AppendLine("  --  HOLDER_GENDER                                                                                                                                               ");
      _sb.AppendLine("  --                                                                                                                                                              ");
      _sb.AppendLine("  SELECT                                                                                                                                                          ");
      _sb.AppendLine("           'HOLDER_GENDER' AS TD_TABLE                                                                                                                            ");
      // The grouping code maps a NULL gender to 0 so it matches the name registered for key 0, and
      // the GROUP BY uses the same expression, so NULL and 0 come out as a single row with
      // TD_AGROUP 0.
      _sb.AppendLine("         , ISNULL(AC_HOLDER_GENDER,0) TD_AGROUP                                                                                                                   ");
      _sb.AppendLine("         , COUNT(PS_VISITS)  TD_AFORO                                                                                                                             ");
      _sb.AppendLine("         , SUM(THEORETICAL_HOLD) TD_THEORETICAL_HOLD                                                                                                              ");
      _sb.AppendLine("         , SUM(PS_VISITS) TD_VISITS                                                                                                                               ");
      _sb.AppendLine("         , SUM(THEORETICAL_HOLD) / SUM(PS_VISITS) TD_ADT                                                                                                          ");
      _sb.AppendLine("    FROM   #ACCOUNT_VISITS                                                                                                                                        ");
      _sb.AppendLine("  GROUP BY ISNULL(AC_HOLDER_GENDER,0)                                                                                                                             ");
      _sb.AppendLine("                                                                                                                                                                  ");
      _sb.AppendLine("  UNION ALL                                                                                                                                                       ");
      _sb.AppendLine("                                                                                                                                                                  ");
      _sb.AppendLine("  --                                                                                                                                                              ");
      _sb.AppendLine("  --  YEARS_OLD                                                                                                                                                   ");
      _sb.AppendLine("  --                                                                                                                                                              ");
      _sb.AppendLine("  SELECT                                                                                                                                                          ");
      _sb.AppendLine("           'YEARS_OLD' AS TD_TABLE                                                                                                                                ");
      // YEARS_OLD, GAME_TYPE and ADT_GROUP come from CASE expressions that always end in an ELSE
      // value, so these groupings never receive null codes.
      _sb.AppendLine("         , YEARS_OLD TD_AGROUP                                                                                                                                    ");
      _sb.AppendLine("         , COUNT(PS_VISITS)  TD_AFORO                                                                                                                             ");
      _sb.AppendLine("         , SUM(THEORETICAL_HOLD) TD_THEORETICAL_HOLD                                                                                                              ");
      _sb.AppendLine("         , SUM(PS_VISITS) TD_VISITS                                                                                                                               ");
      _sb.AppendLine("         , SUM(THEORETICAL_HOLD) / SUM(PS_VISITS) TD_ADT                                                                                                          ");
      _sb.AppendLine("    FROM   #ACCOUNT_VISITS                                                                                                                                        ");
      _sb.AppendLine("  GROUP BY YEARS_OLD                                                                                                                                              ");
      _sb.AppendLine("                                                                                                                                                                  ");
      _sb.AppendLine("  UNION ALL                                                                                                                                                       ");
      _sb.AppendLine("                                                                                                                                                                  ");
      _sb.AppendLine("  --                                                                                                                                                              ");
      _sb.AppendLine("  --  ADT_GROUP                                                                                                                                                   ");
      _sb.AppendLine("  --                                                                                                                                                              ");
      _sb.AppendLine("  SELECT                                                                                                                                                          ");
      _sb.AppendLine("           'ADT_GROUP' AS TD_TABLE                                                                                                                                ");
      _sb.AppendLine("         ,  ADT_GROUP TD_AGROUP                                                                                                                                      ");
      _sb.AppendLine("         , COUNT(PS_VISITS)  TD_AFORO                                                                                                                                ");
      _sb.AppendLine("         , SUM(THEORETICAL_HOLD) TD_THEORETICAL_HOLD                                                                                                                 ");
      _sb.AppendLine("         , SUM(PS_VISITS) TD_VISITS                                                                                                                                  ");
      _sb.AppendLine("         , SUM(THEORETICAL_HOLD) / SUM(PS_VISITS) TD_ADT                                                                                                             ");
      _sb.AppendLine("    FROM   #ACCOUNT_VISITS                                                                                                                                        ");
      _sb.AppendLine("  GROUP BY ADT_GROUP                                                                                                                                              ");
      _sb.AppendLine(") X                                                                                                                                                               ");
      _sb.AppendLine("                                                                                                                                                                  ");
      _sb.AppendLine("                                                                                                                                                                  ");
      _sb.AppendLine("--                                                                                                                                                                ");
      _sb.AppendLine("-- DROP TABLES                                                                                                                                                    ");
      _sb.AppendLine("--                                                                                                                                                                ");
      // The temporary tables are dropped at the end so that the same session can run the batch
      // again without SELECT INTO failing on an existing table. The result set has already been
      // produced by the SELECT above.
      _sb.AppendLine("DROP TABLE #ACCOUNT_DAY                                                                                                                                           ");
      _sb.AppendLine("DROP TABLE #ACCOUNT_VISITS                                                                                                                                        ");
      _sb.AppendLine("DROP TABLE #ACCOUNT_VISITS1                                                                                                                                       ");

     

      return _sb.ToString();
    }

    /// <summary>
    /// Gets the literals from segmentation agroups.
    /// </summary>
    /// <returns></returns>
    public static AgroupNamesFromSegmentation GetLiteralsFromSegmentationAgroups()
    {

      DataTable _level_names;
      DataTable _game_type_names;
      AgroupNamesFromSegmentation _literals_names;

      // Both name queries run in one DB_TRX that is only read from and is disposed without a
      // commit.
      using (DB_TRX _trx = new DB_TRX())
      {
        _level_names = GetLevelNames(_trx.SqlTransaction);
        _game_type_names = GetGameNames(_trx.SqlTransaction);
      }

      _literals_names = new AgroupNamesFromSegmentation();

      /////////////////////
      // HOLDER LEVEL NAMES
      _literals_names.holder_level.Add(0, Resource.String("STR_SEGMENTATION_REPORT_YEARS_OLD_00"));

      // Code 0 is registered first, with the same resource string used for code 0 of gender and
      // age. A level row with key 0 from GENERAL_PARAMS is therefore skipped by the check below,
      // and any repeated level number keeps its first name.
      foreach (DataRow _row in _level_names.Rows)
      {
        if (!_literals_names.holder_level.ContainsKey((Int32)_row[0]))
        {
          // Column 0 is TD_LEVEL, already an int through the CAST in GetLevelNames, and column 1
          // is the configured name. The size of this dictionary sets how many level rows
          // TableFormat lists.
          _literals_names.holder_level.Add((Int32)_row[0], (String)_row[1]);
        }
      }


      /////////////////////
      // GAME TYPE NAMES
      foreach (DataRow _row in _game_type_names.Rows)
      {
        // Unlike levels, game types have no duplicate check, and Dictionary.Add throws
        // ArgumentException on a repeated code. TableFormat lists only codes from 0 to this
        // dictionary's count minus one.
        _literals_names.game_type.Add((Int32)_row[0], (String)_row[1]);
      }


      //////////////////////
      // HOLDER GENDER NAMES
      _literals_names.holder_gender.Add(0, Resource.String("STR_SEGMENTATION_REPORT_YEARS_OLD_00"));
      // Gender codes 0 to 2 line up with the ISNULL(AC_HOLDER_GENDER,0) grouping in the SQL batch.
      // Code 0 also covers holders with no gender and reuses the common code-0 string.
      _literals_names.holder_gender.Add(1, Resource.String("STR_FRM_PLAYER_TRACKING_CB_GENDER_MALE"));
      _literals_names.holder_gender.Add(2, Resource.String("STR_FRM_PLAYER_TRACKING_CB_GENDER_FEMALE"));


      //////////////////
      // HOLDER AGE NAMES
      _literals_names.years_old.Add(0, Resource.String("STR_SEGMENTATION_REPORT_YEARS_OLD_00"));
      // Age codes 0 to 9 line up with the YEARS_OLD CASE in the SQL batch, where 0 means no birth
      // date. All ten must exist for TableFormat to list every band.
      _literals_names.years_old.Add(1, Resource.String("STR_SEGMENTATION_REPORT_YEARS_OLD_01"));
      _literals_names.years_old.Add(2, Resource.String("STR_SEGMENTATION_REPORT_YEARS_OLD_02"));
      _literals_names.years_old.Add(3, Resource.String("STR_SEGMENTATION_REPORT_YEARS_OLD_03"));
      _literals_names.years_old.Add(4, Resource.String("STR_SEGMENTATION_REPORT_YEARS_OLD_04"));
      _literals_names.years_old.Add(5, Resource.String("STR_SEGMENTATION_REPORT_YEARS_OLD_05"));
      _literals_names.years_old.Add(6, Resource.String("STR_SEGMENTATION_REPORT_YEARS_OLD_06"));
      _literals_names.years_old.Add(7, Resource.String("STR_SEGMENTATION_REPORT_YEARS_OLD_07"));
      _literals_names.years_old.Add(8, Resource.String("STR_SEGMENTATION_REPORT_YEARS_OLD_08"));
      _literals_names.years_old.Add(9, Resource.String("STR_SEGMENTATION_REPORT_YEARS_OLD_09"));

      ////////////////
      // ADT GROUP 
      _literals_names.adt_group.Add(0, Resource.String("STR_SEGMENTATION_REPORT_ADT_GROUP_00"));
      // ADT codes 0 to 6 line up with the ADT_GROUP bands in the SQL batch. A band added there
      // needs a name here, or its rows are not listed.
      _literals_names.adt_group.Add(1, Resource.String("STR_SEGMENTATION_REPORT_ADT_GROUP_01"));
      _literals_names.adt_group.Add(2, Resource.String("STR_SEGMENTATION_REPORT_ADT_GROUP_02"));
      _literals_names.adt_group.Add(3, Resource.String("STR_SEGMENTATION_REPORT_ADT_GROUP_03"));
      _literals_names.adt_group.Add(4, Resource.String("STR_SEGMENTATION_REPORT_ADT_GROUP_04"));
      _literals_names.adt_group.Add(5, Resource.String("STR_SEGMENTATION_REPORT_ADT_GROUP_05"));
      _literals_names.adt_group.Add(6, Resource.String("STR_SEGMENTATION_REPORT_ADT_GROUP_06"));

     

      return _literals_names;
    }

    /// <summary>
    /// Five code-to-name maps, one per report section. Keys are the TD_AGROUP codes the SQL emits
    /// and values are the display names GetAgroupName returns. Each map's Count tells TableFormat
    /// how many codes to list for its section.
    /// </summary>
    public class AgroupNamesFromSegmentation
    {
      /// <summary>
      /// Every map is created empty together with the instance, so callers can Add entries straight
      /// away.
      /// </summary>
      public Dictionary<int, String> holder_level = new Dictionary<int, String>();

      public Dictionary<int, String> game_type = new Dictionary<int, String>();
      public Dictionary<int, String> holder_gender = new Dictionary<int, String>();
      public Dictionary<int, String> years_old = new Dictionary<int, String>();
      public Dictionary<int, String> adt_group = new Dictionary<int, String>();

    } //AgroupNamesFromSegmentation

    #endregion
  }

}
