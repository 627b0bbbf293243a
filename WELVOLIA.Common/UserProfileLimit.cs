/*
 * Holds one user-profile limit record: its type, currency, total and per-transaction amounts, and
 * whether it is enabled.
 */
using System;
using Bralavia.Constants.Legacy;

namespace WELVOLIA.Common
{
  public class UserProfileLimit
  {
    public Int64 id;

    public UserProfileType id_type;

    public Int32 profile_user_id;

    public UserProfileLimitType limit_type;

    public String currency_iso_code;

    public Double limit_amount;

    public Double limit_amount_by_transaction;

    public Boolean enabled;

  }
}
