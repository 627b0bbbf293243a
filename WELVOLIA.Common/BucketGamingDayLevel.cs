/*
 * One gaming-day level: a percentage paired with a From–To decimal range.
 */
using System;

namespace WELVOLIA.Common
{
  public class BucketGamingDayLevel
  {
    public Decimal Percentage{ get; set; }
    public Decimal FromRange { get; set; }
    public Decimal ToRange { get; set; }
  }
}
