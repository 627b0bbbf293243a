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
    SSN                             = 7
  }
}
