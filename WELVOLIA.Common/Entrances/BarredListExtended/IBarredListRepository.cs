/*
 * Persistence operations for barred list entries; each takes the caller's transaction and returns
 * a bool, and one blocks or unblocks the matching account.
 */
using System.Data;
namespace WELVOLIA.Common.Entrances.BarredListExtended
{
  public interface IBarredListRepository
  {
    bool Insert(int barredType, BarredList barredList, IDbTransaction trx);
    bool Update(int id, int barredType, BarredList barredList, IDbTransaction trx);
    bool Delete(int id, IDbTransaction trx);
    bool BlockUnlockAccount(BarredList barred, bool isBlocked, IDbTransaction trx);
  }
}
