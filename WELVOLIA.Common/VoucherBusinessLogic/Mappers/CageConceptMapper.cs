/*
 * Converts a CageConceptInformation into the Bralavia.Vouchers.Application type of the same name
 * by copying ten properties one to one, without lookups or conversions.
 */
using Bralavia.Vouchers.Application;

namespace WELVOLIA.Common.VoucherBusinessLogic.Mappers
{
  public class CageConceptMapper : MapperBase<CageConceptInformation, Bralavia.Vouchers.Application.CageConceptInformation>
  {
    protected override Bralavia.Vouchers.Application.CageConceptInformation OnMap(CageConceptInformation origin)
    {
      // Each property is copied as is, so a property added to either type is not carried over
      // until it is assigned here.
      return new Bralavia.Vouchers.Application.CageConceptInformation()
      {
        ConceptId = origin.ConceptId,
        Name = origin.Name,
        Description = origin.Description,
        UnitPrice = origin.UnitPrice,
        CashierAction = origin.CashierAction,
        OnlyNationalCurrency = origin.OnlyNationalCurrency,
        PriceFactor = origin.PriceFactor,
        SequenceId = origin.SequenceId,
        OperationCode = origin.OperationCode,
        VoucherType = origin.VoucherType
      };
    }
  }
}
