/*
 * Passes log messages and exceptions to Bralavia.Logger.Log by severity, with Info mapped to its
 * Message method. The private Add helpers instead run a named stored procedure and pass the
 * message as its single varchar @message parameter. One helper runs the procedure inside a
 * caller's transaction; the other runs it on a newly opened connection.
 */
using System;
using System.Data;
using System.Data.SqlClient;
namespace SQLBusinessLogic
{
    /// <summary>
    /// Static facade that forwards informational, error and exception messages to Bralavia.Logger.Log;
    /// every public method writes there, never to the database.
    /// </summary>
    public static class SqlLog {
        public static void Exception(Exception exception)
        {
            Bralavia.Logger.Log.Exception(exception);
        }

        public static void Exception(Exception exception, SqlTransaction sqlTransaction )
        {
            Bralavia.Logger.Log.Exception(exception);
        }

        public static void Info(string message)
        {
            Bralavia.Logger.Log.Message(message);
        }

        public static void Info(string message, SqlTransaction sqlTransaction)
        {
            Bralavia.Logger.Log.Message(message);
        }

        public static void Error(string message)
        {
            Bralavia.Logger.Log.Error(message);
        }

        public static void Error(string message, SqlTransaction sqlTransaction)
        {
            Bralavia.Logger.Log.Error(message);
        }

        private static void Add(string message,  string storedname, SqlTransaction sqlTransaction)
        {
            // Any failure, such as a null transaction or a missing procedure, is caught and
            // discarded, so this helper never throws to its caller.
            try
            {
                // The command is given both the connection and the transaction, which SqlCommand
                // requires while that connection has an open transaction.
                using (SqlCommand _sql_cmd = new SqlCommand(storedname, sqlTransaction.Connection, sqlTransaction))
                {
                    _sql_cmd.CommandType = CommandType.StoredProcedure;
                    _sql_cmd.Parameters.Add("@message", SqlDbType.VarChar);

                    // The parameter added on the line before is the last one in the collection, so
                    // Count - 1 indexes it.
                    _sql_cmd.Parameters[_sql_cmd.Parameters.Count - 1].Value = message;

                    _sql_cmd.ExecuteNonQuery();
                }
            }
            catch
            { }


        }

        private static void Add(string message, string storedname)
        {
            try
            {
                // The context connection is the in-process connection of the SQL Server session
                // running this code, so opening it works only when the code runs inside SQL CLR.
                using (SqlConnection _sql_conn = new SqlConnection("context connection=true"))
                {
                    _sql_conn.Open();

                    using (SqlCommand _sql_cmd = new SqlCommand(storedname, _sql_conn))
                    {
                        _sql_cmd.CommandType = CommandType.StoredProcedure;
                        _sql_cmd.Parameters.Add("@message", SqlDbType.VarChar);

                        _sql_cmd.Parameters[_sql_cmd.Parameters.Count - 1].Value = message;

                        _sql_cmd.ExecuteNonQuery();
                    }
                }
            }
            catch
            { }


        }
    }
}
