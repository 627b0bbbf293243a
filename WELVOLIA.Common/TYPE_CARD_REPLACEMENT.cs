using System;
using Bralavia.Enums;
using Bralavia.Taxes.Application.BusinessLayer.Split.Dtos;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Information of the card that come from the Page
  /// </summary>
  public struct TYPE_CARD_REPLACEMENT
  {
    /// <summary>
    /// Card replacement data for one account, with the old and new track data.
    /// </summary>
    public Int64 account_id; 
    public string old_track_data; 
    public string new_track_data; 
    public Currency card_replacement_price;
    public Bralavia.Constants.Legacy.PAY_MODE_CARD_REPLACEMENT type;

    /// <summary>
    /// The base and the tax held here belong to the second part of the split.
    /// </summary>
    public Currency TotalBaseTaxSplit2; //Base without tax
    public Currency TotalTaxSplit2;     //Tax

    // Exchange information shown in tickets and movement.
    public CurrencyExchangeResult ExchangeResult;

    public TypeSplitsDto Splits;  //Data with Splits Information
    public CASHIER_MOVEMENT CashierMovement;      // Current Cashier Movement Type
    public string[] AccountInfo;    //Account Information shown in tickets
  }
}
