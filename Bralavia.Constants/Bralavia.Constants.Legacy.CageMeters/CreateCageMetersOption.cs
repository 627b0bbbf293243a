// How CreateCageMeters sets the meters of a new cage session.
namespace Bralavia.Constants.Legacy.CageMeters
{
  public enum CreateCageMetersOption
  {
    NotUpdate = 0,
    ResetToSystem = 1,
    ResetToZero = 2
  } // CreateCageMetersOption
}
