/*
 * Two session states; the default value 0 reads as CLOSED, not OPEN.
 */
namespace WELVOLIA.Common
{
  public enum MbSessionStatus
  {
    CLOSED = 0,
    OPEN = 1
  }
}
