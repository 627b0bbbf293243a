/*
 * Holds the header of one money collection. It carries the ids, the nullable collection and
 * extraction times and status, the expected bill and coin amounts and counts, the nullable out
 * amounts, and the initial and final meters kept as strings. Nothing here fills or checks these
 * values, so the nullable members can stay null.
 */
using System;

namespace WELVOLIA.Common.GamingHall
{
  public class MoneyCollectionInfo
  {
    public long CollectionId { get; set; }
    public int? TerminalId { get; set; }
    public int? UserlId { get; set; }
    public long? CashierSessionId { get; set; }
    public DateTime? Collection { get; set; }
    public DateTime? Extraction { get; set; }
    public TITO_MONEY_COLLECTION_STATUS? Status { get; set; }
    public decimal ExpectedBillAmount { get; set; }
    public int ExpectedBillCount { get; set; }
    public decimal ExpectedCoinAmount { get; set; }
    public int ExpectedCoinCount { get; set; }
    public decimal? OutBills { get; set; }
    public decimal? OutCoins { get; set; }
    public decimal? OutCents { get; set; }
    public string InitialMeters { get; set; }
    public string FinalMeters { get; set; }
  }
}
