/*
 * Single-letter marital status codes, each one distinct, with N for a status that is not
 * available.
 */
namespace WELVOLIA.Common.OCL.Definitions
{
  public static class MARITAL_STATUS
  {
    public const string MARRIED = "C";
    public const string DIVORCED = "D";
    public const string SINGLE = "S";
    public const string WIDOWED = "V";
    public const string COHABITATION = "U";
    public const string NOT_AVAILABLE = "N";
  }
}
