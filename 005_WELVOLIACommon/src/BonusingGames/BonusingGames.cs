/*
 * Gathers what callers need to work with the bonusing-game stored procedures: the procedure names,
 * the integer result codes they exchange and the zero-based column positions used to read their
 * result rows. Nothing here runs, so correctness depends on these numbers matching what the
 * procedures return.
 */
namespace WELVOLIA.Common.BonusingGames
{
  public class BonusingGames
  {
    #region Stored procedures

    public const string BONUSING_GAMES_GET_GAME_INFO = "sp_BONUSING_GAMES_GetGameData";
    public const string BONUSING_GAMES_GET_LIMITS_BY_ACCOUNT = "sp_BONUSING_GAMES_GetBonusingLimitsByAccount";
    public const string BONUSING_GAMES_INSERT_GAME_RESULT = "sp_BONUSING_GAMES_InsertGameBonusingResult";
    public const string BONUSING_GAMES_INSERT_UPDATE_LIMITS_BY_ACCOUNT = "sp_BONUSING_GAMES_InsertUpdateBonusingLimitsByAccount";
    public const string BONUSING_GAMES_RESET_LIMITS_OF_WORKINGDAY = "sp_BONUSING_GAMES_ResetBonusingWorkingDayLimits";
    public const string BONUSING_GAMES_RESET_LIMITS_OF_MONTH = "sp_BONUSING_GAMES_ResetBonusingMonthLimits";
    #endregion

    /// <summary>
    /// Each outcome has an upper-case name and an alias with the same value, so code using either
    /// naming compares and casts the same.
    /// </summary>
    public enum ResponseMessageBetAmount
    {
      GENERIC_ERROR = -1,
      LOSE = 0,
      WIN = 1,
      OK = 2, // For bet amounts
      NOT_ENOUGHT_POINTS_FOR_BET = 3, // Only for points bets amount
      LIMIT_REACHED = 4,
      // The names WELVOLIA.CommonA.BonusingGames uses
      ErrorInProcess = GENERIC_ERROR,
      NotWinnerPlay = LOSE,
      WinnerPlay = WIN,
      TransationCommited = OK,
      NotEnoughPoints = NOT_ENOUGHT_POINTS_FOR_BET,
      CreditLimitReached = LIMIT_REACHED
    }

    /// <summary>
    /// These codes differ from ResponseMessageBetAmount: here OK is 1 and LIMIT_REACHED is 5,
    /// against 2 and 4 there, so an int from one enum must not be cast to the other.
    /// </summary>
    public enum ResponseMessageGetAmounts
    {
      GENERIC_ERROR = -1,
      KO = 0,
      OK = 1,
      MINIMUM_POINTS_NEEDED_FOR_PLAYING = 2,
      TERMINAL_NOT_ALLOWED = 3,
      GENDER_TIER_LEVEL_NOT_ALLOWED = 4,
      LIMIT_REACHED = 5,
      // The names WELVOLIA.CommonA.BonusingGames uses
      ErrorInProcess = GENERIC_ERROR,
      Play = OK,
      MinPointsRequired = MINIMUM_POINTS_NEEDED_FOR_PLAYING,
      GameDeactivated = TERMINAL_NOT_ALLOWED,
      InvalidGenderLevel = GENDER_TIER_LEVEL_NOT_ALLOWED,
      BetLimitReached = LIMIT_REACHED
    }

    // Columns for sp_BONUSING_GAMES_GetBonusingLimitsByAccount
    #region SQL_COLUMN_BONUSING_GAMES_LIMIT

    public const int SQL_COLUMN_BGL_WORKINGDAY_LIMIT = 0;
    public const int SQL_COLUMN_BGL_MONTH_LIMIT = 1;

    #endregion // SQL_COLUMN_BONUSING_GAMES_LIMIT

    // Columns for sp_BONUSING_GAMES_GetGameData
    #region SQL_COLUMN_BONUSING_GAMES

    public const int SQL_COLUMN_BG_ID = 0;
    /// <summary>
    /// Positions are zero-based ordinals into each game row, so reordering or inserting a column in
    /// the procedure's result needs every later constant shifted to match.
    /// </summary>
    public const int SQL_COLUMN_BG_NAME = 1;
    public const int SQL_COLUMN_BG_DESCRIPTION = 2;
    public const int SQL_COLUMN_BG_STATUS = 3;
    public const int SQL_COLUMN_BG_TYPE = 4;
    public const int SQL_COLUMN_BG_DATE_START = 5;
    public const int SQL_COLUMN_BG_DATE_FINISH = 6;
    public const int SQL_COLUMN_BG_SCHEDULE_WEEKDAY = 7;
    public const int SQL_COLUMN_BG_SCHEDULE1_TIME_FROM = 8;
    public const int SQL_COLUMN_BG_SCHEDULE1_TIME_TO = 9;
    /// <summary>
    /// Only the second schedule has an enabled flag; the first schedule's time range at 8 and 9 has
    /// none.
    /// </summary>
    public const int SQL_COLUMN_BG_SCHEDULE2_ENABLED = 10;
    public const int SQL_COLUMN_BG_SCHEDULE2_TIME_FROM = 11;
    public const int SQL_COLUMN_BG_SCHEDULE2_TIME_TO = 12;
    public const int SQL_COLUMN_BG_MIN_POINTS = 13;
    public const int SQL_COLUMN_BG_PROVIDER_LIST = 14;
    public const int SQL_COLUMN_BG_GENDER_FILTER = 15;
    public const int SQL_COLUMN_BG_LEVEL_FILTER = 16;
    public const int SQL_COLUMN_BG_DAILY_LIMIT = 17;
    public const int SQL_COLUMN_BG_MONTHLY_LIMIT = 18;
    /// <summary>
    /// The four bet amounts sit at consecutive ordinals, so bet n (1 to 4) is at
    /// SQL_COLUMN_BG_BET_AMOUNT_1 + n - 1, e.g. bet 3 at 19 + 2 = 21.
    /// </summary>
    public const int SQL_COLUMN_BG_BET_AMOUNT_1 = 19;
    public const int SQL_COLUMN_BG_BET_AMOUNT_2 = 20;
    public const int SQL_COLUMN_BG_BET_AMOUNT_3 = 21;
    public const int SQL_COLUMN_BG_BET_AMOUNT_4 = 22;
    public const int SQL_COLUMN_BG_BET_MESSAGE = 23;

    #endregion // SQL_COLUMN_BONUSING_GAMES

    // Columns for sp_BONUSING_GAMES_GetGameData
    #region SQL_COLUMN_BONUSING_GAMES_PROBABILITIES

    public const int SQL_COLUMN_BGP_BONUSING_ID = 0;
    /// <summary>
    /// This group restarts at 0, so it indexes probability rows whose shape differs from the game
    /// row above; using a game ordinal here reads the wrong field.
    /// </summary>
    public const int SQL_COLUMN_BGP_ITEM_ID = 1;
    public const int SQL_COLUMN_BGP_ENABLED = 2;
    public const int SQL_COLUMN_BGP_PROBABILITY = 3;
    public const int SQL_COLUMN_BGP_FIXED = 4;
    public const int SQL_COLUMN_BGP_PERCENTAGE = 5;
    public const int SQL_COLUMN_BGP_PRIZETYPE = 6;
    #endregion // SQL_COLUMN_BONUSING_GAMES_PROBABILITIES
  }

}
