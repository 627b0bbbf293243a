/*
 * Creates or updates the live operation record for a cashier terminal. SetLiveOperationSession
 * looks the terminal up through LiveOperationsSessions.GetByTerminalId, then adds a new record
 * when none is found or updates the existing one with the same four values. The overload without a
 * transaction opens its own DB_TRX, runs the transactional overload inside it and commits. Every
 * other public method creates a fresh LiveOperationsSessions and passes the caller's transaction
 * straight through.
 */
using System.Data;
using Bralavia.Database;
using Bralavia.LPS.Domain;
using Bralavia.LPS.Domain.Dto;

namespace WELVOLIA.Common
{
  public class LiveOperationSession
  {
    public bool SetLiveOperationSession(int cashierTerminalId, int userId, long cashierSessionId, int venueId)
    {
      // If the inner call throws, Commit is skipped and the using block still disposes the DB_TRX.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        bool setLiveOperationSession = SetLiveOperationSession(cashierTerminalId, userId, cashierSessionId, venueId, _db_trx.SqlTransaction);

        // Commit runs even when the add or update returned false, so the returned bool is the
        // caller's only sign that the write failed.
        _db_trx.Commit();

        return setLiveOperationSession;
      }
    }

    public bool SetLiveOperationSession(int cashierTerminalId, int userId, long cashierSessionId, int venueId, IDbTransaction dbTransaction)
    {
      // The existence check and the write share one transaction, so both run as one unit of work.
      // Skipping the check would send Add a terminal that may already have a record.
      if (!ExistsLiveOperationSession(cashierTerminalId, dbTransaction))
      {
        return AddLiveOperationSession(cashierTerminalId, userId, cashierSessionId, venueId, dbTransaction);
      }

      return UpdateLiveOperationSession(cashierTerminalId, userId, cashierSessionId, venueId, dbTransaction);
    }

    public LiveOperationSessionDto GetLiveOperationSession(int cashierTerminalId, IDbTransaction dbTransaction)
    {
      LiveOperationsSessions liveOperationsSession = new LiveOperationsSessions();
      return liveOperationsSession.GetByTerminalId(cashierTerminalId, dbTransaction);
    }

    public int GetCashierTerminalIdFromTerminalId(int terminalId, IDbTransaction dbTransaction)
    {
      LiveOperationsSessions liveOperationsSession = new LiveOperationsSessions();
      return liveOperationsSession.GetCashierTerminalIdFromTerminalId(terminalId, dbTransaction);
    }

    public int GetCashierTerminalIdFromCountrId(int countrId, IDbTransaction dbTransaction)
    {
      LiveOperationsSessions liveOperationsSession = new LiveOperationsSessions();
      return liveOperationsSession.GetCashierTerminalIdFromCountrId(countrId, dbTransaction);
    }

    public int GetTerminalTypeByTerminalId(int terminalId, IDbTransaction dbTransaction)
    {
      LiveOperationsSessions liveOperationsSession = new LiveOperationsSessions();
      return liveOperationsSession.GetTerminalTypeByTerminalId(terminalId, dbTransaction);
    }

    public long GetOpenCashierSessionIdByCashierTerminalId(int cashierTerminalId, IDbTransaction dbTransaction)
    {
      LiveOperationsSessions liveOperationsSession = new LiveOperationsSessions();
      return liveOperationsSession.GetOpenCashierSessionIdByCashierTerminalId(cashierTerminalId, dbTransaction);
    }

    public bool ExistsLiveOperationSession(int cashierTerminalId, IDbTransaction dbTransaction)
    {
      LiveOperationsSessions liveOperationSession = new LiveOperationsSessions();

      // A terminal has a session exactly when GetByTerminalId returns a non-null record, the same
      // lookup GetLiveOperationSession returns.
      return (liveOperationSession.GetByTerminalId(cashierTerminalId, dbTransaction) != null);
    }

    private bool AddLiveOperationSession(int cashierTerminalId, int userId, long cashierSessionId, int venueId, IDbTransaction dbTransaction)
    {
      LiveOperationSessionDto dto = new LiveOperationSessionDto() 
                                      { CashierSessionId = cashierSessionId, CashierTerminalId = cashierTerminalId, UserId = userId, VenueId = venueId };
      LiveOperationsSessions liveOperationsSession = new LiveOperationsSessions();

      return liveOperationsSession.Add(dto, dbTransaction);
    }

    private bool UpdateLiveOperationSession(int cashierTerminalId, int userId, long cashierSessionId, int venueId, IDbTransaction dbTransaction)
    {
      // The DTO matches the one AddLiveOperationSession builds; only the repository call differs,
      // so the two branches write the same four values.
      LiveOperationSessionDto dto = new LiveOperationSessionDto() 
                                      { CashierSessionId = cashierSessionId, CashierTerminalId = cashierTerminalId, UserId = userId, VenueId = venueId };
      LiveOperationsSessions liveOperationsSession = new LiveOperationsSessions();

      return liveOperationsSession.Update(dto, dbTransaction);
    }
  }
}
