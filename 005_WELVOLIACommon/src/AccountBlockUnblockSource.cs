/*
 * Names each source of an account block or unblock, numbered 0 to 9 in sequence; GUI is zero, the
 * default value.
 */
namespace WELVOLIA.Common
{
  public enum AccountBlockUnblockSource
  {
    GUI = 0,
    CASHIER = 1,
    C2GO_INTERNAL = 2,
    C2GO_EXTERNAL_USER = 3,
    C2GO_EXTERNAL_SYSTEM = 4,
    RECEPTION_BLACKLIST = 5,
    SYSTEM_LEVEL_UPGRADE = 6,
    SYSTEM_LEVEL_DOWNGRADE = 7,
    INTRUSION = 8,
    EMAIL_VALIDATION = 9
  }
}
