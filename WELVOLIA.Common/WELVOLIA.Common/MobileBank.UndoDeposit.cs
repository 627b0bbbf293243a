// MobileBank (part): the undo of a mobile bank deposit gives the card back the over cash or shortfall it
// registered in its cashier session (MOBILE_BANKS.MB_OVER_CASH / MB_SHORTFALL_CASH, MB_CASHIER_SESSION_ID).
using System;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Constants.Legacy;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public static partial class MobileBank
  {
    /// <summary>
    /// Amount (already of the opposite sign, from the reversed movements) is added to the card's over cash or
    /// shortfall in the cashier session (Session) the deposit was made and is undone in, as MovementType says; any
    /// other type registered neither, so there is nothing to give back. The undo's refund of the card's other
    /// totals leaves these two to this method, so each is given back once.
    /// </summary>
    public static Boolean DB_MBUndoDeposit(MBCardData CardData, CashierSessionInfo Session, Decimal Amount, MBMovementType MovementType, SqlTransaction Trx)
    {
      String _column;

      switch (MovementType)
      {
        case MBMovementType.OverCash:
          _column = "MB_OVER_CASH";
          break;
        case MBMovementType.ShortFallCash:
          _column = "MB_SHORTFALL_CASH";
          break;
        default:
          return true;
      }

      try
      {
        using (SqlCommand _cmd = new SqlCommand("UPDATE MOBILE_BANKS SET " + _column + " = ISNULL(" + _column + ", 0) + @pAmount"
                                              + " WHERE MB_ACCOUNT_ID = @pCardId AND MB_CASHIER_SESSION_ID = @pCashierSessionId", Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pAmount", SqlDbType.Money).Value = Amount;
          _cmd.Parameters.Add("@pCardId", SqlDbType.BigInt).Value = CardData.CardId;
          _cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = Session.CashierSessionId;

          return _cmd.ExecuteNonQuery() == 1;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DB_MBUndoDeposit
  } // MobileBank
}
