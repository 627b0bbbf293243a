/*
 * Gives callers the session and terminal lookups of the cashier terminals by forwarding each call
 * unchanged to a single LiveOperationsSessionsDao and returning its result as is. The caller's
 * IDbTransaction is passed straight through, so every read and write joins the caller's
 * transaction. Nothing is checked, converted or cached at this level, so the DAO alone decides
 * what happens on a missing row or bad input.
 */
using System.Data;
using Bralavia.LPS.DataAccess.DAO;
using Bralavia.LPS.Domain.Dto;

namespace Bralavia.LPS.Domain
{
  // LiveOperationsSessions: the live operation sessions of the cashier terminals (one per cashier terminal),
  // read and written through LiveOperationsSessionsDao inside the caller's transaction.
  public class LiveOperationsSessions
  {
    /// <summary>
    /// Created together with the object and shared by all its methods; the class holds no other
    /// state.
    /// </summary>
    private readonly LiveOperationsSessionsDao m_dao = new LiveOperationsSessionsDao();

    public LiveOperationSessionDto GetByTerminalId(int CashierTerminalId, IDbTransaction DbTransaction)
    {
      return m_dao.GetByTerminalId(CashierTerminalId, DbTransaction);
    } // GetByTerminalId

    /// <summary>
    /// Add and Update pass the DAO's bool back unchanged, and the caller decides what a false means
    /// for its transaction.
    /// </summary>
    public bool Add(LiveOperationSessionDto Session, IDbTransaction DbTransaction)
    {
      return m_dao.Add(Session, DbTransaction);
    } // Add

    public bool Update(LiveOperationSessionDto Session, IDbTransaction DbTransaction)
    {
      return m_dao.Update(Session, DbTransaction);
    } // Update

    public int GetCashierTerminalIdFromTerminalId(int TerminalId, IDbTransaction DbTransaction)
    {
      return m_dao.GetCashierTerminalIdFromTerminalId(TerminalId, DbTransaction);
    } // GetCashierTerminalIdFromTerminalId

    public int GetCashierTerminalIdFromCountrId(int CountrId, IDbTransaction DbTransaction)
    {
      return m_dao.GetCashierTerminalIdFromCountrId(CountrId, DbTransaction);
    } // GetCashierTerminalIdFromCountrId

    public int GetTerminalTypeByTerminalId(int TerminalId, IDbTransaction DbTransaction)
    {
      return m_dao.GetTerminalTypeByTerminalId(TerminalId, DbTransaction);
    } // GetTerminalTypeByTerminalId

    public long GetOpenCashierSessionIdByCashierTerminalId(int CashierTerminalId, IDbTransaction DbTransaction)
    {
      return m_dao.GetOpenCashierSessionIdByCashierTerminalId(CashierTerminalId, DbTransaction);
    } // GetOpenCashierSessionIdByCashierTerminalId
  } // LiveOperationsSessions
}
