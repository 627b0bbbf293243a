// DrawGenderFilter: the gender a draw is open to.
namespace Bralavia.Constants.Legacy.Draws
{
  public enum DrawGenderFilter
  {
    ALL = 0,
    MEN = 1,
    WOMEN = 2,
  } // DrawGenderFilter
}
