/*
 * Matches a barred list entry of a given barred type against stored ones inside the caller's
 * transaction, returning a list of integers.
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
