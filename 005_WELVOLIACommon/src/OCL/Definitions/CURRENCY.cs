/*
 * Fixed ISO 4217 currency code, kept as a string constant.
 */
namespace WELVOLIA.Common.OCL.Definitions
{
  public static class CURRENCY
  {
    public const string CODE = "MXN";
  }
}
