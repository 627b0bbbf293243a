using System;
using System.Collections.Generic;

// TerminalDenominations, part for the MexicoRoute collections pending closing: the denominations confirmed
// for the collection, i.e. the counts it holds in MONEY_COLLECTION_DETAILS_TMP (the collections that have rows
// there are the confirmed ones, MexicoRoute Collections.GetTerminalCollections).
namespace WELVOLIA.Common.GamingHall
{
  public partial class TerminalDenominations
  {
    /// <summary>
    /// Replaces the denominations with the confirmed ones of the collection, read in a transaction of its own.
    /// </summary>
    public void LoadDenominationsComfirmed(long Money_collection_Id)
    {
      TerminalDenominationsDAO _td_dao = new TerminalDenominationsDAO();

      this.Denominations = _td_dao.GetDenominationsConfirmed(Money_collection_Id);
    } // LoadDenominationsComfirmed
  } // TerminalDenominations
}
