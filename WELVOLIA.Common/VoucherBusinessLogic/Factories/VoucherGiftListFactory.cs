/*
 * Builds the gift list voucher directly on the generic factory rather than on the gift-action
 * chain. Create runs the base Create with operation id, mode, operation code, voucher type and
 * transaction. It then stores the account lines, the points balance and the available and future
 * gift lists.
 */
using System.Data.SqlClient;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherGiftListFactory : VoucherInformationFactory<VoucherGiftListDto>
  {
    public VoucherGiftListFactory()
    {
    }

    public VoucherGiftListDto Create(long operationId, PrintMode mode, OperationCode operationCode, CashierVoucherType cashierVoucherType, string[] voucherAccountInfo, Points points, string availableGiftList, string futureGiftList, SqlTransaction sqlTransaction)
    {
      base.Create(operationId, mode, operationCode, cashierVoucherType, sqlTransaction);

      VoucherInformation.VoucherAccountInfo = voucherAccountInfo;
      VoucherInformation.Points = points;
      VoucherInformation.AvailableGiftList = availableGiftList;
      // Both lists arrive as ready-made strings and are stored without parsing or checks, so null
      // or empty text is kept as given.
      VoucherInformation.FutureGiftList = futureGiftList;

      return VoucherInformation;
    }
  }
}
