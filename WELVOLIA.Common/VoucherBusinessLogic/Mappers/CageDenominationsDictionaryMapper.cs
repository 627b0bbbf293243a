/*
 * Rebuilds a dictionary keyed by cage denomination, converting each key and item from the
 * CageDenominationsItems nested types to the CommonDefinitions nested types of the same names.
 * Keys keep their ISOCode and Type. Items keep their fill-out and TITO flags, item amounts and
 * totals.
 */
using System.Collections.Generic;
using Bralavia.Vouchers.Application.Structs;

namespace WELVOLIA.Common.VoucherBusinessLogic.Mappers
{
  public class CageDenominationsDictionaryMapper : MapperBase<Dictionary<CageDenominationsItems.CageDenominationKey, CageDenominationsItems.CageDenominationsItem>,
                                                               Dictionary<CommonDefinitions.CageDenominationKey, CommonDefinitions.CageDenominationsItem>>
  {
    protected override Dictionary<CommonDefinitions.CageDenominationKey, CommonDefinitions.CageDenominationsItem> OnMap(Dictionary<CageDenominationsItems.CageDenominationKey, CageDenominationsItems.CageDenominationsItem> dictionary)
    {
      var result = new Dictionary<CommonDefinitions.CageDenominationKey, CommonDefinitions.CageDenominationsItem>();

      // An empty source dictionary yields an empty result.
      foreach (var pair in dictionary)
      {
        // Add throws ArgumentException if two source keys become keys that the result dictionary
        // treats as equal, so duplicates are not merged.
        result.Add(new CommonDefinitions.CageDenominationKey
        {
          ISOCode = pair.Key.ISOCode,
          Type = pair.Key.Type
        }, new CommonDefinitions.CageDenominationsItem
        {
          AllowedFillOut = pair.Value.AllowedFillOut,
          HasTicketsTito = pair.Value.HasTicketsTito,
          ItemAmounts = pair.Value.ItemAmounts,
          TotalAmount = pair.Value.TotalAmount,
          TotalTips = pair.Value.TotalTips,
          TotalTaxes = pair.Value.TotalTaxes,
          TotalUnits = pair.Value.TotalUnits
        });
      }

      return result;
    }
  }
}
