// How UpdateCageMeters applies a value to the cage meters.
namespace Bralavia.Constants.Legacy.CageMeters
{
  public enum UpdateCageMetersOperationType
  {
    ADD = 0,
    CageTableCommit = 1
  } // UpdateCageMetersOperationType
}
