/*
 * Builds the deposit-cash voucher DTO for a mobile bank card operation. The shared header fields
 * come from the generic information factory base, and the card section comes from a separate
 * card-data factory. Create with an operation id runs base.Create first, then attaches the card
 * section to the same VoucherInformation instance and returns it.
 */
using Bralavia.Common.Shared;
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
  public sealed class VoucherMBCardDepositCashFactory : VoucherInformationFactory<VoucherMBCardDepositCashDto>
  {
    /// <summary>
    /// Created once per factory instance in the constructor and reused on every Create call.
    /// </summary>
    private readonly MobileBankCardDataInformationFactory _mobileBankCardDataInformationFactory;

    public VoucherMBCardDepositCashFactory()
    {
      _mobileBankCardDataInformationFactory = new MobileBankCardDataInformationFactory();
    }

    /// <summary>
    /// Overload for callers without an operation id; it forwards 0 as operationId.
    /// </summary>
    public VoucherMBCardDepositCashDto Create(PrintMode mode, CashierVoucherType cashierVoucherType, MBCardData mBCardData, SqlTransaction sqlTransaction)
      => Create(0, mode, cashierVoucherType, mBCardData, sqlTransaction);

    public VoucherMBCardDepositCashDto Create(long operationId, PrintMode mode, CashierVoucherType cashierVoucherType, MBCardData mBCardData, SqlTransaction sqlTransaction)
    {
      base.Create(operationId, mode, cashierVoucherType, sqlTransaction);
      // The card-data factory gets the same SqlTransaction the base call received.
      VoucherInformation.MobileBankCardDataInformation = _mobileBankCardDataInformationFactory.Create(mBCardData, sqlTransaction);
      return VoucherInformation;
    }
  }
}
