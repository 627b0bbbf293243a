/*
 * Integer direction codes for moving a balance: zero toward the closed loop, one toward the open
 * loop.
 */
namespace WELVOLIA.Common.OCL.Definitions
{
  public static class MOVEMENT_CODE
  {
    public const int TOCLOSEDLOOP = 0;
    public const int TOOPENLOOP = 1;
  }
}
