/*
 * Builds the point-to-card replacement voucher DTO. It runs base.Create for the common fields,
 * then copies the account lines and both point values onto the same VoucherInformation instance,
 * which is returned.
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
  public sealed class VoucherPointToCardReplacementFactory : VoucherInformationFactory<VoucherPointToCardReplacementDto>
  {
    public VoucherPointToCardReplacementDto Create(long operationId, PrintMode mode, string[] voucherAccountInfo, Points initialPoints, Points spentPoints, SqlTransaction sqlTransaction)
    {
      base.Create(operationId, mode, sqlTransaction);
      VoucherInformation.VoucherAccountInfo = voucherAccountInfo;
      // Initial and spent points are stored as passed, and no remaining balance is computed here,
      // so the DTO carries both values side by side rather than a difference.
      VoucherInformation.InitialPoints = initialPoints;
      VoucherInformation.SpentPoints = spentPoints;
      return VoucherInformation;
    }
  }
}
