// GU_USER_TYPE: the type of a GUI user (GUI_USERS.GU_USER_TYPE): a person or one of the system users.
namespace Bralavia.Enums
{
  public enum GU_USER_TYPE
  {
    USER = 0,
    ANY = 1,
    CountR = 2,
    GAMING_HALL = 3,
    GUI = 4,
    NOT_ASSIGNED = 5,
    PERSONAL = 6,
    SUPERUSER = 7,
    SYS_ACCEPTOR = 8,
    SYS_C2GO = 9,
    SYS_CASHIER = 10,
    SYS_COUNTR = 11,
    SYS_EXTERNAL_REDEMPTION = 12,
    SYS_GAMEGATEWAY = 13,
    SYS_GAMING = 14,
    SYS_GAMING_HALL = 15,
    SYS_GAMING_TABLE = 16,
    SYS_GT = 17,
    SYS_OCL = 18,
    SYS_PROMOBOX = 19,
    SYS_REDEMPTION = 20,
    SYS_ROBOT = 21,
    SYS_SELLEVAN = 22,
    SYS_SYSTEM = 23,
    SYS_T3GS_SERVER = 24,
    SYS_TITA = 25,
    SYS_TITO = 26,
    SYS_WIN = 27,
    SYS_WXP = 28,
    SYS_vendor = 29,
    TITO = SYS_TITO, // the system user MexicoRoute/TerminalCashierCollection asks GetSystemUser for, logging it as SYS_TITO
    UNKNOWN = 31
  } // GU_USER_TYPE
}
