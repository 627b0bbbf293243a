/*
 * Loads one account-promotion row, joined with its promotion, into the properties below, and works
 * out from those values how far the lock's unlock conditions are from being met. The conditions
 * are balance, weighted coin-in, plays and average bet. The class also gives an averaged lock
 * percentage and the amount payable once minimum and maximum payable rules are applied. Every
 * derived method reads the shared properties, so SetAndCalculateLockPercentage overwrites the
 * progress values before it recomputes. GetPromotionsWithLock selects an account's active locked
 * promotions, loads each one as a new instance and filters on ReadyToUnlock. ProcessUnlock handles
 * the won locks: for each one it updates the account balance, records the activity, saves an
 * account movement and marks the conversion, and at the end it saves one cashier movement for all
 * of them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.CommonA;
using Bralavia.Database;
using Bralavia.Enums;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Promotions lock management
  /// </summary>
  public class AccountPromotionLock
  {
    /// <summary>
    /// Column ordinals that must match the SELECT order in GetAccountPromotionLock_Query; the
    /// mapper reads the first ten by literal index and the rest through these names, so reordering
    /// the query means updating both.
    /// </summary>
    const Int32 DB_PROMOTION_ID = 0;
    const Int32 DB_ACCOUNT_ID = 1;
    const Int32 DB_UNIQUE_ID = 2;
    const Int32 DB_LOCK_ENABLED = 3;
    const Int32 DB_LOCK_BALANCE_FACTOR = 4;
    const Int32 DB_LOCK_BALANCE_AMOUNT = 5;
    const Int32 DB_LOCK_COIN_IN_FACTOR = 6;
    const Int32 DB_LOCK_COIN_IN_AMOUNT = 7;
    const Int32 DB_LOCK_AVERAGE_BET = 8;
    const Int32 DB_LOCK_PLAYS = 9;
    const Int32 DB_LOCK_MAX_PAYABLE_FACTOR = 10;
    const Int32 DB_LOCK_MAX_PAYABLE_AMOUNT = 11;
    const Int32 DB_LOCK_MAX_PAYABLE_FACTOR_ENABLED = 12;
    const Int32 DB_LOCK_MAX_PAYABLE_AMOUNT_ENABLED = 13;
    const Int32 DB_ACP_ACTIVATION = 14;
    const Int32 DB_PM_DATE_FINISH = 15;
    const Int32 DB_BALANCE = 16;
    const Int32 DB_MIN_CASH_IN_REWARD = 17;
    const Int32 DB_WEIGHTS_ID = 18;
    const Int32 DB_ACP_PLAYED = 19;
    const Int32 DB_TOTAL_PLAYED_WEIGHTED = 20;
    const Int32 DB_TOTAL_WON_WEIGHTED = 21;
    const Int32 DB_TOTAL_PLAYS = 22;
    const Int32 DB_REDEEMABLE_PLAYED = 23;
    const Int32 DB_LOCK_MIN_PAYABLE_AMOUNT = 24;
    const Int32 DB_AWARDED_PROMOTION_DISCOUNTED = 25;
    const Int32 DB_CONVERTED_AMOUNT = 26;
    const Int32 DB_NAME = 27;
    const Int32 DB_AUTO_CONVERSION = 28;
    const Int32 DB_LOCK_PERCENTAGE = 29;
    const Int32 DB_INCLUDE_RECHARGE = 30;
    const Int32 DB_MIN_CASH_IN = 31;
    const Int32 DB_MIN_SPENT = 32;
    const Int32 DB_MIN_SPENT_REWARD = 33;
    const Int32 DB_NUM_TOKENS = 34;
    const Int32 DB_NUM_USED_TOKENS = 35;
    const Int32 DB_TOKEN_REWARD = 36;

    #region Properties
    public Int64 PromotionId { set; get; }
    public Int64 AccountId { set; get; }
    public Int32 WeightsId { set; get; }
    public Int64 UniqueId { set; get; }
    public String Name { set; get; }
    public Boolean Enabled { set; get; }
    public Int32 BalanceFactor { set; get; }
    public Currency BalanceAmount { set; get; }
    public Int32 CoinInFactor { set; get; }
    public Currency CoinInAmount { set; get; }
    public Int32 Plays { set; get; }
    public Boolean MaxPayableFactorEnabled { set; get; }
    public Currency MaxPayableFactor { set; get; }
    public Boolean MaxPayableAmountEnabled { set; get; }
    public Currency MaxPayableAmount { set; get; }
    public Currency MinPayableAmount { set; get; }
    public Currency AverageBet { set; get; }
    public Currency AverageBetCalc { set; get; }
    public Currency RedeemablePlayed { set; get; }
    public Currency NonRedeemablePlayed { set; get; }
    public DateTime StartDate { set; get; }
    public DateTime EndDate { set; get; }
    public Currency Balance { set; get; }

    public Currency ConvertedAmount { set; get; }

    public Currency MinCashInReward { get; set; }
    public Currency Played { get; set; }
    public Currency TotalPlayedWeighted { set; get; }
    public Currency TotalWonWeighted { set; get; }
    public Decimal LockPercentage { set; get; }
    public Int32 TotalPlays { set; get; }
    public Boolean AwardedPromotionDiscounted { set; get; }
    public Boolean AutoConversion { get; set; }
    public Boolean IncludeRecharge { get; set; }
    public Currency MinCashIn { get; set; }
    public Currency MinSpent { get; set; }
    public Currency MinSpentReward { get; set; }
    public Int32 NumTokens { get; set; }
    public Int32 NumTokensUsed { get; set; }
    /// <summary>
    /// Counts complete sets of tokens, using floor division: with NumTokens 3 and NumTokensUsed 7
    /// this gives floor(7/3) = 2. A zero NumTokens returns 0 so that the division is never reached.
    /// </summary>
    public Int32 NumTokensActuallyUsed
    {

      get
      {
        return Convert.ToDecimal(NumTokens) == 0 ? 0 : Convert.ToInt32(Math.Floor(Convert.ToDecimal(NumTokensUsed) / Convert.ToDecimal(NumTokens)));
      }
    }
    public Currency TokenReward { get; set; }
    /// <summary>
    /// The reward is paid per completed token set, for example TokenReward 5 with 2 sets gives 10.
    /// </summary>
    public Currency TokensObtainedReward
    {
      get
      {
        return this.TokenReward * Convert.ToDecimal(this.NumTokensActuallyUsed);
      }
    }
    /// <summary>
    /// Sum of the three rewards. It is the base that BalanceFactor and CoinInFactor multiply, and
    /// it is the limit base for the maximum payable when a max rule is enabled.
    /// </summary>
    private Currency RewardsTotal
    {
      get
      {
        return (Decimal)MinCashInReward + (Decimal)MinSpentReward + (Decimal)TokensObtainedReward;
      }
    }
    #endregion

    /// <summary>
    /// Each remaining value is taken with negatives allowed, so any overshoot still counts as met.
    /// A condition that is inactive yields zero or less here (for example 0 plays minus
    /// TotalPlays). A BalanceFactor of 99999 makes the balance check return int.MaxValue, so the
    /// lock is never ready. The payable amount must also be above zero.
    /// </summary>
    public Boolean ReadyToUnlock
    {
      get
      {
        return GetValueBalance(true) <= 0
               && GetValueCoinIn(true) <= 0
               && GetValuePlays(true) <= 0
               && GetValueAverageBet(true) <= 0
               && CalculatePromoRedeemable() > 0;
      }
    }

    #region Public Methods

    /// <summary>
    /// Constructor
    /// </summary>
    public AccountPromotionLock()
    {

    }

    /// <summary>
    /// Constructor
    /// Get Data from AccountPromotionLock by UniqueId
    /// </summary>
    /// <param name="UniqueId"></param>
    public AccountPromotionLock(Int64 UniqueId)
    {
      // Opens a transaction scope of its own that is disposed when loading ends. The load's
      // boolean result is ignored, so if no row is found or loading fails, the properties keep
      // their defaults.
      using (DB_TRX _db_trx = new DB_TRX(null))
      {
        DB_GetAccountPromotionLockData(UniqueId, _db_trx.SqlTransaction);
      }
    }

    /// <summary>
    /// Constructor
    /// Get Data from AccountPromotionLock by UniqueId
    /// </summary>
    /// <param name="UniqueId"></param>
    public AccountPromotionLock(Int64 UniqueId, SqlTransaction SqlTrx)
    {
      // Runs inside the caller's transaction; as above, a failed load only leaves default or
      // partly mapped values.
      DB_GetAccountPromotionLockData(UniqueId, SqlTrx);
    }

    /// <summary>
    /// Uses zero as the account total balance.
    /// </summary>
    public AccountPromotionLockData ToAccountPromotionData()
    {
      return ToAccountPromotionData(0);
    }

    /// <summary>
    /// To AccountPromotionLockData
    /// </summary>
    /// <returns></returns>
    public AccountPromotionLockData ToAccountPromotionData(Int64 TotalBalanceCents)
    {
      try
      {

        // Money values are sent in cents, by multiplying by 100 and truncating the cast: a payable
        // of 12.345 becomes 1234. Balance calls CalculatePromoRedeemable, which may lower
        // MaxPayableAmount on this instance as a side effect. LockPercentage is the stored value
        // rounded to two decimals, so 45.67 becomes 4567.
        return new AccountPromotionLockData
        {
          // AccountPromotionData
          UniqueId = this.UniqueId,
          PromotionId = this.PromotionId,
          Name = this.Name,

          // PromoLockWOInfo
          Balance = (Int64)(this.CalculatePromoRedeemable() * 100),

          AccountTotalBalance = TotalBalanceCents,
          ConvertedAmount = (Int64)(Decimal)(this.ConvertedAmount * 100),

          AutomaticUnlock = AutoConversion,
          ReadyToUnlock = ReadyToUnlock,

          LockPercentage = (Int64)(GetLockPercentage() * 100)
        };
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
      // Reached only after an exception has been logged, in which case the caller gets an empty
      // data object instead of an error.
      return new AccountPromotionLockData();
    }
    /// <summary>
    /// Gets the value of Non Redeemable Played
    /// </summary>
    /// <returns></returns>
    public Decimal GetValueNRePlayed()
    {
      // The mapper fills this from Played, so it is the total of ACP_PLAYED.
      return NonRedeemablePlayed;
    }

    /// <summary>
    /// Gets the value of Redeemable Played
    /// </summary>
    /// <returns></returns>
    public Decimal GetValueRePlayed()
    {
      return RedeemablePlayed;
    }

    /// <summary>
    /// Gets the converted amount
    /// </summary>
    /// <returns></returns>
    public Decimal GetValueRedeemed()
    {
      return ConvertedAmount;
    }

    /// <summary>
    /// Gets the value of Balance
    /// </summary>
    /// <returns></returns>
    public Decimal GetValueBalance()
    {
      return GetValueBalance(false);
    }

    /// <summary>
    /// Returns how much balance is still missing. The target is the larger of BalanceAmount and
    /// (rewards, plus MinCashIn when IncludeRecharge) × BalanceFactor. For example, with rewards
    /// 10, factor 3, amount 20 and Balance 25, the factored target of 30 wins and the result is 5.
    /// With negatives disallowed, the result is clamped at zero.
    /// </summary>
    public Decimal GetValueBalance(Boolean AllowNegatives)
    {
      Decimal _value;
      _value = 0;

      Decimal _withIncludeRecharge = RewardsTotal;

      if (IncludeRecharge)
        _withIncludeRecharge += MinCashIn;

      // Checked before any target is computed. GetBalance has no such case, so the lock percentage
      // still uses the factor as a plain number.
      if (BalanceFactor == 99999)
      {
        return int.MaxValue;
      }

      // When the two values are equal, the else branch takes BalanceAmount, which gives the same
      // target. If neither target is positive, the remaining value stays 0.
      if (_withIncludeRecharge * BalanceFactor > BalanceAmount)
      {
        _value = _withIncludeRecharge * BalanceFactor - Balance;
      }
      else if (BalanceAmount > 0)
      {
        _value = BalanceAmount - Balance;
      }

      if (!AllowNegatives)
      {
        _value = _value < 0 ? 0 : _value;
      }

      return _value;
    }
    /// <summary>
    /// Gets the balance
    /// </summary>
    /// <returns></returns>
    public decimal GetBalance()
    {
      Decimal _value;
      _value = 0;

      Decimal _withIncludeRecharge = RewardsTotal;

      if (IncludeRecharge)
        _withIncludeRecharge += MinCashIn;

      if (_withIncludeRecharge * BalanceFactor > BalanceAmount)
      {
        _value = _withIncludeRecharge * BalanceFactor;

      }
      else if (BalanceAmount > 0)
      {
        _value = BalanceAmount;

      }

      return _value;
    }

    /// <summary>
    /// Gets the value of CoinIn
    /// </summary>
    /// <returns></returns>
    public Decimal GetValueCoinIn()
    {
      return GetValueCoinIn(false);
    }

    /// <summary>
    /// Returns the weighted coin-in still missing against the larger of CoinInAmount and
    /// CoinInFactor × (rewards, plus MinCashIn when IncludeRecharge). For example, with rewards 10,
    /// factor 5, amount 40 and TotalPlayedWeighted 30, the result is 50 − 30 = 20. Unlike the
    /// balance case, the else branch has no positive-amount guard, so when both settings are zero
    /// the result is −TotalPlayedWeighted before clamping.
    /// </summary>
    public Decimal GetValueCoinIn(Boolean AllowNegatives)
    {
      Decimal _value;
      _value = 0;

      Decimal _withIncludeRecharge = RewardsTotal;

      if (IncludeRecharge)
        _withIncludeRecharge += MinCashIn;

      if (CoinInFactor * _withIncludeRecharge > CoinInAmount)
      {
        _value = CoinInFactor * _withIncludeRecharge - TotalPlayedWeighted;
      }
      else
      {
        _value = CoinInAmount - TotalPlayedWeighted;
      }

      if (!AllowNegatives)
      {
        _value = _value < 0 ? 0 : _value;
      }

      return _value;
    }

    /// <summary>
    /// Gets the value of Plays
    /// </summary>
    /// <returns></returns>
    public Int32 GetValuePlays()
    {
      return GetValuePlays(false);
    }

    /// <summary>
    /// Counts the plays still needed: with Plays 100 and TotalPlays 60 this is 40. Clamped at zero
    /// unless negatives are allowed.
    /// </summary>
    public Int32 GetValuePlays(Boolean AllowNegatives)
    {
      Int32 _value = 0;

      _value = Plays - TotalPlays;

      if (!AllowNegatives)
      {
        _value = _value < 0 ? 0 : _value;
      }

      return _value;
    }

    /// <summary>
    /// Gets the value of Average Bet
    /// </summary>
    /// <returns></returns>
    public Decimal GetValueAverageBet()
    {
      return GetValueAverageBet(false);
    }

    /// <summary>
    /// AverageBetCalc comes from the mapper, or from SetAndCalculateLockPercentage when that has
    /// been called. The result is clamped at zero unless negatives are allowed.
    /// </summary>
    public Decimal GetValueAverageBet(Boolean AllowNegatives)
    {
      Decimal _value;
      _value = 0;

      _value = AverageBet - AverageBetCalc;

      if (!AllowNegatives)
      {
        _value = _value < 0 ? 0 : _value;
      }

      return _value;
    }

    /// <summary>
    /// Get Max Redeemable Award
    /// </summary>
    /// <returns></returns>
    public Decimal GetValueMaxRedeemable(Decimal credit)
    {
      return GetValueMaxRedeemable(credit, true);
    }

    /// <summary>
    /// Get Max Redeemable Award
    /// </summary>
    /// <returns></returns>
    public Decimal GetValueMaxRedeemable(Decimal credit, Boolean ShowZeroWhenDisabled)
    {
      Decimal _value = ShowZeroWhenDisabled ? 0 : credit;

      if (MaxPayableFactorEnabled && MaxPayableAmountEnabled)
      {
        if (MaxPayableFactor * credit <= MaxPayableAmount)
        {
          _value = MaxPayableFactor * credit;
        }
        else
        {
          _value = MaxPayableAmount;
        }
      }
      else if (MaxPayableFactorEnabled)
      {
        _value = MaxPayableFactor * credit;
      }
      else if (MaxPayableAmountEnabled)
      {
        _value = MaxPayableAmount;
      }

      _value = _value < 0 ? 0 : _value;

      return _value;
    }

    /// <summary>
    /// Get Min Payable Award
    /// </summary>
    /// <returns></returns>
    public Decimal GetValueMinPayable(Decimal PrizeAmount)
    {
      // Returns the larger of the two values, so a caller's check of the form amount <
      // GetValueMinPayable(amount) is true only when MinPayableAmount is above that amount.
      return Math.Max(MinPayableAmount, PrizeAmount);
    }

    /// <summary>
    /// Get Lock Percentage
    /// </summary>
    /// <returns></returns>
    public String GetLockPercentageStr()
    {
      // The rounded decimal is turned into text by ordinary string concatenation, so the decimal
      // separator follows the current culture.
      return GetLockPercentage() + "%";
    }

    /// <summary>
    /// Reads the stored LockPercentage; it does not recompute from the current progress.
    /// </summary>
    public Decimal GetLockPercentage()
    {
      return Math.Round(LockPercentage, 2);
    }

    /// <summary>
    /// The four progress properties keep the caller's values after this call, so any later
    /// ReadyToUnlock or remaining-value calls on this instance use them.
    /// </summary>
    public Decimal SetAndCalculateLockPercentage(Currency balance, Int32 totalPlays, Currency totalPlayedWeighted, Currency averageBet)
    {
      Balance = balance;
      TotalPlays = totalPlays;
      TotalPlayedWeighted = totalPlayedWeighted;
      AverageBetCalc = averageBet;

      return CalculateLockPercentage();
    }

    /// <summary>
    /// Each active condition adds a score from 0 to 100. The sum is averaged over the active
    /// conditions, capped at 100, rounded to two decimals and floored at 0. For example, balance at
    /// 50 and plays at 100 average to 75. With no active condition the result is 0. The result is
    /// returned but not stored in LockPercentage.
    /// </summary>
    public Decimal CalculateLockPercentage()
    {
      Decimal _percentage;
      _percentage = 0;
      int _active_values = 0;

      // Balance
      if (IsActiveBalance())
      {
        _active_values++;
        // Once nothing remains (GetValueBalance returns 0), div is false and the condition scores
        // a full 100, even if the ratio would be lower.
        _percentage += CalculatePercentage(GetValueBalance() > 0, Balance, GetBalance());
      }

      // Plays
      if (IsActivePlays())
      {
        _active_values++;
        // Always divides; IsActivePlays guarantees that Plays is above zero. TotalPlays beyond
        // Plays is capped at 100.
        _percentage += CalculatePercentage(true, TotalPlays, Plays);
      }

      // Average Bet
      if (IsActiveAverageBet())
      {
        _active_values++;
        _percentage += CalculatePercentage(GetValueAverageBet() > 0, AverageBetCalc, AverageBet);
      }

      // Coin In
      if (IsActiveCoinIn())
      {
        _active_values++;

        // The coin-in target, chosen the same way as in GetValueCoinIn, serves as the denominator
        // for weighted played progress.
        Decimal _value = CalculateCoinInAmount();

        _percentage += CalculatePercentage(GetValueCoinIn() > 0, TotalPlayedWeighted, _value);
      }

      if (_active_values > 0)
      {
        //Average
        _percentage = (_percentage / _active_values);

        //Percentage Bounder
        _percentage = Math.Round(_percentage > 100 ? 100 : _percentage, 2);

        _percentage = (_percentage < 0) ? 0 : _percentage;
      }

      return _percentage;
    } // CalculateLockPercentage

    /// <summary>
    /// Returns the larger of CoinInAmount and CoinInFactor × (rewards plus MinCashIn when
    /// IncludeRecharge).
    /// </summary>
    private decimal CalculateCoinInAmount()
    {
      decimal _withIncludeRecharge = this.RewardsTotal;

      if (IncludeRecharge)
        _withIncludeRecharge += MinCashIn;

      if (CoinInFactor * _withIncludeRecharge > CoinInAmount)
        return CoinInFactor * _withIncludeRecharge;

      return CoinInAmount;
    }

    /// <summary>
    /// Gives valueA / ValueB as a percentage, capped at 100. For example, 30 / 40 gives 75. A false
    /// div returns 100, and a zero denominator returns 0.
    /// </summary>
    private Decimal CalculatePercentage(Boolean div, Decimal valueA, Decimal ValueB)
    {
      Decimal _percentage;
      _percentage = 0;

      _percentage = div ? ValueB != 0 ? valueA / ValueB : 0 : 1;
      _percentage = _percentage > 1 ? 1 : _percentage;

      return _percentage * 100;
    }

    /// <summary>
    /// A coin-in condition counts when either its factor or its fixed amount is set; the same
    /// applies to balance below.
    /// </summary>
    public Boolean IsActiveCoinIn()
    {
      return CoinInFactor > 0 || CoinInAmount > 0;
    }

    public Boolean IsActivePlays()
    {
      return Plays > 0;
    }

    public Boolean IsActiveAverageBet()
    {
      return AverageBet > 0;
    }

    public Boolean IsActiveBalance()
    {
      return BalanceFactor > 0 || BalanceAmount > 0;
    }

    /// <summary>
    /// Passes both flags as true, so the list holds at most one id: the first ordered lock, and
    /// only if it is ready to unlock.
    /// </summary>
    public Boolean GetPromotionsReadyToUnlock(Int64 accountId, out List<Int64> AccountPromotionsWithLock, SqlTransaction SqlTrx)
    {
      return GetPromotionsWithLock(accountId, true, true, out AccountPromotionsWithLock, SqlTrx);
    }

    /// <summary>
    /// Asks a fresh instance for the first ordered locked promotion, with no readiness filter, so
    /// at most one entry results. This instance's own state is not used. If the lookup fails, it
    /// logs the error and iterates the empty list that the lookup initialised, then still returns
    /// true. Each id is reloaded in SqlTrx and converted with a zero account total.
    /// </summary>
    public Boolean GetPromotionsWithLock(Int64 accountId, out List<AccountPromotionLockData> AccountPromotionsWithLock, SqlTransaction SqlTrx)
    {
      AccountPromotionsWithLock = new List<AccountPromotionLockData>();

      try
      {
        List<Int64> _account_promotions_with_lock;

        if (!new AccountPromotionLock().GetPromotionsWithLock(accountId, false, true,
                                                              out _account_promotions_with_lock, SqlTrx))
        {
          Log.Error(String.Format("GetPromotionsWithLock.Process: Error on get AccountPromotions with lock. AccountId={0}", accountId));
        }

        foreach (Int64 _apl_unique in _account_promotions_with_lock)
        {
          AccountPromotionsWithLock.Add(new AccountPromotionLock(_apl_unique, SqlTrx).ToAccountPromotionData());
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Selects the unique ids of the account's active, lock-enabled promotions that are inside
    /// their activation, expiration and finish dates. It orders them by stored lock percentage
    /// (highest first), then by expiration (earliest first, with no expiration sorting as 1000 days
    /// ahead), then by id. Each id is then loaded as a full instance, and kept only if
    /// OnlyReadyToUnLock is false or the instance is ReadyToUnlock. SQL errors are logged as
    /// warnings and other errors as exceptions; both return false.
    /// </summary>
    public Boolean GetPromotionsWithLock(Int64 accountId, Boolean OnlyReadyToUnLock, Boolean OnlyFirstPromoWithLock, out List<Int64> AccountPromotionsWithLock, SqlTransaction SqlTrx)
    {
      AccountPromotionLock _account_promotion;
      List<Int64> _account_promotions = new List<Int64>();
      AccountPromotionsWithLock = new List<Int64>();

      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();
        _sb.AppendLine("SELECT	      ACP_UNIQUE_ID                                   ");
        _sb.AppendLine("FROM	      ACCOUNT_PROMOTIONS                              ");
        _sb.AppendLine("  INNER JOIN  PROMOTIONS P ON PM_PROMOTION_ID = ACP_PROMO_ID  ");
        // Null expiration, finish or activation dates make their conditions pass: a null
        // activation compares GETDATE() with itself, a null expiration or finish stands a day
        // ahead of it.
        _sb.AppendLine("WHERE         GETDATE() <  ISNULL(ACP_EXPIRATION, GETDATE() + 1)  ");
        _sb.AppendLine("          AND GETDATE() <  ISNULL(PM_DATE_FINISH, GETDATE() + 1)  ");
        _sb.AppendLine("          AND GETDATE() >= ISNULL(ACP_ACTIVATION, GETDATE())  ");
        _sb.AppendLine("          AND ACP_STATUS       = @pStatusActive               ");
        _sb.AppendLine("          AND ACP_LOCK_ENABLED = @pLockEnabled                ");
        _sb.AppendLine("          AND ACP_ACCOUNT_ID   =  @pAccountId                 ");
        _sb.AppendLine("  ORDER BY ACP_LOCK_ENABLED DESC, ACP_LOCK_PERCENTAGE DESC, ISNULL(ACP_EXPIRATION, GETDATE()+1000) ASC, ACP_UNIQUE_ID ASC "); 

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = accountId;
          _cmd.Parameters.Add("@pStatusActive", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.ACTIVE;
          _cmd.Parameters.Add("@pLockEnabled", SqlDbType.Bit).Value = true;

          // The reader is disposed before the per-id loads below run their own commands on the
          // same connection and transaction.
          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            // For each promotion
            while (_reader.Read())
            {
              // Checked before adding, so with OnlyFirstPromoWithLock the loop reads one more row
              // and then stops, keeping the first non-null id.
              if (OnlyFirstPromoWithLock && _account_promotions.Count > 0)
              {
                break;
              }
              // Rows with a null id are skipped and do not count as the first promotion.
              if (!_reader.IsDBNull(0))
              {
                _account_promotions.Add(_reader.GetInt64(0));
              }
            }
          }

          foreach (Int64 _apl_unique in _account_promotions)
          {
            _account_promotion = new AccountPromotionLock(_apl_unique, SqlTrx);

            if (!OnlyReadyToUnLock || _account_promotion.ReadyToUnlock)
            {
              AccountPromotionsWithLock.Add(_apl_unique);
            }
          }
        }

        return true;
      }
      catch (SqlException _sql_ex)
      {
        Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number.ToString()
                          + ". " + _sql_ex.Message.ToString()
                          + " *** Details: \r\n" + _sql_ex.StackTrace + "\r\n");
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // GetPromotionsWithLock

    /// <summary>
    /// Discards the final balance that the full overload produces.
    /// </summary>
    public Boolean ProcessUnlock(SqlTransaction sqlTransaction)
    {
      MultiPromos.AccountBalance _final_balance;

      return ProcessUnlock(out _final_balance, sqlTransaction);
    } // ProcessUnlock

    /// <summary>
    /// Wraps this lock's payable amount as the expected not-redeemable value of a single lock.
    /// Activation must then return exactly one won lock, and if the expected TotalBalance is
    /// positive it must match. The call uses no won-lock deduction, the default session and the
    /// default track data.
    /// </summary>
    public Boolean ProcessUnlock(out MultiPromos.AccountBalance FinalBalance, SqlTransaction sqlTransaction)
    {
      List<MultiPromos.AccountBalance> _list_to_be_converted_balances;

      _list_to_be_converted_balances = new List<MultiPromos.AccountBalance>() { new MultiPromos.AccountBalance() { PromoNotRedeemable = CalculatePromoRedeemable() } };

      return ProcessUnlock(AccountId, 0, _list_to_be_converted_balances, null, string.Empty, out FinalBalance, sqlTransaction);
    }

    /// <summary>
    /// Steps run in order on one transaction, and any failed step returns false at once with no
    /// undo of its own. The steps are: read the initial balance, obtain the won locks, validate
    /// them against toBeConvertedBalances, and then for each lock update the balance, set activity,
    /// save a movement and mark the conversion. One cashier movement for the total comes last.
    /// </summary>
    public Boolean ProcessUnlock(Int64 accountId, Decimal wonLock, List<MultiPromos.AccountBalance> toBeConvertedBalances, CashierSessionInfo sessionInfo, String externalTrackData, out MultiPromos.AccountBalance FinalBalance, SqlTransaction sqlTransaction)
    {
      // In multi site, FinalBalance is the balance of the account in the site
      // without considering the not redeemable amounts in the center.
      FinalBalance = new MultiPromos.AccountBalance();

      MultiPromos.AccountBalance _initial_balance;
      MultiPromos.AccountBalance _total_won_locks;
      CashierSessionInfo _session_info;
      Int32 _promo_won_locks_count;
      List<Int64> _promo_won_locks;
      Int64 _current_seq_id;

      // Init amounts
      if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance(accountId, MultiPromos.AccountBalance.Zero, out _initial_balance, out _current_seq_id, sqlTransaction))
      {
        return false;
      }

      List<MultiPromos.AccountBalance> _promo_won_locks_balance;
      // Returns the won-lock balances together with their unique ids in _promo_won_locks. The loop
      // below pairs the two by position, so they must be index-aligned.
      if (!WELVOLIA.CommonA.MultiPromos.Trx_AccountPromotionsAction(AccountPromotionsAction.ACTIVATE_PROMOTIONS_BY_TYPE,
                                                   accountId,
                                                   out _promo_won_locks_balance,
                                                   out _promo_won_locks_count,
                                                   out _promo_won_locks,
                                                   sqlTransaction))
      {
        return false;
      }

      // An empty expected list skips validation; otherwise it must have one entry per won lock.
      if (toBeConvertedBalances.Count > 0 && toBeConvertedBalances.Count != _promo_won_locks_balance.Count)
      {
        return false;
      }

      _total_won_locks = new MultiPromos.AccountBalance();

      // Totals are summed before the loop below changes any sign, so the cashier movement uses
      // each lock's original PromoNotRedeemable.
      for (int i = 0; i < _promo_won_locks_balance.Count; i++)
      {
        _total_won_locks += _promo_won_locks_balance[i];

        // Null entries, or entries whose TotalBalance is not positive, are not compared; any other
        // mismatch with the activated balance aborts the unlock.
        if (toBeConvertedBalances.Count > 0
          && toBeConvertedBalances[i] != null
          && toBeConvertedBalances[i].TotalBalance > 0
          && _promo_won_locks_balance[i].TotalBalance != toBeConvertedBalances[i].TotalBalance)
        {
          return false;
        }
      }

      // Without a caller session, the system cashier session for the gaming-hall user type is used
      // for both movement tables.
      _session_info = (sessionInfo != null) ? sessionInfo : Cashier.GetSystemCashierSessionInfo(GU_USER_TYPE.SYS_GAMING_HALL);

      // Only the locked amounts have to be converted
      Int32 _row = 0;
      foreach (MultiPromos.AccountBalance _promo_won_lock_balance in _promo_won_locks_balance)
      {
        // Reloads the won lock by its unique id to get its own Balance, which is removed from the
        // not-redeemable part.
        AccountPromotionLock _account_info = new AccountPromotionLock(_promo_won_locks[_row], sqlTransaction);
        // 1. Redeemable
        _promo_won_lock_balance.PromoRedeemable = _promo_won_lock_balance.PromoNotRedeemable - wonLock;

        _promo_won_lock_balance.PromoNotRedeemable = -_account_info.Balance;

        if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance(accountId, _promo_won_lock_balance, out FinalBalance, sqlTransaction))
        {
          return false;
        }

        // Flips the sign back so that the account movement records a positive not-redeemable
        // amount; this also changes the list element in place.
        _promo_won_lock_balance.PromoNotRedeemable = -_promo_won_lock_balance.PromoNotRedeemable;

        // Activity
        if (!WELVOLIA.CommonA.MultiPromos.Trx_SetActivity(accountId, sqlTransaction))
        {
          return false;
        }

        // Insert Movements 
        AccountMovementsTable _acct_movements;
        _acct_movements = new AccountMovementsTable(_session_info);
        // Records the total before and after, the not-redeemable and redeemable amounts, and the
        // lock's unique id as text.
        _acct_movements.Add(0, accountId, MovementType.LockWon, _initial_balance.TotalBalance, _promo_won_lock_balance.PromoNotRedeemable, _promo_won_lock_balance.PromoRedeemable, FinalBalance.TotalBalance, _account_info.UniqueId.ToString());
        if (!_acct_movements.Save(sqlTransaction))
        {
          return false;
        }

        // The next lock's movement starts from the balance this one left.
        _initial_balance = FinalBalance;

        // Stores the redeemable amount just credited as the converted amount of this lock.
        if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountPromotionConverted(_promo_won_lock_balance.PromoRedeemable, _account_info.UniqueId, sqlTransaction))
        {
          return false;
        }

        _row++;
      }

      if (String.IsNullOrEmpty(externalTrackData))
      {
        // Substituted when no external track data is given, so the cashier movement always carries
        // a value.
        externalTrackData = "9999";
      }

      // Insert Cashier Movements 
      CashierMovementsTable _cashier_movements;
      _cashier_movements = new CashierMovementsTable(_session_info);
      // A single LOCK_WON cashier movement covers all the won locks together, using the summed
      // not-redeemable amount.
      _cashier_movements.Add(0, CASHIER_MOVEMENT.LOCK_WON, _total_won_locks.PromoNotRedeemable, accountId, externalTrackData);
      if (!_cashier_movements.Save(sqlTransaction))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Uses the lock's current Balance as the starting amount.
    /// </summary>
    public Decimal CalculatePromoRedeemable()
    {
      return CalculatePromoRedeemable(Balance);
    }

    /// <summary>
    /// When AwardedPromotionDiscounted is set, the rewards are removed first. An amount below
    /// MinPayableAmount returns that minimum. Otherwise the amount is capped by the max payable
    /// rule. For example, Balance 120 with rewards 40 and discounting gives 80; with factor 1.5
    /// enabled the limit is 60, so 60 is returned. Capping also writes the limit into
    /// MaxPayableAmount, so later calls on this instance see the changed value.
    /// </summary>
    public Decimal CalculatePromoRedeemable(Decimal PromoRedeemable)
    {
      // Not count rewards if awarded promotion discounted.
      if (AwardedPromotionDiscounted)
      {
        PromoRedeemable -= RewardsTotal;
      }

      // Get min payable amount
      if (PromoRedeemable < GetValueMinPayable(PromoRedeemable))
      {
        Misc.WriteLog(String.Format("CalculatePromoRedeemable -> PromoRedeemable updated to {0} - reason -> less than min payable", MinPayableAmount), Log.Type.Error);
        // The minimum is returned without the maximum check below.
        return MinPayableAmount;
      }

      // With any max rule enabled, the cap is computed from the rewards total. With none enabled,
      // the base is the amount itself, and GetValueMaxRedeemable(..., false) returns it unchanged,
      // so no cap applies.
      Decimal _limit_max_to_pay = (MaxPayableFactorEnabled || MaxPayableAmountEnabled) ? RewardsTotal : PromoRedeemable;

      // Get and update max payable amount for those that gain more than max payable
      if (PromoRedeemable > GetValueMaxRedeemable(_limit_max_to_pay, false))
      {
        MaxPayableAmount = GetValueMaxRedeemable(_limit_max_to_pay, false);
        Misc.WriteLog(String.Format("CalculatePromoRedeemable -> PromoRedeemable updated to {0} - reason -> more than max payable", MaxPayableAmount), Log.Type.Error);
        return MaxPayableAmount;
      }

      return PromoRedeemable;
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// Get SQL Query for AccountPromotionLock
    /// </summary>
    /// <returns></returns>
    private String GetAccountPromotionLock_Query()
    {
      StringBuilder _sb;

      _sb = new StringBuilder();

      _sb.AppendLine(" SELECT PM_PROMOTION_ID                                                 ");
      _sb.AppendLine("      , ACP_ACCOUNT_ID                                                  ");
      _sb.AppendLine("      , ACP_UNIQUE_ID                                                   ");
      _sb.AppendLine("      , ACP_LOCK_ENABLED                                                ");
      _sb.AppendLine("      , ACP_LOCK_BALANCE_FACTOR                                         ");
      _sb.AppendLine("      , ACP_LOCK_BALANCE_AMOUNT                                         ");
      _sb.AppendLine("      , ACP_LOCK_COIN_IN_FACTOR                                         ");
      _sb.AppendLine("      , ACP_LOCK_COIN_IN_AMOUNT                                         ");
      _sb.AppendLine("      , ACP_LOCK_AVERAGE_BET                                            ");
      _sb.AppendLine("      , ACP_LOCK_PLAYS                                                  ");
      _sb.AppendLine("      , ACP_LOCK_MAX_PAYABLE_FACTOR                                     ");
      _sb.AppendLine("      , ACP_LOCK_MAX_PAYABLE_AMOUNT                                     ");
      _sb.AppendLine("      , ACP_LOCK_MAX_PAYABLE_FACTOR_ENABLED                             ");
      _sb.AppendLine("      , ACP_LOCK_MAX_PAYABLE_AMOUNT_ENABLED                             ");
      _sb.AppendLine("      , ACP_ACTIVATION                                                  ");
      _sb.AppendLine("      , PM_DATE_FINISH                                                  ");
      _sb.AppendLine("      , ACP_BALANCE                                                     ");
      _sb.AppendLine("      , ACP_MIN_CASH_IN_REWARD                                          ");
      _sb.AppendLine("      , ACP_WEIGHTS_ID                                                  ");
      _sb.AppendLine("      , ACP_PLAYED                                                      ");
      _sb.AppendLine("      , ACP_TOTAL_PLAYED_WEIGHTED                                       ");
      _sb.AppendLine("      , ACP_TOTAL_WON_WEIGHTED                                          ");
      _sb.AppendLine("      , ACP_TOTAL_PLAYS                                                 ");
      _sb.AppendLine("      , ACP_REDEEMABLE_PLAYED                                           ");
      _sb.AppendLine("      , ACP_LOCK_MIN_PAYABLE_AMOUNT                                     ");
      _sb.AppendLine("      , ACP_AWARDED_PROMOTION_DISCOUNTED                                ");
      _sb.AppendLine("      , ACP_CONVERTED_AMOUNT                                            ");
      _sb.AppendLine("      , PM_NAME                                                         ");
      _sb.AppendLine("      , ACP_AUTO_CONVERSION                                             ");
      _sb.AppendLine("      , ACP_LOCK_PERCENTAGE                                             ");
      _sb.AppendLine("      , ACP_INCLUDE_RECHARGE                                            ");
      _sb.AppendLine("      , ACP_MIN_CASH_IN                                                 ");
      _sb.AppendLine("      , ACP_MIN_SPENT                                                   ");
      _sb.AppendLine("      , ACP_MIN_SPENT_REWARD                                            ");
      _sb.AppendLine("      , ACP_NUM_TOKENS                                                  ");
      _sb.AppendLine("      , ACP_NUM_USED_TOKENS                                             ");
      _sb.AppendLine("      , ACP_TOKEN_REWARD                                                ");
      _sb.AppendLine(" FROM       ACCOUNT_PROMOTIONS                                          ");
      _sb.AppendLine(" INNER JOIN PROMOTIONS ON PM_PROMOTION_ID = ACP_PROMO_ID                ");
      _sb.AppendLine("         WHERE  ACP_UNIQUE_ID  = @pUniqueId                             ");

      return _sb.ToString();
    }

    /// <summary>
    /// Get Account Promotion Lock Data from db
    /// </summary>
    /// <param name="UniqueId"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    private Boolean DB_GetAccountPromotionLockData(Int64 UniqueId, SqlTransaction SqlTrx)
    {
      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(GetAccountPromotionLock_Query(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pUniqueId", SqlDbType.BigInt).Value = UniqueId;

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            if (_reader.Read())
            {
              if (!DB_AccountPromotionLockDataMapper(_reader))
              {
                PromotionId = 0;
                return false;
              }
            }
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("AccountPromotionLock.DB_GetAccountPromotionLockData -> UniqueId: {0}", UniqueId));
        Log.Exception(_ex);
      }

      return false;
    } // DB_GetAccountPromotionLockData

    /// <summary>
    /// Maps SqlReader to Account Promotion Lock Data
    /// </summary>
    /// <param name="SqlReader"></param>
    /// <returns></returns>
    private Boolean DB_AccountPromotionLockDataMapper(SqlDataReader SqlReader)
    {
      try
      {
        PromotionId = SqlReader[0] == DBNull.Value ? 0 : SqlReader.GetInt64(0);
        AccountId = SqlReader[1] == DBNull.Value ? 0 : SqlReader.GetInt64(1);
        UniqueId = SqlReader[2] == DBNull.Value ? 0 : SqlReader.GetInt64(2);
        Name = (SqlReader[DB_NAME] == DBNull.Value) ? "" : SqlReader.GetString(DB_NAME);
        // Lock and max-payable flags are read as integers greater than zero, while the later flags
        // are read as SQL bit columns.
        Enabled = SqlReader[3] != DBNull.Value && SqlReader.GetInt32(3) > 0;
        BalanceFactor = SqlReader[4] == DBNull.Value ? 0 : SqlReader.GetInt32(4);
        BalanceAmount = SqlReader[5] == DBNull.Value ? 0 : SqlReader.GetDecimal(5);
        CoinInFactor = SqlReader[6] == DBNull.Value ? 0 : SqlReader.GetInt32(6);
        CoinInAmount = SqlReader[7] == DBNull.Value ? 0 : SqlReader.GetDecimal(7);
        AverageBet = SqlReader[8] == DBNull.Value ? 0 : SqlReader.GetDecimal(8);
        Plays = SqlReader[9] == DBNull.Value ? 0 : SqlReader.GetInt32(9);
        MaxPayableFactorEnabled = SqlReader[DB_LOCK_MAX_PAYABLE_FACTOR_ENABLED] != DBNull.Value && SqlReader.GetInt32(DB_LOCK_MAX_PAYABLE_FACTOR_ENABLED) > 0;
        MaxPayableFactor = SqlReader[DB_LOCK_MAX_PAYABLE_FACTOR] == DBNull.Value ? 0 : SqlReader.GetDecimal(DB_LOCK_MAX_PAYABLE_FACTOR);
        MaxPayableAmountEnabled = SqlReader[DB_LOCK_MAX_PAYABLE_AMOUNT_ENABLED] != DBNull.Value && SqlReader.GetInt32(DB_LOCK_MAX_PAYABLE_AMOUNT_ENABLED) > 0;
        MaxPayableAmount = SqlReader[DB_LOCK_MAX_PAYABLE_AMOUNT] == DBNull.Value ? 0 : SqlReader.GetDecimal(DB_LOCK_MAX_PAYABLE_AMOUNT);
        MinPayableAmount = SqlReader[DB_LOCK_MIN_PAYABLE_AMOUNT] == DBNull.Value ? 0 : SqlReader.GetDecimal(DB_LOCK_MIN_PAYABLE_AMOUNT);
        StartDate = SqlReader[DB_ACP_ACTIVATION] == DBNull.Value ? DateTime.MinValue : SqlReader.GetDateTime(DB_ACP_ACTIVATION);
        EndDate = SqlReader[DB_PM_DATE_FINISH] == DBNull.Value ? DateTime.MaxValue : SqlReader.GetDateTime(DB_PM_DATE_FINISH);
        Balance = SqlReader[DB_BALANCE] == DBNull.Value ? 0 : SqlReader.GetDecimal(DB_BALANCE);
        MinCashInReward = SqlReader[DB_MIN_CASH_IN_REWARD] == DBNull.Value ? 0 : SqlReader.GetDecimal(DB_MIN_CASH_IN_REWARD);
        WeightsId = SqlReader[DB_WEIGHTS_ID] == DBNull.Value ? 0 : SqlReader.GetInt32(DB_WEIGHTS_ID);
        Played = SqlReader[DB_ACP_PLAYED] == DBNull.Value ? 0 : SqlReader.GetDecimal(DB_ACP_PLAYED);
        AwardedPromotionDiscounted = SqlReader[DB_AWARDED_PROMOTION_DISCOUNTED] != DBNull.Value && SqlReader.GetBoolean(DB_AWARDED_PROMOTION_DISCOUNTED);
        ConvertedAmount = SqlReader[DB_CONVERTED_AMOUNT] == DBNull.Value ? 0 : SqlReader.GetDecimal(DB_CONVERTED_AMOUNT);
        TotalPlayedWeighted = SqlReader[DB_TOTAL_PLAYED_WEIGHTED] == DBNull.Value ? 0 : SqlReader.GetDecimal(DB_TOTAL_PLAYED_WEIGHTED);
        TotalWonWeighted = SqlReader[DB_TOTAL_WON_WEIGHTED] == DBNull.Value ? 0 : SqlReader.GetDecimal(DB_TOTAL_WON_WEIGHTED);
        TotalPlays = SqlReader[DB_TOTAL_PLAYS] == DBNull.Value ? 0 : SqlReader.GetInt32(DB_TOTAL_PLAYS);
        RedeemablePlayed = SqlReader[DB_REDEEMABLE_PLAYED] == DBNull.Value ? 0 : SqlReader.GetDecimal(DB_REDEEMABLE_PLAYED);
        // Not-redeemable played is taken straight from ACP_PLAYED.
        NonRedeemablePlayed = Played;
        AutoConversion = SqlReader[DB_AUTO_CONVERSION] != DBNull.Value && SqlReader.GetBoolean(DB_AUTO_CONVERSION);

        // Must come after TotalPlays, RedeemablePlayed and NonRedeemablePlayed are set. For
        // example, (30 + 70) / 20 plays gives an average of 5. Zero plays gives 0 instead of
        // dividing.
        AverageBetCalc = TotalPlays != 0 ? (RedeemablePlayed + NonRedeemablePlayed) / TotalPlays : 0;
        LockPercentage = SqlReader[DB_LOCK_PERCENTAGE] == DBNull.Value ? 0 : SqlReader.GetDecimal(DB_LOCK_PERCENTAGE);

        IncludeRecharge = SqlReader[DB_INCLUDE_RECHARGE] != DBNull.Value && SqlReader.GetBoolean(DB_INCLUDE_RECHARGE);

        MinCashIn = SqlReader[DB_MIN_CASH_IN] == DBNull.Value ? 0 : SqlReader.GetDecimal(DB_MIN_CASH_IN);
        MinSpent = SqlReader[DB_MIN_SPENT] == DBNull.Value ? 0 : SqlReader.GetDecimal(DB_MIN_SPENT);
        MinSpentReward = SqlReader[DB_MIN_SPENT_REWARD] == DBNull.Value ? 0 : SqlReader.GetDecimal(DB_MIN_SPENT_REWARD);

        NumTokens = SqlReader[DB_NUM_TOKENS] == DBNull.Value ? 0 : SqlReader.GetInt32(DB_NUM_TOKENS);
        NumTokensUsed = SqlReader[DB_NUM_USED_TOKENS] == DBNull.Value ? 0 : SqlReader.GetInt32(DB_NUM_USED_TOKENS);
        TokenReward = SqlReader[DB_TOKEN_REWARD] == DBNull.Value ? 0 : SqlReader.GetDecimal(DB_TOKEN_REWARD);
        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DB_AccountPromotionLockDataMapper
    #endregion
    /// <summary>
    /// Returns the larger of BalanceFactor × baseAmount and BalanceAmount: with factor 2, base 30
    /// and amount 50 the result is 60. When both settings are zero, the fixed value 0.0001 is
    /// returned instead of 0.
    /// </summary>
    public Currency CalculateWonlock(Currency baseAmount)
    {
      Currency wonLock = 0;

      if (this.BalanceFactor == 0 && this.BalanceAmount == 0)
      {
        wonLock = 0.0001m;
      }
      else if ((BalanceFactor * baseAmount) > BalanceAmount)
      {
        wonLock = BalanceFactor * baseAmount;
      }
      else
      {
        wonLock = BalanceAmount;
      }

      return wonLock;
    }


  }
}
