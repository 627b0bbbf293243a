/*
 * Reads the account notice catalog from the database in two forms: a DataTable of active notices
 * (code and description) filled through the caller's transaction, or a dictionary keyed by notice
 * code that also carries the group name. Both methods catch every exception, log it and return
 * false instead of throwing, so callers must check the Boolean before using the output. Each
 * method assigns a fresh empty container to its output parameter before the try, so on failure the
 * output is empty or only partly filled.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common.Notices
{
  public class AccountNotices
  {
    /// <summary>
    /// One catalog entry copied from one row of the join: the group name, the numeric notice code
    /// (also used as the dictionary key) and the description text.
    /// </summary>
    public struct NOTICES_CATALOG
    {
      public string GroupName;
      public Int32 Code;
      public String Name;
    }

    //------------------------------------------------------------------------------
    // PURPOSE : Return a account notice catalog
    //
    //  PARAMS :
    //      - OUTPUT: 
    //          - NoticeTable
    //      - INPUT
    //          - SQLTrx
    // RETURNS :
    //      - Boolean
    //
    public static Boolean GetAccountNotices_OLD(out DataTable NoticeTable, SqlTransaction SqlTrx)
    {
      NoticeTable = new DataTable();

      try
      {
        StringBuilder _sb;
        _sb = new StringBuilder();

        _sb.AppendLine("SELECT no_notice_code, no_description FROM NOTICES N ");
        // Only notices with no_status 1 are returned, and the table gets the two selected columns
        // in this order.
        _sb.AppendLine("WHERE N.no_status = 1 ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          using (SqlDataAdapter _adapter = new SqlDataAdapter(_cmd))
          {
            // Fill runs on SqlTrx's connection inside that transaction; an empty result still
            // returns true with a table of zero rows.
            _adapter.Fill(NoticeTable);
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

    //------------------------------------------------------------------------------
    // PURPOSE : Return a account notice catalog
    //
    //  PARAMS :
    //      - OUTPUT: 
    //          - NoticeDictionary
    //      - INPUT
    //          - SQLTrx
    // RETURNS :
    //      - Boolean
    //
    public static Boolean GetAccountNotices(out Dictionary<Int32, NOTICES_CATALOG> NoticeDictionary, SqlTransaction SqlTrx)
    {
      NoticeDictionary = new Dictionary<Int32, NOTICES_CATALOG>();

      try
      {
        StringBuilder _sb;
        NOTICES_CATALOG _notice;

        using (DB_TRX _db_trx = new DB_TRX())
        {
          _sb = new StringBuilder();

          _sb.AppendLine(" SELECT NG.ng_name, N.no_notice_code, N.no_description ");
          _sb.AppendLine(" FROM notice_groups NG INNER JOIN notices N  ");
          _sb.AppendLine("  ON N.ng_group_id = NG.ng_group_id  ");
          // Sorting by group name decides which group a code keeps when the code appears under
          // several groups, because later rows with the same code are skipped.
          _sb.AppendLine(" ORDER BY NG.ng_name  ");

          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            using (SqlDataReader _reader = _cmd.ExecuteReader())
            {
              while (_reader.Read())
              {
                // Keeps only the first row per notice code; e.g. code 5 under groups "A" and "B"
                // is stored with GroupName "A". A NULL name or description makes GetString throw,
                // which ends the read and returns false.
                if (!NoticeDictionary.ContainsKey(_reader.GetInt32(1)))
                {
                  _notice.GroupName = _reader.GetString(0);
                  _notice.Code = _reader.GetInt32(1);
                  _notice.Name = _reader.GetString(2);

                  NoticeDictionary.Add(_notice.Code, _notice);
                }
              }
            }
          }
        }

        // True even when the join matched no rows, leaving the dictionary empty.
        return true;
      }
      catch (SqlException _sql_ex)
      {
        // SQL errors are logged as warnings with the server error number and stack trace, while
        // any other exception goes to Log.Exception.
        Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number.ToString() + ". " + _sql_ex.Message.ToString()
                              + " *** Details: \r\n" + _sql_ex.StackTrace + "\r\n");
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // GetAccountNotices

  }
}
