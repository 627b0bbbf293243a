/*
 * Builds the terminals-to-collect voucher DTO. base.Create receives the operation id, print mode,
 * operation code, voucher type and transaction. The user and venue names are then copied onto the
 * same VoucherInformation instance, which is returned.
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
  public sealed class VoucherTerminalsToCollectFactory : VoucherInformationFactory<VoucherTerminalsToCollectDto>
  {
    /// <summary>
    /// The two name strings are adjacent and positional, so the user name must come before the
    /// venue name.
    /// </summary>
    public VoucherTerminalsToCollectDto Create(long operationId, PrintMode mode, OperationCode operationCode, CashierVoucherType cashierVoucherType, string UserName, string VenueName, SqlTransaction sqlTransaction)
    {
      base.Create(operationId, mode, operationCode, cashierVoucherType, sqlTransaction);
      VoucherInformation.UserName = UserName;
      VoucherInformation.VenueName = VenueName;

      return VoucherInformation;
    }
  }
}
