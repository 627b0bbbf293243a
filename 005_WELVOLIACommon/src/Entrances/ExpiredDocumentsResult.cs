/*
 * Expired document check outcomes, with None as 0, plus a handler receiving
 * ExpiredDocumentsResultInfo.
 */
namespace WELVOLIA.Common.Entrances
{
  public enum ExpiredDocumentsResult
  {
    None,
    Error,
    Processing,
    HasExpiredDocuments,
    DoesNotHaveExpiredDocuments
  }

  public delegate void ExpiredDocumentsResultHandler(ExpiredDocumentsResultInfo Event);
}
