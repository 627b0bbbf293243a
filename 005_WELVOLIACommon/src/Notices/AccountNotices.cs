/*
 * Loads the notice catalogue from the database in two shapes: a DataTable of active notices, or a
 * dictionary keyed by notice code that also carries each notice's group name. Both methods catch
 * their own exceptions, log them and report failure by returning false, so callers must check the
 * result rather than wait for a throw.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using System.Collections.Generic;

namespace WELVOLIA.Common.Notices
{
    public class AccountNotices
    {
        /// <summary>
        /// One catalogue entry built from a row of the joined notice and group tables; Code is also
        /// the key the entry is stored under in the dictionary.
        /// </summary>
        public struct NOTICES_CATALOG
        {
            public string GroupName;
            public Int32 Code;
            public String Name;
        }

        /// <summary>
        /// Fills NoticeTable with the code and description of notices whose status is 1, on the
        /// caller's transaction. The out table is created before the try, so on failure the caller
        /// still gets an empty, non-null table along with false.
        /// </summary>
        public static Boolean GetAccountNotices_OLD(out DataTable NoticeTable, SqlTransaction SqlTrx)
        {
            NoticeTable = new DataTable();

            try
            {
                StringBuilder _str_sql;

                _str_sql = new StringBuilder();
                _str_sql.AppendLine("SELECT no_notice_code, no_description FROM NOTICES N ");
                _str_sql.AppendLine("WHERE N.no_status = 1 ");

                using (SqlCommand _sql_cmd = new SqlCommand(_str_sql.ToString(), SqlTrx.Connection, SqlTrx))
                {
                    using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_cmd))
                    {
                        _sql_da.Fill(NoticeTable);

                        return true;
                    }
                }
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            return false;
        } // GetAccountNotices_OLD

        /// <summary>
        /// Rows arrive ordered by group name, and a code already in the dictionary is skipped, so a
        /// notice listed under several groups keeps the alphabetically first group: code 7 under
        /// groups B and A is stored with A. The dictionary is created up front, so it is empty
        /// rather than null when false is returned.
        /// </summary>
        public static Boolean GetAccountNotices(out Dictionary<Int32, AccountNotices.NOTICES_CATALOG> NoticeDictionary, SqlTransaction SqlTrx)
        {
            StringBuilder _str_sql;

            NoticeDictionary = new Dictionary<int, AccountNotices.NOTICES_CATALOG>();

            try
            {
                _str_sql = new StringBuilder();
                NOTICES_CATALOG _notice;

                // The query runs on the transaction of a DB_TRX opened here and released when this
                // block ends.
                using (DB_TRX _trx = new DB_TRX())
                {
                    _str_sql.AppendLine(" SELECT NG.ng_name, N.no_notice_code, N.no_description ");
                    _str_sql.AppendLine(" FROM notice_groups NG INNER JOIN notices N  ");
                    _str_sql.AppendLine("  ON N.ng_group_id = NG.ng_group_id  ");
                    _str_sql.AppendLine(" ORDER BY NG.ng_name  ");

                    using (SqlCommand _sql_command = new SqlCommand(_str_sql.ToString(),
                                                                    _trx.SqlTransaction.Connection,
                                                                    _trx.SqlTransaction))
                    {
                        using (SqlDataReader _reader = _sql_command.ExecuteReader())
                        {
                            while (_reader.Read())
                            {
                                if (!NoticeDictionary.ContainsKey(_reader.GetInt32(1)))
                                {
                                    _notice.GroupName = _reader.GetString(0);
                                    _notice.Code = _reader.GetInt32(1);
                                    _notice.Name = _reader.GetString(2);

                                    // _notice is a struct, so Add stores a copy, and overwriting
                                    // its fields for the next row leaves earlier entries
                                    // unchanged.
                                    NoticeDictionary.Add(_notice.Code, _notice);
                                }
                            }
                        }
                    }
                }

                return true;
            }
            catch (SqlException _sql_ex)
            {
                // SQL errors are logged as a warning with the server error number, message and
                // stack trace instead of going through Log.Exception.
                Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number.ToString()
                          + ". " + _sql_ex.Message.ToString()
                          + " *** Details: \r\n" + _sql_ex.StackTrace + "\r\n");

                return false;
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            return false;
        } // GetAccountNotices
    }
}
