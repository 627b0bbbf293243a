/*
 * Static facade over MoneyCollectionDAO for reading and updating money collection records: each
 * method builds a new MoneyCollectionDAO, forwards its arguments, and returns the DAO's result.
 * Every call except CalculateTotalInputsOrOutputsOfMeters runs inside the SqlTransaction the
 * caller passes in. Nothing here commits or rolls back that transaction, so the caller owns it and
 * its outcome. UpdateMetersInMoneyCollections is the one method with logic of its own: it chains
 * two meter writes and returns only the first one's result.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using Bralavia.Database;
using Bralavia.Logger;
using Bralavia.Constants;
using WELVOLIA.CommonA.GamingHall;
using Bralavia.Enums;
using Bralavia.Logger.PerformanceLog;
using WELVOLIA.Entrances.BlackList.Model;
using static WELVOLIA.CommonA.GamingHall.GamingHallLocalCollectionBL;
using WELVOLIA.Common.MexicoRoute;

namespace WELVOLIA.Common.GamingHall
{
  public static class MoneyCollection
  {
    /// <summary>
    /// Looks up a collection by terminal, cashier session terminal id and status; the out value and
    /// the bool come straight from the DAO, so the DAO decides what is returned when no row
    /// matches.
    /// </summary>
    public static bool GetMoneyCollection(Int32 TerminalId, Int64 CashierSessionTerminalId, TITO_MONEY_COLLECTION_STATUS Status, out MoneyCollectionInfo TerminalMoneyCollectionInfo, SqlTransaction Trx)
    {
      MoneyCollectionDAO _move_coll_dao;

      _move_coll_dao = new MoneyCollectionDAO();

      return _move_coll_dao.DB_GetMoneyCollection(TerminalId, CashierSessionTerminalId, Status, out TerminalMoneyCollectionInfo, Trx);
    }

    public static bool GetMoneyCollection(Int64 MoneyCollectionId, out MoneyCollectionInfo TerminalMoneyCollectionInfo, SqlTransaction Trx)
    {
      MoneyCollectionDAO _move_coll_dao;

      _move_coll_dao = new MoneyCollectionDAO();

      return _move_coll_dao.DB_GetMoneyCollectionById(MoneyCollectionId, out  TerminalMoneyCollectionInfo, Trx);
    }

    /// <summary>
    /// Batch form of the id lookup: the whole id list goes to the DAO in a single call.
    /// </summary>
    public static bool GetMoneyCollectionsByIds(List<Int64> MoneyCollectionIdList, out List<MoneyCollectionInfo> TerminalMoneyCollectionInfoList , SqlTransaction Trx)
    {
      MoneyCollectionDAO _move_coll_dao;
      _move_coll_dao = new MoneyCollectionDAO();

      return _move_coll_dao.DB_GetMoneyCollectionListByIds(MoneyCollectionIdList, out TerminalMoneyCollectionInfoList, Trx);
    }
    public static bool ChangeStatusPendingToClose(int UserId
                                                , GamingHallTerminalCollect GamingHallTerminalCollect
                                                , DateTime CollectionDateTime
                                                , SqlTransaction Trx)
    {
      MoneyCollectionDAO _move_coll_dao;

      _move_coll_dao = new MoneyCollectionDAO();

      // The using block closes only after the DAO call has returned, so the meter's lifetime spans
      // the whole update.
      using (PerformanceMeter pc = new PerformanceMeter("changeStatusPendingToClose"))
      {
        return _move_coll_dao.DB_UpdatePendingMoneyCollectionToClose(UserId
                                                                   , GamingHallTerminalCollect
                                                                   , CollectionDateTime
                                                                   , Trx);
      }
    }

    public static bool ChangeMoneyCollectionStatus(int TerminalId, int UserId, TITO_MONEY_COLLECTION_STATUS oldStatus, TITO_MONEY_COLLECTION_STATUS newStatus, Int32 TerminalMoneyCollectionId, DateTime CollectionDateTime, SqlTransaction Trx)
    {
      MoneyCollectionDAO _move_coll_dao;

      _move_coll_dao = new MoneyCollectionDAO();

      // The collection id is passed ahead of the two statuses here, because the DAO method takes
      // its arguments in that order.
      return _move_coll_dao.DB_UpdateMoneyCollectionStatus(TerminalId, UserId, TerminalMoneyCollectionId, oldStatus, newStatus, CollectionDateTime, Trx);
    }

    public static bool InsertMoneyCollectionDetails(GamingHallTerminalCollect TerminalCollectRefill
                                                  , List<CashierTerminalMoneyInfo> CashierTerminalMoneyList
                                                  , out List<MoneyCollectionDetailsInfo> TerminalMoneyCollectionDetailsInfoList
                                                  , SqlTransaction Trx)
    {
      MoneyCollectionDAO _move_coll_det_dao;

      _move_coll_det_dao = new MoneyCollectionDAO();

      return _move_coll_det_dao.DB_InsertMoneyCollectionDetails(TerminalCollectRefill, CashierTerminalMoneyList, out TerminalMoneyCollectionDetailsInfoList, Trx);
    }

    /// <summary>
    /// TerminalId defaults to 0 and is passed only to the final-meters write.
    /// </summary>
    public static bool UpdateMetersInMoneyCollections(long MoneyCollectionIdPending, long MoneyCollectionIdOpened, string CurrentMeters, bool IsActiveTerminal, MeterReadingStatus MeterReadingStatus, SqlTransaction Trx, int TerminalId = 0)
    {
      MoneyCollectionDAO _move_coll_dao;
      using (PerformanceMeter pc = new PerformanceMeter("updateMetersInMoneyCollections"))
      {
        bool _isMetersUpdateInPending;

        _move_coll_dao = new MoneyCollectionDAO();

        // The final meters go to the pending collection first; its result decides both whether the
        // second write happens and what the method returns.
        _isMetersUpdateInPending = _move_coll_dao.DB_UpdateFinalMetersById(MoneyCollectionIdPending, CurrentMeters, MeterReadingStatus, Trx, TerminalId);

        // Only for an active terminal, and only after the pending write succeeded, the same meter
        // string becomes the initial meters of the opened collection. The bool from this second
        // call is discarded, so a failure here still returns true.
        if (IsActiveTerminal && _isMetersUpdateInPending)
        {
          _move_coll_dao.DB_UpdateInitialMetersById(MoneyCollectionIdOpened, CurrentMeters, Trx);
        }

        return _isMetersUpdateInPending;
      }
    }

    public static bool UpdateRefilledHopperFieldOnMoneyCollection(Int64 MoneyCollectionId, TITO_MONEY_COLLECTION_STATUS ValidStatus, TerminalDenominations DenominationsRefill, SqlTransaction Trx)
    {
      MoneyCollectionDAO _move_coll_dao;

      _move_coll_dao = new MoneyCollectionDAO();

      return _move_coll_dao.DB_UpdateRefillInHopperOnMoneyCollection(MoneyCollectionId, ValidStatus, DenominationsRefill, Trx);
    }

    public static bool CancelMoneyCollectionFromTerminal(long TerminalCashierSessionId, long MoneyCollectionId , long CageMovementId, SqlTransaction Trx)
    {
      MoneyCollectionDAO _move_coll_dao;
      _move_coll_dao = new MoneyCollectionDAO();
      return _move_coll_dao.CancelMoneyCollectionFromTerminal(TerminalCashierSessionId , MoneyCollectionId, CageMovementId, Trx);

    }

    public static bool UpdateMoneyCollectionUserId(long MoneyCollectionId, int UserId, decimal CollectedTicketAmount, SqlTransaction Trx)
    {
      MoneyCollectionDAO _move_coll_dao;
      _move_coll_dao = new MoneyCollectionDAO();
      return _move_coll_dao.DB_UpdateMoneyCollectionUserId(MoneyCollectionId, UserId, CollectedTicketAmount, Trx);
    }
    public static decimal CalculateTotalInputsOrOutputsOfMeters(GamingHallTerminalCollect GamingHallTerminalCollect, bool Flag)
    {
      // Uses a static DAO helper, so no DAO instance is built; Flag is forwarded unchanged.
      return MoneyCollectionDAO.CalculationTheTotalInputsOrOutputsOfMeters(GamingHallTerminalCollect, Flag);
      
    }
   }

}
