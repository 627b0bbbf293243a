/*
 * Base for gift-action voucher factories. The constructor hands a DTO instance to the parent
 * factory. The protected Create runs the parent Create with operation id, mode, operation code,
 * voucher type and transaction, then adds the account lines and the gift number, name and units.
 */
using System.Data.SqlClient;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public abstract class VoucherGiftActionFactory<T> : VoucherInformationFactory<T> where T : VoucherGiftActionDto, new()
  {
    public VoucherGiftActionFactory(T voucherInformation) : base(voucherInformation)
    {
    }

    /// <summary>
    /// Virtual and protected, so derived factories expose their own public Create overloads and
    /// reach this one through base.Create.
    /// </summary>
    protected virtual T Create(long operationId, PrintMode mode, OperationCode operationCode, CashierVoucherType cashierVoucherType, string[] voucherAccountInfo, string giftNumber, string giftName, decimal giftUnits, SqlTransaction sqlTransaction)
    {
      base.Create(operationId, mode, operationCode, cashierVoucherType, sqlTransaction);

      VoucherInformation.VoucherAccountInfo = voucherAccountInfo;
      VoucherInformation.GiftNumber = giftNumber;
      VoucherInformation.GiftName = giftName;
      VoucherInformation.GiftUnits = giftUnits;

      return VoucherInformation;
    }
  }
}
