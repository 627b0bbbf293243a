/*
 * A single fixed three-letter currency code, kept as text.
 */
namespace WELVOLIA.Common.OCL.Definitions
{
  public static class CURRENCY
  {
    public const string CODE = "MXN";
  }
}
