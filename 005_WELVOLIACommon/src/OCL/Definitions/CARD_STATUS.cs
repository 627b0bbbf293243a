/*
 * Card status text values; the INACTIVE constant holds the string blocked.
 */
namespace WELVOLIA.Common.OCL.Definitions
{
  public static class CARD_STATUS
  {
    public const string ACTIVE = "active";
    public const string INACTIVE = "blocked";
  }
}
