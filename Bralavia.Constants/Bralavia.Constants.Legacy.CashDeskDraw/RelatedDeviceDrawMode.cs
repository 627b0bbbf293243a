// RelatedDeviceDrawMode: where a cash desk draw is played: not on a related device, on the default device, or on an EGM.
namespace Bralavia.Constants.Legacy.CashDeskDraw
{
  public enum RelatedDeviceDrawMode
  {
    None = 0,
    NONE = 0,
    DEFAULT = 1,
    EGM = 2,
  } // RelatedDeviceDrawMode
}
