/*
 * Collects what a cash desk overview voucher prints: session stats, transfer information, split
 * data and withdrawal, plus a long run of feature flags that each default to false until set.
 * Session stats, the bank card and chips sale flags, reception mode and withdrawal also appear,
 * with the same names and types, on the cash desk close and cash desk status data.
 */
using Bralavia.Vouchers.Application;
using WELVOLIA.Common;
using WELVOLIA.Common.Entrances.Enums;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for cash desk overview: what its factory fills in and its voucher reads.
  public class VoucherCashDeskOverviewDto : VoucherInformation
  {
    public Bralavia.Vouchers.Application.TypeVoucherSessionStats.TypeVoucherSessionStats CashierSessionStats { get; set; }
    public CashierTransferInformation CashierTransferInformation { get; set; }
    public bool CurrencyExchangeIsCashAdvanceEnabled { get; set; }
    public bool HasToHideShortOrOverOnBankCardWithPinpadAndConciliation { get; set; }
    public bool IsBankCardCloseCashEnabled { get; set; }
    public bool IsBuffetTerminalDrawEnabled { get; set; }
    public bool IsCashPrizeCashDeskDraw00 { get; set; }
    public bool IsCashierCashInTaxEnabled { get; set; }
    public bool IsCashierChipsSaleMode { get; set; }
    public bool IsCenterAndMultiCurrency { get; set; }
    public bool IsCollector { get; set; }
    public bool IsEnabledCashDeskDraws { get; set; }
    /// <summary>
    /// This is a different type from the ParametersOverview on the cage sessions report data, even
    /// though the property name is the same.
    /// </summary>
    public Bralavia.Vouchers.Application.Common.VoucherBusinessLogic.ParametersCashDeskOverview ParametersOverview { get; set; }
    public ENUM_RECEPTION_MODE ReceptionMode { get; set; }
    public bool SpecialTaxesBillInIsCashierCashInTaxEnabled { get; set; }
    public string SpecialTaxesBillInTaxConcept { get; set; }
    /// <summary>
    /// This is the same TypeSplits type that the status data and several other voucher data classes
    /// carry, named SplitData here.
    /// </summary>
    public Bralavia.Vouchers.Application.Structs.CommonDefinitions.TypeSplits SplitData { get; set; }
    public bool StatusCashierClose { get; set; }
    public bool TaxCustodyIsEnabled { get; set; }
    public Bralavia.Vouchers.Application.Common.VoucherBusinessLogic.Withdrawal Withdrawal { get; set; }
  } // VoucherCashDeskOverviewDto
}
