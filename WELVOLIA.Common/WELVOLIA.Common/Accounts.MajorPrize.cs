// Accounts: the look-back window of a chips purchase with cash out, the major prize record of
// a cash desk draw, and the maximum devolution with the chips purchase flag (its devolution check is
// the WELVOLIA.CommonA.Misc one).
using System;
using System.Data.SqlClient;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class Accounts
  {
    private const Int32 MAX_HOURS_OPERATION_CHECK = 99999;


    static public Boolean DB_SaveMajorPrize(Int64 OperationId, CardData Account, WithholdData Withhold, Result CashDeskDrawResult, SqlTransaction SqlTx)
    {
      try
      {
        Boolean[] _aux_iso_codes_with_holding;
        Boolean _is_major_prize = false;
        // The prize is recorded only when withholding applies and the gross prize counts as major.
        // Otherwise the method returns true without writing anything.
        if (Witholding.CheckWitholding(CashDeskDrawResult.CashPrizeMode.GrossPrize, out _is_major_prize, out _aux_iso_codes_with_holding))
        {
          if (_is_major_prize)
          {
            // When no withholding data is supplied, it is built from the account so that the major
            // prize can still be recorded.
            Withhold = Withhold == null ? new WithholdData(Account) : Withhold;
            // Copy witholding result
            TYPE_CASH_REDEEM _cash_redeem = new TYPE_CASH_REDEEM();
            // The prize and its three tax amounts are taken from the cash desk draw result, not
            // recomputed here.
            _cash_redeem.prize = CashDeskDrawResult.CashPrizeMode.GrossPrize;
            _cash_redeem.tax1 = CashDeskDrawResult.CashPrizeMode.Tax1.TaxAmount;
            _cash_redeem.tax2 = CashDeskDrawResult.CashPrizeMode.Tax2.TaxAmount;
            _cash_redeem.tax3 = CashDeskDrawResult.CashPrizeMode.Tax3.TaxAmount;

            if (!AccountsRedeem.DB_SaveMajorPrize(OperationId, Withhold, _cash_redeem, SqlTx))
            {
              Log.Error("AccountAddCredit.DB_SaveMajorPrize OpId=" + OperationId.ToString() + " CardId=" + Account.AccountId.ToString());
              return false;
            } // end if
          } // end if
        } //  end if

        return true;

      } // end try
      catch (Exception ex)
      {
        // Exceptions are logged and turned into false, so callers see one failure path.
        Log.Exception(ex);
        return false;
      }
    } // DB_SaveMajorPrize

    public static Boolean GetMaxDevolution(Int64 AccountId, Currency InitialCashIn, Boolean IsChipsPurchaseWithCashOut, out Currency MaxDevolution, SqlTransaction Trx)
    {
      MaxDevolution = 0;

      Currency _suma;

      // Prize compuation mode not to count initial cash, always 0.
      PrizeComputationMode _prize_computation_mode;
      _prize_computation_mode = (PrizeComputationMode)GeneralParam.GetInt32("Cashier", "PrizeComputationMode");

      // When prizes are computed without devolution, MaxDevolution is always 0.
      if (WELVOLIA.CommonA.Misc.PrizeComputationWithoutDevolution())
      {
        return true;
      }

      if (_prize_computation_mode == PrizeComputationMode.KeepCountingForever)
      {
        // In KeepCountingForever mode only the caller's initial cash-in is used, floored at 0, and
        // the database is not read.
        MaxDevolution = Math.Max(0, InitialCashIn);

        return true;
      }

      if (!SumLastHoursCashIn(AccountId, out _suma, IsChipsPurchaseWithCashOut, Trx))
      {
        return false;
      }

      // A chips purchase with cash out returns only the summed window. Other calls take the larger
      // of the initial cash-in and the sum, so recent cash-ins can raise the cap but never lower
      // it.
      if (IsChipsPurchaseWithCashOut)
      {
        MaxDevolution = _suma;
      }
      else
      {
        MaxDevolution = Math.Max(InitialCashIn, _suma);
      }

      return true;
    } // GetMaxDevolution
  } // Accounts
}
