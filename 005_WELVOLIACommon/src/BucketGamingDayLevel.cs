/*
 * One gaming-day level: a percentage paired with a From-To decimal range.
 */
namespace WELVOLIA.Common
{
  public class BucketGamingDayLevel
  {
    public decimal Percentage { get; set; }

    public decimal FromRange { get; set; }

    public decimal ToRange { get; set; }
  }
}
