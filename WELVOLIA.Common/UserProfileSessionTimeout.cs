/*
 * Holds one session timeout value for a user profile and a timeout type.
 */
using System;
using Bralavia.Constants.Legacy;

namespace WELVOLIA.Common
{
  public class UserProfileSessionTimeout
  {
    public Int64 id;

    public UserProfileSessionTimeoutType id_type;

    public Int32 profile_user_id;

    public Int32 value;

  }
}
