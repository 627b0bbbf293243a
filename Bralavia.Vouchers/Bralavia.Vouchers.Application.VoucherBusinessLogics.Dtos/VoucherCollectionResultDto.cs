using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for collection result: what its factory fills in and its voucher reads.
  public class VoucherCollectionResultDto : VoucherInformation
  {
    public decimal ConceptInAmount { get; set; }
    public decimal ConceptOutAmount { get; set; }
    public decimal GrossAmount { get; set; }
    public decimal KioskRefillAmount { get; set; }
    public decimal NetAmount { get; set; }
    public int NumCollectedTerminals { get; set; }
    public VenueInfo VenueInfo { get; set; }
  } // VoucherCollectionResultDto
}
