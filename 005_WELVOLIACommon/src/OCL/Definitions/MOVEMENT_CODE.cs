/*
 * Integer direction codes: 0 toward the closed loop, 1 toward the open loop.
 */
namespace WELVOLIA.Common.OCL.Definitions
{
  public static class MOVEMENT_CODE
  {
    public const int TOCLOSEDLOOP = 0;
    public const int TOOPENLOOP = 1;
  }
}
