/*
 * Plain data holder for a reason: amount and currency, id, name and description, with no
 * validation.
 */
using System;

namespace WELVOLIA.Common.GamingHall
{
  public class GamingHallTerminalReasons
  {
    public decimal Amount { get; set; }
    public string Currency { get; set; }
    public Int64 ReasonId { get; set; }
    public String Description { get; set; }
    public String Name { get; set; }
  }
}
