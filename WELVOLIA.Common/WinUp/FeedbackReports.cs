/*
 * Runs a feedback report query that joins MAPP_FEEDBACK to ACCOUNTS, optionally limited by send
 * date, and returns the rows in a DataTable. GetFeedbackReport takes its WHERE clause from
 * GetSqlWhereSendDate and adds date parameters under the same checks, so each placeholder in the
 * SQL has a matching parameter. DateTime.MinValue means no lower bound and DateTime.MaxValue means
 * no upper bound.
 */
namespace WELVOLIA.Common.WinUp
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Text;
    using Bralavia.Database;
    using Bralavia.Logger;
    
    public static class FeedbackReports
    {
        /// <summary>
        /// Column ordinals follow the SELECT order; SEND_DATE, at index 5, has no constant.
        /// </summary>
        public  const int SQL_FEEDBACK_COLUMN_NAME          = 0;
        public  const int SQL_FEEDBACK_COLUMN_EMAIL         = 1;
        public  const int SQL_FEEDBACK_COLUMN_TELEPHONE     = 2;
        public  const int SQL_FEEDBACK_COLUMN_SUBJECT       = 3;
        public  const int SQL_FEEDBACK_COLUMN_MESSAGE       = 4;
        /// <summary>
        /// Result is a new DataTable even on failure; the method returns true after a successful
        /// fill, and false after logging any exception.
        /// </summary>
        public static Boolean GetFeedbackReport(DateTime InitialDate, DateTime FinalDate,out DataTable Result)
        {
            Result = new DataTable();
            StringBuilder _sb;
            _sb = new StringBuilder();
            _sb.AppendLine(" SELECT A.AC_HOLDER_NAME AS NAME, A.AC_HOLDER_EMAIL_01 AS EMAIL, A.AC_HOLDER_PHONE_NUMBER_01 AS TELEPHONE,  MF.SUBJECT, MF.MESSAGE, MF.SEND_DATE");
            _sb.AppendLine(" FROM MAPP_FEEDBACK MF");
            // The LEFT JOIN keeps feedback that has no matching account, with null name, email and
            // telephone.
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
                    }  // using
                }  // using
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            return false; 
        }

        /// <summary>
        /// The lower bound is inclusive and the upper exclusive. With both bounds, the two
        /// conditions are joined by AND. With only a lower bound, the Replace strips its trailing
        /// AND. With only an upper bound, the &lt; condition stands alone. With neither, the clause
        /// becomes 1 = 1.
        /// </summary>
        private static string GetSqlWhereSendDate(DateTime IniDate, DateTime FinDate) 
        {
            StringBuilder sb = new StringBuilder();
            
            if(IniDate != DateTime.MinValue) 
            {
                sb.AppendLine(" MF.SEND_DATE >= @pIniDateRange AND ");
            }

            if (FinDate != DateTime.MaxValue)
            {
               sb.AppendLine(" MF.SEND_DATE < @pFinDateRange ");
            }
            else 
            {
                sb = sb.Replace(" AND ","");

                // With no bounds at all, an always-true condition keeps the WHERE clause valid.
                if (sb.Length == 0)
                {
                    sb.AppendLine(" 1 = 1 ");
                }
            }

            return sb.ToString();
        }

        private static string GetSqlWhereCreated() 
        {
            StringBuilder _sb = new StringBuilder();
            
            _sb.AppendLine(" WHERE ");
            _sb.AppendLine(" MF.ACCOUNT_ID = A.AC_ACCOUNT_ID ");
            _sb.AppendLine("OR MF.ACCOUNT_ID = A.AC_ACCOUNT_ID ");
            return _sb.ToString();
        }
    }
}
