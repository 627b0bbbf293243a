/*
 * Converts a SqlCommand into a DataSet named "Query" and back, so a command can travel as plain
 * data and be rebuilt later. Only the command text, the timeout and each parameter's name, type
 * and value are carried. The "Command" table always holds one row; the "Parameter" table exists
 * only when the command had parameters.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  public class RemoteSqlCmd
  {
    public static DataSet SqlCommandToDataSet(SqlCommand SqlCmd)
    {
      DataSet _sql_cmd_ds;
      DataTable _table;
      DataRow _row;

      _sql_cmd_ds = new DataSet("Query");

      _table = new DataTable("Command");
      _table.Columns.Add("CommandText", Type.GetType("System.String"));
      _table.Columns.Add("CommandTimeout", Type.GetType ("System.Int32"));

      // Command
      _row = _table.NewRow();
      // A null command still yields one row, with empty text and a timeout of 0.
      _row["CommandText"] = SqlCmd == null ? "" : SqlCmd.CommandText;
      _row["CommandTimeout"] = SqlCmd == null ? 0 : SqlCmd.CommandTimeout;
      _table.Rows.Add(_row);
      _sql_cmd_ds.Tables.Add(_table);

      // Parameters
      if (SqlCmd != null
        && SqlCmd.Parameters.Count > 0)
      {
        _table = new DataTable("Parameter");
        _table.Columns.Add("Name", Type.GetType("System.String"));
        _table.Columns.Add("SqlDbType", Type.GetType("System.String"));
        _table.Columns.Add("Value", Type.GetType("System.Object"));
        foreach (SqlParameter _sql_param in SqlCmd.Parameters)
        {
          _row = _table.NewRow();
          _row["Name"] = _sql_param.ParameterName;
          // The type is stored as the enum name, such as "BigInt", so DataSetToSqlCommand can turn
          // it back into a SqlDbType with Enum.Parse.
          _row["SqlDbType"] = _sql_param.SqlDbType.ToString();
          _row["Value"] = _sql_param.Value;
          _table.Rows.Add(_row);
        }

        _sql_cmd_ds.Tables.Add(_table);
      }

      return _sql_cmd_ds;
    } // SqlCommandToDataSet

    public static SqlCommand DataSetToSqlCommand(DataSet QueryDataSet)
    {
      SqlCommand _sql_cmd;
      DataTable _table;
      SqlDbType _sql_type;

      _sql_cmd = new SqlCommand();
      // Expects the layout that SqlCommandToDataSet writes; a DataSet without a "Command" table
      // leaves _table null, and the next line throws.
      _table = QueryDataSet.Tables["Command"];
      if (_table.Rows.Count > 0)
      {
        _sql_cmd.CommandText = (String)_table.Rows[0]["CommandText"];
        Int32 _timeout = (Int32)_table.Rows[0]["CommandTimeout"];
        // A timeout of 0 is read as unset, so the rebuilt command keeps its default timeout rather
        // than waiting without limit.
        if (_timeout != 0)
        {
          _sql_cmd.CommandTimeout = _timeout;
        }
      }

      if (QueryDataSet.Tables.Contains("Parameter"))
      {
        _table = QueryDataSet.Tables["Parameter"];
        foreach (DataRow _row in _table.Rows)
        {
          _sql_type = (SqlDbType)Enum.Parse(typeof(SqlDbType), (String)_row["SqlDbType"]);
          _sql_cmd.Parameters.Add((String)_row["Name"], _sql_type).Value = _row["Value"];
        }
      }

      return _sql_cmd;
    }
  }
}
