// PlayModeState: whether play mode (the general param Cashier.PlayMode) is on.
namespace WELVOLIA.CommonA
{
  public enum PlayModeState
  {
    MODE_OFF = 0,
    MODE_ON = 1
  } // PlayModeState
}
