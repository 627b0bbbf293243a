/*
 * Holds a handpay voucher's inputs together with two formatting delegates, one for the validation
 * number and one for the taxes HTML, so the voucher builds those strings by calling back into
 * whoever filled the object.
 */
using System;
using Bralavia.Constants.Legacy;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.Common.VoucherBusinessLogic;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for card handpay: what its factory fills in and its voucher reads.
  public class VoucherCardHandpayDto : VoucherInformation
  {
    public bool AutomaticPayment { get; set; }
    public System.Func<Int64, Int32, Boolean, Boolean, String> FormatValidationNumber { get; set; }
    public System.Func<Decimal, Boolean, Boolean, Boolean, Boolean, OperationCode, ENUM_TAX_TYPE, Int32, String> GetTaxesHtml { get; set; }
    public long HandPayId { get; set; }
    public VoucherCardHandpayInputParams InputParams { get; set; }
    public string TerminalReportProviderColumnName { get; set; }
    /// <summary>
    /// Uses the same enum, with its Online and Offline values, that the cash desk close data works
    /// out in GetVoucherWorkMode.
    /// </summary>
    public VoucherWorkModes WorkMode { get; set; }
  } // VoucherCardHandpayDto
}
