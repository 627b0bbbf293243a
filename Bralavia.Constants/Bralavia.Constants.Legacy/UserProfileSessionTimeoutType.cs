// Which application a user profile session timeout applies to (GUST_ID_TYPE).
namespace Bralavia.Constants.Legacy
{
  public enum UserProfileSessionTimeoutType
  {
    CASHIER = 0,
    GUI = 1,
    MULTISITE_GUI = 2
  } // UserProfileSessionTimeoutType
}
