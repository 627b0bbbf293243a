/*
 * Two enums: who made a terminal reservation and its status; every cancellation status sets the
 * 128 bit plus one distinct lower bit.
 */
namespace WELVOLIA.Common.ReservedTerminal
{
  public enum ReserveType
  {
    PlayerOnTerminal = 0,
    GUIUser = 1,
  }

  public enum ReservedStatusType
  {
    Unknown = 0,
    Reserved = 1,
    Lapsed = 2,
    Completed = 3,
    CanceledFromGUIUser = 129,
    CanceledFromSystem = 130,
    CanceledFromPlayer = 132,
    // Further cancellation bits (128 | 8, 128 | 16), the ones PlaySafe checks.
    CanceledLogoutPlayer = 136,
    CanceledFromSalesFloor = 144
  }
}
