// Result of checking an extended barred list file's layout. Ok keeps its number from the 005 copy
// (WELVOLIA.Common.Entrances.BarredListExtended.ValidLayoutResult); the others follow in order.
namespace Bralavia.Constants.Legacy
{
  public enum ValidLayoutResult
  {
    Ok = 1,
    VALID_LAYOUT = 2,
    INVALID_DATA = 3,
    INVALID_LAYOUT = 4,
    EXCEPTION = 5
  } // ValidLayoutResult
}
