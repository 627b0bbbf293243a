namespace Bralavia.Vouchers.Application
{
  // Voucher model: one identification type, whether it is enabled and its document type name.
  public class IdentificationTypeItem
  {
    public bool Enabled { get; set; }
    public string DocIdTypeString { get; set; }
  } // IdentificationTypeItem
}
