// Kind of a user profile limit's owner; the permissions GUI sets it, no member is named in these libraries.
namespace Bralavia.Constants.Legacy
{
  public enum UserProfileType
  {
  } // UserProfileType
}
