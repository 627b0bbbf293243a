// RelatedDeviceDrawMode: where a cash desk draw is played: not on a related device, on the default device, or on an EGM.
namespace Bralavia.Constants.Legacy.CashDeskDraw
{
  public enum RelatedDeviceDrawMode
  {
    None = 0,
    NONE = 0,
    DEFAULT = 1,
    EGM = 2,
    // The 005 recharge's names: no related device with the tablet on (the cashier draws), and the tablet off,
    // which CashDeskDrawBusinessLogic.CashDeskDrawMode gives as EGM.
    NoDeviceAutoDraw = None,
    NoTabletDraw = EGM,
  } // RelatedDeviceDrawMode
}
