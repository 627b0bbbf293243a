/*
 * Plain data carrier for one money collection at a venue, with optional links to a terminal, user,
 * cashier session and settlement, its dates and status, expected bill and coin totals, and meter
 * snapshots.
 */
using System;

namespace WELVOLIA.Common.MexicoRoute
{
  public class MoneyCollectionInfo
  {
    #region Properties

    public Int32 VenueId { get; set; }
    public Int64 CollectionId { get; set; }
    public Int32? TerminalId { get; set; }
    public Int32? UserlId { get; set; }
    public Int64? CashierSessionId { get; set; }
    public Int64? SettlementId { get; set; }
    public DateTime? Collection { get; set; }
    public DateTime? Extraction { get; set; }
    public TITO_MONEY_COLLECTION_STATUS? Status { get; set; }
    public decimal ExpectedBillAmount { get; set; }
    public Int32 ExpectedBillCount { get; set; }
    public decimal ExpectedCoinAmount { get; set; }
    public Int32 ExpectedCoinCount { get; set; }
    public decimal? OutBills { get; set; }
    public decimal? OutCoins { get; set; }
    public decimal? OutCents { get; set; }
    /// <summary>
    /// Meters are held as raw strings, and nothing in this class parses or checks them.
    /// </summary>
    public String InitialMeters { get; set; }
    public String FinalMeters { get; set; }

    #endregion
  }
}
