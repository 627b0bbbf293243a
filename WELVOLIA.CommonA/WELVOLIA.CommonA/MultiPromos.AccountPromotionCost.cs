// MultiPromos (part): Trx_AccountPromotionCost, the account's promotion cost base (ACCOUNTS.AC_PROMO_INI_RE_BALANCE,
// the redeemable balance that the non-redeemable promotions are measured against; AccountPromotion reads it back,
// TITO Utils lowers it on a withdrawal). The steps come from the callers: a recharge adds to it (Accounts.DB_Recharge:
// "the cost grows by split A") or resets it, a redeem lowers it by the refund then resets it to what is left, the
// first non-redeemable promotion sets it to the redeemable balance held before.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;
using WELVOLIA.Common;

namespace WELVOLIA.CommonA
{
  public static partial class MultiPromos
  {
    public static Boolean Trx_AccountPromotionCost(Int64 AccountId, ACCOUNTS_PROMO_COST Action, Decimal Amount, SqlTransaction Trx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine("UPDATE   ACCOUNTS ");

      switch (Action)
      {
        case ACCOUNTS_PROMO_COST.UPDATE_ON_RECHARGE:
          _sb.AppendLine("   SET   AC_PROMO_INI_RE_BALANCE = ISNULL(AC_PROMO_INI_RE_BALANCE, 0) + @pAmount ");
          break;

        case ACCOUNTS_PROMO_COST.UPDATE_ON_REDEEM:
          // Never below zero: the refund can be larger than the base
          _sb.AppendLine("   SET   AC_PROMO_INI_RE_BALANCE = CASE WHEN ISNULL(AC_PROMO_INI_RE_BALANCE, 0) > @pAmount ");
          _sb.AppendLine("                                        THEN ISNULL(AC_PROMO_INI_RE_BALANCE, 0) - @pAmount ");
          _sb.AppendLine("                                        ELSE 0 END ");
          break;

        case ACCOUNTS_PROMO_COST.RESET_ON_REDEEM:
        case ACCOUNTS_PROMO_COST.RESET_ON_RECHARGE:
        case ACCOUNTS_PROMO_COST.SET_ON_FIRST_NR_PROMOTION:
          _sb.AppendLine("   SET   AC_PROMO_INI_RE_BALANCE = @pAmount ");
          break;

        default:
          Log.Error(String.Format("Trx_AccountPromotionCost: unknown action {0}, account {1}.", (Int32)Action, AccountId));

          return false;
      }

      _sb.AppendLine(" WHERE   AC_ACCOUNT_ID = @pAccountId ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pAmount", SqlDbType.Money).Value = Amount;
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

          return _cmd.ExecuteNonQuery() == 1;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // Trx_AccountPromotionCost

  } // MultiPromos
}
