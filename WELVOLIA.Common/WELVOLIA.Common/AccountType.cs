// AccountType: the kind of an account (AC_TYPE of ACCOUNTS). ACCOUNT_WIN = 2 is the number the
// code's SQL names ("ac_type IN (2,5) -- WIN & GS"); 3 and 5 stand for kinds no caller names, so
// the other names follow after them in order.
namespace WELVOLIA.Common
{
  public enum AccountType
  {
    // the kind of an account not typed yet (MobileBankConfig: new mobile bank accounts)
    ACCOUNT_UNKNOWN = 0,
    ACCOUNT_WIN = 2,
    ACCOUNT_VIRTUAL_CASHIER = 6,
    VIRTUAL_CASHIER = ACCOUNT_VIRTUAL_CASHIER,
    ACCOUNT_VIRTUAL_TERMINAL = 7,
    ACCOUNT_VIRTUAL_CAGE = 8,
    ACCOUNT_VIRTUAL_TITO = 9,
    ACCOUNT_VIRTUAL_CASHLESS = 10,
    ACCOUNT_DELETED = 11,
    ACCOUNT_MERGED = 12,
    ACCOUNT_JACKPOT = 13,
  } // AccountType
}
