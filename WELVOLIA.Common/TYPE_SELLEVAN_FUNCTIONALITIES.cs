/*
 * Functionality codes numbered consecutively from 0 (unknown) to 29. Each member has an explicit
 * value, so adding a member does not shift the others.
 */
namespace WELVOLIA.Common
{
  public enum TYPE_SELLEVAN_FUNCTIONALITIES
  {
    UNKNOWN = 0,
    ACCOUNT_INFO = 1,
    RAFFLES = 2,
    PROMOTIONS = 3,
    JACKPOT = 4,
    LOYALTY_CLUB = 5,
    EXCHANGES = 6,
    NOTIFY_JACKPOT = 7,
    GAMEGATEWAY = 8,
    FB = 9,
    BONUSING_GAMES = 10,
    EDRAWINGS = 11,
    SHOW_VIDEO = 12,
    CUSTOM_APPLICATION = 13,
    MOVIBANK = 14,
    TERMINAL_RESERVE = 15,
    TRANSFER_CREDIT = 16,
    AUTO_TRANSFER_CREDIT_PROMO = 17,
    AUTO_TRANSFER_CREDIT_LADDER_PROMOS = 18,
    EXTERNAL_TRANSFER = 19,
    FUN_PLAYS = 20,
    SHOW_IMAGE = 21,
    PROMOGAME = 22,
    CHANGE_PIN = 23,
    ENTER_NEW_PIN = 24,
    CONFIRM_NEW_PIN = 25,
    SHOW_REDEMPTION_POINTS = 26,
    LEVEL = 27,
    CREDIT_NON_REDEEMABLE = 28,
    CREDIT_REDEEMABLE = 29,
  }
}
