/*
 * Describes one entrance price: its ID, a description, a Currency amount and a customer level.
 */
using System;
using System.Xml.Serialization;

namespace WELVOLIA.Common.Entrances.Entities.Persistence
{
  public class CustomerEntrancePrice
  {
    public Int64 EntrancePriceId { get; set; }

    public String Description { get; set; }

    public Currency Price { get; set; }

    public Int16 CustomerLevel { get; set; }
  }
}
