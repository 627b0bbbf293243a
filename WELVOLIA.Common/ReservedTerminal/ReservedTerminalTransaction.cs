using System;

namespace WELVOLIA.Common.ReservedTerminal
{
  /// <summary>
  /// One reservation of a terminal by an account, from start to completion.
  /// </summary>
  public class ReservedTerminalTransaction
  {
    /// <summary>
    /// Reserve Terminal Transaction ID
    /// </summary>
    public long ID { get; set; }
    /// <summary>
    /// primary keys for identify transaction
    /// </summary>
    public ReservedTerminalReservedRequest Keys { get; set; }
    /// <summary>
    /// Date and time when the player logged in.
    /// Local Time
    /// </summary>
    public DateTime StartReserved { get; set; }
    /// <summary>
    /// Date and time when the player logged out.
    /// Local Time
    /// </summary>
    public DateTime EndReserved { get; set; }
    /// <summary>
    /// Date and time when the player logged in.
    /// UTC
    /// </summary>
    public DateTime StartUtc { get; set; }
    /// <summary>
    /// Date and time when the player logged out.
    /// UTC
    /// </summary>
    public DateTime EndUtc { get; set; }
    /// <summary>
    /// Maximum minutes allowed for configurated user level
    /// </summary>
    public int MaxMinutes { get; set; }
    /// <summary>
    /// Minutes used until the player stated 
    /// </summary>
    public int TotalMinutes { get; set; }
    /// <summary>
    /// Transaction status
    /// </summary>
    public ReservedStatusType Status { get; set; }
    /// <summary>
    /// Calculate total minutes for transaction  
    /// </summary>
    internal void CalculateMinutes()
    {
      // Minutes come from the UTC pair, so a change of local clock offset between start and end
      // does not alter the count.
      EndReserved = DateTime.Now;
      EndUtc = EndReserved.ToUniversalTime();

      //After confirmed transaction it is marked as 'Completed'
      Status = ReservedStatusType.Completed;

      TimeSpan _difference;

      _difference = EndUtc - StartUtc;

      // The cast truncates: 90.8 minutes is recorded as 90.
      TotalMinutes = (int)_difference.TotalMinutes;
    }
  }
}
