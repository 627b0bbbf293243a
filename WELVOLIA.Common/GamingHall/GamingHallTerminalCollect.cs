using System;


using System.Data.SqlClient;

using WELVOLIA.Common;
using Bralavia.Enums.TerminalConfiguration.Entities;
using Bralavia.Enums;
using SpreadsheetGear;
using WELVOLIA.CommonA.GamingHall;

namespace WELVOLIA.Common.GamingHall
{
  /// <summary>
  /// Ordered by TerminalName through IComparable, so a list of these can be sorted by machine name
  /// with List.Sort().
  /// </summary>
  public class GamingHallTerminalCollect : GamingHallTerminal, IComparable<GamingHallTerminalCollect>
  {
    #region Attributes

    TerminalCollectRefill m_terminal_collect_refill;

    #endregion

    #region Constructor

    public GamingHallTerminalCollect(Int32 TerminalId)
    {
      this.TerminalId = TerminalId;
      // The collect-refill helper is built for the same terminal id passed in, so both always
      // refer to the same machine.
      m_terminal_collect_refill = new TerminalCollectRefill(TerminalId);
    }


    #endregion

    #region Properties

    // String because input format is free, depends on each meter name.
    public String NewMeters { get; set; }
    public String InitialMeters { get; set; }
    public DateTime InitialDate { get; set; }

    // Denominations consolidated with previous collect. For each denomination => MAX (NewMeter - CurrentMeter, 0)
    public TerminalDenominations RefillAmount { get; set; }

    // Denominations consolidated that were deleted in TITO_COLLECTION_MONEY_MOVEMENTS table (by Dispute Collection) with the current refill.  
    // For each denomination = Deleted(TITO_COLLECTION_MONEY_MOVEMENTS)
    public TerminalDenominations DisputeAmount { get; set; }

    // Denominations consolidated for Withdrawal with the current refill. For each denomination: 
    //   MAX (New_denominations.value > Saved_collect_denominations.value  , Current_denominations.value) => Current Value
    // 
    //   MIN (New_denominations.value < Saved_collect_denominations.value  , 0) => In Box  
    public TerminalDenominations WithdrawMoneyAmount { get; set; }

    // Denominations consolidated for any variation with the current refill. For each denomination: 
    //   MAX (New_denominations.count > Current_denominations.count   , Current_denominations.value) => Current Value
    // 
    //   MIN (New_denominations.count < Current_denominations.count  , 0) => Optional Amount
    public TerminalDenominations OperationalDepositMoneyAmount { get; set; }

    // Indicate the origin of operational deposit amount verification
    public Boolean originDataBase { get; set; }

    // Provide the NewMeters entered, or if it's empty, the current ones.
    public String EditableMeters
    {
      get
      {
        // Empty or null NewMeters falls back to CurrentMeters, so the grid shows the stored
        // reading until the user types a new one.
        return (String.IsNullOrEmpty(NewMeters) ? CurrentMeters : NewMeters);
      }
    }

    public GamingHallLocalCollectionBL.MeterReadingStatus MeterStatus { get; set; }

    // Cashier movement
    public TITO_MONEY_COLLECTION_STATUS? StatusMoneyCollectionCollected { get; set; }
    /// <summary>
    /// Null means no refill movement has been recorded for this collection yet.
    /// </summary>
    public TITO_MONEY_COLLECTION_STATUS? StatusMoneyCollectionRefill    { get; set; }
    
    // Grid Status (used to update terminal grid data)
    public MCGridStatus StatusGrid { get; set; }

    public DateTime? LastUpdated { get; set; }

    public Boolean IsStackerChangedOK { get; set; }

    // TITO Change
    public Int32  NumTerminals { get; set; }

    public String UserName { get; set; }

    public String CurrentMeters { get; set; }
    public String Comments { get; set; }

    // Report the Handpay and Withdrawal, for SAS-HOST terminals
    public Decimal Handpay { get; set; }
    public Decimal Withdrawal { get; set; }

    // Report the Refill
    public Decimal Refill { get; set; }

    public String ErrorCollectId { get; set; }

    /// <summary>
    /// The cashier sessions have internal setters, so only code in this assembly sets which
    /// sessions took part in the collect, refill and dispute.
    /// </summary>
    public CashierSessionInfo CashierSessionCollect { get; internal set; }

    public CashierSessionInfo CashierSessionRefill { get; internal set; }

    public CashierSessionInfo CashierSessionDispute { get; internal set; }

    #endregion

    #region Interface

    /// <summary>
    /// A null other sorts before this item. Two terminals with the same name compare equal and keep
    /// no fixed order.
    /// </summary>
    public int CompareTo(GamingHallTerminalCollect other)
    {
      if (other == null)
          return 1;

      // TerminalName must not be null here, or the call throws. String.CompareTo compares by the
      // current culture, not by ordinal.
      return TerminalName.CompareTo(other.TerminalName);
    }

    #endregion
  }
}
