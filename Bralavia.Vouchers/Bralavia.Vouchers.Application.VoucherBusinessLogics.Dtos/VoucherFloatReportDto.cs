/*
 * Holds a float report as six sections, each a list of rows paired with a subtotal already
 * formatted as text. Nothing here sums the rows, so each subtotal is only what the caller wrote.
 */
using System.Collections.Generic;
using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for float report: what its factory fills in and its voucher reads.
  public class VoucherFloatReportDto : VoucherInformation
  {
    /// <summary>
    /// Each Data list pairs with the Subtotal string after it, so a new section needs both.
    /// </summary>
    public IList<VoucherFloatReportRow> ChipsInData { get; set; }
    public string ChipsInSubtotal { get; set; }
    public IList<VoucherFloatReportRow> ChipsOutData { get; set; }
    public string ChipsOutSubtotal { get; set; }
    public IList<VoucherFloatReportRow> CreditsData { get; set; }
    public string CreditsSubtotal { get; set; }
    public IList<VoucherFloatReportRow> CurrentFloatData { get; set; }
    public string CurrentFloatSubtotal { get; set; }
    public IList<VoucherFloatReportRow> FillsData { get; set; }
    public string FillsSubtotal { get; set; }
    public IList<VoucherFloatReportRow> InitialFloatData { get; set; }
    public string InitialFloatSubtotal { get; set; }
  } // VoucherFloatReportDto
}
