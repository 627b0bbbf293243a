/*
 * Builds the float report voucher from six sections: initial float, current float, chips in, chips
 * out, fills and credits. Each section arrives as a list of report rows plus a subtotal already
 * formatted as text. The base Create gets only the print mode and the transaction, so no operation
 * id is involved. Each list and subtotal is then copied onto VoucherInformation.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  using _Application = Bralavia.Vouchers.Application;

  public sealed class VoucherFloatReportFactory : VoucherInformationFactory<VoucherFloatReportDto>
  {
    /// <summary>
    /// Subtotals are strings, so no totals are computed here, and nothing checks that a subtotal
    /// matches its rows.
    /// </summary>
    public VoucherFloatReportDto Create(_Application.Common.Enums.VoucherBusinessLogic.PrintMode printMode,
                                        OperationCode operationCode,
                                        IList<VoucherFloatReportRow> initialFloatData,
                                        string initialFloatSubtotal,
                                        IList<VoucherFloatReportRow> currentFloatData,
                                        string currentFloatSubtotal,
                                        IList<VoucherFloatReportRow> chipsInData,
                                        string chipsInSubtotal,
                                        IList<VoucherFloatReportRow> chipsOutData, 
                                        string chipsOutSubtotal,
                                        IList<VoucherFloatReportRow> fillsData,
                                        string fillsSubtotal,
                                        IList<VoucherFloatReportRow> creditsData,
                                        string creditsSubtotal,
                                        SqlTransaction sqlTransaction)
    {
      base.Create(printMode, sqlTransaction);

      // The lists are stored by reference, so rows the caller adds or removes after this call also
      // show up in the voucher.
      VoucherInformation.InitialFloatData = initialFloatData;
      VoucherInformation.InitialFloatSubtotal = initialFloatSubtotal;
      VoucherInformation.CurrentFloatData = currentFloatData;
      VoucherInformation.CurrentFloatSubtotal = currentFloatSubtotal;
      VoucherInformation.ChipsInData = chipsInData;
      VoucherInformation.ChipsInSubtotal = chipsInSubtotal;
      VoucherInformation.ChipsOutData = chipsOutData;
      VoucherInformation.ChipsOutSubtotal = chipsOutSubtotal;
      VoucherInformation.FillsData = fillsData;
      VoucherInformation.FillsSubtotal = fillsSubtotal;
      VoucherInformation.CreditsData = creditsData;
      VoucherInformation.CreditsSubtotal = creditsSubtotal;
    	 
			return VoucherInformation;
    }
  }
}
