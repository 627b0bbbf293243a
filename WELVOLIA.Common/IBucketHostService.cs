/*
 * Contract for host accounts: it lists them, fetches or saves one by account id, and reports
 * whether a new host differs from the stored one.
 */
using System;
using System.Collections.Generic;

namespace WELVOLIA.Common
{
  public interface IBucketHostService
  {
    IList<HostAccount> GetHosts();
    HostAccount GetHost(Int64 accountID);
    void Save(Int64 accountID, HostAccount hostAccount);
    Boolean IsChangedHostAccount(Int64 accountID, HostAccount newHost);
  }
}
