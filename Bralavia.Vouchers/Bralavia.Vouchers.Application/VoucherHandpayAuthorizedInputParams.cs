/*
 * Input of the authorized handpay voucher. It stands alone rather than deriving from
 * VoucherInformation, so it carries its own Mode, and every value, the tax ones included, is set
 * by the caller; none is computed here.
 */
using Bralavia.Constants.Legacy;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application
{
  // Voucher model: voucher handpay authorized input params, as the voucher code fills and reads it.
  public class VoucherHandpayAuthorizedInputParams
  {
    public string BarCodeNumber { get; set; }
    public Bralavia.Vouchers.Application.CardData CardData { get; set; }
    public int CountryId { get; set; }
    /// <summary>
    /// The denomination is kept only as text, as a label string and a value string.
    /// </summary>
    public string DenominacionStr { get; set; }
    public string DenominacionValue { get; set; }
    public long Id { get; set; }
    public PrintMode Mode { get; set; }
    public bool PrintBarCodeNumber { get; set; }
    public Currency SessionPlayedAmount { get; set; }
    /// <summary>
    /// TaxAmount, TaxBaseAmount, TaxPct, Taxes and TotalToPay are stored as given; nothing here
    /// checks that they agree.
    /// </summary>
    public decimal TaxAmount { get; set; }
    public decimal TaxBaseAmount { get; set; }
    public decimal TaxPct { get; set; }
    public ENUM_TAX_TYPE TaxType { get; set; }
    public decimal Taxes { get; set; }
    public int TerminalId { get; set; }
    public string TerminalName { get; set; }
    public string TerminalProvider { get; set; }
    public Currency TotalRedeemed { get; set; }
    public decimal TotalToPay { get; set; }
    public string TypeName { get; set; }
  } // VoucherHandpayAuthorizedInputParams
}
