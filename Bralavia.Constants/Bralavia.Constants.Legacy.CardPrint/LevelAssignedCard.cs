// Whether a card template is assigned to a level (from the 005 CardPrintBusinessLogic). Values travel
// to SQL as parameters and come back from ExecuteScalar cast to this enum. NONE is only the starting value.
namespace Bralavia.Constants.Legacy.CardPrint
{
  public enum LevelAssignedCard
  {
    NONE = 0,
    NO_ASSIGNED = 1,
    ASSIGNED_DEFAULT = 2,
    ASSIGNED_NO_DEFAULT = 3
  } // LevelAssignedCard
}
