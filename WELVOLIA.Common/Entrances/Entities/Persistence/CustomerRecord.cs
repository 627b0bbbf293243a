/*
 * Header of a customer record, linking a record id to a customer, with deletion flag, creation and
 * optional expiry, merge ids and hidden-data account.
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
    public Int64 MergeCustomer1 { get; set; }
    public Int64 MergeCustomer2 { get; set; }
    public Int64 HiddenDataAccountId { get; set; }
  }
}
