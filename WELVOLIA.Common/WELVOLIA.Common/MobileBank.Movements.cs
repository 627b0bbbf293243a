// MobileBank: the mobile bank rows (MOBILE_BANKS), their movements (MBM_*) and the card linked to a bank (CARDS).
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public static partial class MobileBank
  {
    /// <summary>
    /// Inserts one movement of a mobile bank card (its type, card, cashier session, operation, balances and amounts)
    /// and gives its MBM_MOVEMENT_ID. False, with MovementId 0, when it isn't inserted.
    /// </summary>
    public static Boolean DB_InsertMBCardMovement(MBMovementData Movement, out Int64 MovementId, SqlTransaction Trx)
    {
      StringBuilder _sb;
      SqlParameter _param_id;

      // The out value is set before the try, so every false return, including one after an
      // exception, leaves MovementId at 0.
      MovementId = 0;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" INSERT INTO   MB_MOVEMENTS               ");
        _sb.AppendLine("             ( MBM_TYPE                   ");
        _sb.AppendLine("             , MBM_MB_ID                  ");
        _sb.AppendLine("             , MBM_CASHIER_SESSION_ID     ");
        _sb.AppendLine("             , MBM_OPERATION_ID           ");
        _sb.AppendLine("             , MBM_INITIAL_BALANCE        ");
        _sb.AppendLine("             , MBM_SUB_AMOUNT             ");
        _sb.AppendLine("             , MBM_ADD_AMOUNT             ");
        _sb.AppendLine("             , MBM_FINAL_BALANCE          ");
        _sb.AppendLine("             , MBM_AMOUNT_01              ");
        _sb.AppendLine("             , MBM_AMOUNT_02 )            ");
        _sb.AppendLine("      VALUES ( @pType                     ");
        _sb.AppendLine("             , @pCardId                   ");
        _sb.AppendLine("             , @pCashierSessionId         ");
        _sb.AppendLine("             , @pOperationId              ");
        _sb.AppendLine("             , @pInitialBalance           ");
        _sb.AppendLine("             , @pSubAmount                ");
        _sb.AppendLine("             , @pAddAmount                ");
        _sb.AppendLine("             , @pFinalBalance             ");
        _sb.AppendLine("             , @pAmount01                 ");
        _sb.AppendLine("             , @pAmount02 )               ");
        // SCOPE_IDENTITY in the same batch returns the identity produced by this INSERT in this
        // scope, not one produced by a trigger, and it comes back through the output parameter.
        _sb.AppendLine(" SET @pMovementId = SCOPE_IDENTITY()      ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pType", SqlDbType.Int).Value = (Int32)Movement.Type;
          _cmd.Parameters.Add("@pCardId", SqlDbType.BigInt).Value = Movement.CardId;
          _cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = Movement.CashierSessionId;
          // An OperationId of 0 means the movement has no operation and is stored as NULL; the
          // cast to Object gives both branches of the conditional one type.
          _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = Movement.OperationId == 0 ? (Object)DBNull.Value : Movement.OperationId;
          // The balances and amounts are cast to Decimal because the Money parameters take a
          // decimal value.
          _cmd.Parameters.Add("@pInitialBalance", SqlDbType.Money).Value = (Decimal)Movement.InitialBalance;
          _cmd.Parameters.Add("@pSubAmount", SqlDbType.Money).Value = (Decimal)Movement.SubAmount;
          _cmd.Parameters.Add("@pAddAmount", SqlDbType.Money).Value = (Decimal)Movement.AddAmount;
          _cmd.Parameters.Add("@pFinalBalance", SqlDbType.Money).Value = (Decimal)Movement.FinalBalance;
          _cmd.Parameters.Add("@pAmount01", SqlDbType.Money).Value = (Decimal)Movement.Amount_01;
          _cmd.Parameters.Add("@pAmount02", SqlDbType.Money).Value = (Decimal)Movement.Amount_02;
          _param_id = _cmd.Parameters.Add("@pMovementId", SqlDbType.BigInt);
          _param_id.Direction = ParameterDirection.Output;

          // Success needs both exactly one inserted row and an identity value; a NULL identity is
          // treated as a failed insert.
          if (_cmd.ExecuteNonQuery() != 1 || _param_id.Value == DBNull.Value)
          {
            Log.Error(String.Format("MobileBank.DB_InsertMBCardMovement: movement of card {0} not inserted", Movement.CardId));

            return false;
          }

          // SCOPE_IDENTITY yields a SQL numeric, which arrives as a boxed decimal; Convert handles
          // that where a direct cast to Int64 would throw.
          MovementId = Convert.ToInt64(_param_id.Value);

          return true;
        }
      }
      catch (Exception _ex)
      {
        // Any exception is logged and reported as false, with MovementId still 0.
        Log.Exception(_ex);
      }

      return false;
    } // DB_InsertMBCardMovement

    /// <summary>
    /// The track data of the card linked to the mobile bank (CARDS of linked type mobile bank); empty when no card
    /// is linked, that is, the bank has a virtual card.
    /// </summary>
    public static String DB_GetMBExternalTrackdata(Int64 MobileBankId, SqlTransaction Trx)
    {
      StringBuilder _sb;
      Object _obj;

      try
      {
        _sb = new StringBuilder();
        // There is no ORDER BY, so if more than one card were linked to the bank, TOP 1 would take
        // whichever row the server returns first.
        _sb.AppendLine(" SELECT   TOP 1 CA_TRACKDATA                  ");
        _sb.AppendLine("   FROM   CARDS                               ");
        _sb.AppendLine("  WHERE   CA_LINKED_TYPE = @pTypeMobileBank   ");
        _sb.AppendLine("    AND   CA_LINKED_ID   = @pMobileBankId     ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          // The linked type must be the mobile bank card type, so cards of other kinds that share
          // the same linked id are not matched.
          _cmd.Parameters.Add("@pTypeMobileBank", SqlDbType.Int).Value = WCP_CardTypes.CARD_TYPE_MBSMARTCARD;
          _cmd.Parameters.Add("@pMobileBankId", SqlDbType.BigInt).Value = MobileBankId;

          _obj = _cmd.ExecuteScalar();
          // ExecuteScalar gives null when no row matches and DBNull when the row holds a NULL
          // track; both fall through to the empty result.
          if (_obj != null && _obj != DBNull.Value)
          {
            return (String)_obj;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      // Reached when no track was found and also after a logged exception, so in both cases the
      // caller sees an empty string.
      return String.Empty;
    } // DB_GetMBExternalTrackdata

    /// <summary>
    /// Inserts an empty mobile bank (no card linked: a virtual card) for the user of CardData, with its holder name,
    /// not blocked. CardData takes the new MB_ACCOUNT_ID.
    /// </summary>
    public static Boolean DB_CreateEmptyMobileBank(MBCardData CardData, SqlTransaction Trx)
    {
      StringBuilder _sb;
      SqlParameter _param_id;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" INSERT INTO   MOBILE_BANKS              ");
        _sb.AppendLine("             ( MB_USER_ID                ");
        _sb.AppendLine("             , MB_HOLDER_NAME            ");
        _sb.AppendLine("             , MB_BLOCKED )              ");
        _sb.AppendLine("      VALUES ( @pUserId                  ");
        _sb.AppendLine("             , @pHolderName              ");
        // The literal 0 for MB_BLOCKED matches the Blocked = false set on CardData after the
        // insert.
        _sb.AppendLine("             , 0 )                       ");
        _sb.AppendLine(" SET @pAccountId = SCOPE_IDENTITY()      ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = CardData.UserId;
          // A null holder name is stored as NULL rather than as an empty string.
          _cmd.Parameters.Add("@pHolderName", SqlDbType.NVarChar).Value = CardData.HolderName == null ? (Object)DBNull.Value : CardData.HolderName;
          _param_id = _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt);
          _param_id.Direction = ParameterDirection.Output;

          // As for movements, success needs exactly one inserted row and an identity value back.
          if (_cmd.ExecuteNonQuery() != 1 || _param_id.Value == DBNull.Value)
          {
            Log.Error(String.Format("MobileBank.DB_CreateEmptyMobileBank: mobile bank of user {0} not inserted", CardData.UserId));

            return false;
          }

          // CardData is changed only after the row exists, so on any failure it keeps the values
          // the caller passed in.
          CardData.CardId = Convert.ToInt64(_param_id.Value);
          // The empty track and the virtual flag match DB_GetMBExternalTrackdata, which also
          // returns empty for a bank with no linked card.
          CardData.TrackData = String.Empty;
          CardData.Blocked = false;
          CardData.IsVirtualCard = true;

          return true;
        }
      }
      catch (Exception _ex)
      {
        // Exceptions are logged and the method returns false; CardData is left unchanged.
        Log.Exception(_ex);
      }

      return false;
    } // DB_CreateEmptyMobileBank
  } // MobileBank
}
