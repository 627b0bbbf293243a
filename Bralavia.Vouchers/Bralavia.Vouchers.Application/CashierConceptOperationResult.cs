using Bralavia.Enums;

namespace Bralavia.Vouchers.Application
{
  // Result of a cashier concept operation as a voucher prints it; CashierConceptMapper copies it from
  // WELVOLIA.Common.CashierConceptOperationResult, and the factories that receive the cashier's result take
  // it through the implicit conversion, which uses that mapper.
  public class CashierConceptOperationResult
  {
    public long OperationId { get; set; }
    public int Quantity { get; set; }
    public decimal Amount { get; set; }
    public string IsoCode { get; set; }
    public CurrencyExchangeType CurrencyType { get; set; }
    public long ConceptId { get; set; }
    public string Comment { get; set; }
    public WELVOLIA.Common.Ticket Ticket { get; set; }
    public bool isPaymentByTicket { get; set; }
    public string ConceptDescription { get; set; }

    public static implicit operator CashierConceptOperationResult(WELVOLIA.Common.CashierConceptOperationResult Origin)
    {
      return new WELVOLIA.Common.VoucherBusinessLogic.Mappers.CashierConceptMapper().Map(Origin);
    }
  } // CashierConceptOperationResult
}
