/*
 * Private helpers of the partial OperationUndo class decide whether a recorded cashier operation
 * can be undone and gather the values the undo needs. Most of them run parameterized queries keyed
 * on the operation id against CASHIER_MOVEMENTS, ACCOUNT_PROMOTIONS, ACCOUNT_MOVEMENTS or
 * CASHDESK_DRAWS, on the caller's transaction connection, so they also see rows written earlier in
 * that same transaction. The cash and chip checks pass a zero amount to
 * Cashier.UpdateSessionBalance and compare the balance it returns with the amount the undo would
 * take out. The last method stores the MB account id in the m_mbaccount_id field before delegating
 * to the general GetOperation overload, so that field is set before the shared lookup runs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{

  public partial class OperationUndo
  {
#region Private Functions

    /// <summary>
    /// Check there is enough cash to undo the cashier operation.
    /// 
    ///     - Get ISO Type and Iso Amount
    ///     - Update cashier session balance for specified ISO code and currency exchange type
    ///     - Check session balance is greater or equal to the operation amount.
    ///     
    /// </summary>
    /// <returns>True: There is enough cash. False: There is not enough cash</returns>
    private static Boolean HasEnoughCashToUndo(AccountOperations.Operation AccountOperation, Int64 CashierSessionId, out CurrencyIsoType IsoType, out Decimal IsoAmount, SqlTransaction Trx)
    {
      StringBuilder _movements_sql;
      Currency _session_balance;
      Boolean _split_found;
      Boolean _stop;

      // Both out values get defaults here, a currency type with an empty code and a zero amount,
      // because C# needs them assigned before any return, including the early return just below.
      IsoType = new CurrencyIsoType();
      IsoType.IsoCode = "";
      IsoType.Type = CurrencyExchangeType.CURRENCY;

      IsoAmount = 0;
      _session_balance = 0;
      _split_found = false;
      _stop = false;

      // With negative session balances allowed, the method returns true at once, leaving IsoType
      // and IsoAmount at their defaults, so a caller can't use them as the operation's real
      // currency or amount in that case.
      if (GeneralParam.GetBoolean("Cashier.Session", "AllowNegativeBalance", false))
      {
        return true;
      }

      // Every movement of the operation is read, in column order 0 type, 1 initial balance, 2 add
      // amount, 3 ISO code and 4 sub amount, which the switch below indexes by position.
      _movements_sql = new StringBuilder();
      _movements_sql.AppendLine("  SELECT   CM_TYPE                         ");
      _movements_sql.AppendLine("         , CM_INITIAL_BALANCE              ");
      _movements_sql.AppendLine("         , CM_ADD_AMOUNT                   ");
      _movements_sql.AppendLine("         , CM_CURRENCY_ISO_CODE            ");
      _movements_sql.AppendLine("         , CM_SUB_AMOUNT                   ");
      _movements_sql.AppendLine("    FROM   CASHIER_MOVEMENTS               ");
      _movements_sql.AppendLine("   WHERE   CM_OPERATION_ID = @pOperationId ");

      using (SqlCommand _sql_cmd = new SqlCommand(_movements_sql.ToString(), Trx.Connection, Trx))
      {
        _sql_cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = AccountOperation.OperationId;

        using (SqlDataReader _movements_reader = _sql_cmd.ExecuteReader())
        {
          // Read() is evaluated before _stop, so once a stopping case has run, one more row is
          // fetched and discarded before the loop ends.
          while (_movements_reader.Read() && !_stop)
          {
            // Cases either accumulate or settle the result. Cash-in rows add their add amount and
            // keep reading. Exchange, card, check and cash-advance rows replace IsoAmount with the
            // initial balance and stop. Example: a CASH_IN of 100 followed by
            // CURRENCY_EXCHANGE_SPLIT1 with initial balance 40 leaves IsoAmount at 40 and type
            // CURRENCY.
            switch ((CASHIER_MOVEMENT)_movements_reader.GetInt32(0))
            {
              case CASHIER_MOVEMENT.CASH_IN:
                IsoAmount += _movements_reader.GetDecimal(2);
                IsoType.Type = CurrencyExchangeType.CURRENCY;
                IsoType.IsoCode = _movements_reader.IsDBNull(3) ? "" : _movements_reader.GetString(3);
                break;
              case CASHIER_MOVEMENT.CURRENCY_EXCHANGE_SPLIT1:
              case CASHIER_MOVEMENT.CURRENCY_EXCHANGE_SPLIT2:
              case CASHIER_MOVEMENT.COMPANY_B_CURRENCY_EXCHANGE_SPLIT1:
              case CASHIER_MOVEMENT.COMPANY_B_CURRENCY_EXCHANGE_SPLIT2:
                // Assigning rather than adding discards whatever earlier cash-in rows had summed,
                // so the split row's initial balance alone is checked against the session balance.
                IsoAmount = _movements_reader.GetDecimal(1);
                IsoType.Type = CurrencyExchangeType.CURRENCY;
                IsoType.IsoCode = _movements_reader.IsDBNull(3) ? "" : _movements_reader.GetString(3);
                _stop = true;
                break;
              case CASHIER_MOVEMENT.CURRENCY_CARD_EXCHANGE_SPLIT1:
              case CASHIER_MOVEMENT.CURRENCY_CARD_EXCHANGE_SPLIT2:
              case CASHIER_MOVEMENT.CURRENCY_CREDIT_CARD_EXCHANGE_SPLIT1:
              case CASHIER_MOVEMENT.CURRENCY_DEBIT_CARD_EXCHANGE_SPLIT1:
              case CASHIER_MOVEMENT.CURRENCY_CREDIT_CARD_EXCHANGE_SPLIT2:
              case CASHIER_MOVEMENT.CURRENCY_DEBIT_CARD_EXCHANGE_SPLIT2:
              case CASHIER_MOVEMENT.COMPANY_B_CURRENCY_CARD_EXCHANGE_SPLIT1:
              case CASHIER_MOVEMENT.COMPANY_B_CURRENCY_CARD_EXCHANGE_SPLIT2:
              case CASHIER_MOVEMENT.COMPANY_B_CURRENCY_CREDIT_CARD_EXCHANGE_SPLIT1:
              case CASHIER_MOVEMENT.COMPANY_B_CURRENCY_CREDIT_CARD_EXCHANGE_SPLIT2:
              case CASHIER_MOVEMENT.COMPANY_B_CURRENCY_DEBIT_CARD_EXCHANGE_SPLIT1:
              case CASHIER_MOVEMENT.COMPANY_B_CURRENCY_DEBIT_CARD_EXCHANGE_SPLIT2:
                // Card exchanges record type CARD, so a foreign-currency card operation is later
                // checked against the card balance of that ISO code, not the cash balance.
                IsoAmount = _movements_reader.GetDecimal(1);
                IsoType.Type = CurrencyExchangeType.CARD;
                IsoType.IsoCode = _movements_reader.IsDBNull(3) ? "" : _movements_reader.GetString(3);
                _stop = true;
                break;

              case CASHIER_MOVEMENT.C2GO_CASH_IN_INTERNAL_SPLIT1:
              case CASHIER_MOVEMENT.C2GO_CASH_IN_INTERNAL_SPLIT2:
                IsoAmount = _movements_reader.GetDecimal(1);
                IsoType.Type = CurrencyExchangeType.CARD2GO;
                IsoType.IsoCode = _movements_reader.IsDBNull(3) ? "" : _movements_reader.GetString(3);
                _stop = true;
                break;

              case CASHIER_MOVEMENT.CURRENCY_CHECK_SPLIT1:
              case CASHIER_MOVEMENT.CURRENCY_CHECK_SPLIT2:
              case CASHIER_MOVEMENT.COMPANY_B_CURRENCY_CHECK_SPLIT1:
              case CASHIER_MOVEMENT.COMPANY_B_CURRENCY_CHECK_SPLIT2:
                IsoAmount = _movements_reader.GetDecimal(1);
                IsoType.Type = CurrencyExchangeType.CHECK;
                IsoType.IsoCode = _movements_reader.IsDBNull(3) ? "" : _movements_reader.GetString(3);
                _stop = true;
                break;
              case CASHIER_MOVEMENT.CHIPS_SALE_DEVOLUTION_FOR_TITO:
                // Chip sale returns subtract their sub amount from the running sum. Example:
                // CASH_IN 200 then this row with 30 gives 170, unless a later stopping row
                // replaces it.
                IsoAmount -= _movements_reader.GetDecimal(4);
                IsoType.Type = CurrencyExchangeType.CURRENCY;
                IsoType.IsoCode = _movements_reader.IsDBNull(3) ? "" : _movements_reader.GetString(3);
                break;
              case CASHIER_MOVEMENT.CASH_ADVANCE_CHECK:
              case CASHIER_MOVEMENT.COMPANY_B_CASH_ADVANCE_CHECK:
                IsoAmount = _movements_reader.GetDecimal(1);
                IsoType.Type = CurrencyExchangeType.CHECK;
                IsoType.IsoCode = _movements_reader.IsDBNull(3) ? "" : _movements_reader.GetString(3);
                _stop = true;
                break;
              case CASHIER_MOVEMENT.CASH_ADVANCE_GENERIC_BANK_CARD:
              case CASHIER_MOVEMENT.CASH_ADVANCE_CREDIT_BANK_CARD:
              case CASHIER_MOVEMENT.CASH_ADVANCE_DEBIT_BANK_CARD:
              case CASHIER_MOVEMENT.COMPANY_B_CASH_ADVANCE_GENERIC_BANK_CARD:
              case CASHIER_MOVEMENT.COMPANY_B_CASH_ADVANCE_CREDIT_BANK_CARD:
              case CASHIER_MOVEMENT.COMPANY_B_CASH_ADVANCE_DEBIT_BANK_CARD:
                IsoAmount = _movements_reader.GetDecimal(1);
                IsoType.Type = CurrencyExchangeType.CARD;
                IsoType.IsoCode = _movements_reader.IsDBNull(3) ? "" : _movements_reader.GetString(3);
                _stop = true;
                break;
              case CASHIER_MOVEMENT.CASH_ADVANCE_CURRENCY_EXCHANGE:
              case CASHIER_MOVEMENT.COMPANY_B_CASH_ADVANCE_CURRENCY_EXCHANGE:
                IsoAmount = _movements_reader.GetDecimal(1);
                IsoType.Type = CurrencyExchangeType.CURRENCY;
                IsoType.IsoCode = _movements_reader.IsDBNull(3) ? "" : _movements_reader.GetString(3);
                _stop = true;
                break;
              case CASHIER_MOVEMENT.CASH_ADVANCE_CASH:
                // This case assigns the sub amount but does not stop, so later cash-in rows still
                // add to it and a later stopping row still replaces it.
                IsoAmount = _movements_reader.GetDecimal(4);
                IsoType.Type = CurrencyExchangeType.CURRENCY;
                IsoType.IsoCode = _movements_reader.IsDBNull(3) ? "" : _movements_reader.GetString(3);
                break;
              case CASHIER_MOVEMENT.MB_CASH_IN_SPLIT2:
              case CASHIER_MOVEMENT.MB_CASH_IN_SPLIT1:
                // Mobile bank split rows add like a normal cash-in but also set _split_found,
                // which later skips the balance query entirely.
                IsoAmount += _movements_reader.GetDecimal(2);
                IsoType.Type = CurrencyExchangeType.CURRENCY;
                IsoType.IsoCode = _movements_reader.IsDBNull(3) ? "" : _movements_reader.GetString(3);
                _split_found = true;
                break;

              case CASHIER_MOVEMENT.MB_CASH_IN:
                IsoAmount += _movements_reader.GetDecimal(2);
                IsoType.Type = CurrencyExchangeType.CURRENCY;
                IsoType.IsoCode = _movements_reader.IsDBNull(3) ? "" : _movements_reader.GetString(3);
                break;

              // Movement types not listed leave the amount, type and code untouched.
              default:
                break;
            }
          }
        }
      }

      // A zero amount, either because no listed movement was found or because additions and
      // subtractions cancelled out, is reported as not enough cash, so the undo is refused.
      if (IsoAmount == 0)
      {
        return false;
      }

      // When a mobile bank split was seen, the method returns true without reading any session
      // balance.
      if (_split_found)
      {
        return true;
      }

      // For national currency the overload without ISO code and exchange type is used, so a
      // national-currency amount is checked against the plain session balance even when
      // IsoType.Type was set to CARD or CHECK.
      if (IsoType.IsoCode != CurrencyExchange.GetNationalCurrency())
      {
        _session_balance = Cashier.UpdateSessionBalance(Trx, CashierSessionId, 0, IsoType.IsoCode, IsoType.Type, GU_USER_TYPE.SYS_REDEMPTION);
      }
      else
      {
        _session_balance = Cashier.UpdateSessionBalance(Trx, CashierSessionId, 0, GU_USER_TYPE.SYS_REDEMPTION);
      }

      // This compares against the IsoAmount gathered above.
      return ((Decimal)_session_balance >= IsoAmount);
    } // HasEnoughCashToUndo

    /// <summary>
    /// Builds a chips operation for this session and operation in national currency, checks chip
    /// stock when not at a gaming table, then compares the amount to undo with either the session
    /// chip balance or the operation's own chip total, depending on the Cage.ShowDenominations
    /// setting.
    /// </summary>
    private static Boolean HasEnoughChipsToUndo(Currency Amount, Int64 CashierSessionId, Int64 OperationId, SqlTransaction Trx)
    {
      FeatureChips.ChipsOperation _chips_operation;
      Decimal _chips_amount;

      _chips_operation = new FeatureChips.ChipsOperation(CashierSessionId, OperationId, 0, 0, CurrencyExchange.GetNationalCurrency(), CASHIER_MOVEMENT.NOT_ASSIGNED);
      _chips_amount = 0;

      // At a gaming table the stock check is skipped entirely and only the amount comparison below
      // decides.
      if (!GamingTablesSessions.GamingTableInfo.IsGamingTable)
      {
        // Outside a gaming table, chip undo is refused outright unless chip stock control is
        // enabled.
        if (!GeneralParam.GetBoolean("GamingTables", "ChipsStockControl", false))
        {
          return false;
        }
        // Each entry pairs a chip key with a unit count. A key missing from FeatureChips.Chips, or
        // a count above that chip's stock, refuses the undo. Example: 5 units of a chip with stock
        // 3 returns false.
        foreach (KeyValuePair<Int64, int> _chip_unit in _chips_operation.ChipsUnits)
        {
          if (!FeatureChips.Chips.ContainsKey(_chip_unit.Key) || (FeatureChips.Chips.ContainsKey(_chip_unit.Key) && _chip_unit.Value > FeatureChips.Chips.GetChip(_chip_unit.Key).Stock))
          {
            return false;
          }
        }
      }

      // ShowDenominations equal to 0 takes the session balance for the operation's ISO code and
      // exchange type. Any other value, including the default 1, uses the operation's chip amount
      // instead.
      if (GeneralParam.GetInt32("Cage", "ShowDenominations", 1) == 0)
      {
        // The double cast truncates the balance to whole units, so a balance of 125.75 becomes 125
        // before the comparison.
        _chips_amount = (Int64)(Decimal)Cashier.UpdateSessionBalance(Trx, CashierSessionId, 0, _chips_operation.IsoCode, _chips_operation.CurrencyExchangeType, GU_USER_TYPE.SYS_REDEMPTION);
      }
      else
      {
        _chips_amount += (Decimal)_chips_operation.ChipsAmount;
      }

      // For a foreign chip currency the operation's own chip amount is compared. For national
      // currency the caller-supplied Amount is compared.
      if (_chips_operation.IsoCode != CurrencyExchange.GetNationalCurrency())
      {
        return (_chips_operation.ChipsAmount.SqlMoney.Value <= _chips_amount);
      }
      else
      {
        return (Amount.SqlMoney.Value <= _chips_amount);
      }
    }

    /// <summary>
    /// Returns true only when the ticket lookup succeeds and yields at least one ticket id.
    /// TicketsList is still handed back from the lookup on every path.
    /// </summary>
    private static Boolean HasTickets(Int64 OperationId, out List<Int64> TicketsList, SqlTransaction Trx)
    {
      if (!Ticket.DB_GetTicketsFromOperation(OperationId, out TicketsList))
      {
        return false;
      }

      if (TicketsList.Count == 0)
      {
        return false;
      }
      
      return true;

    }


    /// <summary>
    /// Counts promotions granted by this operation whose prize type is set. ISNULL maps a NULL
    /// prize type to None, so those rows are excluded as well.
    /// </summary>
    private static Boolean HasPromoUNR(Int64 OperationId, SqlTransaction Trx)
    {
      StringBuilder _sql_txt;

      _sql_txt = new StringBuilder();
      _sql_txt.AppendLine("  SELECT   COUNT(*)                         ");
      // The index hint forces IX_acp_operation_id, and SQL Server rejects the query if that index
      // does not exist on the table.
      _sql_txt.AppendLine("    FROM   ACCOUNT_PROMOTIONS WITH(INDEX(IX_acp_operation_id)) ");
      _sql_txt.AppendLine("   WHERE   ACP_OPERATION_ID = @pOperationId ");
      _sql_txt.AppendLine("     AND   ISNULL(ACP_PRIZE_TYPE, @pTypeNone) != @pTypeNone  ");

      int _count;

      using (SqlCommand _sql_cmd = new SqlCommand(_sql_txt.ToString(), Trx.Connection, Trx))
      {
        _sql_cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
        _sql_cmd.Parameters.Add("@pTypeNone", SqlDbType.Int).Value = AccountPromotion.PrizeType.None;

        // COUNT(*) yields an SQL int, so the scalar unboxes directly to Int32.
        _count = (Int32)_sql_cmd.ExecuteScalar();
      }

      return _count > 0;
    }

    /// <summary>
    /// True when the operation wrote any account movement of the cashdesk draw play session or
    /// participation types.
    /// </summary>
    private static Boolean HasCashDeskDrawPlaySession(Int64 OperationId, SqlTransaction Trx)
    {
      StringBuilder _sql_txt;

      _sql_txt = new StringBuilder();
      _sql_txt.AppendLine("  SELECT   COUNT(*)                                            ");
      _sql_txt.AppendLine("    FROM   ACCOUNT_MOVEMENTS WITH(INDEX(IX_am_operation_id))   ");
      _sql_txt.AppendLine("   WHERE   AM_OPERATION_ID = @pOperationId                     ");
      _sql_txt.AppendLine("     AND   AM_TYPE       in (@pType, @pType2)                  ");

      int _count;

      using (SqlCommand _sql_cmd = new SqlCommand(_sql_txt.ToString(), Trx.Connection, Trx))
      {
        _sql_cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
        _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = MovementType.CashdeskDrawPlaySession;
        _sql_cmd.Parameters.Add("@pType2", SqlDbType.Int).Value = MovementType.CashdeskDrawParticipation;


        _count = (Int32)_sql_cmd.ExecuteScalar();
      }
    
      return _count > 0;
    }

    /// <summary>
    /// Same count as the cashdesk draw check, but over the start and end card session movement
    /// types.
    /// </summary>
    private static Boolean HasTerminalDeskDrawPlaySession(Int64 OperationId, SqlTransaction Trx)
    {
      StringBuilder _sql_txt;

      _sql_txt = new StringBuilder();
      _sql_txt.AppendLine("  SELECT   COUNT(*)                                            ");
      _sql_txt.AppendLine("    FROM   ACCOUNT_MOVEMENTS WITH(INDEX(IX_am_operation_id))   ");
      _sql_txt.AppendLine("   WHERE   AM_OPERATION_ID = @pOperationId                     ");
      _sql_txt.AppendLine("     AND   AM_TYPE       in (@pType, @pType2)                  ");

      int _count;

      using (SqlCommand _sql_cmd = new SqlCommand(_sql_txt.ToString(), Trx.Connection, Trx))
      {
        _sql_cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
        _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = MovementType.StartCardSession;
        _sql_cmd.Parameters.Add("@pType2", SqlDbType.Int).Value = MovementType.EndCardSession;

        _count = (Int32)_sql_cmd.ExecuteScalar();
      }

      return _count > 0;
    }
    /// <summary>
    /// Reads the redeemable and non-redeemable amounts won in the cashdesk draw of this operation.
    /// Only the first row is read. A missing row returns false with both outs at zero.
    /// </summary>
    private static Boolean GetDeskDrawWon(Int64 OperationId, out Currency PromoRedeemable, out Currency PromoNotRedeemable, SqlTransaction Trx)
    {
      StringBuilder _sql_txt;

      _sql_txt = new StringBuilder();
      _sql_txt.AppendLine("  SELECT   CD_RE_WON                        ");
      _sql_txt.AppendLine("         , CD_NR_WON                        ");
      _sql_txt.AppendLine("    FROM   CASHDESK_DRAWS                   ");
      _sql_txt.AppendLine("   WHERE   CD_OPERATION_ID = @pOperationId  ");

      PromoRedeemable = 0;
      PromoNotRedeemable = 0;

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sql_txt.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;

          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {
            if (!_sql_reader.Read())
            {
              return false;
            }

            // A NULL column leaves its out value at zero, so a row with no won amounts still
            // returns true.
            if (!_sql_reader.IsDBNull(0))
            {
              PromoRedeemable = _sql_reader.GetDecimal(0);
            }
            if (!_sql_reader.IsDBNull(1))
            {
              PromoNotRedeemable = _sql_reader.GetDecimal(1);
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
    /// <summary>
    /// Finds the first chip total movement of the operation and returns its ISO code, exchange
    /// type, gaming table session and amount. The query has no ORDER BY, so when several listed
    /// movements exist, which one is read first is up to the server.
    /// </summary>
    private static Boolean GetValuesToUndoChipsOperation(Int64 OperationId, out CurrencyIsoType IsoType, out Decimal IsoAmount, out Int64 GamingTableSessionId, SqlTransaction Trx)
    {
      StringBuilder _sql_txt;

      IsoType = new CurrencyIsoType();
      IsoAmount = 0;
      GamingTableSessionId = 0;

      _sql_txt = new StringBuilder();
      _sql_txt.AppendLine("  SELECT   ISNULL(CM_CURRENCY_ISO_CODE, '') AS CM_CURRENCY_ISO_CODE ");
      _sql_txt.AppendLine("         , ISNULL(CM_GAMING_TABLE_SESSION_ID, 0) AS CM_GAMING_TABLE_SESSION_ID");
      // Purchase totals take the add amount and every other listed type takes the sub amount, so
      // the method yields one amount column whatever the movement direction.
      _sql_txt.AppendLine("         , CASE WHEN CM_TYPE = @pChipsPurchaseTotal OR CM_TYPE = @pChipsPurchaseTotalExchange ");
      _sql_txt.AppendLine("                  THEN CM_ADD_AMOUNT ");
      _sql_txt.AppendLine("                  ELSE CM_SUB_AMOUNT END AS AMOUNT  ");
      _sql_txt.AppendLine("         , CM_CAGE_CURRENCY_TYPE ");
      _sql_txt.AppendLine("         , CM_INITIAL_BALANCE");
      _sql_txt.AppendLine("    FROM   CASHIER_MOVEMENTS ");
      _sql_txt.AppendLine("   WHERE   CM_OPERATION_ID = @pOperationId ");
      _sql_txt.AppendLine("     AND   CM_TYPE IN(@pChipsPurchaseTotal, @pChipsSaleTotal, @pChipsPurchaseTotalExchange, @pChipsSaleTotalExchange, @pChipsSaleRemainigAmount, @pChipsSaleConsumedRemainigAmount) ");

      using (SqlCommand _sql_cmd = new SqlCommand(_sql_txt.ToString(), Trx.Connection, Trx))
      {
        _sql_cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
        _sql_cmd.Parameters.Add("@pChipsPurchaseTotal", SqlDbType.Int).Value = CASHIER_MOVEMENT.CHIPS_PURCHASE_TOTAL;
        _sql_cmd.Parameters.Add("@pChipsSaleTotal", SqlDbType.Int).Value = CASHIER_MOVEMENT.CHIPS_SALE_TOTAL;
        _sql_cmd.Parameters.Add("@pChipsPurchaseTotalExchange", SqlDbType.Int).Value = CASHIER_MOVEMENT.CHIPS_PURCHASE_TOTAL_EXCHANGE;
        _sql_cmd.Parameters.Add("@pChipsSaleTotalExchange", SqlDbType.Int).Value = CASHIER_MOVEMENT.CHIPS_SALE_TOTAL_EXCHANGE;
        _sql_cmd.Parameters.Add("@pChipsSaleRemainigAmount", SqlDbType.Int).Value = CASHIER_MOVEMENT.CHIPS_SALE_REMAINING_AMOUNT;
        _sql_cmd.Parameters.Add("@pChipsSaleConsumedRemainigAmount", SqlDbType.Int).Value = CASHIER_MOVEMENT.CHIPS_SALE_CONSUMED_REMAINING_AMOUNT;

        using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
        {

          if (_sql_reader.Read())
          {
            IsoType.IsoCode = _sql_reader.GetString(0);
            // The stored cage currency type is mapped to an exchange type through FeatureChips
            // rather than read as one.
            IsoType.Type = FeatureChips.ConvertToCurrencyExchangeType((CageCurrencyType)_sql_reader.GetInt32(3));
            GamingTableSessionId = _sql_reader.GetInt64(1);
            IsoAmount = _sql_reader.GetDecimal(2);

            // In TITO mode a foreign-currency operation uses the initial balance column as the
            // amount instead of the add or sub amount chosen in SQL.
            if (WELVOLIA.Common.TITO.Utils.IsTitoMode() && IsoType.IsoCode != CurrencyExchange.GetNationalCurrency())
            {
              IsoAmount = _sql_reader.GetDecimal(4);
            }
            return true;
          }
        }
      }

      // With no matching movement the method returns false, leaving the amount and gaming table
      // session at zero.
      return false;
    }

    #endregion

    #region private methods

    /// <summary>
    /// Stores MBAccountId in m_mbaccount_id before delegating, passing the final flag as false, and
    /// does not clear the field afterwards, so it keeps this value after the call returns.
    /// </summary>
    private static Boolean GetOperation(Int64 AccountId, Int64 OperationId, Int64 CashierSessionId, out AccountOperations.Operation AccountOperation, OperationCode CodeOperation, Int64 MBAccountId, SqlTransaction Trx)
    {
      m_mbaccount_id = MBAccountId;
      return GetOperation(AccountId, OperationId, CashierSessionId, out AccountOperation, CodeOperation, Trx, false);
    }
#endregion
  }
}
