/*
 * Builds the safekeeping fill-in/fill-out voucher DTO with the smallest base call, passing only
 * the print mode and transaction. It then attaches the caller's input parameter object unchanged
 * to the returned VoucherInformation.
 */
using Bralavia.Common.Shared;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.BusinessLogics;
using Bralavia.Vouchers.Application.BusinessLogics.Command;
using Bralavia.Vouchers.Application.Common.Enums;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using Bralavia.Vouchers.Application.Structs;
using System.Data.SqlClient;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherSafeKeepingFillInFillOutFactory : VoucherInformationFactory<VoucherSafeKeepingFillInFillOutDto>
  {
    public VoucherSafeKeepingFillInFillOutDto Create(PrintMode mode, CommonDefinitions.VoucherSafeKeepingFillInFillOutInputParams inputParams, SqlTransaction sqlTransaction)
    {
      // No operation id, operation code or voucher type reaches the base, so everything specific
      // to the movement travels in inputParams.
      base.Create(mode, sqlTransaction);
      VoucherInformation.InputParams = inputParams;
      return VoucherInformation;
    }
  }
}
