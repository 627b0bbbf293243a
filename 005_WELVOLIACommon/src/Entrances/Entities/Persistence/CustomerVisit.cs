/*
 * One customer visit on a gaming day. It holds the customer's level and VIP flag, with age and
 * gender stored as signed bytes.
 */
using System;

namespace WELVOLIA.Common.Entrances.Entities.Persistence
{
  public class CustomerVisit
  {
    public Int64 VisitId { get; set; }

    public Int32 GamingDay { get; set; }

    public Int64 CustomerId { get; set; }

    public Int32 Level { get; set; }

    public Boolean IsVip { get; set; }

    public SByte Age { get; set; }

    public SByte Gender { get; set; }
  }
}
