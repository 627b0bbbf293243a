/*
 * Host user with ID, name and assignment date; UserID -1 marks no host.
 */
using System;

namespace WELVOLIA.Common
{
  public class HostAccount
  {
    public int UserID
    {
      get;
      set;
    }

    public string Name
    {
      get;
      set;
    }

    public DateTime Assigned
    {
      get;
      set;
    }
  }
}
