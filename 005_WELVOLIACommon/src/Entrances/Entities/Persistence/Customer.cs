/*
 * Wraps a single customer identifier and nothing else.
 */
using System;

namespace WELVOLIA.Common.Entrances.Entities.Persistence
{
  public class Customer
  {
    #region Attributes

    public Int64 CustomerId { get; set; }
    #endregion
  }
}
