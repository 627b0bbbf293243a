/*
 * States of a tournament prize, numbered 0 to 8.
 */
namespace Bralavia.Constants.Legacy.GamingTablesTournament
{
  public enum GAMING_TABLES_TOURNAMENT_PRIZE_STATUS
  {
    NOT_AWARDED = 0,
    AWARDED,
    PAID,
    EXPIRED,
    CANCELLED,
    /// <summary>
    /// These PascalCase names are aliases and compare equal to the upper-case members above.
    /// </summary>
    NotAwarded = NOT_AWARDED,
    Awarded = AWARDED,
    Paid = PAID,
    Expired = EXPIRED,
    Cancelled = CANCELLED,
    /// <summary>
    /// Explicit numbers continue on from CANCELLED = 4.
    /// </summary>
    CLOSED = 5,
    PAYMENT_DONE = 6,
    PENDING = 7,
    PENDING_PAID = 8
  }
}
