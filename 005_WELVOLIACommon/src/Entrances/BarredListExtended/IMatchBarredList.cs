/*
 * Finds ids of records matching a barred list entry, within a transaction.
 */
using System.Collections.Generic;
using System.Data;

namespace WELVOLIA.Common.Entrances.BarredListExtended
{
  public interface IMatchBarredList
  {
    IList<int> IsFoundMatch(BarredList barredList, int barredType, IDbTransaction trx);
  }
}
