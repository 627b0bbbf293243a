// Which application a user profile session timeout applies to (GUST_ID_TYPE: the timeouts' SQL reads
// 1 and 2 as the GUI ones, 3 as the cashier's).
namespace Bralavia.Constants.Legacy
{
  public enum UserProfileSessionTimeoutType
  {
    GUI = 1,
    MULTISITE_GUI = 2,
    CASHIER = 3
  } // UserProfileSessionTimeoutType
}
