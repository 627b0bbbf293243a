/*
 * Outcome of editing a soft count: OK is 0, missing id is 1, error is 2.
 */
namespace WELVOLIA.Common.CollectionImport
{
  public enum SOFTCOUNT_EDIT_RESULT
  {
    EDIT_STATUS_OK = 0,
    EDIT_STATUS_ID_NOT_EXISTS = 1,
    EDIT_STATUS_ERROR = 2,
  }
}
