// PinPadTransactions (part): the pin pad's type and the account's level of a transaction, which the
// vouchers and PinPadMapper read.
using System;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common.PinPad
{
  public partial class PinPadTransactions
  {
    // Members the vouchers and PinPadMapper read (PinPadType, AccountLevel):
    // read on first use from the pin pad of the transaction (PINPAD_CASHIER_TERMINALS) and its account (ACCOUNTS).
    private String m_pin_pad_type;
    private Int32? m_account_level;

    /// <summary>
    /// Name of the type of the pin pad the transaction went through (PCT_TYPE of PT_PINPAD_ID: ADYEN, BANORTE, ...);
    /// empty when the pin pad is not found
    /// </summary>
    public String PinPadType
    {
      get
      {
        Object _type;

        if (m_pin_pad_type == null)
        {
          _type = ReadScalar("SELECT PCT_TYPE FROM PINPAD_CASHIER_TERMINALS WHERE PCT_ID = @pId", this.PinPadId);
          m_pin_pad_type = _type == null ? String.Empty : Enum.GetName(typeof(WELVOLIA.Common.PinPadType), Convert.ToInt32(_type)) ?? String.Empty;
        }

        return m_pin_pad_type;
      }
      set { m_pin_pad_type = value; }
    }

    /// <summary>
    /// Holder level of the account of the transaction (AC_HOLDER_LEVEL); 0 when the account is not found
    /// </summary>
    public Int32 AccountLevel
    {
      get
      {
        Object _level;

        if (!m_account_level.HasValue)
        {
          _level = ReadScalar("SELECT AC_HOLDER_LEVEL FROM ACCOUNTS WHERE AC_ACCOUNT_ID = @pId", this.AccountId);
          m_account_level = _level == null ? 0 : Convert.ToInt32(_level);
        }

        return m_account_level.Value;
      }
      set { m_account_level = value; }
    }

    private static Object ReadScalar(String Sql, Int64 Id)
    {
      Object _value;

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(Sql, _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pId", SqlDbType.BigInt).Value = Id;
            _value = _sql_cmd.ExecuteScalar();

            return (_value == null || _value == DBNull.Value) ? null : _value;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return null;
    } // ReadScalar
  } // PinPadTransactions
}
