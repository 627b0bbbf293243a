/*
 * Names the kinds of player data a check can target, each given a fixed integer value.
 */
using System.Data.SqlClient;

namespace Bralavia.Constants.Legacy
{
  /// <summary>
  /// Members are numbered explicitly, so reordering them keeps stored values unchanged.
  /// </summary>
  public enum PLAYER_DATA_TO_CHECK
  {
    ACCOUNT                         = 0,
    BENEFICIARY                     = 1,
    PIN                             = 2,
    ANTIMONEYLAUNDERING_ACCOUNT     = 3,   
    ANTIMONEYLAUNDERING_BENEFICIARY = 4,   
    IRS_W2G                         = 5,   
    IRS_1042S                       = 6,
    SSN                             = 7,
    ANNUAL_RULE = 8,
    /// <summary>
    /// Despite the near-identical name, this is 9, not ANTIMONEYLAUNDERING_BENEFICIARY's 4, so the
    /// two members compare unequal and are stored as different values.
    /// </summary>
    ANTI_MONEY_LAUNDERING_BENEFICIARY = 9,
    ANTI_MONEY_LAUNDERING_HOLDER = 10,
    HOLDER = 11,
    TITO_TICKET_NON_RESIDENT = 12,
    TITO_TICKET_RESIDENT = 13,
    W2G_RULE = 14,
  }
}
