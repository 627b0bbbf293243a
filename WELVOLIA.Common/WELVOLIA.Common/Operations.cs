// Operations: reads of one account operation (ACCOUNT_OPERATIONS) by its id: its code and its account.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public static partial class Operations
  {
    /// <summary>
    /// The code of the operation. False (and NOT_SET) when the operation doesn't exist or can't be read.
    /// </summary>
    public static Boolean DB_GetOperationCode(Int64 OperationId, out OperationCode OperationCode, SqlTransaction Trx)
    {
      StringBuilder _sb;
      Object _obj;

      OperationCode = OperationCode.NOT_SET;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" SELECT   AO_CODE                           ");
        _sb.AppendLine("   FROM   ACCOUNT_OPERATIONS                ");
        _sb.AppendLine("  WHERE   AO_OPERATION_ID = @pOperationId   ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;

          _obj = _sql_cmd.ExecuteScalar();

          if (_obj == null || _obj == DBNull.Value)
          {
            return false;
          }

          OperationCode = (OperationCode)Convert.ToInt32(_obj);

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DB_GetOperationCode

    /// <summary>
    /// The account of the operation. False (and 0) when the operation doesn't exist, has no account or can't be read.
    /// </summary>
    public static Boolean DB_GetAccountIdFromOperation(Int64 OperationId, out Int64 AccountId, SqlTransaction Trx)
    {
      StringBuilder _sb;
      Object _obj;

      AccountId = 0;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" SELECT   AO_ACCOUNT_ID                     ");
        _sb.AppendLine("   FROM   ACCOUNT_OPERATIONS                ");
        _sb.AppendLine("  WHERE   AO_OPERATION_ID = @pOperationId   ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;

          _obj = _sql_cmd.ExecuteScalar();

          if (_obj == null || _obj == DBNull.Value)
          {
            return false;
          }

          AccountId = Convert.ToInt64(_obj);

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DB_GetAccountIdFromOperation
  } // Operations
}
