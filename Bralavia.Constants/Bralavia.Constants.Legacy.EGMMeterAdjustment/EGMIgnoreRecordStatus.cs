// EGMIgnoreRecordStatus: whether a meters history record is left out of the EGM adjustment.
namespace Bralavia.Constants.Legacy.EGMMeterAdjustment
{
  public enum EGMIgnoreRecordStatus
  {
    NotIgnored = 0,
  } // EGMIgnoreRecordStatus
}
