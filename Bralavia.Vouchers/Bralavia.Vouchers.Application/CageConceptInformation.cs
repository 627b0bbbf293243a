using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application
{
  // Voucher model: cage concept information, as the voucher code fills and reads it.
  public class CageConceptInformation
  {
    public object CashierAction { get; set; }
    public long ConceptId { get; set; }
    public string Description { get; set; }
    public string Name { get; set; }
    public object OnlyNationalCurrency { get; set; }
    public OperationCode OperationCode { get; set; }
    public object PriceFactor { get; set; }
    public long SequenceId { get; set; }
    public decimal UnitPrice { get; set; }
    public object VoucherType { get; set; }
  } // CageConceptInformation
}
