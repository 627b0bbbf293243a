namespace WELVOLIA.Common
{
  using System;
  using System.Data;
  using System.Data.SqlClient;
  using System.Text;
  using Bralavia.Database;
  using Bralavia.Logger;
  using Bralavia.Peripherals;

  public class TPVRechargesPayment : TPVRechargesBase
  {
    #region Attributes
    /// <summary>
    /// Set true only when DB_Read finds the row, so it means "exists in the table" rather than a
    /// separate charge state.
    /// </summary>
    Boolean CM_Charged;
    #endregion
    #region Properties

    /// <summary>
    /// Gets or sets the operation id.
    /// </summary>
    /// <value>
    /// The operation id.
    /// </value>
    public Int64 OperationId { get; set; }

    /// <summary>
    /// Gets or sets the account id.
    /// </summary>
    /// <value>
    /// The account id.
    /// </value>
    public Int64 AccountId { get; set; }

    /// <summary>
    /// Gets or sets the amount.
    /// </summary>
    /// <value>
    /// The amount.
    /// </value>
    public Decimal Amount { get; set; }

    /// <summary>
    /// Gets or sets the status.
    /// </summary>
    /// <value>
    /// The status.
    /// </value>
    public TPVRechargesStatus Status { get; set; }

    /// <summary>
    /// Gets or sets the date.
    /// </summary>
    /// <value>
    /// The date.
    /// </value>
    public DateTime Date { get; set; }

    /// <summary>
    /// Gets the charged boolean.
    /// </summary>
    /// <value>
    /// The charged boolean
    /// </value>
    public Boolean Charged
    {
      get
      {
        return this.CM_Charged;
      }
    }

    /// <summary>
    /// Gets or sets the authorization code.
    /// </summary>
    /// <value>
    /// The authorization code.
    /// </value>
    public Int64 AuthCode { get; set; }

    /// <summary>
    /// Gets or sets the credit card last number.
    /// </summary>
    /// <value>
    /// The credit card last number.
    /// </value>
    public Int16 CreditCardLastNumber { get; set; }
    #endregion
    #region Constructors
    public TPVRechargesPayment() : base() { }
    /// <summary>
    /// Status is copied from rechargeData together with the other fields.
    /// </summary>
    public TPVRechargesPayment(TPVRechargeData rechargeData)
    {
      this.OperationId = rechargeData.OperationId;
      this.AccountId = rechargeData.AccountId;
      this.Amount = rechargeData.Amount;
      this.Status = rechargeData.Status;
      this.AuthCode = rechargeData.AuthCode;
      this.CreditCardLastNumber = rechargeData.CreditCardLastNumber;
      this.Date = rechargeData.Date;
    }
    public TPVRechargesPayment(Int64 OperationId, SqlTransaction SqlTrx)
    {
      this.OperationId = OperationId;
      DB_Read(SqlTrx);
    }

    #endregion
    #region Private methods
    /// <summary>
    ///  Read TPVRechargeData
    /// </summary>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    internal override bool DB_Read(SqlTransaction SqlTrx)
    {
      DataTable _data;

      _data = new DataTable();

      try
      {
        StringBuilder _sb = new StringBuilder();

        _sb.AppendLine("SELECT   TR_OPERATION_ID                   ");
        _sb.AppendLine("       , TR_ACCOUNT_ID                     ");
        _sb.AppendLine("       , TR_AMOUNT                         ");
        _sb.AppendLine("       , TR_STATUS                         ");
        _sb.AppendLine("       , TR_DATE                           ");
        _sb.AppendLine("       , TR_AUTH_CODE                      ");
        _sb.AppendLine("       , TR_CREDIT_CARD_LAST_NUMBER        ");
        _sb.AppendLine(" FROM    TPV_RECHARGES                     ");
        _sb.AppendLine("WHERE    TR_OPERATION_ID = @pOperationId   ");


        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            if (_reader.Read())
            {
              OperationId = _reader.GetInt64(0);
              AccountId = _reader.GetInt64(1);
              Amount = _reader.GetDecimal(2);
              // The stored int is cast directly to the enum; no range check is made.
              Status = (TPVRechargesStatus)_reader.GetValue(3);
              Date = _reader.GetDateTime(4);
              AuthCode = _reader.GetInt64(5);
              // The last-number column is read as a 16-bit value and must match the SmallInt
              // written by DB_Save.
              CreditCardLastNumber = _reader.GetInt16(6);
              CM_Charged = true;
              return true;
            }
          }
        }

        // Also returns true when no row matches; callers should check Charged to tell found from
        // not found.
        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DB_Read 

    /// <summary>
    /// Save TPVRecharge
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

        // Plain insert; a repeated operation id fails only if the table enforces uniqueness, and
        // that failure is logged and returns false.
        _sb.AppendLine("INSERT INTO   TPV_RECHARGES               ");
        _sb.AppendLine("            ( TR_OPERATION_ID             ");
        _sb.AppendLine("            , TR_ACCOUNT_ID               ");
        _sb.AppendLine("            , TR_AMOUNT                   ");
        _sb.AppendLine("            , TR_STATUS                   ");
        _sb.AppendLine("            , TR_DATE                     ");
        _sb.AppendLine("            , TR_AUTH_CODE                ");
        _sb.AppendLine("            , TR_CREDIT_CARD_LAST_NUMBER) ");
        _sb.AppendLine("    VALUES (  @pOperationId               ");
        _sb.AppendLine("           ,  @pAccountId                 ");
        _sb.AppendLine("           ,  @pAmount                    ");
        _sb.AppendLine("           ,  @pStatus                    ");
        _sb.AppendLine("           ,  @pDate                      ");
        _sb.AppendLine("           ,  @pAuthCode                  ");
        _sb.AppendLine("           ,  @pCreditCard)               ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = this.OperationId;
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = this.AccountId;
          _sql_cmd.Parameters.Add("@pAmount", SqlDbType.Decimal).Value = this.Amount;
          _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = (Int32)this.Status;
          // DateTime parameter: a default Date (year 1) is outside the SQL datetime range and
          // makes the insert fail.
          _sql_cmd.Parameters.Add("@pDate", SqlDbType.DateTime).Value = this.Date;
          _sql_cmd.Parameters.Add("@pAuthCode", SqlDbType.BigInt).Value = this.AuthCode;
          _sql_cmd.Parameters.Add("@pCreditCard", SqlDbType.SmallInt).Value = this.CreditCardLastNumber;

          using (SqlDataAdapter _da = new SqlDataAdapter(_sql_cmd))
          {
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
