// ACCOUNT_MARITAL_STATUS: the marital status of an account holder (AC_HOLDER_MARITAL_STATUS); EMPTY for
// none given, the others numbered in the order the 005 CardData.MaritalStatusString lists them.
namespace Bralavia.Constants.Legacy
{
  public enum ACCOUNT_MARITAL_STATUS
  {
    EMPTY = 0,
    SINGLE = 1,
    MARRIED = 2,
    DIVORCED = 3,
    WIDOWED = 4,
    UNMARRIED = 5,
    OTHER = 6,
    UNSPECIFIED = 7,
    ANNULED = 8,
  } // ACCOUNT_MARITAL_STATUS
}
