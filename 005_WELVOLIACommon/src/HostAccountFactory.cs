/*
 * Creates HostAccount values; the overloads without a date leave Assigned at DateTime.MinValue.
 */
using System;

namespace WELVOLIA.Common
{
  public class HostAccountFactory
  {
    public static HostAccount Create(Int32 userID, String name, DateTime assigned)
    {
      return new HostAccount { UserID = userID, Name = name, Assigned = assigned };
    }

    public static HostAccount Create(Int32 userID, String name)
    {
      return new HostAccount { UserID = userID, Name = name };
    }

    /// <summary>
    /// The -1 id with an empty name is the default that GetHost returns when no assignment is
    /// found.
    /// </summary>
    public static HostAccount Create()
    {
      return new HostAccount { UserID = -1, Name = String.Empty };
    }
  }
}
