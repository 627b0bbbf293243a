/*
 * Reads money-collection records for gaming-hall terminals from SQL Server and turns each row into
 * a collect or refill item for a grid. The public entry points create the output list and pass it
 * to one of two private query builders. They turn any database failure into a false result, and
 * the list keeps whatever was already added. Each builder assembles a SELECT over
 * MONEY_COLLECTIONS joined through terminals, banks and areas to venues, and adds conditions for
 * the grid mode, terminal, provider and venue. It fills a DataSet in the caller's transaction and
 * maps each row by column position. The single-terminal and range helpers then reload each item's
 * money-collection info inside the caller's transaction.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Data.SqlClient;
using WELVOLIA.Common.TITO;
using Bralavia.Logger;
using Bralavia.Database;
using WELVOLIA.CommonA;
using Bralavia.Enums;

namespace WELVOLIA.Common.GamingHall
{
  /// <summary>
  /// Holds no fields, so one instance can serve any number of calls without setup; all state
  /// travels through the parameters and the SqlTransaction passed in.
  /// </summary>
  public class GamingHallCollections : IDisposable
  {

    /// <summary>
    /// Get the terminals that has  the correct MC_STATUS
    /// </summary>
    /// <param name="GridMode">the view mode 1 => open, 2 pending. BUT NOT 3 COLLECTED YET</param>
    /// <param name="ProviderId">the provider to filter</param>
    /// <param name="TerminalId">the terminal to filter</param>
    /// <param name="TerminalsRefilled">out param</param>
    /// <param name="CashierSessionId">the cashier session id to get the configuration</param>
    /// <param name="venueExternalId">the venue external id to know which MCH to get the provider configuration</param>
    /// <param name="userId">the user Id</param>
    public bool GetTerminalsToShowInGrid(CollectionGridMode GridMode, String ProviderId, Int32 TerminalId, Int64 CashierSessionId, Int32 userId, String venueExternalId, out List<GamingHallTerminalRefill> TerminalsRefilled, SqlTransaction Trx)
    {
      // Assigned before the try so the caller always gets a list, never null, and an empty one
      // when the query fails before any row is mapped.
      TerminalsRefilled = new List<GamingHallTerminalRefill>();

      try
      {
        // Passing null for the collect list is what makes the builder map every row into a refill
        // item.
        return GetTerminalsToShowInGridDefault(GridMode, ProviderId, TerminalId, CashierSessionId, venueExternalId, null, TerminalsRefilled, Trx);
      }
      catch (SqlException _ex)
      {
        // SqlClient reports a command timeout as number -2; that case is dropped without logging.
        // Every other SQL error is logged as a warning with its number, message and stack, and
        // both end at the false return below.
        switch (_ex.Number)
        {
          // Timeout
          case -2:
            break;

          default:
            Log.Warning(" *** Sql Exception: Number: " + _ex.Number + ". " + _ex.Message + " *** Details: \r\n" + _ex.StackTrace + "\r\n");
            break;
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      // Reached only after an exception; the list may already hold items mapped before the
      // failure, since rows are appended one at a time after the fill.
      return false;
    }

    /// <summary>
    /// Get the terminals that has the correct MC_STATUS
    /// </summary>
    /// <param name="GridMode">the view mode 1 => open, 2 pending. BUT NOT 3 COLLECTED YET</param>
    /// <param name="ProviderId">the prvoder to filter</param>
    /// <param name="TerminalId">the terminal to filter</param>
    /// <param name="TerminalsCollectedRefilled">out param</param>
    /// <param name="CashierSessionId">the cashier session id to get the configuration</param>
    /// <param name="venueExternalId">the venue external id to know which MCH to get the provider configuration</param>
    /// <param name="userId">the user Id</param>
    public bool GetTerminalsToShowInGridCollect(CollectionGridMode GridMode, String ProviderId, Int32 TerminalId, Int64 CashierSessionId, Int32 userId, String venueExternalId, out List<GamingHallTerminalCollect> TerminalsCollectedRefilled, SqlTransaction Trx)
    {
      // Same contract as the refill variant: the list exists before anything can throw.
      TerminalsCollectedRefilled = new List<GamingHallTerminalCollect>();

      try
      {
        // The null refill list is never touched, because a non-null collect list makes the builder
        // take the collect branch for every row.
        return GetTerminalsToShowInGridDefault(GridMode, ProviderId, TerminalId, CashierSessionId, venueExternalId, TerminalsCollectedRefilled, null, Trx);
      }
      catch (SqlException _ex)
      {
        switch (_ex.Number)
        {
          // Timeout
          case -2:
            break;

          default:
            Log.Warning(" *** Sql Exception: Number: " + _ex.Number + ". " + _ex.Message + " *** Details: \r\n" + _ex.StackTrace + "\r\n");
            break;
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Get the terminals that has the correct MC_STATUS
    /// </summary>
    /// <param name="GridMode">the view mode 1 => open, 2 pending. BUT NOT 3 COLLECTED YET</param>
    /// <param name="ProviderId">the prvoder to filter</param>
    /// <param name="TerminalId">the terminal to filter</param>
    /// <param name="TerminalsCollectedRefilled">out param</param>
    /// <param name="CashierSessionId">the cashier session id to get the configuration</param>
    /// <param name="venueExternalId">the venue external id to know which MCH to get the provider configuration</param>
    /// <param name="userId">the user Id</param>
    /// <param name="venueId">the venue id to filter</param>
    public bool GetTerminalsToShowInGridCollect(CollectionGridMode GridMode, String ProviderId, Int32 TerminalId, Int64 CashierSessionId, Int32 userId, String venueExternalId, out List<GamingHallTerminalCollect> TerminalsCollectedRefilled, Int32 venueId, SqlTransaction Trx)
    {
      TerminalsCollectedRefilled = new List<GamingHallTerminalCollect>();

      try
      {
        // With venueId above zero the query filters by venue id and venueExternalId is not used;
        // otherwise the query falls back to the external id.
        return GetTerminalsToShowInGridDefault(GridMode, ProviderId, TerminalId, CashierSessionId, venueExternalId, TerminalsCollectedRefilled, null, venueId, Trx);
      }
      catch (SqlException _ex)
      {
        switch (_ex.Number)
        {
          // Timeout
          case -2:
            break;

          default:
            Log.Warning(" *** Sql Exception: Number: " + _ex.Number + ". " + _ex.Message + " *** Details: \r\n" + _ex.StackTrace + "\r\n");
            break;
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Get the terminals that has the correct MC_STATUS
    /// </summary>
    /// <param name="GridMode">the view mode 1 => open, 2 pending. BUT NOT 3 COLLECTED YET</param>
    /// <param name="ProviderId">the prvoder to filter</param>
    /// <param name="TerminalId">the terminal to filter</param>
    /// <param name="TerminalsRefilled">the list of terminals refilled</param>
    /// <param name="TerminalsCollected">the list of terminals collected</param>
    /// <param name="CashierSessionId">the cashier session id to get the configuration</param>
    ///<param name="venueExternalId">the venue external id to know which MCH to get the provider configuration</param>
    /// <remarks>
    /// Before the task I_M02_COL_ALPI01 i used that method to get both the refilled and the collected terminals
    /// but the method that has the service was calling this one too and that is not wanted!
    /// </remarks>
    private bool GetTerminalsToShowInGridDefault(CollectionGridMode GridMode, String ProviderId, Int32 TerminalId, Int64 CashierSessionId, String venueExternalId, List<GamingHallTerminalCollect> TerminalsCollected, List<GamingHallTerminalRefill> TerminalsRefilled, SqlTransaction Trx)
    {
      // Builds the SQL text in pieces, so the WHERE clause carries only the conditions whose
      // parameters are added further down. The terminal and provider filters use the same tests in
      // both places and must stay in step.
      System.Text.StringBuilder _sql_txt;
      _sql_txt = new System.Text.StringBuilder();

      // For COLLECTION_IN_PROGRESS the batch switches the session to READ UNCOMMITTED before the
      // SELECT. Rows held by other open transactions are then read without waiting for their
      // locks, and the closing SET at the end of the batch sets the transaction's own level again.
      if (GridMode == CollectionGridMode.COLLECTION_IN_PROGRESS)
      {
        _sql_txt.AppendLine(" SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED;");
      }
     // Column order here is the contract with the mapping methods, which read by index: 0 status
     // time, 1 provider id, 2 terminal name, 3 status, 4 hopper XML, 5 dropbox total, 6 terminal
     // id, 7 collection id, 8 cashier session id, 9 last update, 10 final meters, 11 collection
     // type, 12 initial meters, 13 collection date. Inserting or moving a column shifts every
     // index after it.
     _sql_txt.AppendLine("    SELECT   CASE @pGridMode                                                         ");
     _sql_txt.AppendLine("             WHEN 1 THEN mc.mc_extraction_datetime                                   ");
     _sql_txt.AppendLine("             WHEN 2 THEN mc.mc_collection_datetime                                   ");
     // @pGridMode holds the grid mode's number. 1 shows this collection's extraction time, 2 its
     // collection time, and anything else the latest collection time among all of the terminal's
     // collections, found through the mcstatus self-join. For a terminal collected at 10:00 and
     // again at 14:00, every row of that terminal then shows 14:00.
     _sql_txt.AppendLine("             ELSE MAX(mcstatus.MC_COLLECTION_DATETIME)  END AS MC_STATUS_DATETIME    ");
     _sql_txt.AppendLine("            , TE_PROVIDER_ID                                                          ");
     _sql_txt.AppendLine("            , TE_NAME                                                                 ");
     _sql_txt.AppendLine("            , mc.MC_STATUS AS MC_STATUS                                               ");
     // The XML columns pass through VARCHAR(MAX) because SQL Server cannot group XML values. The
     // GROUP BY lists the VARCHAR form, and the SELECT converts that same form back to XML.
     _sql_txt.AppendLine("            , CONVERT(XML,CONVERT(VARCHAR(MAX), mc.MC_REFILLED_HOPPER)) AS HOPPER     ");
     // Sum of bills and coins; if either amount is NULL the total is NULL.
     _sql_txt.AppendLine("            , (mc.MC_COLLECTED_BILL_AMOUNT + mc.MC_COLLECTED_COIN_AMOUNT) AS DROPBOX  ");
     _sql_txt.AppendLine("            , TE_TERMINAL_ID                                                          ");
     _sql_txt.AppendLine("            , mc.MC_COLLECTION_ID                                                     ");
     _sql_txt.AppendLine("            , mc.MC_CASHIER_SESSION_ID                                                ");
     _sql_txt.AppendLine("            , mc.MC_LAST_UPDATED                                                      ");
     _sql_txt.AppendLine("            , CONVERT(XML,CONVERT(VARCHAR(MAX),mc.MC_FINAL_METERS))                   ");
     _sql_txt.AppendLine("            , TE_COLLECTION_TYPE                                                      ");
     _sql_txt.AppendLine("            , CONVERT(XML,CONVERT(VARCHAR(MAX),mc.MC_INITIAL_METERS))                 ");
     _sql_txt.AppendLine("            , mc.MC_DATETIME                                                          ");
     _sql_txt.AppendLine("       FROM   MONEY_COLLECTIONS mc                                                    ");
     // The self-join pairs each collection with every collection of the same terminal, itself
     // included, which multiplies rows. The GROUP BY collapses them back to one row per collection
     // and lets MAX run over the terminal's whole history.
     _sql_txt.AppendLine("  LEFT JOIN   MONEY_COLLECTIONS mcstatus                                              ");
     _sql_txt.AppendLine("         ON   mcstatus.MC_TERMINAL_ID = mc.MC_TERMINAL_ID                             ");
     _sql_txt.AppendLine(" INNER JOIN   TERMINALS                                                               ");
     _sql_txt.AppendLine("         ON   TE_TERMINAL_ID = mc.MC_TERMINAL_ID                                      ");
     _sql_txt.AppendLine(" INNER JOIN   BANKS                                                                   ");
     _sql_txt.AppendLine("         ON   BK_BANK_ID = TE_BANK_ID                                                 ");
     _sql_txt.AppendLine(" INNER JOIN   AREAS                                                                   ");
     _sql_txt.AppendLine("         ON   AR_AREA_ID = BK_AREA_ID                                                 ");
     _sql_txt.AppendLine(" INNER JOIN   VENUES                                                                  ");
     _sql_txt.AppendLine("         ON   VENUES.VE_VENUE_ID = AR_VENUE_ID                                        ");
     // Always true, so every later condition can begin with AND whichever of them are appended.
     _sql_txt.AppendLine("      WHERE   1 = 1                                                                   ");

      // Each mode adds its own status condition; a mode with no case here leaves the status
      // unfiltered.
      switch (GridMode)
      {
        case CollectionGridMode.OPEN:
          _sql_txt.AppendLine("        AND   mc.MC_STATUS = @pStatus0                                             ");
          break;
        case CollectionGridMode.PENDING:
          _sql_txt.AppendLine("        AND   mc.MC_STATUS = @pStatus1                                             ");
          break;
        case CollectionGridMode.COLLECTED:
          // The collected grid shows only closed or balanced collections whose collection time is
          // at or after the value of Misc.TodayOpening bound below.
          _sql_txt.AppendLine("        AND   mc.MC_STATUS IN (@pStatus2,@pStatus3)                                ");
          _sql_txt.AppendLine("        AND   mc.MC_COLLECTION_DATETIME >= @pCollectionDate                        ");
          break;
        case CollectionGridMode.COLLECTION_IN_PROGRESS:
          _sql_txt.AppendLine("        AND   mc.MC_STATUS = @pStatus0                                             ");
          // Keeps open collections only for terminals that have no collection in the PENDING or
          // COLLECTED_IN_CONTROL_WAIT status. A terminal with one open and one pending collection
          // drops out of the result entirely.
          _sql_txt.AppendLine("        AND   MC.MC_TERMINAL_ID NOT IN                 ");
          _sql_txt.AppendLine("        (SELECT TE_TERMINAL_ID                         ");
          _sql_txt.AppendLine("           FROM TERMINALS                              ");
          _sql_txt.AppendLine("     INNER JOIN MONEY_COLLECTIONS                      ");
          _sql_txt.AppendLine("             ON MC_TERMINAL_ID = TE_TERMINAL_ID        ");
          _sql_txt.AppendLine("           AND   MC_STATUS IN (                       ");
       // These two status numbers are written into the text rather than bound as parameters. The
       // closing brackets end both the IN list and the NOT IN subquery, and since Append adds no
       // line break, the next condition follows on the same line after them.
       _sql_txt.Append(string.Format(" {0} ,            ",((int)TITO_MONEY_COLLECTION_STATUS.PENDING)));
       _sql_txt.Append(string.Format(" {0}))",((int)TITO_MONEY_COLLECTION_STATUS.COLLECTED_IN_CONTROL_WAIT)));
          break;

      }
      // Zero or a negative id means all terminals; the parameter is added under the same test
      // further down.
      if (TerminalId > 0)
      {
        _sql_txt.AppendLine("        AND       TE_TERMINAL_ID = @pTerminalId                                 ");
      }
      // A null or empty provider means all providers; the parameter is bound under the same test.
      if (!String.IsNullOrEmpty(ProviderId))
      {
        _sql_txt.AppendLine("        AND       TE_PROVIDER_ID = @pProviderId                                 ");
      }
      
      // Unlike the overload that takes a venue id, this one always filters by the external venue
      // id.
      _sql_txt.AppendLine("        AND   VE_EXTERNAL_VENUE_ID = @pExternalVenueId                            ");
      // Only terminals whose TE_STATUS equals the 0 bound below are listed.
      _sql_txt.AppendLine("       AND   TE_STATUS = @pTerminalStatus                                        ");
      // Every non-aggregated expression of the SELECT appears here in the same form, as the MAX in
      // the status-time column requires. Adding a selected column means adding it here too.
      _sql_txt.AppendLine("   GROUP BY mc.MC_COLLECTION_DATETIME                                             ");
      _sql_txt.AppendLine("        , mc.MC_EXTRACTION_DATETIME                                               ");
      _sql_txt.AppendLine("        , TE_PROVIDER_ID                                                          ");
      _sql_txt.AppendLine("        , TE_NAME                                                                 ");
      _sql_txt.AppendLine("        , mc.MC_STATUS                                                            ");
      _sql_txt.AppendLine("        , CONVERT(VARCHAR(MAX),mc.MC_REFILLED_HOPPER)                             ");
      _sql_txt.AppendLine("        , mc.MC_COLLECTED_BILL_AMOUNT                                             ");
      _sql_txt.AppendLine("        , mc.MC_COLLECTED_COIN_AMOUNT                                             ");
      _sql_txt.AppendLine("        , TE_TERMINAL_ID                                                          ");
      _sql_txt.AppendLine("        , mc.MC_COLLECTION_ID                                                     ");
      _sql_txt.AppendLine("        , mc.MC_CASHIER_SESSION_ID                                                ");
      _sql_txt.AppendLine("        , mc.MC_LAST_UPDATED                                                      ");
      _sql_txt.AppendLine("        , CONVERT(VARCHAR(MAX),mc.MC_FINAL_METERS)                                ");
      _sql_txt.AppendLine("        , TE_COLLECTION_TYPE                                                      ");
      _sql_txt.AppendLine("        , CONVERT(VARCHAR(MAX),mc.MC_INITIAL_METERS)                              ");
      _sql_txt.AppendLine("        , mc.MC_DATETIME                                                          ");
      // Newest status time first. Find in GetTerminalCollectionData takes the first match, so when
      // one terminal has several open collections it picks the one at the top of this order.
      _sql_txt.AppendLine("   ORDER BY   MC_STATUS_DATETIME DESC                                             ");
      if (GridMode == CollectionGridMode.COLLECTION_IN_PROGRESS)
      {
        // Ends the batch by setting the isolation level of the transaction passed in, as written
        // by IsolationLevelSql, which falls back to READ COMMITTED for levels it has no name for.
        _sql_txt.AppendLine(" SET TRANSACTION ISOLATION LEVEL " + IsolationLevelSql(Trx.IsolationLevel) + ";");
      }


      // The command runs on the caller's connection and transaction, so the builder neither opens
      // nor commits anything itself; a null Trx throws here.
      using (SqlCommand _cmd = new SqlCommand(_sql_txt.ToString(), Trx.Connection, Trx))
      {
        // The CASE in the SELECT compares its branches against this number.
        _cmd.Parameters.Add("@pGridMode", SqlDbType.Int).Value = (short)GridMode;
        _cmd.Parameters.Add("@pStatus0", SqlDbType.Int).Value = (int)TITO_MONEY_COLLECTION_STATUS.OPEN;
        _cmd.Parameters.Add("@pStatus1", SqlDbType.Int).Value = (int)TITO_MONEY_COLLECTION_STATUS.PENDING;
        _cmd.Parameters.Add("@pStatus2", SqlDbType.Int).Value = (int)TITO_MONEY_COLLECTION_STATUS.CLOSED;
        _cmd.Parameters.Add("@pStatus3", SqlDbType.Int).Value = (int)TITO_MONEY_COLLECTION_STATUS.CLOSED_BALANCED;
        _cmd.Parameters.Add("@pType", SqlDbType.Int).Value = (int)CASHIER_MOVEMENT.CLOSE_SESSION;
        // Lower bound on the collection time in the collected grid.
        _cmd.Parameters.Add("@pCollectionDate", SqlDbType.DateTime).Value = WELVOLIA.CommonA.Misc.TodayOpening();
        _cmd.Parameters.Add("@pCashierSessionId", SqlDbType.Int).Value = CashierSessionId;
        _cmd.Parameters.Add("@pExternalVenueId", SqlDbType.NVarChar).Value = venueExternalId;
        _cmd.Parameters.Add("@pTerminalStatus", SqlDbType.Int).Value = 0;        

        if (TerminalId > 0)
        {
          _cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
        }
        if (!String.IsNullOrEmpty(ProviderId))
        {
          _cmd.Parameters.Add("@pProviderId", SqlDbType.NVarChar, 50).Value = ProviderId;
        }        

        using (var _sql_da = new SqlDataAdapter(_cmd))
        {
          using (DataSet _ds_terminals_status = new DataSet())
          {
            // Fill loads the whole result into the DataSet before any row is mapped, so the
            // per-row lookups below run after the reader is closed.
            _sql_da.Fill(_ds_terminals_status);

            // A fresh set of denomination holders is built for each row because each item keeps
            // references to the holders passed to it. Sharing them across rows would make every
            // item show the last row's denominations.
            foreach (DataRow _row in _ds_terminals_status.Tables[0].Rows)
            {
              // One holder per box type (collect, refill and dispute), each in the national
              // currency returned by CurrencyExchange.
              TerminalDenominations _denominations_collect = new TerminalDenominations(TerminalBoxType.COLLECT, CurrencyExchange.GetNationalCurrency(), CurrencyExchangeType.CURRENCY);
              TerminalDenominations _denominations_refill = new TerminalDenominations(TerminalBoxType.REFILL, CurrencyExchange.GetNationalCurrency(), CurrencyExchangeType.CURRENCY);
              TerminalDenominations _denominations_dispute = new TerminalDenominations(TerminalBoxType.DISPUTE, CurrencyExchange.GetNationalCurrency(), CurrencyExchangeType.CURRENCY);

              // When called from the public wrappers exactly one list is non-null; a non-null
              // collect list wins, and the refill list is then never used.
              if (TerminalsCollected != null)
              {
                // This mapping reads denominations in Trx, but inside it still loads the
                // money-collection info through a DB_TRX of its own.
                GamingHallTerminalCollect _terminal_collect = SetGamingHallTerminalCollectItemFromDB(_row, _denominations_collect, _denominations_refill, _denominations_dispute, Trx);
                TerminalsCollected.Add(_terminal_collect);
              }
              else
              {
                // The refill mapping takes no dispute denominations.
                GamingHallTerminalRefill _terminal_refill = SetGamingHallTerminalRefillItemFromDB(_row, _denominations_collect, _denominations_refill, Trx);
                TerminalsRefilled.Add(_terminal_refill);
              }
            }
          }
        }
      }

      // Reaching here means the query ran; an empty result still returns true.
      return true;
    }

    /// <summary>
    /// Get the terminals that has the correct MC_STATUS
    /// </summary>
    /// <param name="GridMode">the view mode 1 => open, 2 pending. BUT NOT 3 COLLECTED YET</param>
    /// <param name="ProviderId">the prvoder to filter</param>
    /// <param name="TerminalId">the terminal to filter</param>
    /// <param name="TerminalsRefilled">the list of terminals refilled</param>
    /// <param name="TerminalsCollected">the list of terminals collected</param>
    /// <param name="CashierSessionId">the cashier session id to get the configuration</param>
    ///<param name="venueExternalId">the venue external id to know which MCH to get the provider configuration</param>
    ///<param name="VenueId">the venue id to filter; when not set the venue external id is used</param>
    /// <remarks>
    /// Before the task I_M02_COL_ALPI01 i used that method to get both the refilled and the collected terminals
    /// but the method that has the service was calling this one too and that is not wanted!
    /// </remarks>
    private bool GetTerminalsToShowInGridDefault(CollectionGridMode GridMode, String ProviderId, Int32 TerminalId, Int64 CashierSessionId, String venueExternalId, List<GamingHallTerminalCollect> TerminalsCollected, List<GamingHallTerminalRefill> TerminalsRefilled, Int32 VenueId, SqlTransaction Trx)
    {
      // Same query as the overload above, with two differences. COLLECTION_IN_PROGRESS gets no
      // special handling here, so it adds neither a status filter nor the isolation switch. The
      // venue condition uses the venue id when it is above zero.
      System.Text.StringBuilder _sql_txt;
      _sql_txt = new System.Text.StringBuilder();
      _sql_txt.AppendLine("    SELECT   CASE @pGridMode                                                         ");
      _sql_txt.AppendLine("             WHEN 1 THEN mc.mc_extraction_datetime                                   ");
      _sql_txt.AppendLine("             WHEN 2 THEN mc.mc_collection_datetime                                   ");
      _sql_txt.AppendLine("             ELSE MAX(mcstatus.MC_COLLECTION_DATETIME)  END AS MC_STATUS_DATETIME    ");
      _sql_txt.AppendLine("            , TE_PROVIDER_ID                                                          ");
      _sql_txt.AppendLine("            , TE_NAME                                                                 ");
      _sql_txt.AppendLine("            , mc.MC_STATUS AS MC_STATUS                                               ");
      _sql_txt.AppendLine("            , CONVERT(XML,CONVERT(VARCHAR(MAX), mc.MC_REFILLED_HOPPER)) AS HOPPER     ");
      _sql_txt.AppendLine("            , (mc.MC_COLLECTED_BILL_AMOUNT + mc.MC_COLLECTED_COIN_AMOUNT) AS DROPBOX  ");
      _sql_txt.AppendLine("            , TE_TERMINAL_ID                                                          ");
      _sql_txt.AppendLine("            , mc.MC_COLLECTION_ID                                                     ");
      _sql_txt.AppendLine("            , mc.MC_CASHIER_SESSION_ID                                                ");
      _sql_txt.AppendLine("            , mc.MC_LAST_UPDATED                                                      ");
      _sql_txt.AppendLine("            , CONVERT(XML,CONVERT(VARCHAR(MAX),mc.MC_FINAL_METERS))                   ");
      _sql_txt.AppendLine("            , TE_COLLECTION_TYPE                                                      ");
      _sql_txt.AppendLine("            , CONVERT(XML,CONVERT(VARCHAR(MAX),mc.MC_INITIAL_METERS))                 ");
      _sql_txt.AppendLine("            , mc.MC_DATETIME                                                          ");
      _sql_txt.AppendLine("       FROM   MONEY_COLLECTIONS mc                                                    ");
      _sql_txt.AppendLine("  LEFT JOIN   MONEY_COLLECTIONS mcstatus                                              ");
      _sql_txt.AppendLine("         ON   mcstatus.MC_TERMINAL_ID = mc.MC_TERMINAL_ID                             ");
      _sql_txt.AppendLine(" INNER JOIN   TERMINALS                                                               ");
      _sql_txt.AppendLine("         ON   TE_TERMINAL_ID = mc.MC_TERMINAL_ID                                      ");
      _sql_txt.AppendLine(" INNER JOIN   BANKS                                                                   ");
      _sql_txt.AppendLine("         ON   BK_BANK_ID = TE_BANK_ID                                                 ");
      _sql_txt.AppendLine(" INNER JOIN   AREAS                                                                   ");
      _sql_txt.AppendLine("         ON   AR_AREA_ID = BK_AREA_ID                                                 ");
      _sql_txt.AppendLine(" INNER JOIN   VENUES                                                                  ");
      _sql_txt.AppendLine("         ON   VENUES.VE_VENUE_ID = AR_VENUE_ID                                        ");
      _sql_txt.AppendLine("      WHERE   1 = 1                                                                   ");

      // Only three modes add a status condition here; any other mode lists collections of every
      // status.
      switch (GridMode)
      {
        case CollectionGridMode.OPEN:
          _sql_txt.AppendLine("        AND   mc.MC_STATUS = @pStatus0                                             ");
          break;
        case CollectionGridMode.PENDING:
          _sql_txt.AppendLine("        AND   mc.MC_STATUS = @pStatus1                                             ");
          break;
        case CollectionGridMode.COLLECTED:
          _sql_txt.AppendLine("        AND   mc.MC_STATUS IN (@pStatus2,@pStatus3)                                ");
          _sql_txt.AppendLine("        AND   mc.MC_COLLECTION_DATETIME >= @pCollectionDate                        ");
          break;

      }
      if (TerminalId > 0)
      {
        _sql_txt.AppendLine("        AND       TE_TERMINAL_ID = @pTerminalId                                 ");
      }
      if (!String.IsNullOrEmpty(ProviderId))
      {
        _sql_txt.AppendLine("        AND       TE_PROVIDER_ID = @pProviderId                                 ");
      }
      
      // The parameter added below follows the same test, so the SQL and the parameter set always
      // name the same venue column.
      if (VenueId > 0)
      {
        _sql_txt.AppendLine("        AND   VE_VENUE_ID = @pVenueId                                           ");
      }
      else
      {
        _sql_txt.AppendLine("        AND   VE_EXTERNAL_VENUE_ID = @pExternalVenueId                          ");
      }


      // From here on the text matches the other overload, including the grouping list that must
      // track the SELECT.
      _sql_txt.AppendLine("       AND   TE_STATUS = @pTerminalStatus                                        ");
      _sql_txt.AppendLine("   GROUP BY mc.MC_COLLECTION_DATETIME                                             ");
      _sql_txt.AppendLine("        , mc.MC_EXTRACTION_DATETIME                                               ");
      _sql_txt.AppendLine("        , TE_PROVIDER_ID                                                          ");
      _sql_txt.AppendLine("        , TE_NAME                                                                 ");
      _sql_txt.AppendLine("        , mc.MC_STATUS                                                            ");
      _sql_txt.AppendLine("        , CONVERT(VARCHAR(MAX),mc.MC_REFILLED_HOPPER)                             ");
      _sql_txt.AppendLine("        , mc.MC_COLLECTED_BILL_AMOUNT                                             ");
      _sql_txt.AppendLine("        , mc.MC_COLLECTED_COIN_AMOUNT                                             ");
      _sql_txt.AppendLine("        , TE_TERMINAL_ID                                                          ");
      _sql_txt.AppendLine("        , mc.MC_COLLECTION_ID                                                     ");
      _sql_txt.AppendLine("        , mc.MC_CASHIER_SESSION_ID                                                ");
      _sql_txt.AppendLine("        , mc.MC_LAST_UPDATED                                                      ");
      _sql_txt.AppendLine("        , CONVERT(VARCHAR(MAX),mc.MC_FINAL_METERS)                                ");
      _sql_txt.AppendLine("        , TE_COLLECTION_TYPE                                                      ");
      _sql_txt.AppendLine("        , CONVERT(VARCHAR(MAX),mc.MC_INITIAL_METERS)                              ");
      _sql_txt.AppendLine("        , mc.MC_DATETIME                                                          ");
      _sql_txt.AppendLine("   ORDER BY   MC_STATUS_DATETIME DESC                                             ");


      // The SELECT itself still runs on the caller's connection and transaction.
      using (SqlCommand _cmd = new SqlCommand(_sql_txt.ToString(), Trx.Connection, Trx))
      {
        _cmd.Parameters.Add("@pGridMode", SqlDbType.Int).Value = (short)GridMode;
        _cmd.Parameters.Add("@pStatus0", SqlDbType.Int).Value = (int)TITO_MONEY_COLLECTION_STATUS.OPEN;
        _cmd.Parameters.Add("@pStatus1", SqlDbType.Int).Value = (int)TITO_MONEY_COLLECTION_STATUS.PENDING;
        _cmd.Parameters.Add("@pStatus2", SqlDbType.Int).Value = (int)TITO_MONEY_COLLECTION_STATUS.CLOSED;
        _cmd.Parameters.Add("@pStatus3", SqlDbType.Int).Value = (int)TITO_MONEY_COLLECTION_STATUS.CLOSED_BALANCED;
        _cmd.Parameters.Add("@pType", SqlDbType.Int).Value = (int)CASHIER_MOVEMENT.CLOSE_SESSION;
        _cmd.Parameters.Add("@pCollectionDate", SqlDbType.DateTime).Value = WELVOLIA.CommonA.Misc.TodayOpening();
        _cmd.Parameters.Add("@pCashierSessionId", SqlDbType.Int).Value = CashierSessionId;
        if (VenueId > 0)
        {
          _cmd.Parameters.Add("@pVenueId", SqlDbType.NVarChar).Value = VenueId;
        }
        else
        {
          _cmd.Parameters.Add("@pExternalVenueId", SqlDbType.NVarChar).Value = venueExternalId;
        }

        _cmd.Parameters.Add("@pTerminalStatus", SqlDbType.Int).Value = 0;

        if (TerminalId > 0)
        {
          _cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
        }
        if (!String.IsNullOrEmpty(ProviderId))
        {
          _cmd.Parameters.Add("@pProviderId", SqlDbType.NVarChar, 50).Value = ProviderId;
        }

        using (var _sql_da = new SqlDataAdapter(_cmd))
        {
          using (DataSet _ds_terminals_status = new DataSet())
          {
            _sql_da.Fill(_ds_terminals_status);

            // Fresh denomination holders per row, for the same sharing reason as in the other
            // overload.
            foreach (DataRow _row in _ds_terminals_status.Tables[0].Rows)
            {
              TerminalDenominations _denominations_collect = new TerminalDenominations(TerminalBoxType.COLLECT, CurrencyExchange.GetNationalCurrency(), CurrencyExchangeType.CURRENCY);
              TerminalDenominations _denominations_refill = new TerminalDenominations(TerminalBoxType.REFILL, CurrencyExchange.GetNationalCurrency(), CurrencyExchangeType.CURRENCY);
              TerminalDenominations _denominations_dispute = new TerminalDenominations(TerminalBoxType.DISPUTE, CurrencyExchange.GetNationalCurrency(), CurrencyExchangeType.CURRENCY);

              if (TerminalsCollected != null)
              {
                // Unlike the other overload, the mapping is called here without Trx. Each row
                // therefore opens its own DB_TRX for the denomination load and another for the
                // money-collection info.
                GamingHallTerminalCollect _terminal_collect = SetGamingHallTerminalCollectItemFromDB(_row, _denominations_collect, _denominations_refill, _denominations_dispute);
                TerminalsCollected.Add(_terminal_collect);
              }
              else
              {
                // Takes the same per-row DB_TRX path as the collect branch.
                GamingHallTerminalRefill _terminal_refill = SetGamingHallTerminalRefillItemFromDB(_row, _denominations_collect, _denominations_refill, _denominations_dispute);
                TerminalsRefilled.Add(_terminal_refill);
              }
            }
          }
        }
      }

      return true;
    }

    /// <summary>
    /// Load in a GamingHallTerminalCollect item with the info of a datarow
    /// </summary>
    /// <param name="dataRow">the datarow were the info will be readed</param>
    /// <param name="_denominations_collect">the denominations collect</param>
    /// <param name="_denominations_refill">the denominations refill</param>
    /// <param name="_denominations_dispute">the denominations dispute</param>
    private static GamingHallTerminalCollect SetGamingHallTerminalCollectItemFromDB(DataRow dataRow, TerminalDenominations _denominations_collect, TerminalDenominations _denominations_refill, TerminalDenominations _denominations_dispute)
    {
      // The DB_TRX lives only while this row is mapped and is disposed before the item is
      // returned.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return SetGamingHallTerminalCollectItemFromDB(dataRow, _denominations_collect, _denominations_refill, _denominations_dispute, _db_trx.SqlTransaction);
      }
    }

    /// <summary>
    /// Load in a GamingHallTerminalCollect item with the info of a datarow
    /// </summary>
    /// <param name="dataRow">the datarow were the info will be readed</param>
    /// <param name="_denominations_collect">the denominations collect</param>
    /// <param name="_denominations_refill">the denominations refill</param>
    /// <param name="_denominations_dispute">the denominations dispute</param>
    private static GamingHallTerminalCollect SetGamingHallTerminalCollectItemFromDB(DataRow dataRow, TerminalDenominations _denominations_collect, TerminalDenominations _denominations_refill, TerminalDenominations _denominations_dispute, SqlTransaction Trx)
    {
      // Columns 6, 7 and 8 are unboxed without a null check, so the row must carry a terminal id,
      // collection id and cashier session id typed exactly as int, bigint and bigint. A DBNull or
      // any other numeric type throws InvalidCastException.
      GamingHallTerminalCollect _terminal_collect = new GamingHallTerminalCollect((int)dataRow[6])
      {
        DateTime = (!dataRow.IsNull(0)) ? (DateTime)dataRow[0] : (DateTime?)null,
        ProviderName = (dataRow.IsNull(1)) ? String.Empty : (String)dataRow[1],
        TerminalName = (dataRow.IsNull(2)) ? String.Empty : (String)dataRow[2],
        StatusMoneyCollectionCollected = (!dataRow.IsNull(3)) ? (TITO_MONEY_COLLECTION_STATUS?)dataRow[3] : null,
        TerminalId = (int)dataRow[6],
        MoneyCollectionId = (Int64)dataRow[7],
        CashierSessionId = (Int64)dataRow[8],
        LastUpdated = new DateTime?((dataRow.IsNull(9)) ? DateTime.MinValue : (DateTime) dataRow[9]),
        NewMeters = (dataRow.IsNull(10)) ? String.Empty : (String) dataRow[10],
        InitialMeters = (dataRow.IsNull(12)) ? String.Empty : (String)dataRow[12],
        InitialDate = (dataRow.IsNull(13)) ? DateTime.MinValue : (DateTime)dataRow[13],
      };
      // Fills MoneyCollectionInfoCollect through the overload that opens its own DB_TRX, not
      // through Trx.
      LoadMoneyCollectionInfoForItem(_terminal_collect);
      // A NULL collection type defaults to collecting bills and coins. Otherwise the value is
      // unboxed as Int16 first, so TE_COLLECTION_TYPE must come back as smallint or the cast
      // throws.
      _terminal_collect.CollectionType = (dataRow.IsNull(11)) ? Bralavia.Enums.TerminalConfiguration.Entities.CollectionType.COLLECT_BILLS_AND_COINS : (Bralavia.Enums.TerminalConfiguration.Entities.CollectionType)(Int16)dataRow[11];

      // Collected denominations are loaded by collection id inside Trx before the holder is
      // attached to the item.
      _denominations_collect.LoadDenominationsCollected(_terminal_collect.MoneyCollectionId, Trx);
      _terminal_collect.DenominationsCollect = _denominations_collect;
      // Refill denominations come from the hopper XML in column 4. NULL or exactly the text
      // "<dictionary />" leaves them null; any other spelling of an empty element goes to the
      // parser.
      _denominations_refill.Denominations = (dataRow.IsNull(4) || dataRow[4].ToString() == "<dictionary />") ? null : XMLList.XMLToList<TerminalCurrencyItem>(dataRow[4].ToString());
      _terminal_collect.DenominationsRefill = _denominations_refill;
      // Dispute denominations are never filled here; the holder is attached with a null list.
      _denominations_dispute.Denominations = null;
      _terminal_collect.DenominationsDispute = _denominations_dispute;

      return _terminal_collect;
    }

    /// <summary>
    /// Load in a GamingHallTerminalRefill item with the info of a datarow
    /// </summary>
    /// <param name="dataRow">the datarow were the info will be readed</param>
    /// <param name="_denominations_collect">the denominations collect</param>
    /// <param name="_denominations_refill">the denominations refill</param>
    ///  <param name="_denominations_dispute">the denominations dispute</param>
    private static GamingHallTerminalRefill SetGamingHallTerminalRefillItemFromDB(DataRow dataRow, TerminalDenominations _denominations_collect, TerminalDenominations _denominations_refill, TerminalDenominations _denominations_dispute)
    {
      // Same short-lived DB_TRX pattern as the collect mapping.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return SetGamingHallTerminalRefillItemFromDB(dataRow, _denominations_collect, _denominations_refill, _db_trx.SqlTransaction);
      }
    }

    /// <summary>
    /// Load in a GamingHallTerminalRefill item with the info of a datarow
    /// </summary>
    /// <param name="dataRow">the datarow were the info will be readed</param>
    /// <param name="_denominations_collect">the denominations collect</param>
    /// <param name="_denominations_refill">the denominations refill</param>
    private static GamingHallTerminalRefill SetGamingHallTerminalRefillItemFromDB(DataRow dataRow, TerminalDenominations _denominations_collect, TerminalDenominations _denominations_refill, SqlTransaction Trx)
    {
      // Same positional reads as the collect mapping, with the same non-null rule on columns 6 to
      // 8. The status, meters and last-update columns are not read for refill items.
      GamingHallTerminalRefill _terminal_refill = new GamingHallTerminalRefill((int)dataRow[6])
      {
        DateTime = (!dataRow.IsNull(0)) ? (DateTime)dataRow[0] : (DateTime?)null,
        ProviderName = (dataRow.IsNull(1)) ? String.Empty : (String)dataRow[1],
        TerminalName = (dataRow.IsNull(2)) ? String.Empty : (String)dataRow[2],
        TerminalId = (int)dataRow[6],
        MoneyCollectionId = (Int64)dataRow[7],
        CashierSessionId = (Int64)dataRow[8],
      };
      // The money-collection info again comes through a DB_TRX of its own.
      LoadMoneyCollectionInfoForItem(_terminal_refill);
      _terminal_refill.CollectionType = (dataRow.IsNull(11)) ? Bralavia.Enums.TerminalConfiguration.Entities.CollectionType.COLLECT_BILLS_AND_COINS : (Bralavia.Enums.TerminalConfiguration.Entities.CollectionType)(Int16)dataRow[11];

      // Collected denominations are loaded even for a refill item, using Trx.
      _denominations_collect.LoadDenominationsCollected(_terminal_refill.MoneyCollectionId, Trx);
      _terminal_refill.DenominationsCollect = _denominations_collect;
      // Same hopper parsing rule as the collect mapping.
      _denominations_refill.Denominations = (dataRow.IsNull(4) || dataRow[4].ToString() == "<dictionary />") ? null : XMLList.XMLToList<TerminalCurrencyItem>(dataRow[4].ToString());
      _terminal_refill.DenominationsRefill = _denominations_refill;

      return _terminal_refill;
    }

    /// <summary>
    /// Returns a SQL fragment naming the status time for a grid mode: extraction time for PENDING,
    /// collection time for COLLECTED. Any other mode gets a correlated subquery that takes the
    /// newest collection time for the terminal of the row aliased MC_MAIN.
    /// </summary>
    private string SetMcDatetime(CollectionGridMode gridMode)
    {
      switch (gridMode)
      {
        case CollectionGridMode.PENDING:
          return "MC_EXTRACTION_DATETIME AS MC_STATUS_DATETIME";
        case CollectionGridMode.COLLECTED:
          return "MC_COLLECTION_DATETIME AS MC_STATUS_DATETIME";
        default:
          return @"MC_STATUS_DATETIME = (SELECT TOP 1 MC_COLLECTION_DATETIME FROM MONEY_COLLECTIONS WHERE MC_TERMINAL_ID = MC_MAIN.MC_TERMINAL_ID ORDER BY MC_COLLECTION_DATETIME DESC)";
      }
    }

    /// <summary>
    /// Gets the terminal collection data from a terminal selected
    /// </summary>
    /// <param name="terminal">the terminal</param>
    /// <param name="CashierSessionId">the cashier session id</param>
    /// <param name="venueExternalId">the venue external id</param>
    /// <param name="userId">the user id</param>
    /// <param name="Trx">the sql transaction</param>
    public GamingHallTerminalCollect GetTerminalCollectionData(Int32 terminal, Int64 CashierSessionId, Int32 userId, String venueExternalId, SqlTransaction Trx)
    {
      List<GamingHallTerminalCollect> _list_terminal_to_collect;
      // The boolean result is not checked; after a failure the list is simply empty and the method
      // returns null.
      GetTerminalsToShowInGridCollect(CollectionGridMode.OPEN, null, terminal, CashierSessionId, userId, venueExternalId, out _list_terminal_to_collect, Trx);

      // Find returns the first match in the query's newest-first order, or null.
      GamingHallTerminalCollect _gamingHallTerminalCollect = _list_terminal_to_collect.Find(x => x.TerminalId == terminal);

      if (_gamingHallTerminalCollect != null)
      {
        // Replaces the info the mapping loaded through its own DB_TRX with one read inside Trx,
        // which sees changes already made in that transaction.
        LoadMoneyCollectionInfoForItem(Trx, _gamingHallTerminalCollect);
      }

      // Null when the terminal has no open collection that passes the filters, or when the query
      // failed.
      return _gamingHallTerminalCollect;
    }

    /// <summary>
    /// Gets the terminal collection data from a terminal selected
    /// </summary>
    /// <param name="terminal">the terminal</param>
    /// <param name="CashierSessionId">the cashier session id</param>
    /// <param name="venueExternalId">the venue external id</param>
    /// <param name="userId">the user id</param>
    /// <param name="venueId">The MCH Id</param>
    /// <param name="Trx">the sql transaction</param>
    public GamingHallTerminalCollect GetTerminalCollectionData(Int32 terminal, Int64 CashierSessionId, Int32 userId, String venueExternalId, Int32 venueId, SqlTransaction Trx)
    {
      List<GamingHallTerminalCollect> _list_terminal_to_collect;
      // Routes through the venue-aware overload, where a venueId above zero replaces the
      // external-id filter.
      GetTerminalsToShowInGridCollect(CollectionGridMode.OPEN, null, terminal, CashierSessionId, userId, venueExternalId, out _list_terminal_to_collect, venueId, Trx);

      GamingHallTerminalCollect _gamingHallTerminalCollect = _list_terminal_to_collect.Find(x => x.TerminalId == terminal);

      if (_gamingHallTerminalCollect != null)
      {
        // Same in-transaction reload as the overload above.
        LoadMoneyCollectionInfoForItem(Trx, _gamingHallTerminalCollect);
      }

      return _gamingHallTerminalCollect;
    }

    /// <summary>
    /// Get the terminals that has  the correct MC_STATUS
    /// </summary>
    /// <param name="provider_id">the provicer of the terminal</param>
    public List<GamingHallTerminalRefill> GetTerminalRangeCollectionData(String provider_id, Int64 CashierSessionId, Int32 userId, String venueExternalId, DB_TRX _db_trx)
    {
      List<GamingHallTerminalRefill> _gamingHallCollectionItems;

      // Terminal id 0 turns the terminal filter off, so every open collection in the venue is
      // returned for this provider. A null or empty provider_id widens it to all providers.
      GetTerminalsToShowInGrid(CollectionGridMode.OPEN, provider_id, 0, CashierSessionId, userId, venueExternalId, out _gamingHallCollectionItems, _db_trx.SqlTransaction);

      // Each item's info is read again inside the caller's transaction, one lookup per item, after
      // the mapping already loaded it once through its own DB_TRX.
      foreach (var item in _gamingHallCollectionItems)
      {
        LoadMoneyCollectionInfoForItem(_db_trx.SqlTransaction, item);
      }

      return _gamingHallCollectionItems;
    }

    /// <summary>
    /// Same as the refill range above but builds collect items, which also carry status, meters and
    /// a dispute holder.
    /// </summary>
    public List<GamingHallTerminalCollect> GetTerminalRangeCollectionDataCollect(String provider_id, Int64 CashierSessionId, Int32 userId, String venueExternalId, DB_TRX _db_trx)
    {
      List<GamingHallTerminalCollect> _gamingHallCollectionItems;

      GetTerminalsToShowInGridCollect(CollectionGridMode.OPEN, provider_id, 0, CashierSessionId, userId, venueExternalId, out _gamingHallCollectionItems, _db_trx.SqlTransaction);

      foreach (var item in _gamingHallCollectionItems)
      {
        LoadMoneyCollectionInfoForItem(_db_trx.SqlTransaction, item);
      }

      return _gamingHallCollectionItems;
    }

    /// <summary>
    /// Same as the overload above, with the grid mode chosen by the caller. COLLECTION_IN_PROGRESS
    /// here gets the READ UNCOMMITTED query that excludes terminals with pending or control-wait
    /// collections.
    /// </summary>
    public List<GamingHallTerminalCollect> GetTerminalRangeCollectionDataCollect(CollectionGridMode collectionGridMode, String provider_id, Int64 CashierSessionId, Int32 userId, String venueExternalId, DB_TRX _db_trx)
    {
      List<GamingHallTerminalCollect> _gamingHallCollectionItems;

      GetTerminalsToShowInGridCollect(collectionGridMode, provider_id, 0, CashierSessionId, userId, venueExternalId, out _gamingHallCollectionItems, _db_trx.SqlTransaction);

      foreach (var item in _gamingHallCollectionItems)
      {
        LoadMoneyCollectionInfoForItem(_db_trx.SqlTransaction, item);
      }

      return _gamingHallCollectionItems;
    }

    /// <param name="item">the GamingHallTerminalCollect or GamingHallTerminalRefill item to add the info</param>
    public static void LoadMoneyCollectionInfoForItem(GamingHallTerminal item)
    {
      // Uses a DB_TRX of its own rather than one passed in; it is disposed before the info is
      // stored on the item.
      MoneyCollectionInfo _collection_info;

      using (DB_TRX db_trx = new DB_TRX())
      {
        MoneyCollection.GetMoneyCollection(item.MoneyCollectionId, out _collection_info, db_trx.SqlTransaction);
      }
      // The out value is stored whatever GetMoneyCollection did, since its result is not checked.
      item.MoneyCollectionInfoCollect = _collection_info;
    }

    /// <param name="item">the GamingHallTerminalCollect or GamingHallTerminalRefill item to add the info</param>
    public static void LoadMoneyCollectionInfoForItem(System.Data.SqlClient.SqlTransaction _db_trx, GamingHallTerminal item)
    {
      MoneyCollectionInfo _collection_info;

      // Same lookup, run in the transaction given by the caller.
      MoneyCollection.GetMoneyCollection(item.MoneyCollectionId, out _collection_info, _db_trx);
      item.MoneyCollectionInfoCollect = _collection_info;
    }

    /// <summary>
    /// Returns the SQL name of the given isolation level.
    /// </summary>
    private static string IsolationLevelSql(IsolationLevel level)
    {
      // Maps the transaction's level to the text used after SET TRANSACTION ISOLATION LEVEL.
      // ReadCommitted, Chaos, Unspecified and any other value fall through to READ COMMITTED.
      switch (level)
      {
        case IsolationLevel.ReadUncommitted:
          return "READ UNCOMMITTED";
        case IsolationLevel.RepeatableRead:
          return "REPEATABLE READ";
        case IsolationLevel.Serializable:
          return "SERIALIZABLE";
        case IsolationLevel.Snapshot:
          return "SNAPSHOT";
        default:
          return "READ COMMITTED";
      }
    }

    /// <summary>
    /// Releases nothing, since the class holds no state; it only lets callers wrap an instance in a
    /// using block.
    /// </summary>
    public void Dispose()
    {

    }
  }
}
