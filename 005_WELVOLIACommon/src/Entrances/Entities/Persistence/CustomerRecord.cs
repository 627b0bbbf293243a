/*
 * Header of a customer record: its ID, the owning customer, a deleted flag, its creation time and
 * an optional expiration.
 */
using System;

namespace WELVOLIA.Common.Entrances.Entities.Persistence
{
  public class CustomerRecord
  {
    public Int64 RecordId { get; set; }

    public Int64 CustomerId { get; set; }

    public Boolean Deleted { get; set; }

    public DateTime Created { get; set; }

    public DateTime? Expiration { get; set; }
  }
}
