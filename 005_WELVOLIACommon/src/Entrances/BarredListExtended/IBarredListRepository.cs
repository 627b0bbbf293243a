/*
 * Repository writing barred list rows inside a caller-supplied IDbTransaction: insert, update,
 * delete by id, and block or unblock an account.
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
