//------------------------------------------------------------------------------
// 
//   MODULE NAME: Cage.cs
// 
//   DESCRIPTION: Cage class. Utility functions for Cage.
//
//------------------------------------------------------------------------------

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.CommonA;
using Bralavia.Logger;
using Bralavia.Database;
using Bralavia.Constants.Legacy;
using Bralavia.Constants.Legacy.Cages;
using Bralavia.Enums;

namespace WELVOLIA.Common
{
  public partial class Cage
  {

    #region Constants

    /// <summary>
    /// Selectors for the MovType argument of CheckPendingMovements. ALL adds no status or type
    /// filter. PENDING_CAGE_MOVEMENTS picks movements in Sent status that are requests or
    /// from-cashier and from-gaming-table types. PENDING_CUSTOMER_MOVEMENTS picks status 200 or
    /// RequestOperation movements still in status 0. PENDING_IN_PROGRESS_MOVEMENTS picks status 0
    /// movements of the from-cashier and from-gaming-table types. The switch has no default branch,
    /// so any other value also leaves the query unfiltered.
    /// </summary>
    private const Int16 ALL = 0;
    private const Int16 PENDING_CAGE_MOVEMENTS = 1;
    private const Int16 PENDING_CUSTOMER_MOVEMENTS = 2;
    private const Int16 PENDING_IN_PROGRESS_MOVEMENTS = 3;

    #endregion

    #region Public Methods

    //------------------------------------------------------------------------------
    // PURPOSE: Insert cage currencies (and its denominations) into cashier movements records.
    //
    //  PARAMS:
    //      - INPUT:
    //          - CageAmounts: Dictionary with the denominations and amounts
    //          - CashierMovement: Type of the current movement
    //          - MovementId: Id of the cage movement
    //          - CashierSessionInfo: Information about the session
    //          - OperationId: Id of the operation
    //          - Trx: SqlTransaction to do all database operations.
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //        TRUE ok,FALSE error
    //
    //   NOTES: 
    //

    public static Boolean InsertCageCurrenciesIntoCashierMovements(CageDenominationsItems.CageDenominationsDictionary CageAmounts,
                                                                   CASHIER_MOVEMENT CashierMovement,
                                                                   Int64 MovementId,
                                                                   CashierSessionInfo CashierSessionInfo,
                                                                   Int64 OperationId,
                                                                   SqlTransaction Trx)
    {
      CashierMovementsTable _cashier_movements;
      Decimal _new_amount;
      Decimal _denomination;
      CageCurrencyType _current_cage_currency_type;
      Decimal Unit = 0;
      String _ISO_code_in_table_Cage_movement_details;
      Decimal _limit_check;

      // The national ISO code is read once from the RegionalOptions general parameter. A row whose
      // three-letter code differs from it takes the exchange path further down, but only when the
      // movement is FILLER_OUT.
      String _ISO_code_in_GP = GeneralParam.GetString("RegionalOptions", "CurrencyISOCode");

      Unit = 0;
      // _limit_check is passed to every row added below. It stays -1 unless a FILLER_OUT row in a
      // foreign currency replaces it with the exchanged gross amount. Each non-chip row sets it
      // back to -1 before that check.
      _limit_check = -1;

      _current_cage_currency_type = CageCurrencyType.Bill;

      try
      {
        // Movements are added to one CashierMovementsTable bound to the cashier session and handed
        // to Save in Trx at the end, after every currency key and row has been walked.
        _cashier_movements = new CashierMovementsTable(CashierSessionInfo);

        foreach (KeyValuePair<CageDenominationsItems.CageDenominationKey, CageDenominationsItems.CageDenominationsItem> _cage_currency in CageAmounts)
        {
          // Unit decides whether a row becomes a movement: only rows whose parsed Unit is not zero
          // reach the Add call. It is reset at the start of each currency key.
          Unit = 0;

          // Each row of a key's ItemAmounts table is one denomination line. Its DENOMINATION, UN
          // and TOTAL columns are read as text and parsed with Decimal.TryParse, so an empty or
          // unparsable value becomes 0 and does not throw.
          foreach (DataRow dr_item in _cage_currency.Value.ItemAmounts.Rows)
          {
            Int64? _chip_id = null;

            // Chip keys must carry a CHIP_ID on every row. It is unboxed straight to Int64 and
            // sent with the movement, so a DBNull there throws, and the catch logs it and returns
            // false.
            if (_cage_currency.Key.Type.IsCageCurrencyTypeChips())
            {
              _current_cage_currency_type = _cage_currency.Key.Type;
              _chip_id = (Int64)dr_item["CHIP_ID"];

              // Non-generic chips are recorded as redeemable or non-redeemable according to the
              // key type, and they count UN only when the row has a positive denomination.
              // ChipGeneric rows take UN with no denomination check.
              if (_cage_currency.Key.Type != CageCurrencyType.ChipGeneric)
              {
                if (_cage_currency.Key.Type == CageCurrencyType.ChipRedimible)
                {
                  _current_cage_currency_type = CageCurrencyType.ChipRedimible;
                }
                else
                {
                  _current_cage_currency_type = CageCurrencyType.ChipNoRedimible;
                }

                Decimal.TryParse(dr_item["DENOMINATION"].ToString(), out _denomination);

                if (_denomination > 0)
                {
                  Decimal.TryParse(dr_item["UN"].ToString().Trim(), out Unit);
                }
              }
              else
              {
                _current_cage_currency_type = CageCurrencyType.ChipGeneric;
                Decimal.TryParse(dr_item["UN"].ToString().Trim(), out Unit);
              }
            }
            else
            {
              // For non-chip rows the type is Bill unless the row's CURRENCY_TYPE text equals the
              // localized coin label. The match therefore depends on the same resource string
              // having been used when the row was filled.
              _limit_check = -1;

              Decimal.TryParse(dr_item["DENOMINATION"].ToString(), out _denomination);

              _current_cage_currency_type = CageCurrencyType.Bill;

              if (dr_item["CURRENCY_TYPE"].ToString() == Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_CURRENCY_TYPE_COIN"))
              {
                _current_cage_currency_type = CageCurrencyType.Coin;
              }

              // A positive denomination counts UN. The -200 marker row copies its UN into TOTAL
              // and passes that count to CheckExpectedTickets, which may register an alarm in Trx.
              // Any other non-positive denomination takes its unit value from TOTAL instead.
              if (_denomination > 0)
              {
                Decimal.TryParse(dr_item["UN"].ToString().Trim(), out Unit);
              }
              else if (_denomination == -200)
              {
                Decimal.TryParse(dr_item["UN"].ToString().Trim(), out Unit);
                dr_item["TOTAL"] = Unit;
                CheckExpectedTickets((Int32)Unit, CashierSessionInfo, Trx);
              }
              else
              {
                // TOTAL may be in accounting style. "(25.00)" becomes "-25.00" and parses as a
                // negative value, so a negative total still yields a non-zero Unit and is
                // recorded.
                Decimal.TryParse(dr_item["TOTAL"].ToString().Trim().Replace("(", "-").Replace(")", ""), out Unit);
              }
            }
            if (Unit != 0)
            {
              // The movement amount always comes from TOTAL with the same parenthesis handling.
              // The denomination is parsed again here because the ChipGeneric branch never parsed
              // it for this row.
              Decimal.TryParse(dr_item["TOTAL"].ToString().Trim().Replace("(", "-").Replace(")", ""), out _new_amount);
              Decimal.TryParse(dr_item["DENOMINATION"].ToString(), out _denomination);

              // Only the first three characters of the key's ISO code are used: "ABCD" gives
              // "ABC". The length check keeps a shorter code such as "AB" whole, so Substring
              // never goes out of range.
              _ISO_code_in_table_Cage_movement_details = _cage_currency.Key.ISOCode.Substring(0,
                                                          _cage_currency.Key.ISOCode.Length < 3 ? _cage_currency.Key.ISOCode.Length : 3);

              // For a foreign currency on a FILLER_OUT, the currency's exchange is read in Trx and
              // applied to the row amount. The resulting gross amount becomes the limit value sent
              // with this row.
              if (_ISO_code_in_table_Cage_movement_details != _ISO_code_in_GP && CashierMovement == CASHIER_MOVEMENT.FILLER_OUT)
              {
                WELVOLIA.CommonA.CurrencyExchange _currency_exchange;

                WELVOLIA.CommonA.CurrencyExchange.ReadCurrencyExchange(CurrencyExchangeType.CURRENCY,
                                                      _ISO_code_in_table_Cage_movement_details, out _currency_exchange, Trx);

                CurrencyExchangeResult _res;

                _currency_exchange.ApplyExchange(_new_amount, out _res);

                _limit_check = _res.GrossAmount;
              }

              CurrencyExchangeType _exchangeType;

              // The exchange type follows the denomination. The special CageDenominations values
              // for TITO validation, check, bank card and card replacement map to their own types.
              // Anything else is CURRENCY, or CASINOCHIP when the ISO code is "X01". The cast to
              // Int32 truncates, so a denomination of 5.50 is matched as 5.
              switch ((Int32)_denomination)
              {
                case (Int32)WELVOLIA.Common.CageDenominations.TITO_VALIDATION_NUMBER:
                  _exchangeType = CurrencyExchangeType.TICKETS;
                  break;
                case (Int32)WELVOLIA.Common.CageDenominations.CHECK:
                  _exchangeType = CurrencyExchangeType.CHECK;
                  break;
                case (Int32)WELVOLIA.Common.CageDenominations.BANK_CARD:
                  _exchangeType = CurrencyExchangeType.CARD;
                  break;
                case (Int32)WELVOLIA.Common.CageDenominations.CARD_REPLACEMENT:
                  _exchangeType = CurrencyExchangeType.CARD_REPLACEMENT;
                  break;
                default:
                  _exchangeType = CurrencyExchangeType.CURRENCY;

                  if (_ISO_code_in_table_Cage_movement_details == "X01")
                  {
                    _exchangeType = CurrencyExchangeType.CASINOCHIP;
                  }

                  break;
              }

              // For chip keys the key's own type overrides the switch result, so a chip row is
              // never recorded as CURRENCY or CASINOCHIP, whatever its denomination.
              if (_cage_currency.Key.Type.IsCageCurrencyTypeChips())
              {
                _exchangeType = _cage_currency.Key.Type.ConvertToCurrencyExchangeType();
              }

              // Each counted row adds one movement with the operation id, amount, three-letter ISO
              // code, denomination, cage movement id, limit value, exchange type, cage currency
              // type and chip id. The chip id is null for rows that are not chips.
              _cashier_movements.Add(OperationId,
                    CashierMovement,
                    _new_amount,
                    0,
                    "",
                    "",
                    _ISO_code_in_table_Cage_movement_details,
                    _denomination,
                    MovementId,
                    0,
                    _limit_check,
                    _exchangeType,
                    _current_cage_currency_type,
                    _chip_id);
            }
          }
        }

        // A FILLER_OUT that produced no rows still gets one zero-amount bill in the national
        // currency, so the table handed to Save is not empty even when every counted amount was
        // zero.
        if (_cashier_movements.Rows.Count == 0 && CashierMovement == CASHIER_MOVEMENT.FILLER_OUT)
        {
          _cashier_movements.Add(OperationId,
                    CashierMovement,
                    0,
                    0,
                    "",
                    "",
                    CurrencyExchange.GetNationalCurrency(),
                    0,
                    MovementId,
                    0,
                    0,
                    CurrencyExchangeType.CURRENCY,
                    CageCurrencyType.Bill);
        }

        // Returns true only when Save succeeds in Trx. Any exception is logged and becomes false;
        // rolling back is left to the caller that owns Trx.
        if (!_cashier_movements.Save(Trx))
        {
          return false;
        }

        return true;
      }
      catch (Exception e)
      {
        Log.Exception(e);
      }

      return false;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Get the sum of denominations from the cage amounts.
    //
    //  PARAMS:
    //      - INPUT:
    //          - CageAmounts: Dictionary with the denominations and amounts
    //          - CashierSessionInfo: Information about the session
    //
    //      - OUTPUT:
    //          - Total: total amount
    //
    // RETURNS:
    //      TRUE: Total calculated
    //
    //   NOTES: 
    //
    public static Boolean GetAmountFromMovement(CageDenominationsItems.CageDenominationsDictionary CageAmounts,
                                                CashierSessionInfo CashierSessionInfo,
                                                out Decimal _total)
    {
      Decimal _denomination;
      Decimal _unit;

      // The choice of _unit mirrors InsertCageCurrenciesIntoCashierMovements but without the
      // parenthesis handling, so an accounting-style TOTAL such as "(25.00)" does not parse here
      // and counts as 0.
      _unit = 0;
      _total = 0;

      try
      {
        new CashierMovementsTable(CashierSessionInfo);
        Decimal _total_row;

        foreach (KeyValuePair<CageDenominationsItems.CageDenominationKey, CageDenominationsItems.CageDenominationsItem> _cage_currency in CageAmounts)
        {
          // Reset per key. _unit only acts as the gate that decides whether a row's TOTAL is added
          // to the sum.
          _unit = 0;

          foreach (DataRow _dr in _cage_currency.Value.ItemAmounts.Rows)
          {
            Decimal.TryParse(_dr["DENOMINATION"].ToString(), out _denomination);

            if (_denomination > 0)
            {
              Decimal.TryParse(_dr["UN"].ToString().Trim(), out _unit);
            }
            else if (_denomination == -200)
            {
              Decimal.TryParse(_dr["UN"].ToString().Trim(), out _unit);
              // This writes back into the caller's row. For the -200 marker row, TOTAL becomes the
              // UN count, and that count is what the sum below adds for the row.
              _dr["TOTAL"] = _unit;
            }
            else
            {
              Decimal.TryParse(_dr["TOTAL"].ToString().Trim(), out _unit);
            }
            
            // Only rows with a non-zero unit add their TOTAL. For example, rows (denomination 20,
            // UN 3, TOTAL 60) and (denomination 50, UN 0, TOTAL 0) give _total 60.
            if (_unit != 0)
            {
              Decimal.TryParse(_dr["TOTAL"].ToString(), out _total_row);
              _total += _total_row;
            }

          } // foreach _dr
        } // foreach _cage_currency

        // Returns true whenever no exception occurs, even when nothing was summed. Exceptions are
        // rethrown unchanged rather than logged.
        return true;
      }
      catch (Exception)
      {
        throw;
      }
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Compare the counted tickets with the expected ones and register an alarm on difference
    //
    //  PARAMS:
    //      - INPUT:
    //          - NumTickets: Number of counted tickets
    //          - SessionInfo: Information about the cashier session
    //          - Trx: SqlTransaction to do all database operations.
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //
    //   NOTES: 
    //
    public static void CheckExpectedTickets (Int32 NumTickets, CashierSessionInfo SessionInfo, SqlTransaction Trx)
    {
      Int32 _expected_tickets;
      StringBuilder _sb;
      Object _obj;

      // -1 means the expected count could not be read. COUNT always yields a row, so the value
      // stays -1 only if the scalar comes back null or DBNull.
      _expected_tickets = -1;

      _sb = new StringBuilder();
      // Expected tickets are those attached to money collections of this cashier session that are
      // not yet marked as collected by that same collection.
      _sb.AppendLine("     SELECT   COUNT(TI_TICKET_ID) ");
      _sb.AppendLine("       FROM   TICKETS ");
      _sb.AppendLine(" INNER JOIN   MONEY_COLLECTIONS ");
      _sb.AppendLine("         ON   TI_MONEY_COLLECTION_ID = MC_COLLECTION_ID ");
      _sb.AppendLine("      WHERE   MC_CASHIER_SESSION_ID = @pSessionId ");
      _sb.AppendLine("        AND   (TI_COLLECTED_MONEY_COLLECTION IS NULL OR TI_COLLECTED_MONEY_COLLECTION <> MC_COLLECTION_ID) ");

      using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
      {
        // Parameters
        _sql_cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = SessionInfo.CashierSessionId;

        _obj = _sql_cmd.ExecuteScalar();

        if (_obj != null && _obj != System.DBNull.Value)
        {
          // COUNT returns an SQL int, which ExecuteScalar boxes as Int32, so the direct unbox
          // matches.
          _expected_tickets = (Int32)_obj;
        }
      }
      if (_expected_tickets < 0)
      {
        Log.Message("CheckExpectedTickets: Couldn't recover the expected tickets.");

        return;
      }

      if (NumTickets != _expected_tickets)
      {
        Int32 _tickets_diff;
        String _alarm_msg_str;
        AlarmSeverity _alarm_severity;
        String _user_or_not_user;

        // The difference is counted minus expected. 12 counted against 10 expected gives +2 and an
        // Info alarm; 8 against 10 gives -2 and a Warning. The "+#;-#" format always writes the
        // sign, and a zero difference never gets this far.
        _tickets_diff = NumTickets - _expected_tickets;
        _alarm_msg_str = Resource.String("STR_EA_CASH_DESK_CLOSE_TICKETS_DIFF_MISSING", _tickets_diff.ToString("+#;-#"));
        _alarm_severity = (0 < _tickets_diff) ? AlarmSeverity.Info : AlarmSeverity.Warning;

        // The alarm source text is user@terminal. It is extended with the authorizing user's name
        // when someone other than the session user authorized the session.
        _user_or_not_user = SessionInfo.UserName + "@" + SessionInfo.TerminalName;
        if (SessionInfo.UserName != SessionInfo.AuthorizedByUserName)
        {
          _user_or_not_user = _user_or_not_user + " - " + Resource.String("STR_VOUCHER_CARD_HANDPAY_SIGN_AUTHORIZED_BY") + ": "
                       + SessionInfo.AuthorizedByUserName;
        }

        // The alarm is registered inside Trx, so it persists only if the caller commits.
        Alarm.Register(AlarmSourceCode.User,
                        SessionInfo.UserId,
                        _user_or_not_user,
                        (UInt32)AlarmCode.User_CashDesk_Close_Details,
                        _alarm_msg_str,
                        _alarm_severity,
                        DateTime.MinValue,
                        Trx);
      }

    }

    // PURPOSE: Gets information about money collection
    //
    //  PARAMS:
    //      - INPUT:
    //          - CollectionId
    //          - Trx
    //
    //      - OUTPUT:
    //          - CollectionStatus
    //          - EGMName
    //          - FloorId
    //          - CageSessionId
    //          - TerminalIsoCode
    //
    // RETURNS:
    //
    public static void GetCollectionInfo(Int64 CollectionId, out TITO_MONEY_COLLECTION_STATUS CollectionStatus,
      out String EGMName, out String FloorId, out Int64 CageSessionId, out String TerminalIsoCode, SqlTransaction Trx)
    {
      System.Text.StringBuilder _sb = new System.Text.StringBuilder();

      // Defaults returned when no collection row exists: NOT_COLLECTED, cage session 0, empty
      // names, and the national currency as the terminal ISO code.
      CollectionStatus = TITO_MONEY_COLLECTION_STATUS.NOT_COLLECTED;
      CageSessionId = 0;
      EGMName = String.Empty;
      FloorId = String.Empty;
      TerminalIsoCode = CurrencyExchange.GetNationalCurrency();

      _sb.AppendLine("     SELECT   TOP 1 MC.MC_STATUS");
      _sb.AppendLine("            , T.TE_NAME");
      _sb.AppendLine("            , T.TE_FLOOR_ID");
      _sb.AppendLine("            , CM.CGM_CAGE_SESSION_ID");
      _sb.AppendLine("            , T.TE_ISO_CODE");
      _sb.AppendLine("       FROM   MONEY_COLLECTIONS MC");
      _sb.AppendLine(" INNER JOIN   TERMINALS T ON T.TE_TERMINAL_ID = MC.MC_TERMINAL_ID");
      // The cage movement is a LEFT JOIN. A collection not yet linked to any cage movement still
      // returns a row, with a NULL cage session that is read as 0. TOP 1 keeps only one row if
      // several movements point to the same collection.
      _sb.AppendLine("  LEFT JOIN   CAGE_MOVEMENTS CM ON CM.CGM_MC_COLLECTION_ID = MC.MC_COLLECTION_ID");
      _sb.AppendLine("      WHERE   MC.MC_COLLECTION_ID = @pCollectionId");

      using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
      {
        _sql_command.Parameters.Add("@pCollectionId", SqlDbType.BigInt).Value = CollectionId;

        using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
        {
          if (_sql_reader.Read())
          {
            // NULL columns map to per-field defaults. Note that a NULL terminal ISO code gives an
            // empty string here, not the national currency that is used when no row is found at
            // all.
            CollectionStatus = (_sql_reader.GetValue(0) == System.DBNull.Value ? 0 : (TITO_MONEY_COLLECTION_STATUS)_sql_reader.GetInt32(0));
            EGMName = (_sql_reader.GetValue(1) == System.DBNull.Value ? string.Empty : _sql_reader.GetString(1));
            FloorId = (_sql_reader.GetValue(2) == System.DBNull.Value ? string.Empty : _sql_reader.GetString(2));
            CageSessionId = (_sql_reader.GetValue(3) == System.DBNull.Value ? 0 : _sql_reader.GetInt64(3));
            TerminalIsoCode = (_sql_reader.GetValue(4) == System.DBNull.Value ? string.Empty : _sql_reader.GetString(4));
          }
        }
      }
    }

    // PURPOSE: Gets information about money collection
    //
    //  PARAMS:
    //      - INPUT:
    //          - CollectionId
    //          - Trx
    //
    //      - OUTPUT:
    //          - CollectionStatus
    //          - EGMName
    //          - FloorId
    //          - CageSessionId
    //
    // RETURNS:
    //
    public static void GetCollectionInfo(Int64 CollectionId, out TITO_MONEY_COLLECTION_STATUS CollectionStatus,
      out String EGMName, out String FloorId, out Int64 CageSessionId, SqlTransaction Trx)
    {
      // Same lookup without the terminal ISO code. The value read into _initial_iso_code is
      // discarded.
      String _initial_iso_code;

      _initial_iso_code = String.Empty;

      GetCollectionInfo(CollectionId, out CollectionStatus, out EGMName, out FloorId, out CageSessionId, out _initial_iso_code, Trx);
    }
    
    //------------------------------------------------------------------------------
    // PURPOSE: Check if a collection is balanced
    //
    //  PARAMS:
    //      - INPUT:
    //          - CollectionId: ID of the current collection
    //          - Trx: SqlTransaction to do all database operations.
    //
    //
    // RETURNS:
    //        true: TICKETS: If expected are the same as collected. BILLS: If expected are the same as collected. TOTAL: If both are the same
    //        false: TICKETS: If expected are not the same as collected. BILLS: If expected are not the same as collected. TOTAL: If both are not the same
    //
    //   NOTES: Internal Function. Only selects and sums
    //
    public static Boolean IsCollectionBalanced(Int64 CollectionId, SqlTransaction Trx)
    {
      Boolean _return = false;

      System.Text.StringBuilder _sql_txt = new System.Text.StringBuilder();
      // One CASE compares every expected/collected pair of the collection: bills (amount and
      // count), tickets, redeemable tickets, promotional redeemable and non-redeemable tickets
      // (amount and count each), and coin amount. Any unequal pair gives 0, and so does a NULL on
      // either side, because NULL never compares equal in SQL.
      _sql_txt.AppendLine("   SELECT   CASE WHEN   mc_expected_bill_amount = mc_collected_bill_amount");
      _sql_txt.AppendLine("	                AND   mc_expected_bill_count = mc_collected_bill_count");
      _sql_txt.AppendLine("	                AND   mc_expected_ticket_amount = mc_collected_ticket_amount");
      _sql_txt.AppendLine("	                AND   mc_expected_ticket_count = mc_collected_ticket_count");
      _sql_txt.AppendLine("	                AND   mc_expected_re_ticket_amount = mc_collected_re_ticket_amount");
      _sql_txt.AppendLine("	                AND   mc_expected_re_ticket_count = mc_collected_re_ticket_count");
      _sql_txt.AppendLine("	                AND   mc_expected_promo_re_ticket_amount = mc_collected_promo_re_ticket_amount");
      _sql_txt.AppendLine("	                AND   mc_expected_promo_re_ticket_count = mc_collected_promo_re_ticket_count");
      _sql_txt.AppendLine("	                AND   mc_expected_promo_nr_ticket_amount = mc_collected_promo_nr_ticket_amount");
      _sql_txt.AppendLine("	                AND   mc_expected_promo_nr_ticket_count = mc_collected_promo_nr_ticket_count");
      _sql_txt.AppendLine("                  AND   mc_expected_coin_amount = mc_collected_coin_amount");
      _sql_txt.AppendLine("            THEN  1");
      _sql_txt.AppendLine("            ELSE  0  END");
      _sql_txt.AppendLine("	   FROM   MONEY_COLLECTIONS");
      _sql_txt.AppendLine("	  WHERE   MC_COLLECTION_ID = @pCollectionId");

      using (SqlCommand sql_cmd = new SqlCommand(_sql_txt.ToString(), Trx.Connection, Trx))
      {
        sql_cmd.Parameters.Add("@pCollectionId", SqlDbType.BigInt).Value = CollectionId;

        using (SqlDataReader _reader = sql_cmd.ExecuteReader())
        {
          // No row for the id, or a 0 result, leaves the method returning false.
          if (_reader.Read())
          {
            if (_reader.GetInt32(0) == 1)
            {
              _return = true;
            }
          }
        }
      }

      return _return;
    }

    // PURPOSE: Verify collection balance and set correct status.
    //
    //  PARAMS:
    //      - INPUT:
    //          - CollectionId
    //          - Trx
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      true: Collection status was updated
    //      false: Otherwise.
    //
    public static Boolean SetClosedCollectionStatus(Int64 CollectionId, SqlTransaction Trx)
    {
      Boolean _return = true;
      TITO_MONEY_COLLECTION_STATUS _status;

      // The status is decided first, by the balance check in the same Trx: CLOSED_OK when every
      // pair matches, CLOSED_DIFF otherwise, which includes an unknown collection id.
      _status = IsCollectionBalanced(CollectionId, Trx) ? TITO_MONEY_COLLECTION_STATUS.CLOSED_OK
                                                        : TITO_MONEY_COLLECTION_STATUS.CLOSED_DIFF;

      System.Text.StringBuilder _sb = new System.Text.StringBuilder();
      _sb.AppendLine("   UPDATE   MONEY_COLLECTIONS                  ");
      _sb.AppendLine("      SET   MC_STATUS = @pCollectionStatus     ");
      _sb.AppendLine("    WHERE   MC_COLLECTION_ID = @pCollectionId  ");

      using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
      {

        _sql_cmd.Parameters.Add("@pCollectionId", SqlDbType.BigInt).Value = CollectionId;
        _sql_cmd.Parameters.Add("@pCollectionStatus", SqlDbType.Int).Value = _status;

        // Returns false unless exactly one MONEY_COLLECTIONS row was updated, which also covers a
        // collection id that does not exist.
        if (_sql_cmd.ExecuteNonQuery() != 1)
        {
          _return = false;
        }
      }

      return _return;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Create a cage movement
    //
    //  PARAMS:
    //      - INPUT:
    //          - CageSessionId: ID of the current cage session
    //          - SessionInfo: Information about the current cashier session
    //          - OperationType: Type of the operation that is being done
    //          - CageStatus: Status of this cage movement
    //          - MoneyCollectionId: ID of the current money collection. -1 when it's not a collection
    //          - CageAmounts: Denominations of the movement (optional)
    //          - CashierMovement: Type of cashier movement (optional)
    //          - GamingTableId: Id of the gaming table (optional)
    //          - Trx: SqlTransaction to do all database operations.
    //
    // RETURNS:
    //        MovementId: ID of the current cage movement
    //        TRUE ok,FALSE error
    //
    //   NOTES: 
    //
    public static Boolean CreateCageMovement(Int64 CageSessionId,
                                             CashierSessionInfo SessionInfo,
                                             out Int64 MovementId,
                                             SqlTransaction Trx)
    {
      // Shorthand for a FromCashier movement in Sent status with no collection, denominations or
      // gaming table. Because CageAmounts is null, the full overload returns right after inserting
      // the CAGE_MOVEMENTS row.
      return CreateCageMovement(CageSessionId, SessionInfo, CageOperationType.FromCashier, CageStatus.Sent, -1, out MovementId, null, CASHIER_MOVEMENT.NOT_SET, 0, Trx);
    }

    public static Boolean CreateCageMovement(Int64 CageSessionId,
                                             CashierSessionInfo SessionInfo,
                                             CageOperationType OperationType,
                                             CageStatus CageStatus,
                                             Int64 MoneyCollectionId,
                                             out Int64 MovementId,
                                             SqlTransaction Trx)
    {
      // Also header-only: null amounts and a NOT_SET cashier movement make the full overload stop
      // after the CAGE_MOVEMENTS insert.
      return CreateCageMovement(CageSessionId, SessionInfo, OperationType, CageStatus.OK, -1, out MovementId, null, CASHIER_MOVEMENT.NOT_SET, 0, Trx);
    }


    /// <summary>
    /// Inserts one CAGE_MOVEMENTS row and reads its identity through an output parameter. When
    /// amounts and a cashier movement are given, it then writes one CAGE_MOVEMENT_DETAILS row per
    /// counted denomination, plus a ticket row in auto mode, all in Trx. Returns false on any
    /// exception or when the detail insert count differs from the rows built.
    /// </summary>
    public static bool CreateCageMovement(Int64 CageSessionId,
                                          CashierSessionInfo SessionInfo,
                                          CageOperationType OperationType,
                                          CageStatus CageStatus,
                                          Int64 MoneyCollectionId,
                                          out Int64 MovementId,
                                          CageDenominationsItems.CageDenominationsDictionary CageAmounts,
                                          CASHIER_MOVEMENT CashierMovement,
                                          Int32 GamingTableId,
                                          SqlTransaction Trx)
    {
      MovementId = 0;

      // For some operations, we have arguments "CageAmounts" and "CashierMovement"...
      Boolean _money_movement;

      // Detail rows are written only when both an amounts dictionary and a real cashier movement
      // are supplied. Missing either one makes this a header-only movement.
      _money_movement = (CageAmounts != null && CashierMovement != CASHIER_MOVEMENT.NOT_SET);

      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();
        _sb.AppendLine(" INSERT INTO   CAGE_MOVEMENTS                ");
        _sb.AppendLine("              ( CGM_USER_CASHIER_ID          ");
        _sb.AppendLine("             ,  CGM_USER_CAGE_ID             ");
        _sb.AppendLine("             ,  CGM_TERMINAL_CASHIER_ID      ");
        _sb.AppendLine("             ,  CGM_TYPE                     ");
        _sb.AppendLine("             ,  CGM_STATUS                   ");
        _sb.AppendLine("             ,  CGM_CASHIER_SESSION_ID       ");
        _sb.AppendLine("             ,  CGM_CAGE_SESSION_ID          ");
        _sb.AppendLine("             ,  CGM_MOVEMENT_DATETIME        ");
        // Optional columns are appended to the column list and to the VALUES list under identical
        // conditions and in the same order, gaming table then collection, so the two lists stay
        // aligned. Ids of zero or less leave those columns to their table defaults.
        if (GamingTableId > 0)
        {
          _sb.AppendLine("             ,  CGM_GAMING_TABLE_ID          ");
        }
        if (MoneyCollectionId > 0)
        {
          _sb.AppendLine("             ,  CGM_MC_COLLECTION_ID         ");
        }

        _sb.AppendLine("             )                               ");
        _sb.AppendLine("                VALUES (                     ");
        _sb.AppendLine("                @pUserCashier                ");
        _sb.AppendLine("             ,  @pUserCageId                 ");
        _sb.AppendLine("             ,  @pTerminalCashier            ");
        _sb.AppendLine("             ,  @pOperationID                ");
        _sb.AppendLine("             ,  @pStatus                     ");
        _sb.AppendLine("             ,  @pCashierSessionId           ");
        _sb.AppendLine("             ,  @pCageSessionId              ");
        _sb.AppendLine("             ,  @pMovementDatetime           ");
        if (GamingTableId > 0)
        {
          _sb.AppendLine("            ,  @pGamingTableId               ");
        }
        if (MoneyCollectionId > 0)
        {
          _sb.AppendLine("           ,  @pCollectionId                 ");
        }
        _sb.AppendLine("             )                              ");
        // SCOPE_IDENTITY returns the identity created by this INSERT in the current scope, and it
        // is copied into the output parameter @pMovementId.
        _sb.AppendLine("SET @pMovementId = SCOPE_IDENTITY()");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          // Parameters (always do):
          _sql_cmd.Parameters.Add("@pOperationID", SqlDbType.Int).Value = OperationType;
          _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = CageStatus;
          _sql_cmd.Parameters.Add("@pUserCashier", SqlDbType.BigInt).Value = SessionInfo.UserId;
          // Both the cashier user and the cage user columns receive the session's user id.
          _sql_cmd.Parameters.Add("@pUserCageId", SqlDbType.BigInt).Value = SessionInfo.UserId;
          _sql_cmd.Parameters.Add("@pTerminalCashier", SqlDbType.BigInt).Value = SessionInfo.TerminalId;
          _sql_cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = SessionInfo.CashierSessionId;
          _sql_cmd.Parameters.Add("@pCageSessionId", SqlDbType.BigInt).Value = CageSessionId;
          _sql_cmd.Parameters.Add("@pMovementDatetime", SqlDbType.DateTime).Value = WGDB.Now;
          if (MoneyCollectionId > 0)
          {
            _sql_cmd.Parameters.Add("@pCollectionId", SqlDbType.BigInt).Value = MoneyCollectionId;
          }

          if (GamingTableId > 0)
          {
            _sql_cmd.Parameters.Add("@pGamingTableId", SqlDbType.Int).Value = GamingTableId;
          }
          SqlParameter _param_output = _sql_cmd.Parameters.Add("@pMovementId", SqlDbType.BigInt);
          _param_output.Direction = ParameterDirection.Output;

          // MovementId is set only when the insert reports one row. Header-only movements return
          // true here; every other path continues on to build the details.
          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            MovementId = (Int64)_param_output.Value;
            // There is no denomination stuff.
            if (!_money_movement)
            {
              return true;
            }
          }
        }

        // INSERT CAGE_MOVEMENT_DETAIL
        DataTable _dt_ranges_inserted_update;
        Decimal _quantity_aux;
        Decimal _denomination_aux;
        Int64? _chip_id_aux;
        CageCurrencyType _current_cage_currency_type;

        // Details are built in memory in a DataTable shaped like CAGE_MOVEMENT_DETAILS, then
        // inserted together through a data adapter further down.
        _dt_ranges_inserted_update = new DataTable();
        _dt_ranges_inserted_update.Columns.Add("CMD_MOVEMENT_ID", Type.GetType("System.Int64"));
        _dt_ranges_inserted_update.Columns.Add("CMD_QUANTITY", Type.GetType("System.Decimal"));
        _dt_ranges_inserted_update.Columns.Add("CMD_DENOMINATION", Type.GetType("System.Decimal"));
        _dt_ranges_inserted_update.Columns.Add("CMD_ISO_CODE", Type.GetType("System.String"));
        _dt_ranges_inserted_update.Columns.Add("CMD_CHIP_ID", Type.GetType("System.Int64"));
        _dt_ranges_inserted_update.Columns.Add("CMD_CAGE_CURRENCY_TYPE", Type.GetType("System.Decimal"));

        foreach (KeyValuePair<CageDenominationsItems.CageDenominationKey, CageDenominationsItems.CageDenominationsItem> _cage_currency in CageAmounts)
        {
          // Keys whose TotalAmount is not positive are skipped entirely, including all of their
          // rows.
          if (_cage_currency.Value.TotalAmount > 0)
          {
            foreach (DataRow Row_dt_Aux in _cage_currency.Value.ItemAmounts.Rows)
            {
              _quantity_aux = 0;
              _denomination_aux = 0;
              _chip_id_aux = null;
              _current_cage_currency_type = CageCurrencyType.Bill;

              // Positional indices follow the column order created by CageAmountsInitTable: 1
              // CURRENCY_TYPE, 6 ISO_CODE, 8 DENOMINATION, 9 UN, 10 TOTAL, 11
              // CAGE_CURRENCY_TYPE_ENUM, 12 CHIP_ID. Unparsable text becomes 0.
              Decimal.TryParse(Row_dt_Aux[9].ToString(), out _quantity_aux);
              Decimal.TryParse(Row_dt_Aux[8].ToString(), out _denomination_aux);              

              // For the four listed denominations the cage currency type stays Bill. Every other
              // row takes its type from the CAGE_CURRENCY_TYPE_ENUM column.
              if (_denomination_aux != -1 && _denomination_aux != -2 && _denomination_aux != -9 && _denomination_aux != -6) // -1, -2, -9, -6
              {
                _current_cage_currency_type = (CageCurrencyType)Row_dt_Aux[11];
              }

              // Negative denominations are stored swapped: the negative code goes into the
              // quantity and the row's TOTAL into the denomination. A row with denomination d < 0
              // and TOTAL 150 becomes quantity d, denomination 150. In auto mode the -200 row
              // instead becomes quantity -200, denomination 0.
              if (_denomination_aux < 0)
              {
                if (WELVOLIA.Common.Cage.IsCageAutoMode() && _denomination_aux == -200)
                {
                  _denomination_aux = 0;
                  _quantity_aux = -200;
                }
                else
                {
                  _quantity_aux = _denomination_aux;
                  Decimal.TryParse(Row_dt_Aux[10].ToString(), out _denomination_aux);
                }
              }

              // A chip id is taken for "X01" rows and for chip types. Its unbox from CHIP_ID
              // throws on DBNull, which ends in the catch with a false result.
              if ((String)Row_dt_Aux[6] == "X01" || _current_cage_currency_type.IsChipsType())
              {
                _chip_id_aux = (Int64)Row_dt_Aux[12];
              }

              // A row is written only if UN or TOTAL parses to a positive currency value, so empty
              // lines and zero lines are dropped.
              if ((Row_dt_Aux[9].ToString() != "" && Format.ParseCurrency(Row_dt_Aux[9].ToString()) > 0) ||
                   (Row_dt_Aux[10].ToString() != "" && Format.ParseCurrency(Row_dt_Aux[10].ToString().Trim()) > 0))
              {
                DataRow dr_values = _dt_ranges_inserted_update.NewRow();

                dr_values["CMD_MOVEMENT_ID"] = MovementId;
                dr_values["CMD_QUANTITY"] = _quantity_aux;
                dr_values["CMD_DENOMINATION"] = _denomination_aux;
                // ISO codes longer than three characters are cut to three, matching the
                // NVarChar(3) parameter of the insert.
                dr_values["CMD_ISO_CODE"] = Row_dt_Aux[6].ToString().Length > 3 ? Row_dt_Aux[6].ToString().Substring(0, 3) : Row_dt_Aux[6];
                if (_chip_id_aux == null)
                {
                  dr_values["CMD_CHIP_ID"] = DBNull.Value;
                }
                else
                {
                  dr_values["CMD_CHIP_ID"] = _chip_id_aux;
                }
                // The stored type is the chip type for chips, Coin when CURRENCY_TYPE matches the
                // localized coin label, and Bill otherwise.
                if (_current_cage_currency_type.IsChipsType())
                {
                  dr_values["CMD_CAGE_CURRENCY_TYPE"] = _current_cage_currency_type;
                }
                else if (Row_dt_Aux[1].ToString() == Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_CURRENCY_TYPE_COIN"))
                {
                  dr_values["CMD_CAGE_CURRENCY_TYPE"] = CageCurrencyType.Coin;
                }
                else
                {
                  dr_values["CMD_CAGE_CURRENCY_TYPE"] = CageCurrencyType.Bill;
                }
                _dt_ranges_inserted_update.Rows.Add(dr_values);
              }
            }
          }
        }

        // In auto mode the session's ticket count is added as one more detail row: quantity -200,
        // denomination equal to the count, national ISO code, Ticket type. Every ticket of the
        // session is then marked as collected by this movement before the details are inserted,
        // all sharing Trx.
        if (Cage.IsCageAutoMode())
        {
          // TITO:  If CageAutoMode we need be syncrhonize the collected tickets with this cage movement. Ticket validated would be deposited and mark how collected of this cage movement.
          Int32 _num_tickets;
          List<Int64> _ticket_ids;

          _num_tickets = 0;
          
          // A count of 0 adds no ticket row and marks no tickets.
          WELVOLIA.CommonA.Ticket.GetNumTicketsForSession(SessionInfo, out _num_tickets, Trx);

          if (_num_tickets > 0)
          {
            DataRow _dr_values = _dt_ranges_inserted_update.NewRow();

            _dr_values["CMD_MOVEMENT_ID"] = MovementId;
            _dr_values["CMD_QUANTITY"] = -200;
            _dr_values["CMD_DENOMINATION"] = _num_tickets;
            _dr_values["CMD_ISO_CODE"] = GeneralParam.GetString("RegionalOptions", "CurrencyISOCode");
            _dr_values["CMD_CHIP_ID"] = DBNull.Value;
            _dr_values["CMD_CAGE_CURRENCY_TYPE"] = CageCurrencyType.Ticket;
            _dt_ranges_inserted_update.Rows.Add(_dr_values);

            WELVOLIA.CommonA.Ticket.GetTicketsByCashierSessionId(SessionInfo, out _ticket_ids, Trx);

            foreach (Int64 _id in _ticket_ids)
            {
              WELVOLIA.CommonA.Ticket.DB_UpdateCollectedTickets(_id, MovementId, Trx);
            }

          }
        }

        StringBuilder _sb_update;

        _sb_update = new StringBuilder();
        _sb_update.AppendLine("   INSERT INTO   CAGE_MOVEMENT_DETAILS      ");
        _sb_update.AppendLine("               ( CMD_MOVEMENT_ID            ");
        _sb_update.AppendLine("               , CMD_QUANTITY               ");
        _sb_update.AppendLine("               , CMD_DENOMINATION           ");
        _sb_update.AppendLine("               , CMD_ISO_CODE               ");
        _sb_update.AppendLine("               , CMD_CHIP_ID                ");
        _sb_update.AppendLine("               , CMD_CAGE_CURRENCY_TYPE     ");
        _sb_update.AppendLine("               )                            ");
        _sb_update.AppendLine("        VALUES                              ");
        _sb_update.AppendLine("               ( @pMovementId               ");
        _sb_update.AppendLine("               , @pQuantity                 ");
        _sb_update.AppendLine("               , @pDenomination             ");
        _sb_update.AppendLine("               , @pIsoCode                  ");
        _sb_update.AppendLine("               , @pChipID                   ");
        _sb_update.AppendLine("               , @CageCurrencyType          ");
        _sb_update.AppendLine("               )                            ");

        using (SqlCommand _sql_cmd_update = new SqlCommand(_sb_update.ToString(), Trx.Connection, Trx))
        {
          // Parameters are bound by SourceColumn, so the adapter runs the INSERT once per Added
          // row, taking each value from that row's column.
          _sql_cmd_update.Parameters.Add("@pMovementId", SqlDbType.BigInt).SourceColumn = "CMD_MOVEMENT_ID";
          _sql_cmd_update.Parameters.Add("@pQuantity", SqlDbType.Int).SourceColumn = "CMD_QUANTITY";
          _sql_cmd_update.Parameters.Add("@pDenomination", SqlDbType.Money).SourceColumn = "CMD_DENOMINATION";
          _sql_cmd_update.Parameters.Add("@pIsoCode", SqlDbType.NVarChar, 3).SourceColumn = "CMD_ISO_CODE";
          _sql_cmd_update.Parameters.Add("@pChipID", SqlDbType.BigInt).SourceColumn = "CMD_CHIP_ID";
          _sql_cmd_update.Parameters.Add("@CageCurrencyType", SqlDbType.BigInt).SourceColumn = "CMD_CAGE_CURRENCY_TYPE";

          using (SqlDataAdapter _da = new SqlDataAdapter())
          {
            _da.InsertCommand = _sql_cmd_update;
            // Update returns the number of rows affected. Any difference from the number of rows
            // built is logged and returns false, leaving the header and any written details in
            // Trx.
            if (_da.Update(_dt_ranges_inserted_update) != _dt_ranges_inserted_update.Rows.Count)
            {
              Log.Message("Cage.CreateCageMovement: Not all data has been updated");
              return false; // NOT ALL ROWS UPDATED
            }
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Create a pending cage movement
    //
    //  PARAMS:
    //
    //      - INPUT:
    //          - MovementId: ID of the cage movement
    //          - Trx: SqlTransaction to do all database operations.
    //
    // RETURNS:
    //      true: Pending movement was created
    //      false: There was an error during the execution 
    //
    //   NOTES: 
    public static Boolean CreateCagePendingMovement(Int64 MovementId, SqlTransaction Trx)
    {
      try
      {
        StringBuilder _sb;
        _sb = new StringBuilder();
        // Works as an upsert keyed by movement id. It inserts a pending row when none exists;
        // otherwise it only resets that row's user.
        _sb.AppendLine(" IF NOT EXISTS   (SELECT 1 FROM CAGE_PENDING_MOVEMENTS WHERE CPM_MOVEMENT_ID = @pMovementID) ");
        _sb.AppendLine(" BEGIN ");
        _sb.AppendLine(" INSERT INTO   CAGE_PENDING_MOVEMENTS ");
        _sb.AppendLine("             ( CPM_MOVEMENT_ID ");
        _sb.AppendLine("             , CPM_USER_ID ");
        _sb.AppendLine("             ) ");
        _sb.AppendLine("               VALUES ");
        _sb.AppendLine("             ( @pMovementID ");
        _sb.AppendLine("             , @pUserID ");
        _sb.AppendLine("             ) ");
        _sb.AppendLine(" END ");
        _sb.AppendLine(" ELSE ");
        _sb.AppendLine(" BEGIN ");
        _sb.AppendLine(" UPDATE      CAGE_PENDING_MOVEMENTS ");
        _sb.AppendLine(" SET         CPM_USER_ID = @pUserID ");
        _sb.AppendLine(" WHERE       CPM_MOVEMENT_ID = @pMovementID ");
        _sb.AppendLine(" END ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          // Parameters
          _sql_cmd.Parameters.Add("@pMovementID", SqlDbType.BigInt).Value = MovementId;
          // The pending row's user is always set to -1, whichever branch runs.
          _sql_cmd.Parameters.Add("@pUserID", SqlDbType.Int).Value = -1;

          // Either branch affects one row, so true means the pending row now exists. Any other
          // count, or an exception, gives false.
          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            return true;
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
        // A foreign-key error naming FK_pending_movement_cage_movement gets a second log entry
        // that gives the movement id and the possible causes.
        if (ex.ToString().Contains("FK_pending_movement_cage_movement"))
        {
          Log.Exception(new Exception(String.Format("Two possible causes with the id: {0}. 1-Already exists in the CAGE PENDING MOVEMENTS.CPM_MOVEMENT_ID record or 2-NotExist cage_movements.cgm_movement_id", MovementId.ToString())));
        }
      }

      return false;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Number of denomination for the default cage session
    //
    //  PARAMS:
    //      - INPUT: 
    //      
    //      - OUTPUT:
    //
    // RETURNS:
    //        INT: 0, generic; 1, current; 2, previous
    //
    //   NOTES: 
    //
    public static int CashierDefaultCageSession()
    {
      // Read from Cage / Cashier.DefaultCageSession with default 0. GetCageDefaultSessionId turns
      // 0 into oldest-first and 1 into newest-first ordering of open cage sessions.
      return GeneralParam.GetInt32("Cage", "Cashier.DefaultCageSession", 0);
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Number of denomination for the default cage session
    //
    //  PARAMS:
    //      - INPUT:
    //      
    //      - OUTPUT:
    //
    // RETURNS:
    //        INT: 0, generic; 1, current; 2, previous
    //
    //   NOTES: 
    //
    public static int CollectionDefaultCageSession()
    {
      // Same scale, read from Cage / Collection.DefaultCageSession with default 0.
      return GeneralParam.GetInt32("Cage", "Collection.DefaultCageSession", 0);
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Check if the cage mode is enabled
    //
    //  PARAMS:
    //      - INPUT:
    //      
    //      - OUTPUT:
    //
    // RETURNS:
    //   BOOL: True, Mode enabled; False, Mode Disabled;
    //
    //   NOTES: 
    public static Boolean IsCageAutoMode()
    {
      // Read from Cage / AutoMode with default false on every call. In this file it switches the
      // ticket rows in CreateCageMovement and the drop-box methods, the status filter of
      // UpdateCageMovementStatus, and the automatic opening of a session in
      // GetOpenOrDefaultCageSessionId.
      return GeneralParam.GetBoolean("Cage", "AutoMode", false);
    } // IsCageAutoMode

    //------------------------------------------------------------------------------
    // PURPOSE: Check if the cage mode is enabled for cage stock
    //
    //  PARAMS:
    //      - INPUT:
    //      
    //      - OUTPUT:
    //
    // RETURNS:
    //   BOOL: True, Mode enabled; False, Mode Disabled;
    //
    //   NOTES: 
    public static Boolean IsCageAutoModeCageStock()
    {
      // Read from Cage / AutoMode.CageStock with default false, on every call.
      return GeneralParam.GetBoolean("Cage", "AutoMode.CageStock", false);
    } // IsCageAutoModeCageStock

    public static String GetConceptDescriptionGeneric()
    {
      // Falls back to the STR_FRM_VOUCHERS_REPRINT_090 resource text when the generic concept name
      // parameter gives no value.
      return GeneralParam.GetString("Cashier.Voucher", "Concept.Name.Generic", Resource.String("STR_FRM_VOUCHERS_REPRINT_090"));
    }

    public static String GetConceptDescription(Int32 Code)
    {
      // Lookup chain: Concept.Name.<Code> (Concept.Name.7 for Code 7), then Concept.Name.Generic,
      // then the resource text.
      return GeneralParam.GetString("Cashier.Voucher", "Concept.Name." + Code, GeneralParam.GetString("Cashier.Voucher", "Concept.Name.Generic", Resource.String("STR_FRM_VOUCHERS_REPRINT_090")));
    } // GetConceptDescription
    #endregion

    #region Internal Methods (WELVOLIA.Common)

    //------------------------------------------------------------------------------
    // PURPOSE: Get current opened cage session id
    //
    //  PARAMS:
    //      - INPUT:
    //          - UserCashierId: ID of the current processed user
    //
    //      - OUTPUT:
    //          - CageSessionId: ID of the actual opened cage session
    //
    // RETURNS:
    //      TRUE: CageSessionId is valid
    //      FALSE: CageSessionId is not valid (session is close or does not exist)
    //
    //   NOTES: 
    //
    public static Boolean IsCageSessionOpen(out Int64 CageSessionId,
                                            Int64 UserCashierId)
    {
      // Matches on the cashier user column of CAGE_MOVEMENTS and does not check the cashier
      // session's state.
      return IsCageSessionOpen(out CageSessionId, UserCashierId, "CGM_USER_CASHIER_ID");
    } // IsCageSessionOpen

    public static Boolean IsCageSessionOpen(out Int64 CageSessionId,
                                            Int64 UserCashierId,
                                            string FieldUserOrTerminal)
    {
      // The linked cashier session does not have to be in any particular state.
      return IsCageSessionOpen(out CageSessionId, UserCashierId, FieldUserOrTerminal, false);
    } // IsCageSessionOpen    

    /// <summary>
    /// Finds an open cage session reached through a cage movement whose column, named by
    /// FieldUserOrTerminal, equals the given id. The session of the newest such movement is the one
    /// returned.
    /// </summary>
    public static Boolean IsCageSessionOpen(out Int64 CageSessionId,
                                            Int64 UserCashierId,
                                            string FieldUserOrTerminal,
                                            bool VerifyCashierSessionIsClosed)
    {
      StringBuilder _sb;
      Object _obj;
      Boolean _session_open;

      CageSessionId = 0;
      _session_open = false;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("       SELECT    TOP 1 CGM_CAGE_SESSION_ID                                                                      ");
        _sb.AppendLine("         FROM    CAGE_MOVEMENTS                                                                                 ");
        _sb.AppendLine("   INNER JOIN    CAGE_SESSIONS ON CAGE_MOVEMENTS.CGM_CAGE_SESSION_ID = CAGE_SESSIONS.CGS_CAGE_SESSION_ID        ");
        // The CASHIER_SESSIONS join is added only together with the status filter below that uses
        // it.
        if (VerifyCashierSessionIsClosed)
        {
          _sb.AppendLine(" INNER JOIN    CASHIER_SESSIONS ON CS_SESSION_ID = CGM_CASHIER_SESSION_ID ");
        }
        _sb.AppendLine("        WHERE    CAGE_SESSIONS.CGS_CLOSE_DATETIME IS NULL                                                       ");
        // FieldUserOrTerminal is written into the SQL text as a column name, so callers pass a
        // column of the joined tables such as CGM_USER_CASHIER_ID or CGM_TERMINAL_CASHIER_ID. The
        // id is written as a numeric literal.
        _sb.AppendLine("          AND    " + FieldUserOrTerminal + " = " + UserCashierId);
        // When this flag is set, the movement's cashier session must be in OPEN status.
        if (VerifyCashierSessionIsClosed)
        {
          _sb.AppendLine("        AND    CS_STATUS = @pStatus                                                                           ");
        }
        _sb.AppendLine("     ORDER BY    CGM_MOVEMENT_DATETIME DESC                                                                     ");

        // Invoke SqlCommand
        using (DB_TRX _trx = new DB_TRX())
        {
          // The query runs in a transaction from a new DB_TRX of its own, not in one supplied by
          // the caller.
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _trx.SqlTransaction.Connection, _trx.SqlTransaction))
          {
            // Parameters
            if (VerifyCashierSessionIsClosed)
            {
              _sql_cmd.Parameters.Add("@pStatus", SqlDbType.BigInt).Value = CASHIER_SESSION_STATUS.OPEN;
            }
            // Get result
            _obj = _sql_cmd.ExecuteScalar();
          }

          // Returns false with CageSessionId 0 when nothing matches or on an error, which is only
          // logged.
          if (_obj != null && _obj != DBNull.Value)
          {
            CageSessionId = (Int64)_obj;
            _session_open = true;
          }
          else
          {
            _session_open = false;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _session_open;
    } // IsCageSessionOpen

    //------------------------------------------------------------------------------
    // PURPOSE: Get if the specified id for current cage session is opened
    //
    //  PARAMS:
    //      - INPUT:
    //          - CageSessionId: ID of the cage session to check
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      TRUE: CageSessionId is valid
    //      FALSE: CageSessionId is not valid (session is close or does not exist)
    //
    //   NOTES: 
    //
    public static Boolean IsCageSessionOpen(Int64 CageSessionId)
    {
      using (DB_TRX _trx = new DB_TRX())
      {
        // The check gets its own DB_TRX.
        return IsCageSessionOpen(CageSessionId, _trx.SqlTransaction);
      }
    } // IsCageSessionOpen

    // PURPOSE: Check if a cage session is open.
    //
    //  PARAMS:
    //      - INPUT:
    //          - CageSessionId  , cage session identifier
    //          - Trx, database transaction
    //
    // RETURNS:
    //    - true     , session is open.
    //    - false    , session is not open.
    //
    public static Boolean IsCageSessionOpen(Int64 CageSessionId, SqlTransaction Trx)
    {
      StringBuilder _sb;
      Object _obj;

      try
      {
        _sb = new StringBuilder();
        // True only if the id exists and has no close datetime. A missing row or an error gives
        // false.
        _sb.AppendLine("SELECT    CGS_CAGE_SESSION_ID ");
        _sb.AppendLine("  FROM    CAGE_SESSIONS ");
        _sb.AppendLine(" WHERE    CAGE_SESSIONS.CGS_CLOSE_DATETIME IS NULL ");
        _sb.AppendLine("   AND    CGS_CAGE_SESSION_ID = @pCageSessionId ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pCageSessionId", SqlDbType.BigInt).Value = CageSessionId;
          _obj = _sql_cmd.ExecuteScalar();
        }

        if (_obj != null && _obj != DBNull.Value)
        {
          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    public static Boolean IsCageSessionOpen(DateTime WorkingDay, SqlTransaction Trx)
    {
      StringBuilder _sb;
      Object _obj;

      try
      {
        _sb = new StringBuilder();
        // True if any cage session for exactly this working day is still open. The day is compared
        // as a full DateTime, including its time part.
        _sb.AppendLine("SELECT    CGS_CAGE_SESSION_ID ");
        _sb.AppendLine("  FROM    CAGE_SESSIONS ");
        _sb.AppendLine(" WHERE    CAGE_SESSIONS.CGS_CLOSE_DATETIME IS NULL ");
        _sb.AppendLine("   AND    CGS_WORKING_DAY = @pWorkingDay ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pWorkingDay", SqlDbType.DateTime).Value = WorkingDay;
          _obj = _sql_cmd.ExecuteScalar();
        }

        if (_obj != null && _obj != DBNull.Value)
        {
          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Get the cage session linked to an open cashier session of the terminal
    //
    //  PARAMS:
    //      - INPUT:
    //          - TerminalId: Id of the cashier terminal
    //
    //      - OUTPUT:
    //          -CageSessionId: ID of the actual opened cage session
    //
    // RETURNS:
    //      TRUE: CageSessionId is valid
    //      FALSE: CageSessionId is not valid (session is close or does not exist)
    //
    //   NOTES: 
    //
    public static Boolean AreCageAndCashierSessionOpen(out Int64 CageSessionId, Int64 TerminalId)
    {
      StringBuilder _sb;
      Object _obj;
      Boolean _session_open;

      CageSessionId = 0;
      _session_open = false;

      try
      {
        _sb = new StringBuilder();
        // Cage movements of the terminal are joined to the terminal's cashier sessions with
        // CS_STATUS 0 and to their users. System users are skipped unless the cashier session is
        // held by the terminal itself.
        _sb.AppendLine("    SELECT    TOP 1 CGM_CAGE_SESSION_ID                ");
        _sb.AppendLine("      FROM    CAGE_MOVEMENTS                           ");
        _sb.AppendLine("INNER JOIN    CAGE_SESSIONS ON CAGE_MOVEMENTS.CGM_CAGE_SESSION_ID = CAGE_SESSIONS.CGS_CAGE_SESSION_ID ");
        _sb.AppendLine("INNER JOIN    CASHIER_SESSIONS ON CASHIER_SESSIONS.CS_CASHIER_ID = CAGE_MOVEMENTS.CGM_TERMINAL_CASHIER_ID");
        _sb.AppendLine("INNER JOIN    GUI_USERS ON CS_USER_ID = GU_USER_ID  ");
        _sb.AppendLine("     WHERE    CAGE_SESSIONS.CGS_CLOSE_DATETIME IS NULL ");
        _sb.AppendLine("       AND    CS_STATUS = 0 ");
        _sb.AppendLine("       AND    CGM_TERMINAL_CASHIER_ID = " + TerminalId);
        // The system user types are inserted into the SQL as the text returned by
        // SystemUsersListListToString.
        _sb.AppendLine("       AND    (CS_SESSION_BY_TERMINAL = 1 or GU_USER_TYPE NOT IN (" + WELVOLIA.CommonA.Misc.SystemUsersListListToString() + "))");
        // With gaming days on, only cage sessions of today's opening are considered, and the
        // highest cage session id wins. Otherwise the session of the newest movement wins.
        if (WELVOLIA.CommonA.Misc.IsGamingDayEnabled())
        {
          _sb.AppendLine("           AND   CGS_WORKING_DAY = @pWorkingDay     ");
          _sb.AppendLine("   ORDER BY 1 DESC");
        }
        else
        {
          _sb.AppendLine("     ORDER BY CGM_MOVEMENT_DATETIME DESC");
        }

        // Invoke SqlCommand
        using (DB_TRX _trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _trx.SqlTransaction.Connection, _trx.SqlTransaction))
          {
            // Parameters
            if (WELVOLIA.CommonA.Misc.IsGamingDayEnabled())
            {
              // The parameter is added under the same IsGamingDayEnabled condition that put
              // @pWorkingDay into the SQL, with TodayOpening as its value.
              _sql_cmd.Parameters.Add("@pWorkingDay", SqlDbType.DateTime).Value = WELVOLIA.CommonA.Misc.TodayOpening();
            }
            // Get result
            _obj = _sql_cmd.ExecuteScalar();
          }

          if (_obj != null && _obj != DBNull.Value)
          {
            CageSessionId = (Int64)_obj;
            _session_open = true;
          }
          else
          {
            _session_open = false;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _session_open;
    } // AreCageAndCashierSessionOpen


    //------------------------------------------------------------------------------
    // PURPOSE: Get cageSessionId from a cashierSession.
    //
    //  PARAMS:
    //      - INPUT:
    //          - CashierSessionId
    //
    //      - OUTPUT:
    //          - CageSessionId
    //
    // RETURNS:
    //      TRUE: CageSessionId found
    //      FALSE: CageSessionId not found
    //
    //   NOTES: 
    //
    public static Boolean GetCageSessionIdFromCashierSessionId(Int64 CashierSessionId, out Int64 CageSessionId)
    {
      using (DB_TRX _trx = new DB_TRX())
      {
        // The lookup gets its own DB_TRX.
        return GetCageSessionIdFromCashierSessionId(CashierSessionId, out CageSessionId, _trx.SqlTransaction);

      }


    }

    public static Boolean GetCageSessionIdFromCashierSessionId(Int64 CashierSessionId, out Int64 CageSessionId, SqlTransaction Trx)
    {
      StringBuilder _sb;
      Object _cage_session_id;

      CageSessionId = 0;

      try
      {
        _sb = new StringBuilder();
        // The newest movement of the cashier session that is not a RequestOperation gives the cage
        // session. ExecuteScalar reads only the first row.
        _sb.AppendLine("   SELECT   CGM_CAGE_SESSION_ID                             ");
        _sb.AppendLine("     FROM   CAGE_MOVEMENTS                                  ");
        _sb.AppendLine("    WHERE   CGM_CASHIER_SESSION_ID = @pCashierSessionId     ");
        _sb.AppendLine("      AND   CGM_TYPE <> @pType                              ");
        _sb.AppendLine(" ORDER BY   CGM_MOVEMENT_DATETIME DESC                      ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          // Parameters
          _sql_cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = CashierSessionId;
          _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = CageOperationType.RequestOperation;

          // Get result
          _cage_session_id = _sql_cmd.ExecuteScalar();

          // False with 0 when the cashier session has no such movement or the query fails.
          if (_cage_session_id != null && _cage_session_id != DBNull.Value)
          {
            CageSessionId = (Int64)_cage_session_id;
            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Get current cage session id.
    //
    //  PARAMS:
    //      - INPUT: 
    //          - LastSession: true, last open ; false, first open
    //      - OUTPUT: 
    //          - CageSessionId: ID of the actual opened cage session
    //
    // RETURNS:
    //      TRUE: CageSessionId is valid
    //      FALSE: CageSessionId is not valid (session is close or does not exist)
    //
    //   NOTES: 
    //
    public static Boolean GetCurrentCageSessionId(out Int64 CageSessionId, Boolean LastSession)
    {
      using (DB_TRX _trx = new DB_TRX())
      {
        // The lookup gets its own DB_TRX.
        return GetCurrentCageSessionId(out CageSessionId, LastSession, _trx.SqlTransaction);
      }

    } // GetCurrentCageSessionId

    //------------------------------------------------------------------------------
    // PURPOSE: Get current cage session id.
    //
    //  PARAMS:
    //      - INPUT: 
    //          - LastSession: true, last open ; false, first open
    //          - Trx: SqlTransaction to do all database operations.
    //
    //      - OUTPUT: 
    //          - CageSessionId: ID of the actual opened cage session
    //
    // RETURNS:
    //      TRUE: CageSessionId is valid
    //      FALSE: CageSessionId is not valid (session is close or does not exist)
    //
    //   NOTES: 
    //
    public static Boolean GetCurrentCageSessionId(out Int64 CageSessionId, Boolean LastSession, SqlTransaction Trx)
    {
      StringBuilder _sb;
      Object _obj;

      CageSessionId = 0;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("   SELECT   TOP 1 CGS_CAGE_SESSION_ID                       ");
        _sb.AppendLine("     FROM   CAGE_SESSIONS                                   ");
        _sb.AppendLine("    WHERE   CGS_CLOSE_DATETIME IS NULL                      ");
        // LastSession false picks the oldest open session, and true the newest, both ordered by
        // open datetime.
        if (!LastSession)
        {
          _sb.AppendLine(" ORDER BY   CGS_OPEN_DATETIME ASC                           ");
        }
        else
        {
          _sb.AppendLine(" ORDER BY   CGS_OPEN_DATETIME DESC                          ");
        }

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _obj = _sql_cmd.ExecuteScalar();

          // Returns true even when no session is open, with CageSessionId left at 0. Callers must
          // check the id; false only signals an exception.
          if (_obj != null && _obj != DBNull.Value)
          {
            CageSessionId = (Int64)_obj;
          }

          return (true);
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // GetCurrentCageSessionId


    //------------------------------------------------------------------------------
    // PURPOSE: Get cage open with specified id
    //
    //  PARAMS: 
    //      - INPUT: 
    //          - CageSessionId.
    //      - OUTPUT: 
    //
    //   NOTES: 
    //
    public static Boolean GetCageOpenBySessionId(Int64 CageSessionId)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      // Read returns true when the session exists and has no close datetime. An error is logged
      // and gives false.
      _sb.AppendLine(" SELECT   TOP 1 CGS_CAGE_SESSION_ID ");
      _sb.AppendLine("   FROM   CAGE_SESSIONS ");
      _sb.AppendLine("  WHERE   CGS_CAGE_SESSION_ID = @pCageSessionId ");
      _sb.AppendLine("    AND   CGS_CLOSE_DATETIME IS NULL ");

      try
      {

        using (DB_TRX _trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString()))
          {
            _sql_cmd.Parameters.Add("@pCageSessionId", SqlDbType.BigInt).Value = CageSessionId;

            using (SqlDataReader _sql_reader = _trx.ExecuteReader(_sql_cmd))
            {
              return _sql_reader.Read();
            }
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    } // GetCageOpenBySessionId

    //------------------------------------------------------------------------------
    // PURPOSE: Get number of cage sessions opened
    //
    //  PARAMS:
    //      - INPUT: 
    //      - OUTPUT: 
    //
    //   NOTES: => Not increments, -1 for error
    //
    public static int GetNumberOfOpenedCages()
    {
      // No gaming day filter, and vault 0.
      return GetNumberOfOpenedCages(null);
    } // GetNumberOfOpenedCages
    public static int GetNumberOfOpenedCages(int CageVaultId)
    {
      // No gaming day filter. The vault only matters when multicage is enabled.
      return GetNumberOfOpenedCages(null, CageVaultId);
    } // GetNumberOfOpenedCages
    public static int GetNumberOfOpenedCages(DateTime? GamingDay, int CageVaultId = 0)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine("  SELECT   COUNT(CGS_CAGE_SESSION_ID) AS NUM_OPENED_CAGES ");
      _sb.AppendLine("    FROM   CAGE_SESSIONS ");
      _sb.AppendLine("   WHERE   CGS_CLOSE_DATETIME IS NULL ");
      // A null or MinValue gaming day adds no day filter. Otherwise the day and its time are
      // written into the SQL as a yyyy-MM-ddTHH:mm:ss literal cast to DATETIME.
      if (GamingDay.HasValue && GamingDay != DateTime.MinValue)
      {
        _sb.AppendLine("     AND   CGS_WORKING_DAY = CAST('" + GamingDay.Value.ToString("yyyy-MM-dd'T'HH:mm:ss") + "' AS DATETIME)");
      }
      // With multicage enabled the count is limited to the given vault, so the default vault 0
      // only counts sessions stored with vault 0.
      if (GeneralParam.GetBoolean("Cage", "Multicage.Enabled", false))
      {
        _sb.AppendLine("   AND   CGS_VAULT_ID = " + CageVaultId);
      }

      try
      {
        using (DB_TRX _trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _trx.SqlTransaction.Connection, _trx.SqlTransaction))
          {
            // Get result
            Object _obj = _sql_cmd.ExecuteScalar();

            if (_obj != null && _obj != DBNull.Value)
            {
              // COUNT yields an SQL int, unboxed as Int32. The method returns -1 only on an
              // exception.
              return (int)_obj; // Number of cage sessions opened.
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return -1;
    } // GetNumberOfOpenedCages

    //------------------------------------------------------------------------------
    // PURPOSE: Get session name from specified id
    //
    //  PARAMS:
    //      - INPUT:
    //          - CageSessionId: ID of the cage session to get de name of
    //      
    //      - OUTPUT:
    //          - name of the session  
    //
    // RETURNS:
    //
    //   NOTES: 
    //
    public static String GetCageSessionName(Int64 CageSessionID)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine("  SELECT    CGS_SESSION_NAME            ");
      _sb.AppendLine("    FROM    CAGE_SESSIONS               ");
      // The id is written into the SQL as a number. Returns an empty string when the session is
      // missing, its name is NULL, or the read fails.
      _sb.AppendLine("   WHERE    CGS_CAGE_SESSION_ID = " + CageSessionID);

      try
      {
        using (DB_TRX _trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _trx.SqlTransaction.Connection, _trx.SqlTransaction))
          {
            // Get result
            Object _obj = _sql_cmd.ExecuteScalar();

            if (_obj != null && _obj != DBNull.Value)
            {
              return (String)_obj;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return String.Empty;
    } // GetCageSessionName

    //------------------------------------------------------------------------------
    // PURPOSE: Get cage id from cage session
    //
    //  PARAMS:
    //      - INPUT:
    //          - CageSessionId: ID of the cage session to get de name of
    //      
    //      - OUTPUT:
    //          - cage user id  
    //
    // RETURNS:
    //
    //   NOTES: 
    //
    public static Int32 GetCageUserId(Int64 CageSessionID)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine("  SELECT    CGS_OPEN_USER_ID            ");
      _sb.AppendLine("    FROM    CAGE_SESSIONS               ");
      // Returns the user who opened the session, or 0 when the session is missing, the column is
      // NULL, or the read fails.
      _sb.AppendLine("   WHERE    CGS_CAGE_SESSION_ID = " + CageSessionID);

      try
      {
        using (DB_TRX _trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _trx.SqlTransaction.Connection, _trx.SqlTransaction))
          {
            // Get result
            Object _obj = _sql_cmd.ExecuteScalar();

            if (_obj != null && _obj != DBNull.Value)
            {
              return (Int32)_obj;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return 0;
    } // GetCageUserId

    // PURPOSE: Return denomination string, depending of the specified ISO code, extra descriptions.
    //
    //  PARAMS:
    //      - INPUT:
    //          - Denomination: cage denomination id.
    //          - Currency ISO code
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      - denomination string.
    //
    //   NOTES:
    public static String GetDenomination(Decimal Denomination, String IsoCode)
    {
      String _denomination_str;

      // Positive denominations are returned formatted as currency. The text is replaced below only
      // for zero and negative values.
      _denomination_str = Currency.Format(Denomination, "");

      if (Denomination <= 0)
      {
        switch ((Int32)Denomination)
        {
          // Coin rows read as tips for the "X01" code, as coins when ShowDenominations is set to
          // show all denominations, and as a plain amount otherwise.
          case (Int32)WELVOLIA.Common.CageDenominations.COINS:

            if (IsoCode == "X01")  //ISO Code of Casino Chips
            {
              _denomination_str = Resource.String("STR_CAGE_TIPS");
            }
            else if (GeneralParam.GetInt32("Cage", "ShowDenominations", (Int32)ShowDenominationsMode.ShowAllDenominations) == (Int32)ShowDenominationsMode.ShowAllDenominations)
            {
              _denomination_str = Resource.String("STR_CAGE_COINS");
            }
            else
            {
              _denomination_str = Resource.String("STR_CAGE_AMOUNT");
            }
            break;

          case (Int32)WELVOLIA.Common.CageDenominations.TITO_VALIDATION_NUMBER:
            _denomination_str = Resource.String("STR_CAGE_TICKETS");
            break;

          case (Int32)WELVOLIA.Common.CageDenominations.BANK_CARD:
            _denomination_str = Resource.String("STR_CAGE_BANKCARD", "");
            break;

          case (Int32)WELVOLIA.Common.CageDenominations.CHECK:
            _denomination_str = Resource.String("STR_CAGE_CHECK", "");
            break;

          case (Int32)WELVOLIA.Common.CageDenominations.BANK_TRANSFER:
            _denomination_str = Resource.String("STR_CAGE_BANK_TRANSFER", "");
            break;

          case (Int32)WELVOLIA.Common.CageDenominations.CARD_REPLACEMENT:
            _denomination_str = Resource.String("STR_CAGE_CARD2GO", "");
            break;

          // Any other non-positive value yields an empty string.
          default:
            _denomination_str = "";
            break;
        }
      }

      return _denomination_str;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Get the configured denominations display mode
    //
    //  PARAMS:
    //      - INPUT:
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      - Show/Hide denominations value
    //
    //   NOTES:
    public static ShowDenominationsMode CanShowDenominatios()
    {
      // Casts the Cage / ShowDenominations parameter straight to the enum, defaulting to
      // ShowAllDenominations. A number outside the enum is kept as an undefined enum value.
      return (ShowDenominationsMode)GeneralParam.GetInt32("Cage", "ShowDenominations", (int)ShowDenominationsMode.ShowAllDenominations);
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Get cage movement by collection id
    //
    //  PARAMS:
    //      - INPUT:
    //          - CollectionId: Id to search
    //          -
    //      - OUTPUT:
    //          - CageMovementId: ID of the cage movement
    //
    // RETURNS:
    //      TRUE: The id was founded
    //      FALSE: The id was NOT founded
    //
    //   NOTES: 
    public static Boolean GetCageMovement(Int64 MoneyCollectionId, out Int64 CageMovementId)
    {
      using (DB_TRX _trx = new DB_TRX())
      {
        // The lookup gets its own DB_TRX.
        return GetCageMovement(MoneyCollectionId, out CageMovementId, _trx.SqlTransaction);
      }


    } // GetCageMovement

    public static Boolean GetCageMovement(Int64 MoneyCollectionId, out Int64 CageMovementId, SqlTransaction Trx)
    {
      CageMovementId = 0;

      StringBuilder _sb;
      Object _obj;

      _sb = new StringBuilder();
      // Returns the first movement linked to the collection. False with 0 when none exists or on
      // an error.
      _sb.AppendLine("   SELECT   CGM_MOVEMENT_ID                                 ");
      _sb.AppendLine("     FROM   CAGE_MOVEMENTS                                  ");
      _sb.AppendLine("    WHERE   CGM_MC_COLLECTION_ID = @pCollectionId           ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pCollectionId", SqlDbType.BigInt).Value = MoneyCollectionId;

          _obj = _sql_cmd.ExecuteScalar();

          if (_obj != null && _obj != DBNull.Value)
          {
            CageMovementId = (Int64)_obj;

            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // GetCageMovement

    public static Boolean GetLastestCloseMovementIdByCashierSessionId(Int64 CashierSessionId, 
                                                                      out Int64 MovementId, 
                                                                      out Int32 Status, 
                                                                      SqlTransaction Trx)
    {
      MovementId = 0;
      Status = 0;

      StringBuilder _sb = new StringBuilder();

      // The subquery finds the highest movement id among the session's cashier-closing and
      // gaming-table-closing movements, and the join then reads that movement's status. With no
      // such movement MAX returns NULL, the join yields no row, and the method returns false.
      _sb.AppendLine(" SELECT   A.CGM_MOVEMENT_ID      ");
      _sb.AppendLine("        , A.CGM_STATUS           ");
      _sb.AppendLine("   FROM   CAGE_MOVEMENTS AS A    ");
      _sb.AppendLine("  INNER   JOIN (SELECT MAX(CGM_MOVEMENT_ID) AS CGM_MOVEMENT_ID                      ");
      _sb.AppendLine("                FROM   CAGE_MOVEMENTS                                               ");
      _sb.AppendLine("               WHERE   CGM_CASHIER_SESSION_ID = @pCashierSessionId                  ");
      _sb.AppendLine("                 AND   CGM_TYPE IN (@pFromCashierClosing, @pFromGamingTableClosing) ");
      _sb.AppendLine("               ) AS B ON A.CGM_MOVEMENT_ID = B.CGM_MOVEMENT_ID                      ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = CashierSessionId;
          _sql_cmd.Parameters.Add("@pFromCashierClosing", SqlDbType.Int).Value = (int)CageOperationType.FromCashierClosing;
          _sql_cmd.Parameters.Add("@pFromGamingTableClosing", SqlDbType.Int).Value = (int)CageOperationType.FromGamingTableClosing;

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            if (_reader.Read())
            {
              MovementId = _reader.GetInt64(0);
              Status = _reader.GetInt32(1);
            }
            else
            {
              return false;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }

      return true;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Init the Datatable structure
    //
    //  PARAMS:
    //      - INPUT:
    //          - DataTableCurrencies: 
    //      - OUTPUT:
    //
    // RETURNS:
    //
    //   NOTES: => This is a public method because it must be executed from bralavia gui and winup
    //
    public static DataTable CageAmountsInitTable()
    {
      // Column order matters: CreateCageMovement, InsertCageMovementToGUI and the drop-box methods
      // read these rows by position (1 CURRENCY_TYPE, 6 ISO_CODE, 8 DENOMINATION, 9 UN, 10 TOTAL,
      // 11 CAGE_CURRENCY_TYPE_ENUM, 12 CHIP_ID). New columns belong after CHIP_SET_ID. TOTAL is
      // text, so it may hold formatted amounts such as "(25.00)".
      return new DataTable { Columns ={
                            {"IMAGE", typeof(System.Drawing.Image) },
                            {"CURRENCY_TYPE", Type.GetType("System.String")}, 
                            {"DENOMINATION_SHOWED", Type.GetType("System.String")}, 
                            {"CHIP_NAME", Type.GetType("System.String")},
                            {"CHIP_DRAW", Type.GetType("System.String")},
                            {"COLOR", Type.GetType("System.Int32")},
                            {"ISO_CODE", Type.GetType("System.String")}, 
                            {"ALLOWED", Type.GetType("System.Boolean")},
                            {"DENOMINATION", Type.GetType("System.Decimal")},
                            {"UN", Type.GetType("System.Decimal")},
                            {"TOTAL", Type.GetType("System.String")},  
                            {"CAGE_CURRENCY_TYPE_ENUM", Type.GetType("System.Int32")},
                            {"CHIP_ID", Type.GetType("System.Int64")},
                            {"CHIP_SET_ID", Type.GetType("System.Int64")}
                      }
      };
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Add a row to the cage amounts Datatable
    //
    //  PARAMS:
    //      - INPUT:
    //          - DataTableCageAmounts: 
    //      - OUTPUT:
    //
    // RETURNS:
    //
    //   NOTES: => This is a public method because it must be executed from bralavia gui and winup
    //
    public static void CageAmountsPrepareRow(ref DataTable DataTableCageAmounts,
                                              Object Image,
                                              Object CaaColor,
                                              Object CaaIsoCode,
                                              Object CaaDenomination,
                                              Object CaaAllowed,
                                              Object CaaDenominationShowed,
                                              Object CaaCurrencyType,
                                              Object CaaCurrencyTypeEnum,
                                              Object CaaCurrencyChipName,
                                              Object CaaCurrencyChipDrawing,
                                              Object CaaUn,
                                              Object CaaTotal,
                                              Object CaaChipId,
                                              Object CaaChipSetId)
    {
      // Values are stored as given. Each must convert to its column's type, or the DataRow setter
      // throws. The row is appended to the caller's table.
      DataRow _dr = DataTableCageAmounts.NewRow();

      _dr["IMAGE"] = Image;
      _dr["COLOR"] = CaaColor;
      _dr["ISO_CODE"] = CaaIsoCode;
      _dr["DENOMINATION"] = CaaDenomination;
      _dr["CURRENCY_TYPE"] = CaaCurrencyType;
      _dr["ALLOWED"] = CaaAllowed;
      _dr["DENOMINATION_SHOWED"] = CaaDenominationShowed;
      _dr["UN"] = CaaUn;
      _dr["TOTAL"] = CaaTotal;
      _dr["CAGE_CURRENCY_TYPE_ENUM"] = CaaCurrencyTypeEnum;
      _dr["CHIP_NAME"] = CaaCurrencyChipName;
      _dr["CHIP_DRAW"] = CaaCurrencyChipDrawing;
      _dr["CHIP_ID"] = CaaChipId;
      _dr["CHIP_SET_ID"] = CaaChipSetId;

      DataTableCageAmounts.Rows.Add(_dr);
    } //CageAmountsPrepareRow

    //------------------------------------------------------------------------------
    // PURPOSE: Link the cashier terminal session with the default cage session.
    //
    //  PARAMS:
    //      - INPUT:
    //          - CSInfo: Information about the cashier session
    //          - Trx: SqlTransaction to do all database operations.
    //      - OUTPUT:
    //
    // RETURNS:
    //      TRUE ok, FALSE error
    //
    //   NOTES:
    //
    public static Boolean LinkTerminalWithCageSession(CashierSessionInfo CSInfo, SqlTransaction Trx)
    {
      Int64 _default_cage_session_id = 0;
      Int64 _cage_session_id = 0;

      // When the cage is disabled there is nothing to link, and that counts as success.
      if (!Misc_Database.IsCageEnabled())
      {
        return true;
      }

      // Terminal.DefaultCageSession: 0 links to the newest open session, 1 to the oldest, 2 to
      // none. Any other value is logged and treated like 2.
      _default_cage_session_id = GeneralParam.GetInt32("Cage", "Terminal.DefaultCageSession", 0);
      switch (_default_cage_session_id)
      {
        case 2:
          break;
        case 0:
          if (!GetCurrentCageSessionId(out _cage_session_id, true, Trx))
          {
            return false;
          }
          break;
        case 1:
          if (!GetCurrentCageSessionId(out _cage_session_id, false, Trx))
          {
            return false;
          }
          break;
        default:
          Log.Message("Unexpected Cage.Terminal.DefaultCageSession, defaulting to 2.");
          break;
      }

      Int64 _cage_movement_id;

      // GetCurrentCageSessionId returns true with 0 when no session is open. An empty cage
      // therefore leaves the terminal unlinked, and the method still succeeds.
      if (_cage_session_id != 0)
      {
        // The link is a ToGamingTable cage movement in OK status with no denominations, written in
        // Trx.
        if (!CreateCageMovement(_cage_session_id, CSInfo, CageOperationType.ToGamingTable, CageStatus.OK, -1, out _cage_movement_id, Trx))
        {
          Log.Error(String.Format("LinkCashierTerminalSessionWithCageSession. Error creating cage movement. Cage session id: {0}", _cage_session_id));

          return false;
        }
          
      }

      return true;
    }

    public static Boolean IsVirtualCashier(Int64 CashierSessionId)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      // Returns the CS_SESSION_BY_TERMINAL flag of the session. A missing session gives false, and
      // so does a NULL flag, because GetBoolean throws on it and the catch returns false.
      _sb.AppendLine("SELECT    CS_SESSION_BY_TERMINAL ");
      _sb.AppendLine("  FROM    CASHIER_SESSIONS ");
      _sb.AppendLine(" WHERE    CS_SESSION_ID = @pCashierSessionId ");

      try
      {
        using (DB_TRX _trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString()))
          {
            _sql_cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = CashierSessionId;

            using (SqlDataReader _sql_reader = _trx.ExecuteReader(_sql_cmd))
            {
              if (_sql_reader.Read())
              {
                return _sql_reader.GetBoolean(0);
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    } // IsVirtualCashier

    public static Boolean IsCashierSessionOpen(Int64 CashierSessionId, SqlTransaction Trx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      // Open means the row exists with no closing date. The status column is not checked here.
      _sb.AppendLine("SELECT    1                                    ");
      _sb.AppendLine("  FROM    CASHIER_SESSIONS                     ");
      _sb.AppendLine(" WHERE    CS_SESSION_ID = @pCashierSessionId   ");
      _sb.AppendLine("   AND    CS_CLOSING_DATE IS NULL              ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = CashierSessionId;

          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {
            return _sql_reader.Read();
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    } // IsCashierSessionOpen


    public static Boolean IsGamingTable(Int64 CashierSessionId)
    {
      using (DB_TRX _trx = new DB_TRX())
      {
        // The check gets its own DB_TRX.
        return IsGamingTable(CashierSessionId, _trx.SqlTransaction);
      }
    } // IsGamingTable

    public static Boolean IsGamingTable(Int64 CashierSessionId, SqlTransaction Trx)
    {
      StringBuilder _sb;

      // Session id 0 and a MultiSite center never count as gaming tables; the method returns
      // without querying.
      if (CashierSessionId == 0 || GeneralParam.GetBoolean("MultiSite", "IsCenter", false))
      {
        return false;
      }

      _sb = new StringBuilder();
      _sb.AppendLine("SELECT    TOP 1 GTS_GAMING_TABLE_SESSION_ID ");
      _sb.AppendLine("  FROM    GAMING_TABLES_SESSIONS ");
      _sb.AppendLine(" WHERE    GTS_CASHIER_SESSION_ID = @pCashierSessionId ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = CashierSessionId;
          Object _obj = _sql_cmd.ExecuteScalar();

          if (_obj != null && _obj != DBNull.Value)
          {
            // True when the cashier session has any gaming table session with a positive id.
            return (Int64)_obj > 0;
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    public static Boolean GetOpenOrDefaultCageSessionId(Int64 SessionId, out Int64 CageSessionId, DateTime GamingDay, SqlTransaction Trx, long UserId)
    {
      CageSessionId = 0;
      Boolean _is_collector = false;

      // Collector status only matters in gaming-hall mode with multicage enabled. Elsewhere every
      // user is treated as a non-collector.
      if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled() && GeneralParam.GetBoolean("Cage", "Multicage.Enabled", false))
      {
        _is_collector = WELVOLIA.CommonA.GamingHall.GamingHallBL.isCollector((int)UserId);
      }
      // The search runs in this order. First, reuse the cage session of the cashier session's
      // latest movement if it is still open. Next, take the default open session for the gaming
      // day, limited to the user's vault in multicage gaming-hall mode. Last, in auto mode or
      // local collection only, open a new session for a non-collector.
      if (!GetCageSessionIdFromCashierSessionId(SessionId, out CageSessionId, Trx) || !IsCageSessionOpen(CageSessionId, Trx))
      {
        if (!GetCageDefaultSessionId(GamingDay, out CageSessionId, Trx, UserId))
        {
          if (Cage.IsCageAutoMode() || WELVOLIA.CommonA.Misc.IsLocalCollection())
          {
            if (!_is_collector)
            {
              // The new session is named after today's short date string and opened for UserId in
              // Trx.
              if (!OpenCageSession(WGDB.Now.ToString("d") /*session name*/, WGDB.Now, (Int32)UserId, out CageSessionId, Trx))
              {
                return false;
              }
            }
            else
            {
              // A collector gets true without a new session. CageSessionId is left as the failed
              // default lookup left it, which is not a positive id.
              return true;
            }
          }
          else
          {
            // Outside auto mode and local collection, a missing session is a failure.
            return false;
          }
        }
      }
      return true;
    }
    public static Boolean GetOpenOrDefaultCageSessionId(Int64 SessionId, out Int64 CageSessionId, DateTime GamingDay, SqlTransaction Trx)
    {
      // UserId 0 skips the vault filter of the default lookup.
      return GetOpenOrDefaultCageSessionId(SessionId, out CageSessionId, GamingDay, Trx, 0);
    }

    public static Boolean OpenCageSession(String SessionName, DateTime WorkingDay, Int32 CurrentUser, out Int64 CageSessionId, SqlTransaction Trx)
    {

      // The vault is looked up first, in Trx, and is only used for the meters when gaming-hall
      // mode and multicage are both on.
      int _vaultId = GetVaultIdByUserId(CurrentUser, Trx);

      // The steps run in order in the caller's Trx: the session row, its meters, then an opening
      // cage movement. A false return after the first step leaves the earlier inserts in Trx, so
      // the caller has to roll back.
      if (!OpenCageSessionDB(SessionName, WorkingDay, CurrentUser, out CageSessionId, Trx))
      {
        Log.Error("OpenCageSession: Could not open cage session");
        return false;
      }
      if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled() && GeneralParam.GetBoolean("Cage", "Multicage.Enabled", false))
      {
        if (!CageMeters.OpenCage_CreateCageSessionMeters(CageSessionId, Trx, _vaultId))
        {
          Log.Error("OpenCageSession: Could not create cage session meters");
          return false;
        }
      }
      else
      {
        if (!CageMeters.OpenCage_CreateCageSessionMeters(CageSessionId, Trx))
        {
          Log.Error("OpenCageSession: Could not create cage session meters");
          return false;
        }
      }

      Int64 _cage_movement_id = 0;
      CashierSessionInfo _csi = new CashierSessionInfo();

      // The opening movement is attributed to the cashier session in
      // CommonCashierInformation.SessionId, not to CurrentUser.
      if (!Cashier.GetCashierSessionById(CommonCashierInformation.SessionId, out _csi, Trx))
      {
        Log.Error("OpenCageSession: Could not Get CashSessionInfo");
        return false;
      }

      // A FromCageOpen movement with FinishedOpenCloseCage status and no collection, amounts or
      // gaming table, so only the header row is inserted.
      if (!CreateCageMovement(CageSessionId,
                               _csi,
                               CageOperationType.FromCageOpen,  //Op Type
                               CageStatus.FinishedOpenCloseCage, //status
                               0,  //MoneyCollectionId
                               out _cage_movement_id, //movement id
                               null, //Cage Denomination
                               CASHIER_MOVEMENT.NOT_SET, //CASHIER_MOVEMENT cash_movement
                               0, //Gaming Table id
                               Trx))
      {
        Log.Error("OpenCageSession: Could not insert movements");
        return false;
      }

      return true;
    }

    public static Boolean OpenCageSessionDB(String SessionName, DateTime WorkingDay, Int32 CurrentUser, out Int64 CageSessionId, SqlTransaction SqlTrx, Int32 CageVaultId = 0)
    {
      StringBuilder _sb;
      SqlParameter _param_output;
      Boolean _result;
      DateTime _start_day_time = WELVOLIA.CommonA.Misc.TodayOpening();
      // The stored working day keeps WorkingDay's date but takes hour and minute from today's
      // opening time, with seconds zero. Any time on a day with an 08:30 opening is stored as that
      // day at 08:30:00.
      DateTime WorkingDayWithStartTimeDay = new DateTime(WorkingDay.Year, WorkingDay.Month, WorkingDay.Day, _start_day_time.Hour, _start_day_time.Minute, 0);
      CageSessionId = 0;
      _result = true;

      try
      {
        // In multicage mode an unspecified vault (0) is resolved from the user, which in turn
        // falls back to the default vault.
        if (GeneralParam.GetBoolean("Cage", "Multicage.Enabled", false) && CageVaultId == 0)
        {
          CageVaultId = GetVaultIdByUserId(CurrentUser, SqlTrx);
        }

        _sb = new StringBuilder();
        _sb.AppendLine(" INSERT INTO   CAGE_SESSIONS                        ");
        _sb.AppendLine("             ( CGS_OPEN_DATETIME                    ");
        _sb.AppendLine("             , CGS_OPEN_USER_ID                     ");
        _sb.AppendLine("             , CGS_SESSION_NAME                     ");
        _sb.AppendLine("             , CGS_WORKING_DAY                      ");
        // Multicage
        if (GeneralParam.GetBoolean("Cage", "Multicage.Enabled", false))
        {
          // The vault column and its parameter are both added under the same Multicage.Enabled
          // check.
          _sb.AppendLine("         , CGS_VAULT_ID                         ");
        }
        _sb.AppendLine("             )                                      ");
        _sb.AppendLine("      VALUES (                                      ");
        _sb.AppendLine("               @pOpenDateTime                       ");
        _sb.AppendLine("             , @pOpenUserId                         ");
        _sb.AppendLine("             , @pSessionName                        ");
        _sb.AppendLine("             , @pWorkingDay                         ");
        // Multicage
        if (GeneralParam.GetBoolean("Cage", "Multicage.Enabled", false))
        {
          _sb.AppendLine("             , @pCageVaultId                      ");
        }
        _sb.AppendLine("             )                                      ");
        // The new identity is returned through the @pCageSessionId output parameter.
        _sb.AppendLine("         SET   @pCageSessionId = SCOPE_IDENTITY()   ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pOpenUserId", SqlDbType.BigInt).Value = CurrentUser;
          _sql_cmd.Parameters.Add("@pOpenDateTime", SqlDbType.DateTime).Value = WGDB.Now;
          _sql_cmd.Parameters.Add("@pSessionName", SqlDbType.VarChar).Value = SessionName;
          _sql_cmd.Parameters.Add("@pWorkingDay", SqlDbType.DateTime).Value = WorkingDayWithStartTimeDay;
          // Multicage
          if (GeneralParam.GetBoolean("Cage", "Multicage.Enabled", false))
          {
            _sql_cmd.Parameters.Add("@pCageVaultId", SqlDbType.Int).Value = CageVaultId;
          }
          _param_output = _sql_cmd.Parameters.Add("@pCageSessionId", SqlDbType.BigInt);
          _param_output.Direction = ParameterDirection.Output;

          // False when the insert does not report one row, or when it throws; the error message is
          // logged.
          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            _result = false;
          }
          else
          {
            CageSessionId = (Int64)_param_output.Value;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error("cls_cage_control2 - OpenCageSessionDB" + _ex.Message);
        _result = false;
      }

      return _result;
    } // OpenCageSessionDB

    /// <summary>
    /// Get id vault to user
    /// </summary>
    public static int GetVaultIdByUserId(long currentUser, SqlTransaction sqlTrx)
    {
      int vaultId = 0;
      StringBuilder sb;

      try
      {
        sb = new StringBuilder();
        sb.AppendLine("SELECT ISNULL(GU_CAGE_VAULT_ID,0) AS GU_CAGE_VAULT_ID ");
        // The user id is written into the SQL as a number. A missing user or a NULL vault both
        // read as 0.
        sb.AppendLine($"FROM GUI_USERS WHERE GU_USER_ID = {currentUser}      ");

        using (SqlCommand sql_cmd = new SqlCommand(sb.ToString(), sqlTrx.Connection, sqlTrx))
        {
          object obj = sql_cmd.ExecuteScalar();

          if (!(obj is null) && !(obj == DBNull.Value))
          {
            vaultId = (int) obj;
          }
        }

        // 0 is replaced by the default vault. On an error the value reached so far is returned,
        // which can still be 0.
        if (vaultId == 0)
        {
          vaultId = GetDefaultVaultId(sqlTrx);
        }
      }
      catch (Exception ex)
      {
        Log.Message($"Method: GetVaultIdByUserId - Params: currentUser({currentUser})");
        Log.Exception(ex);
      }

      return vaultId;
    }

    /// <summary>
    /// Get id to vault default
    /// </summary>
    public static int GetDefaultVaultId(SqlTransaction sqlTrx)
    {
      int vaultId = 0;
      StringBuilder sb;

      try
      {
        sb = new StringBuilder();
        // Takes the first vault flagged CGVA_DEFAULT = 1. With no such vault ExecuteScalar returns
        // null, the int cast throws, and the catch logs it and returns 0.
        sb.AppendLine("SELECT TOP 1 ISNULL(CGVA_ID, 0) AS CGVA_ID    ");
        sb.AppendLine("FROM CAGE_VAULT WHERE CGVA_DEFAULT = 1        ");

        using (SqlCommand sql_cmd = new SqlCommand(sb.ToString(), sqlTrx.Connection, sqlTrx))
        {
          vaultId = (int) sql_cmd.ExecuteScalar();
        }
      }
      catch (Exception ex)
      {
        Log.Message("Method: GetDefaultVaultId");
        Log.Exception(ex);
      }

      return vaultId;
    }

    public static Boolean GetCageDefaultSessionId(out Int64 CageSessionId, SqlTransaction Trx, long UserId = 0)
    {
      // A MinValue gaming day means no day filter.
      return GetCageDefaultSessionId(DateTime.MinValue, out CageSessionId, Trx, UserId);
    }
    public static Boolean GetCageDefaultSessionId(DateTime GamingDay, out Int64 CageSessionId, SqlTransaction Trx, long UserId = 0)
    {
      StringBuilder _sb;
      Object _obj;
      Int32 _default_cage_session_id;
      Int32 _vaultId = 0;

      CageSessionId = 0;
      String _order;
      _order = "";
      _default_cage_session_id = CashierDefaultCageSession();

      // Parameter value 0 orders open sessions oldest first and 1 newest first. 2 appends no
      // direction, which SQL Server treats as ascending, so it behaves like 0. Any other value
      // also appends nothing.
      switch (_default_cage_session_id)
      {
        case 0: _order = " ASC"; break;
        case 1: _order = " DESC"; break;
        case 2: _order = ""; break;
      }
      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("          SELECT   TOP 1 CGS_CAGE_SESSION_ID          ");
        _sb.AppendLine("            FROM   CAGE_SESSIONS                      ");
        _sb.AppendLine("           WHERE   CGS_CLOSE_DATETIME IS NULL         ");
        // The day filter applies only when gaming days are enabled and a real day is given. The
        // same condition adds the parameter below.
        if (WELVOLIA.CommonA.Misc.IsGamingDayEnabled() && GamingDay != DateTime.MinValue)
        {
          _sb.AppendLine("           AND   CGS_WORKING_DAY = @pWorkingDay     ");
        }
        // In gaming-hall multicage mode with a known user, only sessions of the user's vault are
        // considered. The vault id is written as a literal.
        if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled() && GeneralParam.GetBoolean("Cage", "Multicage.Enabled", false) && UserId>0)
        {
          _vaultId = GetVaultIdByUserId(UserId, Trx);
          _sb.AppendLine(string.Format("             AND CGS_VAULT_ID = {0}", _vaultId));
        }
        _sb.AppendLine("        ORDER BY   CGS_OPEN_DATETIME" + _order);

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          if (WELVOLIA.CommonA.Misc.IsGamingDayEnabled() && GamingDay != DateTime.MinValue)
            _sql_cmd.Parameters.Add("@pWorkingDay", SqlDbType.DateTime).Value = GamingDay;

          _obj = _sql_cmd.ExecuteScalar();

          if (_obj != null && _obj != DBNull.Value)
          {
            CageSessionId = (Int64)_obj;

            // True only for a positive id. An empty result leaves 0 and returns false.
            return (CageSessionId > 0);

          }
        }
      }
      catch (System.Data.SqlClient.SqlException _sql_ex)
      {
        // SQL errors numbered -2 are not logged. Every error still returns false.
        if (_sql_ex.Number != -2)
        {
          Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number + ". " + _sql_ex.Message + " *** Details: \r\n" + _sql_ex.StackTrace + "\r\n");
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // GetCageDefaultSessionId

    /// <summary>
    /// Update CageMovement status
    /// </summary>
    /// <param name="CageMovementId">0 to update latest one movement from last cashier session</param>
    /// <param name="Status"></param>
    /// <param name="UserId"></param>
    /// <param name="CashierSessionId">Only when CageMovementId=0 - it will update lastest movement from this cashier session</param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public static Boolean UpdateCageMovementStatus(Int64 CageMovementId,
                                                   CageStatus Status,
                                                   Int64 UserId,
                                                   Int64 CashierSessionId,
                                                   SqlTransaction Trx)
    {
      StringBuilder _sb;
      StringBuilder _sb_fields;
      bool _result = true;

      _sb = new StringBuilder();
      _sb_fields = new StringBuilder();

      // Cancelling also records who cancelled and when. These SET lines are inserted into
      // whichever UPDATE is built below.
      if (Status == CageStatus.Canceled)
      {
        _sb_fields.AppendLine("       , CGM_CANCELLATION_USER_ID = @pUserCageIdLastModification  ");
        _sb_fields.AppendLine("       , CGM_CANCELLATION_DATETIME = @pDateTimeLastModification   ");
      }

      // With id 0, the SQL itself finds the newest movement (highest id) of the cashier session
      // and updates it only if it is a RequestOperation. Outside auto mode it must also still have
      // status 0.
      if (CageMovementId == 0)
      {
        _sb.AppendLine(" DECLARE @cgm_type AS INT");
        _sb.AppendLine(" DECLARE @cgm_status AS INT");
        _sb.AppendLine(" DECLARE @cgm_cage_movement_id AS BIGINT");
        _sb.AppendLine("  SELECT   TOP 1");
        _sb.AppendLine("           @cgm_cage_movement_id = CGM_MOVEMENT_ID");
        _sb.AppendLine("         , @cgm_type = CGM_TYPE");
        _sb.AppendLine("         , @cgm_status = CGM_STATUS");
        _sb.AppendLine("    FROM   CAGE_MOVEMENTS");
        _sb.AppendLine("   WHERE   CGM_CASHIER_SESSION_ID = @CashierSessionId");
        _sb.AppendLine("ORDER BY   CGM_MOVEMENT_ID DESC");
        // The IF guards only the single UPDATE statement that follows it.
        if (IsCageAutoMode())
        {
          _sb.AppendLine("IF  @cgm_type = " + (int)CageOperationType.RequestOperation + " ");
        }
        else
        {
          _sb.AppendLine("IF  @cgm_type = " + (int)CageOperationType.RequestOperation + " AND @cgm_status = 0");
        }
        _sb.AppendLine("  UPDATE   CAGE_MOVEMENTS");
        _sb.AppendLine("     SET   CGM_STATUS = @pStatus");
        _sb.AppendLine(_sb_fields.ToString());
        _sb.AppendLine("   WHERE   CGM_MOVEMENT_ID = @cgm_cage_movement_id");
      }
      else
      {
        _sb.AppendLine("  UPDATE   CAGE_MOVEMENTS");
        _sb.AppendLine("     SET   CGM_STATUS = @pStatus");
        _sb.AppendLine(_sb_fields.ToString());
        _sb.AppendLine("   WHERE   CGM_MOVEMENT_ID = @pMovementId");
      }

      // Appended to both forms, so a movement already cancelled is never changed again, and the
      // call then reports false.
      _sb.AppendLine("     AND   CGM_STATUS <> @pCanceledStatus");

      // Delete Pending movements
      if (CageMovementId == 0 && Status == CageStatus.Canceled)
      {
        // For a cancel by cashier session, the found movement's pending row is deleted too.
        // NOCOUNT ON keeps that delete's count out of ExecuteNonQuery, so the result still
        // reflects only the UPDATE.
        _sb.AppendLine(" SET NOCOUNT ON");
        _sb.AppendLine(" DELETE FROM CAGE_PENDING_MOVEMENTS WHERE CPM_MOVEMENT_ID = @cgm_cage_movement_id ");
        _sb.AppendLine(" SET NOCOUNT OFF");
      }
      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          // Parameters
          _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = Status;
          _sql_cmd.Parameters.Add("@pCanceledStatus", SqlDbType.Int).Value = CageStatus.Canceled;
          _sql_cmd.Parameters.Add("@pMovementId", SqlDbType.BigInt).Value = CageMovementId;
          _sql_cmd.Parameters.Add("@pUserCageIdLastModification", SqlDbType.BigInt).Value = UserId;
          _sql_cmd.Parameters.Add("@pDateTimeLastModification", SqlDbType.DateTime).Value = WGDB.Now;
          _sql_cmd.Parameters.Add("@CashierSessionId", SqlDbType.BigInt).Value = CashierSessionId;

          // True only when exactly one movement row changed. A skipped IF, or an exception, which
          // is not logged, gives false.
          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            _result = false;
          }
        }
      }
      catch
      {
        _result = false;
      }

      return _result;
    } // UpdateCageMovementStatus


    public static Int64 GetAccountOperatioByCageMovement(Int64 CageMovmentId, SqlTransaction SqlTrx)
    {
      StringBuilder _sb = new StringBuilder();
      Object _obj;
      // Follows cage movement to CAGE_CASHIER_MOVEMENT_RELATION, then to the cashier movement,
      // then to the account operation, and reads the first operation id. Exceptions are not caught
      // here.
      _sb.AppendLine("SELECT   AO_OPERATION_ID");
      _sb.AppendLine("FROM   ACCOUNT_OPERATIONS");
      _sb.AppendLine("INNER JOIN   CASHIER_MOVEMENTS ON AO_OPERATION_ID = CAShier_movements.cm_operation_id");
      _sb.AppendLine("INNER JOIN   CAGE_CASHIER_MOVEMENT_RELATION ON CAGE_CASHIER_MOVEMENT_RELATION.CM_MOVEMENT_ID = CASHIER_MOVEMENTS.CM_MOVEMENT_ID");
      _sb.AppendLine("INNER JOIN   CAGE_MOVEMENTS ON CAGE_MOVEMENTS.CGM_MOVEMENT_ID = CAGE_CASHIER_MOVEMENT_RELATION.CGM_MOVEMENT_ID");
      _sb.AppendLine("WHERE   CAGE_CASHIER_MOVEMENT_RELATION.CGM_MOVEMENT_ID = @pCageMovementId");

      using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
      {
        _sql_cmd.Parameters.Add("@pCageMovementId", SqlDbType.BigInt).Value = CageMovmentId;
        _obj = _sql_cmd.ExecuteScalar();

        // No row, or an id of 0, is reported as -1.
        if (_obj == null || (Int64)_obj == 0)
        {
          _obj = (Int64)(-1);
        }
      }
      return (Int64)_obj;

    }


    public static Int64 GetCageMovementByAccountOperation(Int64 AccountOperationID, SqlTransaction SqlTrx)
    {
      StringBuilder _sb = new StringBuilder();
      Object _obj;
      // The reverse path, from an account operation to the first related cage movement, with the
      // same -1 convention and no exception handling.
      _sb.AppendLine("SELECT  CAGE_MOVEMENTS.CGM_MOVEMENT_ID                                                                                           ");
      _sb.AppendLine("FROM   ACCOUNT_OPERATIONS                                                                                                        ");
      _sb.AppendLine("INNER JOIN   CASHIER_MOVEMENTS ON AO_OPERATION_ID = CAShier_movements.cm_operation_id                                            ");
      _sb.AppendLine("INNER JOIN   CAGE_CASHIER_MOVEMENT_RELATION ON CAGE_CASHIER_MOVEMENT_RELATION.CM_MOVEMENT_ID = CASHIER_MOVEMENTS.CM_MOVEMENT_ID  ");
      _sb.AppendLine("INNER JOIN   CAGE_MOVEMENTS ON CAGE_MOVEMENTS.CGM_MOVEMENT_ID = CAGE_CASHIER_MOVEMENT_RELATION.CGM_MOVEMENT_ID                   ");
      _sb.AppendLine("WHERE  ACCOUNT_OPERATIONS.AO_OPERATION_ID = @pAccountOperationID                                                                 ");

      using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
      {
        _sql_cmd.Parameters.Add("@pAccountOperationID", SqlDbType.BigInt).Value = AccountOperationID;
        _obj = _sql_cmd.ExecuteScalar();

        if (_obj == null || (Int64)_obj == 0)
        {
          _obj = (Int64)(-1);
        }
      }

      return (Int64)_obj;
    }

    public static Boolean GetCageMovementStatusByAccountOperation(Int64 AccountOperationID, out Int64 CageMovementId, out CageStatus Status, SqlTransaction SqlTrx)
    {
      StringBuilder _sb = new StringBuilder();
      CageMovementId = 0;
      Status = CageStatus.OK;
      try
      {
        // Reads the first related cage movement and its status. Errors are logged by message only
        // and give false with the defaults 0 and OK.
        _sb.AppendLine("    SELECT   CAGE_MOVEMENTS.CGM_MOVEMENT_ID                                                                                           ");
        _sb.AppendLine("           , CAGE_MOVEMENTS.CGM_STATUS                                                                                                ");
        _sb.AppendLine("      FROM   ACCOUNT_OPERATIONS                                                                                                       ");
        _sb.AppendLine("INNER JOIN   CASHIER_MOVEMENTS ON AO_OPERATION_ID = CAShier_movements.cm_operation_id                                                 ");
        _sb.AppendLine("INNER JOIN   CAGE_CASHIER_MOVEMENT_RELATION ON CAGE_CASHIER_MOVEMENT_RELATION.CM_MOVEMENT_ID = CASHIER_MOVEMENTS.CM_MOVEMENT_ID       ");
        _sb.AppendLine("INNER JOIN   CAGE_MOVEMENTS ON CAGE_MOVEMENTS.CGM_MOVEMENT_ID = CAGE_CASHIER_MOVEMENT_RELATION.CGM_MOVEMENT_ID                        ");
        _sb.AppendLine("     WHERE   ACCOUNT_OPERATIONS.AO_OPERATION_ID = @pAccountOperationID                                                                ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pAccountOperationID", SqlDbType.BigInt).Value = AccountOperationID;
          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            if (_reader.Read())
            {
              CageMovementId = _reader.GetInt64(0);
              Status = (CageStatus)_reader.GetInt32(1);
            }
          }
        }

        // True only when a positive movement id was found.
        if (CageMovementId > 0)
        {
          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Error(_ex.Message);
      }

      return false;
    }
    //------------------------------------------------------------------------------
    // PURPOSE: Check if Exists any request pending.
    //
    //  PARAMS:
    //      - INPUT:
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      - TRUE the user has to wait for a request is done
    //      - FALSE go ahead
    //
    //   NOTES:
    public static Boolean IsMoneyRequestPending()
    {
      // True when any movement has status 200, or is a RequestOperation still in status 0, across
      // all vaults. The query runs through its own DB_TRX.
      if (CheckPendingMovements(PENDING_CUSTOMER_MOVEMENTS).Rows.Count > 0)
      {
        return true;
      }

      return false;
    } // IsMoneyRequestPending

    public static DataTable CheckPendingMovements(Int16 MovType)
    {
      // Vault 0 turns the vault filter off.
      return CheckPendingMovements(MovType, 0);
    }
    public static DataTable CheckPendingMovements(Int16 MovType, int VaultId)
    {
      StringBuilder _sb;
      DataTable _dt;

      _dt = new DataTable();

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("   SELECT  CGM_MOVEMENT_ID                                  ");
        _sb.AppendLine("          ,CGM_CAGE_SESSION_ID                              ");
        _sb.AppendLine("          ,CGM_TYPE                                         ");
        _sb.AppendLine("     FROM  CAGE_MOVEMENTS                                   ");
        // The join to CAGE_SESSIONS, which supplies the vault column, is added only under the same
        // gaming-hall, multicage and positive-vault condition as the vault filter below.
        if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled() && GeneralParam.GetBoolean("Cage", "Multicage.Enabled", false) && VaultId>0)
        {
          _sb.AppendLine("    INNER JOIN CAGE_SESSIONS ON CGS_CAGE_SESSION_ID = CGM_CAGE_SESSION_ID");
        }
        switch (MovType)
        {
          case PENDING_CAGE_MOVEMENTS:
            _sb.AppendLine("    WHERE  ((CGM_STATUS = @pStatusSent AND CGM_TYPE = @pRequestOp)");
            _sb.AppendLine("    OR (CGM_STATUS = @pStatusSent AND CGM_TYPE IN (@pFromCashier, @pFromGamingTable, @pFromCashierClosing, @pFromGamingTableClosing, @pFromGamingTableDropbox, @pFromGamingTableDropboxWithExpected, @pFromCashierTips, @pFromGamingTableTips, @pFromGamingTableTax)))");
            break;

          case PENDING_CUSTOMER_MOVEMENTS:
            // Status 200 movements of any type, plus RequestOperation movements still in status 0.
            _sb.AppendLine("    WHERE  (CGM_STATUS IN (200) OR (CGM_STATUS = 0 AND CGM_TYPE = @pRequestOp))");
            break;

          case PENDING_IN_PROGRESS_MOVEMENTS:
            _sb.AppendLine("    WHERE  (CGM_STATUS = 0 AND CGM_TYPE IN (@pFromCashier, @pFromGamingTable, @pFromCashierClosing, @pFromGamingTableClosing, @pFromGamingTableDropbox, @pFromGamingTableDropboxWithExpected, @pFromCashierTips, @pFromGamingTableTips, @pFromGamingTableTax))");
            break;

          // ALL adds no WHERE clause, so every cage movement is returned unless the vault filter
          // applies.
          case ALL:
            break;
        }

        // Multicage
        if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled() && GeneralParam.GetBoolean("Cage", "Multicage.Enabled", false) && VaultId > 0)
        {
          // ALL produced no WHERE clause, so the vault filter opens one. For the other selectors
          // it extends the existing clause with AND.
          if (MovType == ALL)
          {
            _sb.AppendLine(string.Format("    WHERE CGS_VAULT_ID = {0}", VaultId));
          }
          else
          {
            _sb.AppendLine(string.Format("    AND CGS_VAULT_ID = {0}", VaultId));
          }
        }
        // Newest first. The movement id breaks ties between movements with the same datetime.
        _sb.AppendLine(" ORDER BY  CGM_MOVEMENT_DATETIME DESC, CGM_MOVEMENT_ID DESC ");

        using (DB_TRX _trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _trx.SqlTransaction.Connection, _trx.SqlTransaction))
          {
            // Every parameter is added whatever the filter. SQL Server ignores the ones the text
            // does not reference.
            _sql_cmd.Parameters.Add("@pRequestOp", SqlDbType.BigInt).Value = CageOperationType.RequestOperation;
            _sql_cmd.Parameters.Add("@pFromCashier", SqlDbType.BigInt).Value = CageOperationType.FromCashier;
            _sql_cmd.Parameters.Add("@pFromGamingTable", SqlDbType.Int).Value = CageOperationType.FromGamingTable;
            _sql_cmd.Parameters.Add("@pFromCashierClosing", SqlDbType.Int).Value = CageOperationType.FromCashierClosing;
            _sql_cmd.Parameters.Add("@pFromGamingTableClosing", SqlDbType.Int).Value = CageOperationType.FromGamingTableClosing;
            _sql_cmd.Parameters.Add("@pFromGamingTableDropbox", SqlDbType.Int).Value = CageOperationType.FromGamingTableDropbox;
            _sql_cmd.Parameters.Add("@pFromGamingTableDropboxWithExpected", SqlDbType.Int).Value = CageOperationType.FromGamingTableDropboxWithExpected;
            _sql_cmd.Parameters.Add("@pFromCashierTips", SqlDbType.Int).Value = CageOperationType.FromCashierTips;
            _sql_cmd.Parameters.Add("@pFromGamingTableTips", SqlDbType.Int).Value = CageOperationType.FromGamingTableTips;
            _sql_cmd.Parameters.Add("@pFromGamingTableTax", SqlDbType.Int).Value = CageOperationType.FromGamingTableTax;
            _sql_cmd.Parameters.Add("@pStatusSent", SqlDbType.Int).Value = CageStatus.Sent;

            using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
            {
              _dt.Load(_sql_reader);
            }
          }
        }
      }
      catch (Exception _ex)
      {
        // Errors are logged and an empty table is returned, which callers such as
        // IsMoneyRequestPending read as nothing pending.
        Log.Exception(_ex);
      }

      return _dt;
    } // CheckPendingMovements

    public static DateTime GetCageSessionWorkingDayById(Int64 CageSessionId, SqlTransaction Trx)
    {
      String _error_str = String.Empty;
      DateTime _previous_day;
      Object _obj;

      // MinValue signals a missing session or a NULL working day. Exceptions are not caught here.
      _previous_day = DateTime.MinValue;

      using (SqlCommand _sql_cmd = new SqlCommand(
                                 " SELECT   CGS_WORKING_DAY                                 " +
                                 "   FROM   CAGE_SESSIONS                                  " +
                                 "  WHERE   CGS_CAGE_SESSION_ID  = @pCageSessionId       ", Trx.Connection, Trx))
      {
        _sql_cmd.Parameters.Add("@pCageSessionId", SqlDbType.BigInt).Value = CageSessionId;
        _obj = _sql_cmd.ExecuteScalar();

        if (_obj != null && _obj != DBNull.Value)
        {
          _previous_day = (DateTime)_obj;
        }
      }

      return _previous_day;
    }


    //------------------------------------------------------------------------------
    // PURPOSE: Check that current business day of cage is same as the cashier session
    //
    //  PARAMS:
    //      - INPUT:
    //          - CageSessionId: Id of the cage session
    //          - UserId: Id of the user (or terminal)
    //      - OUTPUT:
    //
    // RETURNS:
    //      TRUE = same day
    //      FALSE = different day
    //
    //   NOTES:
    public static Boolean CheckSameGamingDay(Int64 CageSessionId, Int32 UserId, SqlTransaction Trx)
    {
      // UserId is matched against the session user column, not the terminal.
      return CheckSameGamingDay(CageSessionId, UserId, false, Trx);
    } // CheckSameGamingDay

    public static Boolean CheckSameGamingDay(Int64 CageSessionId, Int32 UserId, Boolean IsTerminal, SqlTransaction Trx)
    {
      DateTime _previous_day;

      _previous_day = GetCageSessionWorkingDayById(CageSessionId, Trx);
      // A cage session with no known working day never counts as the same day.
      if (_previous_day == DateTime.MinValue)
      {
        return false;
      }

      return CheckSameGamingDay(_previous_day, UserId, IsTerminal, Trx);
    }

    public static Boolean CheckSameGamingDay(DateTime GamingDay, Int32 UserId, SqlTransaction Trx)
    {
      // UserId is matched as a user id.
      return CheckSameGamingDay(GamingDay, UserId, false, Trx);
    } // CheckSameGamingDay
    public static Boolean CheckSameGamingDay(DateTime GamingDay, Int32 UserId, Boolean IsTerminal, SqlTransaction Trx)
    {
      String _strSQL = String.Empty;
      DateTime _date = DateTime.MinValue;
      Object _value;

      _strSQL = " SELECT   CS_GAMING_DAY "
              + "   FROM   CASHIER_SESSIONS "
              + "  WHERE   CS_STATUS  = @pStatusOpen ";

      // IsTerminal switches the match from the session's user to its cashier terminal column.
      if (!IsTerminal)
      {
        _strSQL += "    AND   CS_USER_ID = @pId ";
      }
      else
      {
        _strSQL += "    AND   CS_CASHIER_ID = @pId ";
      }

      using (SqlCommand _sql_cmd = new SqlCommand(_strSQL, Trx.Connection, Trx))
      {
        _sql_cmd.Parameters.Add("@pStatusOpen", SqlDbType.Int).Value = CASHIER_SESSION_STATUS.OPEN;
        _sql_cmd.Parameters.Add("@pId", SqlDbType.Int).Value = UserId;

        _value = _sql_cmd.ExecuteScalar();

        if (_value != null && _value != DBNull.Value)
        {
          // Exact DateTime equality, so the times must match as well as the dates.
          if ((DateTime)_value == GamingDay)
          {
            return true;
          }

          return false;
        }
      }

      // No open cashier session for the id counts as the same day, so the check never blocks when
      // there is nothing to compare.
      return true;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Check if there are opened cashier sessions in the provided gaming day.
    //
    //  PARAMS:
    //      - INPUT:
    //          - Date: Reference gaming day.
    //      - OUTPUT:
    //
    // RETURNS:
    //      TRUE = There are opened cahier sessions for the gaming day.
    //      FALSE = There are no opened cahier sessions for the gaming day.
    //
    //   NOTES:
    public static Boolean GamingDayHasOpenedCashierSessions(DateTime GamingDay)
    {
      String _strSQL = String.Empty;
      DateTime _date = DateTime.MinValue;

      // Requires OPEN status, no closing date and exactly this gaming day. The query uses its own
      // DB_TRX and returns false on an error.
      _strSQL = " SELECT   TOP 1 CS_SESSION_ID "
              + "   FROM   CASHIER_SESSIONS "
              + "  WHERE   CS_STATUS  = @pStatusOpen "
              + "    AND   CS_CLOSING_DATE IS NULL "
              + "    AND   CS_GAMING_DAY = @pGamingDay ";

      try
      {
        using (DB_TRX _trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_strSQL, _trx.SqlTransaction.Connection, _trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pStatusOpen", SqlDbType.Int).Value = CASHIER_SESSION_STATUS.OPEN;
            _sql_cmd.Parameters.Add("@pGamingDay", SqlDbType.DateTime).Value = GamingDay;

            Object _value = _sql_cmd.ExecuteScalar();

            return _value != null && _value != DBNull.Value;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // GamingDayHasOpenedCashierSessions

    //------------------------------------------------------------------------------
    // PURPOSE: Get deposit expected.
    //
    //  PARAMS:
    //      - INPUT:
    //          - Date: you can get deposit expected from a concrete day.
    //
    //      - OUTPUT:
    //          - DepositExpected: total of the national currency denominations.
    //
    // RETURNS:
    //      - TRUE if there is a total, FALSE otherwise.
    //
    //   NOTES:
    public static Boolean GetTotalDepositExpected(out Decimal DepositExpected, DateTime Day, SqlTransaction SqlTrx, String filterVenues = "")
    {
      Boolean _result;
      StringBuilder _sb;
      Object _obj;
      List<String> _venues;

      _result = false;
      DepositExpected = 0;
      _venues = new List<String>();

      try
      {
        _sb = new StringBuilder();
        // Sums quantity × denomination over the details of type-0 cage movements made on the given
        // calendar day. Only positive quantities, non-chip types and the national ISO code count.
        // For example, 3 × 20 + 2 × 50 gives 160.
        _sb.AppendLine("SELECT   SUM(CMD_QUANTITY * CMD_DENOMINATION) AS TOTAL_ISO_NATIONAL                     ");
        _sb.AppendLine("  FROM   CAGE_MOVEMENT_DETAILS                                                          ");
        _sb.AppendLine(" WHERE   CMD_MOVEMENT_ID                                                                ");
        _sb.AppendLine("    IN   (SELECT  CGM_MOVEMENT_ID                                                       ");
        _sb.AppendLine("            FROM  CAGE_MOVEMENTS                                                        ");
        _sb.AppendLine("           WHERE  CGM_TYPE = 0                                                          ");
        // Venues come as a comma-separated list. Each one is trimmed of spaces and single quotes
        // and bound as @pVenue0, @pVenue1, and so on, so "'A', 'B'" becomes A and B. The
        // movement's cashier terminal must have a session in one of those venues.
        if (!String.IsNullOrEmpty(filterVenues))
        {
          String[] _venue_params;

          foreach (String _venue in filterVenues.Split(','))
          {
            _venues.Add(_venue.Trim().Trim('\''));
          }

          _venue_params = new String[_venues.Count];
          for (Int32 _idx = 0; _idx < _venues.Count; _idx++)
          {
            _venue_params[_idx] = "@pVenue" + _idx;
          }

          _sb.AppendLine("            AND CGM_TERMINAL_CASHIER_ID IN(");
          _sb.AppendLine("            SELECT CS_CASHIER_ID FROM CASHIER_SESSIONS WHERE CS_VENUE_ID IN (" + String.Join(", ", _venue_params) + "))");
        }
        // Style 112 turns the movement datetime into yyyymmdd text, which is compared with Day in
        // the same format, so the time of day is ignored.
        _sb.AppendLine("            AND  convert(varchar, cgm_movement_datetime, 112) = @pDay)                 ");
        _sb.AppendLine("   AND   CMD_QUANTITY > 0                                                               ");
        _sb.AppendLine("   AND   CMD_CAGE_CURRENCY_TYPE NOT IN (@pChipsRe, @pChipsNR, @pChipsColor)             ");
        _sb.AppendLine("   AND   CMD_ISO_CODE = @pCurrencyCode                                                  ");

        // The same _venues list drives the parameter names here and in the SQL above, so the two
        // always line up.
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pDay", SqlDbType.NVarChar).Value = Day.ToString("yyyyMMdd");
          _sql_cmd.Parameters.Add("@pCurrencyCode", SqlDbType.NVarChar).Value = GeneralParam.GetString("RegionalOptions", "CurrencyISOCode");
          _sql_cmd.Parameters.Add("@pChipsRe", SqlDbType.Int).Value = CageCurrencyType.ChipRedimible;
          _sql_cmd.Parameters.Add("@pChipsNR", SqlDbType.Int).Value = CageCurrencyType.ChipNoRedimible;
          _sql_cmd.Parameters.Add("@pChipsColor", SqlDbType.Int).Value = CageCurrencyType.ChipGeneric;
          for (Int32 _idx = 0; _idx < _venues.Count; _idx++)
          {
            _sql_cmd.Parameters.Add("@pVenue" + _idx, SqlDbType.NVarChar).Value = _venues[_idx];
          }
          _obj = _sql_cmd.ExecuteScalar();
        }

        // SUM over no rows is NULL, which returns false with DepositExpected 0.
        if (_obj != null && _obj != DBNull.Value)
        {
          DepositExpected = (Decimal)_obj;
          _result = true;
        }
        else
        {
          _result = false;
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return _result;
    } // GetTotalDepositExpected

    /// <summary>
    /// Delete from cage pending movement
    /// </summary>
    public static Boolean DeleteFromPendingMovement(long movementID, SqlTransaction sqlTrx)
    {
      bool result = true;
      StringBuilder sb;
      sb = new StringBuilder();

      sb.AppendLine("DELETE FROM    CAGE_PENDING_MOVEMENTS ");
      sb.AppendLine("      WHERE    CPM_MOVEMENT_ID = @pMovementId ");

      using (SqlCommand sql_cmd = new SqlCommand(sb.ToString(), sqlTrx.Connection, sqlTrx))
      {
        sql_cmd.Parameters.Add("@pMovementId", SqlDbType.BigInt).Value = movementID;
        try
        {
          // True only when exactly one pending row was deleted. A movement with no pending row
          // gives false.
          if (sql_cmd.ExecuteNonQuery() != 1)
          {
            result = false;
          }
        }
        catch (Exception ex)
        {
          Log.Exception(ex);
          result = false;
        }
      }

      return result;
    }


    public static Boolean UpdateCageStock(long cageMovementId, SqlTransaction sqlTrx)
    {
      DataTable dt;
      // Reads the movement's details in sqlTrx and applies each one to stock with a statement
      // built per row. The first failing row stops the loop and returns false, leaving earlier
      // updates in sqlTrx.
      if (!GetCageMovementDetails(cageMovementId, out dt, sqlTrx))
      {
        return false;
      }

      foreach (DataRow row in dt.Rows)
      {
        var strQuery = WELVOLIA.Common.MexicoRoute.CageStock.GetSqlCommandUpdateCageStock(((CurrencyExchangeType) row["CMD_CAGE_CURRENCY_TYPE"])
            .IsCurrencyExchangeTypeChips(), (decimal) row["CMD_DENOMINATION"], CageOperationType.ToGamingTable, true, 0); // this op type makes the sql statement include chips

        if (!ExecuteUpdateCageStock(row, strQuery, sqlTrx))
        {
          return false;
        }
      }

      return true; 
    }

    private static Boolean ExecuteUpdateCageStock(DataRow row,string strQuery, SqlTransaction sqlTrx)
    {
      var resultBool = false;
      try
      {
        using (SqlCommand sql_cmd = new SqlCommand(strQuery, sqlTrx.Connection, sqlTrx))
        {
          // Color, name and drawing get neutral values (-1 and empty strings). A missing chip id
          // becomes 0.
          sql_cmd.Parameters.Add("@pISOCode", SqlDbType.NVarChar, 3).Value = row["CMD_ISO_CODE"];
          sql_cmd.Parameters.Add("@pISOType", SqlDbType.Int).Value = row["CMD_CAGE_CURRENCY_TYPE"];
          sql_cmd.Parameters.Add("@pColor", SqlDbType.Int).Value = (-1);
          sql_cmd.Parameters.Add("@pName", SqlDbType.NVarChar, 50).Value = String.Empty;
          sql_cmd.Parameters.Add("@pDrawing", SqlDbType.NVarChar, 50).Value = String.Empty;
          sql_cmd.Parameters.Add("@pChipId", SqlDbType.BigInt).Value = row.IsNull("CMD_CHIP_ID") ? 0 : row["CMD_CHIP_ID"];

          // Quantities are negated to take the stock back. A detail stored with quantity -100 is
          // swapped back: its -100 goes to @pDenomination with Bill type, and the negated
          // denomination goes to @pQuantity. Quantity -100 with denomination 250 gives
          // denomination -100 and quantity -250. Otherwise quantity 4 of denomination 20 gives
          // quantity -4 of 20.
          if ((int) row["CMD_QUANTITY"] == -100)
          {
            sql_cmd.Parameters.Add("@pCurrencyType", SqlDbType.Int).Value =
              0; // Bill type by default
            sql_cmd.Parameters.Add("@pDenomination", SqlDbType.Money).Value = row["CMD_QUANTITY"];
            sql_cmd.Parameters.Add("@pQuantity", SqlDbType.Decimal).Value =
              (decimal.Parse(row["CMD_DENOMINATION"].ToString()) * -1);
          }
          else
          {
            sql_cmd.Parameters.Add("@pCurrencyType", SqlDbType.Int).Value = row["CMD_CAGE_CURRENCY_TYPE"];
            sql_cmd.Parameters.Add("@pDenomination", SqlDbType.Money).Value = row["CMD_DENOMINATION"];
            sql_cmd.Parameters.Add("@pQuantity", SqlDbType.Decimal).Value =
              (decimal.Parse(row["CMD_QUANTITY"].ToString()) * -1);
          }

          
          // The affected row count is not checked; only an exception makes the result false.
          sql_cmd.ExecuteNonQuery();
          resultBool = true;
        }
      }
      catch (Exception ex)
      {
        resultBool = false;
        Log.Exception(ex);
      }
      return resultBool;
    }

    /// <summary>
    /// Get details from a cage movement to update cage stock when cancel operation
    /// </summary>
    public static Boolean GetCageMovementDetails(long cageMovementId, out DataTable dt, SqlTransaction sqlTrx)
    {
      dt = new DataTable();
      StringBuilder sb;
      try
      {
        // Returns true with an empty table when the movement has no details. False only on an
        // error, with dt left empty.
        sb = new StringBuilder();
        sb.AppendLine("SELECT                                  ");
        sb.AppendLine("    CMD_QUANTITY                        ");
        sb.AppendLine("  , CMD_DENOMINATION                    ");
        sb.AppendLine("  , CMD_ISO_CODE                        ");
        sb.AppendLine("  , CMD_CHIP_ID                         ");
        sb.AppendLine("  , CMD_CAGE_CURRENCY_TYPE              ");
        sb.AppendLine("FROM CAGE_MOVEMENT_DETAILS              ");
        sb.AppendLine("WHERE CMD_MOVEMENT_ID = @pMovementId    ");

        using (SqlCommand sql_cmd = new SqlCommand(sb.ToString(), sqlTrx.Connection, sqlTrx))
        {
          sql_cmd.Parameters.Add("@pMovementId", SqlDbType.BigInt).Value = cageMovementId;

          using (SqlDataAdapter da = new SqlDataAdapter(sql_cmd))
          {
            da.Fill(dt);
          }
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    public static CageStatus[] CageMovementsCollectedStatusList()
    {
      // Statuses that count as collected. GetCageMovementsCollectedStatusListToString turns them
      // into a comma-separated list of their integer values for SQL IN clauses.
      return new CageStatus[]{ CageStatus.OK, CageStatus.CashierDifferences, CageStatus.CashierOK };
    }
    public static String GetCageMovementsCollectedStatusListToString()
    {
      return String.Join(", ", Array.ConvertAll<CageStatus, String>(CageMovementsCollectedStatusList(), item => ((Int32)item).ToString()));
    }
    public static CageOperationType[] CageMovementsClosingCollectedOperationTypeList()
    {
      // Closing operation types used together with the collected statuses to decide whether a
      // cashier session already has a collected closing.
      return new CageOperationType[]{
                                        CageOperationType.FromCashierClosing,
                                        CageOperationType.FromGamingTableClosing,
                                        CageOperationType.FromGamingTableDropbox,
                                        CageOperationType.FromGamingTableDropboxWithExpected,
                                        CageOperationType.FromCashierTips,
                                        CageOperationType.FromGamingTableTips,
                                        CageOperationType.FromGamingTableTax
                                    };
    }
    public static String GetCageMovementsClosingCollectedOperationTypeListToString()
    {
      // Joins the integer values with ", ", giving text ready to place inside an SQL IN list.
      return String.Join(", ", Array.ConvertAll<CageOperationType, String>(CageMovementsClosingCollectedOperationTypeList(), item => ((Int32)item).ToString()));
    }

    /// <summary>
    /// Check if there are any cage movement collected related at provided cashier session.
    /// </summary>
    /// <param name="SessionInfo"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static Boolean ExistsCollectedCageMovementsForCashierSession(CashierSessionInfo SessionInfo, SqlTransaction SqlTrx)
    {
      Int32 _results = 0;
      Object _result;
      StringBuilder _sb;
      try
      {
        _sb = new StringBuilder();
        // Counts the session's movements that have a collected status and a closing operation
        // type. True when at least one exists; false on an error.
        _sb.AppendLine("   SELECT  COUNT(*)  AS  NUM_COLLECTED_MOVS             ");
        _sb.AppendLine("     FROM  CAGE_MOVEMENTS                               ");
        _sb.AppendLine("    WHERE  CGM_CASHIER_SESSION_ID  = @pCashierSessionId ");
        _sb.AppendLine("      AND  CGM_STATUS IN (" + Cage.GetCageMovementsCollectedStatusListToString() + ") ");
        _sb.AppendLine("      AND  CGM_TYPE IN (" + Cage.GetCageMovementsClosingCollectedOperationTypeListToString() + ") ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = SessionInfo.CashierSessionId;

          _result = _sql_cmd.ExecuteScalar();
          if (_result != null && _result != DBNull.Value)
          {
            _results = (Int32)_result;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _results > 0;
    } // ExistsCollectedCageMovementsForCashierSession


    public static Boolean InsertCageMovementToGUI(CageDenominationsItems.CageDenominationsDictionary CageAmounts,
      CageOperationType CageOperationType,
      CageStatus CageOperationStatus,
      Int64 CashierSessionId,
      DateTime GammingDay,
      GU_USER_TYPE UserType,
      Int64 TerminalId,
      Int32 UserId,
      Int32? GammingTableId,
      out Int64 MovementId,
      SqlTransaction Trx)
    {
      StringBuilder _sb;
      SqlParameter _param_output;

      Int64 _movement_id = 0;
      Int64 _session_id;
      Decimal _denomination;
      Decimal _quantity;

      BankMode _bank_mode;

      CageCurrencyType _cage_currency_type;
      Int64? _chip_id;

      // The bank mode is read once and used as the target type for callers that are not USER.
      _bank_mode = CashierMode.ReadBankMode();
      MovementId = _movement_id = 0;
      _session_id = 0;


      CashierDefaultCageSession();
      //No found to open  && no Auto mode && found Cashier Session -> show message to openCage
      if (!GetOpenOrDefaultCageSessionId(CashierSessionId, out _session_id, GammingDay, Trx)
        && !((CageOperationType == CageOperationType.RequestOperation) && _session_id == 0 && !GeneralParam.GetBoolean("Cage","AutoMode") && CashierSessionId>0 ))
      {
        // Reached when no cage session could be found or opened, except in one case: a
        // RequestOperation from an existing cashier session (id > 0) with AutoMode off continues
        // with cage session 0.
        return false;
      }

      // INSERT AT CAGE_MOVEMENTS
      _sb = new StringBuilder();
      _sb.AppendLine(" INSERT  INTO   CAGE_MOVEMENTS          ");
      _sb.AppendLine("       (                                ");
      _sb.AppendLine("         CGM_TERMINAL_CASHIER_ID        ");
      _sb.AppendLine("        ,CGM_USER_CASHIER_ID            ");
      _sb.AppendLine("        ,CGM_USER_CAGE_ID               ");
      _sb.AppendLine("        ,CGM_TYPE                       ");
      _sb.AppendLine("        ,CGM_MOVEMENT_DATETIME          ");
      _sb.AppendLine("        ,CGM_STATUS                     ");
      _sb.AppendLine("        ,CGM_CASHIER_SESSION_ID         ");
      _sb.AppendLine("        ,CGM_TARGET_TYPE                ");
      _sb.AppendLine("        ,CGM_CAGE_SESSION_ID            ");

      // Only USER callers record a gaming table. GammingTableId must then have a value, because
      // casting a null Int32? throws and the method returns false after logging.
      if (UserType == GU_USER_TYPE.USER)
      {
        _sb.AppendLine("       ,CGM_GAMING_TABLE_ID             ");
      }
      _sb.AppendLine("       )                                ");
      _sb.AppendLine("VALUES (                                ");
      _sb.AppendLine("        @pTerminalCashierId             ");
      _sb.AppendLine("       ,@pUserCashierId                 ");
      _sb.AppendLine("       ,@pUserCageId                    "); // cage user id
      _sb.AppendLine("       ,@pType                          ");
      _sb.AppendLine("       ,@pMovementDatetime              ");
      _sb.AppendLine("       ,@pStatus                        ");
      _sb.AppendLine("       ,@pCashierSessionId              ");
      _sb.AppendLine("       ,@pTargetType                    ");
      _sb.AppendLine("       ,@pSessionId                     "); // cage session cage id for WF
      if (UserType == GU_USER_TYPE.USER)
      {
        _sb.AppendLine("       ,@pGamingTableID                  ");
      }
      _sb.AppendLine("       )                                ");
      _sb.AppendLine("  SET  @pMovementId = SCOPE_IDENTITY() ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pTerminalCashierId", SqlDbType.BigInt).Value = TerminalId;      //Cashier Terminal ID
          _sql_cmd.Parameters.Add("@pUserCashierId", SqlDbType.BigInt).Value = UserId;              // user cashier id
          _sql_cmd.Parameters.Add("@pUserCageId", SqlDbType.BigInt).Value = UserId;                 // cage user id
          _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = CageOperationType;               // pCageOperationType
          _sql_cmd.Parameters.Add("@pMovementDatetime", SqlDbType.DateTime).Value = WGDB.Now;       // cage movement date/time   
          _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = CageOperationStatus;           // operation status
          _sql_cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = CashierSessionId; // cashier session id
          // USER callers get target type 3; everyone else gets the bank mode's integer value.
          _sql_cmd.Parameters.Add("@pTargetType", SqlDbType.Int).Value = (UserType == GU_USER_TYPE.USER) ? 3 : (int)_bank_mode;
          _sql_cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = _session_id;
          if (UserType == GU_USER_TYPE.USER)
          {
            int _gaming_table_id = (int)GammingTableId;
            _sql_cmd.Parameters.Add("@pGamingTableID", SqlDbType.Int).Value = _gaming_table_id;
          }
          _param_output = _sql_cmd.Parameters.Add("@pMovementId", SqlDbType.BigInt);
          _param_output.Direction = ParameterDirection.Output;

          // The new id is taken only when one row was inserted.
          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            _movement_id = (Int64)_param_output.Value;
          }
        }

        // INSERT CAGE_MOVEMENT_DETAIL
        foreach (KeyValuePair<CageDenominationsItems.CageDenominationKey, CageDenominationsItems.CageDenominationsItem> _cage_currency in CageAmounts)
        {
          // Unlike CreateCageMovement, keys are processed when either their total amount or their
          // unit count is positive, and each detail row is inserted by its own command.
          if (_cage_currency.Value.TotalAmount > 0 || _cage_currency.Value.TotalUnits > 0)
          {
            foreach (DataRow Row_dt_Aux in _cage_currency.Value.ItemAmounts.Rows)
            {
              _quantity = 0;
              _denomination = 0;
              _chip_id = null;

              // It's cage cage currency type logic
              if ((int)Row_dt_Aux[11] == (int)CageCurrencyType.Ticket || (int)Row_dt_Aux[11] == (int)CageCurrencyType.ChipRedimible || (int)Row_dt_Aux[11] == (int)CageCurrencyType.ChipNoRedimible || (int)Row_dt_Aux[11] == (int)CageCurrencyType.ChipGeneric)
              {
                // Ticket rows and chip rows must carry a CHIP_ID in column 12, which is unboxed
                // directly.
                _chip_id = (Int64)Row_dt_Aux[12];
              }

              // Only rows with a positive UN or TOTAL are written.
              if ((Row_dt_Aux[9].ToString() != "" && Format.ParseCurrency(Row_dt_Aux[9].ToString()) > 0) ||
              (Row_dt_Aux[10].ToString() != "" && Format.ParseCurrency(Row_dt_Aux[10].ToString().Trim()) > 0))
              {
                StringBuilder _sb_update = new StringBuilder();
                _sb_update.AppendLine("   INSERT INTO   CAGE_MOVEMENT_DETAILS      ");
                _sb_update.AppendLine("               ( CMD_MOVEMENT_ID            ");
                _sb_update.AppendLine("               , CMD_QUANTITY               ");
                _sb_update.AppendLine("               , CMD_DENOMINATION           ");
                _sb_update.AppendLine("               , CMD_ISO_CODE               ");
                _sb_update.AppendLine("               , CMD_CHIP_ID                ");
                _sb_update.AppendLine("               , CMD_CAGE_CURRENCY_TYPE     ");
                _sb_update.AppendLine("               )                            ");
                _sb_update.AppendLine("        VALUES                              ");
                _sb_update.AppendLine("               ( @pMovementId               ");
                _sb_update.AppendLine("               , @pQuantity                 ");
                _sb_update.AppendLine("               , @pDenomination             ");
                _sb_update.AppendLine("               , @pIsoCode                  ");
                _sb_update.AppendLine("               , @pChipID                   ");
                _sb_update.AppendLine("               , @CageCurrencyType          ");
                _sb_update.AppendLine("               )                            ");

                using (SqlCommand _sql_cmd_update = new SqlCommand(_sb_update.ToString(), Trx.Connection, Trx))
                {
                  _sql_cmd_update.Parameters.Clear();

                  // Negative denominations store the denomination in CMD_QUANTITY
                  // and the amount in CMD_DENOMINATION.
                  Decimal.TryParse(Row_dt_Aux[8].ToString(), out _denomination);

                  // For example, denomination 20 with UN 3 is stored as quantity 3, denomination
                  // 20. A negative code d with TOTAL 150 is stored as quantity d, denomination
                  // 150.
                  if (_denomination < 0)
                  {
                    _quantity = _denomination;
                    Decimal.TryParse(Row_dt_Aux[10].ToString(), out _denomination);
                  }
                  else
                  {
                    Decimal.TryParse(Row_dt_Aux[9].ToString(), out _quantity);
                  }

                  _sql_cmd_update.Parameters.Add("@pMovementId", SqlDbType.BigInt).Value = _movement_id;
                  _sql_cmd_update.Parameters.Add("@pQuantity", SqlDbType.Int).Value = _quantity;
                  _sql_cmd_update.Parameters.Add("@pDenomination", SqlDbType.Money).Value = _denomination;
                  // Here ISO_CODE is read by column name and is not shortened in code, unlike the
                  // other detail writers.
                  _sql_cmd_update.Parameters.Add("@pIsoCode", SqlDbType.NVarChar, 3).Value = Row_dt_Aux["ISO_CODE"];
                  if (_chip_id == null)
                  {
                    _sql_cmd_update.Parameters.Add("@pChipID", SqlDbType.BigInt).Value = DBNull.Value;
                  }
                  else
                  {
                    _sql_cmd_update.Parameters.Add("@pChipID", SqlDbType.BigInt).Value = _chip_id;
                  }

                  // Chip types keep their chip type. Coin rows are recognized by the localized
                  // coin label, rows with an empty CURRENCY_TYPE text are stored as Ticket, and
                  // anything unmatched stays Bill.
                  _cage_currency_type = CageCurrencyType.Bill;

                  // It's cage cage currency type logic
                  if ((int)Row_dt_Aux[11] == (int)CageCurrencyType.Ticket || (int)Row_dt_Aux[11] == (int)CageCurrencyType.ChipRedimible)
                  {
                    _cage_currency_type = CageCurrencyType.ChipRedimible;
                  }
                  else if ((int)Row_dt_Aux[11] == (int)CageCurrencyType.ChipNoRedimible)
                  {
                    _cage_currency_type = CageCurrencyType.ChipNoRedimible;
                  }
                  else if ((int)Row_dt_Aux[11] == (int)CageCurrencyType.ChipGeneric)
                  {
                    _cage_currency_type = CageCurrencyType.ChipGeneric;
                  }
                  else if (Row_dt_Aux[1].ToString() == Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_CURRENCY_TYPE_COIN"))
                  {
                    _cage_currency_type = CageCurrencyType.Coin;
                  }
                  else if (Row_dt_Aux[1].ToString() == String.Empty)
                  {
                    _cage_currency_type = CageCurrencyType.Ticket;
                  }

                  _sql_cmd_update.Parameters.Add("@CageCurrencyType", SqlDbType.BigInt).Value = _cage_currency_type;

                  _sql_cmd_update.ExecuteNonQuery();

                }
              }
            }
          }
        }

        // MovementId is set only when the whole method succeeds. On any error it stays 0, and the
        // rows already written remain in Trx.
        MovementId = _movement_id;
        return true;
      }
      catch (SqlException _sql_ex)
      {
        // SQL errors numbered -2 are not logged, but they still return false.
        if (_sql_ex.Number != -2)
        {
          Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number + ". " + _sql_ex.Message + " *** Details: \r\n"
              + _sql_ex.StackTrace + "\r\n");
        }

        return false;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);

        return false;
      }
    } // InsertCageMovementToGUI

    // PURPOSE: Checks the cage stock for the given amounts and updates CAGE_STOCK and CHIPS_STOCK.
    //
    //  PARAMS:
    //      - INPUT:
    //          - CageAmount: denominations and amounts
    //          - MovementType: type of cashier movement (cash out subtracts from stock)
    //          - Trx
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      TRUE: stock updated; FALSE: not enough stock or error
    //
    public static Boolean CheckCageStock(CageDenominationsItems.CageDenominationsDictionary CageAmount,
                                  CASHIER_MOVEMENT MovementType,
                                  SqlTransaction Trx)
    {
      // Works in two phases. First it reads current stock and works out, in memory, the new
      // quantity of each affected CAGE_STOCK and CHIPS_STOCK row, returning false before any write
      // when a CASH_OUT lacks stock. Only then are the planned rows inserted or updated in Trx.
      StringBuilder _sb;
      String _denominations_and_type_filter = "";
      DataTable _dt_stock;
      Boolean _stock_row_found_and_updated;
      Boolean _stock_row_found;
      Decimal _rowDenomination;
      String _rowISOCode;
      Int64 _chip_id;
      Decimal _curr_amount_to_substract;
      Decimal _aux_amount;
      Decimal _quantity_to_save;
      Decimal _denomination_to_substract = 0;
      CageCurrencyType _cage_currency_type_to_substract = CageCurrencyType.Bill;
      DataTable _we_will_update_DT;
      DataTable _we_will_update_chips_table;
      CageCurrencyType _curr_cage_currency_type;

      _rowDenomination = 0;
      _rowISOCode = String.Empty;
      _stock_row_found_and_updated = false;
      _quantity_to_save = 0;

      _we_will_update_DT = new DataTable();
      _we_will_update_chips_table = new DataTable();
      // Planned changes. ROW_ACTION records whether a row updates existing stock or creates a new
      // stock row.
      _we_will_update_DT.Columns.Add("CGS_ISO_CODE", Type.GetType("System.String"));
      _we_will_update_DT.Columns.Add("CGS_DENOMINATION", Type.GetType("System.Decimal"));
      _we_will_update_DT.Columns.Add("CGS_CURRENCY_TYPE", Type.GetType("System.Decimal"));
      _we_will_update_DT.Columns.Add("CGS_QUANTITY", Type.GetType("System.Decimal"));
      _we_will_update_DT.Columns.Add("ROW_ACTION", Type.GetType("System.Int16"));
      _we_will_update_chips_table.Columns.Add("CHSK_CHIP_ID", Type.GetType("System.Int64"));
      _we_will_update_chips_table.Columns.Add("CHSK_QUANTITY", Type.GetType("System.Int32"));
      _we_will_update_chips_table.Columns.Add("ROW_ACTION", Type.GetType("System.Int16"));

      _denominations_and_type_filter = "";


      // The ISO filter lists the three-letter codes of keys with a positive total, each quoted
      // with inner quotes doubled. Keys "ABC" and "XYZ" give 'ABC', 'XYZ'.
      foreach (KeyValuePair<CageDenominationsItems.CageDenominationKey, CageDenominationsItems.CageDenominationsItem> _cage_currency in CageAmount)
      {
        if (_cage_currency.Value.TotalAmount > 0)
        {
          if (!String.IsNullOrEmpty(_denominations_and_type_filter))
          {
            _denominations_and_type_filter += ", ";
          }

          _denominations_and_type_filter += "'" + _cage_currency.Key.ISOCode.Substring(0, _cage_currency.Key.ISOCode.Length > 3 ? 3 : _cage_currency.Key.ISOCode.Length).Replace("'", "''") + "'";
        }
      }
      // With no such key the filter becomes '', so the IN list stays valid and matches no stock.
      if (String.IsNullOrEmpty(_denominations_and_type_filter))
      {
        _denominations_and_type_filter = "''";
      }

      _sb = new StringBuilder();
      // Cage stock and chip stock are read as one table. Cage stock rows have CHIP_ID 0, and chip
      // rows carry their chip id, with the chip type as currency type.
      _sb.AppendLine(" SELECT   CGS_ISO_CODE  AS ISO_CODE  ");
      _sb.AppendLine("        , CGS_DENOMINATION  AS DENOMINATION  ");
      _sb.AppendLine("        , CGS_CAGE_CURRENCY_TYPE  AS CURRENCY_TYPE  ");
      _sb.AppendLine("        , CGS_QUANTITY  AS QUANTITY  ");
      _sb.AppendLine("        , 0 AS CHIP_ID  ");
      _sb.AppendLine("  FROM   CAGE_STOCK ");
      _sb.AppendLine("  WHERE  CGS_ISO_CODE IN (" + _denominations_and_type_filter + ") ");
      _sb.AppendLine("  UNION  ");
      _sb.AppendLine(" SELECT   CH_ISO_CODE AS ISO_CODE ");
      _sb.AppendLine("        , CH_DENOMINATION  AS DENOMINATION   ");
      _sb.AppendLine("        , CH_CHIP_TYPE AS CURRENCY_TYPE  ");
      _sb.AppendLine("        , CHSK_QUANTITY  AS QUANTITY   ");
      _sb.AppendLine("        , CH_CHIP_ID AS CHIP_ID  ");
      _sb.AppendLine("   FROM   CHIPS_STOCK ");
      _sb.AppendLine("  INNER   JOIN CHIPS  ON CHSK_CHIP_ID = CH_CHIP_ID");
      _sb.AppendLine("  WHERE   CH_ISO_CODE IN (" + _denominations_and_type_filter + ") ");

      _dt_stock = new DataTable();

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_cmd))
          {
            _sql_da.Fill(_dt_stock);
          }
        }
      }
      catch (SqlException _sql_ex)
      {
        if (_sql_ex.Number != -2)
        {
          Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number + ". " + _sql_ex.Message + " *** Details: \r\n"
              + _sql_ex.StackTrace + "\r\n");
        }

        return false;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);

        return false;
      }

      // A CASH_OUT with no stock at all for the codes involved fails before any change.
      if (MovementType == CASHIER_MOVEMENT.CASH_OUT && _dt_stock.Rows.Count == 0)
      {
        return false;
      }

      foreach (KeyValuePair<CageDenominationsItems.CageDenominationKey, CageDenominationsItems.CageDenominationsItem> _cage_currency in CageAmount)
      {
        _curr_amount_to_substract = 0;
        _curr_cage_currency_type = CageCurrencyType.Bill;

        // If amount is 0, continue with the next row.
        if (_cage_currency.Value.TotalAmount > 0)
        {
          // Obtain data of STOCK (cage_stock) filtered by iso code of the CageAmount row...

          DataRow[] _dr_stock_found;

          // Stock rows for the key's three-letter code. A CASH_OUT fails when there are none.
          _dr_stock_found = _dt_stock.Select(String.Format("ISO_CODE = {0}", "'" + _cage_currency.Key.ISOCode.Substring(0, _cage_currency.Key.ISOCode.Length > 3 ? 3 : _cage_currency.Key.ISOCode.Length).Replace("'", "''") + "'"));

          // Don't exists the iso code
          if (MovementType == CASHIER_MOVEMENT.CASH_OUT && _dr_stock_found.Length == 0)
          {
            return false;
          }

          // Per key, _quantity_to_save holds the stock quantity planned for the current row.
          _quantity_to_save = 0;
          // _aux_amount is reset per key. It accumulates across rows only for the rows of one bank
          // card, bank transfer or check denomination.
          _aux_amount = 0;

          //! Loop the cage amounts
          foreach (DataRow _row in _cage_currency.Value.ItemAmounts.Rows)
          {
            _stock_row_found = false;
            _chip_id = 0;

            // 'Cage currency' editable fields
            _rowISOCode = _row["ISO_CODE"].ToString();
            _rowISOCode = _rowISOCode.Length > 3 ? _rowISOCode.Substring(0, 3) : _rowISOCode;
            // Row values: the code cut to three characters, the denomination parsed as currency,
            // the chip id 0 when absent, and Bill unless the text is the localized coin label.
            _rowDenomination = Format.ParseCurrency(_row["DENOMINATION"].ToString());
            
            if (_row["CHIP_ID"] != DBNull.Value)
            {
              _chip_id = (Int64)_row["CHIP_ID"];
            }
            _curr_cage_currency_type = CageCurrencyType.Bill;
            if (_row["CURRENCY_TYPE"] != DBNull.Value && (String)_row["CURRENCY_TYPE"] == Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_CURRENCY_TYPE_COIN"))
            {
              _curr_cage_currency_type = CageCurrencyType.Coin;
            }
            // It's cage cage currency type logic
            if (_rowDenomination != (Int32)CageDenominations.CHECK && _rowDenomination != (Int32)CageDenominations.BANK_TRANSFER && _rowDenomination != (Int32)CageDenominations.BANK_CARD && ((CageCurrencyType)_row["CAGE_CURRENCY_TYPE_ENUM"]).IsChipsType())
            {
              // Chip types come from CAGE_CURRENCY_TYPE_ENUM, except for check, bank transfer and
              // bank card rows, which keep Bill or Coin.
              _curr_cage_currency_type = (CageCurrencyType)_row["CAGE_CURRENCY_TYPE_ENUM"];
            }

            // The amount to move is UN for non-negative denominations and for chips, and TOTAL for
            // the negative special denominations.
            if (_rowDenomination >= 0 || _curr_cage_currency_type.IsChipsType())
            {
              _curr_amount_to_substract = Format.ParseCurrency(_row["UN"].ToString());
            }
            else
            {
              _curr_amount_to_substract = Format.ParseCurrency(_row["TOTAL"].ToString());
            }

            // Rows with nothing to move are skipped and plan nothing.
            if (_curr_amount_to_substract != 0)
            {
              // The bank card, bank transfer or check amount gathered from the rows before is
              // written once a row of another denomination comes, and is not carried into it.
              if (_aux_amount != 0 && _rowDenomination != _denomination_to_substract)
              {
                // Only accumulated check, bank transfer and bank card amounts are flushed here.
                // ROW_ACTION is Modified when the previous stock search matched, and Added
                // otherwise.
                if ((Int32)_denomination_to_substract == (Int32)CageDenominations.BANK_CARD
                    || (Int32)_denomination_to_substract == (Int32)CageDenominations.BANK_TRANSFER
                    || (Int32)_denomination_to_substract == (Int32)CageDenominations.CHECK)
                {
                  DataRow _dr_we_will_save = _we_will_update_DT.NewRow();
                  _dr_we_will_save["CGS_ISO_CODE"] = _rowISOCode;
                  _dr_we_will_save["CGS_DENOMINATION"] = _denomination_to_substract;
                  _dr_we_will_save["CGS_CURRENCY_TYPE"] = _cage_currency_type_to_substract;
                  _dr_we_will_save["CGS_QUANTITY"] = _quantity_to_save;
                  _dr_we_will_save["ROW_ACTION"] = _stock_row_found_and_updated ? (Int16)DataRowState.Modified : (Int16)DataRowState.Added;
                  _we_will_update_DT.Rows.Add(_dr_we_will_save);
                }
                _aux_amount = 0;
              }

              // Cleared before the stock search, so afterwards it tells whether this row matched a
              // stock row.
              _stock_row_found_and_updated = false;

              //! BANK CARD, BANK TRANSFER OR CHECK: accumulate the values because the amount comes unit by unit
              if (((Int32)_rowDenomination == (Int32)CageDenominations.BANK_CARD)
                  || ((Int32)_rowDenomination == (Int32)CageDenominations.BANK_TRANSFER)
                  || ((Int32)_rowDenomination == (Int32)CageDenominations.CHECK)
                )
              {
                // For example, two check rows of 100 and 50 add up to 150 and are written once,
                // when a row of another denomination comes or after the row loop.
                _aux_amount = _aux_amount + _curr_amount_to_substract;
              }
              else
              {
                // Other denominations are handled row by row, so the accumulator simply holds this
                // row's amount.
                _aux_amount = _curr_amount_to_substract;
              }

              _denomination_to_substract = _rowDenomination;
              _cage_currency_type_to_substract = _curr_cage_currency_type;
              _quantity_to_save = _aux_amount;

              foreach (DataRow _dr_stock in _dr_stock_found)
              {
                DataRow _dr_we_will_save;

                String _stock_iso_code;
                Decimal _stockDenomination = 0;
                Int64 _stockChipId = 0;
                CageCurrencyType _stockCageCurrencyType;
                Decimal _stockQuantity;
                
                _stock_iso_code = _dr_stock["ISO_CODE"].ToString();
                _stockDenomination = Format.ParseCurrency(_dr_stock["DENOMINATION"].ToString());
                _stockChipId = (Int64)_dr_stock["CHIP_ID"];
                _stockCageCurrencyType = (CageCurrencyType)_dr_stock["CURRENCY_TYPE"];
                _stockQuantity = Format.ParseCurrency(_dr_stock["QUANTITY"].ToString());

                // A stock row matches on code and currency type, then on denomination for cage
                // stock or on chip id for chips.
                if (_rowISOCode == _stock_iso_code && _curr_cage_currency_type == _stockCageCurrencyType)
                {
                  if ((_rowDenomination == _stockDenomination && !_stockCageCurrencyType.IsChipsType()) ||
                      (_chip_id == _stockChipId && _stockCageCurrencyType.IsChipsType()))
                  {
                    _stock_row_found_and_updated = true;

                    // CASH_OUT subtracts only when the stock holds enough. 12 requested from 10
                    // leaves _stock_row_found false and fails below, while 4 from 10 plans 6.
                    // Other movements add, so 4 onto 10 plans 14.
                    if (MovementType == CASHIER_MOVEMENT.CASH_OUT)
                    {
                      // Enough stock in cage to subtract
                      if (_aux_amount <= _stockQuantity)
                      {
                        _quantity_to_save = _stockQuantity - _aux_amount;
                        _stock_row_found = true;
                      }
                    }
                    else
                    {
                      _quantity_to_save = _aux_amount + _stockQuantity;
                    }

                    if ((Int32)_rowDenomination == (Int32)CageDenominations.BANK_CARD
                       || (Int32)_rowDenomination == (Int32)CageDenominations.BANK_TRANSFER
                       || (Int32)_rowDenomination == (Int32)CageDenominations.CHECK)
                    {
                      break; // saved when the rows of this denomination end
                    }

                    // A non-chip match becomes an update of CAGE_STOCK; a chip match becomes an
                    // update of CHIPS_STOCK.
                    if (!_cage_currency_type_to_substract.IsChipsType())
                    {
                      _dr_we_will_save = _we_will_update_DT.NewRow();
                      _dr_we_will_save["CGS_ISO_CODE"] = _rowISOCode;
                      _dr_we_will_save["CGS_DENOMINATION"] = _denomination_to_substract;
                      _dr_we_will_save["CGS_CURRENCY_TYPE"] = _cage_currency_type_to_substract;
                      _dr_we_will_save["CGS_QUANTITY"] = _quantity_to_save;
                      _dr_we_will_save["ROW_ACTION"] = (Int16)DataRowState.Modified;
                      _we_will_update_DT.Rows.Add(_dr_we_will_save);

                      break; // No other iter.
                    }

                    // Save chips values in chips_stock 
                    _dr_we_will_save = _we_will_update_chips_table.NewRow();
                    _dr_we_will_save["CHSK_CHIP_ID"] = _chip_id;
                    _dr_we_will_save["CHSK_QUANTITY"] = _quantity_to_save;
                    _dr_we_will_save["ROW_ACTION"] = (Int16)DataRowState.Modified;
                    _we_will_update_chips_table.Rows.Add(_dr_we_will_save);
                    break; // No other iter.
                  }
                }
              } // FIND STOCK DATATABLE foreach

              // Stock is found ?
              if (MovementType == CASHIER_MOVEMENT.CASH_OUT)
              {
                // For CASH_OUT every row must match a stock row with enough quantity. Otherwise
                // the whole method returns false before anything is written.
                if (_stock_row_found_and_updated)
                {
                  if (_stock_row_found)
                  {
                    continue; // everything ok continue with foreach.
                  }
                }

                // If not exist stock or not enough amount in cage --> substract false
                return false;
              } 

              // Not found, insert new stock row.
              if ((Int32)_rowDenomination != (Int32)CageDenominations.BANK_CARD
                  && (Int32)_rowDenomination != (Int32)CageDenominations.BANK_TRANSFER
                  && (Int32)_rowDenomination != (Int32)CageDenominations.CHECK
                  && !_stock_row_found_and_updated)
              {
                // Reached only for movements other than CASH_OUT, with ordinary denominations that
                // matched no stock. The new row holds just the moved amount, in CAGE_STOCK or, for
                // chips, in CHIPS_STOCK.
                if (!_curr_cage_currency_type.IsChipsType())
                {
                  DataRow _dr_we_will_save = _we_will_update_DT.NewRow();
                  _dr_we_will_save["CGS_ISO_CODE"] = _rowISOCode;
                  _dr_we_will_save["CGS_DENOMINATION"] = _denomination_to_substract;
                  _dr_we_will_save["CGS_CURRENCY_TYPE"] = _cage_currency_type_to_substract;
                  _dr_we_will_save["CGS_QUANTITY"] = _quantity_to_save;
                  _dr_we_will_save["ROW_ACTION"] = (Int16)DataRowState.Added;
                  _we_will_update_DT.Rows.Add(_dr_we_will_save);

                } else {

                  DataRow _dr_we_will_save = _we_will_update_chips_table.NewRow();
                  _dr_we_will_save["CHSK_CHIP_ID"] = _chip_id;
                  _dr_we_will_save["CHSK_QUANTITY"] = _quantity_to_save;
                  _dr_we_will_save["ROW_ACTION"] = (Int16)DataRowState.Added;
                  _we_will_update_chips_table.Rows.Add(_dr_we_will_save);
                }
              }
            }

          } // foreach CageAmount

          // needed this, because it comes unit by unit of BANK_CARD, BANK_TRANSFER && CHECK: the
          // amount gathered last is written, whatever row follows it
          if (_aux_amount != 0
            && ((Int32)_denomination_to_substract == (Int32)CageDenominations.BANK_CARD
            || (Int32)_denomination_to_substract == (Int32)CageDenominations.BANK_TRANSFER
            || (Int32)_denomination_to_substract == (Int32)CageDenominations.CHECK))
          {

            // ROW_ACTION is Modified when the last stock search matched, and Added otherwise.
            DataRow _dr_we_will_save = _we_will_update_DT.NewRow();
            _dr_we_will_save["CGS_ISO_CODE"] = _rowISOCode;
            _dr_we_will_save["CGS_DENOMINATION"] = _denomination_to_substract;
            _dr_we_will_save["CGS_CURRENCY_TYPE"] = _cage_currency_type_to_substract;
            _dr_we_will_save["CGS_QUANTITY"] = _quantity_to_save;
            _dr_we_will_save["ROW_ACTION"] = _stock_row_found_and_updated?(Int16)DataRowState.Modified:(Int16)DataRowState.Added;
            _we_will_update_DT.Rows.Add(_dr_we_will_save);
          }
        }
      }

      try
      {
        // Update CHIPS Table
        if (_we_will_update_chips_table.Rows.Count > 0)
        {
          // AcceptChanges marks every planned row Unchanged. SetModified or SetAdded then re-marks
          // each row from ROW_ACTION, so the adapter sends it to the UPDATE or to the INSERT
          // command.
          _we_will_update_chips_table.AcceptChanges();

          foreach (DataRow _dr in _we_will_update_chips_table.Rows)
          {
            switch ((Int16)_dr["ROW_ACTION"])
            {
              case (Int16)DataRowState.Modified:
                _dr.SetModified();
                break;

              case (Int16)DataRowState.Added:
                _dr.SetAdded();
                break;
            }
          }

          StringBuilder _sb_insert;
          StringBuilder _sb_update;

          _sb_insert = new StringBuilder();
          _sb_insert.AppendLine("  INSERT INTO   CHIPS_STOCK    ");
          _sb_insert.AppendLine("              ( CHSK_CHIP_ID   ");
          _sb_insert.AppendLine("              , CHSK_QUANTITY  ");
          _sb_insert.AppendLine("              )                ");
          _sb_insert.AppendLine("       VALUES                  ");
          _sb_insert.AppendLine("              (  @pChipId       ");
          _sb_insert.AppendLine("              ,  @pQuantity    ");
          _sb_insert.AppendLine("              )                ");

          _sb_update = new StringBuilder();
          _sb_update.AppendLine("  UPDATE  CHIPS_STOCK  ");
          _sb_update.AppendLine("     SET  CHSK_QUANTITY  = @pQuantity");
          _sb_update.AppendLine("   WHERE  CHSK_CHIP_ID   = @pChipId ");

          using (SqlCommand _sql_cmd_insert = new SqlCommand(_sb_insert.ToString(), Trx.Connection, Trx))
          {
            _sql_cmd_insert.Parameters.Add("@pQuantity", SqlDbType.Int).SourceColumn = "CHSK_QUANTITY";
            _sql_cmd_insert.Parameters.Add("@pChipId", SqlDbType.Decimal).SourceColumn = "CHSK_CHIP_ID";

            using (SqlCommand _sql_cmd_update = new SqlCommand(_sb_update.ToString(), Trx.Connection, Trx))
            {
              _sql_cmd_update.Parameters.Add("@pQuantity", SqlDbType.Int).SourceColumn = "CHSK_QUANTITY";
              _sql_cmd_update.Parameters.Add("@pChipId", SqlDbType.BigInt).SourceColumn = "CHSK_CHIP_ID";

              using (SqlDataAdapter _da = new SqlDataAdapter())
              {
                _da.InsertCommand = _sql_cmd_insert;
                _da.UpdateCommand = _sql_cmd_update;
                // Rows are sent in batches of up to 500, which is why both commands use
                // UpdatedRowSource None.
                _da.UpdateBatchSize = 500;
                _da.InsertCommand.UpdatedRowSource = UpdateRowSource.None;
                _da.UpdateCommand.UpdatedRowSource = UpdateRowSource.None;

                // Update returns the rows affected. An UPDATE that matches no chip row lowers that
                // count, and the method then fails.
                if (_da.Update(_we_will_update_chips_table) != _we_will_update_chips_table.Rows.Count)
                {
                  Log.Message("uc_bank.CheckCageStock Not all data has been updated");

                  return false; // NOT ALL ROWS UPDATED
                }
              }
            }
          }
        }

        // Update CAGE_STOCK Table
        if (_we_will_update_DT.Rows.Count > 0)
        {
          _we_will_update_DT.AcceptChanges();

          foreach (DataRow _dr in _we_will_update_DT.Rows)
          {
            switch ((Int16)_dr["ROW_ACTION"])
            {
              case (Int16)DataRowState.Modified:
                _dr.SetModified();
                break;

              case (Int16)DataRowState.Added:
                _dr.SetAdded();
                break;
            }
          }

          StringBuilder _sb_insert;
          StringBuilder _sb_update;

          _sb_insert = new StringBuilder();
          _sb_insert.AppendLine(" INSERT INTO   CAGE_STOCK        ");
          _sb_insert.AppendLine("             (                   ");
          _sb_insert.AppendLine("               CGS_QUANTITY      ");
          _sb_insert.AppendLine("            ,  CGS_ISO_CODE      ");
          _sb_insert.AppendLine("            ,  CGS_DENOMINATION  ");
          _sb_insert.AppendLine("            ,  CGS_CAGE_CURRENCY_TYPE  ");
          _sb_insert.AppendLine("             )                   ");
          _sb_insert.AppendLine("      VALUES (                   ");
          _sb_insert.AppendLine("               @pQuantity        ");
          _sb_insert.AppendLine("             , @pIsoCode         ");
          _sb_insert.AppendLine("             , @pDenomination    ");
          _sb_insert.AppendLine("             , @pCurrencyType    ");
          _sb_insert.AppendLine("             )                   ");

          _sb_update = new StringBuilder();
          _sb_update.AppendLine("  UPDATE  CAGE_STOCK          ");
          _sb_update.AppendLine("     SET  CGS_QUANTITY =   @pQuantity   ");
          // The update matches on code, denomination and currency type together.
          _sb_update.AppendLine("   WHERE  CGS_ISO_CODE =   @pIsoCode ");
          _sb_update.AppendLine("     AND  CGS_DENOMINATION =  @pDenomination ");
          _sb_update.AppendLine("     AND  CGS_CAGE_CURRENCY_TYPE =  @pCurrencyType ");

          using (SqlCommand _sql_cmd_insert = new SqlCommand(_sb_insert.ToString(), Trx.Connection, Trx))
          {
            _sql_cmd_insert.Parameters.Add("@pQuantity", SqlDbType.Decimal).SourceColumn = "CGS_QUANTITY";
            _sql_cmd_insert.Parameters.Add("@pDenomination", SqlDbType.Decimal).SourceColumn = "CGS_DENOMINATION";
            _sql_cmd_insert.Parameters.Add("@pCurrencyType", SqlDbType.Int).SourceColumn = "CGS_CURRENCY_TYPE";
            _sql_cmd_insert.Parameters.Add("@pIsoCode", SqlDbType.NVarChar).SourceColumn = "CGS_ISO_CODE";

            using (SqlCommand _sql_cmd_update = new SqlCommand(_sb_update.ToString(), Trx.Connection, Trx))
            {
              _sql_cmd_update.Parameters.Add("@pQuantity", SqlDbType.Decimal).SourceColumn = "CGS_QUANTITY";
              _sql_cmd_update.Parameters.Add("@pDenomination", SqlDbType.Decimal).SourceColumn = "CGS_DENOMINATION";
              _sql_cmd_update.Parameters.Add("@pCurrencyType", SqlDbType.Int).SourceColumn = "CGS_CURRENCY_TYPE";
              _sql_cmd_update.Parameters.Add("@pIsoCode", SqlDbType.NVarChar).SourceColumn = "CGS_ISO_CODE";

              using (SqlDataAdapter _da = new SqlDataAdapter())
              {
                _da.InsertCommand = _sql_cmd_insert;
                _da.UpdateCommand = _sql_cmd_update;
                _da.UpdateBatchSize = 500;
                _da.InsertCommand.UpdatedRowSource = UpdateRowSource.None;
                _da.UpdateCommand.UpdatedRowSource = UpdateRowSource.None;

                // Same check for CAGE_STOCK. If it fails, the chip changes above are already
                // written in Trx.
                if (_da.Update(_we_will_update_DT) != _we_will_update_DT.Rows.Count)
                {
                  Log.Message("uc_bank.CheckCageStock Not all data has been updated");

                  return false; // NOT ALL ROWS UPDATED
                }
              }
            }
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        // Errors while writing are logged and give false.
        Log.Exception(_ex);
      }

      return false;
    } // CheckCageStock

    //------------------------------------------------------------------------------
    // PURPOSE: Call the appropriate functions to update all needed tables
    //
    //  PARAMS:
    //      - INPUT:
    //          - PendingMovement: Id of the pending cage movement
    //          - CageAmounts: 
    //          - CageMovementStatus: 
    //          - CashierMovement:
    //          - CashierSessionInfo: 
    //          - SqlTrx: 
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //
    public static Boolean CageLogicOpenCashOk(Int64 PendingMovement,
                                              CageDenominationsItems.CageDenominationsDictionary CageAmounts,
                                              CageStatus CageMovementStatus,
                                              CASHIER_MOVEMENT CashierMovement,
                                              CashierSessionInfo CashierSessionInfo,
                                              SqlTransaction SqlTrx)
    {
      Boolean _return = false;

      // The steps run in order in SqlTrx, and each needs the previous one to succeed. First the
      // movement is assigned to the cashier session with the new status, then its pending row is
      // deleted, then the counted amounts are written as cashier movements with operation id 0. A
      // failure part way returns false with the earlier changes still in SqlTrx.
      if (UpdateCageMovementStatus(PendingMovement, CageMovementStatus, CashierSessionInfo, SqlTrx, true))
      {
        if (DeletePendingMovement(PendingMovement, SqlTrx))
        {
          if (InsertCageCurrenciesIntoCashierMovements(CageAmounts, CashierMovement, PendingMovement, CashierSessionInfo, 0, SqlTrx))
          {
            // A CashierDifferences status also registers a Warning alarm in SqlTrx naming
            // user@terminal.
            if (CageMovementStatus == CageStatus.CashierDifferences)
            {
              // Difference in cage
              String _user_or_not_user = CashierSessionInfo.UserName + "@" + CashierSessionInfo.TerminalName;
              String _alarm_msg_str = Resource.String("STR_EA_CASH_DESK_DENOMINATION_DIFF", Resource.String("STR_VOUCHER_CASH_DESK_FILL_IN_TITLE"));

              Alarm.Register(AlarmSourceCode.User,
                             CashierSessionInfo.UserId,
                             _user_or_not_user,
                             (UInt32)AlarmCode.User_CashDesk_Denomination_Diff,
                             _alarm_msg_str,
                             AlarmSeverity.Warning,
                             DateTime.MinValue,
                             SqlTrx);
            }

            _return = true;
          }
        }
      }

      return _return;
    } // CageLogicOpenCashOk

    public static Boolean CageLogicOpenCashNoOk(Int64 PendingMovement, CageStatus CageMovementStatus, CashierSessionInfo CashierSessionInfo, SqlTransaction Trx)
    {
      // Only changes the status, and only of a movement still in Sent status. The cashier session
      // fields stay untouched.
      return UpdateCageMovementStatus(PendingMovement, CageMovementStatus, CashierSessionInfo, Trx, false);
    } // CageLogicOpenCashNoOk

    //------------------------------------------------------------------------------
    // PURPOSE: Update the cage movements table
    //
    //  PARAMS:
    //      - INPUT:
    //          - PendingMovement: Id of the movement to update
    //          - CageMovementStatus: 
    //          - Trx: SqlTransaction to do all database operations.
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //        TRUE ok,FALSE error
    //
    //   NOTES: 
    //
    private static Boolean UpdateCageMovementStatus(Int64 PendingMovement,
                                                    CageStatus Status,
                                                    CashierSessionInfo CashierSessionInfo,
                                                    SqlTransaction Trx,
                                                    Boolean CashierSession)
    {
      StringBuilder _sb;
      CashierSessionInfo _csi;

      try
      {
        _csi = CashierSessionInfo;

        // Update Cage movement
        _sb = new StringBuilder();
        _sb.AppendLine("UPDATE   CAGE_MOVEMENTS                         ");
        _sb.AppendLine("   SET   CGM_STATUS               = @p1         ");

        // With CashierSession set, the movement is taken over by the given cashier session,
        // terminal and user, whatever its status. Without it, only a movement still in Sent status
        // changes.
        if (CashierSession)
        {
          _sb.AppendLine("     , CGM_CASHIER_SESSION_ID   = @p3         ");
          _sb.AppendLine("     , CGM_TERMINAL_CASHIER_ID  = @p4         ");
          _sb.AppendLine("     , CGM_USER_CASHIER_ID  = @p5             ");
        }

        _sb.AppendLine(" WHERE   CGM_MOVEMENT_ID  = @p2                 ");

        if (!CashierSession)
        {
          _sb.AppendLine("   AND   CGM_STATUS       = " + (int)CageStatus.Sent + "    "); // Only the pending ones
        }

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@p1", SqlDbType.Int, 4).Value = (Int16)Status;
          _cmd.Parameters.Add("@p2", SqlDbType.Int, 4).Value = PendingMovement;

          if (CashierSession)
          {
            _cmd.Parameters.Add("@p3", SqlDbType.Int, 4).Value = _csi.CashierSessionId;
            _cmd.Parameters.Add("@p4", SqlDbType.Int, 4).Value = _csi.TerminalId;
            _cmd.Parameters.Add("@p5", SqlDbType.Int, 4).Value = _csi.UserId;
          }

          // True only when exactly one row changed.
          if (_cmd.ExecuteNonQuery() == 1)
          {
            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // UpdateCageMovementStatus

    //------------------------------------------------------------------------------
    // PURPOSE: Delete a movememnt from the pending movements table
    //
    //  PARAMS:
    //      - INPUT:
    //          - PendingMovement: Id of the movement to delete
    //          - Trx: SqlTransaction to do all database operations.
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      TRUE ok,FALSE error
    //
    //   NOTES: 
    //
    public static Boolean DeletePendingMovement(Int64 PendingMovement,
                                                SqlTransaction Trx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("DELETE FROM CAGE_PENDING_MOVEMENTS  ");
        _sb.AppendLine(" WHERE CPM_MOVEMENT_ID = @p1 ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          // True only when exactly one pending row was deleted, so a movement without a pending
          // row makes CageLogicOpenCashOk stop at this step.
          _cmd.Parameters.Add("@p1", SqlDbType.Int, 4, "CPM_MOVEMENT_ID").Value = PendingMovement;

          if (_cmd.ExecuteNonQuery() == 1)
          {
            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DeletePendingMovement

    //------------------------------------------------------------------------------
    // PURPOSE: Update the money of the cage movement from the movements done in the shift
    //
    //  PARAMS:
    //      - INPUT:
    //          - SessionInfo: Information about the session,we need the terminal id and the cash session id
    //          - MovementId: Id of the cage movement that we will update
    //          - CageAmounts: 
    //          - Trx: SqlTransaction to do all database operations.
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //
    //   NOTES: 
    //
    public static Boolean UpdateCageDropBoxMovement(CashierSessionInfo SessionInfo,
                                                            Int64 MovementId,
                                                            CageDenominationsItems.CageDenominationsDictionary CageAmounts,
                                                            SqlTransaction Trx)
    {
      Decimal _quantity;
      Decimal _denomination;

      Int64? _chip_id;
      CageCurrencyType _cage_currency_type;

      System.Data.DataTable _dt_cage_amounts;

      try
      {
        // Builds detail rows the same way CreateCageMovement does, including the auto-mode ticket
        // row and marking the session's tickets as collected, then rewrites the quantity of the
        // existing details.
        _dt_cage_amounts = new DataTable();
        _dt_cage_amounts.Columns.Add("CMD_MOVEMENT_ID", Type.GetType("System.Int64"));
        _dt_cage_amounts.Columns.Add("CMD_QUANTITY", Type.GetType("System.Decimal"));
        _dt_cage_amounts.Columns.Add("CMD_DENOMINATION", Type.GetType("System.Decimal"));
        _dt_cage_amounts.Columns.Add("CMD_ISO_CODE", Type.GetType("System.String"));
        _dt_cage_amounts.Columns.Add("CMD_CHIP_ID", Type.GetType("System.Int64"));
        _dt_cage_amounts.Columns.Add("CMD_CAGE_CURRENCY_TYPE", Type.GetType("System.Decimal"));

        foreach (KeyValuePair<CageDenominationsItems.CageDenominationKey, CageDenominationsItems.CageDenominationsItem> _cage_currency in CageAmounts)
        {
          if (_cage_currency.Value.TotalAmount > 0)
          {
            foreach (DataRow Row_dt_Aux in _cage_currency.Value.ItemAmounts.Rows)
            {
              _quantity = 0;
              _denomination = 0;
              _chip_id = null;

              _cage_currency_type = CageCurrencyType.Bill;

              Decimal.TryParse(Row_dt_Aux[9].ToString(), out _quantity);
              Decimal.TryParse(Row_dt_Aux[8].ToString(), out _denomination);

              if (_denomination != -1 && _denomination != -2 && _denomination != -9 && _denomination != -6) // -1, -2, -9, -6
              {
                _cage_currency_type = (CageCurrencyType)Row_dt_Aux[11];
              }

              if (_denomination < 0)
              {
                if (Cage.IsCageAutoMode() && _denomination == -200)
                {
                  _denomination = 0;
                  _quantity = -200;
                }
                else
                {
                  _quantity = _denomination;
                  Decimal.TryParse(Row_dt_Aux[10].ToString(), out _denomination);
                }
              }

              if ((String)Row_dt_Aux[6] == "X01" || _cage_currency_type.IsChipsType())
              {
                _chip_id = (Int64)Row_dt_Aux[12];
              }

              if ((Row_dt_Aux[9].ToString() != "" && Format.ParseCurrency(Row_dt_Aux[9].ToString()) > 0) ||
              (Row_dt_Aux[10].ToString() != "" && Format.ParseCurrency(Row_dt_Aux[10].ToString().Trim()) > 0))
              {
                DataRow _dr = _dt_cage_amounts.NewRow();

                _dr["CMD_MOVEMENT_ID"] = MovementId;
                _dr["CMD_QUANTITY"] = _quantity;
                _dr["CMD_DENOMINATION"] = _denomination;
                _dr["CMD_ISO_CODE"] = Row_dt_Aux[6].ToString().Length > 3 ? Row_dt_Aux[6].ToString().Substring(0, 3) : Row_dt_Aux[6];
                if (_chip_id == null)
                {
                  _dr["CMD_CHIP_ID"] = DBNull.Value;
                }
                else
                {
                  _dr["CMD_CHIP_ID"] = _chip_id;
                }
                if (_cage_currency_type.IsChipsType())
                {
                  _dr["CMD_CAGE_CURRENCY_TYPE"] = _cage_currency_type;
                }
                else if (Row_dt_Aux[1].ToString() == Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_CURRENCY_TYPE_COIN"))
                {
                  _dr["CMD_CAGE_CURRENCY_TYPE"] = CageCurrencyType.Coin;
                }
                else
                {
                  _dr["CMD_CAGE_CURRENCY_TYPE"] = CageCurrencyType.Bill;
                }
                _dt_cage_amounts.Rows.Add(_dr);
              }
            }
          }
        }

        if (Cage.IsCageAutoMode())
        {
          Int32 _num_tickets = 0;

          WELVOLIA.CommonA.Ticket.GetNumTicketsForSession(SessionInfo, out _num_tickets, Trx);

          // TITO:  If CageAutoMode we need be syncrhonize the collected tickets with this cage movement. Ticket validated would be deposited and mark how collected of this cage movement.
          if (_num_tickets > 0)
          {
            DataRow _dr = _dt_cage_amounts.NewRow();

            _dr["CMD_MOVEMENT_ID"] = MovementId;
            _dr["CMD_QUANTITY"] = -200;
            _dr["CMD_DENOMINATION"] = _num_tickets;
            _dr["CMD_ISO_CODE"] = GeneralParam.GetString("RegionalOptions", "CurrencyISOCode");
            _dr["CMD_CHIP_ID"] = DBNull.Value;
            _dr["CMD_CAGE_CURRENCY_TYPE"] = CageCurrencyType.Ticket;
            _dt_cage_amounts.Rows.Add(_dr);

            List<Int64> _ticket_ids = new List<Int64>();
            WELVOLIA.CommonA.Ticket.GetTicketsByCashierSessionId(SessionInfo, out _ticket_ids, Trx);

            foreach (Int64 _id in _ticket_ids)
            {
              WELVOLIA.CommonA.Ticket.DB_UpdateCollectedTickets(_id, MovementId, Trx);
            }
          }
        }

        StringBuilder _sb_update = new StringBuilder();
        // Only CMD_QUANTITY changes, on the detail found by movement, denomination, currency type
        // and ISO code.
        _sb_update.AppendLine("   UPDATE cage_movement_details                        ");
        _sb_update.AppendLine("      SET cmd_quantity = @pQuantity                    ");
        _sb_update.AppendLine("     FROM cage_movement_details                        ");
        _sb_update.AppendLine("    WHERE cmd_movement_id = @pMovementId               ");
        _sb_update.AppendLine("      AND cmd_denomination = @pDenomination            ");
        _sb_update.AppendLine("      AND cmd_cage_currency_type = @CageCurrencyType   ");
        _sb_update.AppendLine("      AND cmd_iso_code = @pIsoCode                     ");

        using (SqlCommand _sql_update_cmd = new SqlCommand(_sb_update.ToString(), Trx.Connection, Trx))
        {
          _sql_update_cmd.Parameters.Add("@pMovementId", SqlDbType.BigInt).SourceColumn = "CMD_MOVEMENT_ID";
          _sql_update_cmd.Parameters.Add("@pQuantity", SqlDbType.Int).SourceColumn = "CMD_QUANTITY";
          _sql_update_cmd.Parameters.Add("@pDenomination", SqlDbType.Money).SourceColumn = "CMD_DENOMINATION";
          _sql_update_cmd.Parameters.Add("@pIsoCode", SqlDbType.NVarChar, 3).SourceColumn = "CMD_ISO_CODE";
          _sql_update_cmd.Parameters.Add("@CageCurrencyType", SqlDbType.BigInt).SourceColumn = "CMD_CAGE_CURRENCY_TYPE";

          using (SqlDataAdapter _da = new SqlDataAdapter())
          {
            // The UPDATE is set as the adapter's InsertCommand because the rows built above are in
            // Added state, which the adapter sends to InsertCommand. The returned count is not
            // checked.
            _da.InsertCommand = _sql_update_cmd;
            _da.Update(_dt_cage_amounts);
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Update the date of the cage movement
    //
    //  PARAMS:
    //      - INPUT:
    //          - MovementId: Id of the cage movement that we will update
    //          - Trx: SqlTransaction to do all database operations.
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //
    //   NOTES: 
    //
    public static Boolean UpdateDateCageDropBoxMovement(Int64 MovementId, SqlTransaction Trx)
    {
      try
      {
        StringBuilder _sql_update = new StringBuilder();
        _sql_update.AppendLine("UPDATE CAGE_MOVEMENTS ");
        _sql_update.AppendLine("SET CGM_MOVEMENT_DATETIME = @pDate");
        _sql_update.AppendLine("WHERE CGM_MOVEMENT_ID = @pMovementId ");

        using (SqlCommand _cmd = new SqlCommand(_sql_update.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pMovementId", SqlDbType.BigInt).Value = MovementId;
          // Stamps the movement with the current database time. True only when one row changed.
          _cmd.Parameters.Add("@pDate", SqlDbType.DateTime).Value = WGDB.Now;
          if (_cmd.ExecuteNonQuery() == 1)
          {
            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // UpdateDateCageDropBoxMovement

    //------------------------------------------------------------------------------
    // PURPOSE: Insert the missing money details of the cage movement
    //
    //  PARAMS:
    //      - INPUT:
    //          - SessionInfo: Information about the session,we need the terminal id and the cash session id
    //          - MovementId: Id of the cage movement that we will update
    //          - CageAmounts: 
    //          - Trx: SqlTransaction to do all database operations.
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //
    //   NOTES: 
    //
    public static Boolean CreateCageDropBoxMovement(CashierSessionInfo SessionInfo,
                                                     Int64 MovementId,
                                                     CageDenominationsItems.CageDenominationsDictionary CageAmounts,
                                                    SqlTransaction Trx)
    {
      Decimal _quantity;
      Decimal _denomination;

      Int64? _chip_id;
      CageCurrencyType _cage_currency_type;

      System.Data.DataTable _dt_cage_amounts;

      try
      {
        // Same row building as UpdateCageDropBoxMovement; here the details are inserted instead of
        // updated.
        _dt_cage_amounts = new DataTable();
        _dt_cage_amounts.Columns.Add("CMD_MOVEMENT_ID", Type.GetType("System.Int64"));
        _dt_cage_amounts.Columns.Add("CMD_QUANTITY", Type.GetType("System.Decimal"));
        _dt_cage_amounts.Columns.Add("CMD_DENOMINATION", Type.GetType("System.Decimal"));
        _dt_cage_amounts.Columns.Add("CMD_ISO_CODE", Type.GetType("System.String"));
        _dt_cage_amounts.Columns.Add("CMD_CHIP_ID", Type.GetType("System.Int64"));
        _dt_cage_amounts.Columns.Add("CMD_CAGE_CURRENCY_TYPE", Type.GetType("System.Decimal"));

        foreach (KeyValuePair<CageDenominationsItems.CageDenominationKey, CageDenominationsItems.CageDenominationsItem> _cage_currency in CageAmounts)
        {
          if (_cage_currency.Value.TotalAmount > 0)
          {
            foreach (DataRow Row_dt_Aux in _cage_currency.Value.ItemAmounts.Rows)
            {
              _quantity = 0;
              _denomination = 0;
              _chip_id = null;

              _cage_currency_type = CageCurrencyType.Bill;

              Decimal.TryParse(Row_dt_Aux[9].ToString(), out _quantity);
              Decimal.TryParse(Row_dt_Aux[8].ToString(), out _denomination);

              if (_denomination != -1 && _denomination != -2 && _denomination != -9 && _denomination != -6) // -1, -2, -9, -6
              {
                _cage_currency_type = (CageCurrencyType)Row_dt_Aux[11];
              }

              if (_denomination < 0)
              {
                if (Cage.IsCageAutoMode() && _denomination == -200)
                {
                  _denomination = 0;
                  _quantity = -200;
                }
                else
                {
                  _quantity = _denomination;
                  Decimal.TryParse(Row_dt_Aux[10].ToString(), out _denomination);
                }
              }

              if ((String)Row_dt_Aux[6] == "X01" || _cage_currency_type.IsChipsType())
              {
                _chip_id = (Int64)Row_dt_Aux[12];
              }

              if ((Row_dt_Aux[9].ToString() != "" && Format.ParseCurrency(Row_dt_Aux[9].ToString()) > 0) ||
              (Row_dt_Aux[10].ToString() != "" && Format.ParseCurrency(Row_dt_Aux[10].ToString().Trim()) > 0))
              {
                DataRow _dr = _dt_cage_amounts.NewRow();

                _dr["CMD_MOVEMENT_ID"] = MovementId;
                _dr["CMD_QUANTITY"] = _quantity;
                _dr["CMD_DENOMINATION"] = _denomination;
                _dr["CMD_ISO_CODE"] = Row_dt_Aux[6].ToString().Length > 3 ? Row_dt_Aux[6].ToString().Substring(0, 3) : Row_dt_Aux[6];
                if (_chip_id == null)
                {
                  _dr["CMD_CHIP_ID"] = DBNull.Value;
                }
                else
                {
                  _dr["CMD_CHIP_ID"] = _chip_id;
                }
                if (_cage_currency_type.IsChipsType())
                {
                  _dr["CMD_CAGE_CURRENCY_TYPE"] = _cage_currency_type;
                }
                else if (Row_dt_Aux[1].ToString() == Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_CURRENCY_TYPE_COIN"))
                {
                  _dr["CMD_CAGE_CURRENCY_TYPE"] = CageCurrencyType.Coin;
                }
                else
                {
                  _dr["CMD_CAGE_CURRENCY_TYPE"] = CageCurrencyType.Bill;
                }
                _dt_cage_amounts.Rows.Add(_dr);
              }
            }
          }
        }

        if (Cage.IsCageAutoMode())
        {
          Int32 _num_tickets = 0;

          WELVOLIA.CommonA.Ticket.GetNumTicketsForSession(SessionInfo, out _num_tickets, Trx);

          // TITO:  If CageAutoMode we need be syncrhonize the collected tickets with this cage movement. Ticket validated would be deposited and mark how collected of this cage movement.
          if (_num_tickets > 0)
          {
            DataRow _dr = _dt_cage_amounts.NewRow();

            _dr["CMD_MOVEMENT_ID"] = MovementId;
            _dr["CMD_QUANTITY"] = -200;
            _dr["CMD_DENOMINATION"] = _num_tickets;
            _dr["CMD_ISO_CODE"] = GeneralParam.GetString("RegionalOptions", "CurrencyISOCode");
            _dr["CMD_CHIP_ID"] = DBNull.Value;
            _dr["CMD_CAGE_CURRENCY_TYPE"] = CageCurrencyType.Ticket;
            _dt_cage_amounts.Rows.Add(_dr);

            List<Int64> _ticket_ids = new List<Int64>();
            WELVOLIA.CommonA.Ticket.GetTicketsByCashierSessionId(SessionInfo, out _ticket_ids, Trx);

            foreach (Int64 _id in _ticket_ids)
            {
              WELVOLIA.CommonA.Ticket.DB_UpdateCollectedTickets(_id, MovementId, Trx);
            }
          }
        }

        // Insert only the details that don't exist yet
        StringBuilder _sb_update = new StringBuilder();
        // Each row is inserted only when no detail with the same movement, denomination, currency
        // type and ISO code exists. A second call therefore adds only the missing denominations
        // and leaves existing quantities as they are.
        _sb_update.AppendLine("   IF NOT EXISTS (                                     ");
        _sb_update.AppendLine("   SELECT cmd_cage_movement_detail_id                  ");
        _sb_update.AppendLine("     FROM cage_movement_details                        ");
        _sb_update.AppendLine("    WHERE cmd_movement_id = @pMovementId               ");
        _sb_update.AppendLine("      AND cmd_denomination = @pDenomination            ");
        _sb_update.AppendLine("      AND cmd_cage_currency_type = @CageCurrencyType   ");
        _sb_update.AppendLine("      AND cmd_iso_code = @pIsoCode                     ");
        _sb_update.AppendLine("      ) BEGIN                                          ");
        _sb_update.AppendLine("   INSERT INTO   CAGE_MOVEMENT_DETAILS      ");
        _sb_update.AppendLine("               ( CMD_MOVEMENT_ID            ");
        _sb_update.AppendLine("               , CMD_QUANTITY               ");
        _sb_update.AppendLine("               , CMD_DENOMINATION           ");
        _sb_update.AppendLine("               , CMD_ISO_CODE               ");
        _sb_update.AppendLine("               , CMD_CHIP_ID                ");
        _sb_update.AppendLine("               , CMD_CAGE_CURRENCY_TYPE     ");
        _sb_update.AppendLine("               )                            ");
        _sb_update.AppendLine("        VALUES                              ");
        _sb_update.AppendLine("               ( @pMovementId               ");
        _sb_update.AppendLine("               , @pQuantity                 ");
        _sb_update.AppendLine("               , @pDenomination             ");
        _sb_update.AppendLine("               , @pIsoCode                  ");
        _sb_update.AppendLine("               , @pChipID                   ");
        _sb_update.AppendLine("               , @CageCurrencyType          ");
        _sb_update.AppendLine("               )   END                      ");

        using (SqlCommand _sql_update_cmd = new SqlCommand(_sb_update.ToString(), Trx.Connection, Trx))
        {
          _sql_update_cmd.Parameters.Add("@pMovementId", SqlDbType.BigInt).SourceColumn = "CMD_MOVEMENT_ID";
          _sql_update_cmd.Parameters.Add("@pQuantity", SqlDbType.Int).SourceColumn = "CMD_QUANTITY";
          _sql_update_cmd.Parameters.Add("@pDenomination", SqlDbType.Money).SourceColumn = "CMD_DENOMINATION";
          _sql_update_cmd.Parameters.Add("@pIsoCode", SqlDbType.NVarChar, 3).SourceColumn = "CMD_ISO_CODE";
          _sql_update_cmd.Parameters.Add("@pChipID", SqlDbType.BigInt).SourceColumn = "CMD_CHIP_ID";
          _sql_update_cmd.Parameters.Add("@CageCurrencyType", SqlDbType.BigInt).SourceColumn = "CMD_CAGE_CURRENCY_TYPE";

          using (SqlDataAdapter _da = new SqlDataAdapter())
          {
            _da.InsertCommand = _sql_update_cmd;
            _da.Update(_dt_cage_amounts);
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Read the movements inserted in the dropbox for the given movement
    //
    //  PARAMS:
    //      - INPUT:
    //          - MovementId: Movement id of the cage movement to read
    //          - Trx: SqlTransaction to do all database operations.
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      - DataTable with the movements inserted, null on error
    //
    //   NOTES: 
    //
    public static System.Data.DataTable ReadCageDropBoxMovements(Int64 MovementId,
                                       SqlTransaction Trx)
    {
      try
      {
        System.Data.DataTable _table = new System.Data.DataTable();
        // Column types are set before Fill, so quantities and currency type come back as Decimal.
        _table.Columns.Add("CMD_MOVEMENT_ID", Type.GetType("System.Int64"));
        _table.Columns.Add("CMD_QUANTITY", Type.GetType("System.Decimal"));
        _table.Columns.Add("CMD_DENOMINATION", Type.GetType("System.Decimal"));
        _table.Columns.Add("CMD_ISO_CODE", Type.GetType("System.String"));
        _table.Columns.Add("CMD_CHIP_ID", Type.GetType("System.Int64"));
        _table.Columns.Add("CMD_CAGE_CURRENCY_TYPE", Type.GetType("System.Decimal"));

        System.Text.StringBuilder _sb_select = new System.Text.StringBuilder();
        _sb_select.AppendLine("   SELECT cmd_movement_id,                  ");
        _sb_select.AppendLine("          cmd_quantity,                     ");
        _sb_select.AppendLine("          cmd_denomination,                 ");
        _sb_select.AppendLine("          cmd_iso_code,                     ");
        _sb_select.AppendLine("          cmd_chip_id,                      ");
        _sb_select.AppendLine("          cmd_cage_currency_type            ");
        _sb_select.AppendLine("     FROM cage_movement_details             ");
        _sb_select.AppendLine("    WHERE cmd_movement_id = @pMovementId    ");

        using (SqlCommand _sql_select_cmd = new SqlCommand(_sb_select.ToString(), Trx.Connection, Trx))
        {
          _sql_select_cmd.Parameters.Add("@pMovementId", SqlDbType.BigInt).Value = MovementId;

          using (SqlDataAdapter _da = new SqlDataAdapter())
          {
            _da.SelectCommand = _sql_select_cmd;
            _da.Fill(_table);
          }
        }

        return _table;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      // null signals an error that has already been logged.
      return null;
    }

    // PURPOSE: Assings cage session id to cage movements
    // related with provided Vault Id.
    //
    //  PARAMS:
    //      - INPUT:
    //          - vaultId
    //          - cageSessionId
    //          - isMultiCage
    //
    // RETURNS:
    //      - true ok, false error
    //
    public static bool AssingCageSessionIdToCageMovementsByVaultId(int vaultId, long cageSessionId, bool isMultiCage, 
      SqlTransaction Trx)
    {
      bool result = true;

      try
      {
        DataTable movementsDataTable = new DataTable();

        StringBuilder _sb = new StringBuilder();

        // Selects movements whose cage session id no longer exists in CAGE_SESSIONS and whose
        // cashier session has CS_STATUS 1. Movements with a NULL cage session id are not selected,
        // because NOT IN never holds for NULL.
        _sb.AppendLine("SELECT CGM_MOVEMENT_ID                          ");
        _sb.AppendLine("FROM CAGE_MOVEMENTS                             ");
        _sb.AppendLine("INNER  JOIN CASHIER_SESSIONS                    ");
        _sb.AppendLine("  ON CS_SESSION_ID = CGM_CASHIER_SESSION_ID     ");
        // In multicage mode only collector sessions of users assigned to the given vault are
        // included. The vault id is written as a literal.
        if(isMultiCage)
        {
          _sb.AppendLine("INNER JOIN GUI_USERS                            ");
          _sb.AppendLine("  ON GU_USER_ID = CS_USER_ID                    ");
        }
        _sb.AppendLine("WHERE CGM_CAGE_SESSION_ID NOT IN(               ");
        _sb.AppendLine("  SELECT CGS_CAGE_SESSION_ID FROM CAGE_SESSIONS ");
        _sb.AppendLine(")                                               ");
        _sb.AppendLine("AND CS_STATUS = 1                               ");
        if (isMultiCage)
        {
          _sb.AppendLine("AND CS_IS_SESSION_COLLECTOR = 1                 ");
          _sb.AppendLine(string.Format("AND GU_CAGE_VAULT_ID = {0}               ", vaultId));
        }

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          using (SqlDataAdapter da = new SqlDataAdapter(_cmd))
          {
            da.Fill(movementsDataTable);
          }
        }

        // Movements are moved to the new cage session one at a time. The first failure stops the
        // loop and returns false, leaving earlier updates in Trx.
        foreach(DataRow movementRow in movementsDataTable.Rows)
        {
          result = SetCageSessionToCageMovement((long) movementRow["CGM_MOVEMENT_ID"], cageSessionId, Trx);
          if(!result)
          {
            break;
          }
        }
      }
      catch (Exception ex)
      {
        Log.Message($"Method: Cage.AssingCageSessionIdToCageMovementsByVaultId, Params: VaultId({vaultId}) | CageSessionId({cageSessionId})");
        Log.Exception(ex);
        result = false;
      }

      return result;
    }

    public static bool SetCageSessionToCageMovement(long movementId, long cageSessionId, SqlTransaction Trx)
    {
      bool result = true;

      try
      {
        StringBuilder _sb = new StringBuilder();
        _sb.AppendLine("UPDATE CAGE_MOVEMENTS                         ");
        // Both ids are written as numeric literals. True only when exactly one movement was
        // updated.
        _sb.AppendLine($"  SET CGM_CAGE_SESSION_ID = {cageSessionId} ");
        _sb.AppendLine($"WHERE CGM_MOVEMENT_ID = {movementId}        ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          result = (_cmd.ExecuteNonQuery() == 1);
        }
      }
      catch (Exception ex)
      {
        Log.Message($"Method: Cage.SetCageSessionToCageMovement, Params: MovementId({movementId}) | CageSessionId({cageSessionId})");
        Log.Exception(ex);
        result = false;
      }

      return result;
    }
    #endregion

  } // Cage

} // WELVOLIA.Common
