// VoucherUndoOperation (part): the undo voucher with the work mode and voucher id of the local payment system, which
// VoucherBuilder.UndoOperation hands on from the undo's DTO.
using System;
using System.Data.SqlClient;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;

namespace WELVOLIA.Common
{
  public partial class VoucherUndoOperation
  {
    /// <summary>
    /// A voucher the local payment system's data thread made (WorkMode.EXPLOIT_DATA_THREAD, VoucherId above 0) keeps
    /// that id, under which it is saved (as VoucherHandpayAuthorized does); any other mode keeps the voucher's own id.
    /// </summary>
    public VoucherUndoOperation(Int64 OperationId, String VoucherHtml, OperationCode OperationCodeToUndo, OperationCode OperationCode, PrintMode Mode,
                                WorkMode WorkMode, Int64 VoucherId, SqlTransaction Trx)
      : this(OperationId, VoucherHtml, OperationCodeToUndo, OperationCode, Mode, Trx)
    {
      if (WorkMode == WorkMode.EXPLOIT_DATA_THREAD && VoucherId > 0)
      {
        this.VoucherId = VoucherId;
      }
    }
  } // VoucherUndoOperation
}
