/*
 * How much tax is returned: none, partial or total.
 */
namespace WELVOLIA.Common
{
  public enum TaxReturnMode
  {
    None = 0,
    Partial = 1,
    Total = 2,
  }
}
