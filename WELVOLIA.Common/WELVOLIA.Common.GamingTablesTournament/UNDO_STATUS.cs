// UNDO_STATUS: undo state of a tournament movement (GTTM_UNDO_STATUS): NOT_SET until it is undone, DELETED for the undo rows; numbered in order.
namespace WELVOLIA.Common.GamingTablesTournament
{
  public enum UNDO_STATUS
  {
    NOT_SET = 0,
    DELETED = 1,
  } // UNDO_STATUS
}
