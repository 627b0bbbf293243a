/*
 * Data-access contract returning the raw configuration rows, before scanned-document expansion.
 */
using System.Collections.Generic;

namespace WELVOLIA.Common.AccountMovements.Interface
{
  public interface IAccountMovementDao
  {
    List<AccountMovementConfigurationDto> GetAccountMovementConfiguration();
  }
}
