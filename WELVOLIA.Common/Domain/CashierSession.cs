/*
 * Data holder for a cashier session, inheriting Id and IsNew; ClosingDate is nullable, so a
 * session may have none.
 */
using System;
using Bralavia.Enums;

namespace WELVOLIA.Common.Domain
{
  public class CashierSession : BaseEntity
  {
    public String Name { get; set; }
    public Int64 CashierId { get; set; }
    public Int64 UserId { get; set; }
    public DateTime OpeningDate { get; set; }
    public DateTime? ClosingDate { get; set; }
    public CASHIER_SESSION_STATUS Status { get; set; }
    public Decimal Balance { get; set; }
  }
}
