/*
 * Declares the callback signatures that receive black-list check results and expired-document
 * check results.
 */
namespace WELVOLIA.Common.Entrances
{
  #region Delegates

  public delegate void BlackListResultHandler(BlackListResultInfo Event);
  public delegate void ExpiredDocumentsResultHandler(ExpiredDocumentsResultInfo Event);
  #endregion
}
