// PLAYER_DATA_TO_CHECK: whose data RequiredData checks (holder, beneficiary, PIN, anti money laundering,
// tax forms, tickets). The names and numbers of the 006 copy are kept (that copy stays out: it lacks the
// names the newer code uses); the other names the callers use follow after its last number in order.
namespace Bralavia.Constants.Legacy
{
  public enum PLAYER_DATA_TO_CHECK
  {
    ACCOUNT = 0,
    BENEFICIARY = 1,
    PIN = 2,
    ANTIMONEYLAUNDERING_ACCOUNT = 3,
    ANTIMONEYLAUNDERING_BENEFICIARY = 4,
    IRS_W2G = 5,
    IRS_1042S = 6,
    SSN = 7,
    ANNUAL_RULE = 8,
    ANTI_MONEY_LAUNDERING_BENEFICIARY = 9,
    ANTI_MONEY_LAUNDERING_HOLDER = 10,
    HOLDER = 11,
    TITO_TICKET_NON_RESIDENT = 12,
    TITO_TICKET_RESIDENT = 13,
    W2G_RULE = 14,
  } // PLAYER_DATA_TO_CHECK
}
