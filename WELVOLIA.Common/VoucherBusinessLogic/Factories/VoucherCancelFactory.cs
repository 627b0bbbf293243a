/*
 * Builds a cancellation voucher. The account info, the mapped split data and the id and
 * promo-redeemable balance of the cancelled operation are set first. The base Create overload,
 * which takes an operation code and the NONE cashier voucher type, is called last, and its result
 * is returned.
 */
using Bralavia.Common.Factories;
using Bralavia.Common.Factories.Common;
using Bralavia.Enums;
using Bralavia.Taxes.Application.BusinessLayer.Split.Dtos;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using WELVOLIA.Common.VoucherBusinessLogic.Mappers;
using System.Data.SqlClient;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherCancelFactory : VoucherInformationFactory<VoucherCancelDto>
  {
    private readonly TypeSplitsMapper _typeSplitsMapper;

    /// <summary>
    /// The mapper turns the taxes layer's split DTO into the split type the voucher uses.
    /// </summary>
    public VoucherCancelFactory()
    {
      _typeSplitsMapper = new TypeSplitsMapper();
    }

    public VoucherCancelDto Create(
        string[] voucherAccountInfo,
        TypeSplitsDto typeSplit,
        CancellableOperation cancellableOperation,
        long operationId,
        PrintMode mode,
        OperationCode operationCode,
        CASHIER_MOVEMENT movementType,
        SqlTransaction sqlTransaction)
    {
      // These fields are set before the base Create call at the end, unlike the other factories,
      // which call base first.
      VoucherInformation.MovementType = movementType;
      VoucherInformation.VoucherAccountInfo = voucherAccountInfo;
      VoucherInformation.SplitInformation = _typeSplitsMapper.Map(typeSplit);
      VoucherInformation.CancellableOperationId = cancellableOperation.OperationId;
      // Reads the nested Balance, so cancellableOperation and its Balance must not be null.
      VoucherInformation.CancellableOperationPromoRedeemable = cancellableOperation.Balance.PromoRedeemable;

      return Create(operationId, mode, operationCode, CashierVoucherType.NONE, sqlTransaction);
    }
  }
}
