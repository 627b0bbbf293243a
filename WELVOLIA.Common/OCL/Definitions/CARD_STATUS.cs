/*
 * Card status text; INACTIVE holds the string blocked, not inactive.
 */
namespace WELVOLIA.Common.OCL.Definitions
{
  public static class CARD_STATUS
  {
    public const string ACTIVE = "active";
    public const string INACTIVE = "blocked";
  }
}
