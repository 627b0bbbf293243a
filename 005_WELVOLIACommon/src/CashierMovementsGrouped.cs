/*
 * Wraps historical maintenance of cashier data. Three steps each run a stored procedure in their
 * own committed transaction and report remaining work through an output parameter. A fourth pass
 * rebuilds closing short and over movements for closed sessions. That pass reads up to 1000
 * unflagged closed sessions and works out collected minus balance per currency through
 * CalculateShortOver, national currency first and then the rows of CASHIER_SESSIONS_BY_CURRENCY.
 * It saves a movement for each non-zero difference and marks the session processed. Errors are
 * logged and reported as false rather than thrown, except in
 * FillCashierSessionCurrenciesDataFromSession, which rethrows.
 */
using System; 
using System.Data; 
using System.Data.SqlClient; 
using System.Collections.Generic; 
using System.Text; 
using Bralavia.CommonExtended;
using Bralavia.Database;
using Bralavia.Enums;
using Bralavia.Logger;
 
namespace WELVOLIA.Common 
{ 
  public static class CashierMovementsGrouped 
  { 
    /// <summary>
    /// Runs the grouping procedure inside the caller's transaction and neither commits nor rolls it
    /// back. CommandTimeout 0 means no time limit. Any exception is logged and gives false.
    /// </summary>
    public static bool BySessionID(Int64 sessionID, SqlTransaction trx) 
    { 
      Boolean _status; 
      _status = false; 
      try 
      { 
        using (SqlCommand _command = new SqlCommand("CashierMovementsGroupedPerSessionId", trx.Connection, trx)) 
        { 
          _command.CommandTimeout = 0; 
          _command.CommandType = CommandType.StoredProcedure; 
          _command.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = sessionID; 
          _command.ExecuteNonQuery(); 
          _status = true; 
        } 
      } 
      catch (Exception _ex) 
      { 
        _status = false; 
        Log.Exception(_ex); 
      } 
      return _status; 
    } // BySessionID 
 
    public static bool CashierMovementsOldHistoryById(out Int32 ProcessedElements) 
    { 
      ProcessedElements = 0; 
      Int32 _processed; 
      try 
      { 
        using (DB_TRX _trx = new DB_TRX()) 
        { 
          using (SqlCommand _cmd = new SqlCommand("CashierMovementsOldHistoryById")) 
          { 
            _cmd.CommandType = CommandType.StoredProcedure; 

            SqlParameter _retVal = new SqlParameter("@ElementsToProcess", SqlDbType.Int); 
            _retVal.Direction = ParameterDirection.Output; 
            _cmd.Parameters.Add(_retVal); 

            _cmd.CommandTimeout = 900; 
            _trx.ExecuteNonQuery(_cmd); 
            // The cast needs the procedure to set the output. A DBNull value throws
            // InvalidCastException, which is logged and gives false before the commit is reached.
            _processed = (Int32)_cmd.Parameters["@ElementsToProcess"].Value; 
            ProcessedElements = _processed; 
          } 
          _trx.Commit(); 
          return true; 
        } 
      } 
      catch (SqlException _ex) 
      { 
        Log.Exception(_ex); 
      } 
      catch (Exception _ex) 
      { 
        Log.Exception(_ex); 
      } 

      return false; 
    } // CashierMovementsOldHistoryById 

    /// <summary>
    /// Same pattern as the by-id step, but the output is the number of hours still to process; zero
    /// ends this step in the calling thread.
    /// </summary>
    public static bool CashierMovementsOldHistoryByHour(out Int32 HoursToProcess) 
    { 
      HoursToProcess = 0; 
      try 
      { 
        using (DB_TRX _db_trx = new DB_TRX()) 
        { 
          using (SqlCommand _cmd = new SqlCommand("CashierMovementsOldHistoryByHour")) 
          { 
            _cmd.CommandType = CommandType.StoredProcedure; 

            SqlParameter _retVal = new SqlParameter("@HoursToProcess", SqlDbType.Int); 
            _retVal.Direction = ParameterDirection.Output; 
            _cmd.Parameters.Add(_retVal); 

            _cmd.CommandTimeout = 900; 
            _db_trx.ExecuteNonQuery(_cmd); 
            HoursToProcess = (Int32)_cmd.Parameters["@HoursToProcess"].Value; 

          } // using SqlCommand 
          _db_trx.Commit(); 

          return true; 
        } // using DB_TRX 
      } 
      catch (SqlException _ex) 
      { 
        Log.Exception(_ex); 
      } 
      catch (Exception _ex) 
      { 
        Log.Exception(_ex); 
      } 

      return false; 
    } // CashierMovementsOldHistoryByHour 

    public static bool LiabilitiesOldHistoryByHour(out Int32 HoursToProcess) 
    { 
      HoursToProcess = 0; 
      try 
      { 
        using (DB_TRX _db_trx = new DB_TRX()) 
        { 
          using (SqlCommand _cmd = new SqlCommand("LiabilitiesOldHistoryByHour")) 
          { 
            _cmd.CommandType = CommandType.StoredProcedure; 

            SqlParameter _retVal = new SqlParameter("@HoursToProcess", SqlDbType.Int); 
            _retVal.Direction = ParameterDirection.Output; 
            _cmd.Parameters.Add(_retVal); 

            _cmd.CommandTimeout = 900; 
            _db_trx.ExecuteNonQuery(_cmd); 
            HoursToProcess = (Int32)_cmd.Parameters["@HoursToProcess"].Value; 
          } // using SqlCommand 
          _db_trx.Commit(); 
          return true; 
        } // using DB_TRX 
      } 
      catch (SqlException _ex) 
      { 
        Log.Exception(_ex); 
      } 
      catch (Exception _ex) 
      { 
        Log.Exception(_ex); 
      } 

      return false; 
    } // LiabilitiesOldHistoryByHour 

    public static Boolean CashierShortOverMovementsOldHistory(out Boolean HasSesionsToProcess) 
    { 
      // Starts true and is only reassigned after the batch loop, so a false return leaves it true.
      HasSesionsToProcess = true; 
      StringBuilder _sb; 
      DataTable _data_table; 
      Int32 _sessions_by_cicle; 

      // Batch size for the TOP clause. It is also compared with the row count at the end to decide
      // whether another batch is needed.
      _sessions_by_cicle = 1000; // By default this magic number. 
      _sb = new StringBuilder(); 
      _sb.AppendLine(" SELECT   TOP (@pSessionsByCicle) "); 
      _sb.AppendLine("          CS_SESSION_ID           "); 
      _sb.AppendLine("        , CS_CASHIER_ID           "); 
      _sb.AppendLine("        , CS_USER_ID              "); 
      _sb.AppendLine("        , CT_NAME                 "); 
      _sb.AppendLine("        , GU_USERNAME             "); 
      _sb.AppendLine("        , CS_CLOSING_DATE         "); 
      _sb.AppendLine("        , CS_BALANCE              "); 
      _sb.AppendLine("        , CS_COLLECTED_AMOUNT     "); 
      // NEED_CALCULATE_DIFF is 1 only for users of type @pUserType whose cashier terminal has no
      // gaming table. Because of the LEFT JOIN, a session without a terminal row also has a null
      // CT_GAMING_TABLE_ID and qualifies.
      _sb.AppendLine("        , CAST(CASE WHEN GU_USER_TYPE = @pUserType  "); 
      _sb.AppendLine("                AND CT_GAMING_TABLE_ID IS NULL      "); 
      _sb.AppendLine("          THEN 1                                    "); 
      _sb.AppendLine("          ELSE 0 END AS BIT) AS NEED_CALCULATE_DIFF "); 
      _sb.AppendLine("   FROM   CASHIER_SESSIONS WITH(INDEX(IX_CS_SHORT_OVER_HISTORY))  "); 
      _sb.AppendLine("   LEFT   JOIN CASHIER_TERMINALS ON CS_CASHIER_ID = CT_CASHIER_ID "); 
      _sb.AppendLine("   LEFT   JOIN GUI_USERS ON CS_USER_ID = GU_USER_ID               "); 
      _sb.AppendLine("  WHERE   CS_SHORT_OVER_HISTORY = 0  "); // DB_CASHIER_SESSION_DATA_SHORT_OVER_PROCESSED.FALSE
      _sb.AppendLine("    AND   CS_STATUS = @pStatusClosed "); // DB_CASHIER_SESSION_STATUS.CLOSED                   
      _sb.AppendLine("  ORDER   BY CS_SHORT_OVER_HISTORY ASC "); // In this way the ones that need process are in the first places.if this value is 2 that meaning reprocess. 
      // Within the batch, the most recently closed sessions come first.
      _sb.AppendLine("        , CS_CLOSING_DATE DESC         ");
      try
      {
        Int64 _session_id;
        Cashier.TYPE_CASHIER_SESSION_STATS _cashier_session_data;
        CashierMovementsTable _movements;
        Int32 _tito_mode;
        Decimal _balance;
        Decimal _collected;
        Decimal _diff_collected;
        Boolean _need_calculate_diff;

        // This transaction only reads the batch and is disposed before the loop, so each session
        // below runs in a DB_TRX of its own.
        using (DB_TRX _trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _trx.SqlTransaction.Connection, _trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pSessionsByCicle", SqlDbType.Int).Value = _sessions_by_cicle;
            _sql_cmd.Parameters.Add("@pStatusClosed", SqlDbType.Int).Value = CASHIER_SESSION_STATUS.CLOSED;
            _sql_cmd.Parameters.Add("@pUserType", SqlDbType.SmallInt).Value = GU_USER_TYPE.USER;
            using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_cmd))
            {
              _data_table = new DataTable("CASHIER_SESSIONS");
              _sql_da.Fill(_data_table);
            }
          }
        }

        // Each session is handled independently. An exception for one session is logged in the
        // catch below and the loop moves on to the next.
        foreach (DataRow _dr_session in _data_table.Rows)
        {
          _session_id = (Int64)_dr_session["CS_SESSION_ID"];
          // The query CASTs the flag to BIT so ADO.NET returns a Boolean; a plain CASE result
          // would come back as an integer and this unboxing cast would throw.
          _need_calculate_diff = (bool)_dr_session["NEED_CALCULATE_DIFF"];
          _cashier_session_data = new Cashier.TYPE_CASHIER_SESSION_STATS();
          // Fresh per-session dictionaries ordered by CurrencyIsoType.SortComparer, which decides
          // when two currency keys are the same entry.
          _cashier_session_data.currencies_balance = new SortedDictionary<CurrencyIsoType, Decimal>(new CurrencyIsoType.SortComparer());
          _cashier_session_data.collected = new SortedDictionary<CurrencyIsoType, Decimal>(new CurrencyIsoType.SortComparer());
          _cashier_session_data.collected_diff = new SortedDictionary<CurrencyIsoType, Decimal>(new CurrencyIsoType.SortComparer());
          try
          {
            // Constructor without transaction to process the cashier session by session. 
            DB_TRX _trx = new DB_TRX();
            Boolean _status_changed = false;
            try
            {
              // Adding --> CASH_CLOSING_SHORT & CASH_CLOSING_OVER 
              if (_need_calculate_diff)
              {
                CurrencyIsoType _currency_iso_type = new CurrencyIsoType();
                _currency_iso_type.Type = CurrencyExchangeType.CURRENCY;
                // Key for the national currency, paired below with the session's own final balance
                // and collected amount.
                _currency_iso_type.IsoCode = CurrencyExchange.GetNationalCurrency();

                // Get initial and final values. 
                Cashier.ReadCashierSessionData(_trx.SqlTransaction, _session_id, ref _cashier_session_data);
                // final_balance comes from ReadCashierSessionData and is the balance side for the
                // national currency.
                _balance = (Decimal)_cashier_session_data.final_balance;
                // A null collected amount counts as 0, so a session with balance 300 and no
                // collected amount gives a difference of -300.
                _collected = _dr_session.IsNull("CS_COLLECTED_AMOUNT") ? 0 : (Decimal)(_dr_session["CS_COLLECTED_AMOUNT"]);
                CalculateShortOver(_currency_iso_type, _balance, _collected, ref _cashier_session_data);
                // Reads the per-currency rows in a separate DB_TRX. A row whose key compares equal
                // to the national key replaces the values set just above, since CalculateShortOver
                // overwrites existing keys.
                FillCashierSessionCurrenciesDataFromSession(_session_id, ref _cashier_session_data);

                // Storing the data. 
                _movements = new CashierMovementsTable(new CashierSessionInfo()
                                                      {
                                                        CashierSessionId = _session_id
                                                      , TerminalId = (Int32)_dr_session["CS_CASHIER_ID"]
                                                      , TerminalName = (String)_dr_session["CT_NAME"]
                                                      , UserId = (Int32)_dr_session["CS_USER_ID"]
                                                      , UserName = (String)_dr_session["GU_USERNAME"]
                                                      , AuthorizedByUserId = (Int32)_dr_session["CS_USER_ID"]
                                                      , AuthorizedByUserName = (String)_dr_session["GU_USERNAME"]
                                                      , IsMobileBank = false
                                                      });

                // One pass per currency in the balance map. CalculateShortOver writes
                // collected_diff together with currencies_balance on every call, so the 0 fallback
                // only guards the lookup.
                foreach (KeyValuePair<CurrencyIsoType, Decimal> _currency in _cashier_session_data.currencies_balance)
                {
                  _diff_collected = _cashier_session_data.collected_diff.ContainsKey(_currency.Key) ? _cashier_session_data.collected_diff[_currency.Key] : 0;
                  // Currency types map to fixed values passed to Add: CHECK -2, CARD -1, CARD2GO
                  // -6, and every other type 0.
                  _tito_mode = 0;
                  switch (_currency.Key.Type)
                  {
                    case CurrencyExchangeType.CHECK:
                      _tito_mode = -2;
                      break;
                    case CurrencyExchangeType.CARD:
                      _tito_mode = -1;
                      break;
                    case CurrencyExchangeType.CARD2GO:
                      _tito_mode = -6;
                      break;
                    default:
                      break;
                  }

                  // A zero difference adds no movement, so a balanced session saves nothing and is
                  // only flagged.
                  if (_diff_collected != 0)
                  {
                    // Collected below balance is a short. Balance 500 with collected 480 gives
                    // -20, saved as a CASH_CLOSING_SHORT of 20; collected 520 gives +20, saved as
                    // a CASH_CLOSING_OVER of 20.
                    if (_diff_collected < 0)
                    {
                      _movements.Add(0, CASHIER_MOVEMENT.CASH_CLOSING_SHORT, Math.Abs(_diff_collected), 0,
                                     "", "", _currency.Key.IsoCode, _tito_mode, 0, 0, -1,
                                     _currency.Key.Type,
                                     FeatureChips.ConvertToCageCurrencyType(_currency.Key.Type), null, false);
                    }
                    else if (_diff_collected > 0)
                    {
                      _movements.Add(0, CASHIER_MOVEMENT.CASH_CLOSING_OVER, _diff_collected, 0,
                                     "", "", _currency.Key.IsoCode, _tito_mode, 0, 0, -1,
                                     _currency.Key.Type,
                                     FeatureChips.ConvertToCageCurrencyType(_currency.Key.Type), null, false);
                    }

                    // Get closing date for all movements.
                    _movements.SetDateInLastMov((DateTime)_dr_session["CS_CLOSING_DATE"]);

                    _movements.SetInitialAndFinalBalanceAmountInLastMov((Decimal)_dr_session["CS_BALANCE"], (Decimal)_dr_session["CS_BALANCE"]); // Just do it in one currency. right now is only for national.
                  }
                }

                // Movements are saved only when at least one was added. The session is first
                // switched from CLOSED to OPEN in this transaction, and the flag update below
                // switches it back.
                if (_movements.RowsCount() != 0)
                {
                  // Changing temporally the cashier session status. 
                  _sb = new StringBuilder();
                  _sb.AppendLine(" UPDATE   CASHIER_SESSIONS                      ");
                  _sb.AppendLine("    SET   CS_STATUS           = @pStatusOpen    ");
                  _sb.AppendLine("  WHERE   CS_SESSION_ID       = @pSessionId     ");
                  // Matching on CLOSED means zero rows are updated when the session is no longer
                  // closed, which the check below treats as reopened.
                  _sb.AppendLine("    AND   CS_STATUS           = @pStatusClosed  ");
                  using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _trx.SqlTransaction.Connection, _trx.SqlTransaction))
                  {
                    _sql_cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = _session_id;
                    _sql_cmd.Parameters.Add("@pStatusClosed", SqlDbType.Int).Value = CASHIER_SESSION_STATUS.CLOSED;
                    _sql_cmd.Parameters.Add("@pStatusOpen", SqlDbType.Int).Value = CASHIER_SESSION_STATUS.OPEN;
                    try
                    {
                      // In case a session is open again, we don't have to save anything. 
                      if (_sql_cmd.ExecuteNonQuery() == 0)
                      {
                        // Skips saving, the commit and the flag update for this session; the
                        // finally block still disposes the transaction.
                        continue;
                      }
                    }
                    catch (Exception _ex)
                    {
                      Log.Exception(_ex);
                      continue;
                    }
                  }

                  // Records that the session is now OPEN, so the closing update below must match
                  // on OPEN.
                  _status_changed = true;

                  // Saving movements. 
                  if (!_movements.Save(_trx.SqlTransaction))
                  {
                    // A failed save also skips the commit and the flag update for this session.
                    continue;
                  }
                }
              }

              // Updating CASHIER_SESSIONS if there are more than one call.
              _sb = new StringBuilder();
              // Sets the session back to CLOSED and marks it processed with flag 1. It matches on
              // OPEN when this pass reopened the session and on CLOSED otherwise. Sessions with
              // nothing to save reach here directly and are only flagged.
              _sb.AppendLine(" UPDATE   CASHIER_SESSIONS                      ");
              _sb.AppendLine("    SET   CS_STATUS           = @pStatusClosed  ");
              _sb.AppendLine("        , CS_SHORT_OVER_HISTORY = 1             "); // DB_CASHIER_SESSION_DATA_SHORT_OVER_PROCESSED.TRUE
              _sb.AppendLine("  WHERE   CS_SESSION_ID       = @pSessionId     ");
              _sb.AppendLine("    AND   CS_STATUS           = @pStatusCurrent ");
              using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _trx.SqlTransaction.Connection, _trx.SqlTransaction))
              {
                _sql_cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = _session_id;
                _sql_cmd.Parameters.Add("@pStatusClosed", SqlDbType.Int).Value = CASHIER_SESSION_STATUS.CLOSED;
                _sql_cmd.Parameters.Add("@pStatusOpen", SqlDbType.Int).Value = CASHIER_SESSION_STATUS.OPEN;
                _sql_cmd.Parameters.Add("@pStatusCurrent", SqlDbType.Int).Value = _status_changed ? CASHIER_SESSION_STATUS.OPEN : CASHIER_SESSION_STATUS.CLOSED;
                _sql_cmd.ExecuteNonQuery();
              }

              // The only commit per session, so the status change, the movements and the flag are
              // written together.
              _trx.Commit();
            }
            finally
            {
              if (_trx != null)
              {
                _trx.Dispose();
              }
            }
          }
          catch (Exception _ex)
          {
            Log.Exception(_ex);
          }
        }

        // We still need to process other cicle. 
        HasSesionsToProcess = _data_table.Rows.Count == _sessions_by_cicle; // Number of rows by cicle. 

        return true;
      }
      catch (SqlException _ex)
      {
        Log.Exception(_ex);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // CashierShortOverMovementsOldHistory 

    /// <summary> 
    /// Fill the currencies balance variable from CASHIER_SESSION_BY_CURRENCY table 
    /// </summary> 
    /// <param name="_session_id"></param> 
    /// <param name="CashierSessionData"></param> 
    public static void FillCashierSessionCurrenciesDataFromSession(Int64 _session_id, ref Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionData)
    {
      StringBuilder _sb;
      DataTable _dt_assigned_users;

      // Loads every currency row of the session, ordered by ISO code and type, in its own DB_TRX,
      // independent of any transaction the caller holds. Each row is then passed through
      // CalculateShortOver.
      _dt_assigned_users = new DataTable("CASHIER_SESSIONS_BY_CURRENCY");

      _sb = new StringBuilder();
      _sb.AppendLine("SELECT   CSC_ISO_CODE  ");
      _sb.AppendLine("       , CSC_TYPE      ");
      _sb.AppendLine("       , CSC_BALANCE   ");
      _sb.AppendLine("       , CSC_COLLECTED ");
      _sb.AppendLine("  FROM   CASHIER_SESSIONS_BY_CURRENCY  ");
      _sb.AppendLine(" WHERE   CSC_SESSION_ID =  @pSessionId ");
      _sb.AppendLine(" ORDER   BY CSC_ISO_CODE ");
      _sb.AppendLine("       , CSC_TYPE        ");
      Decimal _balance;
      Decimal _collected;

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_comm = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_comm.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = _session_id;
            using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_comm))
            {
              _sql_da.Fill(_dt_assigned_users);
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        // Failures are logged and rethrown, so in the short-over pass the per-session catch
        // abandons that session.
        throw;
      }

      foreach (DataRow _row in _dt_assigned_users.Rows)
      {
        CurrencyIsoType _currency_iso_type = new CurrencyIsoType();
        _currency_iso_type.IsoCode = (String)_row["CSC_ISO_CODE"];
        _currency_iso_type.Type = (CurrencyExchangeType)_row["CSC_TYPE"];
        // A null balance or collected amount counts as 0; for example, balance 200 with null
        // collected gives a difference of -200.
        _balance = _row.IsNull("CSC_BALANCE") ? 0 : (Decimal)_row["CSC_BALANCE"];
        _collected = _row.IsNull("CSC_COLLECTED") ? 0 : (Decimal)_row["CSC_COLLECTED"];

        CalculateShortOver(_currency_iso_type, _balance, _collected, ref CashierSessionData);
      }
    } // FillCashierSessionCurrenciesDataFromSession 

    /// <summary> 
    /// Funcion que calcula los faltantes y sobrantes de caja 
    /// </summary> 
    /// <param name="Cit"></param> 
    /// <param name="Balance"></param> 
    /// <param name="Collected"></param> 
    private static void CalculateShortOver(CurrencyIsoType Cit, Decimal Balance, Decimal Collected, ref Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionData)
    {
      // Added diference. 
      if (CashierSessionData.currencies_balance.ContainsKey(Cit))
      {
        CashierSessionData.currencies_balance[Cit] = Balance;
      }
      else
      {
        CashierSessionData.currencies_balance.Add(Cit, Balance);
      }

      if (CashierSessionData.collected.ContainsKey(Cit))
      {
        CashierSessionData.collected[Cit] = Collected;
      }
      else
      {
        CashierSessionData.collected.Add(Cit, Collected);
      }

      if (CashierSessionData.collected_diff.ContainsKey(Cit))
      {
        // The difference is Collected - Balance, so a negative value is a short and a positive one
        // an over. Balance 100 with collected 110 stores +10, replacing any earlier entry for the
        // same key.
        CashierSessionData.collected_diff[Cit] = Collected - Balance;
      }
      else
      {
        CashierSessionData.collected_diff.Add(Cit, Collected - Balance);
      }
    } // CalculateShortOver 
  } 
} // WELVOLIA.Common
