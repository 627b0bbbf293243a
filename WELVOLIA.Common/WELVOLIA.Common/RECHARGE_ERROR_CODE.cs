// RECHARGE_ERROR_CODE: why a recharge (or a promotion credited like one) failed; OK when it did not.
namespace WELVOLIA.Common
{
  public enum RECHARGE_ERROR_CODE
  {
    OK = 0,
    NO_ERROR = OK,
    INTERNAL_ERROR_DB = 1,
    LIMIT_EXCEEDED = 2,
    MAX_ALLOWED_RECHARGE_LIMIT_EXCEEDED = 3,
    OUT_GAMING_DAY = 4,
    PLAY_SESSION_ERROR = 5,
    RECHARGE_CANCELLED = 6,
    DRAW_CONFIGURATION_ERROR = 7,
    DRAW_NOT_SAVED = 8,
    DRAW_SERVER_NOT_AVAILABLE = 9,
    DRAW_UNHANDLED_ERROR = 10,
  } // RECHARGE_ERROR_CODE
}
