// Result of the check of a customer's documents for expiry at reception.
namespace Bralavia.Constants.Legacy
{
  public enum ExpiredDocumentsResult
  {
    CheckingAccount = 0,
    DocsExpired = 1,
    DocsNotExpired = 2,
    DBError = 3
  } // ExpiredDocumentsResult
}
