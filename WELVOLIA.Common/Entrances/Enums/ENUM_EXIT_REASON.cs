/*
 * Exit reasons; NONE at 0 is what an unset value holds.
 */
namespace WELVOLIA.Common.Entrances.Enums
{
  public enum ENUM_EXIT_REASON
  {
    NONE = 0,
    RECEPTION = 1,
    DISABLED = 2
  }
}
