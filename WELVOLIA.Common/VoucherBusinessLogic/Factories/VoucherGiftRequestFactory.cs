/*
 * Builds the gift request voucher on the points gift chain and adds an expiration time. The
 * constructor hands a new VoucherGiftRequestDto to the base. The short Create fills operation code
 * and voucher type with NOT_SET. The full one runs the points Create before writing
 * ExpirationDateTime onto the same VoucherInformation.
 */
using System;
using System.Data.SqlClient;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherGiftRequestFactory : VoucherGiftActionPointsFactory<VoucherGiftRequestDto>
  {
    public VoucherGiftRequestFactory() : base(new VoucherGiftRequestDto())
    {
    }

    public VoucherGiftRequestDto Create(long operationId, PrintMode mode, string[] voucherAccountInfo, string giftNumber, string giftName, decimal giftUnits, Points initialPoints, Points spentPoints, GIFT_TYPE giftType, Currency notRedeemableCredits, bool isGiftPromo, DateTime expirationDateTime, SqlTransaction sqlTransaction)
    {
      // The fifteen arguments, ending with expirationDateTime and the transaction, match only the
      // public full overload below, not the inherited fourteen-argument points Create.
      return Create(operationId, mode, OperationCode.NOT_SET, CashierVoucherType.NOT_SET, voucherAccountInfo, giftNumber, giftName, giftUnits, initialPoints, spentPoints, giftType, notRedeemableCredits, isGiftPromo, expirationDateTime, sqlTransaction);
    }

    public VoucherGiftRequestDto Create(long operationId, PrintMode mode, OperationCode operationCode, CashierVoucherType cashierVoucherType, string[] voucherAccountInfo, string giftNumber, string giftName, decimal giftUnits, Points initialPoints, Points spentPoints, GIFT_TYPE giftType, Currency notRedeemableCredits, bool isGiftPromo, DateTime expirationDateTime, SqlTransaction sqlTransaction)
    {
      base.Create(operationId, mode, operationCode, cashierVoucherType, voucherAccountInfo, giftNumber, giftName, giftUnits, initialPoints, spentPoints, giftType, notRedeemableCredits, isGiftPromo, sqlTransaction);

      // The expiration is stored as given; no check against the current time happens here.
      VoucherInformation.ExpirationDateTime = expirationDateTime;

      return VoucherInformation;
    }
  }
}
