using Bralavia.Vouchers.Application;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for tax custody: what its factory fills in and its voucher reads.
  public class VoucherTaxCustodyDto : VoucherInformation
  {
    public Bralavia.Vouchers.Application.Structs.CommonDefinitions.TypeSplits Splits { get; set; }
    public Currency TaxCustody { get; set; }
    public string TaxCustodyConcept { get; set; }
    public string TaxCustodyName { get; set; }
    public string[] VoucherAccountInfo { get; set; }
  } // VoucherTaxCustodyDto
}
