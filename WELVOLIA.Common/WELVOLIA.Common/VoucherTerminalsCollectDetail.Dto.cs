// VoucherTerminalsCollectDetail (part): the voucher built from the DTO that VoucherTerminalsCollectDetailFactory fills.
using System;

namespace WELVOLIA.Common
{
  public partial class VoucherTerminalsCollectDetail
  {
    /// <summary>
    /// From the data VoucherTerminalsCollectDetailFactory fills: the number of terminals, their totals collected
    /// and deposited, and the cash added from the cashier.
    /// </summary>
    public VoucherTerminalsCollectDetail(Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos.VoucherTerminalsCollectDetailDto VoucherInformation)
    {
      this.LoadVoucher("VoucherTerminalsCollectDetail");
      LoadVoucherResources(VoucherInformation.TotalTerminalCollected, VoucherInformation.TerminalTotalCollected, VoucherInformation.TerminalTotalDeposit, VoucherInformation.AddCashToCollectFromCashier);
    }

    // The same block as the list's, from the totals the factory has already added up.
    private void LoadVoucherResources(Int32 TerminalsCount, Decimal TotalCollected, Decimal TotalDeposit, Currency AddCashToCollectFromCashier)
    {
      String _str;
      Decimal _result;
      Decimal _total_amount;

      _result       = TotalCollected - TotalDeposit;
      _total_amount = _result + AddCashToCollectFromCashier;

      _str = Resource.String("STR_VOUCHER_TERMINAL_TOTAL_TERMINAL_COLLECTED") + ":";
      AddString("STR_VOUCHER_TERMINAL_TOTAL_TERMINAL_COLLECTED", _str);
      AddString("VOUCHER_TERMINAL_TOTAL_TERMINAL_COLLECTED", TerminalsCount.ToString());

      _str = Resource.String("STR_VOUCHER_TERMINAL_TOTAL_COLLECTED") + ":";
      AddString("STR_VOUCHER_TERMINAL_TOTAL_COLLECTED", _str);
      AddCurrency("VOUCHER_TERMINAL_TOTAL_COLLECTED", TotalCollected);

      _str = Resource.String("STR_VOUCHER_TERMINAL_TOTAL_DEPOSIT") + ":";
      AddString("STR_VOUCHER_TERMINAL_TOTAL_DEPOSIT", _str);
      AddCurrency("VOUCHER_TERMINAL_TOTAL_DEPOSIT", TotalDeposit);

      _str = Resource.String("STR_VOUCHER_TERMINAL_RESULT") + ":";
      AddString("STR_VOUCHER_TERMINAL_RESULT", _str);
      AddCurrency("VOUCHER_TERMINAL_RESULT", _result);

      _str = Resource.String("STR_VOUCHER_TERMINAL_AMOUNT_ADDED") + ":";
      AddString("STR_VOUCHER_TERMINAL_AMOUNT_ADDED", _str);
      AddCurrency("VOUCHER_TERMINAL_AMOUNT_ADDED", AddCashToCollectFromCashier);

      _str = Resource.String("STR_VOUCHER_TERMINAL_TOTAL_RESULT") + ":";
      AddString("STR_VOUCHER_TERMINAL_TOTAL_RESULT", _str);
      AddCurrency("VOUCHER_TERMINAL_TOTAL_RESULT", _total_amount);
    }
  } // VoucherTerminalsCollectDetail
}
