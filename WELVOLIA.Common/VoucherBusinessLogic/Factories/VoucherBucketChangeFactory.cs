/*
 * Builds a bucket-change voucher DTO: the generic base Create sets up VoucherInformation for the
 * operation id, print mode and transaction, then the bucket voucher is attached and that same
 * object is returned.
 */
using System.Data.SqlClient;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.Builders;
using Bralavia.Vouchers.Application.Common.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
    public sealed class VoucherBucketChangeFactory : VoucherInformationFactory<VoucherBucketChangeDto>
    {
        #region Public Methods
        public VoucherBucketChangeDto Create(long operationId, Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode mode, BucketVoucher bucketVoucher, SqlTransaction sqlTransaction)
        {
            // The return value is ignored; the result is read back from the VoucherInformation
            // property.
            base.Create(operationId, mode, sqlTransaction);
            VoucherInformation.BucketVoucher= bucketVoucher;
            return VoucherInformation;
        }
        #endregion
    }
}
