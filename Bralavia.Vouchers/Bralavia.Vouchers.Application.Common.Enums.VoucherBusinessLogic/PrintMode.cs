namespace Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic
{
  // How a voucher is handed out: shown on screen, sent to the printer, or kept as HTML.
  // Preview and Print keep the numbers of the older WELVOLIA.Common.PrintMode.
  public enum PrintMode
  {
    Preview = 0,
    Print = 1,
    ForePrint = 2,
    PrintHtml = 3,
    Duplicate = 4,
    CardReplacementSplit1 = 5,
    CardReplacementSplit2 = 6
  } // PrintMode
}
