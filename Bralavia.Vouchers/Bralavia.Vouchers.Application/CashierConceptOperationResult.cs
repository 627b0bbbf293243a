using Bralavia.Enums;
using WELVOLIA.CommonA;

namespace Bralavia.Vouchers.Application
{
  // Voucher model: cashier concept operation result, as the voucher code fills and reads it.
  public class CashierConceptOperationResult
  {
    public decimal Amount { get; set; }
    public string Comment { get; set; }
    public string ConceptDescription { get; set; }
    public long ConceptId { get; set; }
    public CurrencyExchangeType CurrencyType { get; set; }
    public string IsoCode { get; set; }
    public long OperationId { get; set; }
    public int Quantity { get; set; }
    public Ticket Ticket { get; set; }
  } // CashierConceptOperationResult
}
