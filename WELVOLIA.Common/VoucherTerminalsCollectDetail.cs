/*
 * Builds the totals section of a terminal collection. It sums the collected and refilled
 * denomination totals over all terminals, takes the difference as the result, and adds the cash
 * the cashier contributed to get the final total. It then writes the terminal count and the five
 * figures, each with a colon-ended label. The constructor takes no transaction or mode and calls
 * the parameterless base constructor.
 */
using System;
using System.Collections.Generic;
using WELVOLIA.Common.GamingHall;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Generate the VoucherTerminalsCollectDetail Voucher
  /// </summary>
  public partial class VoucherTerminalsCollectDetail : WELVOLIA.CommonA.Voucher
  {
    public VoucherTerminalsCollectDetail(List<GamingHallTerminalCollect> TerminalsToCollectAndRefill, Currency AddCashToCollectFromCashier)
    {
      this.LoadVoucher("VoucherTerminalsCollectDetail");
      LoadVoucherResources(TerminalsToCollectAndRefill, AddCashToCollectFromCashier);
    }

    private void LoadVoucherResources(List<GamingHallTerminalCollect> TerminalsToCollectAndRefill, Currency AddCashToCollectFromCashier)
    {
      String _str;
      Decimal _total_collected;
      Decimal _total_deposit;
      Decimal _result;
      Decimal _amount_added;
      Decimal _total_amount;

      _total_collected = 0;
      _total_deposit   = 0;
      // The added cash is converted from Currency to Decimal so it can be summed with the terminal
      // totals.
      _amount_added    = AddCashToCollectFromCashier;

      // An empty list leaves both sums at 0, so the result is 0 and the final total equals the
      // added cash.
      foreach (GamingHallTerminalCollect _terminal in TerminalsToCollectAndRefill)
      {
        _total_collected += _terminal.DenominationsCollect.Total;
        _total_deposit   += _terminal.DenominationsRefill.Total;
      }

      // Example: two terminals collected 500 and 300 and were refilled with 200 and 100. Collected
      // is 800, deposit is 300 and result is 500. With 50 added, the final total is 550. A refill
      // larger than the collection gives a negative result.
      _result      = _total_collected - _total_deposit;
      _total_amount = _result + _amount_added;

      _str = Resource.String("STR_VOUCHER_TERMINAL_TOTAL_TERMINAL_COLLECTED") + ":";
      AddString("STR_VOUCHER_TERMINAL_TOTAL_TERMINAL_COLLECTED", _str);
      // The count shown is the number of list entries, including terminals that collected nothing.
      AddString("VOUCHER_TERMINAL_TOTAL_TERMINAL_COLLECTED", TerminalsToCollectAndRefill.Count.ToString());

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
