/*
 * Builds a currency cash summary voucher DTO. The base Create runs first with the operation id,
 * print mode, cashier voucher type and transaction. Then the session stats, the caller's flags,
 * the reception mode, a new withdrawal section and the overview parameters are written into the
 * inherited VoucherInformation, which is returned. Every assignment depends on the base call
 * having run, so it cannot be moved below them.
 */
using System.Data.SqlClient;
using Bralavia.Constants.Legacy;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;
using Bralavia.Vouchers.Application.Common.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.TypeVoucherSessionStats;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using WELVOLIA.Common.Entrances.Enums;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  /// <summary>
  /// Fills a currency cash summary voucher; every flag is copied as given, so the caller decides
  /// which concepts the summary shows or hides.
  /// </summary>
  public sealed class VoucherCurrencyCashFactory : VoucherInformationFactory<VoucherCurrencyCashDto>
  {
    /// <summary>
    /// Created once in the constructor and reused by every Create call on this factory instance.
    /// </summary>
    private readonly WithdrawFactory _withdrawFactory;

    public VoucherCurrencyCashFactory()
    {
      _withdrawFactory = new WithdrawFactory();
    }

    public VoucherCurrencyCashDto Create(long operationId, PrintMode mode, CashierVoucherType cashierVoucherType, TypeVoucherSessionStats CashierSessionStats, bool collected, bool isMovementFilter, bool hideChipsAndCurrenciesConcepts, ENUM_RECEPTION_MODE receptionMode, bool isCashierChipsSaleMode, bool hasToHideShortOrOverOnBankCardWithPinpadAndConciliation, bool isBankCardCloseCashEnabled, ParametersCashDeskOverview parametersOverview, SqlTransaction sqlTransaction)
    {
      // Unlike the mode-only overload used by the draw and gaming-table factories, this base
      // overload also takes the cashier voucher type. It has to run before the assignments below.
      base.Create(operationId, mode, cashierVoucherType, sqlTransaction);

      // The session stats are assigned directly and are not passed through a mapper, unlike the
      // mapped values in the other factories.
      VoucherInformation.CashierSessionStats = CashierSessionStats;
      VoucherInformation.Collected = collected;
      VoucherInformation.IsMovementFilter = isMovementFilter;
      VoucherInformation.HideChipsAndCurrenciesConcepts = hideChipsAndCurrenciesConcepts;
      VoucherInformation.ReceptionMode = receptionMode;
      VoucherInformation.IsCashierChipsSaleMode = isCashierChipsSaleMode;
      // A new withdrawal section is built on every call, so vouchers never share one withdrawal
      // object.
      VoucherInformation.Withdrawal = _withdrawFactory.Create();
      VoucherInformation.HasToHideShortOrOverOnBankCardWithPinpadAndConciliation = hasToHideShortOrOverOnBankCardWithPinpadAndConciliation;
      VoucherInformation.IsBankCardCloseCashEnabled = isBankCardCloseCashEnabled;
      VoucherInformation.ParametersOverview = parametersOverview;

      // The returned DTO is the same VoucherInformation instance that the lines above filled.
      return VoucherInformation;
    }
  }
}
