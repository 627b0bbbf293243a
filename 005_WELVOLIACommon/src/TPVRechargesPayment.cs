/*
 * Holds one TPV card recharge and moves it to and from the TPV_RECHARGES table inside a
 * caller-supplied transaction. The id constructor sets OperationId and calls DB_Read, which loads
 * the matching row and sets Charged when one is found. DB_Save inserts all seven columns as a new
 * row. Both methods log exceptions and return false instead of throwing, so callers must check the
 * result.
 */
namespace WELVOLIA.Common
{
  using System;
  using System.Data;
  using System.Data.SqlClient;
  using System.Text;

  public class TPVRechargesPayment : TPVRechargesBase
  {
    public long OperationId { get; set; }
    public long AccountId { get; set; }
    public decimal Amount { get; set; }
    public TPVRechargesStatus Status { get; set; }
    public DateTime Date { get; set; }
    /// <summary>
    /// Set only by DB_Read when a row for OperationId exists. It stays false on a new object and
    /// after a read that found nothing.
    /// </summary>
    private bool m_charged = false;
    public bool Charged { get { return m_charged; } }
    public Int64 AuthCode { get; set; }
    public Int16 CreditCardLastNumber { get; set; }

    /// <summary>
    /// Empty constructor
    /// </summary>
    public TPVRechargesPayment() { }

    /// <summary>
    /// OperationId must be set before DB_Read runs, because the query filters on it.
    /// </summary>
    public TPVRechargesPayment(long OperationId, SqlTransaction SqlTrx)
    {
      this.OperationId = OperationId;
      DB_Read(SqlTrx);
    }

    /// <summary>
    /// Runs on the transaction's connection, so the read sees uncommitted changes made earlier in
    /// the same transaction.
    /// </summary>
    internal override bool DB_Read(SqlTransaction SqlTrx)
    {
      DataTable _table;
      StringBuilder _sql;

      SqlDataReader _sql_rd;

      _table = new DataTable();

      try
      {
        _sql = new StringBuilder();

        _sql.AppendLine("SELECT   TR_OPERATION_ID                   ");
        _sql.AppendLine("       , TR_ACCOUNT_ID                     ");
        _sql.AppendLine("       , TR_AMOUNT                         ");
        _sql.AppendLine("       , TR_STATUS                         ");
        _sql.AppendLine("       , TR_DATE                           ");
        _sql.AppendLine("       , TR_AUTH_CODE                      ");
        _sql.AppendLine("       , TR_CREDIT_CARD_LAST_NUMBER        ");
        _sql.AppendLine(" FROM    TPV_RECHARGES                     ");
        _sql.AppendLine("WHERE    TR_OPERATION_ID = @pOperationId   ");

        using (SqlCommand _cmd = new SqlCommand(_sql.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;

          using (_sql_rd = _cmd.ExecuteReader())
          {
            // Only the first row is used. OperationId is the filter key, so more than one match is
            // not expected.
            if (_sql_rd.Read())
            {
              OperationId = _sql_rd.GetInt64(0);
              // TR_ACCOUNT_ID is read as 64-bit and kept at full width.
              AccountId = _sql_rd.GetInt64(1);
              Amount = _sql_rd.GetDecimal(2);

              // GetValue returns a boxed object, and the enum cast unboxes it, so this works only
              // while TR_STATUS is stored as a 32-bit int, for example 1 giving Canceled.
              Status = (TPVRechargesStatus)_sql_rd.GetValue(3);

              Date = _sql_rd.GetDateTime(4);

              AuthCode = _sql_rd.GetInt64(5);
              CreditCardLastNumber = _sql_rd.GetInt16(6);
              // Marks that the fields now come from the database, which lets callers tell a found
              // row from an empty result.
              m_charged = true;

              return true;
            }
          }
        }

        // When no row matches, the method still returns true with every field left at its prior
        // value. Charged staying false is then the only sign that nothing was found.
        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Writes a new row with every property, so OperationId must not already exist if the table
    /// enforces a unique key on it.
    /// </summary>
    internal override bool DB_Save(SqlTransaction SqlTrx)
    {
      DataTable _table;
      _table = new DataTable();

      try
      {
        StringBuilder _sql;

        _sql = new StringBuilder();
        _sql.AppendLine("INSERT INTO   TPV_RECHARGES               ");
        _sql.AppendLine("            ( TR_OPERATION_ID             ");
        _sql.AppendLine("            , TR_ACCOUNT_ID               ");
        _sql.AppendLine("            , TR_AMOUNT                   ");
        _sql.AppendLine("            , TR_STATUS                   ");
        _sql.AppendLine("            , TR_DATE                     ");
        _sql.AppendLine("            , TR_AUTH_CODE                ");
        _sql.AppendLine("            , TR_CREDIT_CARD_LAST_NUMBER) ");
        _sql.AppendLine("    VALUES (  @pOperationId               ");
        _sql.AppendLine("           ,  @pAccountId                 ");
        _sql.AppendLine("           ,  @pAmount                    ");
        _sql.AppendLine("           ,  @pStatus                    ");
        _sql.AppendLine("           ,  @pDate                      ");
        _sql.AppendLine("           ,  @pAuthCode                  ");
        _sql.AppendLine("           ,  @pCreditCard)               ");

        using (SqlCommand _cmd = new SqlCommand(_sql.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _cmd.Parameters.Add("@pAmount", SqlDbType.Decimal).Value = Amount;
          // The enum is stored as its int value, 0 for Realized and 1 for Canceled, matching the
          // cast DB_Read uses.
          _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = (Int32)Status;
          _cmd.Parameters.Add("@pDate", SqlDbType.DateTime).Value = Date;
          _cmd.Parameters.Add("@pAuthCode", SqlDbType.BigInt).Value = AuthCode;
          _cmd.Parameters.Add("@pCreditCard", SqlDbType.SmallInt).Value = CreditCardLastNumber;

          using (SqlDataAdapter _sql_da = new SqlDataAdapter(_cmd))
          {
            // Running the statement through Fill executes the INSERT. The table receives no rows
            // because an INSERT returns no result set.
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
