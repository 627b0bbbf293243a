/*
 * Builds the gift cancellation voucher on the points gift chain. The constructor passes a new
 * VoucherGiftCancellationDto to the base. Both public Create overloads end in the points Create,
 * which calls the gift-action Create, which in turn calls the generic voucher Create before any
 * field is filled.
 */
using System.Data.SqlClient;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherGiftCancellationFactory : VoucherGiftActionPointsFactory<VoucherGiftCancellationDto>
  {
    public VoucherGiftCancellationFactory() : base(new VoucherGiftCancellationDto())
    {
    }

    /// <summary>
    /// Shortcut for callers with no operation code or voucher type: both are sent as NOT_SET to the
    /// full overload below.
    /// </summary>
    public VoucherGiftCancellationDto Create(long operationId, PrintMode mode, string[] voucherAccountInfo, string giftNumber, string giftName, decimal giftUnits, Points initialPoints, Points spentPoints, GIFT_TYPE giftType, Currency notRedeemableCredits, bool isGiftPromo, SqlTransaction sqlTransaction)
    {
      return Create(operationId, mode, OperationCode.NOT_SET, CashierVoucherType.NOT_SET, voucherAccountInfo, giftNumber, giftName, giftUnits, initialPoints, spentPoints, giftType, notRedeemableCredits, isGiftPromo, sqlTransaction);
    }

    /// <summary>
    /// Has the same signature as the parent's protected Create, so this public method hides it;
    /// calls from this class with all fourteen arguments land here.
    /// </summary>
    public VoucherGiftCancellationDto Create(long operationId, PrintMode mode, OperationCode operationCode, CashierVoucherType cashierVoucherType, string[] voucherAccountInfo, string giftNumber, string giftName, decimal giftUnits, Points initialPoints, Points spentPoints, GIFT_TYPE giftType, Currency notRedeemableCredits, bool isGiftPromo, SqlTransaction sqlTransaction)
    {
      return base.Create(operationId, mode, operationCode, cashierVoucherType, voucherAccountInfo, giftNumber, giftName, giftUnits, initialPoints, spentPoints, giftType, notRedeemableCredits, isGiftPromo, sqlTransaction);
    }
  }
}
