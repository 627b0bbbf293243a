// A mobile bank card and its limits (joined from 005 MobileBank.cs, which stays out: older copy).
using System;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Plain data holder for one mobile cashier card; fields are public and no default is set, so
  /// every Currency member starts as its type's default until a caller fills it.
  /// </summary>
  public class MBCardData
  {
    public Int64 CardId;
    public String HolderName;
    public Boolean Blocked;
    public String TrackData;
    public CardTrackData CardTrackData;
    public Currency SalesLimit;           // Recharge limit per day
    public Currency InitialLimit;         // Only set in new recharges. LIMIT for the current cashier session.    
    public Currency DisposedCash;         // Disposed cash
    public Currency DepositCash;          // Deposit cash
    public Currency LimitExtensions;
    public Currency PendingCash;          // Exchange limit per cashier session
    public Currency BalanceLost;
    public Boolean SessionClosed;        // Mobile bank cashier session
    public String Pin;
    public Currency TotalLimit;           // Sum(All recharges)
    public Currency RechargeLimit;        // recharge per recharge
    public Int32 NumberOfRechargesLimit;  // number of recharges
    public String EmployeeCode;           // Code for PROMOTION_NUMBER_PREFIX
    /// <summary>
    /// Read together with the card and expected unchanged at update time, so a stale copy should
    /// not overwrite newer data.
    /// </summary>
    public Int64 Timestamp;               // Timestamp for Read/Update.
    public Int32 SiteId;
    public Int32 LastTerminalId;
    public String LastTerminalName;
    public DateTime LastActivity;
    public Int64 CurrentCashierSessionId;
    public Boolean HadMovementsInThisCashierSession;

    public Currency OverCash;                   // A credit tool for exceed $TotalInput.
    public Currency ShortFallCash;              // ShortFall indicator
    public Currency OverCashSession;            // A credit tool for exceed $TotalInput.
    public Currency ShortFallCashSession;       // ShortFall indicator

    /// <summary>
    /// Links the card to an MBUserData entry through the same UserId value.
    /// </summary>
    public Int32 UserId;                        // Id of the mobile bank user.
    public Boolean IsVirtualCard;

    public MBCardData()
    {
    }
  } // MBCardData
}
