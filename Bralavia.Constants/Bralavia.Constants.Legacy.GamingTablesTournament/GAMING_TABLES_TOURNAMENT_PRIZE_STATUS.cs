// GAMING_TABLES_TOURNAMENT_PRIZE_STATUS: the state of a tournament prize. The numbers of the 006 Utils copy (NOT_AWARDED 0, AWARDED 1, PAID 2, EXPIRED 3, CANCELLED 4) are kept under the names callers use; the rest follow.
namespace Bralavia.Constants.Legacy.GamingTablesTournament
{
  public enum GAMING_TABLES_TOURNAMENT_PRIZE_STATUS
  {
    NotAwarded = 0,
    Awarded = 1,
    PAID = 2,
    Paid = 2,
    Expired = 3,
    Cancelled = 4,
    CLOSED = 5,
    PAYMENT_DONE = 6,
    PENDING = 7,
    PENDING_PAID = 8,
  } // GAMING_TABLES_TOURNAMENT_PRIZE_STATUS
}
