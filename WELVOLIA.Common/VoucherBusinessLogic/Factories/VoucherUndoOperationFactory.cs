/*
 * Builds the DTO for undoing a voucher operation. The inherited Create runs with the operation id,
 * print mode, cashier voucher type and transaction. Then the caller's voucher HTML and the
 * operation code to undo are stored on VoucherInformation, which is returned. No constructor is
 * declared, so the base class's parameterless constructor is used.
 */
using System.Data.SqlClient;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherUndoOperationFactory : VoucherInformationFactory<VoucherUndoOperationDto>
  {
    public VoucherUndoOperationDto Create(long operationId, PrintMode mode, CashierVoucherType cashierVoucherType, string voucherHtml, 
                                           OperationCode operationCodeToUndo, SqlTransaction sqlTransaction)
    {
      base.Create(operationId, mode, cashierVoucherType, sqlTransaction);
      VoucherInformation.VoucherHtml = voucherHtml;
      VoucherInformation.OperationCodeToUndo = operationCodeToUndo;

      return VoucherInformation;
    }
  }
}
