/*
 * Builds the reprint voucher DTO. base.Create receives the print mode and operation code but no
 * operation id, and the already rendered voucher HTML is stored unchanged on the returned
 * VoucherInformation.
 */
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.BusinessLogics;
using Bralavia.Vouchers.Application.BusinessLogics.Command;
using Bralavia.Vouchers.Application.Common.Enums;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using System.Data.SqlClient;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherReprintFactory : VoucherInformationFactory<VoucherReprintDto>
  {
    public VoucherReprintDto Create(PrintMode mode, OperationCode operationCode, string voucherHtml, SqlTransaction sqlTransaction)
    {
      // This base overload takes an operation code instead of an operation id.
      base.Create(mode, operationCode, sqlTransaction);
      VoucherInformation.VoucherHtml = voucherHtml;
      return VoucherInformation;
    }
  }
}
