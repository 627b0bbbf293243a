/*
 * Reads money-collection rows joined to their terminals and turns each row into a
 * MexicoRouteTerminalCollect, with denomination holders attached. GetTerminalsToShowInGrid looks
 * up one collection by id and narrows it by status according to the grid mode. It calls
 * SetMcDatetime to choose which timestamp column appears as MC_STATUS_DATETIME.
 * GetTerminalCollections lists the pending-closing collections of a venue that have rows in
 * MONEY_COLLECTION_DETAILS_TMP. Both run inside the caller's SqlTransaction, log database errors
 * instead of throwing, and report failure through their return value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Enums;
using Bralavia.Logger;
using WELVOLIA.Common.GamingHall;

namespace WELVOLIA.Common.MexicoRoute
{
  /// <summary>
  /// Holds no state: each call builds its SQL text afresh and depends only on its arguments and the
  /// transaction passed in.
  /// </summary>
  public class Collections
  {

    /// <summary>
    /// Obtain the terminal collection to show
    /// </summary>
    /// <param name="GridMode"></param>
    /// <param name="CashierSessionId"></param>
    /// <param name="MoneyCollectionId"></param>
    /// <param name="TerminalsCollectedRefilled"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public Boolean GetTerminalsToShowInGrid(CollectionGridMode GridMode, Int64 CashierSessionId, Int64 MoneyCollectionId, out MexicoRouteTerminalCollect TerminalsCollectedRefilled, SqlTransaction Trx)
    {
      StringBuilder _cmd_txt;
      // The out value is cleared first, so it stays null on the catch paths and when the query
      // finds no row.
      TerminalsCollectedRefilled = null;

      _cmd_txt = new StringBuilder();

      try
      {
        // The reader below reads columns by ordinal (0 to 10), so this select list must keep its
        // order. The first column changes with the grid mode, but it is always aliased
        // MC_STATUS_DATETIME so the ORDER BY works in every mode.
        _cmd_txt.AppendLine("SELECT            " + SetMcDatetime(GridMode) + "                                                            ");
        _cmd_txt.AppendLine("                , TE_PROVIDER_ID                                                                             ");
        _cmd_txt.AppendLine("                , TE_NAME                                                                                    ");
        _cmd_txt.AppendLine("                , MC_STATUS AS MC_STATUS                                                                     ");
        _cmd_txt.AppendLine("                , MC_REFILLED_HOPPER AS HOPPER                                                               ");
        _cmd_txt.AppendLine("                , (MC_COLLECTED_BILL_AMOUNT + MC_COLLECTED_COIN_AMOUNT) AS DROPBOX                           ");
        _cmd_txt.AppendLine("                , TE_TERMINAL_ID                                                                             ");
        _cmd_txt.AppendLine("                , MC_COLLECTION_ID                                                                           ");
        _cmd_txt.AppendLine("                , MC_CASHIER_SESSION_ID                                                                      ");
        _cmd_txt.AppendLine("                , MC_LAST_UPDATED                                                                            ");
        _cmd_txt.AppendLine("                , MC_FINAL_METERS                                                                            ");
        _cmd_txt.AppendLine("       FROM       MONEY_COLLECTIONS                                                                          ");
        _cmd_txt.AppendLine(" INNER JOIN       TERMINALS                                                                                  ");
        _cmd_txt.AppendLine("         ON       TE_TERMINAL_ID = MC_TERMINAL_ID                                                            ");
        _cmd_txt.AppendLine("      WHERE                                                                                                  ");
        // The filter is by collection id, yet the reader below consumes only the first row even if
        // more than one matches.
        _cmd_txt.AppendLine("                  MC_COLLECTION_ID = @pCollectionId																		 ");

        // A mode other than OPEN, PENDING or COLLECTED adds no status filter, so the collection is
        // returned whatever its status.
        switch (GridMode)
        {
          case CollectionGridMode.OPEN:
            _cmd_txt.AppendLine("            AND      MC_STATUS = @pStatus0                ");
            break;
          case CollectionGridMode.PENDING:
            _cmd_txt.AppendLine("            AND      MC_STATUS = @pStatus1                ");
            break;
          case CollectionGridMode.COLLECTED:
            // COLLECTED mode accepts both CLOSED and CANCEL_AND_COMPLETE collections.
            _cmd_txt.AppendLine("            AND      MC_STATUS IN (@pStatus2,@pStatus3)   ");
            break;
        }
        // Because only the first row is read, this ordering decides which row wins when several
        // match: the one with the newest status timestamp.
        _cmd_txt.AppendLine("   ORDER BY       MC_STATUS_DATETIME DESC");

        // create command
        using (SqlCommand _cmd = new SqlCommand(_cmd_txt.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pGridMode", SqlDbType.Int).Value = (Int16)GridMode;
          _cmd.Parameters.Add("@pStatus0", SqlDbType.Int).Value = TITO_MONEY_COLLECTION_STATUS.OPEN;
          _cmd.Parameters.Add("@pStatus1", SqlDbType.Int).Value = TITO_MONEY_COLLECTION_STATUS.PENDING_CLOSING;
          _cmd.Parameters.Add("@pStatus2", SqlDbType.Int).Value = TITO_MONEY_COLLECTION_STATUS.CLOSED;
          _cmd.Parameters.Add("@pStatus3", SqlDbType.Int).Value = TITO_MONEY_COLLECTION_STATUS.CANCEL_AND_COMPLETE;
          _cmd.Parameters.Add("@pTermType", SqlDbType.Int).Value = 5;
          _cmd.Parameters.Add("@pCashierSessionId", SqlDbType.Int).Value = CashierSessionId;
          _cmd.Parameters.Add("@pCollectionId", SqlDbType.Int).Value = MoneyCollectionId;
          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {

            // When no row matches, the method still returns true and leaves the out value null, so
            // callers must check both the result and the out value.
            if (_reader.Read())
            {

              // Both holders use the national currency. The drop box one is filled from the stored
              // collected denominations, and the hopper one from the MC_REFILLED_HOPPER XML in
              // column 4.
              TerminalDenominations Denominations = new TerminalDenominations(TerminalBoxType.DropBox, CurrencyExchange.GetNationalCurrency(), CurrencyExchangeType.UNKNOWN);
              TerminalDenominations DenominationsC = new TerminalDenominations(TerminalBoxType.Hopper, CurrencyExchange.GetNationalCurrency(), CurrencyExchangeType.UNKNOWN);

              // Column 6 is TE_TERMINAL_ID. The direct casts on columns 6, 7 and 8 assume those
              // values are not NULL, while the other columns fall back to null or an empty string.
              MexicoRouteTerminalCollect terminalCollectRefill = new MexicoRouteTerminalCollect((int) _reader[6]);
              terminalCollectRefill.DateTime = (_reader.IsDBNull(0)) ? (DateTime?)null : (DateTime)_reader[0];
              terminalCollectRefill.ProviderName = (_reader.IsDBNull(1)) ? string.Empty : (string)_reader[1];
              terminalCollectRefill.TerminalName = (_reader.IsDBNull(2)) ? string.Empty : (string)_reader[2];

              terminalCollectRefill.StatusMoneyCollectionCollected = (_reader.IsDBNull(3)) ? (TITO_MONEY_COLLECTION_STATUS?)null : (TITO_MONEY_COLLECTION_STATUS)_reader[3];
              terminalCollectRefill.MoneyCollectionId = (Int64) _reader[7];
              terminalCollectRefill.CashierSessionId = (Int64) _reader[8];
              terminalCollectRefill.LastUpdated = (_reader.IsDBNull(9)) ? (DateTime?)null : (DateTime)_reader[9];
              terminalCollectRefill.NewMeters = (_reader.IsDBNull(10)) ? null : (String) _reader[10];
              


              // The load is keyed by MoneyCollectionId, so it must come after that property is
              // assigned above.
              Denominations.LoadDenominationsCollected(terminalCollectRefill.MoneyCollectionId);

              terminalCollectRefill.DenominationsCollect = Denominations;

              // A NULL hopper column or an empty "<dictionary />" element leaves the hopper
              // denominations null; otherwise the XML text is parsed into TerminalCurrencyItem
              // entries.
              DenominationsC.Denominations = !(_reader.IsDBNull(4) || _reader[4].ToString() == "<dictionary />")
                ? XMLList.XMLToList<TerminalCurrencyItem>(_reader[4].ToString())
                : null;

              terminalCollectRefill.DenominationsBefore = DenominationsC;
              TerminalsCollectedRefilled = terminalCollectRefill;

            }
            return true;
          }
        }
      }
      catch (SqlException _sql_ex)
      {
        // A SqlException numbered -2 is dropped without logging, and any other number is logged as
        // a warning with message and stack trace; either way the method falls through to return
        // false.
        if (_sql_ex.Number != -2)
        {
          Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number + ". " + _sql_ex.Message + " *** Details: \r\n" + _sql_ex.StackTrace + "\r\n");
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      // Reached only after a caught exception.
      return false;
    }

    /// <summary>
    /// Lists a venue's collections that are pending closing and already have rows in
    /// MONEY_COLLECTION_DETAILS_TMP, ordered by collection id ascending. Each entry carries its
    /// confirmed drop box denominations and the venue id. Any error yields an empty list, so
    /// callers can't tell a failure from no matches.
    /// </summary>
    public List<MexicoRouteTerminalCollect> GetTerminalCollections(SqlTransaction Trx, int venueId)
    {
      StringBuilder _cmd_txt;
      List<MexicoRouteTerminalCollect> _machines = new List<MexicoRouteTerminalCollect>();

      _cmd_txt = new StringBuilder();

      try
      {
        // Pending collections always show their extraction time here, which is the same column
        // SetMcDatetime picks for PENDING mode. The select list keeps the same ordinal layout as
        // GetTerminalsToShowInGrid.
        _cmd_txt.AppendLine("SELECT		  MC_EXTRACTION_DATETIME AS MC_STATUS_DATETIME  																													 ");
        _cmd_txt.AppendLine("                , TE_PROVIDER_ID                                                                             ");
        _cmd_txt.AppendLine("                , TE_NAME                                                                                    ");
        _cmd_txt.AppendLine("                , MC_STATUS AS MC_STATUS                                                                     ");
        _cmd_txt.AppendLine("                , MC_REFILLED_HOPPER AS HOPPER                                                               ");
        _cmd_txt.AppendLine("                , (MC_COLLECTED_BILL_AMOUNT + MC_COLLECTED_COIN_AMOUNT) AS DROPBOX                           ");
        _cmd_txt.AppendLine("                , TE_TERMINAL_ID                                                                             ");
        _cmd_txt.AppendLine("                , MC_COLLECTION_ID                                                                           ");
        _cmd_txt.AppendLine("                , MC_CASHIER_SESSION_ID                                                                      ");
        _cmd_txt.AppendLine("                , MC_LAST_UPDATED                                                                            ");
        _cmd_txt.AppendLine("                , MC_FINAL_METERS                                                                            ");
        _cmd_txt.AppendLine("       FROM       MONEY_COLLECTIONS                                                                          ");
        _cmd_txt.AppendLine(" INNER JOIN       TERMINALS ON       TE_TERMINAL_ID = MC_TERMINAL_ID																				 ");
        // These inner joins keep only terminals that have a CASHIER_TERMINALS row and a bank, area
        // and venue chain. The venue reached through that chain is the one compared with
        // @pVenueId.
        _cmd_txt.AppendLine(" INNER JOIN       CASHIER_TERMINALS ON CT_TERMINAL_ID = TE_TERMINAL_ID																																				 ");
        _cmd_txt.AppendLine(" INNER JOIN       BANKS ON BK_BANK_ID = TE_BANK_ID                                                                                                                                                                                                                                 ");
        _cmd_txt.AppendLine(" INNER JOIN       AREAS ON AR_AREA_ID = bk_area_id                                                           ");
        _cmd_txt.AppendLine(" INNER JOIN       VENUES ON ve_venue_id = ar_venue_id                                                        ");
        _cmd_txt.AppendLine("      WHERE       MC_STATUS = @pStatus And VE_VENUE_ID = @pVenueId                                           ");
        // Only collections with at least one row in MONEY_COLLECTION_DETAILS_TMP pass this filter.
        _cmd_txt.AppendLine("         AND MC_COLLECTION_ID IN (SELECT MCD_COLLECTION_ID FROM MONEY_COLLECTION_DETAILS_TMP)				 ");
        _cmd_txt.AppendLine("   ORDER BY       MC_COLLECTION_ID ASC																									    ");

        // create command
        using (SqlCommand _cmd = new SqlCommand(_cmd_txt.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = TITO_MONEY_COLLECTION_STATUS.PENDING_CLOSING;
          _cmd.Parameters.Add("@pTermType", SqlDbType.Int).Value = 5;
          _cmd.Parameters.Add("@pVenueId", SqlDbType.Int).Value = venueId;
          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            while (_reader.Read())
            {

              // Each row gets one drop box holder, filled with the confirmed denominations of its
              // collection. No hopper denominations are loaded here, unlike in
              // GetTerminalsToShowInGrid.
              TerminalDenominations DenominationsC = new TerminalDenominations(TerminalBoxType.DropBox, CurrencyExchange.GetNationalCurrency(), CurrencyExchangeType.UNKNOWN);



              MexicoRouteTerminalCollect _terminal = new MexicoRouteTerminalCollect((int) _reader[6]);
              // terminalCollectRefill and _terminal refer to the same object, so assignments
              // through either name land on the single instance added to the list.
              var terminalCollectRefill = _terminal;
              terminalCollectRefill.DateTime = (_reader.IsDBNull(0)) ? (DateTime?) null : (DateTime) _reader[0];
              _terminal.ProviderName = (_reader.IsDBNull(1)) ? string.Empty : (string) _reader[1];
              _terminal.TerminalName = (_reader.IsDBNull(2)) ? string.Empty : (string) _reader[2];

              _terminal.StatusMoneyCollectionCollected = (_reader.IsDBNull(3))
                ? (TITO_MONEY_COLLECTION_STATUS?) null
                : (TITO_MONEY_COLLECTION_STATUS) _reader[3];
              _terminal.MoneyCollectionId = (Int64) _reader[7];
              _terminal.CashierSessionId = (Int64) _reader[8];
              _terminal.LastUpdated = (_reader.IsDBNull(9)) ? (DateTime?) null : (DateTime) _reader[9];
              _terminal.NewMeters = (_reader.IsDBNull(10)) ? null : (String) _reader[10];

              // Relies on the constructor having created TerminalCollectRefill and its
              // MoneyCollectionInfoCollect; if either were null, the exception would be caught and
              // an empty list returned.
              terminalCollectRefill.TerminalCollectRefill.CurrentMeters = "";
              DenominationsC.LoadDenominationsComfirmed(terminalCollectRefill.MoneyCollectionId);
              terminalCollectRefill.DenominationsCollect = DenominationsC;
              terminalCollectRefill.TerminalCollectRefill.MoneyCollectionInfoCollect.VenueId = venueId;
              _machines.Add(terminalCollectRefill);

            }
            // The list is empty when no row matches.
            return _machines;
          }
        }
      }
      catch (SqlException _sql_ex)
      {
        if (_sql_ex.Number != -2)
        {
          Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number + ". " + _sql_ex.Message + " *** Details: \r\n" + _sql_ex.StackTrace + "\r\n");
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      // Any caught exception yields a fresh empty list, which discards entries already read before
      // the failure.
      return new List<MexicoRouteTerminalCollect>();
    }



    /// <summary>
    /// The returned text is concatenated straight into the SELECT. It must therefore stay a plain
    /// column expression with the MC_STATUS_DATETIME alias that the ORDER BY relies on.
    /// </summary>
    private string SetMcDatetime(CollectionGridMode gridMode)
    {
      switch (gridMode)
      {
        case CollectionGridMode.PENDING:
          return "MC_EXTRACTION_DATETIME AS MC_STATUS_DATETIME";
        case CollectionGridMode.COLLECTED:
          return "MC_COLLECTION_DATETIME  AS MC_STATUS_DATETIME";
        default:
          return "MC_DATETIME  AS MC_STATUS_DATETIME";
      }
    }
  }
}
