/*
 * Builds the data for a voucher that undoes an earlier operation. The inherited voucher is created
 * with this voucher's own operation id and code. The id and code of the operation being undone are
 * stored separately on it.
 */
using System.Data.SqlClient;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using Bralavia.Database;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
    public sealed class VoucherBuilderUndoOperationFactory : VoucherInformationFactory<VoucherBuilderUndoOperationDto>
    {
        public VoucherBuilderUndoOperationDto Create(
            long operationId,
            PrintMode mode,
            OperationCode codeOperation,
            long operationIdToUndo,
            OperationCode codeOperationToUndo,
            SqlTransaction sqlTransaction)
        {
            base.Create(
                operationId,
                mode,
                codeOperation,
                sqlTransaction);

            // These two lines identify the undone operation, which is distinct from the
            // operationId and codeOperation passed to base.Create.
            VoucherInformation.OperationIdToUndo = operationIdToUndo;
            VoucherInformation.CodeOperationToUndo = codeOperationToUndo;

            return VoucherInformation;
        }
    }
}
