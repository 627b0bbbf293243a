/*
 * Builds a handpay cancellation voucher. It keeps the input parameters and derives two display
 * strings from them and from the report column, one for the handpay type and one for the column
 * name.
 */
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using Bralavia.Vouchers.Application.Common.VoucherBusinessLogic;
using System.Data.SqlClient;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherCardHandpayCancellationFactory : VoucherInformationFactory<VoucherCardHandpayCancellationDto>
  {
    public VoucherCardHandpayCancellationDto Create(PrintMode printMode, OperationCode operationCode, VoucherCardHandpayCancellationInputParams voucherCardHandpayCancellationInputParams, ReportColumn reportColumn, SqlTransaction sqlTransaction)
    {
      base.Create(printMode, operationCode, sqlTransaction);

      VoucherInformation.InputParams = voucherCardHandpayCancellationInputParams;
      // The text depends on both Type and Level of the input parameters, so the params object must
      // not be null.
      VoucherInformation.HandPayTypeResourceString = Handpays.HandpayTypeString(voucherCardHandpayCancellationInputParams.Type, voucherCardHandpayCancellationInputParams.Level);
      // Resolved here from the column value, whereas the handpay factory receives the name already
      // resolved.
      VoucherInformation.TerminalReportProviderColumnName = TerminalReport.GetReportColumnName(reportColumn);

      return VoucherInformation;
    }
  }
}
