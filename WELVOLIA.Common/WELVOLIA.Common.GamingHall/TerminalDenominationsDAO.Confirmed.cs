using System.Collections.Generic;

// TerminalDenominationsDAO, part read by TerminalDenominations.LoadDenominationsComfirmed: the confirmed
// denominations of a money collection (MONEY_COLLECTION_DETAILS_TMP, the same MCD_ columns as the collected
// ones), read like the expected ones (ReadDenominations).
namespace WELVOLIA.Common.GamingHall
{
  partial class TerminalDenominationsDAO
  {
    /// <summary>
    /// The confirmed denominations (MONEY_COLLECTION_DETAILS_TMP.MCD_NUM_COLLECTED), read in a transaction of its own.
    /// </summary>
    public List<TerminalCurrencyItem> GetDenominationsConfirmed(long? Money_collection_Id)
    {
      return ReadDenominations("SELECT MCD_FACE_VALUE, MCD_NUM_COLLECTED FROM MONEY_COLLECTION_DETAILS_TMP " +
                               "WHERE MCD_COLLECTION_ID = @pMoneyCollection", Money_collection_Id);
    } // GetDenominationsConfirmed
  } // TerminalDenominationsDAO
}
