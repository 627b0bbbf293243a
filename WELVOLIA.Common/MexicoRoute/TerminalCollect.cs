/*
 * Records and cancels terminal money collections for a cashier, and reads collection summaries for
 * screens. CollectTerminal and CancelCollect hand the real work to a TerminalCashierCollection.
 * Each then builds one audit entry under the venue operations code and notifies it as the cashier
 * GUI. Exceptions are logged rather than thrown, and the caller sees only a Boolean.
 * GetTerminalsToShow and GetInfoCollections each open their own DB_TRX and fill a DataTable from
 * money collection queries, one for a single terminal and one for a whole venue. GetCageSessionID
 * feeds the vault session field in CollectTerminal, and GetDenominationDetails feeds the
 * per-denomination fields in CancelCollect.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using Bralavia.Logger;
using WELVOLIA.Common.GamingHall;

namespace WELVOLIA.Common.MexicoRoute
{
  /// <summary>
  /// Has only constants and static methods, so each call works from its arguments and the database
  /// alone and keeps no state between calls.
  /// </summary>
  public class TerminalCollect
  {

    #region Constants

    public const Int32 AUDIT_CODE_TERMINALS = 45;
    /// <summary>
    /// Every Auditor built in this class uses this code.
    /// </summary>
    public const Int32 AUDIT_CODE_VENUE_OPERATIONS = 72;

    #endregion Constants

    #region " PublicMethods "

    /// <summary>
    /// TerminalCollect
    /// </summary>
    /// <param name="Terminal"></param>
    /// <param name="TerminalCollection"></param>
    /// <param name="CashierId"></param>
    /// <param name="CashierName"></param>
    /// <param name="CashierSessionId"></param>
    /// <param name="CollectionId"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public static Boolean CollectTerminal(MexicoRouteTerminalCollect Terminal, TerminalCashierCollection TerminalCollection, Int32 CashierId, String CashierName, Int64 CashierSessionId, Int64 CollectionId, SqlTransaction Trx)
    {
      Boolean _result;
      String _terminal_name;
      String _new_logic_message, _cage_session_id;
      DateTime _datetime;
      String _datetime_str;

      // The result stays false unless TerminalsCollect is reached. If an exception is thrown after
      // that call, for example while building the audit, the catch keeps the value
      // TerminalsCollect already returned and that value is still returned.
      _result = false;

      try
      {
        // The formatted resource text becomes the audit entry's name in SetName below. It does not
        // come from the terminal's own TerminalName.
        _terminal_name = Resource.String("STR_STACKER_COLLECTION", 0);

        // Runs on the caller's transaction Trx before the collection is written, and is used only
        // as an audit field. It yields an empty string when no cage session name is found.
        _cage_session_id = GetCageSessionID(CashierSessionId, Trx);

        // Reading the TerminalCollectRefill property first copies this object's current name,
        // collection id, provider, denominations and meters into the wrapped object, so whatever
        // was set on Terminal before this call is what gets collected.
        _result = TerminalCollection.TerminalsCollect(Terminal.TerminalCollectRefill, Trx);

        // DateTime is nullable, and .Value throws InvalidOperationException when it is null. That
        // exception ends in the catch below before any audit is sent.
        _datetime = Terminal.DateTime.Value;
        // Uses "HH", a 24-hour clock, so 14:05 and 02:05 are shown apart.
        _datetime_str = _datetime.ToString("dd/MM/yyyy HH:mm:ss");

        Decimal _before_bills_amount;
        // Loads the expected amounts for this collection id; the loop below adds up their bill
        // Totals to get the amount the counted bills are checked against.
        Terminal.DenominationsCollect.LoadDenominationsBefore(CollectionId);
        _before_bills_amount = 0;
        // Adds up the bills in DenominationsBefore only, as the check below counts bills only.
        foreach (TerminalCurrencyItem _before_item in Terminal.DenominationsCollect.DenominationsBefore)
        {
          if (_before_item.CageCurrencyType == Bralavia.Enums.CageCurrencyType.Bill)
          {
            _before_bills_amount += _before_item.Total;
          }
        }

        // Starts as the unbalanced text, and only an exact match of the bill totals switches it to
        // balanced. For example, expected bills of 500.00 and counted bills of 480.00 stay
        // unbalanced, while counted bills of 500.00 become balanced. Coins never take part in this
        // check.
        _new_logic_message = Resource.String("STR_LBL_COLLECT_UNBALANCED");

        // check if the collection is banlanced
        if (Terminal.DenominationsCollect.GetTotalByType(Bralavia.Enums.CageCurrencyType.Bill) == _before_bills_amount)
        {
          _new_logic_message = Resource.String("STR_LBL_COLLECT_BALANCED");
        }

        // The audit is built and sent whether TerminalsCollect returned true or false. A failed
        // collection still leaves an entry, and its status field says only balanced or unbalanced.
        Auditor _auditor = new Auditor(AUDIT_CODE_VENUE_OPERATIONS);

        _auditor.SetName(6506, _terminal_name, "", "", "", "");
        _auditor.SetField(6501, Resource.String("STR_CUSTOMER_NOTICES_STATUS"), _new_logic_message, "", "", "");
        _auditor.SetField(6501, Resource.String("STR_MEXICOROUTE_VAULT_USER"), CashierName, "", "", "");
        _auditor.SetField(6501, Resource.String("STR_MEXICOROUTE_CREATION_DATE"), _datetime_str, "", "", "");
        _auditor.SetField(6501, Resource.String("STR_MEXICOROUTE_VAULT_SESSION"), _cage_session_id, "", "", "");
        _auditor.SetField(6501, Resource.String("STR_OPERATION_ID"), Resource.String("STR_UC_MEXICOROUTE_COLLECTION"), "", "", "");
        // Collected tickets are always recorded as the literal "0". Only the bill count and bill
        // total come from the counted denominations.
        _auditor.SetField(6501, Resource.String("STR_MEXICOROUTE_COLLECTED_TICKETS"), "0", "", "", "");
        _auditor.SetField(6501, Resource.String("STR_MEXICOROUTE_BILLS_COUNT"), Terminal.DenominationsCollect.GetCountByType(Bralavia.Enums.CageCurrencyType.Bill).ToString(), "", "", "");
        // "C" formats the bill total as currency in the current culture. For example, 1500 shows
        // as $1,500.00 under en-US.
        _auditor.SetField(6501, Resource.String("STR_MEXICOROUTE_TOTAL_DELIVERED"), Terminal.DenominationsCollect.GetTotalByType(Bralavia.Enums.CageCurrencyType.Bill).ToString("C"), "", "", "");


        // Sends the entry tagged with the cashier id, the cashier name and this machine's name.
        _auditor.Notify(ENUM_GUI.CASHIER,
                                                CashierId,
                                                CashierName,
                                                Environment.MachineName,
                                                null, null);

        // A false result is logged as its own exception after the audit. It is still returned to
        // the caller and is not thrown.
        if (!_result)
        {
          Log.Exception(new Exception("CollectTerminal - Error"));
        }

      }
      catch (Exception ex)
      {
        // Any exception, including one from the database reads, is logged and swallowed here, and
        // the method returns whatever _result held at that point.
        Log.Exception(ex);
      }

      return _result;
    }

    /// <summary>
    /// Cancel Collect
    /// </summary>
    /// <param name="Terminal"></param>
    /// <param name="TerminalCollection"></param>
    /// <param name="CashierId"></param>
    /// <param name="UserName"></param>
    /// <returns></returns>
    public static Boolean CancelCollect(MexicoRouteTerminalCollect Terminal, TerminalCashierCollection TerminalCollection, Int32 CashierId, String UserName)
    {

      Boolean _result;
      String _terminal_name;
      String[] _detail_cash;

      _result = false;

      try
      {
        // As in CollectTerminal, this resource text becomes the audit entry's name rather than the
        // terminal's name.
        _terminal_name = Resource.String("STR_STACKER_CANCEL_COLLECTION", 0);

        // The cancel is delegated using the terminal's cashier session, terminal id and money
        // collection id, plus the expected denominations. Unlike CollectTerminal, no
        // SqlTransaction is passed in here.
        _result = TerminalCollection.TerminalCancelCollect(Terminal.CashierSessionId, Terminal.TerminalId, Terminal.MoneyCollectionId, Terminal.DenominationsBefore, TerminalCollection);

        Auditor _auditor = new Auditor(AUDIT_CODE_VENUE_OPERATIONS);

        _auditor.SetName(6506, _terminal_name, "", "", "", "");
        // The status field always holds the fixed cancel text, because no balance check is made on
        // cancel.
        _auditor.SetField(6501, Resource.String("STR_CUSTOMER_NOTICES_STATUS"), Resource.String("STR_MEXICOROUTE_CANCEL_COLLECTION"), "", "", "");
        _auditor.SetField(6501, Resource.String("STR_MEXICOROUTE_CANCELLED_BY"), UserName, "", "", "");
        // Nullable DateTime.ToString gives an empty string when there is no value. Otherwise it
        // uses the current culture's default format, not the fixed dd/MM/yyyy pattern used in
        // CollectTerminal.
        _auditor.SetField(6501, Resource.String("STR_MEXICOROUTE_CREATION_DATE"), Terminal.DateTime.ToString(), "", "", "");
        _auditor.SetField(6501, Resource.String("STR_MEXICOROUTE_VAULT_SESSION"), Terminal.DateTime.ToString(), "", "", "");
        _auditor.SetField(6501, Resource.String("STR_OPERATION_ID"), Resource.String("STR_UC_MEXICOROUTE_COLLECTION"), "", "", "");
        _auditor.SetField(6501, Resource.String("STR_MEXICOROUTE_COLLECTED_TICKETS"), "0", "", "", "");
        _auditor.SetField(6501, Resource.String("STR_MEXICOROUTE_BILLS_COUNT"), Terminal.DenominationsCollect.GetCountByType(Bralavia.Enums.CageCurrencyType.Bill).ToString(), "", "", "");
        _auditor.SetField(6501, Resource.String("STR_MEXICOROUTE_TOTAL_DELIVERED"), Terminal.DenominationsCollect.GetTotalByType(Bralavia.Enums.CageCurrencyType.Bill).ToString("C"), "", "", "");



        // Adds one extra field per expected denomination. Each detail string is split at '|' into
        // a label (index 0) and a value (index 1). If a resource text itself contained '|', the
        // pieces would shift, because only the first two pieces are used.
        foreach (string _detail in GetDenominationDetails(Terminal))
        {
          _detail_cash = _detail.Split('|');
          _auditor.SetField(6501, _detail_cash[0], _detail_cash[1], "", "", "");
        }

        _auditor.Notify(ENUM_GUI.CASHIER,
                                                CashierId,
                                                UserName,
                                                Environment.MachineName,
                                                null, null);

        // The audit has already been sent at this point, so a failed cancel is both audited and
        // logged.
        if (!_result)
        {
          Log.Exception(new Exception("CancelCollect - Error"));
        }

        return _result;
      }
      catch (Exception ex)
      {
        // Unlike CollectTerminal, this catch always returns false, even if TerminalCancelCollect
        // had already succeeded before the exception.
        Log.Exception(ex);

        return false;
      }

    }

    #endregion


    /// <summary>
    /// Get terminals to show
    /// </summary>
    /// <param name="m_info_terminal"></param>
    /// <returns></returns>
    public static Boolean GetTerminalsToShow(String ProviderId, Int32 TerminalId, out DataTable m_info_terminal)
    {
      StringBuilder _sb;
      DataTable _terminals;

      _sb = new StringBuilder();
      _terminals = new DataTable();

      // Opens its own DB_TRX because no transaction is passed in. The query runs on that DB_TRX's
      // connection and transaction.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        try
        {
          // MC_COLLECTION_DATETIME is the collection datetime of the terminal's newest collection
          // whose status is in the @pStatusClose list, ordered by MC_DATETIME. It is NULL when
          // there is no such collection.
          _sb.AppendLine("SELECT    (SELECT TOP 1 MC_COLLECTION_DATETIME FROM MONEY_COLLECTIONS WHERE MC_TERMINAL_ID = @pTerminalId AND MC_STATUS IN(Select SST_VALUE From[dbo].[SplitStringIntoTable](@pStatusClose, ',', 1)) ORDER BY MC_DATETIME DESC) AS MC_COLLECTION_DATETIME                                                                                             ");
          _sb.AppendLine("          , MC_EXTRACTION_DATETIME = CASE                                                                                                                                                                                                                                                                                                             ");
          // The extraction datetime is shown only while pending collections exist. It is taken
          // from the oldest pending collection that has no rows in MONEY_COLLECTION_DETAILS_TMP,
          // meaning one not yet confirmed by details.
          _sb.AppendLine("                        WHEN MC_NUM_PENDINGS > 0 THEN(SELECT TOP 1 MC_EXTRACTION_DATETIME FROM MONEY_COLLECTIONS WHERE MC_TERMINAL_ID = @pTerminalId AND MC_STATUS = @pStatusPending AND MC_COLLECTION_ID NOT IN(SELECT MCD_COLLECTION_ID FROM MONEY_COLLECTION_DETAILS_TMP) ORDER BY MC_DATETIME ASC)                                                ");
          _sb.AppendLine("                        ELSE NULL                                                                                                                                                                                                                                                                                                                     ");
          _sb.AppendLine("                        END                                                                                                                                                                                                                                                                                                                           ");
          // The confirmation datetime comes from the newest pending collection that already has
          // rows in MONEY_COLLECTION_DETAILS_TMP. It is NULL when none has.
          _sb.AppendLine("          , MC_CONFIRMATION_DATETIME = (SELECT TOP 1 MC_EXTRACTION_DATETIME FROM MONEY_COLLECTIONS WHERE MC_TERMINAL_ID = @pTerminalId AND MC_STATUS = @pStatusPending  AND MC_COLLECTION_ID IN(SELECT MCD_COLLECTION_ID FROM MONEY_COLLECTION_DETAILS_TMP) ORDER BY MC_DATETIME DESC)                                                                ");
          _sb.AppendLine("          , ISNULL((CASE                                                                                                                                                                                                                                                                                                                              ");
          // The status is taken from the oldest pending collection when any exist, otherwise from
          // the newest collection in the @pStatusClose list, and falls back to 0 when neither
          // exists.
          _sb.AppendLine("                      WHEN MC_NUM_PENDINGS > 0 THEN(SELECT TOP 1 MC_STATUS FROM MONEY_COLLECTIONS WHERE MC_TERMINAL_ID = @pTerminalId AND MC_STATUS = @pStatusPending ORDER BY MC_DATETIME ASC)                                                                                                                                                       ");
          _sb.AppendLine("                      ELSE(SELECT TOP 1 MC_STATUS FROM MONEY_COLLECTIONS WHERE MC_TERMINAL_ID = @pTerminalId AND MC_STATUS IN(Select SST_VALUE From[dbo].[SplitStringIntoTable](@pStatusClose, ',', 1)) ORDER BY MC_DATETIME DESC)                                                                                                                    ");
          _sb.AppendLine("                      END), 0) AS MC_STATUS                                                                                                                                                                                                                                                                                                           ");
          _sb.AppendLine("          , ISNULL((CASE                                                                                                                                                                                                                                                                                                                              ");
          // While unconfirmed pendings remain, the collection id is that of the oldest unconfirmed
          // pending by extraction time. Otherwise it is the newest confirmed pending, with 0 when
          // none. For example, with 3 pendings of which 1 has details, the row shows 2 pendings, 1
          // confirmation, and the oldest of the two unconfirmed ids.
          _sb.AppendLine("                      WHEN MC_NUM_PENDINGS > 0 AND MC_NUM_CONFIRMATIONS < MC_NUM_PENDINGS  THEN(SELECT TOP 1 MC_COLLECTION_ID FROM MONEY_COLLECTIONS WHERE MC_TERMINAL_ID = @pTerminalId AND MC_STATUS = @pStatusPending AND MC_COLLECTION_ID NOT IN(SELECT MCD_COLLECTION_ID FROM MONEY_COLLECTION_DETAILS_TMP) ORDER BY MC_EXTRACTION_DATETIME ASC) ");
          _sb.AppendLine("                      ELSE(SELECT TOP 1 MC_COLLECTION_ID FROM MONEY_COLLECTIONS WHERE MC_TERMINAL_ID = @pTerminalId AND MC_STATUS = @pStatusPending AND MC_COLLECTION_ID IN(SELECT MCD_COLLECTION_ID FROM MONEY_COLLECTION_DETAILS_TMP) ORDER BY MC_EXTRACTION_DATETIME DESC)                                                                         ");
          _sb.AppendLine("                      END), 0) AS MC_COLLECTION_ID                                                                                                                                                                                                                                                                                                    ");
          _sb.AppendLine("          , TE_PROVIDER_ID                                                                                                                                                                                                                                                                                                                            ");
          // The pending count shown excludes the confirmed ones, so pendings plus confirmations
          // equals all pending collections.
          _sb.AppendLine("          , MC_NUM_PENDINGS -MC_NUM_CONFIRMATIONS AS MC_NUM_PENDINGS                                                                                                                                                                                                                                                                                  ");
          _sb.AppendLine("          , MC_NUM_CONFIRMATIONS                                                                                                                                                                                                                                                                                                                      ");
          _sb.AppendLine(" FROM (                                                                                                                                                                                                                                                                                                                                               ");
          // The inner query counts all pending collections for the terminal, and counts as
          // confirmations those with rows in MONEY_COLLECTION_DETAILS_TMP. Because it uses an
          // aggregate with no GROUP BY, it yields a single row even when no collection matches,
          // with TE_PROVIDER_ID falling back to 0.
          _sb.AppendLine("        SELECT    MC_NUM_PENDINGS = (SELECT COUNT(MC_STATUS) FROM MONEY_COLLECTIONS WHERE MC_TERMINAL_ID = @pTerminalId AND MC_STATUS = @pStatusPending)                                                                                                                                                                                              ");
          _sb.AppendLine("      					, MC_NUM_CONFIRMATIONS = (SELECT COUNT(MC_STATUS) FROM MONEY_COLLECTIONS WHERE MC_TERMINAL_ID = @pTerminalId AND MC_STATUS = @pStatusPending AND MC_COLLECTION_ID IN(SELECT MCD_COLLECTION_ID FROM MONEY_COLLECTION_DETAILS_TMP))                                                                                                     ");
          _sb.AppendLine("      					, ISNULL(MAX(TE_PROVIDER_ID), 0) AS TE_PROVIDER_ID                                                                                                                                                                                                                                                                                    ");
          _sb.AppendLine("          FROM  MONEY_COLLECTIONS                                                                                                                                                                                                                                                                                                                     ");
          _sb.AppendLine("    INNER JOIN  TERMINALS                                                                                                                                                                                                                                                                                                                             ");
          _sb.AppendLine("            ON  TE_TERMINAL_ID = MC_TERMINAL_ID                                                                                                                                                                                                                                                                                                       ");
          // Only rows with status 0 or 1 on a terminal of the requested type feed
          // MAX(TE_PROVIDER_ID). The count subqueries apply their own filters and are not limited
          // by this WHERE.
          _sb.AppendLine("         WHERE  MC_STATUS IN( 0, 1 )                                                                                                                                                                                                                                                                                                                  ");
          _sb.AppendLine("           AND  TE_TERMINAL_TYPE = @pTermType                                                                                                                                                                                                                                                                                                         ");
          _sb.AppendLine("           AND  MC_TERMINAL_ID = @pTerminalId                                                                                                                                                                                                                                                                                                         ");
          _sb.AppendLine("      ) TAB                                                                                                                                                                                                                                                                                                                                           ");

          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            // The terminal type is fixed at 5, the same value GetInfoCollections writes into its
            // SQL.
            _cmd.Parameters.Add("@pTermType", SqlDbType.Int).Value = 5;
            _cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
            _cmd.Parameters.Add("@pStatusPending", SqlDbType.Int).Value = TITO_MONEY_COLLECTION_STATUS.COLLECTED_PENDING_DOWNLOAD;
            // Joins the two status numbers into one text with ", " between them.
            // SplitStringIntoTable turns that text into the rows used by the IN lists above.
            _cmd.Parameters.Add("@pStatusClose", SqlDbType.NVarChar, 50).Value = (Int32)TITO_MONEY_COLLECTION_STATUS.CLOSED + ", " + (Int32)TITO_MONEY_COLLECTION_STATUS.UPLOAD_PENDING;

            using (SqlDataAdapter _adapter = new SqlDataAdapter(_cmd))
            {
              _db_trx.Fill(_adapter, _terminals);
            }
          }

          // On success the out table is the filled result, normally the single row built by the
          // query.
          m_info_terminal = _terminals;
          return true;

        }
        catch (SqlException _sql_ex)
        {
          if (_sql_ex.Number != -2)                       // -2 --> "Open Connection Failure - Timeout Expired"
          {
            // Other SQL errors are logged as warnings, while a -2 error is not logged at all. Both
            // cases fall through to return false.
            Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number.ToString() + ". " + _sql_ex.Message.ToString()
                                 + " *** Details: \r\n" + _sql_ex.StackTrace + "\r\n");
          }
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }

        // On failure the out table is still assigned, to the table as far as it was filled, so
        // callers get a non-null table together with false.
        m_info_terminal = _terminals;

        return false;
      }
    } // GetTerminalsToShow

    /// <summary>
    /// Get info collections
    /// </summary>
    /// <param name="m_info_current_collections"></param>
    /// <returns></returns>
    public static Boolean GetInfoCollections(int VenueId, out DataTable m_info_current_collections)
    {
      StringBuilder _sb;
      DataTable _collections;

      _sb = new StringBuilder();
      _collections = new DataTable();

      using (DB_TRX _db_trx = new DB_TRX())
      {
        try
        {
          // Returns one row for the venue: how many type-5 terminals not in status 2 it has, their
          // status-1 collections without detail rows as pendings, and those with detail rows as
          // confirmations. ISNULL turns the sums into 0 for a venue with no such terminals.
          _sb.AppendLine("     SELECT	COUNT( DISTINCT TE_TERMINAL_ID )										                AS MC_NUM_TERMINALS     ");
          _sb.AppendLine("            , ISNULL(SUM(MC_STATUS_PENDINGS) - SUM(MC_STATUS_CONFIRMATIONS), 0) AS MC_NUM_PENDINGS      ");
          _sb.AppendLine("            , ISNULL(SUM(MC_STATUS_CONFIRMATIONS), 0)                           AS MC_NUM_CONFIRMATIONS ");
          _sb.AppendLine("      FROM  (                                                                                           ");
          _sb.AppendLine("                 SELECT TE.TE_TERMINAL_ID                                                               ");
          // Collections are counted per terminal and then summed in the outer query. For example,
          // terminal A with two status-1 collections, one of them with details, plus terminal B
          // with none, gives 2 terminals, 1 pending and 1 confirmation.
          _sb.AppendLine("                        , SUM(CASE WHEN MC.MC_STATUS = 1 THEN 1 ELSE 0 END)   AS MC_STATUS_PENDINGS     ");
          _sb.AppendLine("                        , MC_STATUS_CONFIRMATIONS = (SELECT COUNT(MC_STATUS) FROM MONEY_COLLECTIONS WHERE MC_TERMINAL_ID = TE.TE_TERMINAL_ID AND MC_STATUS = 1 AND MC_COLLECTION_ID IN(SELECT MCD_COLLECTION_ID FROM MONEY_COLLECTION_DETAILS_TMP)) ");
          _sb.AppendLine("                   FROM TERMINALS TE                                                                    ");
          _sb.AppendLine("              LEFT JOIN MONEY_COLLECTIONS MC ON MC.MC_TERMINAL_ID = TE.TE_TERMINAL_ID                   ");
          _sb.AppendLine("              LEFT JOIN BANKS BK ON BK.BK_BANK_ID = TE.TE_BANK_ID                                       ");
          _sb.AppendLine("              LEFT JOIN AREAS AR ON AR.AR_AREA_ID = BK.BK_AREA_ID                                       ");
          _sb.AppendLine("              LEFT JOIN VENUES VE ON VE.VE_VENUE_ID = AR.AR_VENUE_ID                                    ");
          _sb.AppendLine("                  WHERE TE.TE_TERMINAL_TYPE = 5                                                         ");
          _sb.AppendLine("                    AND TE.TE_STATUS <> 2                                                               ");
          // Filtering on the venue id in WHERE drops any terminal whose bank, area and venue chain
          // does not lead to this venue, including terminals with no bank.
          _sb.AppendLine("                    AND VE.VE_VENUE_ID = @pVenueId                                                      ");
          _sb.AppendLine("               GROUP BY TE.TE_TERMINAL_ID                                                               ");
          _sb.AppendLine("            ) TABCOUNT                                                                                  ");

          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pVenueId", SqlDbType.Int).Value = VenueId;

            using (SqlDataAdapter _adapter = new SqlDataAdapter(_cmd))
            {
              // Filled through DB_TRX on its own transaction, the same way GetTerminalsToShow
              // reads.
              _db_trx.Fill(_adapter, _collections);
            }
          }

          m_info_current_collections = _collections;
          return true;

        }
        catch (SqlException _sql_ex)
        {
          // Same handling as GetTerminalsToShow: -2 errors are not logged, other SQL errors are
          // logged as warnings, and both return false with the table as filled so far.
          if (_sql_ex.Number != -2)                       // -2 --> "Open Connection Failure - Timeout Expired"
          {
            Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number.ToString() + ". " + _sql_ex.Message.ToString()
                                 + " *** Details: \r\n" + _sql_ex.StackTrace + "\r\n");
          }
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }

        m_info_current_collections = _collections;

        return false;
      }
    }

    #region Private Methods

    /// <summary>
    /// Get denomination details
    /// </summary>
    /// <param name="_terminal"></param>
    /// <returns></returns>
    private static List<string> GetDenominationDetails(MexicoRouteTerminalCollect _terminal)
    {
      String _denomination_details; //currency_iso_code|denomination|bill_meters|bill_actual
      List<string> denomination_details;

      denomination_details = new List<string>();

      // For each expected denomination that has a quantity, builds a label from its iso code,
      // denomination and currency type. It builds a value from the counted quantity and the
      // expected quantity, and joins the two with '|' so CancelCollect can split them into an
      // audit field.
      for (int i = 0; i < _terminal.DenominationsBefore.DenominationsWithQuantity.Count; i++)
      {
        _denomination_details = String.Empty;

        String _details = Resource.String("STR_MEXICOROUTE_AUDIT_DETAIL_COLLECTION_1",
                                            _terminal.DenominationsBefore.DenominationsWithQuantity[i].IsoCode,
                                              _terminal.DenominationsBefore.DenominationsWithQuantity[i].DenominationStr,
                                                _terminal.DenominationsBefore.DenominationsWithQuantity[i].CurrencyTypeStr);

        Double _amount = 0;
        // Counted and expected items are matched only by the numeric value of their denomination,
        // so "20" matches "20.00", while iso code and currency type are ignored. Find returns the
        // first match or null. Double.Parse uses the current culture and throws on text it cannot
        // parse, which ends in CancelCollect's catch.
        TerminalCurrencyItem _currencyItem = _terminal.DenominationsCollect.Denominations.Find((currencyItem) => { return Double.Parse(currencyItem.DenominationStr) == Double.Parse(_terminal.DenominationsBefore.DenominationsWithQuantity[i].DenominationStr); });

        // With no matching counted item the count stays 0. An empty quantity counts as 0, and a
        // fractional one is cut down, so "3.7" becomes 3.
        if(_currencyItem != null)
          _amount = Math.Truncate(Double.Parse(_currencyItem.QuantityStr == "" ? "0.00" : _currencyItem.QuantityStr));

        String _details_2 = Resource.String("STR_MEXICOROUTE_AUDIT_DETAIL_COLLECTION_2",
                                              _amount, _terminal.DenominationsBefore.DenominationsWithQuantity[i].QuantityStr);

        _denomination_details = _details + "|" + _details_2;

        denomination_details.Add(_denomination_details);
      }

      return denomination_details;
    }

    /// <summary>
    /// Get cage session id
    /// </summary>
    /// <param name="CashierSessionId"></param>
    /// <param name="SqlTransaction"></param>
    /// <returns></returns>
    private static String GetCageSessionID(Int64 CashierSessionId, SqlTransaction SqlTransaction)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();

      // Takes the name of a cage session linked through a cage movement to the cashier session. If
      // no movement matches, the variable stays NULL and the newest cage session by id is used
      // instead. A linked session with a NULL name yields '', which does not trigger that
      // fallback.
      _sb.AppendLine(" DECLARE @pSessionName VARCHAR(100)                                          ");
      _sb.AppendLine(" SELECT TOP 1 @pSessionName = ISNULL(CGS_SESSION_NAME, '')		             ");
      _sb.AppendLine(" FROM CAGE_MOVEMENTS CGM								                         ");
      _sb.AppendLine("		INNER JOIN CAGE_SESSIONS CGS							                   ");
      _sb.AppendLine("				ON CGS.CGS_CAGE_SESSION_ID = CGM.CGM_CAGE_SESSION_ID	     ");
      _sb.AppendLine(" WHERE CGM.CGM_CASHIER_SESSION_ID = @pCashierSessionId				         ");
      _sb.AppendLine(" IF @pSessionName IS NULL							                           ");
      _sb.AppendLine(" BEGIN								                                           ");
      _sb.AppendLine("		SELECT TOP 1 @pSessionName = ISNULL(CGS_SESSION_NAME, '')	         ");
      _sb.AppendLine("		FROM CAGE_SESSIONS							                             ");
      _sb.AppendLine("		ORDER BY CGS_CAGE_SESSION_ID DESC					                   ");
      _sb.AppendLine(" END								                                           ");
      // The final ISNULL makes the result an empty string when there are no cage sessions at all.
      _sb.AppendLine(" SELECT ISNULL(@pSessionName,'')					                           ");

      // Runs on the caller's connection and transaction, so it sees rows already written inside
      // that transaction.
      using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTransaction.Connection, SqlTransaction))
      {
        _sql_cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = CashierSessionId;

        using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
        {
          if (_reader.Read())
          {
            // The query's last SELECT always returns one non-null string. The empty-string return
            // below applies only if no row can be read.
            return (String)_reader[0];
          }
        }
      }

      return "";
    }

    #endregion
  }
}
