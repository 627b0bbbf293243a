// A mobile bank user (joined from 005 MobileBank.cs).
using System;

namespace WELVOLIA.Common
{
  public class MBUserData
  {
    public Int32 UserId;
    public String UserName;
    public String FullName;
    /// <summary>
    /// Nullable because a user need not have a mobile card assigned.
    /// </summary>
    public Int64? MobileBankId;
    public MBUserData()
    {
    }
  } // MBUserData
}
