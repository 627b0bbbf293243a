/*
 * Two-character cancellation codes kept as strings, so their leading zeros are preserved.
 */
namespace WELVOLIA.Common.OCL.Definitions
{
  public static class CANCELLATION_CODE
  {
    public const string ACTIVE = "00";
    public const string STOLEN = "02";
  }
}
