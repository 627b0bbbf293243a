/*
 * Plain data holder for one money collection. It holds the terminal, UserlId and cashier session
 * links, the collection and extraction times, the status, and the expected and collected bill and
 * coin figures. It also holds the out amounts, the initial and final meter strings and an
 * ExpectedCalculated flag. Its nullable members let a caller tell an unset value from zero, and it
 * has no logic of its own.
 */
using System;

namespace WELVOLIA.Common.GamingHall
{
  public class MoneyCollectionInfo
  {
    #region "Properties"

    public Int64 CollectionId { get; set; }
    public Int32? TerminalId { get; set; }
    public Int32? UserlId { get; set; }
    public Int64? CashierSessionId { get; set; }
    public DateTime? Collection { get; set; }
    public DateTime? Extraction { get; set; }
    public TITO_MONEY_COLLECTION_STATUS? Status { get; set; }
    public Decimal ExpectedBillAmount { get; set; }
    public Int32 ExpectedBillCount { get; set; }
    public Decimal ExpectedCoinAmount { get; set; }
    public Int32 ExpectedCoinCount { get; set; }
    public Decimal? OutBills { get; set; }
    public Decimal? OutCoins { get; set; }
    public Decimal? OutCents { get; set; }
    public String InitialMeters { get; set; }
    public String FinalMeters { get; set; }
    public Decimal CollectedBillAmount { get; set; }
    public Decimal CollectedCoinAmount { get; set; }
    public Decimal OutReTicketAmount { get; set; }
    public Boolean ExpectedCalculated { get; set; }
    #endregion

  }
}
