// OperationVoucherParams (part): the width of the voucher printer's paper, which the gaming hall's collection
// vouchers give their parameters in place of a copy count.
using System;

namespace WELVOLIA.Common
{
  public partial class OperationVoucherParams
  {
    // The width of the voucher printer's paper
    public enum PrinterWidthType
    {
      TYPE_80MM = 0,
    }

    public partial class VoucherParameters
    {
      public PrinterWidthType PrinterWidth;

      // The printer's width where the copy count stands: one copy, the caller sets its pending copies itself
      public VoucherParameters(bool Generate, bool Reprint, PrinterWidthType PrinterWidth, bool Question, bool QuestionEnabled, string Description, VOUCHER_CATEGORY Category)
        : this(Generate, Reprint, 1, Question, QuestionEnabled, Description, Category)
      {
        this.PrinterWidth = PrinterWidth;
      }
    } // VoucherParameters
  } // OperationVoucherParams
}
