/*
 * Data holder for one denomination line; Total is stored as given and is not computed here from
 * Denominacion and Quantity.
 */
using System;
using Bralavia.Enums;

namespace WELVOLIA.Common.Domain.General
{
  public class DenominationItem
  {
    public CageCurrencyType Type { get; set; }
    public String ISOCode { get; set; }
    public Decimal Denominacion { get; set; }
    public Int16 Quantity { get; set; }
    public Decimal Total { get; set; }
    public Int64 ChipSetId { get; set; }
    public String Name { get; set; }
  }
}
