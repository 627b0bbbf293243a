/*
 * Payment state: Pending is zero and the default, Paid is one.
 */
namespace WELVOLIA.Common.Junkets
{
  public enum Status
  {
    Pending = 0,
    Paid = 1
  }
}
