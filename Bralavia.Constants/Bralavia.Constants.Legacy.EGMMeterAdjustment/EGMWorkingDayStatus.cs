// EGMWorkingDayStatus: the state of an EGM working day (EGM_DAILY.ED_STATUS). PHYSICAL_COUNT is the closed day
// of the 005 copy (005 EGMMeterAdjustment/EGMWorkingDayStatus.cs: CLOSED 1); USERCARD_CLOSED follows in order.
namespace Bralavia.Constants.Legacy.EGMMeterAdjustment
{
  public enum EGMWorkingDayStatus
  {
    PHYSICAL_COUNT = 1,
    USERCARD_CLOSED = 3,
  } // EGMWorkingDayStatus
}
