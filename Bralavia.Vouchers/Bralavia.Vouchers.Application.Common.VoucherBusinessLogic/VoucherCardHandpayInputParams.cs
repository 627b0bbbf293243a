/*
 * Gathers the figures of one handpay voucher for the code that fills and reads them: amounts, tax,
 * terminal, denomination, account lines and validation number. As a plain holder, it keeps type
 * defaults until each property is set.
 */
using System;
using Bralavia.Constants.Legacy;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application.Common.VoucherBusinessLogic
{
  // Voucher model: voucher card handpay input params, as the voucher code fills and reads it.
  public class VoucherCardHandpayInputParams
  {
    public string AccountingDenomination { get; set; }
    public decimal Amount { get; set; }
    /// <summary>
    /// CardBalance and SessionPlayedAmount are Currency, while Amount, InitialAmount, Deductions
    /// and the tax figures are decimal. A value moved between the two groups needs a conversion.
    /// </summary>
    public Currency CardBalance { get; set; }
    public int CountryId { get; set; }
    public decimal Deductions { get; set; }
    public string DenominacionStr { get; set; }
    public string DenominacionValue { get; set; }
    public decimal InitialAmount { get; set; }
    public bool IsGrossAmount { get; set; }
    public bool IsPaymentByTicket { get; set; }
    /// <summary>
    /// Left unset, Mode reads Preview, because that PrintMode member is numbered 0.
    /// </summary>
    public PrintMode Mode { get; set; }
    public Currency SessionPlayedAmount { get; set; }
    public decimal TaxAmount { get; set; }
    public decimal TaxBaseAmount { get; set; }
    public decimal TaxPct { get; set; }
    public ENUM_TAX_TYPE TaxType { get; set; }
    public int TerminalId { get; set; }
    public string TerminalName { get; set; }
    public string TerminalProvider { get; set; }
    public HANDPAY_TYPE Type { get; set; }
    public string TypeName { get; set; }
    public VoucherValidationNumber ValidationNumber { get; set; }
    public String[] VoucherAccountInfo { get; set; }
  } // VoucherCardHandpayInputParams
}
