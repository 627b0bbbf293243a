using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for builder undo operation: what its factory fills in and its voucher reads.
  public class VoucherBuilderUndoOperationDto : VoucherInformation
  {
    public OperationCode CodeOperationToUndo { get; set; }
    public long OperationIdToUndo { get; set; }
    public WorkMode WorkMode { get; set; }
  } // VoucherBuilderUndoOperationDto
}
