using System;
using System.Collections.Generic;

// TerminalDenominations, part for the MexicoRoute collections (they use the gaming hall's
// class): the denominations the terminal was expected to hold before it was counted.
namespace WELVOLIA.Common.GamingHall
{
  public partial class TerminalDenominations
  {
    // Expected denominations of the collection (MONEY_COLLECTION_DETAILS.MCD_NUM_EXPECTED), loaded by LoadDenominationsBefore.
    public List<TerminalCurrencyItem> DenominationsBefore { get; set; }

    /// <summary>
    /// Replaces the expected denominations with those of the collection, read in a transaction of its own.
    /// </summary>
    public void LoadDenominationsBefore(long Money_collection_Id)
    {
      TerminalDenominationsDAO _td_dao = new TerminalDenominationsDAO();

      this.DenominationsBefore = _td_dao.GetDenominationsExpected(Money_collection_Id);
    } // LoadDenominationsBefore
  } // TerminalDenominations
}
