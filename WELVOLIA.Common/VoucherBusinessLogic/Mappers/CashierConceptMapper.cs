/*
 * Copies a cashier concept operation result field by field into the Bralavia.Vouchers.Application
 * type of the same name. This covers quantity, amount, ISO code, currency type, concept id and
 * description, comment, ticket, operation id and the pay-by-ticket flag.
 */
using Bralavia.Vouchers.Application;

namespace WELVOLIA.Common.VoucherBusinessLogic.Mappers
{
  public sealed class CashierConceptMapper : MapperBase<CashierConceptOperationResult, Bralavia.Vouchers.Application.CashierConceptOperationResult>
  {
    protected override Bralavia.Vouchers.Application.CashierConceptOperationResult OnMap(CashierConceptOperationResult origin)
    {
      // Nothing is converted or validated, so any inconsistency in the source passes through
      // unchanged.
      return new Bralavia.Vouchers.Application.CashierConceptOperationResult()
      {
        Quantity = origin.Quantity,
        Amount = origin.Amount,
        IsoCode = origin.IsoCode,
        CurrencyType = origin.CurrencyType,
        ConceptId = origin.ConceptId,
        Comment = origin.Comment,
        Ticket = origin.Ticket,
        OperationId = origin.OperationId,
        isPaymentByTicket = origin.isPaymentByTicket,
        ConceptDescription = origin.ConceptDescription
      };
    }
  }
}
