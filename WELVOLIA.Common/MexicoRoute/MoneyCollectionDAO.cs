/*
 * Reads, updates and undoes terminal money collections stored in MONEY_COLLECTIONS and their
 * related tables. A collection is read by cashier session, terminal and status, or by id. An
 * extracted collection is closed by comparing expected money with what was collected.
 * Per-denomination detail rows are written, collections are linked to settlements, and meter and
 * hopper-refill XML is stored. Each method that touches the database takes the caller's
 * SqlTransaction and runs on its connection, so committing or rolling back is left to the caller.
 * Methods that run SQL directly catch exceptions, log them and return false. Cancelling runs one
 * SQL batch and then RollbackCashierSessionInfo, which reopens the terminal cashier session, adds
 * new movements and closes the session again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common.Entrances.Entities;
using WELVOLIA.Common.TITO;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using Bralavia.Enums;
using Bralavia.Logger;
using WELVOLIA.Common.TableUtilities;
using WELVOLIA.Common.GamingHall;
using FileCollection = Bralavia.Constants.Legacy.FileCollection;

namespace WELVOLIA.Common.MexicoRoute
{
  internal partial class MoneyCollectionDAO
  {
    /// <summary>
    /// SqlClient reports a command timeout as SqlException number -2. Every catch block compares
    /// against this value and writes a warning only for other numbers, so timeouts end in a false
    /// return without any log entry.
    /// </summary>
    private const Int32 CONNECTION_EXCEPTION_TIME_OUT = -2;

    //------------------------------------------------------------------------------
    // PURPOSE : Read the money collection of a terminal in a cashier session with the given status
    //
    //  PARAMS :
    //     - INPUT:
    //        - TerminalId
    //        - CashierSessionId
    //        - Status
    //        - Trx
    //
    //     - OUTPUT :
    //        - TerminalMoneyCollectionInfo
    //
    // RETURNS :
    //  True: Found.
    //      False: Not found or error (Database error).

    public Boolean DB_GetMoneyCollection(Int32 TerminalId, Int64 CashierSessionId, TITO_MONEY_COLLECTION_STATUS Status, out WELVOLIA.Common.MexicoRoute.MoneyCollectionInfo TerminalMoneyCollectionInfo, SqlTransaction Trx)
    {

      StringBuilder _sb_SQL;
      // The out object is created before the try block, so callers always get a non-null instance.
      // When nothing is found or an error occurs, it keeps its default values.
      TerminalMoneyCollectionInfo = new WELVOLIA.Common.MexicoRoute.MoneyCollectionInfo();

      try
      {
        // The SELECT lists fifteen columns in a fixed order. The reader below reads them by
        // position (0 to 14), so adding or reordering a column here means changing the indexes as
        // well.
        _sb_SQL = new StringBuilder();
        _sb_SQL.AppendLine("SELECT    MC_COLLECTION_ID                                                    ");
        _sb_SQL.AppendLine("		    , MC_TERMINAL_ID 	                                                    ");
        _sb_SQL.AppendLine("		    , MC_USER_ID                                                          ");
        _sb_SQL.AppendLine("		    , MC_CASHIER_SESSION_ID                                               ");
        _sb_SQL.AppendLine("		    , MC_COLLECTION_DATETIME                                              ");
        _sb_SQL.AppendLine("		    , MC_EXTRACTION_DATETIME                                              ");
        _sb_SQL.AppendLine("		    , MC_STATUS                                                           ");
        _sb_SQL.AppendLine("		    , MC_EXPECTED_BILL_AMOUNT                                             ");
        _sb_SQL.AppendLine("		    , MC_EXPECTED_BILL_COUNT                                              ");
        _sb_SQL.AppendLine("		    , MC_EXPECTED_COIN_AMOUNT                                             ");
        _sb_SQL.AppendLine("		    , MC_OUT_BILLS                                                        ");
        _sb_SQL.AppendLine("		    , MC_OUT_COINS                                                        ");
        _sb_SQL.AppendLine("		    , MC_OUT_CENTS                                                        ");
        _sb_SQL.AppendLine("		    , MC_INITIAL_METERS                                                   ");
        _sb_SQL.AppendLine("		    , MC_FINAL_METERS                                                     ");
        // The index hint forces IX_mc_cashier_session_terminal_id, which matches the
        // session-and-terminal filter below. The query fails if that index is renamed or dropped.
        _sb_SQL.AppendLine("  FROM    MONEY_COLLECTIONS   WITH(INDEX(IX_mc_cashier_session_terminal_id))  ");
        _sb_SQL.AppendLine(" WHERE    MC_CASHIER_SESSION_ID = @pCashierSessionId                          ");
        _sb_SQL.AppendLine("   AND    MC_TERMINAL_ID = @pTerminalId                                       ");
        _sb_SQL.AppendLine("   AND    MC_STATUS = @pStatus                                                ");

        using (SqlCommand _db_cmd = new SqlCommand(_sb_SQL.ToString(), Trx.Connection, Trx))
        {
          _db_cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = CashierSessionId;
          _db_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
          // Status is an enum passed to an Int parameter, so it is compared with MC_STATUS by its
          // numeric value.
          _db_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = Status;

          using (SqlDataReader _reader = _db_cmd.ExecuteReader())
          {
            // Only the first matching row is read. If several collections share the same session,
            // terminal and status, which one is returned depends on the order SQL Server returns
            // them.
            if (_reader.Read())
            {
              // CollectionId is cast with no DBNull check, unlike the other columns, so the code
              // relies on MC_COLLECTION_ID never being null.
              TerminalMoneyCollectionInfo.CollectionId = ((Int64)_reader[0]);
              TerminalMoneyCollectionInfo.TerminalId = _reader.IsDBNull(1) ? (Int32?)null : (Int32)_reader[1];
              TerminalMoneyCollectionInfo.UserlId = _reader.IsDBNull(2) ? (Int32?)null : (Int32)_reader[2];
              TerminalMoneyCollectionInfo.CashierSessionId = _reader.IsDBNull(3) ? (Int64?)null : (Int64)_reader[3];
              TerminalMoneyCollectionInfo.Collection = _reader.IsDBNull(4) ? (DateTime?)null : (DateTime)_reader[4];
              TerminalMoneyCollectionInfo.Extraction = _reader.IsDBNull(5) ? (DateTime?)null : (DateTime)_reader[5];
              TerminalMoneyCollectionInfo.Status = _reader.IsDBNull(6) ? (TITO_MONEY_COLLECTION_STATUS?)null : (TITO_MONEY_COLLECTION_STATUS)_reader[6];
              // Expected amounts and counts turn a database null into 0, while the OUT_* columns
              // below keep null. This lets callers tell an unset out value apart from a zero one.
              TerminalMoneyCollectionInfo.ExpectedBillAmount = _reader.IsDBNull(7) ? 0 : (Decimal)_reader[7];
              TerminalMoneyCollectionInfo.ExpectedBillCount = _reader.IsDBNull(8) ? 0 : (Int32)_reader[8];
              TerminalMoneyCollectionInfo.ExpectedCoinAmount = _reader.IsDBNull(9) ? 0 : (Decimal)_reader[9];
              TerminalMoneyCollectionInfo.OutBills = _reader.IsDBNull(10) ? (Decimal?)null : (Decimal)_reader[10];
              TerminalMoneyCollectionInfo.OutCoins = _reader.IsDBNull(11) ? (Decimal?)null : (Decimal)_reader[11];
              TerminalMoneyCollectionInfo.OutCents = _reader.IsDBNull(12) ? (Decimal?)null : (Decimal)_reader[12];
              // Null meter columns become String.Empty rather than null, so callers can test the
              // meter strings without a null check.
              TerminalMoneyCollectionInfo.InitialMeters = _reader.IsDBNull(13) ? String.Empty : (String)_reader[13];
              TerminalMoneyCollectionInfo.FinalMeters = _reader.IsDBNull(14) ? String.Empty : (String)_reader[14];
              // No column is read for the expected coin count, so it is always reset to 0 here.
              // This is why the coin comparison in DB_UpdatePendingMoneyCollectionToClose uses
              // amounts only.
              TerminalMoneyCollectionInfo.ExpectedCoinCount = 0;

              return true;
            }
          }
        }
      }
      catch (SqlException _ex)
      {
        if (_ex.Number != MoneyCollectionDAO.CONNECTION_EXCEPTION_TIME_OUT)
        {
          Log.Warning(" *** Sql Exception: Number: " + _ex.Number + ". " + _ex.Message + " *** Details: \r\n" + _ex.StackTrace + "\r\n");
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      // Reached when no row matches, or after any exception has been logged.
      return false;
    }// DB_GetMoneyCollection

    //------------------------------------------------------------------------------
    // PURPOSE : Read a money collection by its id
    //
    //  PARAMS :
    //     - INPUT:
    //        - MoneyCollectionId
    //        - Trx
    //
    //     - OUTPUT :
    //        - TerminalMoneyCollectionInfo
    //
    // RETURNS :
    //  True: Found.
    //      False: Not found or error (Database error).

    public Boolean DB_GetMoneyCollectionById(Int64 MoneyCollectionId, out WELVOLIA.Common.MexicoRoute.MoneyCollectionInfo TerminalMoneyCollectionInfo, SqlTransaction Trx)
    {
      StringBuilder _sb_SQL;

      // As in DB_GetMoneyCollection, the out object is always non-null, even when the method
      // returns false.
      TerminalMoneyCollectionInfo = new WELVOLIA.Common.MexicoRoute.MoneyCollectionInfo();

      try
      {

        _sb_SQL = new StringBuilder();
        // The column list and positions are identical to DB_GetMoneyCollection, so the reader
        // mapping below must stay in step with both queries.
        _sb_SQL.AppendLine("SELECT    MC_COLLECTION_ID                                                    ");
        _sb_SQL.AppendLine("		    , MC_TERMINAL_ID 	                                                    ");
        _sb_SQL.AppendLine("		    , MC_USER_ID                                                          ");
        _sb_SQL.AppendLine("		    , MC_CASHIER_SESSION_ID                                               ");
        _sb_SQL.AppendLine("		    , MC_COLLECTION_DATETIME                                              ");
        _sb_SQL.AppendLine("		    , MC_EXTRACTION_DATETIME                                              ");
        _sb_SQL.AppendLine("		    , MC_STATUS                                                           ");
        _sb_SQL.AppendLine("		    , MC_EXPECTED_BILL_AMOUNT                                             ");
        _sb_SQL.AppendLine("		    , MC_EXPECTED_BILL_COUNT                                              ");
        _sb_SQL.AppendLine("		    , MC_EXPECTED_COIN_AMOUNT                                             ");
        _sb_SQL.AppendLine("		    , MC_OUT_BILLS                                                        ");
        _sb_SQL.AppendLine("		    , MC_OUT_COINS                                                        ");
        _sb_SQL.AppendLine("		    , MC_OUT_CENTS                                                        ");
        _sb_SQL.AppendLine("		    , MC_INITIAL_METERS                                                   ");
        _sb_SQL.AppendLine("		    , MC_FINAL_METERS                                                     ");
        // There is no index hint here because the filter is on the collection id alone.
        _sb_SQL.AppendLine("  FROM    MONEY_COLLECTIONS                                                   ");
        _sb_SQL.AppendLine(" WHERE    MC_COLLECTION_ID = @pMoneyCollectionId                              ");

        using (SqlCommand _db_cmd = new SqlCommand(_sb_SQL.ToString(), Trx.Connection, Trx))
        {
          _db_cmd.Parameters.Add("@pMoneyCollectionId", SqlDbType.BigInt).Value = MoneyCollectionId;

          using (SqlDataReader _reader = _db_cmd.ExecuteReader())
          {
            // A collection id selects at most one row, so the first Read decides between found and
            // not found.
            if (_reader.Read())
            {
              TerminalMoneyCollectionInfo.CollectionId = ((Int64)_reader[0]);
              TerminalMoneyCollectionInfo.TerminalId = _reader.IsDBNull(1) ? (Int32?)null : (Int32)_reader[1];
              TerminalMoneyCollectionInfo.UserlId = _reader.IsDBNull(2) ? (Int32?)null : (Int32)_reader[2];
              TerminalMoneyCollectionInfo.CashierSessionId = _reader.IsDBNull(3) ? (Int64?)null : (Int64)_reader[3];
              TerminalMoneyCollectionInfo.Collection = _reader.IsDBNull(4) ? (DateTime?)null : (DateTime)_reader[4];
              TerminalMoneyCollectionInfo.Extraction = _reader.IsDBNull(5) ? (DateTime?)null : (DateTime)_reader[5];
              TerminalMoneyCollectionInfo.Status = _reader.IsDBNull(6) ? (TITO_MONEY_COLLECTION_STATUS?)null : (TITO_MONEY_COLLECTION_STATUS)_reader[6];
              TerminalMoneyCollectionInfo.ExpectedBillAmount = _reader.IsDBNull(7) ? 0 : (Decimal)_reader[7];
              TerminalMoneyCollectionInfo.ExpectedBillCount = _reader.IsDBNull(8) ? 0 : (Int32)_reader[8];
              TerminalMoneyCollectionInfo.ExpectedCoinAmount = _reader.IsDBNull(9) ? 0 : (Decimal)_reader[9];
              TerminalMoneyCollectionInfo.OutBills = _reader.IsDBNull(10) ? (Decimal?) null : (Decimal)_reader[10];
              TerminalMoneyCollectionInfo.OutCoins = _reader.IsDBNull(11) ? (Decimal?) null : (Decimal)_reader[11];
              TerminalMoneyCollectionInfo.OutCents = _reader.IsDBNull(12) ? (Decimal?) null : (Decimal)_reader[12];
              TerminalMoneyCollectionInfo.InitialMeters = _reader.IsDBNull(13) ? String.Empty : (String)_reader[13];
              TerminalMoneyCollectionInfo.FinalMeters = _reader.IsDBNull(14) ? String.Empty : (String)_reader[14];
              TerminalMoneyCollectionInfo.ExpectedCoinCount = 0;
              return true;
            }
          }
        }

      }
      catch (SqlException _ex)
      {
        if (_ex.Number != MoneyCollectionDAO.CONNECTION_EXCEPTION_TIME_OUT)
        {
          Log.Warning(" *** Sql Exception: Number: " + _ex.Number + ". " + _ex.Message + " *** Details: \r\n" + _ex.StackTrace + "\r\n");
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }// try

      return false;
    } //DB_GetMoneyCollectionById

    //------------------------------------------------------------------------------
    // PURPOSE : Set an extracted money collection as collected or closed with the collected amounts
    //
    //  PARAMS :
    //     - INPUT:
    //        - TerminalId
    //        - UserId
    //        - DenominationsCollect
    //        - DenominationsRefill
    //        - TerminalMoneyCollectionInfo
    //        - Trx
    //
    //     - OUTPUT :
    //
    // RETURNS :
    //  True: OK.
    //      False: Error (Database error).

    public Boolean DB_UpdatePendingMoneyCollectionToClose(Int32 TerminalId, Int32 UserId, TerminalDenominations DenominationsCollect, TerminalDenominations DenominationsRefill, MoneyCollectionInfo TerminalMoneyCollectionInfo, SqlTransaction Trx)
    {
      // The collection status only moves from EXTRACTED to CLOSED or COLLECTED. Which of the two
      // depends on whether the collected denominations match what was expected.
      StringBuilder _sb_SQL;
      Boolean _denominations;

      try
      {
        // The collection closes only if all three checks hold; any mismatch leaves it COLLECTED.
        // Coins are checked by amount only, as the expected coin count is not stored.
        _denominations = TerminalMoneyCollectionInfo.ExpectedBillAmount == DenominationsCollect.GetTotalByType(CageCurrencyType.Bill) &&
                          CompareDenominationsExpectedAndCollected(DenominationsCollect, TerminalMoneyCollectionInfo.CollectionId, Trx) &&
                          TerminalMoneyCollectionInfo.ExpectedCoinAmount == DenominationsCollect.GetTotalByType(CageCurrencyType.Coin);

        _sb_SQL = new StringBuilder();
        _sb_SQL.AppendLine("  UPDATE   MONEY_COLLECTIONS                                           ");
        _sb_SQL.AppendLine("     SET   MC_USER_ID = @pUserId                                       ");
        _sb_SQL.AppendLine("         , MC_COLLECTION_DATETIME = @pCollectionDateTime               ");
        _sb_SQL.AppendLine("         , MC_STATUS = @pNewStatus                                     ");
        _sb_SQL.AppendLine("         , MC_COLLECTED_BILL_AMOUNT = @pBillAmount                     ");
        _sb_SQL.AppendLine("         , MC_COLLECTED_BILL_COUNT = @pBillCount                       ");
        _sb_SQL.AppendLine("         , MC_COLLECTED_COIN_AMOUNT  =  @pCoinCollectionAmount         ");
        _sb_SQL.AppendLine("   WHERE   MC_COLLECTION_ID = @pCollectionId              ");
        _sb_SQL.AppendLine("     AND   MC_STATUS = @pOldStatus                        ");


        using (SqlCommand _db_cmd = new SqlCommand(_sb_SQL.ToString(), Trx.Connection, Trx))
        {
          _db_cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = UserId;
          // The collection timestamp comes from WGDB.Now rather than from the caller, so every
          // path that closes a collection stamps it the same way.
          _db_cmd.Parameters.Add("@pCollectionDateTime", SqlDbType.DateTime).Value = WGDB.Now;
          // Example: expected bills 100, collected bills 100, a matching denomination check,
          // expected coins 5 and collected coins 5 give CLOSED. The same values with 4 in coins
          // give COLLECTED. Because the && evaluates left to right, a bill total mismatch means
          // CompareDenominationsExpectedAndCollected is never run.
          _db_cmd.Parameters.Add("@pNewStatus", SqlDbType.Int).Value = _denominations ? TITO_MONEY_COLLECTION_STATUS.CLOSED : TITO_MONEY_COLLECTION_STATUS.COLLECTED;
          // The totals and the count are worked out again from DenominationsCollect, so the stored
          // amounts are exactly the ones the status decision was based on.
          _db_cmd.Parameters.Add("@pBillAmount", SqlDbType.Decimal).Value = DenominationsCollect.GetTotalByType(CageCurrencyType.Bill);
          _db_cmd.Parameters.Add("@pBillCount", SqlDbType.Int).Value = DenominationsCollect.GetCountByType(CageCurrencyType.Bill);
          _db_cmd.Parameters.Add("@pCoinCollectionAmount", SqlDbType.Decimal).Value = DenominationsCollect.GetTotalByType(CageCurrencyType.Coin);
          _db_cmd.Parameters.Add("@pCollectionId", SqlDbType.BigInt).Value = TerminalMoneyCollectionInfo.CollectionId;
          // The old-status guard makes the UPDATE touch only an EXTRACTED row. A collection that
          // is already collected, closed or missing affects zero rows, and the method returns
          // false.
          _db_cmd.Parameters.Add("@pOldStatus", SqlDbType.Int).Value = TITO_MONEY_COLLECTION_STATUS.EXTRACTED;

          // ExecuteNonQuery returns the number of rows changed. Since the collection id selects
          // one row, anything above zero means the status change was applied.
          if (_db_cmd.ExecuteNonQuery() > 0)
          {
            return true;
          }
        }

      }
      catch (SqlException _ex)
      {
        if (_ex.Number != MoneyCollectionDAO.CONNECTION_EXCEPTION_TIME_OUT)
        {
          Log.Warning(" *** Sql Exception: Number: " + _ex.Number + ". " + _ex.Message + " *** Details: \r\n" + _ex.StackTrace + "\r\n");
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }//DB_UpdatePendingMoneyCollectionToClose

    //------------------------------------------------------------------------------
    // PURPOSE : Compare the expected terminal money of a collection with the collected denominations
    //
    //  PARAMS :
    //     - INPUT:
    //        - Collection
    //        - CollectionId
    //        - Trx
    //
    //     - OUTPUT :
    //
    // RETURNS :
    //  True: The denominations match.
    //      False: They don't match or error.

    private Boolean CompareDenominationsExpectedAndCollected(TerminalDenominations Collection, Int64 CollectionId, SqlTransaction Trx)
    {
      // Expected money for a collection is kept in CASHIER_TERMINAL_MONEY as one row per
      // denomination with its quantity.
      DataTable _dt;
      StringBuilder _sb_sql;
      // Starts as false, so a collection with no expected rows, or an exception, gives false.
      Boolean _is_equal = false;

      try
      {
        _dt = new DataTable();

        _sb_sql = new StringBuilder();
        _sb_sql.AppendLine("  SELECT CTM_DENOMINATION                                ");
        _sb_sql.AppendLine("        , CTM_QUANTITY                                   ");
        _sb_sql.AppendLine("        FROM CASHIER_TERMINAL_MONEY                      ");
        _sb_sql.AppendLine(" WHERE CTM_MONEY_COLLECTION_ID = @pCollectionId         ");

        using (SqlCommand _cmd = new SqlCommand(_sb_sql.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pCollectionId", SqlDbType.BigInt).Value = CollectionId;

          // DataTable.Load reads the whole result and closes the reader. This frees the connection
          // before the loop and before any further commands run on the same transaction.
          _dt.Load(_cmd.ExecuteReader());
        }

        foreach (DataRow _row in _dt.Rows)
        {

          // The flag is reset for each expected row and then set only if that row finds a
          // collected item equal in both denomination and quantity.
          _is_equal = false;
          Decimal _Denomination;
          int _Quantity;
          // Both values are converted to strings and parsed. A row whose denomination or quantity
          // does not parse, including a null, is left with the flag false.
          if (Decimal.TryParse(_row["CTM_DENOMINATION"].ToString(), out _Denomination) && int.TryParse(_row["CTM_QUANTITY"].ToString(), out _Quantity))
          {
            // Only collected items that carry a quantity are searched, so a denomination held in
            // the terminal but not counted cannot match.
            foreach (TerminalCurrencyItem _item in Collection.DenominationsWithQuantity)
            {
              // A match needs both denomination and quantity to be equal. For example, 50 x 3
              // expected against 50 x 2 collected does not match.
              if (_item.Denomination == _Denomination && _item.Quantity == _Quantity)
              {
                _is_equal = true;
                break;
              }
            }
          }
        }
      }
      catch (Exception _ex)
      {
        // Errors are logged and swallowed here. The caller just sees false, which leads to a
        // COLLECTED status rather than CLOSED.
        Log.Exception(_ex);

      }

      return _is_equal;
    }//CompareDenominationsExpectedAndCollected

    //------------------------------------------------------------------------------
    // PURPOSE : Insert the collected and expected quantities of each denomination
    //
    //  PARAMS :
    //     - INPUT:
    //        - TerminalMoneyCollectionInfo
    //        - DenominationsCollect
    //        - CashierTerminalMoneyList
    //        - Trx
    //
    //     - OUTPUT :
    //        - TerminalMoneyCollectionDetailsInfoList
    //
    // RETURNS :
    //  True: OK.
    //      False: Error (Database error).

    public Boolean DB_InsertMoneyCollectionDetails(MoneyCollectionInfo TerminalMoneyCollectionInfo, TerminalDenominations DenominationsCollect, List<CashierTerminalMoneyInfo> CashierTerminalMoneyList, out List<MoneyCollectionDetailsInfo> TerminalMoneyCollectionDetailsInfoList, SqlTransaction Trx)
    {
      // One detail row is inserted for each denomination that was either counted or expected. Each
      // successful insert is mirrored in the out list, which is built up alongside the inserts.
      StringBuilder _sb_SQL;
      Int32 _control_count;
      // Starts true so that an empty denomination list returns true with an empty out list.
      Boolean _result = true;
      Boolean _show_denominations = false;

      // The out list is created before the try block, so callers get a list even when the method
      // fails.
      TerminalMoneyCollectionDetailsInfoList = new List<MoneyCollectionDetailsInfo>();
      try
      {

        // Denominations is the full set of the terminal's denominations. The filter below narrows
        // it to the ones worth recording.
        foreach (WELVOLIA.Common.GamingHall.TerminalCurrencyItem _item in DenominationsCollect.Denominations)
        {

          // A denomination is kept if it has a collected quantity or appears in the expected
          // cashier terminal money. For example, an expected 20 note with nothing collected still
          // gets a row, with zero collected.
          if (DenominationsCollect.DenominationsWithQuantity.Contains(_item) || CashierTerminalMoneyList.Exists(x => x.Denomination == _item.Denomination))
          {

            // A new INSERT command is built and run for each kept denomination, all inside the
            // caller's transaction.
            _sb_SQL = new StringBuilder();

            _sb_SQL.AppendLine("INSERT INTO   MONEY_COLLECTION_DETAILS  ");
            _sb_SQL.AppendLine("            ( MCD_COLLECTION_ID         ");
            _sb_SQL.AppendLine("            , MCD_FACE_VALUE            ");
            _sb_SQL.AppendLine("            , MCD_NUM_COLLECTED         ");
            _sb_SQL.AppendLine("            , MCD_NUM_EXPECTED          ");
            _sb_SQL.AppendLine("            , MCD_CAGE_CURRENCY_TYPE )  ");
            _sb_SQL.AppendLine("     VALUES                             ");
            _sb_SQL.AppendLine("            ( @pCollectionId            ");
            _sb_SQL.AppendLine("            , @pFaceValue               ");
            _sb_SQL.AppendLine("            , @pNumCollected            ");
            _sb_SQL.AppendLine("            , @pNumExpected             ");
            _sb_SQL.AppendLine("            , @pCurrencyType )          ");

            using (SqlCommand _db_cmd = new SqlCommand(_sb_SQL.ToString(), Trx.Connection, Trx))
            {
              // Despite the Decimal variable, this is the expected quantity for the face value,
              // taken from CashierTerminalMoneyList. It is 0 when the denomination is not listed.
              Decimal _denomination = GetExpectedQuantityFromCashierTerminalMoney(_item.Denomination, _item.CageCurrencyType, CashierTerminalMoneyList);
              MoneyCollectionDetailsInfo _temp;
              // The Cage.ShowDenominations general parameter (default 1) decides what
              // MCD_NUM_COLLECTED stores. It is read again on every loop pass.
              _show_denominations = GeneralParam.GetInt32("Cage", "ShowDenominations", 1) == 1 ? true : false;
              // A null quantity is set to 0 on the caller's item itself. The change is therefore
              // visible in DenominationsCollect after the call, and it makes the .Value reads
              // below safe.
              if (_item.Quantity.HasValue == false)
              {
                _item.Quantity = 0;
              }

              _db_cmd.Parameters.Add("@pCollectionId", SqlDbType.BigInt).Value = TerminalMoneyCollectionInfo.CollectionId;
              _db_cmd.Parameters.Add("@pFaceValue", SqlDbType.Money).Value = _item.Denomination;
              // With ShowDenominations equal to 1 the piece count is stored. Otherwise the item's
              // Total is stored, while the out list below always records the piece count.
              _db_cmd.Parameters.Add("@pNumCollected", SqlDbType.Money).Value = _show_denominations ? _item.Quantity.Value : _item.Total;
              _db_cmd.Parameters.Add("@pNumExpected", SqlDbType.Money).Value = _denomination;
              _db_cmd.Parameters.Add("@pCurrencyType", SqlDbType.Int).Value = (Int32)_item.CageCurrencyType;

              _control_count = _db_cmd.ExecuteNonQuery();

              // Each insert must affect exactly one row. Once one does not, _result stays false
              // for the rest of the loop, and no later denominations are added to the out list.
              _result = _result && _control_count == 1;

              if (_result)
              {
                _temp = new MoneyCollectionDetailsInfo
                {
                  CollectionId = TerminalMoneyCollectionInfo.CollectionId,
                  Face = _item.Denomination,
                  Collected = _item.Quantity.Value,
                  Expected = _denomination,
                  CageCurrencyType = _item.CageCurrencyType
                };

                TerminalMoneyCollectionDetailsInfoList.Add(_temp);
              }
            }
          }
        }

        // Reached only if no exception occurred. It reports whether every insert affected exactly
        // one row.
        return _result;
      }
      catch (SqlException _ex)
      {
        if (_ex.Number != MoneyCollectionDAO.CONNECTION_EXCEPTION_TIME_OUT)
        {
          Log.Warning(" *** Sql Exception: Number: " + _ex.Number + ". " + _ex.Message + " *** Details: \r\n" + _ex.StackTrace + "\r\n");
        }

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }// try

      // An exception means the out list may hold only the rows inserted before the failure.
      return false;
    }//DB_InsertMoneyCollectionDetails

    //------------------------------------------------------------------------------
    // PURPOSE : Insert relations between money collection and cage settlement
    //
    //  PARAMS :
    //     - INPUT:
    //        - TerminalMoneyCollectionInfo
    //        - Trx
    //
    //     - OUTPUT :
    //
    // RETURNS :
    //  True: OK.
    //      False: Error (Database error).

    public Boolean DB_InsertSettlementMoneyCollection(MoneyCollectionInfo TerminalMoneyCollectionInfo, SqlTransaction Trx)
    {
      // Links a collection to a settlement and venue in SETTLEMENTS_COLLECTIONS. Repeated calls
      // for the same triple are harmless.
      StringBuilder _sb_SQL;

      try
      {
        _sb_SQL = new StringBuilder();
        // The IF NOT EXISTS guard checks all three ids together, so an existing link leaves the
        // table unchanged instead of adding a duplicate.
        _sb_SQL.AppendLine("  	IF NOT EXISTS(SELECT SC_SETTLEMENT_ID FROM SETTLEMENTS_COLLECTIONS WHERE SC_SETTLEMENT_ID = @pSettlementId AND SC_COLLECTION_ID = @pCollectionId AND SC_VENUE_ID = @pVenueId) ");
        _sb_SQL.AppendLine("    BEGIN																																																							 ");
        _sb_SQL.AppendLine("    INSERT INTO SETTLEMENTS_COLLECTIONS(SC_SETTLEMENT_ID, SC_COLLECTION_ID, SC_VENUE_ID)     ");
        _sb_SQL.AppendLine("    VALUES(@pSettlementId, @pCollectionId, @pVenueId)																					 ");
        _sb_SQL.AppendLine("    END																																																							 ");


        using (SqlCommand _db_cmd = new SqlCommand(_sb_SQL.ToString(), Trx.Connection, Trx))
        {
          // SettlementId and VenueId must already be set on the collection info object, since they
          // are not loaded by the read methods in this class.
          _db_cmd.Parameters.Add("@pSettlementId", SqlDbType.BigInt).Value = TerminalMoneyCollectionInfo.SettlementId;
          _db_cmd.Parameters.Add("@pCollectionId", SqlDbType.BigInt).Value = TerminalMoneyCollectionInfo.CollectionId;
          _db_cmd.Parameters.Add("@pVenueId", SqlDbType.Int).Value = TerminalMoneyCollectionInfo.VenueId;

          _db_cmd.ExecuteNonQuery();
        }
        // Returns true whether or not a row was inserted, because an existing link is treated as
        // success.
        return true;
      }
      catch (SqlException _ex)
      {
        if (_ex.Number != MoneyCollectionDAO.CONNECTION_EXCEPTION_TIME_OUT)
        {
          Log.Warning(" *** Sql Exception: Number: " + _ex.Number + ". " + _ex.Message + " *** Details: \r\n" + _ex.StackTrace + "\r\n");
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }// try
      return false;
    }//DB_InsertSettlementMoneyCollection

    //------------------------------------------------------------------------------
    // PURPOSE : Make a rollback to a previous money collection, revert last Mb close and remove cashier movements.
    //
    //  PARAMS :
    //     - INPUT:
    //        - TerminalId
    //        - TerminalCashierSessionId
    //        - ISOCode
    //        - Amount
    //        - MoneyCollectionId
    //        - CageMovementId
    //        - MovementCashierSession
    //        - SqlTrx
    //
    //     - OUTPUT :
    //
    // RETURNS :
    //  True: OK.
    //      False: Error (Database error).

    public Boolean CancelMoneyCollectionFromTerminal(Int32 TerminalId, Int64 TerminalCashierSessionId, String ISOCode, Decimal Amount, Int64 MoneyCollectionId, Int64 CageMovementId, CashierSessionInfo MovementCashierSession, SqlTransaction SqlTrx)
    {
      // Undoes a collection in two steps: one SQL batch resets the collection, and then
      // RollbackCashierSessionInfo reopens and re-closes the terminal cashier session. The batch
      // order is: delete details, declare zeroed ticket totals, reset the collection to EXTRACTED,
      // and in TITO mode detach the tickets.
      StringBuilder _sb_sql = new StringBuilder();
      String _national_currency;
      Int32 _unknown;
      Boolean _is_tito_mode;

      // Zero is sent for the bill amount and count parameters.
      _unknown = 0;
      _national_currency = GeneralParam.GetString("RegionalOptions", "CurrencyISOCode");
      // TITO mode is read once, before the SQL is built, because it decides whether the
      // ticket-detaching statement is added to the batch.
      _is_tito_mode = TITO.Utils.IsTitoMode();

      // The detail rows written by DB_InsertMoneyCollectionDetails are removed first, so a later
      // collection can insert its own rows again.
      _sb_sql.AppendLine(" DELETE FROM   MONEY_COLLECTION_DETAILS ");
      _sb_sql.AppendLine("       WHERE   MCD_COLLECTION_ID = @pMoneyCollectionId ;");

      // These T-SQL variables exist only inside this batch. The UPDATE appended by
      // UpdateCancelFromMoneyCollection refers to them, so they must be declared and set before
      // it, within the same command text.
      _sb_sql.AppendLine("DECLARE   @pCollectedTicketAmount        AS MONEY   ");
      _sb_sql.AppendLine("DECLARE   @pCollectedTicketCount         AS INTEGER ");
      _sb_sql.AppendLine("DECLARE   @pCollectedReTicketAmount      AS MONEY   ");
      _sb_sql.AppendLine("DECLARE   @pCollectedReTicketCount       AS INTEGER ");
      _sb_sql.AppendLine("DECLARE   @pCollectedPromoReTicketAmount AS MONEY   ");
      _sb_sql.AppendLine("DECLARE   @pCollectedPromoReTicketCount  AS INTEGER ");
      _sb_sql.AppendLine("DECLARE   @pCollectedPromoNrTicketAmount AS MONEY   ");
      _sb_sql.AppendLine("DECLARE   @pCollectedPromoNrTicketCount  AS INTEGER ");

      // Setting each variable to 0 makes the reset below store zero ticket totals rather than
      // NULL.
      _sb_sql.AppendLine("SET       @pCollectedTicketAmount        = 0");
      _sb_sql.AppendLine("SET       @pCollectedTicketCount         = 0");
      _sb_sql.AppendLine("SET       @pCollectedReTicketAmount      = 0");
      _sb_sql.AppendLine("SET       @pCollectedReTicketCount       = 0");
      _sb_sql.AppendLine("SET       @pCollectedPromoReTicketAmount = 0");
      _sb_sql.AppendLine("SET       @pCollectedPromoReTicketCount  = 0");
      _sb_sql.AppendLine("SET       @pCollectedPromoNrTicketAmount = 0");
      _sb_sql.AppendLine("SET       @pCollectedPromoNrTicketCount  = 0");

      // Appends the MONEY_COLLECTIONS reset to the same builder, after the DECLARE and SET lines
      // it depends on.
      UpdateCancelFromMoneyCollection(ref _sb_sql);

      // Tickets linked to the cage movement lose both their collection link and their cage
      // movement id, so they can be collected again.
      if (_is_tito_mode)
      {
        _sb_sql.AppendLine(" UPDATE   TICKETS ");
        _sb_sql.AppendLine("    SET   TI_COLLECTED_MONEY_COLLECTION = NULL ,");
        _sb_sql.AppendLine("          TI_CAGE_MOVEMENT_ID = NULL ");
        _sb_sql.AppendLine("  WHERE   TI_CAGE_MOVEMENT_ID = @pCageMovementId ;");
      }

      try
      {
        // All statements run as one batch on the caller's transaction. A failure in any of them
        // throws and is logged below.
        using (SqlCommand _cmd = new SqlCommand(_sb_sql.ToString(), SqlTrx.Connection, SqlTrx))
        {

          _cmd.Parameters.Add("@pMoneyCollectionId", SqlDbType.BigInt).Value = MoneyCollectionId;
          // The collection is moved back to EXTRACTED, which is the status
          // DB_UpdatePendingMoneyCollectionToClose requires before it will close it again.
          _cmd.Parameters.Add("@pMcStatus", SqlDbType.Int).Value = TITO_MONEY_COLLECTION_STATUS.EXTRACTED;
          _cmd.Parameters.Add("@pCageMovementId", SqlDbType.BigInt).Value = CageMovementId;

          _cmd.Parameters.Add("@pBillAmount", SqlDbType.Money).Value = _unknown;
          _cmd.Parameters.Add("@pBillCount", SqlDbType.Int).Value = _unknown;

          _cmd.Parameters.Add("@pCashable", SqlDbType.Int).Value = TITO_TICKET_TYPE.CASHABLE;
          _cmd.Parameters.Add("@pHandpay", SqlDbType.Int).Value = TITO_TICKET_TYPE.HANDPAY;
          _cmd.Parameters.Add("@pJackpot", SqlDbType.Int).Value = TITO_TICKET_TYPE.JACKPOT;
          _cmd.Parameters.Add("@pOffline", SqlDbType.Int).Value = TITO_TICKET_TYPE.OFFLINE;
          _cmd.Parameters.Add("@pPromoRE", SqlDbType.Int).Value = TITO_TICKET_TYPE.PROMO_REDEEM;
          _cmd.Parameters.Add("@pPromoNR", SqlDbType.Int).Value = TITO_TICKET_TYPE.PROMO_NONREDEEM;

          _cmd.Parameters.Add("@pRedeemed", SqlDbType.Int).Value = TITO_TICKET_STATUS.REDEEMED;
          _cmd.Parameters.Add("@pDiscarded", SqlDbType.Int).Value = TITO_TICKET_STATUS.DISCARDED;

          // Used by the CASE in the reset: a partial type equal to BOTH is cleared to NULL, and
          // any other value is kept.
          _cmd.Parameters.Add("@pPartialCollectionTypeBoth", SqlDbType.Int).Value = FileCollection.PartialCollectionType.BOTH;

          // ExecuteNonQuery counts the rows changed by the batch's statements. If nothing was
          // deleted or updated, the cashier session is left alone and the method returns false.
          if (_cmd.ExecuteNonQuery() > 0)
          {
            // The cashier session rollback runs only after the collection batch has changed rows.
            // Its own false result also makes this method return false.
            if (RollbackCashierSessionInfo(TerminalId, TerminalCashierSessionId, ISOCode, Amount, MoneyCollectionId, MovementCashierSession, SqlTrx))
            {
              return true;
            }
          }
        }
      }
      catch (SqlException _sql_ex)
      {
        if (_sql_ex.Number != MoneyCollectionDAO.CONNECTION_EXCEPTION_TIME_OUT)
        {
          Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number + ". " + _sql_ex.Message + " *** Details: \r\n" + _sql_ex.StackTrace + "\r\n");
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      // False also follows a successful batch whose cashier rollback failed. Undoing those changes
      // is left to the caller's transaction.
      return false;
    }//CancelMoneyCollectionFromTerminal

    //------------------------------------------------------------------------------
    // PURPOSE : Update Final Meters by Money Collection
    //
    //  PARAMS :
    //     - INPUT:
    //        - MoneyCollectionId
    //        - FinalMeters
    //        - Trx
    //
    //     - OUTPUT :
    //
    // RETURNS :
    //  True: OK.
    //      False: Error (Database error).

    public Boolean DB_UpdateFinalMetersById(Int64 MoneyCollectionId, String FinalMeters, SqlTransaction Trx)
    {
      // Overwrites MC_FINAL_METERS for one collection whatever its status.
      StringBuilder _sb_SQL;
      Int32 _control_count;

      try
      {

        _sb_SQL = new StringBuilder();
        _sb_SQL.AppendLine("  UPDATE   MONEY_COLLECTIONS                     ");
        _sb_SQL.AppendLine("     SET   MC_FINAL_METERS = @pMeters            ");
        _sb_SQL.AppendLine("   WHERE   MC_COLLECTION_ID = @pCollectionId     ");

        using (SqlCommand _db_cmd = new SqlCommand(_sb_SQL.ToString(), Trx.Connection, Trx))
        {
          // The meters string is sent as an Xml parameter, so SQL Server rejects text that is not
          // well-formed XML. That raises a SqlException, which ends in false.
          _db_cmd.Parameters.Add("@pMeters", SqlDbType.Xml).Value = FinalMeters;
          _db_cmd.Parameters.Add("@pCollectionId", SqlDbType.BigInt).Value = MoneyCollectionId;

          _control_count = _db_cmd.ExecuteNonQuery();
        }
        // True only when the collection id exists, because the UPDATE changes at most that one
        // row.
        return _control_count > 0;
      }
      catch (SqlException _ex)
      {
        if (_ex.Number != MoneyCollectionDAO.CONNECTION_EXCEPTION_TIME_OUT)
        {
          Log.Warning(" *** Sql Exception: Number: " + _ex.Number + ". " + _ex.Message + " *** Details: \r\n" + _ex.StackTrace + "\r\n");
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }// try

      return false;
    }//DB_UpdateFinalMetersById

    //------------------------------------------------------------------------------
    // PURPOSE : Update Initial Meters by Money Collection
    //
    //  PARAMS :
    //     - INPUT:
    //        - MoneyCollectionId
    //        - InitialMeters
    //        - Trx
    //
    //     - OUTPUT :
    //
    // RETURNS :
    //  True: OK.
    //      False: Error (Database error).

    public Boolean DB_UpdateInitialMetersById(Int64 MoneyCollectionId, String InitialMeters, SqlTransaction Trx)
    {
      // The counterpart of DB_UpdateFinalMetersById for MC_INITIAL_METERS, also with no status
      // check.
      StringBuilder _sb_SQL;
      Int32 _control_count;

      try
      {

        _sb_SQL = new StringBuilder();
        _sb_SQL.AppendLine("  UPDATE   MONEY_COLLECTIONS                     ");
        _sb_SQL.AppendLine("     SET   MC_INITIAL_METERS = @pMeters            ");
        _sb_SQL.AppendLine("   WHERE   MC_COLLECTION_ID = @pCollectionId     ");

        using (SqlCommand _db_cmd = new SqlCommand(_sb_SQL.ToString(), Trx.Connection, Trx))
        {
          // Sent as Xml, so malformed meter text fails on the server and the method returns false.
          _db_cmd.Parameters.Add("@pMeters", SqlDbType.Xml).Value = InitialMeters;
          _db_cmd.Parameters.Add("@pCollectionId", SqlDbType.BigInt).Value = MoneyCollectionId;

          _control_count = _db_cmd.ExecuteNonQuery();
        }
        // Zero rows, meaning an unknown collection id, gives false.
        return _control_count > 0;
      }
      catch (SqlException _ex)
      {
        if (_ex.Number != MoneyCollectionDAO.CONNECTION_EXCEPTION_TIME_OUT)
        {
          Log.Warning(" *** Sql Exception: Number: " + _ex.Number + ". " + _ex.Message + " *** Details: \r\n" + _ex.StackTrace + "\r\n");
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }// try

      return false;
    }//DB_UpdateInitialMetersById

    //------------------------------------------------------------------------------
    // PURPOSE : Update the refilled hopper denominations of a money collection in the given status
    //
    //  PARAMS :
    //     - INPUT:
    //        - MoneyCollectionId
    //        - ValidStatus
    //        - DenominationsRefill
    //        - Trx
    //
    //     - OUTPUT :
    //
    // RETURNS :
    //  True: OK.
    //      False: Error (Database error).

    public Boolean DB_UpdateRefillInHopperOnMoneyCollection(Int64 MoneyCollectionId, TITO_MONEY_COLLECTION_STATUS ValidStatus, TerminalDenominations DenominationsRefill, SqlTransaction Trx)
    {
      // Stores the refilled hopper denominations as XML, but only while the collection is in the
      // status the caller expects.
      StringBuilder _sb_SQL;

      try
      {

        _sb_SQL = new StringBuilder();
        _sb_SQL.AppendLine("  UPDATE   MONEY_COLLECTIONS                              ");
        _sb_SQL.AppendLine("     SET   MC_REFILLED_HOPPER = @pDenominationsRefilled   ");
        _sb_SQL.AppendLine("   WHERE   MC_COLLECTION_ID = @pMoneyCollectionId              ");
        // The status guard makes the call a no-op (false) when the collection has already moved on
        // from ValidStatus.
        _sb_SQL.AppendLine("     AND   MC_STATUS = @pValidStatus                      ");

        using (SqlCommand _db_cmd = new SqlCommand(_sb_SQL.ToString(), Trx.Connection, Trx))
        {
          // Only the denominations that carry a quantity are converted to XML by
          // XMLList.ListToXML.
          _db_cmd.Parameters.Add("@pDenominationsRefilled", SqlDbType.Xml).Value = XMLList.ListToXML(DenominationsRefill.DenominationsWithQuantity);
          _db_cmd.Parameters.Add("@pMoneyCollectionId", SqlDbType.BigInt).Value = MoneyCollectionId;
          _db_cmd.Parameters.Add("@pValidStatus", SqlDbType.Int).Value = ValidStatus;

          // Returns true when the single targeted row was updated.
          return _db_cmd.ExecuteNonQuery() > 0;
        }
      }
      catch (SqlException _ex)
      {
        if (_ex.Number != MoneyCollectionDAO.CONNECTION_EXCEPTION_TIME_OUT)
        {
          Log.Warning(" *** Sql Exception: Number: " + _ex.Number + ". " + _ex.Message + " *** Details: \r\n" + _ex.StackTrace + "\r\n");
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }// try

      return false;
    } //DB_UpdateRefillInHopperOnMoneyCollection

    //------------------------------------------------------------------------------
    // PURPOSE : Get the terminal collections of a venue
    //
    //  PARAMS :
    //     - INPUT:
    //        - Trx
    //        - venueId
    //
    //     - OUTPUT :
    //
    // RETURNS :
    //  List of terminal collections.

    public List<MexicoRouteTerminalCollect> GetTerminalCollections(SqlTransaction Trx, int venueId)
    {
      // The empty list is replaced by whatever Collections.GetTerminalCollections returns for the
      // venue on the caller's transaction.
      List<MexicoRouteTerminalCollect> _response = new List<MexicoRouteTerminalCollect>();
      Collections Collection = new Collections();

      return _response = Collection.GetTerminalCollections(Trx, venueId);
    }

    #region Private Methods

    //------------------------------------------------------------------------------
    // PURPOSE : Get the expected quantity of a denomination from the cashier terminal money
    //
    //  PARAMS :
    //     - INPUT:
    //        - Denomination
    //        - CageCurrencyType
    //        - CashierTerminalMoneyList
    //
    //     - OUTPUT :
    //
    // RETURNS :
    //  Expected quantity, 0 if the denomination is not found.

    private Int32 GetExpectedQuantityFromCashierTerminalMoney(Decimal Denomination, CageCurrencyType CageCurrencyType, List<CashierTerminalMoneyInfo> CashierTerminalMoneyList)
    {
      // A linear search that matches on denomination value. The first entry with that value
      // decides the result.
      foreach (CashierTerminalMoneyInfo _item in CashierTerminalMoneyList)
      {
        if (_item.Denomination == Denomination)
        {
          // The entry's Quantity is returned as the expected count, e.g. an entry for 100 with
          // Quantity 4 gives 4.
          return _item.Quantity;
        }
      }

      // An unlisted denomination gives 0, which DB_InsertMoneyCollectionDetails stores as
      // MCD_NUM_EXPECTED.
      return 0;
    }//GetExpectedQuantityFromCashierTerminalMoney

    //------------------------------------------------------------------------------
    // PURPOSE : Append the query that resets the money collection to the extracted status
    //
    //  PARAMS :
    //     - INPUT:
    //        - Sb
    //
    //     - OUTPUT :
    //        - Sb
    //
    // RETURNS :

    private void UpdateCancelFromMoneyCollection(ref StringBuilder Sb)
    {
      // Clears the collector user and time, sets the status from @pMcStatus, and zeroes the
      // collected bill and ticket figures. The ticket figures come from the batch variables
      // declared in CancelMoneyCollectionFromTerminal.
      Sb.AppendLine(" UPDATE   MONEY_COLLECTIONS ");
      Sb.AppendLine("    SET   MC_USER_ID = NULL ,");
      Sb.AppendLine("          MC_COLLECTION_DATETIME = NULL ,");
      Sb.AppendLine("          MC_STATUS = @pMcStatus ,");
      Sb.AppendLine("          MC_COLLECTED_BILL_AMOUNT = 0,");
      Sb.AppendLine("          MC_COLLECTED_BILL_COUNT = 0,");
      Sb.AppendLine("          MC_COLLECTED_TICKET_AMOUNT = @pCollectedTicketAmount,");
      Sb.AppendLine("          MC_COLLECTED_TICKET_COUNT = @pCollectedTicketCount,");
      Sb.AppendLine("          MC_COLLECTED_RE_TICKET_AMOUNT = @pCollectedReTicketAmount,");
      Sb.AppendLine("          MC_COLLECTED_RE_TICKET_COUNT = @pCollectedReTicketCount,");
      Sb.AppendLine("          MC_COLLECTED_PROMO_RE_TICKET_AMOUNT = @pCollectedPromoReTicketAmount,");
      Sb.AppendLine("          MC_COLLECTED_PROMO_RE_TICKET_COUNT = @pCollectedPromoReTicketCount,");
      Sb.AppendLine("          MC_COLLECTED_PROMO_NR_TICKET_AMOUNT = @pCollectedPromoNrTicketAmount,");
      Sb.AppendLine("          MC_COLLECTED_PROMO_NR_TICKET_COUNT = @pCollectedPromoNrTicketCount,");
      // A collection marked as a partial BOTH collection is set back to NULL. Any other partial
      // type survives the cancel unchanged.
      Sb.AppendLine("          MC_PARTIAL_TYPE = CASE WHEN MC_PARTIAL_TYPE = @pPartialCollectionTypeBoth THEN NULL ELSE MC_PARTIAL_TYPE END ");
      // The trailing semicolon ends this statement so the TICKETS update that may follow in the
      // batch starts cleanly.
      Sb.AppendLine("  WHERE   MC_COLLECTION_ID = @pMoneyCollectionId ;");
    }//UpdateCancelFromMoneyCollection

    //------------------------------------------------------------------------------
    // PURPOSE:
    // Revert the close of the terminal cashier session and register the movements again
    // Parameters :
    //  - TerminalId
    //  - TerminalCashierSessionId
    //  - ISOCode
    //  - Amount
    //  - MoneyCollectionId
    //  - MovementCashierSession
    //  - SqlTrx
    // Return:
    //  True: OK. False: Error.
    private Boolean RollbackCashierSessionInfo(Int32 TerminalId, Int64 TerminalCashierSessionId, String ISOCode, Decimal Amount, Int64 MoneyCollectionId, CashierSessionInfo MovementCashierSession, SqlTransaction SqlTrx)
    {
      // Currency.Zero() is read into this local.
      Decimal _zero;
      _zero = Currency.Zero();

      StringBuilder _sb = new StringBuilder();

      try
      {
        // The first batch finds the newest MB_CLOSE and CLOSE_SESSION movements of the terminal
        // session, marks them as pending undo, and reopens the session.
        _sb.AppendLine("DECLARE @pMB_CASH_MovId AS BIGINT                         ");
        _sb.AppendLine("DECLARE @pCLOSE_MovId AS BIGINT                           ");
        _sb.AppendLine("                                                          ");
        // MAX gives the latest movement id of each type. If a session has no movement of a type,
        // the variable stays NULL and the IN list below matches nothing for it.
        _sb.AppendLine("SELECT   @pMB_CASH_MovId = MAX(CM_MOVEMENT_ID)            ");
        _sb.AppendLine("  FROM   CASHIER_MOVEMENTS                                ");
        _sb.AppendLine(" WHERE   CM_SESSION_ID = @pCashierSessionId               ");
        _sb.AppendLine("   AND   CM_TYPE = @MB_CLOSE_TYPE                         ");
        _sb.AppendLine("SELECT   @pCLOSE_MovId = MAX(CM_MOVEMENT_ID)              ");
        _sb.AppendLine("  FROM   CASHIER_MOVEMENTS                                ");
        _sb.AppendLine(" WHERE   CM_SESSION_ID = @pCashierSessionId               ");
        _sb.AppendLine("   AND   CM_TYPE = @CS_CLOSE_TYPE                         ");
        _sb.AppendLine("                                                          ");
        // Marking the two movements Pending lets the final update in this method find and settle
        // them once the new movements are in place.
        _sb.AppendLine("UPDATE   CASHIER_MOVEMENTS                                ");
        _sb.AppendLine("   SET   CM_UNDO_STATUS = @pUndoStatus                    ");
        _sb.AppendLine(" WHERE   CM_SESSION_ID = @pCashierSessionId               ");
        _sb.AppendLine("   AND   CM_MOVEMENT_ID IN (@pMB_CASH_MovId,@pCLOSE_MovId)");
        // The session is set back to CLOSING with no closing date and a collected amount of 0,
        // ready to be closed again by AddMovementToCloseCashierSession.
        _sb.AppendLine(" UPDATE   CASHIER_SESSIONS ");
        _sb.AppendLine("    SET   CS_CLOSING_DATE = NULL ");
        _sb.AppendLine("        , CS_STATUS = @pPendingClosing ");
        _sb.AppendLine("        , CS_COLLECTED_AMOUNT = 0");
        _sb.AppendLine("  WHERE   CS_SESSION_ID = @pCashierSessionId ;");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          // All commands in this method use the terminal's cashier session id, while the new
          // movements are written through MovementCashierSession.
          _cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = TerminalCashierSessionId;
          _cmd.Parameters.Add("@pDepositCash", SqlDbType.Int).Value = MBMovementType.Close;
          _cmd.Parameters.Add("@pPendingClosing", SqlDbType.Int).Value = CASHIER_SESSION_STATUS.CLOSING;
          _cmd.Parameters.Add("@pUndoStatus", SqlDbType.Int).Value = UndoStatus.Pending;
          _cmd.Parameters.Add("@CS_CLOSE_TYPE", SqlDbType.Int).Value = CASHIER_MOVEMENT.CLOSE_SESSION;
          _cmd.Parameters.Add("@MB_CLOSE_TYPE", SqlDbType.Int).Value = CASHIER_MOVEMENT.MB_CLOSE;

          // Zero rows changed means the session was not found and no movement matched, so the
          // rollback stops before any new movement is inserted.
          if (_cmd.ExecuteNonQuery() == 0)
          {
            return false;
          }
        }

        // Records a new MB_CLOSE movement for Amount in ISOCode, linked to the money collection
        // through its related id.
        if (!InsertCashierMovements(CASHIER_MOVEMENT.MB_CLOSE, 0, MovementCashierSession, ISOCode, Amount, new Nullable<Int64>(MoneyCollectionId), SqlTrx))
        {
          Log.Error(String.Format("Error on MovementsToCollectAndRefillTerminal: Could not insert cashiers movements for the Terminal in its CashierSessionId {0}", MovementCashierSession.CashierSessionId));
          return false;
         }
        // Adds a zero-amount CLOSE_SESSION movement and closes the session again, which turns the
        // CLOSING status set above back into a closed session.
        if (!AddMovementToCloseCashierSession(TerminalId, 0, MovementCashierSession, ISOCode, Amount, MoneyCollectionId, SqlTrx))
        {
          Log.Message(String.Format("Error on AddMovementToCloseCashierSession: Could not complete the task to close the cashier session in the TerminalId {0}", TerminalId));
          return false;
        }

        // The movements marked as pending by the first batch are now set to SuccessfullyReverted.
        // The session is not touched again, so it stays closed.
        _sb = new StringBuilder();
        _sb.AppendLine("UPDATE   CASHIER_MOVEMENTS                                ");
        _sb.AppendLine("   SET   CM_UNDO_STATUS = @pUndoStatus                    ");
        _sb.AppendLine(" WHERE   CM_SESSION_ID = @pCashierSessionId               ");
        _sb.AppendLine("   AND   CM_UNDO_STATUS = @pPendingUndoStatus             ");
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = TerminalCashierSessionId;
          _cmd.Parameters.Add("@pDepositCash", SqlDbType.Int).Value = MBMovementType.Close;
          _cmd.Parameters.Add("@pPendingClosing", SqlDbType.Int).Value = CASHIER_SESSION_STATUS.CLOSING;
          _cmd.Parameters.Add("@pUndoStatus", SqlDbType.Int).Value = UndoStatus.SuccessfullyReverted;
          _cmd.Parameters.Add("@pPendingUndoStatus", SqlDbType.Int).Value = UndoStatus.Pending;
          _cmd.Parameters.Add("@CS_CLOSE_TYPE", SqlDbType.Int).Value = CASHIER_MOVEMENT.CLOSE_SESSION;
          _cmd.Parameters.Add("@MB_CLOSE_TYPE", SqlDbType.Int).Value = CASHIER_MOVEMENT.MB_CLOSE;

          // A session that had no close movements to mark leaves nothing to update here.
          _cmd.ExecuteNonQuery();
        }

        // True means the session was reopened, the new movements were saved, and it was closed
        // again, all in the caller's transaction.
        return true;
      }
      catch (SqlException _sql_ex)
      {
        if (_sql_ex.Number != MoneyCollectionDAO.CONNECTION_EXCEPTION_TIME_OUT)
        {
          Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number + ". " + _sql_ex.Message + " *** Details: \r\n" + _sql_ex.StackTrace + "\r\n");
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      // Exceptions are logged and end here with false.
      return false;
    }//RollbackCashierSessionInfo

    //------------------------------------------------------------------------------
    // PURPOSE:
    // Insert a cashier movement in the given cashier session
    // Parameters :
    //  - MovementType
    //  - OperationId
    //  - MovementCashierSession
    //  - ISOCode
    //  - Amount
    //  - RelatedId
    //  - SqlTrx
    // Return:
    //  True: OK. False: Error.

    private Boolean InsertCashierMovements(CASHIER_MOVEMENT MovementType, long OperationId, CashierSessionInfo MovementCashierSession, String ISOCode, Decimal Amount, Nullable<Int64> RelatedId, SqlTransaction SqlTrx)
    {
      // Builds one movement in a CashierMovementsTable bound to the given session and saves it on
      // the caller's transaction.
      CashierMovementsTable _movements_table;
      string _national_currency;
      decimal _non_national_currency_amount;


      // -1 remains the foreign-amount value unless a currency exchange is applied below.
      _non_national_currency_amount = -1m;
      _movements_table = new CashierMovementsTable(MovementCashierSession);
      // The national currency code is read here to decide between the plain and the per-currency
      // forms of the movement.
      _national_currency = CurrencyExchange.GetNationalCurrency();


      // Amount is converted with the stored exchange for ISOCode only when the code is neither
      // national nor "X01". The result's GrossAmount becomes the foreign amount.
      if ((ISOCode != _national_currency) && (ISOCode != "X01"))
      {
        WELVOLIA.CommonA.CurrencyExchange _exchange;
        CurrencyExchangeResult _exchange_result;


        WELVOLIA.CommonA.CurrencyExchange.ReadCurrencyExchange(CurrencyExchangeType.CURRENCY, ISOCode, out _exchange, SqlTrx);
        _exchange.ApplyExchange(Amount, out _exchange_result);
        _non_national_currency_amount = _exchange_result.GrossAmount;
      }

      // Only the national currency uses the short Add overload. Any other code, "X01" included,
      // uses the currency overload, passing _non_national_currency_amount, which is still -1 for
      // "X01".
      if (ISOCode == _national_currency)
      {
        // Native currency
        _movements_table.Add(OperationId, MovementType, Amount, 0, "");
      }
      else
      {
        // Add by currency
        _movements_table.Add(OperationId, MovementType, Amount, 0, "", "", ISOCode, 0,
                                                0, 0, _non_national_currency_amount,
                                                CurrencyExchangeType.CURRENCY,
                                                null, null, false);
      }

      // A related id is attached to the last movement only when it is present and positive.
      // AddMovementToCloseCashierSession passes 0, so its close movement gets none.
      if (RelatedId.HasValue)
      {
        if (RelatedId > 0)
        {
          _movements_table.AddRelatedIdInLastMov(RelatedId.Value);
        }
      }

      // Nothing reaches the database until Save, which writes the built movement on the caller's
      // transaction and reports success.
      return _movements_table.Save(SqlTrx);

    }//InsertCashierMovements

    //------------------------------------------------------------------------------
    // PURPOSE:
    // Insert the close movement and close the terminal cashier session
    // Parameters :
    //  - TerminalId
    //  - OperationId
    //  - CashierSessionTerminal
    //  - ISOCode
    //  - Amount
    //  - MoneyCollectionId
    //  - SqlTrx
    // Return:
    //  True: OK. False: Error.

    private Boolean AddMovementToCloseCashierSession(Int32 TerminalId, long OperationId, CashierSessionInfo CashierSessionTerminal, String ISOCode, Decimal Amount, long MoneyCollectionId, SqlTransaction SqlTrx)
    {

      // The close movement is written with a zero amount in the session's currency code and with
      // related id 0, which InsertCashierMovements ignores.
      if (!InsertCashierMovements(CASHIER_MOVEMENT.CLOSE_SESSION, OperationId, CashierSessionTerminal, ISOCode, Currency.Zero(), new Nullable<Int64>(0), SqlTrx))
      {
        return false;
      }

      // The session is closed by Cashier.CashierSessionCloseById on the same transaction, using
      // the session's terminal name and the given terminal id.
      if (!Cashier.CashierSessionCloseById(CashierSessionTerminal.CashierSessionId, TerminalId, CashierSessionTerminal.TerminalName, SqlTrx, true))
      {
        return false;
      }

      // True only after both the close movement and the session close have succeeded.
      return true;
    }//AddMovementToCloseCashierSession

    #endregion
  }
}
