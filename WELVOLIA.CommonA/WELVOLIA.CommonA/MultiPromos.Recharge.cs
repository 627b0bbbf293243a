// MultiPromos (part): what a recharge (Accounts.DB_Recharge) does to the account's play session and
// promotions before it credits the money: the open session's played and won, and the promotions' withhold.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;
using WELVOLIA.Common;
using AccountBalance = WELVOLIA.Common.MultiPromos.AccountBalance;

namespace WELVOLIA.CommonA
{
  public static partial class MultiPromos
  {
    //------------------------------------------------------------------------------
    // PURPOSE: The played and won of the account's open play session, spread over its promotions; out, the
    //          in-session balance the recharge counts with the account's (Trx_UpdatePlayedAndWon_AfterGetDeltas,
    //          not the 3GS deltas).
    //
    public static Boolean Trx_UpdatePlayedAndWon(Int64 PlaySessionId, out AccountBalance InSessionBalance, SqlTransaction Trx)
    {
      WELVOLIA.Common.MultiPromos.InSessionParameters _in_session;
      String _error_msg;

      if (!Trx_UpdatePlayedAndWon_AfterGetDeltas(PlaySessionId, false, WELVOLIA.Common.TITO.Utils.IsTitoMode(), out InSessionBalance,
                                                 out _in_session, out _error_msg, Trx))
      {
        Log.Error(String.Format("Trx_UpdatePlayedAndWon: PlaySessionId {0}. {1}", PlaySessionId, _error_msg));

        return false;
      }

      return true;
    } // Trx_UpdatePlayedAndWon

    //------------------------------------------------------------------------------
    // PURPOSE: On a redeemable recharge the active NR1 promotions without won lock withhold no more than the
    //          balance they still hold, so that later wins refill them only up to it.
    //
    public static Boolean Trx_PromoRecomputeWithholdOnRecharge(Int64 AccountId, SqlTransaction Trx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" UPDATE   ACCOUNT_PROMOTIONS                          ");
        _sb.AppendLine("    SET   ACP_WITHHOLD    = ACP_BALANCE               ");
        _sb.AppendLine("  WHERE   ACP_ACCOUNT_ID  = @pAccountId               ");
        _sb.AppendLine("    AND   ACP_STATUS      = @pStatusActive            ");
        _sb.AppendLine("    AND   ACP_CREDIT_TYPE = @pNR1                     ");
        _sb.AppendLine("    AND   ACP_WONLOCK     IS NULL                     ");
        _sb.AppendLine("    AND   ACP_WITHHOLD    > ACP_BALANCE               ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _cmd.Parameters.Add("@pStatusActive", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_STATUS.ACTIVE;
          _cmd.Parameters.Add("@pNR1", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_CREDIT_TYPE.NR1;
          _cmd.ExecuteNonQuery();
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // Trx_PromoRecomputeWithholdOnRecharge
  } // MultiPromos
}
