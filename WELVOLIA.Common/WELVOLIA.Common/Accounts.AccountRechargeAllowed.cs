// Accounts.AccountRechargeAllowed: the recharge limits of anonymous accounts (level 00), which
// DB_Recharge checks before it credits an anonymous account.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class Accounts
  {
    /// <summary>
    /// Whether the anonymous account may take a recharge of Amount: its not undone cash-ins, all of
    /// them and those of today's gaming day, counted and summed with this one, against the general
    /// params Account / Level00.MaxAllowedCashIn.Count, .Amount, Level00.MaxAllowedDailyCashIn.Count,
    /// .Amount (0 = no limit), and the amount against Level00.MinAllowedCashIn.Amount. False on a read error.
    /// </summary>
    public static Boolean AccountRechargeAllowed(Int64 AccountId, String ExternalTrackData, Int32 AccountLevel, Currency Amount,
                                                 SqlTransaction SqlTrx, out Boolean CashInIsAllowed, out RECHARGE_ERROR_CODE ErrorCode)
    {
      DataTable _all_cash_in;
      DataTable _today_cash_in;
      Int32 _max_count;
      Int32 _max_daily_count;
      Currency _max_amount;
      Currency _max_daily_amount;
      Currency _min_amount;

      CashInIsAllowed = false;
      ErrorCode = RECHARGE_ERROR_CODE.OK;

      try
      {
        // The limits are those of the account's level: "Level00" for the anonymous level 0.
        String _level_key = "Level" + AccountLevel.ToString("00") + ".";

        _max_count = GeneralParam.GetInt32("Account", _level_key + "MaxAllowedCashIn.Count", 0, 0, Int32.MaxValue);
        _max_amount = GeneralParam.GetCurrency("Account", _level_key + "MaxAllowedCashIn.Amount", 0);
        _max_daily_count = GeneralParam.GetInt32("Account", _level_key + "MaxAllowedDailyCashIn.Count", 0, 0, Int32.MaxValue);
        _max_daily_amount = GeneralParam.GetCurrency("Account", _level_key + "MaxAllowedDailyCashIn.Amount", 0);
        // Read as CommonRecharge reads it for its message.
        _min_amount = GeneralParam.GetInt32("Account", _level_key + "MinAllowedCashIn.Amount", 0, 0, Int32.MaxValue);

        GetCashInFromDate(AccountId, SqlDateTime.MinValue.Value, out _all_cash_in, SqlTrx);
        GetCashInFromDate(AccountId, WELVOLIA.CommonA.Misc.TodayOpening(), out _today_cash_in, SqlTrx);

        ErrorCode = CheckRechargeLimits(Amount, _all_cash_in.Rows.Count, SumCashInAmount(_all_cash_in),
                                        _today_cash_in.Rows.Count, SumCashInAmount(_today_cash_in),
                                        _max_count, _max_amount, _max_daily_count, _max_daily_amount, _min_amount);

        CashInIsAllowed = ErrorCode == RECHARGE_ERROR_CODE.OK;

        if (!CashInIsAllowed)
        {
          // ExternalTrackData only names the card in this warning: the limits are the account's, its cash-ins read by its id.
          Log.Warning(String.Format("AccountRechargeAllowed: Account {0} ({1}), amount {2}: {3}.", AccountId, ExternalTrackData, Amount, ErrorCode));
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // AccountRechargeAllowed

    /// <summary>
    /// The first limit the recharge breaks, OK when none: the count and amount of all the cash-ins,
    /// then of today's, each with this recharge; then the minimum amount. A limit of 0 is not checked.
    /// </summary>
    private static RECHARGE_ERROR_CODE CheckRechargeLimits(Currency Amount, Int32 Count, Currency Total, Int32 DailyCount, Currency DailyTotal,
                                                          Int32 MaxCount, Currency MaxAmount, Int32 MaxDailyCount, Currency MaxDailyAmount, Currency MinAmount)
    {
      if (MaxCount > 0 && Count + 1 > MaxCount)
      {
        return RECHARGE_ERROR_CODE.ERROR_ACCOUNT_GLOBAL_MAX_ALLOWED_CASH_IN_COUNT_EXCEEDED;
      }

      if (MaxAmount > 0 && Total + Amount > MaxAmount)
      {
        return RECHARGE_ERROR_CODE.ERROR_ACCOUNT_GLOBAL_MAX_ALLOWED_CASH_IN_AMOUNT_EXCEEDED;
      }

      if (MaxDailyCount > 0 && DailyCount + 1 > MaxDailyCount)
      {
        return RECHARGE_ERROR_CODE.ERROR_ACCOUNT_DAILY_MAX_ALLOWED_CASH_IN_COUNT_EXCEEDED;
      }

      if (MaxDailyAmount > 0 && DailyTotal + Amount > MaxDailyAmount)
      {
        return RECHARGE_ERROR_CODE.ERROR_ACCOUNT_DAILY_MAX_ALLOWED_CASH_IN_AMOUNT_EXCEEDED;
      }

      if (MinAmount > 0 && Amount < MinAmount)
      {
        return RECHARGE_ERROR_CODE.ERROR_ACCOUNT_MIN_ALLOWED_CASH_IN_AMOUNT_FALL_SHORT;
      }

      return RECHARGE_ERROR_CODE.OK;
    } // CheckRechargeLimits

    // The AMOUNT column of GetCashInFromDate summed; 0 without rows.
    private static Currency SumCashInAmount(DataTable CashIn)
    {
      Object _sum;

      _sum = CashIn.Compute("SUM(AMOUNT)", "");

      return (_sum == null || _sum == DBNull.Value) ? 0 : (Decimal)_sum;
    } // SumCashInAmount
  } // Accounts
}
