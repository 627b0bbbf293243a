/*
 * Declares integer enumerations for hierarchy element kinds, draw status, draw entry kinds, draw
 * calculation types and which accounts a draw covers. Several members are aliases that reuse
 * another member's value, so both names compare equal and convert to the same integer.
 */
namespace WELVOLIA.Common
{
  /// <summary>
  /// Values 10 through 19 are left unassigned, since numbering jumps from VENUE = 9 to GAMINGHALL =
  /// 20, and the alias members reuse existing values instead of adding new ones.
  /// </summary>
  public enum GROUP_ELEMENT_TYPE
  {
    ALL = 0,
    GROUP = 1,
    PROV = 2,
    ZONE = 3,
    AREA = 4,
    BANK = 5,
    TERM = 6,
    QUERY = 7,
    WARE = 8,
    VENUE = 9,
    GAMINGHALL = 20,
    CEMETERY = 21,
    VENUE_GROUP = 22,
    GAMING_TABLES = 23,
    GAMING_TABLES_DETAIL = 24,
    TERMINAL_GROUP = 25,
    /// <summary>
    /// Because these aliases share values with earlier members, Enum.ToString on such a value may
    /// return either name, so code should compare values, not names.
    /// </summary>
    PROVIDER = PROV,
    TERMINAL = TERM,
    WAREHOUSE = WARE,
    GAMING_HALL = GAMINGHALL,
    TABLE = GAMING_TABLES,
    GAMING_TABLE = GAMING_TABLES_DETAIL,
    MESSAGE = 26,
    ABSTRACT = 27,
    ROOT_EGM = 28,
    ROOT_GAMING_TABLES = 29,
  }

  public enum DrawStatus
  {
    OPEN = 0,
    CLOSED = 1,
    DISABLED = 2,
    /// <summary>
    /// NotLaunched and NOT_EXECUTED both equal OPEN (0), so a default-initialised DrawStatus reads
    /// as any of the three.
    /// </summary>
    NotLaunched = OPEN,
    NOT_EXECUTED = OPEN,
  }

}

// DrawEntryType and DrawType: their callers name them Bralavia.Constants.Legacy.Draws.X, so they stand there
namespace Bralavia.Constants.Legacy.Draws
{
  /// <summary>
  /// DrawTicket, AutoPrint, Electronic and ELECTRONIC alias values 0 to 2, and PosDraw continues
  /// the numbering at 4.
  /// </summary>
  public enum DrawEntryType
  {
    PAPER_MANUAL_PRINT = 0,
    PAPER_AUTO_PRINT = 1,
    ELECTRONIC_NO_PRINT = 2,
    ELECTRONIC_PRINTED = 3,
    DrawTicket = PAPER_MANUAL_PRINT,
    AutoPrint = PAPER_AUTO_PRINT,
    Electronic = ELECTRONIC_NO_PRINT,
    ELECTRONIC = ELECTRONIC_NO_PRINT,
    PosDraw = 4,
  }

  public enum DrawType
  {
    BY_PLAYED_CREDIT = 0,
    BY_REDEEMABLE_SPENT = 1,
    BY_TOTAL_SPENT = 2,
    BY_POINTS = 3,
    BY_CASH_IN = 4,
    BY_CASH_IN_POSTERIORI = 5,
    BY_TITO_NONE = 6,
    BY_TITO_TOTAL_COIN = 7,
    BY_TITO_REDEEMABLE = 8,
    BY_TITO_NON_REDEEMABLE = 9,
    BY_TITO_POINTS = 10,
    /// <summary>
    /// CashIn and CashInPosteriori alias 4 and 5, and numbering resumes at 11, so the distinct
    /// values run without gaps from 0 to 28.
    /// </summary>
    CashIn = BY_CASH_IN,
    CashInPosteriori = BY_CASH_IN_POSTERIORI,
    PlayPosterioriChips = 11,
    SpentPosterioriChips = 12,
    RedeemableSpentPosterioriChips = 13,
    NonRedeemableSpentPosterioriChips = 14,
    SpentPosteriori = 15,
    TotalSpentPosterioriChips = 16,
    PointsWonPosteriori = 17,
    Counter = 18,
    Opened = 19,
    Shots = 20,
    Round_Weekly = 21,
    Round_Monthly = 22,
    Ball_Bingo = 23,
    Dripping = 24,
    Counter_Shots = 25,
    StudyControl = 26,
    ANDROID = 27,
    Undefined = 28,
  }
}

namespace WELVOLIA.Common
{
  public enum DrawAccountType
  {
    ALL = 0,
    ONLY_ANONYMOUS = 1,
    ONLY_PERSONALIZED = 2,
  }
}
