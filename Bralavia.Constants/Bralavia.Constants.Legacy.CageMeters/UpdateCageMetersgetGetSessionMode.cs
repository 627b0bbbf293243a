// Which cage session UpdateCageMeters updates.
namespace Bralavia.Constants.Legacy.CageMeters
{
  public enum UpdateCageMetersgetGetSessionMode
  {
    Current = 0,
    Min = 1,
    NotGet = 2
  } // UpdateCageMetersgetGetSessionMode
}
