namespace WELVOLIA.Common
{
  using System;
  using System.Data;
  using System.Data.SqlClient;
  using System.Text;
  using Bralavia.Database;
  using Bralavia.Logger;
  using Bralavia.Peripherals;

  public class TPVRechargesCancel : TPVRechargesPayment
  {
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="TPVRechargesCancel" /> class.
    /// </summary>
    public TPVRechargesCancel() :base() { }

    /// <summary>
    /// Initializes a new instance of the <see cref="TPVRechargesCancel" /> class.
    /// </summary>
    /// <param name="OperationIdToCancel">The operation id to cancel.</param>
    /// <param name="SqlTrx">The SQL TRX.</param>
    public TPVRechargesCancel(Int64 OperationIdToCancel, SqlTransaction SqlTrx)
      : base()
    {
      // The constructor loads the stored row and then forces the status to cancelled; it is not
      // saved until DB_Save is called.
      this.OperationId = OperationIdToCancel;
      this.DB_Read(SqlTrx);
      this.Status = TPVRechargesStatus.Anulado;
    }
    #endregion 
    #region Private methods
    /// <summary>
    /// Save TPVRechargeCancel
    /// </summary>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    internal override bool DB_Save(SqlTransaction SqlTrx)
    {
      DataTable _data;

      _data = new DataTable();

      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();

        // Changes only the status; a missing operation id updates no rows and still returns true.
        _sb.AppendLine("UPDATE    TPV_RECHARGES                              ");
        _sb.AppendLine("   SET    TR_STATUS       = @pStatus                    ");
        _sb.AppendLine(" WHERE    TR_OPERATION_ID = @pOperationId               ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = this.OperationId;
          _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = (Int32)this.Status;

          using (SqlDataAdapter _da = new SqlDataAdapter(_sql_cmd))
          {
            // Fill is used to run a statement that returns no rows; the table stays empty.
            _da.Fill(_data);
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DB_Save 
    #endregion
  }
}
