using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common.Utilities;

namespace WELVOLIA.Common.Entrances.BarredListExtended
{
  /// <summary>
  /// Represent the matching of BarredList in DB
  /// </summary>
  public class MatchBarredList : IMatchBarredList
  {
    /// <summary>
    /// Return a list of ids of blacklist imported that match with BarredList.
    /// </summary>
    /// <param name="barredList"></param>
    /// <param name="barredType"></param>
    /// <param name="trx"></param>
    /// <returns></returns>
    public IList<Int32> IsFoundMatch(BarredList barredList, int barredType, IDbTransaction trx)
    {
      IList<Int32> ids = new List<Int32>();
      try
      {
        // Name, first last name, birth date and list type narrow the rows in SQL first; the
        // remaining criteria are applied in memory afterwards.
        using (DataTable dt = GetBlackList(barredList, barredType, trx))
        {
          if (dt.Rows.Count > 0)
            ids = GetMatches(dt, barredList);
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
        throw;
      }

      // Any failure while querying or filtering is logged and rethrown, so callers can tell an
      // error from no match.
      return ids;
    }

    #region PRIVATE

    /// <summary>
    /// Return a list of ids, that match with the criteria of the barredlist.
    /// </summary>
    /// <param name="dt"></param>
    /// <param name="barredList"></param>
    /// <returns></returns>
    private IList<Int32> GetMatches(DataTable dt, BarredList barredList)
    {
      IList<Int32> ids = new List<Int32>();

      // With no optional criteria, every row returned by the SQL query counts as a match.
      DataRow[] rows = dt.Select();

      string expression = GetFilterExpression(barredList);

      if (!String.IsNullOrEmpty(expression))
        rows = dt.Select(expression);

      foreach (DataRow dr in rows)
        ids.Add((int)dr["blkf_id"]);

      return ids;
    }

    /// <summary>
    /// Create expresion for filter the blacklist body.
    /// </summary>
    /// <param name="barredList"></param>
    /// <returns></returns>
    private String GetFilterExpression(BarredList barredList)
    {
      IList<String> filters = new List<String>();
      StringBuilder result = new StringBuilder();

      // Single quotes are doubled so the value stays a literal inside the DataTable filter
      // expression, for example O'Neil becomes O''Neil.
      if (!String.IsNullOrEmpty(barredList.BarredReference))
        filters.Add(String.Format("blkf_reference = '{0}'", barredList.BarredReference.Replace("'", "''")));

      // The document only counts as a criterion when both its type and its number are present;
      // either one alone is ignored.
      if (barredList.DocumentType != null &&
          !String.IsNullOrEmpty(barredList.DocumentNumber))
        filters.Add(String.Format("(blkf_document_type = {0} AND blkf_document = '{1}' )",
                                   barredList.DocumentType.Value,
                                   barredList.DocumentNumber.Replace("'", "''")));

      // An UNKNOWN reason adds no condition, so rows with any reason type can match.
      if (barredList.BarType != Common.Entrances.Enums.ENUM_BLACKLIST_REASON.UNKNOWN)
        filters.Add(String.Format("bklf_reason_type = {0}", (Int32)barredList.BarType));

      // Conditions are joined with AND, so a row must satisfy every criterion the barred entry
      // provides.
      foreach (String condition in filters)
        if (String.IsNullOrEmpty(result.ToString()))
          result.Append(condition);
        else
          result.Append(String.Format(" AND {0}", condition));

      return result.ToString();
    }

    /// <summary>
    /// Get the body blacklist that match with the primary key
    /// </summary>
    /// <param name="barredList"></param>
    /// <param name="barredType"></param>
    /// <param name="trx"></param>
    /// <returns></returns>
    private DataTable GetBlackList(BarredList barredList, int barredType, IDbTransaction trx)
    {
      DataTable result = null;
      using (IDbCommand command = this.CreateSelectCommand(barredList, barredType, trx))
      {
        using (DataSet ds = new DataSet())
        {
          SqlDataAdapter adapter = new SqlDataAdapter();
          adapter.SelectCommand = (SqlCommand)command;
          adapter.Fill(ds);
          // Returns null when the query yields no table, and the caller then reads Rows on that
          // null.
          if (ds.Tables.Count > 0)
            result = ds.Tables[0];
        }
      }

      return result;
    }

    /// <summary>
    /// Create command select for get the body of blacklist.
    /// </summary>
    /// <param name="barredList"></param>
    /// <param name="barredType"></param>
    /// <param name="trx"></param>
    /// <returns></returns>
    private IDbCommand CreateSelectCommand(BarredList barredList, Int32 barredType, IDbTransaction trx)
    {
      string sql = @"
              SELECT 
                blkf_id
               ,blkf_reference
               ,blkf_document_type
               ,blkf_document
               ,bklf_reason_type
              FROM blacklist_file_imported
              WHERE blkf_name = @pName
                AND blkf_lastname_1 = @pLastName
                AND YEAR(blkf_birth_date) = @pYear
                AND MONTH(blkf_birth_date) = @pMonth
                AND DAY(blkf_birth_date)  = @pDay
                AND blkf_id_type = @pBarredType
      ";

      SqlCommand command = new SqlCommand();
      command.CommandText = sql;
      command.CommandType = CommandType.Text;
      // The command runs on the caller's connection and transaction, so it sees rows that
      // transaction has not yet committed.
      command.Connection = (SqlConnection)trx.Connection;
      command.Transaction = (SqlTransaction)trx;

      // Parameteres
      IDbDataParameter param = command.CreateParameter();
      param.DbType = DbType.String;
      param.ParameterName = "@pName";
      param.Value = barredList.FirstName;
      command.Parameters.Add(param);

      param = command.CreateParameter();
      param.DbType = DbType.String;
      param.ParameterName = "@pLastName";
      param.Value = barredList.LastName;
      command.Parameters.Add(param);

      param = command.CreateParameter();
      param.DbType = DbType.Int32;
      param.ParameterName = "@pYear";
      // BirthDate must have a value here; reading Value on null throws, and the caller logs and
      // rethrows that failure.
      param.Value = barredList.BirthDate.Value.Year;
      command.Parameters.Add(param);

      param = command.CreateParameter();
      param.DbType = DbType.Int32;
      param.ParameterName = "@pMonth";
      param.Value = barredList.BirthDate.Value.Month;
      command.Parameters.Add(param);

      param = command.CreateParameter();
      param.DbType = DbType.Int32;
      param.ParameterName = "@pDay";
      param.Value = barredList.BirthDate.Value.Day;
      command.Parameters.Add(param);

      param = command.CreateParameter();
      param.DbType = DbType.Int32;
      param.ParameterName = "@pBarredType";
      param.Value = barredType;
      command.Parameters.Add(param);

      return command;
    } 

    #endregion
  }
}
