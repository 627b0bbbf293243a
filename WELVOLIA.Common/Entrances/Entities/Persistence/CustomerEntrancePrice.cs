/*
 * One entrance price: id, description, Currency amount and the customer level it applies to.
 */
using System;

namespace WELVOLIA.Common.Entrances.Entities.Persistence
{
  public class CustomerEntrancePrice
  {
    public long EntrancePriceId { get; set; }
    public String Description { get; set; }
    public Currency Price { get; set; }
    public Int16 CustomerLevel { get; set; }
  }
}
