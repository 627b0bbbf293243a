using Bralavia.Vouchers.Application;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for undo operation: what its factory fills in and its voucher reads.
  public class VoucherUndoOperationDto : VoucherInformation
  {
    public OperationCode OperationCodeToUndo { get; set; }
    public string VoucherHtml { get; set; }
  } // VoucherUndoOperationDto
}
