/*
 * Builds a feedback report table over an optional send-date range. Each row holds the sender's
 * account name, email and phone, plus the subject, message and send date. DateTime.MinValue and
 * DateTime.MaxValue mean an open bound. GetSqlWhereSendDate and the parameter code test the same
 * sentinels, so every placeholder in the WHERE text gets a parameter.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;

namespace WELVOLIA.Common.WinUp
{
  public static class FeedbackReports
  {
    /// <summary>
    /// These positions match the SELECT list order; SEND_DATE, at position 5, has no constant.
    /// </summary>
    public const Int32 SQL_FEEDBACK_COLUMN_NAME = 0;
    public const Int32 SQL_FEEDBACK_COLUMN_EMAIL = 1;
    public const Int32 SQL_FEEDBACK_COLUMN_TELEPHONE = 2;
    public const Int32 SQL_FEEDBACK_COLUMN_SUBJECT = 3;
    public const Int32 SQL_FEEDBACK_COLUMN_MESSAGE = 4;

    public static Boolean GetFeedbackReport(DateTime InitialDate, DateTime FinalDate,
                                                                   out DataTable Result)
    {
      Result = new DataTable();

      StringBuilder _sb = new StringBuilder();

      _sb.AppendLine(" SELECT A.AC_HOLDER_NAME AS NAME, A.AC_HOLDER_EMAIL_01 AS EMAIL, A.AC_HOLDER_PHONE_NUMBER_01 AS TELEPHONE,  MF.SUBJECT, MF.MESSAGE, MF.SEND_DATE");
      _sb.AppendLine(" FROM MAPP_FEEDBACK MF");
      // The LEFT JOIN keeps feedback whose account is missing, with a null name, email and phone.
      _sb.AppendLine(" LEFT JOIN ACCOUNTS A ON MF.ACCOUNT_ID = A.AC_ACCOUNT_ID");
      _sb.AppendLine(" WHERE " + GetSqlWhereSendDate(InitialDate, FinalDate) + " ");

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            if (InitialDate != DateTime.MinValue)
            {
              _cmd.Parameters.Add("@pIniDateRange", SqlDbType.DateTime).Value = InitialDate;
            }

            if (FinalDate != DateTime.MaxValue)
            {
              _cmd.Parameters.Add("@pFinDateRange", SqlDbType.DateTime).Value = FinalDate;
            }

            using (SqlDataAdapter _sql_adapter = new SqlDataAdapter(_cmd))
            {
              _sql_adapter.Fill(Result);
              return true;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    private static String GetSqlWhereSendDate(DateTime IniDate, DateTime FinDate)
    {
      StringBuilder _builder = new StringBuilder();

      if (IniDate != DateTime.MinValue)
      {
        // The lower bound is inclusive.
        _builder.AppendLine(" MF.SEND_DATE >= @pIniDateRange AND ");
      }

      if (FinDate != DateTime.MaxValue)
      {
        // The upper bound is exclusive, so passing midnight of the next day covers the whole final
        // day.
        _builder.AppendLine(" MF.SEND_DATE < @pFinDateRange ");
      }
      else
      {
        _builder = _builder.Replace(" AND ", "");

        if (_builder.Length == 0)
        {
          _builder.AppendLine(" 1 = 1 ");
        }
      }

      return _builder.ToString();
    }

    private static String GetSqlWhereCreated()
    {
      StringBuilder _builder = new StringBuilder();

      _builder.AppendLine(" WHERE ");
      _builder.AppendLine(" MF.ACCOUNT_ID = A.AC_ACCOUNT_ID ");
      _builder.AppendLine("OR MF.ACCOUNT_ID = A.AC_ACCOUNT_ID ");

      return _builder.ToString();
    }


  }
}
