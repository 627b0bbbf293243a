// Cage concepts the cage meters code names.
namespace Bralavia.Constants.Legacy.CageMeters
{
  public enum CageConceptId
  {
    ExciseTax = 0,
    Tips = 1
  } // CageConceptId
}
