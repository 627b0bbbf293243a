/*
 * Records vouchers in elp01_vouchers. One method checks whether an account's voucher is already
 * stored, and the other inserts a new one. Both run on the caller's SqlTransaction and its
 * connection, so their reads and writes commit or roll back with the caller's work. The boolean
 * return reports only whether the database call worked. The answer itself comes back through an
 * out flag, ExistsVoucher or VoucherAlreadyPaid.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.Common;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Clase Voucher utilizado como verificacion antes del canje del mismo atravez del modulo ELP01
  /// </summary>
  public static class Elp01Vouchers
  {
    /// <summary>
    /// Encontrar el voucher por Id
    /// </summary>
    public static bool FindVouchersById(Int64 AccountId, string VoucherId, out Boolean ExistsVoucher, SqlTransaction Trx)
    {
      Int32 _initial_time;

      _initial_time = Environment.TickCount;
      // Set before the query so it reads false whenever the method fails.
      ExistsVoucher = false;

      try
      {
        StringBuilder _sb;
        _sb = new StringBuilder();
        _sb.AppendLine(" SELECT    count(*)                    ");
        _sb.AppendLine("   FROM    elp01_vouchers              ");
        _sb.AppendLine("  WHERE    ev_account_id = @AccountId  ");
        _sb.AppendLine("    AND    ev_voucher_id = @VoucherId  ");

        using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_command.Parameters.Add("@AccountId", SqlDbType.BigInt).Value = AccountId;
          _sql_command.Parameters.Add("@VoucherId", SqlDbType.NVarChar).Value = VoucherId;

          Object _voucher_count;

          // Execute command
          _voucher_count = _sql_command.ExecuteScalar();

          // COUNT(*) comes back as an int; any count of one or more, e.g. 2 matching rows, sets
          // the flag.
          if (_voucher_count != null && (int)_voucher_count >= 1)
          {
            ExistsVoucher = true;
          }
        }
        // True means the lookup ran, not that the voucher exists.
        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      // Reached only after a logged exception; ExistsVoucher is then false, which looks like "not
      // found" unless the return value is checked.
      return false;

    }
    /// <summary>
    /// Insertar el voucher.
    /// </summary>
    public static Boolean InsertVouchers(Int64 AccountId
                                      , String VoucherId
                                      , ACCOUNT_PROMO_CREDIT_TYPE CreditType
                                      , Decimal Money
                                      , Int64 OperationId
                                      , SqlTransaction SqlTrx
                                      , out Boolean VoucherAlreadyPaid)
    {
      Int32 _initial_time;
      _initial_time = Environment.TickCount;
      VoucherAlreadyPaid = false;
      try
      {

        StringBuilder _sb;
        _sb = new StringBuilder();
        _sb.AppendLine(" INSERT INTO  elp01_vouchers  (ev_account_id    ");
        _sb.AppendLine("                             , ev_voucher_id    ");
        _sb.AppendLine("                             , ev_credit_type   ");
        _sb.AppendLine("                             , ev_amount        ");
        _sb.AppendLine("                             , ev_datetime      ");
        _sb.AppendLine("                             , ev_operation_id) ");
        _sb.AppendLine("                     VALUES   (@AccountId       ");
        _sb.AppendLine("                             , @VoucherId       ");
        _sb.AppendLine("                             , @CreditType      ");
        _sb.AppendLine("                             , @Amount          ");
        // The stored time comes from the database server clock, not the caller's.
        _sb.AppendLine("                             , GETDATE()        ");
        _sb.AppendLine("                             , @OperationId)    ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@AccountId", SqlDbType.BigInt).Value = AccountId;
          _cmd.Parameters.Add("@VoucherId", SqlDbType.NVarChar).Value = VoucherId;
          // The credit type is stored as its integer enum value.
          _cmd.Parameters.Add("@CreditType", SqlDbType.Int).Value = (Int32)CreditType;
          _cmd.Parameters.Add("@Amount", SqlDbType.Money).Value = Money;
          _cmd.Parameters.Add("@OperationId", SqlDbType.BigInt).Value = OperationId;

          // Succeeds only when exactly one row was inserted.
          return (_cmd.ExecuteNonQuery() == 1);
        }
      }
      catch (SqlException _sql_ex)
      {
        // SQL Server errors 2601 and 2627 are duplicate-key violations on a unique index or
        // constraint, read here as the voucher being already recorded; this path returns false
        // without logging.
        if (_sql_ex.Number == 2601 || _sql_ex.Number == 2627)
        {
          VoucherAlreadyPaid = true;
          return false;
        }
      }
      catch (Exception _ex)
      {
        // This handler never sees a SqlException, which the earlier catch already took, so other
        // SQL error numbers fall through to the final false.
        Log.Exception(_ex);
      }
      return false;

    }
  }
}
