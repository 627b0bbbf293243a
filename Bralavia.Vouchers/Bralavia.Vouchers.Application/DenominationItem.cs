using System;
using Bralavia.Enums;

namespace Bralavia.Vouchers.Application
{
  // Voucher model: denomination item, as the voucher code fills and reads it.
  public class DenominationItem
  {
    public decimal Denominacion { get; set; }
    public string ISOCode { get; set; }
    public Int16 Quantity { get; set; }
    public decimal Total { get; set; }
    public CageCurrencyType Type { get; set; }
  } // DenominationItem
}
