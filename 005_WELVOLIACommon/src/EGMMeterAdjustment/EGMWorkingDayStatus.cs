/*
 * Working day status for EGM meter adjustment, with NONE as -1.
 */
namespace WELVOLIA.Common.EGMMeterAdjustment
{
  public enum EGMWorkingDayStatus
  {
    NONE = -1,
    OPEN = 0,
    CLOSED = 1,
    IN_PROGRESS = 2
  }
}
