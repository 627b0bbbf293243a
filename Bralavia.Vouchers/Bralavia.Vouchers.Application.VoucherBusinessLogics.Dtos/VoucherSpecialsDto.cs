using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for specials: what its factory fills in and its voucher reads.
  public class VoucherSpecialsDto : VoucherInformation
  {
    public Bralavia.Vouchers.Application.CageConceptInformation CageConcept { get; set; }
    public string ChipTypeDescription { get; set; }
    public string ConceptName { get; set; }
    public bool IsChipsType { get; set; }
    public Bralavia.Vouchers.Application.CashierConceptOperationResult Result { get; set; }
  } // VoucherSpecialsDto
}
