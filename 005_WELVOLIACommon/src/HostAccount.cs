/*
 * A host user's id, display name and assignment date.
 */
using System;

namespace WELVOLIA.Common
{
  public class HostAccount
  {
    public Int32 UserID { get; set; }

    public String Name { get; set; }

    public DateTime Assigned { get; set; }
  }
}
