/*
 * Wraps a single 64-bit customer id and nothing else.
 */
using System;

namespace WELVOLIA.Common.Entrances.Entities.Persistence
{
  public class Customer
  {
    public Int64 CustomerId { get; set; }
  }
}
