using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Enums;
using Bralavia.Logger;
using WELVOLIA.Common.GamingHall;

// MoneyCollectionDAO, part for the gaming hall: the gaming hall's MoneyCollection (GamingHall/MoneyCollection.cs)
// works on the same MONEY_COLLECTIONS rows through this DAO (one DAO, the fullest, for both
// classes), but with the gaming hall's MoneyCollectionInfo; these members read and update those rows for it.
namespace WELVOLIA.Common.MexicoRoute
{
  internal partial class MoneyCollectionDAO
  {
    //------------------------------------------------------------------------------
    // PURPOSE : Read the money collection of a terminal in a cashier session with the given status, as the gaming
    //           hall's collection info
    //
    // RETURNS :
    //  True: Found.
    //      False: Not found or error (Database error).

    public Boolean DB_GetMoneyCollection(Int32 TerminalId, Int64 CashierSessionId, TITO_MONEY_COLLECTION_STATUS Status, out WELVOLIA.Common.GamingHall.MoneyCollectionInfo TerminalMoneyCollectionInfo, SqlTransaction Trx)
    {
      WELVOLIA.Common.MexicoRoute.MoneyCollectionInfo _info;
      Boolean _found;

      _found = DB_GetMoneyCollection(TerminalId, CashierSessionId, Status, out _info, Trx);
      TerminalMoneyCollectionInfo = ToGamingHallInfo(_info);

      return _found;
    } // DB_GetMoneyCollection

    //------------------------------------------------------------------------------
    // PURPOSE : Read a money collection by its id, as the gaming hall's collection info
    //
    // RETURNS :
    //  True: Found.
    //      False: Not found or error (Database error).

    public Boolean DB_GetMoneyCollectionById(Int64 MoneyCollectionId, out WELVOLIA.Common.GamingHall.MoneyCollectionInfo TerminalMoneyCollectionInfo, SqlTransaction Trx)
    {
      WELVOLIA.Common.MexicoRoute.MoneyCollectionInfo _info;
      Boolean _found;

      _found = DB_GetMoneyCollectionById(MoneyCollectionId, out _info, Trx);
      TerminalMoneyCollectionInfo = ToGamingHallInfo(_info);

      return _found;
    } // DB_GetMoneyCollectionById

    //------------------------------------------------------------------------------
    // PURPOSE : Read the money collections of a list of ids
    //
    // RETURNS :
    //  True: every collection found.
    //      False: one of them not found or error (Database error); the list holds the ones read before it.

    public Boolean DB_GetMoneyCollectionListByIds(List<Int64> MoneyCollectionIdList, out List<WELVOLIA.Common.GamingHall.MoneyCollectionInfo> TerminalMoneyCollectionInfoList, SqlTransaction Trx)
    {
      WELVOLIA.Common.GamingHall.MoneyCollectionInfo _info;

      TerminalMoneyCollectionInfoList = new List<WELVOLIA.Common.GamingHall.MoneyCollectionInfo>();

      if (MoneyCollectionIdList == null)
      {
        return true;
      }

      foreach (Int64 _money_collection_id in MoneyCollectionIdList)
      {
        if (!DB_GetMoneyCollectionById(_money_collection_id, out _info, Trx))
        {
          return false;
        }

        TerminalMoneyCollectionInfoList.Add(_info);
      }

      return true;
    } // DB_GetMoneyCollectionListByIds

    //------------------------------------------------------------------------------
    // PURPOSE : Move a terminal's money collection from one status to another, with the user and time of the change
    //
    // RETURNS :
    //  True: the collection was in OldStatus and is updated.
    //      False: not in OldStatus, not found or error (Database error).

    public Boolean DB_UpdateMoneyCollectionStatus(Int32 TerminalId, Int32 UserId, Int32 MoneyCollectionId, TITO_MONEY_COLLECTION_STATUS OldStatus, TITO_MONEY_COLLECTION_STATUS NewStatus, DateTime CollectionDateTime, SqlTransaction Trx)
    {
      StringBuilder _sb_SQL;

      try
      {
        _sb_SQL = new StringBuilder();
        _sb_SQL.AppendLine("  UPDATE   MONEY_COLLECTIONS                                 ");
        _sb_SQL.AppendLine("     SET   MC_USER_ID = @pUserId                             ");
        _sb_SQL.AppendLine("         , MC_COLLECTION_DATETIME = @pCollectionDateTime     ");
        _sb_SQL.AppendLine("         , MC_STATUS = @pNewStatus                           ");
        _sb_SQL.AppendLine("   WHERE   MC_COLLECTION_ID = @pMoneyCollectionId            ");
        _sb_SQL.AppendLine("     AND   MC_TERMINAL_ID = @pTerminalId                     ");
        _sb_SQL.AppendLine("     AND   MC_STATUS = @pOldStatus                           ");

        using (SqlCommand _db_cmd = new SqlCommand(_sb_SQL.ToString(), Trx.Connection, Trx))
        {
          _db_cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = UserId;
          _db_cmd.Parameters.Add("@pCollectionDateTime", SqlDbType.DateTime).Value = CollectionDateTime;
          _db_cmd.Parameters.Add("@pNewStatus", SqlDbType.Int).Value = NewStatus;
          _db_cmd.Parameters.Add("@pMoneyCollectionId", SqlDbType.BigInt).Value = MoneyCollectionId;
          _db_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
          _db_cmd.Parameters.Add("@pOldStatus", SqlDbType.Int).Value = OldStatus;

          return _db_cmd.ExecuteNonQuery() == 1;
        }
      }
      catch (SqlException _ex)
      {
        if (_ex.Number != CONNECTION_EXCEPTION_TIME_OUT)
        {
          Log.Warning(" *** Sql Exception: Number: " + _ex.Number + ". " + _ex.Message + " *** Details: \r\n" + _ex.StackTrace + "\r\n");
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DB_UpdateMoneyCollectionStatus

    //------------------------------------------------------------------------------
    // PURPOSE : Set the collecting user and the collected ticket amount of a money collection
    //
    // RETURNS :
    //  True: updated.
    //      False: not found or error (Database error).

    public Boolean DB_UpdateMoneyCollectionUserId(Int64 MoneyCollectionId, Int32 UserId, Decimal CollectedTicketAmount, SqlTransaction Trx)
    {
      StringBuilder _sb_SQL;

      try
      {
        _sb_SQL = new StringBuilder();
        _sb_SQL.AppendLine("  UPDATE   MONEY_COLLECTIONS                                 ");
        _sb_SQL.AppendLine("     SET   MC_USER_ID = @pUserId                             ");
        _sb_SQL.AppendLine("         , MC_COLLECTED_TICKET_AMOUNT = @pTicketAmount       ");
        _sb_SQL.AppendLine("   WHERE   MC_COLLECTION_ID = @pMoneyCollectionId            ");

        using (SqlCommand _db_cmd = new SqlCommand(_sb_SQL.ToString(), Trx.Connection, Trx))
        {
          _db_cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = UserId;
          _db_cmd.Parameters.Add("@pTicketAmount", SqlDbType.Money).Value = CollectedTicketAmount;
          _db_cmd.Parameters.Add("@pMoneyCollectionId", SqlDbType.BigInt).Value = MoneyCollectionId;

          return _db_cmd.ExecuteNonQuery() == 1;
        }
      }
      catch (SqlException _ex)
      {
        if (_ex.Number != CONNECTION_EXCEPTION_TIME_OUT)
        {
          Log.Warning(" *** Sql Exception: Number: " + _ex.Number + ". " + _ex.Message + " *** Details: \r\n" + _ex.StackTrace + "\r\n");
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DB_UpdateMoneyCollectionUserId

    //------------------------------------------------------------------------------
    // PURPOSE : Set the gaming hall terminal's extracted collection as closed (the counted bills and coins match
    //           what was expected) or collected, with the counted amounts, the user and the time of the collection
    //
    // RETURNS :
    //  True: OK.
    //      False: the collection was not extracted, or error (Database error).

    public Boolean DB_UpdatePendingMoneyCollectionToClose(Int32 UserId, GamingHallTerminalCollect TerminalCollect, DateTime CollectionDateTime, SqlTransaction Trx)
    {
      StringBuilder _sb_SQL;
      Boolean _denominations;
      WELVOLIA.Common.GamingHall.MoneyCollectionInfo _info;
      TerminalDenominations _collect;

      try
      {
        _info = TerminalCollect.MoneyCollectionInfoCollect;
        _collect = TerminalCollect.DenominationsCollect;

        _denominations = _info.ExpectedBillAmount == _collect.GetTotalByType(CageCurrencyType.Bill) &&
                          CompareDenominationsExpectedAndCollected(_collect, _info.CollectionId, Trx) &&
                          _info.ExpectedCoinAmount == _collect.GetTotalByType(CageCurrencyType.Coin);

        _sb_SQL = new StringBuilder();
        _sb_SQL.AppendLine("  UPDATE   MONEY_COLLECTIONS                                           ");
        _sb_SQL.AppendLine("     SET   MC_USER_ID = @pUserId                                       ");
        _sb_SQL.AppendLine("         , MC_COLLECTION_DATETIME = @pCollectionDateTime               ");
        _sb_SQL.AppendLine("         , MC_STATUS = @pNewStatus                                     ");
        _sb_SQL.AppendLine("         , MC_COLLECTED_BILL_AMOUNT = @pBillAmount                     ");
        _sb_SQL.AppendLine("         , MC_COLLECTED_BILL_COUNT = @pBillCount                       ");
        _sb_SQL.AppendLine("         , MC_COLLECTED_COIN_AMOUNT  =  @pCoinCollectionAmount         ");
        _sb_SQL.AppendLine("   WHERE   MC_COLLECTION_ID = @pCollectionId                           ");
        _sb_SQL.AppendLine("     AND   MC_STATUS = @pOldStatus                                     ");

        using (SqlCommand _db_cmd = new SqlCommand(_sb_SQL.ToString(), Trx.Connection, Trx))
        {
          _db_cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = UserId;
          _db_cmd.Parameters.Add("@pCollectionDateTime", SqlDbType.DateTime).Value = CollectionDateTime;
          _db_cmd.Parameters.Add("@pNewStatus", SqlDbType.Int).Value = _denominations ? TITO_MONEY_COLLECTION_STATUS.CLOSED : TITO_MONEY_COLLECTION_STATUS.COLLECTED;
          _db_cmd.Parameters.Add("@pBillAmount", SqlDbType.Decimal).Value = _collect.GetTotalByType(CageCurrencyType.Bill);
          _db_cmd.Parameters.Add("@pBillCount", SqlDbType.Int).Value = _collect.GetCountByType(CageCurrencyType.Bill);
          _db_cmd.Parameters.Add("@pCoinCollectionAmount", SqlDbType.Decimal).Value = _collect.GetTotalByType(CageCurrencyType.Coin);
          _db_cmd.Parameters.Add("@pCollectionId", SqlDbType.BigInt).Value = _info.CollectionId;
          _db_cmd.Parameters.Add("@pOldStatus", SqlDbType.Int).Value = TITO_MONEY_COLLECTION_STATUS.EXTRACTED;

          if (_db_cmd.ExecuteNonQuery() > 0)
          {
            return true;
          }
        }
      }
      catch (SqlException _ex)
      {
        if (_ex.Number != CONNECTION_EXCEPTION_TIME_OUT)
        {
          Log.Warning(" *** Sql Exception: Number: " + _ex.Number + ". " + _ex.Message + " *** Details: \r\n" + _ex.StackTrace + "\r\n");
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DB_UpdatePendingMoneyCollectionToClose

    //------------------------------------------------------------------------------
    // PURPOSE : Insert the detail rows (counted and expected per denomination) of the gaming hall terminal's
    //           collection, as the route does, and hand them back as the gaming hall's detail infos
    //
    // RETURNS :
    //  True: OK.
    //      False: Error (Database error); the list holds the rows inserted before it.

    public Boolean DB_InsertMoneyCollectionDetails(GamingHallTerminalCollect TerminalCollect, List<CashierTerminalMoneyInfo> CashierTerminalMoneyList, out List<WELVOLIA.Common.GamingHall.MoneyCollectionDetailsInfo> TerminalMoneyCollectionDetailsInfoList, SqlTransaction Trx)
    {
      WELVOLIA.Common.MexicoRoute.MoneyCollectionInfo _info;
      List<WELVOLIA.Common.MexicoRoute.MoneyCollectionDetailsInfo> _details;
      Boolean _result;

      _info = new WELVOLIA.Common.MexicoRoute.MoneyCollectionInfo();
      _info.CollectionId = TerminalCollect.MoneyCollectionInfoCollect.CollectionId;

      _result = DB_InsertMoneyCollectionDetails(_info, TerminalCollect.DenominationsCollect, CashierTerminalMoneyList, out _details, Trx);

      TerminalMoneyCollectionDetailsInfoList = new List<WELVOLIA.Common.GamingHall.MoneyCollectionDetailsInfo>();
      foreach (WELVOLIA.Common.MexicoRoute.MoneyCollectionDetailsInfo _detail in _details)
      {
        TerminalMoneyCollectionDetailsInfoList.Add(new WELVOLIA.Common.GamingHall.MoneyCollectionDetailsInfo
        {
          CollectionId = _detail.CollectionId,
          Face = _detail.Face,
          Collected = _detail.Collected,
          Expected = _detail.Expected,
          CageCurrencyType = _detail.CageCurrencyType
        });
      }

      return _result;
    } // DB_InsertMoneyCollectionDetails

    //------------------------------------------------------------------------------
    // PURPOSE : Cancel a gaming hall collection: its details deleted, the collection back to EXTRACTED with its
    //           user, date and collected amounts cleared, and in TITO mode the tickets of the cage movement released.
    //           The gaming hall undoes the terminal cashier session's operations itself (UndoOperationAndMovements),
    //           so, unlike the route's cancel, no cashier session is rolled back here.
    //
    // RETURNS :
    //  True: OK.
    //      False: nothing updated or error (Database error).

    public Boolean CancelMoneyCollectionFromTerminal(Int64 TerminalCashierSessionId, Int64 MoneyCollectionId, Int64 CageMovementId, SqlTransaction SqlTrx)
    {
      StringBuilder _sb_sql = new StringBuilder();
      Int32 _unknown;

      _unknown = 0;

      _sb_sql.AppendLine(" DELETE FROM   MONEY_COLLECTION_DETAILS ");
      _sb_sql.AppendLine("       WHERE   MCD_COLLECTION_ID = @pMoneyCollectionId ;");

      _sb_sql.AppendLine("DECLARE   @pCollectedTicketAmount        AS MONEY   ");
      _sb_sql.AppendLine("DECLARE   @pCollectedTicketCount         AS INTEGER ");
      _sb_sql.AppendLine("DECLARE   @pCollectedReTicketAmount      AS MONEY   ");
      _sb_sql.AppendLine("DECLARE   @pCollectedReTicketCount       AS INTEGER ");
      _sb_sql.AppendLine("DECLARE   @pCollectedPromoReTicketAmount AS MONEY   ");
      _sb_sql.AppendLine("DECLARE   @pCollectedPromoReTicketCount  AS INTEGER ");
      _sb_sql.AppendLine("DECLARE   @pCollectedPromoNrTicketAmount AS MONEY   ");
      _sb_sql.AppendLine("DECLARE   @pCollectedPromoNrTicketCount  AS INTEGER ");

      _sb_sql.AppendLine("SET       @pCollectedTicketAmount        = 0");
      _sb_sql.AppendLine("SET       @pCollectedTicketCount         = 0");
      _sb_sql.AppendLine("SET       @pCollectedReTicketAmount      = 0");
      _sb_sql.AppendLine("SET       @pCollectedReTicketCount       = 0");
      _sb_sql.AppendLine("SET       @pCollectedPromoReTicketAmount = 0");
      _sb_sql.AppendLine("SET       @pCollectedPromoReTicketCount  = 0");
      _sb_sql.AppendLine("SET       @pCollectedPromoNrTicketAmount = 0");
      _sb_sql.AppendLine("SET       @pCollectedPromoNrTicketCount  = 0");

      UpdateCancelFromMoneyCollection(ref _sb_sql);

      if (TITO.Utils.IsTitoMode())
      {
        _sb_sql.AppendLine(" UPDATE   TICKETS ");
        _sb_sql.AppendLine("    SET   TI_COLLECTED_MONEY_COLLECTION = NULL ,");
        _sb_sql.AppendLine("          TI_CAGE_MOVEMENT_ID = NULL ");
        _sb_sql.AppendLine("  WHERE   TI_CAGE_MOVEMENT_ID = @pCageMovementId ;");
      }

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb_sql.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pMoneyCollectionId", SqlDbType.BigInt).Value = MoneyCollectionId;
          _cmd.Parameters.Add("@pMcStatus", SqlDbType.Int).Value = TITO_MONEY_COLLECTION_STATUS.EXTRACTED;
          _cmd.Parameters.Add("@pCageMovementId", SqlDbType.BigInt).Value = CageMovementId;
          _cmd.Parameters.Add("@pBillAmount", SqlDbType.Money).Value = _unknown;
          _cmd.Parameters.Add("@pBillCount", SqlDbType.Int).Value = _unknown;
          _cmd.Parameters.Add("@pPartialCollectionTypeBoth", SqlDbType.Int).Value = Bralavia.Constants.Legacy.FileCollection.PartialCollectionType.BOTH;

          if (_cmd.ExecuteNonQuery() > 0)
          {
            return true;
          }

          Log.Warning(String.Format("CancelMoneyCollectionFromTerminal: nothing cancelled. MoneyCollectionId {0}, TerminalCashierSessionId {1}", MoneyCollectionId, TerminalCashierSessionId));
        }
      }
      catch (SqlException _sql_ex)
      {
        if (_sql_ex.Number != CONNECTION_EXCEPTION_TIME_OUT)
        {
          Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number + ". " + _sql_ex.Message + " *** Details: \r\n" + _sql_ex.StackTrace + "\r\n");
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // CancelMoneyCollectionFromTerminal

    //------------------------------------------------------------------------------
    // PURPOSE : The gaming hall's collection info of what the DAO read (the columns both infos share)

    private static WELVOLIA.Common.GamingHall.MoneyCollectionInfo ToGamingHallInfo(WELVOLIA.Common.MexicoRoute.MoneyCollectionInfo Info)
    {
      WELVOLIA.Common.GamingHall.MoneyCollectionInfo _info;

      _info = new WELVOLIA.Common.GamingHall.MoneyCollectionInfo();
      _info.CollectionId = Info.CollectionId;
      _info.TerminalId = Info.TerminalId;
      _info.UserlId = Info.UserlId;
      _info.CashierSessionId = Info.CashierSessionId;
      _info.Collection = Info.Collection;
      _info.Extraction = Info.Extraction;
      _info.Status = Info.Status;
      _info.ExpectedBillAmount = Info.ExpectedBillAmount;
      _info.ExpectedBillCount = Info.ExpectedBillCount;
      _info.ExpectedCoinAmount = Info.ExpectedCoinAmount;
      _info.ExpectedCoinCount = Info.ExpectedCoinCount;
      _info.OutBills = Info.OutBills;
      _info.OutCoins = Info.OutCoins;
      _info.OutCents = Info.OutCents;
      _info.InitialMeters = Info.InitialMeters;
      _info.FinalMeters = Info.FinalMeters;

      return _info;
    } // ToGamingHallInfo
  } // MoneyCollectionDAO
}
