using System;
using System.Collections.Generic;
using WELVOLIA.Common.GamingHall;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Generate the VoucherTerminalsCollectDetail Voucher
  /// </summary>
  public class VoucherTerminalsCollectDetail : WELVOLIA.CommonA.Voucher
  {
    /// <summary>
    /// Has no mode or transaction, so it only builds the totals block for a list of terminals.
    /// </summary>
    public VoucherTerminalsCollectDetail(List<GamingHallTerminalCollect> TerminalsToCollectAndRefill, Currency AddCashToCollectFromCashier)
    {
      this.LoadVoucher("VoucherTerminalsCollectDetail");
      LoadVoucherResources(TerminalsToCollectAndRefill, AddCashToCollectFromCashier);
    }

    /// <summary>
    /// From the data VoucherTerminalsCollectDetailFactory fills: the number of terminals, their totals collected
    /// and deposited, and the cash added from the cashier.
    /// </summary>
    public VoucherTerminalsCollectDetail(Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos.VoucherTerminalsCollectDetailDto VoucherInformation)
    {
      this.LoadVoucher("VoucherTerminalsCollectDetail");
      LoadVoucherResources(VoucherInformation.TotalTerminalCollected, VoucherInformation.TerminalTotalCollected, VoucherInformation.TerminalTotalDeposit, VoucherInformation.AddCashToCollectFromCashier);
    }

    private void LoadVoucherResources(List<GamingHallTerminalCollect> TerminalsToCollectAndRefill, Currency AddCashToCollectFromCashier)
    {
      Decimal _total_collected;
      Decimal _total_deposit;

      _total_collected = 0;
      _total_deposit   = 0;

      // An empty list gives zero collected and zero deposited, so the result is just the added
      // cash.
      foreach (GamingHallTerminalCollect _terminal in TerminalsToCollectAndRefill)
      {
        _total_collected += _terminal.DenominationsCollect.Total;
        _total_deposit   += _terminal.DenominationsRefill.Total;
      }

      LoadVoucherResources(TerminalsToCollectAndRefill.Count, _total_collected, _total_deposit, AddCashToCollectFromCashier);
    }

    private void LoadVoucherResources(Int32 TerminalsCount, Decimal TotalCollected, Decimal TotalDeposit, Currency AddCashToCollectFromCashier)
    {
      String _str;
      Decimal _total_collected;
      Decimal _total_deposit;
      Decimal _result;
      Decimal _amount_added;
      Decimal _total_amount;

      _total_collected = TotalCollected;
      _total_deposit   = TotalDeposit;
      _amount_added    = AddCashToCollectFromCashier;

      // Example: collected 500, refilled 200 and 50 added from the cashier gives a result of 300
      // and a total of 350. A negative result means more was refilled than collected.
      _result      = _total_collected - _total_deposit;
      _total_amount = _result + _amount_added;

      _str = Resource.String("STR_VOUCHER_TERMINAL_TOTAL_TERMINAL_COLLECTED") + ":";
      AddString("STR_VOUCHER_TERMINAL_TOTAL_TERMINAL_COLLECTED", _str);
      // Shows the number of terminals, not an amount.
      AddString("VOUCHER_TERMINAL_TOTAL_TERMINAL_COLLECTED", TerminalsCount.ToString());

      _str = Resource.String("STR_VOUCHER_TERMINAL_TOTAL_COLLECTED") + ":";
      AddString("STR_VOUCHER_TERMINAL_TOTAL_COLLECTED", _str);
      AddCurrency("VOUCHER_TERMINAL_TOTAL_COLLECTED", _total_collected);

      _str = Resource.String("STR_VOUCHER_TERMINAL_TOTAL_DEPOSIT") + ":";
      AddString("STR_VOUCHER_TERMINAL_TOTAL_DEPOSIT", _str);
      AddCurrency("VOUCHER_TERMINAL_TOTAL_DEPOSIT", _total_deposit);

      _str = Resource.String("STR_VOUCHER_TERMINAL_RESULT") + ":";
      AddString("STR_VOUCHER_TERMINAL_RESULT", _str);
      AddCurrency("VOUCHER_TERMINAL_RESULT", _result);

      _str = Resource.String("STR_VOUCHER_TERMINAL_AMOUNT_ADDED") + ":";
      AddString("STR_VOUCHER_TERMINAL_AMOUNT_ADDED", _str);
      AddCurrency("VOUCHER_TERMINAL_AMOUNT_ADDED", _amount_added);

      _str = Resource.String("STR_VOUCHER_TERMINAL_TOTAL_RESULT") + ":";
      AddString("STR_VOUCHER_TERMINAL_TOTAL_RESULT", _str);
      AddCurrency("VOUCHER_TERMINAL_TOTAL_RESULT", _total_amount);
    }
  }
}
