// TRANSFER_CREDIT_RESULT: the result of transferring credit from one account to another. The numbers
// are those of the older copy (nested in the older Accounts), under the names the newer code uses.
namespace WELVOLIA.Common
{
  public enum TRANSFER_CREDIT_RESULT
  {
    OK = 1,
    TRANSFER_CREDIT_OK = OK,
    TARGET_ACCOUNT_HAVE_NO_CREDIT = 2,
    SOURCE_ACCOUNT_HAVE_PROMO = 3,
    SOURCE_ACCOUNT_IN_GAME = 4,
    TARGET_ACCOUNT_IN_GAME = 5,
    TARGET_ACCOUNT_IS_SOURCE_ACCOUNT = 6,
  } // TRANSFER_CREDIT_RESULT
}
