/*
 * One customer visit at a site and venue on a gaming day, with level and VIP flag. Age and gender
 * are signed bytes, limited to -128 through 127.
 */
using System;

namespace WELVOLIA.Common.Entrances.Entities.Persistence
{
  public class CustomerVisit
  {
    public Int32 SiteId { get; set; }
    public Int64 VisitId { get; set; }
    public Int32 GamingDay { get; set; }
    public Int64 CustomerId { get; set; }
    public Int32 Level { get; set; }
    public Boolean IsVip { get; set; }
    public SByte Age { get; set; }
    public SByte Gender { get; set; }
    public Int32 VenueId { get; set; }
  }
}
