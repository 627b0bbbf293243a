/*
 * Builds a handpay voucher. It stores the input parameters, the handpay id, an automatic-payment
 * flag and a column name already resolved by the caller. It also keeps two formatting delegates
 * that the renderer calls later to produce the validation number text and the taxes HTML. The
 * short overload forwards with operation id 0 and automatic payment false.
 */
using Bralavia.Constants.Legacy;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using Bralavia.Vouchers.Application.Common.VoucherBusinessLogic;
using System;
using System.Data.SqlClient;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherCardHandpayFactory : VoucherInformationFactory<VoucherCardHandpayDto>
  {
    public VoucherCardHandpayDto Create(PrintMode printMode, OperationCode operationCode, VoucherCardHandpayInputParams voucherCardHandpayInputParams, long handpayId, System.Func<Int64, Int32, Boolean, Boolean, String> formatValidationNumber, System.Func<Decimal, Boolean, Boolean, Boolean, Boolean, OperationCode, ENUM_TAX_TYPE, Int32, String> getTaxesHtml, string terminalReportProviderColumnName, SqlTransaction sqlTransaction)
    {
      // The short path always records a manual payment with no linked operation.
      return Create(0, printMode, operationCode, voucherCardHandpayInputParams, false, handpayId, formatValidationNumber, getTaxesHtml, terminalReportProviderColumnName, sqlTransaction);
    }

    public VoucherCardHandpayDto Create(long operationId, PrintMode printMode, OperationCode operationCode, VoucherCardHandpayInputParams voucherCardHandpayInputParams, bool automaticPayment, long handpayId, System.Func<Int64, Int32, Boolean, Boolean, String> formatValidationNumber, System.Func<Decimal, Boolean, Boolean, Boolean, Boolean, OperationCode, ENUM_TAX_TYPE, Int32, String> getTaxesHtml, string terminalReportProviderColumnName, SqlTransaction sqlTransaction)
    {
      base.Create(operationId, printMode, operationCode, sqlTransaction);

      VoucherInformation.InputParams = voucherCardHandpayInputParams;
      VoucherInformation.AutomaticPayment = automaticPayment;
      VoucherInformation.HandPayId = handpayId;
      // Delegates are stored, not invoked, so any errors in them appear when the voucher is
      // rendered.
      VoucherInformation.FormatValidationNumber = formatValidationNumber;
      VoucherInformation.GetTaxesHtml = getTaxesHtml;
      // Taken as a ready string, unlike the cancellation factory, which resolves it from a report
      // column.
      VoucherInformation.TerminalReportProviderColumnName = terminalReportProviderColumnName;


      return VoucherInformation;
    }
  }
}
