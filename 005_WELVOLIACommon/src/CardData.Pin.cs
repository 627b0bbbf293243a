/*
 * Updates card account rows inside a transaction the caller supplies. One method changes an
 * account's PIN and records the change, and the other stores when a constancy was printed. Both
 * build a parameterized UPDATE, require exactly one affected row, and log and return false on any
 * failure or exception, leaving commit or rollback to the caller. After updating the row, the PIN
 * change inserts an operation (except on a multisite center) and saves an account movement. For a
 * random PIN it also builds vouchers that carry the new PIN.
 */
using System;
using System.Collections;
using System.Text;
using System.Security.Cryptography;
using System.Data.SqlClient;
using System.Data;

namespace WELVOLIA.Common
{
  public partial class CardData : ICloneable
  {
    #region Public Methods

    /// <summary>
    /// Returns true only if every step succeeds. On false, earlier writes in SqlTrx may already
    /// have run. VoucherList stays null unless RandomPIN is set.
    /// </summary>
    public static bool DB_UpdatePinCard(CardData Card, CashierSessionInfo CashierInfo, String Pin, String OldPin, bool RandomPIN, out ArrayList VoucherList, out Int64 OperationId, SqlTransaction SqlTrx)
    {
      AccountMovementsTable _account_movements;
      StringBuilder _sb;
      Int32 _rows_affected;
      CardData _this_card = Card;
      TYPE_SPLITS _split_data;

      _rows_affected = 0;
      OperationId = 0;
      VoucherList = null;

      // On a center no operation is inserted, so OperationId stays 0 and the movement is saved
      // with that value.
      Boolean _is_center = GeneralParam.GetBoolean("MultiSite", "IsCenter");

      _sb = new StringBuilder();

      String _random_pin;

      if (RandomPIN)
      {
        // Create a 4 digit PIN
        using (var _rng = new RNGCryptoServiceProvider())
        {
          byte[] _bytes = new byte[4];
          _rng.GetBytes(_bytes);
          _random_pin = "0000" + (BitConverter.ToUInt32(_bytes, 0) % 10000).ToString();
        }
        // The modulo gives 0 to 9999, and the "0000" prefix plus the last four characters pads it.
        // For example, 42 becomes "000042" and then "0042".
        _random_pin = _random_pin.Substring(_random_pin.Length - 4);
      }
      else
      {
        _random_pin = Pin;
      }

      try
      {
        _sb.AppendLine(" UPDATE   ACCOUNTS                     ");
        _sb.AppendLine("    SET   AC_PIN         = @pPin       ");
        _sb.AppendLine("  WHERE   AC_ACCOUNT_ID  = @pAccountId ");
        // The row is updated only if the stored PIN matches OldPin. With an empty or null OldPin,
        // only accounts without a PIN match, so a wrong old PIN affects 0 rows.
        if (!String.IsNullOrEmpty(OldPin))
        {
          _sb.AppendLine(" AND   AC_PIN         = @pOldPin");
        }
        else
        {
          _sb.AppendLine(" AND   AC_PIN         IS NULL");
        }

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pPin", SqlDbType.NVarChar, 12).Value = _random_pin;
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = Card.AccountId;

          if (!String.IsNullOrEmpty(OldPin))
          {
            _sql_cmd.Parameters.Add("@pOldPin", SqlDbType.NVarChar, 12).Value = OldPin;
          }
          _rows_affected = _sql_cmd.ExecuteNonQuery();
        }

        // Zero rows means the account was not found or the old PIN did not match.
        if (_rows_affected != 1)
        {
          Log.Error("DB_UpdatePinCard. Card not updated. Card: " + Card.AccountId);

          return false;
        }

        if (!_is_center)
        {
          if (!Operations.DB_InsertOperation((RandomPIN ? OperationCode.RANDOM_PIN_CHANGE : OperationCode.PIN_CHANGE), Card.AccountId, CashierInfo.CashierSessionId,
                0, 0, 0, 0, 0, 0, 0, String.Empty, out OperationId, SqlTrx))
          {
            Log.Error("DB_UpdatePinCard. Card not updated(Operations.DB_InsertOperation).  Card: " + Card.AccountId);
            return false;
          }
        }

        _account_movements = new AccountMovementsTable(CashierInfo);
        // Both the initial and final balance are the current balance and the amounts are zero,
        // because a PIN change moves no money.
        if (!_account_movements.Add(OperationId, Card.AccountId, (RandomPIN ? MovementType.RandomPinChange : MovementType.PinChange),
          Card.CurrentBalance, 0, 0, Card.CurrentBalance))
        {
          Log.Error("DB_UpdatePinCard. Card not updated(_account_movement.Add). Card: " + Card.AccountId);

          return false;
        }

        if (!_account_movements.Save(SqlTrx))
        {
          Log.Error("DB_UpdatePinCard. Card not updated(_account_movement.Save). Card: " + Card.AccountId);

          return false;
        }

        if (RandomPIN)
        {
          Split.ReadSplitParameters(out _split_data);
          VoucherList = VoucherBuilder.GeneratePIN(_this_card.VoucherAccountInfo(), Card.AccountId, _split_data, OperationId, _random_pin, PrintMode.Print, SqlTrx);
          // An empty voucher list counts as failure, because the generated PIN is not returned to
          // the caller any other way.
          if (VoucherList.Count == 0)
          {
            Log.Error("DB_UpdatePinCard. Card not updated(VoucherBuilder.GeneratePIN). Card: " + Card.AccountId);

            return false;
          }
        }

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }

      return true;
    }

    /// <summary>
    /// Writes Card.PlayerTracking.ConstancyPrinted as it stands, so the caller must set it first.
    /// Returns false unless exactly one account row changes.
    /// </summary>
    public static Boolean DB_UpdateConstancyPrinted(CardData Card, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      Int32 _rows_affected;

      _rows_affected = 0;

      _sb = new StringBuilder();

      try
      {
        _sb.AppendLine(" UPDATE   ACCOUNTS                     ");
        _sb.AppendLine("    SET   AC_CONSTANCY_PRINTED = @pConstancyPrinted       ");
        _sb.AppendLine("  WHERE   AC_ACCOUNT_ID  = @pAccountId ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pConstancyPrinted", SqlDbType.DateTime).Value = Card.PlayerTracking.ConstancyPrinted;
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = Card.AccountId;

          _rows_affected = _sql_cmd.ExecuteNonQuery();
        }

        if (_rows_affected != 1)
        {
          Log.Error("DB_UpdateConstancyPrinted. Card not updated. Card: " + Card.AccountId);

          return false;
        }

        return true;

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }
    }

    #endregion
  }
}
