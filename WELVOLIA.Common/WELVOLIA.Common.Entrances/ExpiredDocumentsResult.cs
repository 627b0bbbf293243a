// Result of a customer's expired documents check (moved from the 005 Entrances/ExpiredDocumentsResult.cs).
namespace WELVOLIA.Common.Entrances
{
  public enum ExpiredDocumentsResult
  {
    /// <summary>
    /// These are implicit values, so inserting a member renumbers all later ones.
    /// </summary>
    None,
    Error,
    Processing,
    HasExpiredDocuments,
    DoesNotHaveExpiredDocuments
  } // ExpiredDocumentsResult
}
