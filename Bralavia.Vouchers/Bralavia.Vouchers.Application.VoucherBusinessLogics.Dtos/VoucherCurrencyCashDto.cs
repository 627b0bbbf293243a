/*
 * Carries the inputs for a currency cash voucher on top of the shared VoucherInformation fields:
 * cashier session statistics, display and mode flags, overview parameters, a reception mode and a
 * withdrawal. It holds no logic, so flags stay false and references stay null until the caller
 * sets them.
 */
using Bralavia.Vouchers.Application;
using WELVOLIA.Common;
using WELVOLIA.Common.Entrances.Enums;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for currency cash: what its factory fills in and its voucher reads.
  public class VoucherCurrencyCashDto : VoucherInformation
  {
    /// <summary>
    /// The gaming hall cash desk status data carries this same session stats type.
    /// </summary>
    public Bralavia.Vouchers.Application.TypeVoucherSessionStats.TypeVoucherSessionStats CashierSessionStats { get; set; }
    public bool Collected { get; set; }
    public bool HasToHideShortOrOverOnBankCardWithPinpadAndConciliation { get; set; }
    public bool HideChipsAndCurrenciesConcepts { get; set; }
    public bool IsBankCardCloseCashEnabled { get; set; }
    public bool IsCashierChipsSaleMode { get; set; }
    public bool IsMovementFilter { get; set; }
    public Bralavia.Vouchers.Application.Common.VoucherBusinessLogic.ParametersCashDeskOverview ParametersOverview { get; set; }
    public ENUM_RECEPTION_MODE ReceptionMode { get; set; }
    public Bralavia.Vouchers.Application.Common.VoucherBusinessLogic.Withdrawal Withdrawal { get; set; }
  } // VoucherCurrencyCashDto
}
