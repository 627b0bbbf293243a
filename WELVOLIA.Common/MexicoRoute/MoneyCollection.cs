/*
 * Exposes money-collection operations as static calls. Most methods create a new
 * MoneyCollectionDAO and forward their arguments and the caller's SqlTransaction to it, returning
 * its result unchanged, so transaction scope stays with the caller. GetMoneyCollectionPending and
 * GetExpectedByVenue instead open their own DB_TRX and run a query directly. Those two log
 * database errors rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Database;
using Bralavia.Logger;
using WELVOLIA.Common.GamingHall;

namespace WELVOLIA.Common.MexicoRoute
{
  /// <summary>
  /// Static and stateless: nothing is cached between calls, and each forwarding method uses a DAO
  /// instance that lives only for that call.
  /// </summary>
  public static class MoneyCollection
  {

    #region Public

    /// <summary>
    /// Get Money collection for a terminalId
    /// </summary>
    /// <param name="TerminalId"></param>
    /// <param name="CashierSessionTerminalId"></param>
    /// <param name="Status"></param>
    /// <param name="TerminalMoneyCollectionInfo"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public static Boolean GetMoneyCollection(Int32 TerminalId, Int64 CashierSessionTerminalId, TITO_MONEY_COLLECTION_STATUS Status, out MoneyCollectionInfo TerminalMoneyCollectionInfo, SqlTransaction Trx)
    {
      // The lookup is by terminal, terminal cashier session and status; both the Boolean and the
      // out value come straight from the DAO.
      var _money_collection_dao= new MoneyCollectionDAO();

      return _money_collection_dao.DB_GetMoneyCollection(TerminalId, CashierSessionTerminalId, Status, out TerminalMoneyCollectionInfo, Trx);
    }

    /// <summary>
    /// Get Money collection for a MoneyCollectionId
    /// </summary>
    /// <param name="MoneyCollectionId"></param>
    /// <param name="TerminalMoneyCollectionInfo"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public static Boolean GetMoneyCollection(Int64 MoneyCollectionId, out MoneyCollectionInfo TerminalMoneyCollectionInfo,
      SqlTransaction Trx)
    {
      // This overload looks the collection up by its id alone, within the caller's transaction.
      var _money_collection_dao = new MoneyCollectionDAO();

      return _money_collection_dao.DB_GetMoneyCollectionById(MoneyCollectionId, out TerminalMoneyCollectionInfo, Trx);
    }

    /// <summary>
    /// MarkCollectionOfCollection from PendingClosing To closed
    /// </summary>
    /// <param name="TerminalId"></param>
    /// <param name="UserId"></param>
    /// <param name="DenominationsCollect"></param>
    /// <param name="DenominationsRefill"></param>
    /// <param name="TerminalMoneyCollectionInfo"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public static Boolean ChangeStatusPendingToClose(Int32 TerminalId, Int32 UserId, TerminalDenominations DenominationsCollect,
      TerminalDenominations DenominationsRefill, MoneyCollectionInfo TerminalMoneyCollectionInfo, SqlTransaction Trx)
    {
      var _money_collection_dao = new MoneyCollectionDAO();

      // All checks and writes for the status change happen in the DAO call within Trx; this
      // wrapper adds no logic of its own.
      return _money_collection_dao.DB_UpdatePendingMoneyCollectionToClose(TerminalId, UserId, DenominationsCollect, DenominationsRefill, TerminalMoneyCollectionInfo, Trx);
    }

    /// <summary>
    /// Insert a money collection detali
    /// </summary>
    /// <param name="TerminalMoneyCollectionInfo"></param>
    /// <param name="DenominationsCollect"></param>
    /// <param name="CashierTerminalMoneyList"></param>
    /// <param name="TerminalMoneyCollectionDetailsInfoList"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public static Boolean InsertMoneyCollectionDetails(MoneyCollectionInfo TerminalMoneyCollectionInfo,
      TerminalDenominations DenominationsCollect, List <CashierTerminalMoneyInfo> CashierTerminalMoneyList,
      out List<MoneyCollectionDetailsInfo> TerminalMoneyCollectionDetailsInfoList,
      SqlTransaction Trx)
    {
      var _money_collection_dao = new MoneyCollectionDAO();

      // The details list is produced by the DAO and passed back through the out parameter.
      return _money_collection_dao.DB_InsertMoneyCollectionDetails(TerminalMoneyCollectionInfo, DenominationsCollect,
        CashierTerminalMoneyList, out TerminalMoneyCollectionDetailsInfoList, Trx);
    }


    /// <summary>
    /// UpdateMetersInMoneyCollections
    /// </summary>
    /// <param name="MoneyCollectionIdPending"></param>
    /// <param name="CurrentMeters"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public static Boolean UpdateMetersInMoneyCollections(Int64 MoneyCollectionIdPending, String CurrentMeters, SqlTransaction Trx)
    {
      var _money_collection_dao = new MoneyCollectionDAO();

      // The meters string goes to the DAO as given, keyed by the collection id.
      return _money_collection_dao.DB_UpdateFinalMetersById(MoneyCollectionIdPending, CurrentMeters, Trx);
    }

    /// <summary>
    /// Update refilled hopper value
    /// </summary>
    /// <param name="MoneyCollectionId"></param>
    /// <param name="ValidStatus"></param>
    /// <param name="DenominationsRefill"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public static Boolean UpdateRefilledHopperFieldOnMoneyCollection(Int64 MoneyCollectionId, TITO_MONEY_COLLECTION_STATUS ValidStatus, TerminalDenominations DenominationsRefill, SqlTransaction Trx)
    {
      var _money_collection_dao = new MoneyCollectionDAO();

      // ValidStatus is handed on to the DAO with the refill denominations; how it limits the
      // update is decided there.
      return _money_collection_dao.DB_UpdateRefillInHopperOnMoneyCollection(MoneyCollectionId, ValidStatus, DenominationsRefill, Trx);
    }

    /// <summary>
    /// Update status to close on cancel from terminal
    /// </summary>
    /// <param name="TerminalId"></param>
    /// <param name="TerminalCashierSessionId"></param>
    /// <param name="ISOCode"></param>
    /// <param name="Amount"></param>
    /// <param name="MoneyCollectionId"></param>
    /// <param name="CageMovementId"></param>
    /// <param name="MovementCashierSession"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public static Boolean CancelMoneyCollectionFromTerminal(Int32 TerminalId, Int64 TerminalCashierSessionId, 
      String ISOCode, Decimal Amount, Int64 MoneyCollectionId, Int64 CageMovementId,
      CashierSessionInfo MovementCashierSession, SqlTransaction Trx)
    {
      var _money_collection_dao = new MoneyCollectionDAO();

      // Forwards all eight arguments, in the same order, to the DAO method of the same name.
      return _money_collection_dao.CancelMoneyCollectionFromTerminal(TerminalId, TerminalCashierSessionId, 
        ISOCode, Amount, MoneyCollectionId, CageMovementId, 
        MovementCashierSession, Trx);

    }

    /// <summary>
    /// Shares its name with Collections.GetTerminalCollections but is served by MoneyCollectionDAO,
    /// and returns whatever list that DAO produces.
    /// </summary>
    public static List<MexicoRouteTerminalCollect> GetTerminalCollections(SqlTransaction Trx, int venueId)
    {
      var _machines = new MoneyCollectionDAO();
      return _machines.GetTerminalCollections(Trx, venueId);
    }
    
    /// <summary>
    /// InsertSettlementMoneyCollection
    /// </summary>
    /// <param name="TerminalMoneyCollectionInfo"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public static Boolean InsertSettlementMoneyCollection(MoneyCollectionInfo TerminalMoneyCollectionInfo,

      SqlTransaction Trx)
    {
      var _money_collection_dao = new MoneyCollectionDAO();

      // Runs within the caller's transaction like the other forwarding methods.
      return _money_collection_dao.DB_InsertSettlementMoneyCollection(TerminalMoneyCollectionInfo, Trx);
    }

    /// <summary>
    /// GetMoneyCollectionPending
    /// </summary>
    /// <param name="_mc_collection_id"></param>
    /// <param name="Status"></param>
    /// <param name="MoneyCollectionPending"></param>
    /// <returns></returns>
    public static Boolean GetMoneyCollectionPending(Int32 _mc_collection_id, TITO_MONEY_COLLECTION_STATUS Status, out DataTable MoneyCollectionPending)
    {
      StringBuilder _cmd_txt;
      // The table is created before the try, so the caller receives a non-null DataTable on both
      // success and failure.
      var _dataTable = new DataTable();

      _cmd_txt = new StringBuilder();

      // The local DB_TRX is disposed by the using block on every path, including after a caught
      // exception.
      using (DB_TRX _trx_local = new DB_TRX())
      {
        try
        {
          _cmd_txt = new StringBuilder();
          // Yields the collection's extraction datetime once for each matching
          // MONEY_COLLECTION_DETAILS_TMP row. It yields no rows if the collection has no temporary
          // details or its cashier session row is missing.
          _cmd_txt.AppendLine("    SELECT MC.MC_EXTRACTION_DATETIME                                                  ");
          _cmd_txt.AppendLine("      FROM MONEY_COLLECTIONS MC                                                             ");
          _cmd_txt.AppendLine("INNER JOIN MONEY_COLLECTION_DETAILS_TMP MCD ON MCD.MCD_COLLECTION_ID = MC.MC_COLLECTION_ID  ");
          _cmd_txt.AppendLine("INNER JOIN CASHIER_SESSIONS CS ON CS.CS_SESSION_ID = MC.MC_CASHIER_SESSION_ID               ");
          _cmd_txt.AppendLine("     WHERE MC.MC_COLLECTION_ID = @pCollectionId                                             ");

          using (SqlCommand _sql_cmd = new SqlCommand(_cmd_txt.ToString(), _trx_local.SqlTransaction.Connection,
            _trx_local.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pCollectionId", SqlDbType.Int).Value = _mc_collection_id;
            using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_cmd))
            {
              _trx_local.Fill(_sql_da, _dataTable);
            }
          }

          MoneyCollectionPending = _dataTable;
          return true;
        }
        catch (SqlException _sql_ex)
        {
          // A SqlException numbered -2 is dropped without logging, and any other number is logged
          // as a warning with message and stack trace.
          if (_sql_ex.Number != -2)
          {
            Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number + ". " + _sql_ex.Message +
                        " *** Details: \r\n" + _sql_ex.StackTrace + "\r\n");
          }
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }
      }
      // Reached after a caught exception: the out table holds whatever was filled before the
      // failure, possibly nothing, and false is returned.
      MoneyCollectionPending = _dataTable;
      return false;
    }

    /// <summary>
    /// Get the expected amount of the open and pending collections of a venue
    /// </summary>
    /// <param name="VenueId"></param>
    /// <returns></returns>
    public static decimal GetExpectedByVenue(int VenueId)
    {
      // Returns the summed expected bill and coin amounts of a venue's collections. No matching
      // rows, a NULL sum and any caught error all give 0.
      StringBuilder _cmd_txt;

      _cmd_txt = new StringBuilder();

      using (DB_TRX _trx_local = new DB_TRX())
      {
        try
        {
          _cmd_txt = new StringBuilder();
          // Each collection contributes bill plus coin. For example, two collections with 100 + 20
          // and 50 + 0 sum to 170.
          _cmd_txt.AppendLine("  SELECT Sum((MC_EXPECTED_BILL_AMOUNT + MC_EXPECTED_COIN_AMOUNT))										 ");
          _cmd_txt.AppendLine("  	FROM       MONEY_COLLECTIONS																										 ");
          _cmd_txt.AppendLine("  	INNER JOIN       TERMINALS ON       TE_TERMINAL_ID = MC_TERMINAL_ID										 ");
          _cmd_txt.AppendLine("  	INNER JOIN       CASHIER_TERMINALS ON CT_TERMINAL_ID = TE_TERMINAL_ID									 ");
          _cmd_txt.AppendLine("  	INNER JOIN       BANKS ON BK_BANK_ID = TE_BANK_ID																		 ");
          _cmd_txt.AppendLine("  	INNER JOIN       AREAS ON AR_AREA_ID = bk_area_id																		 ");
          _cmd_txt.AppendLine("  	INNER JOIN       VENUES ON ve_venue_id = ar_venue_id																	 ");
          // Status codes 0 and 1 are matched as literals. The venue is reached through the same
          // terminal, cashier-terminal, bank, area and venue joins as
          // Collections.GetTerminalCollections.
          _cmd_txt.AppendLine("  	WHERE       MC_STATUS IN(0, 1) AND VE_VENUE_ID = @pVenueId															 ");

          using (SqlCommand _sql_cmd = new SqlCommand(_cmd_txt.ToString(), _trx_local.SqlTransaction.Connection,
            _trx_local.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pVenueId", SqlDbType.Int).Value = VenueId;
            using (SqlDataReader _sql_da = _sql_cmd.ExecuteReader())
            {
              // An aggregate without GROUP BY returns one row, whose value is NULL when nothing
              // matches; that NULL becomes 0. The cast expects the sum to arrive as a Decimal.
              if (_sql_da.Read())
              {
                return (_sql_da.IsDBNull(0)) ? 0 : (Decimal)_sql_da[0];
              }
              return 0;
            }
          }
        }
        catch (SqlException _sql_ex)
        {
          // As elsewhere, error number -2 is not logged, while any other SqlException is logged as
          // a warning.
          if (_sql_ex.Number != -2)
          {
            Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number + ". " + _sql_ex.Message +
                        " *** Details: \r\n" + _sql_ex.StackTrace + "\r\n");
          }
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }
        // Reached only after a caught exception, returning the same 0 as an empty result.
        return 0;
      }
    }


    #endregion

  }
}
