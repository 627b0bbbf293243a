// Promotion (part): CalculateAlreadyAssignedReward, the coin in and points that CheckPromotionApplicable
// takes off the input before its minimum and step checks, read from the rewards of the day.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class Promotion
  {
    /// <summary>
    /// The coin in and points that this promotion's rewards given to the account today already paid for, so they are
    /// not paid twice: the day's rewards (ACP_INI_BALANCE of the rows not cancelled nor only preassigned) are turned
    /// back into input by the promotion's own steps (the minimum reward for the minimum input, then one step reward per
    /// step of input), coin in first, then points, each capped by the input given.
    /// </summary>
    private static void CalculateAlreadyAssignedReward(Currency CoinIn, Currency Points, ref Currency CoinInUsed, ref Currency PointsUsed,
                                                       Currency DailyLimit, Int64 PromotionId, Int64 AccountId, TYPE_PROMOTION_DATA PromoData)
    {
      StringBuilder _sb;
      Decimal _assigned;
      Decimal _used;

      _sb = new StringBuilder();
      _sb.AppendLine("SELECT   ISNULL(SUM(ACP_INI_BALANCE), 0) ");
      _sb.AppendLine("  FROM   ACCOUNT_PROMOTIONS ");
      _sb.AppendLine(" WHERE   ACP_ACCOUNT_ID = @pAccountId ");
      _sb.AppendLine("   AND   ACP_PROMO_ID   = @pPromoId ");
      _sb.AppendLine("   AND   ACP_CREATED   >= @pTodayOpening ");
      _sb.AppendLine("   AND   ACP_STATUS NOT IN (@pCancelled, @pCancelledByPlayer, @pPreassigned) ");

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
            _cmd.Parameters.Add("@pPromoId", SqlDbType.BigInt).Value = PromotionId;
            _cmd.Parameters.Add("@pTodayOpening", SqlDbType.DateTime).Value = WELVOLIA.CommonA.Misc.TodayOpening();
            _cmd.Parameters.Add("@pCancelled", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.CANCELLED;
            _cmd.Parameters.Add("@pCancelledByPlayer", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.CANCELLED_BY_PLAYER;
            _cmd.Parameters.Add("@pPreassigned", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.PREASSIGNED;

            _assigned = Convert.ToDecimal(_cmd.ExecuteScalar());
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return;
      }

      LogPromotionMessage(String.Format("CalculateAlreadyAssignedReward: promoId {0} account {1} assigned today {2} daily limit {3}", PromotionId, AccountId, _assigned, DailyLimit));

      _used = InputPaidBy(ref _assigned, PromoData.min_coinin, PromoData.min_coinin_reward, PromoData.coinin, PromoData.coinin_reward);
      CoinInUsed = Math.Min(_used, (Decimal)CoinIn);

      _used = InputPaidBy(ref _assigned, PromoData.min_points, PromoData.min_points_reward, PromoData.points, PromoData.points_reward);
      PointsUsed = Math.Min(_used, (Decimal)Points);
    } // CalculateAlreadyAssignedReward

    // The input that Reward paid for by the steps given, taking that part off Reward (e.g. minimum 100 paying 10, then
    // 50 per step paying 5: a reward of 20 paid for 100 + 2 x 50 = 200)
    private static Decimal InputPaidBy(ref Decimal Reward, Decimal MinInput, Decimal MinReward, Decimal StepInput, Decimal StepReward)
    {
      Decimal _input;
      Decimal _steps;

      if (Reward <= 0 || (MinReward <= 0 && StepReward <= 0))
      {
        return 0;
      }

      _input = 0;

      if (MinReward > 0)
      {
        if (Reward < MinReward)
        {
          return 0;
        }

        _input = MinInput;
        Reward -= MinReward;
      }

      if (StepInput > 0 && StepReward > 0)
      {
        _steps = Math.Floor(Reward / StepReward);
        _input += _steps * StepInput;
        Reward -= _steps * StepReward;
      }

      return _input;
    } // InputPaidBy

  } // Promotion
}
