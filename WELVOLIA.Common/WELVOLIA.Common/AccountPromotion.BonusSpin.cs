// AccountPromotion (part): the bonus spin promotions (PM_TYPE BONUS_SPIN_REWARD / _PLAY / _CASHBACK) that
// AccountPromotionBusinessLogic.cs assigns and voids once per opening day (BonusSpinExpiration) and on demand
// (AddNewAccountToPromotion):
//  - GetTotalAssignedPromotion: what the promotion has given this month (the monthly credit of
//    Promotion.GetUsedCreditPromotion), checked against its global monthly limit;
//  - AddPromotionBonusSpinToAccount: the account's row in the table of promotions to insert, awarded or not;
//  - the voiding (BonusSpin.Void.Today / Void.Previous): the bonus spins still only awarded (not yet activated) that
//    were given today / before today's opening become expired;
//  - the automatic daily insert: each enabled bonus spin promotion in its dates is given again, as a daily insert, to
//    the accounts that already hold it (its reward and level of their last row), when they have none of today.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Database;
using Bralavia.Logger;
using PROMOTION_TYPE = Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE;

namespace WELVOLIA.Common
{
  public partial class AccountPromotion
  {
    // SqlTrx: the caller's transaction; with none, its own is opened.
    public static Decimal GetTotalAssignedPromotion(Int64 PromotionId, SqlTransaction SqlTrx = null)
    {
      Promotion.TYPE_PROMO_CREDIT_USED _used;

      using (DB_TRX _db_trx = (SqlTrx == null) ? new DB_TRX() : null)
      {
        if (!Promotion.GetUsedCreditPromotion(PromotionId, 0, true, out _used, SqlTrx ?? _db_trx.SqlTransaction))
        {
          return 0;
        }
      }

      return _used.global_monthly_credit_used;
    } // GetTotalAssignedPromotion

    public static Boolean AddPromotionBonusSpinToAccount(Int64 AccountId, Int32 AccountLevel, Decimal Reward, AccountPromotion Promotion,
                                                         DataTable Promotions, Boolean Awarded)
    {
      ACCOUNT_PROMO_STATUS _status;

      _status = Awarded ? ACCOUNT_PROMO_STATUS.AWARDED : ACCOUNT_PROMO_STATUS.NOT_AWARDED;

      return AddPromotionToAccount(0, 0, AccountId, AccountLevel, 0, 0, _status, Reward, Promotion, null, String.Empty, Promotions, false);
    } // AddPromotionBonusSpinToAccount

    private static Boolean BonusSpinPromotionExpirationToday(SqlTransaction SqlTrx)
    {
      return BonusSpinPromotionExpire(true, SqlTrx);
    } // BonusSpinPromotionExpirationToday

    private static Boolean BonusSpinPromotionExpirationPrevious(SqlTransaction SqlTrx)
    {
      return BonusSpinPromotionExpire(false, SqlTrx);
    } // BonusSpinPromotionExpirationPrevious

    private static Boolean BonusSpinPromotionExpire(Boolean Today, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      Int32 _expired;

      _sb = new StringBuilder();
      _sb.AppendLine("UPDATE   ACCOUNT_PROMOTIONS ");
      _sb.AppendLine("   SET   ACP_STATUS  = @pStatusExpired ");
      _sb.AppendLine("       , ACP_UPDATED = GETDATE() ");
      _sb.AppendLine(" WHERE   ACP_PROMO_TYPE IN (@pTypeBonusSpinReward, @pTypeBonusSpinPlay, @pTypeBonusSpinCashBack) ");
      _sb.AppendLine("   AND   ACP_STATUS     = @pStatusAwarded ");
      _sb.AppendLine(Today ? "   AND   ACP_CREATED   >= @pTodayOpening " : "   AND   ACP_CREATED    < @pTodayOpening ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pStatusExpired", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.EXPIRED;
          _cmd.Parameters.Add("@pStatusAwarded", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.AWARDED;
          _cmd.Parameters.Add("@pTypeBonusSpinReward", SqlDbType.Int).Value = PROMOTION_TYPE.BONUS_SPIN_REWARD;
          _cmd.Parameters.Add("@pTypeBonusSpinPlay", SqlDbType.Int).Value = PROMOTION_TYPE.BONUS_SPIN_PLAY;
          _cmd.Parameters.Add("@pTypeBonusSpinCashBack", SqlDbType.Int).Value = PROMOTION_TYPE.BONUS_SPIN_CASHBACK;
          _cmd.Parameters.Add("@pTodayOpening", SqlDbType.DateTime).Value = WELVOLIA.CommonA.Misc.TodayOpening();

          _expired = _cmd.ExecuteNonQuery();
        }

        Log.Message(String.Format("BonusSpinPromotionExpire: {0} bonus spins of {1} voided.", _expired, Today ? "today" : "previous days"));

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // BonusSpinPromotionExpire

    private static Boolean BonusSpinPromotionAutomaticDailyInsert(SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      DataTable _assigned;

      _sb = new StringBuilder();
      _sb.AppendLine("SELECT   ACP.ACP_PROMO_ID ");
      _sb.AppendLine("       , ACP.ACP_ACCOUNT_ID ");
      _sb.AppendLine("       , ISNULL(ACP.ACP_INI_BALANCE, 0)   AS REWARD ");
      _sb.AppendLine("       , ISNULL(ACP.ACP_ACCOUNT_LEVEL, 0) AS ACCOUNT_LEVEL ");
      _sb.AppendLine("       , PM_TYPE ");
      _sb.AppendLine("  FROM   ACCOUNT_PROMOTIONS ACP ");
      _sb.AppendLine(" INNER   JOIN PROMOTIONS ON PM_PROMOTION_ID = ACP.ACP_PROMO_ID ");
      _sb.AppendLine(" WHERE   PM_TYPE IN (@pTypeBonusSpinReward, @pTypeBonusSpinPlay, @pTypeBonusSpinCashBack) ");
      _sb.AppendLine("   AND   PM_ENABLED = 1 ");
      _sb.AppendLine("   AND   GETDATE() BETWEEN PM_DATE_START AND PM_DATE_FINISH ");
      // The last row of each account in the promotion
      _sb.AppendLine("   AND   ACP.ACP_UNIQUE_ID = ( SELECT   MAX(LAST.ACP_UNIQUE_ID) ");
      _sb.AppendLine("                                 FROM   ACCOUNT_PROMOTIONS LAST ");
      _sb.AppendLine("                                WHERE   LAST.ACP_PROMO_ID   = ACP.ACP_PROMO_ID ");
      _sb.AppendLine("                                  AND   LAST.ACP_ACCOUNT_ID = ACP.ACP_ACCOUNT_ID ) ");
      // None given today yet
      _sb.AppendLine("   AND   ACP.ACP_CREATED < @pTodayOpening ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pTypeBonusSpinReward", SqlDbType.Int).Value = PROMOTION_TYPE.BONUS_SPIN_REWARD;
          _cmd.Parameters.Add("@pTypeBonusSpinPlay", SqlDbType.Int).Value = PROMOTION_TYPE.BONUS_SPIN_PLAY;
          _cmd.Parameters.Add("@pTypeBonusSpinCashBack", SqlDbType.Int).Value = PROMOTION_TYPE.BONUS_SPIN_CASHBACK;
          _cmd.Parameters.Add("@pTodayOpening", SqlDbType.DateTime).Value = WELVOLIA.CommonA.Misc.TodayOpening();

          using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
          {
            _assigned = new DataTable("BONUS_SPIN_ASSIGNED");
            _da.Fill(_assigned);
          }
        }

        foreach (DataRow _row in _assigned.Rows)
        {
          AddNewAccountToPromotion(Convert.ToInt64(_row["ACP_ACCOUNT_ID"]),
                                   Convert.ToInt64(_row["ACP_PROMO_ID"]),
                                   Convert.ToDecimal(_row["REWARD"]),
                                   Convert.ToInt32(_row["ACCOUNT_LEVEL"]),
                                   (PROMOTION_TYPE)Convert.ToInt32(_row["PM_TYPE"]),
                                   0,
                                   true,
                                   true);
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // BonusSpinPromotionAutomaticDailyInsert

  } // AccountPromotion
}
