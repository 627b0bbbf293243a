/*
 * Writes imported barred-list rows to blacklist_file_imported through a transaction the caller
 * supplies. Insert and Update build parameterized SQL from the item's field list and always add
 * origin and barred-type columns. Delete removes a row by blkf_id. Each public write catches and
 * logs its own exceptions and returns false, so the caller gets a flag instead of an exception.
 * BlockUnlockAccount hands the item to BarredListBlock.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.Common.Utilities;
using WELVOLIA.Entrances.BlackList.Model;

namespace WELVOLIA.Common.Entrances.BarredListExtended
{
  public class BarredListRepository : IBarredListRepository
  {
    #region Public Methods

    /// <summary>
    /// Insert a new row in table
    /// </summary>
    /// <param name="barredList">Info to insert in table</param>
    /// <returns>True if row was inserted</returns>
    public Boolean Insert(Int32 barredType, BarredList barredList, IDbTransaction trx)
    {
      Boolean _success = false;

      try
      {
        // The using disposes only the command. The connection and transaction stay with the
        // caller.
        using (IDbCommand _cmd = CreateInsertCommand(barredType, barredList, trx))
        {
          _cmd.ExecuteNonQuery();
          // True means only that the statement ran without an exception. Affected rows are not
          // checked, so updating or deleting an ID that matches no row still returns true.
          _success = true;
        }
      }
      catch (Exception _ex)
      {
        _success = false;
        Log.Exception(_ex);
      }

      return _success;
    }

    /// <summary>
    /// Updates existing data in table
    /// </summary>
    /// <param name="id">ID to search in table</param>
    /// <param name="barredList">Info to update</param>
    /// <returns>True if operation is Ok</returns>
    public Boolean Update(Int32 id, Int32 barredType, BarredList barredList, IDbTransaction trx)
    {
      Boolean _success = false;

      try
      {
        using (IDbCommand _cmd = CreateUpdateCommand(id, barredType, barredList, trx))
        {
          _cmd.ExecuteNonQuery();
          _success = true;
        }
      }
      catch (Exception _ex)
      {
        _success = false;
        Log.Exception(_ex);
      }

      return _success;
    }

    /// <summary>
    /// Delete a row in table
    /// </summary>
    /// <param name="id">ID to search in table</param>
    /// <returns>True if operation is Ok</returns>
    public Boolean Delete(Int32 id, IDbTransaction trx)
    {
      Boolean _success = false;

      try
      {
        using (IDbCommand _cmd = CreateDeleteCommand(id, trx))
        {
          _cmd.ExecuteNonQuery();
          _success = true;
        }
      }
      catch (Exception _ex)
      {
        _success = false;
        Log.Exception(_ex);
      }

      return _success;
    }


    /// <summary>
    /// Block User, If User Exists and is not Blocked.
    /// </summary>
    /// <returns>True if operation is Ok</returns>
    public Boolean BlockUnlockAccount(BarredList barred, Boolean isBlocked, IDbTransaction trx)
    {
      Boolean _result;

      BarredListBlock _blockCLientController = new BarredListBlock(barred);
      
      // The flag is passed on unchanged. The service passes true after add or update and false
      // after delete.
      _result = _blockCLientController.Process(isBlocked, trx);

      return _result;
    }

    private IDbCommand CreateInsertCommand(Int32 barredType, BarredList barredList, IDbTransaction trx)
    {
      StringBuilder _sb;
      StringBuilder _sbValues;
      String _command = null;

      _sb = new StringBuilder();
      _sbValues = new StringBuilder();

      // The order of this list sets the order of columns and parameters in the statement.
      IList<DataBaseFieldResource> _fields = barredList.GetFields();

      IDbCommand _cmd = new SqlCommand();

      IDbDataParameter _daparam;

      foreach (DataBaseFieldResource _field in _fields)
      {
        // Fields with no column name or a null value are left out. An insert then leaves that
        // column to the table default, and an update keeps its stored value.
        if (String.IsNullOrEmpty(_field.ColumnName) || _field.ObjectValue == null)
        {
          continue;
        }

        _daparam = _cmd.CreateParameter();
        // Parameter names come from PropertyName and columns from ColumnName. For example, a field
        // whose PropertyName is Name produces @pName.
        _daparam.ParameterName = String.Format("@p{0}", _field.PropertyName);
        _daparam.Value = (_field.ObjectValue == null) ? DBNull.Value : _field.ObjectValue;
        _cmd.Parameters.Add(_daparam);

        // The first included field gets no leading comma and later ones do. The line breaks from
        // AppendLine are only whitespace in the SQL.
        if (String.IsNullOrEmpty(_sb.ToString()))
        {
          _sb.AppendLine(_field.ColumnName);
          _sbValues.AppendLine(String.Format("@p{0}", _field.PropertyName));
        }
        else
        {
          _sb.AppendLine(String.Format(",{0}", _field.ColumnName));
          _sbValues.AppendLine(String.Format(",@p{0}", _field.PropertyName));
        }
      }

      // These added lines begin with a comma, so the statement is valid only when at least one
      // field was added above.
      _sb.AppendLine(",bklf_origin");
      _sbValues.AppendLine(",@pOrigin");
      _daparam = _cmd.CreateParameter();
      _daparam.ParameterName = "@pOrigin";
      _daparam.Value = (Int32)BlackListSource.MEX01;
      _cmd.Parameters.Add(_daparam);

      _sb.AppendLine(",blkf_id_type ");
      _sbValues.AppendLine(",@pBarredType ");
      _daparam = _cmd.CreateParameter();
      _daparam.ParameterName = "@pBarredType";
      _daparam.Value = barredType;
      _cmd.Parameters.Add(_daparam);

      // Gives INSERT INTO blacklist_file_imported(col, ..., bklf_origin, blkf_id_type)
      // VALUES(@p..., ..., @pOrigin, @pBarredType).
      _command = String.Format("INSERT INTO blacklist_file_imported({0}) VALUES({1})", _sb.ToString(), _sbValues.ToString());

      _cmd.CommandText = _command;
      _cmd.CommandType = CommandType.Text;
      // Joining the caller's connection and transaction lets the service's rollback undo this
      // write.
      _cmd.Connection = trx.Connection;
      _cmd.Transaction = trx;

      return _cmd;
    }

    private IDbCommand CreateUpdateCommand(Int32 id, Int32 barredType, BarredList barredList, IDbTransaction trx)
    {
      String _command = null;
      StringBuilder _sb;

      _sb = new StringBuilder();

      IList<DataBaseFieldResource> _fields = barredList.GetFields();

      IDbCommand _cmd = new SqlCommand();
      IDbDataParameter _daparam;

      foreach (DataBaseFieldResource _field in _fields)
      {
        if (String.IsNullOrEmpty(_field.ColumnName) || _field.ObjectValue == null)
        {
          continue;
        }

        _daparam = _cmd.CreateParameter();
        _daparam.ParameterName = String.Format("@p{0}", _field.PropertyName);
        _daparam.Value = _field.ObjectValue;
        _cmd.Parameters.Add(_daparam);

        if (String.IsNullOrEmpty(_sb.ToString()))
        {
          _sb.AppendLine(String.Format("{0} = @p{1}", _field.ColumnName, _field.PropertyName));
        }
        else
        {
          _sb.AppendLine(String.Format(",{0} = @p{1}", _field.ColumnName, _field.PropertyName));
        }
      }

      // Every update also rewrites origin and barred type, not only the fields taken from the
      // file.
      _sb.AppendLine(",bklf_origin = @pOrigin");
      _daparam = _cmd.CreateParameter();
      _daparam.ParameterName = "@pOrigin";
      _daparam.Value = (Int32)BlackListSource.MEX01;
      _cmd.Parameters.Add(_daparam);

      _sb.AppendLine(",blkf_id_type = @pBarredType");
      _daparam = _cmd.CreateParameter();
      _daparam.ParameterName = "@pBarredType";
      _daparam.Value = barredType;
      _cmd.Parameters.Add(_daparam);

      _command = String.Format("UPDATE blacklist_file_imported SET {0} WHERE blkf_id = @pBarredListID ", _sb.ToString());

      _cmd.CommandText = _command;
      _cmd.CommandType = CommandType.Text;
      _cmd.Connection = trx.Connection;
      _cmd.Transaction = trx;

      // The ID parameter is added after CommandText is set. Parameters are bound by name, so the
      // order they are added in does not matter.
      _daparam = _cmd.CreateParameter();
      _daparam.ParameterName = "@pBarredListID";
      _daparam.Value = id;
      _cmd.Parameters.Add(_daparam);

      return _cmd;
    }



    private IDbCommand CreateDeleteCommand(Int32 id, IDbTransaction trx)
    {
      String _command;

      // Removes exactly the row with the given blkf_id.
      _command = "DELETE FROM blacklist_file_imported WHERE blkf_id = @pBarredListID ";
      IDbCommand _cmd = new SqlCommand();

      _cmd.CommandText = _command;
      _cmd.CommandType = CommandType.Text;
      _cmd.Connection = trx.Connection;
      _cmd.Transaction = trx;

      IDbDataParameter _daparam = _cmd.CreateParameter();
      _daparam.ParameterName = "@pBarredListID";
      _daparam.Value = id;
      _cmd.Parameters.Add(_daparam);

      return _cmd;
    }

    #endregion
  }
}
