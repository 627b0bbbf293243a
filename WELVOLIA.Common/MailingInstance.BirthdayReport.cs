/*
 * Lists accounts whose holders have a birthday in an upcoming window and returns the list as XML.
 * Execute opens its own connection instead of using the caller's transaction, runs LoadData, and
 * succeeds only when the first table has rows. LoadData builds the query from localized column
 * aliases and from one of two date filters, chosen by the Reports.Birthday general parameter.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.Common.ExtentionMethods;
using Bralavia.Logger;
using Bralavia.Constants.Legacy;

namespace WELVOLIA.Common
{
  internal partial class MailingInstance
  {
    public class BirthdayReport : MailingInstance
    {
      internal BirthdayReport(Int64 MailingInstanceId, String Name, DateTime DateSched, MAILING_PROGRAMMING_TYPE Type, String Subject)
      {
        m_mailing_instance_id = MailingInstanceId;
        // The name always comes from the localized resource, not from the stored instance name;
        // the window starts today and has no end.
        m_name = Resource.String("STR_MAILING_BIRTHDAY_REPORT");
        m_scheduled = DateSched;
        m_type = Type;
        m_subject = Subject;
        m_body = "";
        m_date_from = Bralavia.Database.WGDB.Now.Date;
        m_date_to = DateTime.MaxValue;
        m_site_id = "";
        m_site_name = "";
      } //BirthdayReport

      public override Boolean Execute(SqlTransaction SqlTrx)
      {
        SqlConnection _sql_conn = null;
        try
        {
          _sql_conn = Bralavia.Database.WGDB.Connection();
          if (_sql_conn == null)
          {
            return false;
          }

          // A connection that did not come back open is closed (unless it is broken) and disposed,
          // and the run fails.
          if (_sql_conn.State != ConnectionState.Open)
          {
            if (_sql_conn.State != ConnectionState.Broken)
            {
              _sql_conn.Close();
            }
            _sql_conn.Dispose();
            _sql_conn = null;
            return false;
          }

          DataSet _dataSet = LoadData(_sql_conn);
          // An empty birthday list counts as a failure, so no mail body is produced. When LoadData
          // caught an exception it returns a dataset with no tables; Tables[0] then throws, and
          // the catch below turns that into false.
          if (_dataSet == null || _dataSet.Tables[0] == null || _dataSet.Tables[0].Rows.Count == 0)
          {
            return false;
          }

          m_body = Misc.DataSetToXml(_dataSet, XmlWriteMode.IgnoreSchema);

          return true;
        }
        catch (Exception ex)
        {
          Log.Exception(ex);
          return false;
        }
        finally
        {
          // The connection is closed in finally on every path; any error from Close is swallowed.
          if (_sql_conn != null)
          {
            try
            {
              _sql_conn.Close();
            }
            catch
            { ;}
            _sql_conn = null;
          }
        }
      }

      /// <summary>
      /// Builds the birthday query and fills a table named Birthdays. If an exception occurs it
      /// logs it and returns an empty dataset with no tables; otherwise the dataset holds exactly
      /// this one table.
      /// </summary>
      public static DataSet LoadData(SqlConnection SqlConn)
      {
        StringBuilder _sb;
        DataTable _data_table = new DataTable("Birthdays");
        DataSet _data_set = new DataSet();

        try
        {

          _sb = new StringBuilder();
          // AppendFormat adds no separator between fragments, so each fragment starts with spaces
          // to keep the SQL valid; resource strings become bracketed column aliases.
          _sb.AppendFormat("    SELECT   AC.AC_ACCOUNT_ID AS [{0}]", Resource.String("STR_ACCOUNT_PERSONAL_DATA_ACCOUNT_NUMBER"));
          _sb.AppendFormat("           , AC.AC_HOLDER_NAME AS [{0}]", Resource.String("STR_ACCOUNT_PERSONAL_DATA_PLAYER_NAME"));
          _sb.AppendFormat("           , CONVERT(varchar, AC.AC_HOLDER_BIRTH_DATE, 103) AS [{0}]", Resource.String("STR_MAILING_BIRTHDAY_DATE")); 
          // Hours since birth are divided by 8766 (24 × 365.25) with integer division, which gives
          // the holder's age in whole years.
          _sb.AppendFormat("           , DATEDIFF(hour, AC.AC_HOLDER_BIRTH_DATE,GETDATE())/8766 AS [{0}]", Resource.String("STR_ACCOUNT_PERSONAL_DATA_AGE"));
          _sb.AppendFormat("           , GP.GP_KEY_VALUE AS [{0}]", Resource.String("STR_ACCOUNT_PERSONAL_DATA_LEVEL")); 
          _sb.AppendFormat("           , CASE WHEN AC.ac_blocked = 1 THEN @pYesValue ELSE @pNoValue "); 
          _sb.AppendFormat("             END AS [{0}]", Resource.String("STR_ACCOUNT_PERSONAL_DATA_BLOCKED")); 
          _sb.AppendFormat("      FROM   ACCOUNTS AC");
          // The level name is looked up by subject key, e.g. holder level 3 gives 'Level03.Name'
          // in group PlayerTracking; the left join keeps accounts without a match, with a null
          // level.
          _sb.AppendFormat(" LEFT JOIN   GENERAL_PARAMS GP ON(GP.GP_GROUP_KEY = 'PlayerTracking' AND 'Level' + RIGHT('00' + CAST(AC.AC_HOLDER_LEVEL AS nvarchar(2)), 2) + '.Name' = GP.GP_SUBJECT_KEY)");

          if (GeneralParam.GetBoolean("Reports", "Birthday", true))
          {
            // Matches holders whose age in whole 365.25-day years differs by exactly one between
            // yesterday and seven days ahead, so a birthday falls within that eight-day span.
            _sb.AppendLine(" WHERE 1 = \n" +
                                      "(FLOOR(DATEDIFF(dd, ac_holder_birth_date, GETDATE() + 7) / 365.25))\n" +
                                       "-\n" +
                                      "(FLOOR(DATEDIFF(dd, ac_holder_birth_date, GETDATE() - 1) / 365.25))");
          }
          else
          {
            // Otherwise the filter uses the current week: DATEADD(WEEK, days since the anchor / 7,
            // anchor) gives the week start, and the birth month and day are compared with that
            // day.
            int FirstDayOfWeekSQL = GetFirstDayOfWeekSQL();
            _sb.AppendLine(" WHERE ");
            _sb.AppendLine(" (MONTH(ac_holder_birth_date) = MONTH(DATEADD(WEEK, DATEDIFF(DAY, '" + FirstDayOfWeekSQL.ToString() + "-01-01', CURRENT_TIMESTAMP) / 7, '" + FirstDayOfWeekSQL.ToString() + "-01-01')) AND DAY(ac_holder_birth_date) = DAY(DATEADD(WEEK, DATEDIFF(DAY, '" + FirstDayOfWeekSQL.ToString() + "-01-01', CURRENT_TIMESTAMP) / 7, '" + FirstDayOfWeekSQL.ToString() + "-01-01'))) ");
            _sb.AppendLine(" OR ");
            // Adds offsets 1 to 6, joined by OR, so together with the clause above seven
            // consecutive days are tested.
            for (int _i = 1; _i <= 6; _i++)
            {
              _sb.AppendLine(" (MONTH(ac_holder_birth_date) = MONTH(DATEADD(dd, " + _i.ToString() + ", DATEADD(WEEK, DATEDIFF(DAY, '" + FirstDayOfWeekSQL.ToString() + "-01-01', CURRENT_TIMESTAMP) / 7, '" + FirstDayOfWeekSQL.ToString() + "-01-01'))) AND DAY(ac_holder_birth_date) = DAY(DATEADD(dd, " + _i.ToString() + ", DATEADD(WEEK, DATEDIFF(DAY, '" + FirstDayOfWeekSQL.ToString() + "-01-01', CURRENT_TIMESTAMP) / 7, '" + FirstDayOfWeekSQL.ToString() + "-01-01')))) ");
              if (_i < 6)
              {
                _sb.AppendLine(" OR ");
              }
            }
          }

          // Only the yes and no labels are passed as parameters; the anchor year and the day
          // offsets are numbers formatted into the query text.
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlConn))
            {
            _sql_cmd.Parameters.AddWithValue("@pYesValue", Resource.String("STR_FORMAT_GENERAL_BUTTONS_YES"));
            _sql_cmd.Parameters.AddWithValue("@pNoValue", Resource.String("STR_FORMAT_GENERAL_BUTTONS_NO"));

            using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_cmd))
            {
              _sql_da.Fill(_data_table);
            }
          } 
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);

          return _data_set;
        }

        _data_set = new DataSet();
        _data_set.Tables.Add(_data_table);

        return _data_set;
      }

      /// <summary>
      /// Returns the year used for the anchor date '&lt;year&gt;-01-01' in the weekly filter: 1900
      /// when the first day of the week for the configured GUI language is Monday, otherwise 1905.
      /// </summary>
      private static int GetFirstDayOfWeekSQL()
      {
        int FirstDayOfWeekSQL = 1905;
        if (DateTime.Now.FirstDayOfWeek(GeneralParam.GetString("BralaviaGUI", "Language")).DayOfWeek == DayOfWeek.Monday)
        {
          FirstDayOfWeekSQL = 1900;
        }
        return FirstDayOfWeekSQL;
      }

    } //BirthdayReport
  } // MailingInstance
} // WELVOLIA.Common
