/*
 * Builds the mobile bank card change voucher. The public Create fixes the voucher type to
 * MBCardChange and delegates to a private overload that runs the base Create. That overload then
 * asks a MobileBankCardDataInformationFactory, created once in the constructor, to build the card
 * information from the given card data within the same transaction.
 */
using System.Data.SqlClient;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherMBCardChangeFactory : VoucherInformationFactory<VoucherMBCardChangeDto>
  {
    private readonly MobileBankCardDataInformationFactory _mobileBankCardDataInformationFactory;

    public VoucherMBCardChangeFactory()
    {
      _mobileBankCardDataInformationFactory = new MobileBankCardDataInformationFactory();
    }

    public VoucherMBCardChangeDto Create(PrintMode mode, MBCardData mBCardData, SqlTransaction sqlTransaction)
    {
      return Create(mode, CashierVoucherType.MBCardChange, mBCardData, sqlTransaction);
    }

    /// <summary>
    /// Private, so callers cannot choose another voucher type; every voucher from this factory is
    /// typed MBCardChange.
    /// </summary>
    private VoucherMBCardChangeDto Create(PrintMode mode, CashierVoucherType cashierVoucherType, MBCardData mBCardData, SqlTransaction sqlTransaction)
    {
      base.Create(mode, cashierVoucherType, sqlTransaction);

      VoucherInformation.MobileBankCardDataInformation = _mobileBankCardDataInformationFactory.Create(mBCardData, sqlTransaction);

      return VoucherInformation;
    }
  }
}
