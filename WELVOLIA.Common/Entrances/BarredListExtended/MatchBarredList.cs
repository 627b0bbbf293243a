using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Bralavia.Common.BarredListExtended;
using Bralavia.Common.BarredListExtended.Model;

namespace WELVOLIA.Common.Entrances.BarredListExtended
{
  /// <summary>
  /// Matching a barred list
  /// </summary>
  public class MatchBarredList : IMatchBarredList
  {
    /// <summary>
    /// Find an exact match
    /// </summary>
    /// <param name="barredList">registry to match</param>
    /// <param name="barredType">barred type</param>
    /// <param name="trx">database transaction</param>
    /// <returns>list with the ids of the matches</returns>
    public IList<Int32> IsFoundMatch(BarredList barredList, Int32 barredType, IDbTransaction trx)
    {
      // A record with no birth date cannot be looked up and gives an empty list. Any other
      // failure is logged and rethrown, so callers can tell an error from no match.
      IList<Int32> idList = new List<Int32>();

      if (!barredList.BirthDate.HasValue)
      {
        return idList;
      }

      try
      {
        using (DataTable dtTable = GetBlackList(barredList, barredType, trx))
        {
          // With no candidate rows, the in-memory filter is skipped and the list stays empty.
          if (dtTable.Rows.Count > 0)
          {
            idList = GetMatches(dtTable, barredList);
          }
        }
      }
      catch (Exception ex)
      {
        Bralavia.Logger.Log.Exception(ex);
        throw;
      }
      return idList;
    }

    /// <summary>
    /// The SQL query narrows candidates by name, last name, birth date and type. The filter here
    /// then narrows them further by reference, document and reason.
    /// </summary>
    private IList<Int32> GetMatches(DataTable dt, BarredList barredList)
    {
      IList<Int32> list = new List<Int32>();

      DataRow[] rows = dt.Select();
      String filterExpression = GetFilterExpression(barredList);
      // With no filter fields set, every candidate from the query counts as a match.
      if (!string.IsNullOrEmpty(filterExpression))
      {
        rows = dt.Select(filterExpression);
      }
      foreach (var item in rows)
      {
        list.Add((Int32)item["blkf_id"]);
      }
      return list;
    }

    /// <summary>
    /// Builds a DataTable.Select expression that joins the set fields with AND, for example:
    /// blkf_reference = 'R1' AND bklf_reason_type = 2.
    /// </summary>
    private String GetFilterExpression(BarredList barredList)
    {
      IList<String> list = new List<String>();
      StringBuilder sb = new StringBuilder();
    
      if (!string.IsNullOrEmpty(barredList.BarredReference))
      {
        // Single quotes are doubled so that a value such as O'Neil stays inside its string
        // literal.
        list.Add(string.Format("blkf_reference = '{0}'", barredList.BarredReference.Replace("'", "''")));
      }
      // The document is matched only when both its type and its number are present. One without
      // the other adds no condition.
      if (barredList.DocumentType.HasValue && !string.IsNullOrEmpty(barredList.DocumentNumber))
      {
        list.Add(string.Format("(blkf_document_type = {0} AND blkf_document = '{1}' )", barredList.DocumentType.Value, barredList.DocumentNumber.Replace("'", "''")));
      }
      if (barredList.BarType != WELVOLIA.Common.Entrances.Enums.ENUM_BLACKLIST_REASON.UNKNOWN)
      {
        list.Add(string.Format("bklf_reason_type = {0}", (int)barredList.BarType));
      }
      foreach (var item in list)
      {
        if (string.IsNullOrEmpty(sb.ToString()))
        {
          sb.Append(item);
        }
        else
        {
          sb.Append(string.Format(" AND {0}", item));
        }
      }
      
      return sb.ToString();
    }

    /// <summary>
    /// Get data table with the barred list data
    /// </summary>
    /// <param name="barredList">registry to match</param>
    /// <param name="barredType">barred type</param>
    /// <param name="trx">database transaction</param>
    /// <returns>table with the candidate registries</returns>
    private DataTable GetBlackList(BarredList barredList, Int32 barredType, IDbTransaction trx)
    {
      DataTable dtTable = null;
      using (IDbCommand cmdSelect = CreateSelectCommand(barredList,barredType, trx))
      {
        using (DataSet ds = new DataSet())
        {
          using (SqlDataAdapter sqlDa = new SqlDataAdapter())
          {
            // The cast requires a SqlCommand, which CreateSelectCommand always creates.
            sqlDa.SelectCommand = (SqlCommand)cmdSelect;
            sqlDa.Fill(ds);
            // Returns null when the query produces no table.
            if (ds.Tables.Count > 0)
            {
              dtTable = ds.Tables[0];
            }
          }
        }
      }
      return dtTable;
    }
    /// <summary>
    /// Sql comand to get bared list
    /// </summary>
    /// <param name="barredList">registry to match</param>
    /// <param name="barredType">barred type</param>
    /// <param name="trx">database transaction</param>
    /// <returns>select command</returns>
    private IDbCommand CreateSelectCommand(BarredList barredList, Int32 barredType, IDbTransaction trx)
    {
      string strQuery = @"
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

      IDbCommand cmd = new SqlCommand();
      cmd.CommandText = strQuery;
      cmd.CommandType = CommandType.Text;

      // The command runs on the transaction's own connection and inside that transaction.
      cmd.Connection = trx.Connection;
      cmd.Transaction = trx;

      /// First Name
      IDbDataParameter parameter = cmd.CreateParameter();
      parameter.DbType = DbType.String;
      parameter.ParameterName = "@pName";
      parameter.Value = barredList.FirstName;
      cmd.Parameters.Add(parameter);

      /// Last Name
      parameter = cmd.CreateParameter();
      parameter.DbType = DbType.String;
      parameter.ParameterName = "@pLastName";
      parameter.Value = barredList.LastName;
      cmd.Parameters.Add(parameter);
      /// Birth Date year
      parameter = cmd.CreateParameter();
      parameter.DbType = DbType.Int32;
      parameter.ParameterName = "@pYear";
      // BirthDate has a value here: IsFoundMatch returns no matches before the lookup when it is
      // null.
      parameter.Value = barredList.BirthDate.Value.Year;
      cmd.Parameters.Add(parameter);
      /// Birth Date month
      parameter = cmd.CreateParameter();
      parameter.DbType = DbType.Int32;
      parameter.ParameterName = "@pMonth";
      parameter.Value = barredList.BirthDate.Value.Month;
      cmd.Parameters.Add(parameter);
      /// Birth Date day
      parameter = cmd.CreateParameter();
      parameter.DbType = DbType.Int32;
      parameter.ParameterName = "@pDay";
      parameter.Value = barredList.BirthDate.Value.Day;
      cmd.Parameters.Add(parameter);
      /// Barred type
      parameter = cmd.CreateParameter();
      parameter.DbType = DbType.Int32;
      parameter.ParameterName = "@pBarredType";
      parameter.Value = barredType;
      cmd.Parameters.Add(parameter);

      return cmd;
    }
  }
}
