/*
 * Builds a new cage operation voucher carrying the caller's info lines.
 */
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using System.Data.SqlClient;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherCageNewOperationFactory : VoucherInformationFactory<VoucherCageNewOperationDto>
  {
    public VoucherCageNewOperationDto Create(PrintMode mode, string[] vcInfo, SqlTransaction sqlTransaction)
    {
      base.Create(mode, sqlTransaction);

      // The array is stored by reference, with no copy or length check.
      VoucherInformation.VcInfo = vcInfo;

      return VoucherInformation;
    }
  }
}
