/*
 * Marks a stored TPV recharge as canceled. The constructor loads the row for an operation id
 * through the inherited read and sets Status to Canceled only in memory. DB_Save then writes that
 * status back, and it must be called for the change to reach the table.
 */
namespace WELVOLIA.Common
{
  using System;
  using System.Data;
  using System.Data.SqlClient;
  using System.Text;

  public class TPVRechargesCancel : TPVRechargesPayment
  {
    /// <summary>
    /// Empty constructor
    /// </summary>
    public TPVRechargesCancel() { }

    /// <summary>
    /// DB_Read fills every field from the existing row first, so the object keeps the original
    /// account, amount and date. The status change on the next line comes after the read so the
    /// read does not overwrite it.
    /// </summary>
    public TPVRechargesCancel(long OperationIdToCancel, SqlTransaction SqlTrx)
    {
      OperationId = OperationIdToCancel;
      DB_Read(SqlTrx);

      this.Status = TPVRechargesStatus.Canceled;
    }

    /// <summary>
    /// Unlike the base insert, only TR_STATUS is written, matched by OperationId. The affected-row
    /// count is not checked, so true means only that the statement ran without error. Exceptions
    /// are logged and give false.
    /// </summary>
    internal override bool DB_Save(SqlTransaction SqlTrx)
    {
      DataTable _table;
      _table = new DataTable();

      try
      {
        StringBuilder _sql;

        _sql = new StringBuilder();
        _sql.AppendLine("UPDATE    TPV_RECHARGES                              ");
        _sql.AppendLine("   SET    TR_STATUS       = @pStatus                    ");
        _sql.AppendLine(" WHERE    TR_OPERATION_ID = @pOperationId               ");

        using (SqlCommand _cmd = new SqlCommand(_sql.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
          _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = (Int32)this.Status;

          using (SqlDataAdapter _sql_da = new SqlDataAdapter(_cmd))
          {
            _sql_da.Fill(_table);
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

  }
}
