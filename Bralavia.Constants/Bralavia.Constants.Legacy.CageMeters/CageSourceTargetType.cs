// Kind of a cage source or target.
namespace Bralavia.Constants.Legacy.CageMeters
{
  public enum CageSourceTargetType
  {
    Cashier = 0,
    MobileBank = 1,
    NoteAcceptor = 2,
    Stacker = 3
  } // CageSourceTargetType
}
