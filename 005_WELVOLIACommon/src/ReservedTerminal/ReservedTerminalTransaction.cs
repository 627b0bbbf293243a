/*
 * Records one terminal reservation: its keys, its local and UTC start and end times, its minute
 * limits and its status.
 */
using System;
namespace WELVOLIA.Common.ReservedTerminal
{
  public class ReservedTerminalTransaction : object
  {
    public long ID { get; set; }
    public ReservedTerminalReservedRequest Keys { get; set; }
    public DateTime StartReserved { get; set; }
    public DateTime EndReserved { get; set; }
    public DateTime StartUtc { get; set; }
    public DateTime EndUtc { get; set; }
    public int MaxMinutes { get; set; }
    public int TotalMinutes { get; set; }
    public ReservedStatusType Status { get; set; }

    /// <summary>
    /// Closes the reservation at the current time and stores the elapsed whole minutes counted from
    /// StartUtc, so StartUtc must be set first. For example, 10:00:00 to 10:07:50 UTC gives 7.83,
    /// truncated to 7.
    /// </summary>
    internal void CalculateMinutes()
    {
      this.EndReserved = DateTime.Now;
      this.EndUtc = this.EndReserved.ToUniversalTime();
      this.Status = ReservedStatusType.Completed;
      TimeSpan timeSpan = this.EndUtc - this.StartUtc;
      this.TotalMinutes = (int)timeSpan.TotalMinutes;
    }
  }
}
