/*
 * Carries one added or subtracted amount tied to a money collection and a cashier movement, with
 * its type, currency amount, optional per-currency details and collection type. The trailing
 * upper-case comments give each property's matching stored name.
 */
using System;
using System.Collections.Generic;


using System.Data.SqlClient;

using Bralavia.Constants.Legacy;
using Bralavia.Enums.TerminalConfiguration.Entities;

namespace WELVOLIA.Common.GamingHall
{
  public class MoneyCollectionAddSubAmount
  {
    public Int64 Id { get; set; }                            // ID
    public Int64 MoneyCollectionId { get; set; }             // MONEY_COLLECTION_ID
    public Int64 CashierMovementId { get; set; }             // CASHIER_MOVEMENT_ID
    public MoneyCollectionAddSubAmountType AddSubAmountType { get; set; }    // TYPE
    public Currency Amount { get; set; }             // PROMO_MONEY
    public List<TerminalCurrencyItem> Details { get; set; }
    public CollectionType CollectionType { get; set; }        // COLLECTION_TYPE

    public MoneyCollectionAddSubAmount()
    { 
    }

    /// <summary>
    /// Sets only the four linking and amount values, so Id, Details and CollectionType keep their
    /// defaults until they are assigned.
    /// </summary>
    public MoneyCollectionAddSubAmount(Int64 MoneyCollectionId, Int64 CashierMovementId, MoneyCollectionAddSubAmountType AddSubAmountType, Currency Amount)
    {
      this.MoneyCollectionId = MoneyCollectionId;
      this.CashierMovementId = CashierMovementId;
      this.AddSubAmountType = AddSubAmountType;
      this.Amount = Amount;
    }
  }
}
