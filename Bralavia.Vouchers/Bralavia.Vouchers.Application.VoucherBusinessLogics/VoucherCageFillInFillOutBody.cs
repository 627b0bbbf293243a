using System.Collections.Generic;
using System.Data.SqlClient;
using Bralavia.Vouchers.Application.Structs;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics
{
  // Cage fill-in / fill-out body built from its voucher information: the cashier's
  // VoucherCageFillInFillOutBody for the movement and the cage amounts the factory mapped.
  public class VoucherCageFillInFillOutBody : WELVOLIA.Common.VoucherCageFillInFillOutBody
  {
    public VoucherCageFillInFillOutBody(VoucherCageFillInFillOutBodyDto VoucherInformation, SqlTransaction SQLTransaction)
      : base(VoucherInformation.OperationId, VoucherInformation.MovementType, ToCageAmounts(VoucherInformation.CageAmounts))
    {
    }

    // The factory's mapping taken back: the same totals under the cashier's key and item types.
    private static CageDenominationsItems.CageDenominationsDictionary ToCageAmounts(CageDenominationsDictionary Amounts)
    {
      CageDenominationsItems.CageDenominationsDictionary _amounts;

      _amounts = new CageDenominationsItems.CageDenominationsDictionary();
      foreach (KeyValuePair<CommonDefinitions.CageDenominationKey, CommonDefinitions.CageDenominationsItem> _item in Amounts)
      {
        _amounts.Add(new CageDenominationsItems.CageDenominationKey(_item.Key.ISOCode, (Bralavia.Enums.CageCurrencyType)_item.Key.Type),
                     new CageDenominationsItems.CageDenominationsItem
                     {
                       ItemAmounts = _item.Value.ItemAmounts,
                       TotalUnits = _item.Value.TotalUnits,
                       TotalAmount = _item.Value.TotalAmount,
                       TotalTips = _item.Value.TotalTips,
                       TotalTaxes = _item.Value.TotalTaxes,
                       AllowedFillOut = _item.Value.AllowedFillOut,
                       HasTicketsTito = _item.Value.HasTicketsTito,
                     });
      }

      return _amounts;
    }
  } // VoucherCageFillInFillOutBody
}
