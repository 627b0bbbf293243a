/*
 * Extends the gift-action factory with points data. Its protected Create first runs the
 * gift-action Create, which fills the common voucher fields and the gift details. It then writes
 * initial and spent points, gift type, non-redeemable credits and the promo flag onto the same
 * VoucherInformation.
 */
using System.Data.SqlClient;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public abstract class VoucherGiftActionPointsFactory<T> : VoucherGiftActionFactory<T> where T : VoucherGiftActionPointsDto, new()
  {
    public VoucherGiftActionPointsFactory(T voucherInformation) : base(voucherInformation)
    {
    }

    protected virtual T Create(long operationId, PrintMode mode, OperationCode operationCode, CashierVoucherType cashierVoucherType, string[] voucherAccountInfo, string giftNumber, string giftName, decimal giftUnits, Points initialPoints, Points spentPoints, GIFT_TYPE giftType, Currency notRedeemableCredits, bool isGiftPromo, SqlTransaction sqlTransaction)
    {
      // Passing T on to VoucherGiftActionFactory<T> compiles only because
      // VoucherGiftActionPointsDto derives from VoucherGiftActionDto, so T meets both constraints.
      base.Create(operationId, mode, operationCode, cashierVoucherType, voucherAccountInfo, giftNumber, giftName, giftUnits, sqlTransaction);

      VoucherInformation.InitialPoints = initialPoints;
      VoucherInformation.SpentPoints = spentPoints;
      VoucherInformation.GiftType = giftType;
      VoucherInformation.NotRedeemableCredits = notRedeemableCredits;
      VoucherInformation.IsGiftPromo = isGiftPromo;

      return VoucherInformation;
    }
  }
}
