namespace Bralavia.Vouchers.Application
{
  // Voucher model: whether the CURP and RFC identifications are enabled and how they are named, as the card holder
  // update vouchers print them.
  public class IdentificationTypes
  {
    public IdentificationTypeItem CURP { get; set; }
    public IdentificationTypeItem RFC { get; set; }
  } // IdentificationTypes
}
