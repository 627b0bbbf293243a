// Accounts (virtual accounts): the account a terminal or a cashier terminal plays and pays with
// when no player card is in (TE_VIRTUAL_ACCOUNT_ID of TERMINALS, CT_VIRTUAL_ACCOUNT_ID of
// CASHIER_TERMINALS); created through CreateAccount the first time it is asked for.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class Accounts
  {
    /// <summary>
    /// The virtual account of a terminal (ACCOUNT_VIRTUAL_TERMINAL); 0 on error.
    /// </summary>
    public static Int64 GetOrCreateVirtualAccount(Int32 TerminalId, SqlTransaction Trx)
    {
      return GetOrCreateVirtualAccount(TerminalId, AccountType.ACCOUNT_VIRTUAL_TERMINAL, Trx);
    } // GetOrCreateVirtualAccount

    /// <summary>
    /// The virtual account of the terminal (TE_TERMINAL_ID) or, for the cashier type, of the
    /// cashier terminal (CT_CASHIER_ID); 0 on error.
    /// </summary>
    public static Int64 GetOrCreateVirtualAccount(Int32 TerminalId, AccountType AccountType, SqlTransaction Trx)
    {
      if (AccountType == AccountType.ACCOUNT_VIRTUAL_CASHIER)
      {
        return GetOrCreateVirtualAccount("CASHIER_TERMINALS", "CT_VIRTUAL_ACCOUNT_ID", "CT_CASHIER_ID", SqlDbType.Int, TerminalId, AccountType, Trx);
      }

      return GetOrCreateVirtualAccount("TERMINALS", "TE_VIRTUAL_ACCOUNT_ID", "TE_TERMINAL_ID", SqlDbType.Int, TerminalId, AccountType, Trx);
    } // GetOrCreateVirtualAccount

    /// <summary>
    /// The virtual account of the terminal (TE_NAME) or, for the cashier type, of the cashier
    /// terminal (CT_NAME); 0 on error.
    /// </summary>
    public static Int64 GetOrCreateVirtualAccount(String TerminalName, AccountType AccountType, SqlTransaction Trx)
    {
      if (AccountType == AccountType.ACCOUNT_VIRTUAL_CASHIER)
      {
        return GetOrCreateVirtualAccount("CASHIER_TERMINALS", "CT_VIRTUAL_ACCOUNT_ID", "CT_NAME", SqlDbType.NVarChar, TerminalName, AccountType, Trx);
      }

      return GetOrCreateVirtualAccount("TERMINALS", "TE_VIRTUAL_ACCOUNT_ID", "TE_NAME", SqlDbType.NVarChar, TerminalName, AccountType, Trx);
    } // GetOrCreateVirtualAccount

    private static Int64 GetOrCreateVirtualAccount(String Table, String AccountColumn, String KeyColumn, SqlDbType KeyType, Object Key, AccountType AccountType, SqlTransaction Trx)
    {
      StringBuilder _sb;
      Object _obj;
      SqlParameter _param_account;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(String.Format("SELECT   {0} FROM {1} WHERE {2} = @pKey ", AccountColumn, Table, KeyColumn));

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pKey", KeyType).Value = Key;
          _obj = _cmd.ExecuteScalar();
        }

        if (_obj == null)
        {
          Log.Error(String.Format("GetOrCreateVirtualAccount: {0} {1} not found.", KeyColumn, Key));

          return 0;
        }

        if (_obj != DBNull.Value)
        {
          return (Int64)_obj;
        }

        // No virtual account yet: a new account of the virtual type, with the virtual track data
        // of CardData, becomes the terminal's.
        _sb = new StringBuilder();
        _sb.AppendLine("EXECUTE CreateAccount @pAccountId OUTPUT ");
        _sb.AppendLine("UPDATE   ACCOUNTS ");
        _sb.AppendLine("   SET   AC_TYPE       = @pType ");
        _sb.AppendLine("       , AC_TRACK_DATA = @pTrackData + CONVERT(VARCHAR(19), @pAccountId) ");
        _sb.AppendLine("       , AC_BLOCKED    = 0 ");
        _sb.AppendLine("       , AC_BALANCE    = 0 ");
        _sb.AppendLine(" WHERE   AC_ACCOUNT_ID = @pAccountId ");
        _sb.AppendLine(String.Format("UPDATE   {0} SET {1} = @pAccountId WHERE {2} = @pKey AND {1} IS NULL ", Table, AccountColumn, KeyColumn));

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pType", SqlDbType.Int).Value = (Int32)AccountType;
          _cmd.Parameters.Add("@pTrackData", SqlDbType.NVarChar, 50).Value = CardData.VIRTUAL_FLAG_TRACK_DATA;
          _cmd.Parameters.Add("@pKey", KeyType).Value = Key;
          _param_account = _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt);
          _param_account.Direction = ParameterDirection.Output;

          if (_cmd.ExecuteNonQuery() < 2 || _param_account.Value == null || _param_account.Value == DBNull.Value)
          {
            Log.Error(String.Format("GetOrCreateVirtualAccount: account not created for {0} {1}.", KeyColumn, Key));

            return 0;
          }

          return (Int64)_param_account.Value;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return 0;
    } // GetOrCreateVirtualAccount
  } // Accounts
}
