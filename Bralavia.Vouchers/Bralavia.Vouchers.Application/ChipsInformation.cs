/*
 * Bundles the amounts, currency, rounding and gaming table data of one chips operation for a
 * voucher. The properties are independent auto-properties, and none is derived from another.
 */
using System.Collections.Generic;
using Bralavia.Enums;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application
{
  // Voucher model: chips information, as the voucher code fills and reads it.
  public class ChipsInformation
  {
    public decimal ChipsAmount { get; set; }
    public decimal ChipsDifference { get; set; }
    /// <summary>
    /// Keyed by ChipItem, which overrides no equality, so two items with equal fields count as
    /// separate keys; null until set.
    /// </summary>
    public Dictionary<ChipItem, int> ChipsItemsUnits { get; set; }
    public CurrencyExchangeType CurrencyExchangeType { get; set; }
    public decimal DevolutionRoundingSaleChips { get; set; }
    public Currency FillChipsAmount { get; set; }
    public int GamingTableDealerCopyTicketsExpirationDays { get; set; }
    public string GamingTableTableName { get; set; }
    public string GamingTableTypeName { get; set; }
    public bool HasRoundingSaleChips { get; set; }
    public bool IsChipsSaleRegister { get; set; }
    public bool IsEnableRoundingSaleChips { get; set; }
    /// <summary>
    /// Independent of IsOperationSale; the class keeps no rule between the two.
    /// </summary>
    public bool IsOperationPurchase { get; set; }
    public bool IsOperationSale { get; set; }
    public string IsoCode { get; set; }
    public string IsoCodeNationalCurrency { get; set; }
  } // ChipsInformation
}
