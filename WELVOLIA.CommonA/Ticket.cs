/*
 * Creates, updates and queries TITO tickets in SQL Server, together with the account and cashier
 * movements, vouchers and collection links around them. Most database methods run inside a
 * SqlTransaction the caller supplies; LoadTicket(Int64) and one DB_GetTicketsFromOperation
 * overload open their own DB_TRX instead. Creation goes from DB_CreateTicket to DB_InsertTicket,
 * which calls the TITO_CreateTicket stored procedure, and then movements are appended to the
 * caller's tables. Status changes (discard, undo, revalidation) reload or receive a Ticket and end
 * in DB_UpdateTicket. Reads go through LoadTicketsByCondition, whose column aliases the DataRow
 * MapTicket depends on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.Common;
using Bralavia.Database;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using WELVOLIA.CommonA.TITO;
using WELVOLIA.Common.CountR;
using Bralavia.Logger;
using Bralavia.Enums;
using WELVOLIA.Common.OperationsBusiness;
using Bralavia.Operations.Application.BusinessLayer.Operations.Dtos;
using Bralavia.Domain.BusinessLayer.Dtos;

namespace WELVOLIA.CommonA
{
  /// <summary>
  /// Extends the common ticket type with tax entries and an external-source flag, and gathers the
  /// data-access helpers for the TICKETS table. DB_CreateTicket, DB_InsertTicket and
  /// DB_IsTicketAlreadyCreated act on the current object's fields. Every other method is static and
  /// works on ids or ticket objects passed in, so callers choose which ticket instance is modified.
  /// </summary>
  public class Ticket : WELVOLIA.Common.Ticket
  {
    #region STATIC FUNCTIONS


    /// <summary>
    /// Backing store for Taxes; the getter and setter hand the same List instance back and forth,
    /// so callers that change the returned list change the ticket's list.
    /// </summary>
    private List<CountRTaxes> m_ticket_countr_taxes;
    /// <summary>
    /// Backing store for IsCreationExternalSource; DB_CreateTicket reads it only for
    /// cashier-created promo tickets, to pick the external-printed movement types.
    /// </summary>
    private Boolean m_is_creation_external_source;

    #region properties
    public List<CountRTaxes> Taxes
    {
      get
      {
        return m_ticket_countr_taxes;
      }
      set
      {
        m_ticket_countr_taxes = value;
      }
    }

    /// <summary>
    /// The ticket was created at the cashier on behalf of an external source (the operation's
    /// is_creation_external_source), so its promo movements are the "external printed" ones.
    /// </summary>
    public Boolean IsCreationExternalSource
    {
      get
      {
        return m_is_creation_external_source;
      }
      set
      {
        m_is_creation_external_source = value;
      }
    }
    #endregion


    /// <summary>
    /// Builds a new ticket of this derived type from a base ticket by copying status, ids, amounts,
    /// currencies, validation number, timestamps, last terminal type, transaction id and operation
    /// id. Fields outside that list, such as ticket type, created terminal or last-action terminal
    /// and account, keep whatever a fresh Ticket holds. Cashier_TicketDiscard sets the last-action
    /// fields itself after mapping, before the copy reaches DB_UpdateTicket.
    /// </summary>
    public static Ticket MapTicket(WELVOLIA.Common.Ticket Ticket)
    {
      Ticket _ticket_data;

      _ticket_data = new Ticket();
      _ticket_data.Status = Ticket.Status;
      _ticket_data.TicketID = Ticket.TicketID;
      _ticket_data.Amount = Ticket.Amount;
      _ticket_data.Amt_0 = Ticket.Amt_0;
      _ticket_data.Amt_1 = Ticket.Amt_1;
      _ticket_data.MoneyCollectionID = Ticket.MoneyCollectionID;
      _ticket_data.Cur_0 = Ticket.Cur_0;
      _ticket_data.Cur_1= Ticket.Cur_1;
      _ticket_data.ValidationNumber = Ticket.ValidationNumber;
      _ticket_data.CreatedDateTime = Ticket.CreatedDateTime;
      _ticket_data.LastActionDateTime = Ticket.LastActionDateTime;
      // Null currencies become empty strings, so later code that binds Cur_1, such as the @pCur_1
      // parameter in DB_UpdateTicket, receives a string rather than null.
      if (_ticket_data.Cur_0 == null)
      {
        _ticket_data.Cur_0 = "";
      }
      if (_ticket_data.Cur_1 == null)
      {
          _ticket_data.Cur_1 = "";
      }
      _ticket_data.LastActionTerminalType = Ticket.LastActionTerminalType;
      _ticket_data.TransactionId = Ticket.TransactionId;
      _ticket_data.AccountOperationId = Ticket.AccountOperationId;

      return _ticket_data;
    }



    /// <summary>
    /// Convenience overload with payment type NONE: it forwards to the overload that takes an LPS
    /// ticket, which then fixes TicketMustBePrinted to true before reaching the full
    /// DB_CreateTicket.
    /// </summary>
    public bool DB_CreateTicket(SqlTransaction SqlTrx, String CardTrackData, Boolean UpdateAccount, Decimal InitialBalance, Boolean IsSwap, CashierMovementsTable CashierMovementsTable, AccountMovementsTable AccountMovementsTable, Ticket TicketGeneratedOnLPS)
    {
      return DB_CreateTicket(SqlTrx, CardTrackData, UpdateAccount, Ticket.ENUM_PAYMENT_TYPE.NONE, InitialBalance, CashierMovementsTable, AccountMovementsTable, TicketGeneratedOnLPS, IsSwap);
    }
    /// <summary>
    /// Simplest creation overload: payment type NONE, no LPS ticket and IsSwap false; the chain
    /// ends in the full DB_CreateTicket with TicketMustBePrinted set to true.
    /// </summary>
    public bool DB_CreateTicket(SqlTransaction SqlTrx, String CardTrackData, Boolean UpdateAccount, Decimal InitialBalance, CashierMovementsTable CashierMovementsTable, AccountMovementsTable AccountMovementsTable)
    {
      return DB_CreateTicket(SqlTrx, CardTrackData, UpdateAccount, Ticket.ENUM_PAYMENT_TYPE.NONE, InitialBalance, CashierMovementsTable, AccountMovementsTable, false);
    }

    /// <summary>
    /// Forwards with TicketMustBePrinted fixed to true and no LPS ticket; IsSwap and the payment
    /// type pass through unchanged.
    /// </summary>
    public bool DB_CreateTicket(SqlTransaction SqlTrx, String CardTrackData, Boolean UpdateAccount, Ticket.ENUM_PAYMENT_TYPE m_payment_type, Decimal InitialBalance, CashierMovementsTable CashierMovements, AccountMovementsTable AccountMovements, Boolean IsSwap = false)
    { 
      return DB_CreateTicket(SqlTrx, CardTrackData, UpdateAccount, m_payment_type, InitialBalance, CashierMovements, AccountMovements, true, null, IsSwap);
    }

    /// <summary>
    /// Forwards with TicketMustBePrinted fixed to true, passing the LPS ticket and IsSwap through
    /// to the full DB_CreateTicket.
    /// </summary>
    public bool DB_CreateTicket(SqlTransaction SqlTrx, String CardTrackData, Boolean UpdateAccount, Ticket.ENUM_PAYMENT_TYPE m_payment_type, Decimal InitialBalance, CashierMovementsTable CashierMovements, AccountMovementsTable AccountMovements, Ticket TicketGeneratedOnLPS, Boolean IsSwap = false)
    {
      return DB_CreateTicket(SqlTrx, CardTrackData, UpdateAccount, m_payment_type, InitialBalance, CashierMovements, AccountMovements, true, TicketGeneratedOnLPS, IsSwap, null);
    }

    /// <summary>
    /// Creates this ticket and records its money effect. Promotion data is resolved first for promo
    /// tickets, the row is inserted, then one account movement and one cashier movement are
    /// appended to the supplied tables, plus a dual-currency cashier movement for terminal tickets
    /// in a non-national currency. The tables are only appended to here; no Save call is made on
    /// them in this method. Returns false when the insert or the balance update fails, or when an
    /// exception inside the try block is logged.
    /// </summary>
    public bool DB_CreateTicket(SqlTransaction SqlTrx, String CardTrackData, Boolean UpdateAccount, Ticket.ENUM_PAYMENT_TYPE m_payment_type, Decimal InitialBalance, CashierMovementsTable CashierMovements, AccountMovementsTable AccountMovements, Boolean TicketMustBePrinted, Ticket TicketGeneratedOnLPS, Boolean IsSwap, string request = null )
    {
      MovementType _mov;
      CASHIER_MOVEMENT _cashier_mov;
      Common.MultiPromos.AccountBalance _old_account_balance;
      Common.MultiPromos.AccountBalance _previous_balance;
      Common.MultiPromos.AccountBalance _curr_balance;

      Decimal _movement_amount;
      Decimal _movement_plays;
      Decimal _ticket_new_balance;

      String _details;

      long _local_movement_id = 0;
      long _ticket_promo_id;
      long _promotion_id = 0;
      DateTime _ticket_expiration;
      String _cashier_iso_code;
      String _currency_to_cashier;
      // Captures Amt_0 before any step below runs; it later becomes the initial balance of the
      // dual-currency cashier movement.
      Decimal _splitted_cashier_session_initial_amount = Amt_0;

      // Defaults: movements go to the cashier in the national currency, and the cashier ISO code
      // is the national one only in floor dual-currency mode, otherwise null. The ticket-type
      // switch below overrides both for terminal-created tickets, and the ISO code for cashier
      // tickets with a session currency.
      _currency_to_cashier = CurrencyExchange.GetNationalCurrency();
      _cashier_iso_code = Bralavia.CommonExtended.CashierInfo.IsFloorDualCurrencyEnabled() ? CurrencyExchange.GetNationalCurrency() : null;

      // Only promo tickets created inside a play session (m_created_play_session_id above 0)
      // inherit the promotion currently assigned to their creating terminal. The lookup runs
      // before the try block, so a database exception from it reaches the caller instead of being
      // logged here.
      if ((TicketType == TITO_TICKET_TYPE.PROMO_NONREDEEM) ||
          (TicketType == TITO_TICKET_TYPE.PROMO_REDEEM))
      {
        if (this.m_created_play_session_id > 0)
        {
          GetAccountPromotionAndExpirationDate(this.CreatedTerminalId, out _ticket_promo_id, out _ticket_expiration, out _promotion_id, SqlTrx);
          // A zero account promotion id means the lookup found no row, so the ticket's existing
          // AccountPromoId is kept; the same holds for PromotionID further down.
          if (_ticket_promo_id > 0)
          {
            this.AccountPromoId = _ticket_promo_id;
          }

          // DateTime.MinValue means no promotion row was found, so the ticket's own expiration
          // stays. Otherwise the expiration is raised to at least Misc.TodayOpening() plus one
          // day: if that is tomorrow at 08:00, a promotion expiring today at 23:00 compares
          // earlier, so the ticket gets tomorrow 08:00 and a warning logs both values, the
          // terminal and the promo id.
          if (_ticket_expiration != DateTime.MinValue)
          {
            DateTime _tomorrow_morning;
            Int32 _cmp_result;

            _tomorrow_morning = Misc.TodayOpening().AddDays(1);
            _cmp_result = _ticket_expiration.CompareTo(_tomorrow_morning);
            this.ExpirationDateTime = _cmp_result < 0 ? _tomorrow_morning : _ticket_expiration;
            if (_cmp_result < 0)
            {
              Log.Warning("DB_CreateTicket: Expiration datetime from promotion incorrectly: " + _ticket_expiration.ToString("u")
                          + " replace for " + _tomorrow_morning.ToString("u") + " - CreatedTerminalId: " + this.CreatedTerminalId
                          + " - PromoId: " + _ticket_promo_id);
            }

          }

          if (_promotion_id > 0)
          {
            this.PromotionID = _promotion_id;
          }
        }
      }

      try
      {
        // The row must exist before any movement is added; a false return stops the method with no
        // movements appended. DB_InsertTicket also sets TicketID and, with pending print enabled,
        // ValidationNumber and TransactionId, which the movement id below relies on.
        if (!DB_InsertTicket(this, TicketMustBePrinted, SqlTrx))
        {
          return false;

        }
        #region AccountsOperations

        // Defaults for all types: no details text, the movement amount is the ticket Amount and no
        // plays are added; OFFLINE, HANDPAY, JACKPOT and unknown types override these.
        _details = "";
        _movement_amount = this.Amount;
        _movement_plays = 0;

        // Picks, per ticket type and creator, the account balance the ticket draws from and the
        // account and cashier movement types. The AccountBalance positions used are: cashable
        // amounts in the first argument, promo redeemable in the second, promo non-redeemable in
        // the third, and AccountBalance.Zero for types that draw nothing.
        switch (TicketType)
        {
          case TITO_TICKET_TYPE.CASHABLE:
          case TITO_TICKET_TYPE.CHIPS_DEALER_COPY:
            // Cashable and chips dealer copy tickets take GrossAmount from the account balance,
            // while the account movement amount and the cashier movement still use Amount.
            _curr_balance = new Common.MultiPromos.AccountBalance(this.GrossAmount, 0, 0);

            if (this.CreatedTerminalType == (Int32)TITO_TERMINAL_TYPE.CASHIER)
            {
              _mov = MovementType.TITO_TicketCashierPrintedCashable;
              _cashier_mov = CASHIER_MOVEMENT.TITO_TICKET_CASHIER_PRINTED_CASHABLE;

              // In dual-currency mode a cashier ticket is booked in the session's current currency
              // when the session provides a non-empty code; otherwise the default chosen above
              // stays.
              if (Bralavia.CommonExtended.CashierInfo.IsFloorDualCurrencyEnabled() && CashierMovements.CashierSessionInfo != null)
              {
                _cashier_iso_code = !String.IsNullOrEmpty(CashierMovements.CashierSessionInfo.CurrentIsoCode) ? CashierMovements.CashierSessionInfo.CurrentIsoCode : _cashier_iso_code;
              }
            }
            else if (this.CreatedTerminalType == (Int32)TITO_TERMINAL_TYPE.TERMINAL)
            {
              _mov = MovementType.TITO_TicketMachinePrintedCashable;
              _cashier_mov = CASHIER_MOVEMENT.TITO_TICKET_MACHINE_PRINTED_CASHABLE;
              // Terminal tickets use the terminal's currency Cur_0 both as the cashier ISO code
              // and as the currency compared against the national one before the dual-currency
              // movement.
              _cashier_iso_code = this.Cur_0;
              _currency_to_cashier = this.Cur_0;

              if (Misc.IsMexicoRouteEnabled())
              {
                // The details carry the validation number zero-padded to 16 digits; for example
                // 1234 becomes 0000000000001234.
                _details = this.ValidationNumber.ToString("0000000000000000");
              }
            }
            else
            {
              // Any creator type other than cashier or terminal is booked with the CountR cashable
              // movement types.
              _mov = MovementType.TITO_TicketCountRPrintedCashable;
              _cashier_mov = CASHIER_MOVEMENT.TITO_TICKET_COUNTR_PRINTED_CASHABLE;
            }
            break;

          case TITO_TICKET_TYPE.PROMO_REDEEM:
            _curr_balance = new Common.MultiPromos.AccountBalance(0, this.Amount, 0);

            // External-printed movements apply only to cashier tickets flagged
            // IsCreationExternalSource; every other redeemable promo ticket, terminal-created ones
            // included, is booked as cashier printed.
            if (this.CreatedTerminalType == (Int32)TITO_TERMINAL_TYPE.CASHIER && this.IsCreationExternalSource)
            {
              _mov = MovementType.TITO_TicketExternalPrintedPromoRedeemable;
              _cashier_mov = CASHIER_MOVEMENT.TITO_TICKET_EXTERNAL_PRINTED_PROMO_REDEEMABLE;
            }
            else
            {
              _mov = MovementType.TITO_TicketCashierPrintedPromoRedeemable;
              _cashier_mov = CASHIER_MOVEMENT.TITO_TICKET_CASHIER_PRINTED_PROMO_REDEEMABLE;
            }
            break;

          case TITO_TICKET_TYPE.PROMO_NONREDEEM:
            _curr_balance = new Common.MultiPromos.AccountBalance(0, 0, this.Amount);

            // Non-redeemable promos split three ways: cashier with external source, cashier
            // otherwise, and any other creator as machine printed.
            if (this.CreatedTerminalType == (Int32)TITO_TERMINAL_TYPE.CASHIER)
            {
              if (this.IsCreationExternalSource)
              {
                _mov = MovementType.TITO_TicketExternalPrintedPromoNotRedeemable;
                _cashier_mov = CASHIER_MOVEMENT.TITO_TICKET_EXTERNAL_PRINTED_PROMO_NOT_REDEEMABLE;
              }
              else
              {
                _mov = MovementType.TITO_TicketCashierPrintedPromoNotRedeemable;
                _cashier_mov = CASHIER_MOVEMENT.TITO_TICKET_CASHIER_PRINTED_PROMO_NOT_REDEEMABLE;
              }
            }
            else
            {
              _mov = MovementType.TITO_TicketMachinePrintedPromoNotRedeemable;
              _cashier_mov = CASHIER_MOVEMENT.TITO_TICKET_MACHINE_PRINTED_PROMO_NOT_REDEEMABLE;
            }
            break;

          // Offline tickets add to the balance instead of subtracting: the movement amount is
          // zeroed, the ticket amount is recorded as plays and InitialBalance is forced to 0.
          // Without an account update the new balance then equals the amount, for example 0 - 0 +
          // 75 = 75. The payment type decides whether the non-redeemable or the cashable position
          // holds the amount.
          case TITO_TICKET_TYPE.OFFLINE:
            if (m_payment_type == Ticket.ENUM_PAYMENT_TYPE.NON_REDEEMABLE)
            {
              _curr_balance = new Common.MultiPromos.AccountBalance(0, 0, this.Amount);
              _cashier_mov = CASHIER_MOVEMENT.TITO_TICKET_OFFLINE_PROMO_NOT_REDEEMABLE;
            }
            else
            {
              _curr_balance = new Common.MultiPromos.AccountBalance(this.Amount, 0, 0);
              _cashier_mov = CASHIER_MOVEMENT.TITO_TICKET_OFFLINE;
            }
            _mov = MovementType.TITO_TicketOffline;
            InitialBalance = 0;
            _movement_amount = 0;
            _movement_plays = this.Amount;
            break;

          // Handpay and jackpot tickets draw nothing from the account and use zero amount and
          // plays, so without an account update the new balance equals InitialBalance; the details
          // come from a localized resource string.
          case TITO_TICKET_TYPE.HANDPAY:
            _curr_balance = Common.MultiPromos.AccountBalance.Zero;
            _mov = MovementType.TITO_TicketMachinePrintedHandpay;
            _cashier_mov = CASHIER_MOVEMENT.TITO_TICKET_MACHINE_PRINTED_HANDPAY;
            _details = Resource.String("STR_UC_TITO_TICKET_MACHINE_PRINTED_HANDPAY");
            _movement_amount = 0;
            _movement_plays = 0;
            break;

          case TITO_TICKET_TYPE.JACKPOT:
            _curr_balance = Common.MultiPromos.AccountBalance.Zero;
            _mov = MovementType.TITO_TicketMachinePrintedJackpot;
            _cashier_mov = CASHIER_MOVEMENT.TITO_TICKET_MACHINE_PRINTED_JACKPOT;
            _details = Resource.String("STR_UC_TITO_TICKET_MACHINE_PRINTED_JACKPOT");
            _movement_amount = 0;
            _movement_plays = 0;
            break;

          // Unknown types still produce movements, typed OTHER and Others with zero amounts, while
          // the cashier movement below still carries the ticket Amount.
          default:
            _curr_balance = Common.MultiPromos.AccountBalance.Zero;
            _cashier_mov = CASHIER_MOVEMENT.OTHER;
            _mov = MovementType.Others;
            _movement_amount = 0;
            _movement_plays = 0;
            break;
        }

        // With UpdateAccount, the chosen balance is taken out of the account inside the same
        // transaction, and both balances of the account movement come from AccountBalanceOut's
        // outputs, replacing the InitialBalance argument. Without it, the new balance is derived
        // and floored at zero: initial 500 and a cashable 120 give 380, while initial 100 and a
        // 150 ticket give 0.
        if (UpdateAccount)
        {
          if (!TITO.Utils.AccountBalanceOut(CreatedAccountID, _curr_balance, AccountPromoId, out _old_account_balance, out _previous_balance, SqlTrx))
          {
            return false;
          }

          InitialBalance = _old_account_balance.TotalBalance;
          _ticket_new_balance = _previous_balance.TotalBalance;
        }
        else
        {
          _ticket_new_balance = Math.Max(0, InitialBalance - _movement_amount + _movement_plays);
        }

        // Terminal-created tickets keep movement id 0; all other creators link their movements to
        // the ticket's TransactionId.
        if (this.CreatedTerminalType != (Int32)TITO_TERMINAL_TYPE.TERMINAL)
        {
          _local_movement_id = this.TransactionId;
        }

        // A terminal ticket in a non-national currency gets an extra zero-amount dual-currency
        // cashier movement. The two SetXInLastMov calls act on the most recently added movement,
        // so they must directly follow this Add: they set its initial balance to the Amt_0
        // captured at the start and its added amount to the ticket Amount.
        if (Bralavia.CommonExtended.CashierInfo.IsFloorDualCurrencyEnabled() 
          && (this.CreatedTerminalType == (Int32)TITO_TERMINAL_TYPE.TERMINAL
          && _currency_to_cashier != CurrencyExchange.GetNationalCurrency()))
        {
          CashierMovements.Add(_local_movement_id, CASHIER_MOVEMENT.FLOOR_DUAL_CURRENCY_TICKET_OUT, 0, CreatedAccountID, CardTrackData, _details, _currency_to_cashier);
          CashierMovements.SetInitialBalanceInLastMov(_splitted_cashier_session_initial_amount);
          CashierMovements.SetAddAmountInLastMov(this.Amount);
        }
        
        // Both movements share the movement id and details; the account movement carries the
        // balances derived above, and the cashier movement carries the ticket Amount, the ISO code
        // chosen above and the swap flag.
        AccountMovements.Add(_local_movement_id, CreatedAccountID, _mov, InitialBalance, _movement_amount, _movement_plays, _ticket_new_balance, _details);
        CashierMovements.Add(_local_movement_id, _cashier_mov, this.Amount, this.CreatedAccountID, CardTrackData, _details, _cashier_iso_code, IsSwap);

        return true;
        #endregion AccountsOperations
      }
      catch (Exception ex)
      {
        // Exceptions after the insert are logged and turned into false; anything already written
        // through SqlTrx remains for the caller to commit or roll back.
        Log.Exception(ex);
      }

      return false;
    }



    /// <summary>
    /// Writes the ticket's status, last-action data, transaction and operation ids and tax flag
    /// back to its row, adding money collection, amount and prize tax columns only for specific
    /// statuses. Returns true only when exactly one row changes, so an unknown TicketID yields
    /// false. The discard, revalidation, undo and gross-flag methods in this class all end here.
    /// </summary>
    public static bool DB_UpdateTicket(Ticket Ticket, SqlTransaction SqlTrx, bool forceUserId = false)
    {
      StringBuilder _sb;
      CashierSessionInfo _sesion = new CashierSessionInfo();



      // Used in Cashier Desk for operations perform by any cashier user.
      _sesion = CommonCashierInformation.CashierSessionInfo();
      // A cashier session with an authorizing user overrides LastActionUserId unless forceUserId
      // is set; with no authorizer (id 0) the ticket's own value is written. UndoTicket passes
      // forceUserId through so that a user id supplied by its caller can be kept.
      if (_sesion.AuthorizedByUserId != 0 && !forceUserId)
      {
        Ticket.LastActionUserId = _sesion.AuthorizedByUserId;
      }

      _sb = new StringBuilder();
      _sb.AppendLine(" UPDATE   TICKETS																								");
      _sb.AppendLine("    SET   TI_STATUS                      = @pStatus									");
      _sb.AppendLine("        , TI_LAST_ACTION_DATETIME        = @pDateTime								");
      _sb.AppendLine("        , TI_LAST_ACTION_TERMINAL_ID     = @pTerminalId								");
      _sb.AppendLine("        , TI_LAST_ACTION_TERMINAL_TYPE   = @pTerminalType							");
      _sb.AppendLine("        , TI_LAST_ACTION_ACCOUNT_ID      = @pAccountId								");
      _sb.AppendLine("        , TI_LAST_ACTION_USER_ID         = @pUserId              					");
      _sb.AppendLine("        , TI_TRANSACTION_ID              = @pTransanctionId          				");
      _sb.AppendLine("        , TI_ACCOUNT_OPERATION_ID        = @pAccountOperationId                     ");
      _sb.AppendLine("        , TI_TAX_APPLIED                 = @TaxApplied                              ");

      // The money collection column is written only when the ticket has a collection and its
      // status is REDEEMED, DISCARDED or ADDED, so other status changes leave an existing
      // collection link as it is.
      if (Ticket.MoneyCollectionID != 0)
      {
        if (Ticket.Status == TITO_TICKET_STATUS.REDEEMED
           || Ticket.Status == TITO_TICKET_STATUS.DISCARDED
           || Ticket.Status == TITO_TICKET_STATUS.ADDED)
        {
          _sb.AppendLine("      , TI_MONEY_COLLECTION_ID         = @pMoneyCollectionId                    ");
        }
      }

      // Redeemed tickets, and canceled chips dealer copies, also rewrite the amount and
      // second-currency columns, plus the prize tax columns in cashier tax-on-prize mode. Tickets
      // in status CANCELLED get only the prize tax columns, and only in that mode.
      if (Ticket.Status == TITO_TICKET_STATUS.REDEEMED ||
        (Ticket.TicketType == TITO_TICKET_TYPE.CHIPS_DEALER_COPY && Ticket.Status == TITO_TICKET_STATUS.CANCELED))
      {
        _sb.AppendLine("       , TI_AMOUNT                     = @pAmount               ");
        _sb.AppendLine("       , TI_AMT1                       = @pAmt_1                ");
        _sb.AppendLine("       , TI_CUR1                       = @pCur_1                ");

        if (DevolutionPrizeParts.CashierTaxOnPrizeMode())
        {
          _sb.AppendLine("       , TI_PRIZE_TAX_AMOUNT           = @pTaxAmt                              ");
          _sb.AppendLine("       , TI_PRIZE_TAX_PCT              = @pTaxPct                              ");
        }
      }
      else if(Ticket.Status == TITO_TICKET_STATUS.CANCELLED)
      {
        if (DevolutionPrizeParts.CashierTaxOnPrizeMode())
        {
          _sb.AppendLine("       , TI_PRIZE_TAX_AMOUNT           = @pTaxAmt                              ");
          _sb.AppendLine("       , TI_PRIZE_TAX_PCT              = @pTaxPct                              ");
        }
      }

      _sb.AppendLine("  WHERE    TI_TICKET_ID                  = @pTicketId								");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pTicketId", SqlDbType.BigInt).Value = Ticket.TicketID;
          _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = Ticket.Status;
          // A last-action time not later than WGDB.MinDate counts as unset and is replaced by
          // WGDB.Now.
          _sql_cmd.Parameters.Add("@pDateTime", SqlDbType.DateTime).Value = (Ticket.LastActionDateTime > WGDB.MinDate ? Ticket.LastActionDateTime : WGDB.Now);
          _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = Ticket.LastActionTerminalID;
          _sql_cmd.Parameters.Add("@pTerminalType", SqlDbType.Int).Value = Ticket.LastActionTerminalType;
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = Ticket.LastActionAccountID;
          _sql_cmd.Parameters.Add("@pUserId", SqlDbType.BigInt).Value = Ticket.LastActionUserId;
          _sql_cmd.Parameters.Add("@pMoneyCollectionId", SqlDbType.BigInt).Value = Ticket.MoneyCollectionID;
          _sql_cmd.Parameters.Add("@pAmount", SqlDbType.Decimal).Value = Ticket.Amt_1;
          _sql_cmd.Parameters.Add("@pAmt_1", SqlDbType.Decimal).Value = Ticket.Amt_1;
          _sql_cmd.Parameters.Add("@pCur_1", SqlDbType.NVarChar).Value = Ticket.Cur_1;
          _sql_cmd.Parameters.Add("@pTaxAmt", SqlDbType.Decimal).Value = Ticket.TaxAmount;
          _sql_cmd.Parameters.Add("@pTaxPct", SqlDbType.Decimal).Value = Ticket.TaxPct;
		  _sql_cmd.Parameters.Add("@pTransanctionId", SqlDbType.BigInt).Value = Ticket.TransactionId;
		  _sql_cmd.Parameters.Add("@pAccountOperationId", SqlDbType.BigInt).Value = Ticket.AccountOperationId;
          // TI_TAX_APPLIED is stored as the inverse of IsGrossAmount, matching the negation in the
          // DataRow MapTicket, so a load followed by an update keeps the flag.
          _sql_cmd.Parameters.Add("@TaxApplied", SqlDbType.BigInt).Value = !Ticket.IsGrossAmount;

          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            return false;
          }
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    } // DB_UpdateTicket


    /// <summary>
    /// Writes only TI_ACCOUNT_OPERATION_ID for the ticket. The authorizer id assigned to
    /// LastActionUserId changes the in-memory object but is not part of the statement. True only
    /// when exactly one row is updated.
    /// </summary>
    public static bool DB_UpdateTicketOperationID(Ticket Ticket, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      CashierSessionInfo _sesion = new CashierSessionInfo();
      // Used in Cashier Desk for operations perform by any cashier user.
      _sesion = CommonCashierInformation.CashierSessionInfo();
      Ticket.LastActionUserId = _sesion.AuthorizedByUserId;

      _sb = new StringBuilder();
      _sb.AppendLine(" UPDATE   TICKETS																								 ");
      _sb.AppendLine("    SET   TI_ACCOUNT_OPERATION_ID        = @pAccountOperationId               ");
      _sb.AppendLine("  WHERE   TI_TICKET_ID = @pTicketId                                              ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pTicketId", SqlDbType.BigInt).Value = Ticket.TicketID;
          _sql_cmd.Parameters.Add("@pAccountOperationId", SqlDbType.BigInt).Value = Ticket.AccountOperationId;

          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            return false;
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
    /// <summary>
    /// Marks the given ticket object DISCARDED as a cashier action (last terminal type 0) and
    /// persists it; ids below 1 are rejected before any database work. The passed object is changed
    /// even if the update then fails.
    /// </summary>
    public static bool Cashier_TicketDiscard(Ticket Ticket, int TerminalId, long AccountId, SqlTransaction SqlTrx)
    {
      if (Ticket.TicketID < 1)
      {
        return false;
      }

      Ticket.Status = TITO_TICKET_STATUS.DISCARDED;
      Ticket.LastActionDateTime = WGDB.Now;
      Ticket.LastActionTerminalID = TerminalId;
      Ticket.LastActionTerminalType = 0;
      Ticket.LastActionAccountID = AccountId;

      if (!DB_UpdateTicket(Ticket, SqlTrx, false))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Same discard for a base-type ticket: MapTicket builds a separate derived copy, so the
    /// caller's object keeps its original status and last-action values.
    /// </summary>
    public static bool Cashier_TicketDiscard(WELVOLIA.Common.Ticket Ticket, int TerminalId, long AccountId, SqlTransaction SqlTrx)
    {
      Ticket _ticket;

      if (Ticket.TicketID < 1)
      {
        return false;
      }

      _ticket = MapTicket(Ticket);
      _ticket.Status = TITO_TICKET_STATUS.DISCARDED;
      _ticket.LastActionDateTime = WGDB.Now;
      _ticket.LastActionTerminalID = TerminalId;
      _ticket.LastActionTerminalType = 0;
      _ticket.LastActionAccountID = AccountId;

      if (!DB_UpdateTicket(_ticket, SqlTrx, false))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Turns a PENDING_CANCEL ticket back to VALID and books it as a TITO ticket validation: an
    /// operation, a negative TITO_TICKET_OUT_PRINTED cashier movement and a voucher, all in SqlTrx.
    /// Returns false on any failed step; earlier writes stay in the transaction, so the caller
    /// decides whether to roll back.
    /// </summary>
    public static bool Cashier_ValidateCanceledTicket(Ticket Ticket, Int32 TerminalId, Int64 AccountId, CashierSessionInfo CashierSessionInfo, out ArrayList VoucherList, SqlTransaction SqlTrx)
    {
      VoucherList = new ArrayList();
      Int64 _operation_id;
      List<WELVOLIA.Common.VoucherValidationNumber> _list_voucher_validation_number;
      WELVOLIA.Common.VoucherValidationNumber _voucher_validation_number;
      VoucherTitoTicketOperation _voucher_tito_ticket_operation;


      if (Ticket.TicketID <= 0)
      {
        return false;
      }

      // Only tickets waiting for cancellation can be revalidated; any other status, including
      // VALID, returns false with nothing written.
      if (Ticket.Status != TITO_TICKET_STATUS.PENDING_CANCEL)
      {
        return false;
      }

      Ticket.Status = TITO_TICKET_STATUS.VALID;
      Ticket.LastActionDateTime = WGDB.Now;
      Ticket.LastActionTerminalID = TerminalId;
      Ticket.LastActionTerminalType = 0; // cashier_type.
      Ticket.LastActionAccountID = AccountId;

      if (!DB_UpdateTicket(Ticket, SqlTrx, false))
      {
        return false;
      }

      CashierMovementsTable _cashier_movements;

      CardData _card_data = new CardData();
      if (!CardData.DB_CardGetAllData(AccountId, _card_data))
      {
        return false;
      }

      Currency _mb_offered_balance;
      Currency _mb_total_balance;
      // The operation's balance deltas are the negated ticket amount: a redeemable 40 ticket gives
      // total -40 and offered 0, a non-redeemable one gives total 0 and offered -40.
      if (Ticket.IsRedeemable)
      {
        _mb_total_balance = -Ticket.Amount;
        _mb_offered_balance = 0;
      }
      else
      {
        _mb_total_balance = 0;
        _mb_offered_balance = -Ticket.Amount;
      }
      InsertOperationRequestDto _operation_data = CommonOperationsFactory.Create(CashierSessionInfo.CashierSessionId)
                                                                          .Create(OperationCode.TITO_TICKET_VALIDATION, AccountId, CashierSessionInfo.CashierSessionId, 0, 0, _mb_total_balance, _mb_offered_balance);

      var _operation_id_response = InsertOperationFactory.GetOperationsController(Log.GetLogger())
        .OperationsBusinessLogic
        .InsertOperation(_operation_data, SqlTrx);
      // DataOut is read before Success is checked, but the id is used only after the check
      // confirms the insert succeeded.
      _operation_id = _operation_id_response.DataOut;
      if (!_operation_id_response.Success)
      {
        return false;
      }

      // A new movement table for the given session is filled and saved immediately, unlike
      // DB_CreateTicket, which only appends to tables passed in.
      _cashier_movements = new CashierMovementsTable(CashierSessionInfo);
      _cashier_movements.Add(_operation_id, CASHIER_MOVEMENT.TITO_TICKET_OUT_PRINTED, -Ticket.Amount, AccountId, _card_data.TrackData, "");
      if (_cashier_movements.Save(SqlTrx) == false)
      {
        return false;
      }

      // The voucher lists this single ticket with its validation number, amount, validation type
      // and ticket type, and is built in Print mode under the new operation id.
      _list_voucher_validation_number = new List<WELVOLIA.Common.VoucherValidationNumber>();

      _voucher_validation_number = new WELVOLIA.Common.VoucherValidationNumber();
      _voucher_validation_number.ValidationNumber = Ticket.ValidationNumber;
      _voucher_validation_number.Amount = Ticket.Amount;
      _voucher_validation_number.ValidationType = Ticket.ValidationType;
      _voucher_validation_number.TicketType = Ticket.TicketType;

      _list_voucher_validation_number.Add(_voucher_validation_number);

      _voucher_tito_ticket_operation = new VoucherTitoTicketOperation(new WELVOLIA.Common.VoucherBusinessLogic.Factories.VoucherTitoTicketOperationFactory().Create(Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode.Print,
                                                                                                                                                           _operation_id,
                                                                                                                                                           OperationCode.TITO_TICKET_VALIDATION,
                                                                                                                                                           _card_data.VoucherAccountInfo(false, null, false, -1),
                                                                                                                                                           false,
                                                                                                                                                           _list_voucher_validation_number,
                                                                                                                                                           SqlTrx,
                                                                                                                                                           null,
                                                                                                                                                           true,
                                                                                                                                                           false),
                                                                      SqlTrx);

      // The voucher is saved under the operation id and also handed back through VoucherList.
      _voucher_tito_ticket_operation.Save(_operation_id, SqlTrx);

      VoucherList.Add(_voucher_tito_ticket_operation);

      return true;
    }

    /// <summary>
    /// Update the ticket status to EXPIRED when expiration date is exceeded and the state is VALID | PENDING_PRINT | PENDING_CANCEL
    /// Checks if this behavior is enabled or disabled to update the status with General Param "PendingPrint.AllowToExpire"
    /// PendingPrint.AllowToExpire = 0 means DISCARDED Status for tickets pending print
    /// PendingPrint.AllowToExpire = 1 means EXPIRED Status
    /// Call only when TITO is Installed
    /// </summary>
    public static Boolean DB_ForceTicketCancellationByExpiration(Int64 TicketId, CashierSessionInfo _sesion, SqlTransaction SqlTrx)
    {
      StringBuilder _sb = new StringBuilder();
      bool _pending_print_allow_to_expire;
      Int32 _ticket_type = 0;
      // PendingPrint.AllowToExpire defaults to true. When it is off, a ticket whose current status
      // is PENDING_PRINT is set to DISCARDED; every other case uses EXPIRED. The current status is
      // read first into _ticket_type; if that read throws, the exception is swallowed and
      // _ticket_type stays 0.
      _pending_print_allow_to_expire = GeneralParam.GetBoolean("TITO", "PendingPrint.AllowToExpire", true);

      _sb.AppendLine("SELECT TI_STATUS FROM TICKETS WHERE TI_TICKET_ID = @pTicketId");


      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pTicketId", SqlDbType.BigInt).Value = TicketId;
          _ticket_type = (Int32)_sql_cmd.ExecuteScalar();
        }
      }
      catch
      {
        ;
      }

      _sb.AppendLine(" UPDATE   TICKETS                        ");
      _sb.AppendLine("    SET   TI_STATUS                    = @pExpiredStatus  ");
      _sb.AppendLine("        , TI_LAST_ACTION_DATETIME      = GETDATE() ");
      _sb.AppendLine("        , TI_LAST_ACTION_TERMINAL_ID   = @pCashierSystemTerminal ");
      _sb.AppendLine("        , TI_LAST_ACTION_TERMINAL_TYPE = @pCashierType ");
      _sb.AppendLine("  WHERE   TI_TICKET_ID = @pTicketId ");
      // The row changes only when its expiration has passed and its status is VALID, PENDING_PRINT
      // or PENDING_CANCEL, so calling too early, or on a ticket in any other status, returns
      // false.
      _sb.AppendLine("    AND   TI_EXPIRATION_DATETIME <= GETDATE() ");
      _sb.AppendLine("    AND   TI_STATUS IN ( @pTicketStateValid , @pTicketStatePendingPrint, @pTicketStatePendingCancel) ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pTicketId", SqlDbType.BigInt).Value = TicketId;
          if (_pending_print_allow_to_expire)
          {
            _sql_cmd.Parameters.Add("@pExpiredStatus", SqlDbType.Int).Value = (Int32)TITO_TICKET_STATUS.EXPIRED;
          }
          else if (_ticket_type == (Int32)TITO_TICKET_STATUS.PENDING_PRINT)
          {
            _sql_cmd.Parameters.Add("@pExpiredStatus", SqlDbType.Int).Value = (Int32)TITO_TICKET_STATUS.DISCARDED;
          }
          else
          {
            _sql_cmd.Parameters.Add("@pExpiredStatus", SqlDbType.Int).Value = (Int32)TITO_TICKET_STATUS.EXPIRED;
          }
          _sql_cmd.Parameters.Add("@pCashierSystemTerminal", SqlDbType.BigInt).Value = _sesion.TerminalId;
          // Terminal type 0 records the change as a cashier action from the session's terminal;
          // the action time comes from the database server's GETDATE().
          _sql_cmd.Parameters.Add("@pCashierType", SqlDbType.Int).Value = 0;
          _sql_cmd.Parameters.Add("@pTicketStateValid", SqlDbType.Int).Value = (Int32)TITO_TICKET_STATUS.VALID;
          _sql_cmd.Parameters.Add("@pTicketStatePendingPrint", SqlDbType.Int).Value = (Int32)TITO_TICKET_STATUS.PENDING_PRINT;
          _sql_cmd.Parameters.Add("@pTicketStatePendingCancel", SqlDbType.Int).Value = (Int32)TITO_TICKET_STATUS.PENDING_CANCEL;
          return _sql_cmd.ExecuteNonQuery() == 1;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    }

    /// <summary>
    /// Discards a ticket that is still valid or pending print
    /// </summary>
    public static bool DB_ForceOfflineTicketDiscard(Int64 TicketId, SqlTransaction SqlTrx)
    {
      StringBuilder _sb = new StringBuilder();
      _sb.AppendLine(" UPDATE   TICKETS                        ");
      _sb.AppendLine("    SET   TI_STATUS    = @pDiscardedStatus  ");
      _sb.AppendLine("  WHERE   TI_TICKET_ID = @pTicketId ");
      // The status guard makes the discard conditional: a ticket in any status other than VALID or
      // PENDING_PRINT updates no rows and the method returns false.
      _sb.AppendLine("    AND   (TI_STATUS    = @pTicketStateValid ");
      _sb.AppendLine("    or   TI_STATUS    = @pTicketStatePendingPrint) ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pTicketId", SqlDbType.BigInt).Value = TicketId;
          _sql_cmd.Parameters.Add("@pDiscardedStatus", SqlDbType.Int).Value = TITO_TICKET_STATUS.DISCARDED;
          _sql_cmd.Parameters.Add("@pTicketStateValid", SqlDbType.Int).Value = TITO_TICKET_STATUS.VALID;
          _sql_cmd.Parameters.Add("@pTicketStatePendingPrint", SqlDbType.Int).Value = TITO_TICKET_STATUS.PENDING_PRINT;

          return _sql_cmd.ExecuteNonQuery() == 1;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Sets the money collection of a ticket
    /// </summary>
    public static bool DB_ForceOfflineTicketMoneyCollection(Int64 TicketId, Int64 MoneyCollectionId, SqlTransaction SqlTrx)
    {
      StringBuilder _sb = new StringBuilder();
      _sb.AppendLine(" UPDATE   TICKETS                        ");
      // Unlike DB_UpdateTicket, this sets the collection whatever the ticket's status; false means
      // no row matched or an error was logged.
      _sb.AppendLine("    SET   TI_MONEY_COLLECTION_ID    = @pMoneyCollectionId  ");
      _sb.AppendLine("  WHERE   TI_TICKET_ID = @pTicketId ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pTicketId", SqlDbType.BigInt).Value = TicketId;
          _sql_cmd.Parameters.Add("@pMoneyCollectionId", SqlDbType.BigInt).Value = MoneyCollectionId;

          return _sql_cmd.ExecuteNonQuery() == 1;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Marks the ticket as collected by copying its current money collection id into
    /// TI_COLLECTED_MONEY_COLLECTION and records the cage movement. Afterwards
    /// GetNumTicketsForSession no longer counts it, and
    /// GetAmountTicketsCollectedByMoneyCollectionId includes it in its sum. Any positive row count
    /// counts as success.
    /// </summary>
    public static Boolean DB_UpdateCollectedTickets(Int64 TicketId, Int64 CageMovementId, SqlTransaction _sql_trx)
    {
      StringBuilder _sb;
      _sb = new StringBuilder();
      _sb.AppendLine("UPDATE   TICKETS                                                  ");
      _sb.AppendLine("   SET   TI_COLLECTED_MONEY_COLLECTION = TI_MONEY_COLLECTION_ID,  ");
      _sb.AppendLine("         TI_CAGE_MOVEMENT_ID = @pCageMovementId                   ");
      _sb.AppendLine(" WHERE   TI_TICKET_ID = @pTicketId                                ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _sql_trx.Connection, _sql_trx))
        {
          _sql_cmd.Parameters.Add("@pTicketId", SqlDbType.BigInt).Value = TicketId;
          _sql_cmd.Parameters.Add("@pCageMovementId", SqlDbType.BigInt).Value = CageMovementId;

          if (_sql_cmd.ExecuteNonQuery() > 0)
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
    }

    /// <summary>
    /// Same collection marking without a cage movement; an existing TI_CAGE_MOVEMENT_ID is left as
    /// it is.
    /// </summary>
    public static Boolean DB_UpdateCollectedTickets(Int64 TicketId, SqlTransaction _sql_trx)
    {
      StringBuilder _sb;
      _sb = new StringBuilder();
      _sb.AppendLine("UPDATE   TICKETS                                                  ");
      _sb.AppendLine("   SET   TI_COLLECTED_MONEY_COLLECTION = TI_MONEY_COLLECTION_ID   ");
      _sb.AppendLine(" WHERE   TI_TICKET_ID = @pTicketId                                ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _sql_trx.Connection, _sql_trx))
        {
          _sql_cmd.Parameters.Add("@pTicketId", SqlDbType.BigInt).Value = TicketId;

          if (_sql_cmd.ExecuteNonQuery() > 0)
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
    }

    /// <summary>
    /// Counts tickets in the session's money collections that are not yet collected into that same
    /// collection, meaning the collected column is null or points elsewhere. Example: three tickets
    /// in the session's collection, one already marked by DB_UpdateCollectedTickets, gives 2.
    /// NumTickets stays -1 whenever the count cannot be read.
    /// </summary>
    public static Boolean GetNumTicketsForSession(CashierSessionInfo SessionInfo, out Int32 NumTickets, SqlTransaction Trx)
    {
      NumTickets = -1;

      StringBuilder _sb;
      _sb = new StringBuilder();
      _sb.AppendLine("     SELECT   COUNT(TI_TICKET_ID) ");
      _sb.AppendLine("       FROM   TICKETS ");
      _sb.AppendLine(" INNER JOIN   MONEY_COLLECTIONS ");
      _sb.AppendLine("         ON   TI_MONEY_COLLECTION_ID = MC_COLLECTION_ID ");
      _sb.AppendLine("      WHERE   MC_CASHIER_SESSION_ID = @pSessionId ");
      _sb.AppendLine("        AND   (TI_COLLECTED_MONEY_COLLECTION IS NULL OR TI_COLLECTED_MONEY_COLLECTION <> MC_COLLECTION_ID) ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = SessionInfo.CashierSessionId;

          Object _scalar;

          _scalar = _sql_cmd.ExecuteScalar();

          // COUNT returns a row even with no matches, so a result of 0 is still a success.
          if (_scalar != null && _scalar != DBNull.Value)
          {
            NumTickets = (Int32)_scalar;

            return true;
          }
        }

        // Reached only when the scalar was null or DBNull; NumTickets keeps -1 and false is
        // returned.
        if (NumTickets < 0)
        {
          Log.Message("GetNumTicketsForSession: Couldn't recover the count of tickets.");
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Lists every ticket whose money collection belongs to the session, collected or not. No match
    /// gives an empty list with true; a failure while reading returns false with whatever ids were
    /// already added.
    /// </summary>
    public static Boolean GetTicketsByCashierSessionId(CashierSessionInfo SessionInfo, out List<long> TicketsIdList, SqlTransaction Trx)
    {
      TicketsIdList = new List<long>();

      StringBuilder _sb;
      _sb = new StringBuilder();
      _sb.AppendLine("SELECT   T.TI_TICKET_ID                                  ");
      _sb.AppendLine("  FROM   MONEY_COLLECTIONS MC                            ");
      _sb.AppendLine(" INNER   JOIN TICKETS T                                  ");
      _sb.AppendLine("    ON   MC.MC_COLLECTION_ID = T.TI_MONEY_COLLECTION_ID  ");
      _sb.AppendLine(" WHERE   MC.MC_CASHIER_SESSION_ID = @pSessionId          ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = SessionInfo.CashierSessionId;
          using (SqlDataReader _dr = _sql_cmd.ExecuteReader())
          {
            while (_dr.Read())
            {
              TicketsIdList.Add(_dr.GetInt64(0));
            }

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

    /// <summary>
    /// Sums TI_AMOUNT of the tickets collected into the given money collection; ISNULL turns an
    /// empty set into 0, so the Decimal cast holds and 0 is a valid answer.
    /// </summary>
    public static Boolean GetAmountTicketsCollectedByMoneyCollectionId(Int64 MoneyCollectionId, out Decimal AmountCollectedTickets, SqlTransaction Trx)
    {
      AmountCollectedTickets = 0;

      try
      {
        StringBuilder _sb;
        _sb = new StringBuilder();
        _sb.AppendLine("SELECT   ISNULL(SUM(TI_AMOUNT), 0)                                      ");
        _sb.AppendLine("  FROM   TICKETS                                             ");
        _sb.AppendLine(" WHERE   TI_COLLECTED_MONEY_COLLECTION = @pMoneyCollectionId ");
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pMoneyCollectionId", SqlDbType.BigInt).Value = MoneyCollectionId;

          AmountCollectedTickets = (Decimal)_sql_cmd.ExecuteScalar();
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
    /// Detects a row already stored for this object's transaction, creating terminal and validation
    /// number; the number is passed through DBO.ENCRYPT to compare with the stored column. There is
    /// no exception handling here, so database errors reach the caller.
    /// </summary>
    public Boolean DB_IsTicketAlreadyCreated(SqlTransaction Trx)
    {
      StringBuilder _sb;
      _sb = new StringBuilder();
      _sb.AppendLine("SELECT   COUNT(*)                                                  ");
      _sb.AppendLine("  FROM   TICKETS                                                   ");
      _sb.AppendLine(" WHERE   TI_TRANSACTION_ID      = @pTransactionId                  ");
      _sb.AppendLine("   AND   TI_CREATED_TERMINAL_ID = @pCreatedTerminalId              ");
      _sb.AppendLine("   AND   TI_VALIDATION_NUMBER   = DBO.ENCRYPT(@pValidationNumber)  ");

      using (SqlCommand _sql_cmd_select = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
      {
        _sql_cmd_select.Parameters.Add("@pCreatedTerminalId", SqlDbType.Int).Value = CreatedTerminalId;
        _sql_cmd_select.Parameters.Add("@pValidationNumber", SqlDbType.BigInt).Value = ValidationNumber;
        _sql_cmd_select.Parameters.Add("@pTransactionId", SqlDbType.BigInt).Value = TransactionId;

        return (int)_sql_cmd_select.ExecuteScalar() > 0;
      }
    }

    /// <summary>
    /// Count undoable tickets by Operation Id
    /// </summary>
    public static Int32 CountUndoableTicketsForOperation(Int64 OperationId, SqlTransaction Trx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" SELECT COUNT(*)                                                        ");
        _sb.AppendLine("   FROM TICKETS                                                         ");
        // The operation id and the VALID status are formatted as numbers straight into the SQL
        // text. The method returns 0 both when no valid tickets exist and when the query fails,
        // the latter after logging the operation id.
        _sb.AppendLine(string.Format("  WHERE TI_TRANSACTION_ID = {0}                              ", OperationId));
        _sb.AppendLine(string.Format("    AND TI_STATUS = {0}                    ", (int)TITO_TICKET_STATUS.VALID));

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          Object _o = _sql_cmd.ExecuteScalar();
          if (_o != null)
          {
            return (Int32)_o;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Warning(string.Format("Class: WELVOLIA.CommonA.Ticket | Method: CountUndoableTicketsForOperation | params: OperationId = {0}", OperationId));
        Log.Exception(_ex);
      }

      return 0;
    }



    public static Boolean DB_GetTicketsFromOperation(Int64 OperationId, out List<long> TicketList)
    {
      // Runs the lookup in its own DB_TRX, which ends when the using block disposes it.
      using (DB_TRX _trx = new DB_TRX())
      {
        return DB_GetTicketsFromOperation(OperationId, out TicketList, _trx.SqlTransaction);
      }
    } // DB_GetTicketsFromOperation
    /// <summary>
    /// Get tickets from an operation id
    /// </summary>
    public static Boolean DB_GetTicketsFromOperation(Int64 OperationId, out List<long> TicketList, SqlTransaction Trx, int CancelPeriod = 0)
    {
      TicketList = new List<long>();
      StringBuilder _sb = new StringBuilder();
      _sb.AppendLine(" SELECT TI_TICKET_ID                                                              ");
      _sb.AppendLine("   FROM TICKETS WITH (INDEX (IX_ti_transaction_id_terminal_id_validation_number)) ");
      _sb.AppendLine("  WHERE TI_TRANSACTION_ID = @pOpId                                                ");

      // Unless both the local payment system is installed and gaming hall mode is on, only
      // cashier-created tickets are included. The same condition decides both the SQL filter and
      // the @pTerminalType parameter, so the two checks must stay identical.
      if (!Bralavia.CommonExtended.LocalPaymentSystem.Installed || !Misc.IsGamingHallModeEnabled())
      {
        _sb.AppendLine("    AND TI_CREATED_TERMINAL_TYPE = @pTerminalType               ");
      }

      _sb.AppendLine("  ORDER BY TI_CREATED_DATETIME DESC         ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pOpId", SqlDbType.BigInt).Value = OperationId;
          if (!Bralavia.CommonExtended.LocalPaymentSystem.Installed || !Misc.IsGamingHallModeEnabled())
          {
            _sql_cmd.Parameters.Add("@pTerminalType", SqlDbType.Int).Value = (int)TITO_TERMINAL_TYPE.CASHIER;
          }

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              TicketList.Add(_reader.GetInt64(0));
            }
            _reader.Close();
          }
        }
      }
      catch (Exception)
      {
        return false;
      }
      return true;
    } // DB_GetTicketsFromOperation

    /// <summary>
    /// Load tickets for cashier handpay
    /// </summary>
    public static Boolean LoadTicketsForHandPay(Int32 TerminalId
                                                , Int64 TransactionId
                                                , Decimal HandPayAmount
                                                , TITO_TICKET_STATUS TicketStatus
                                                , TITO_TICKET_TYPE TitoTicketType
                                                , out DataTable TicketsTable
                                                , SqlTransaction SqlTrx)
    {
      TicketsTable = new DataTable();

      StringBuilder _sb;

      _sb = new StringBuilder();
      // A ticket matches on creating terminal, transaction, exact amount and type, and is either
      // in the requested status or still PENDING_PRINT; the table holds only TI_TICKET_ID and is
      // left empty, with false, when the query fails.
      _sb.AppendLine("SELECT   TI_TICKET_ID                             ");
      _sb.AppendLine("  FROM   TICKETS WITH (INDEX (IX_ti_transaction_id_terminal_id_validation_number)) ");
      _sb.AppendLine(" WHERE   TI_CREATED_TERMINAL_ID = @pTerminalID    ");
      _sb.AppendLine("   AND   TI_TRANSACTION_ID      = @pTransactionID ");
      _sb.AppendLine("   AND   TI_AMOUNT              = @pHandpayAmount ");
      _sb.AppendLine("   AND   TI_TYPE_ID             = @pTicketType    ");
      _sb.AppendLine("   AND   (TI_STATUS = @pTicketStatus1 or TI_STATUS = @pTicketStatus2)   ");


      try
      {
        using (SqlCommand _sql_comm = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_comm.Parameters.Add("@pTerminalID", SqlDbType.Int).Value = TerminalId;
          _sql_comm.Parameters.Add("@pTransactionID", SqlDbType.BigInt).Value = TransactionId;
          _sql_comm.Parameters.Add("@pHandPayAmount", SqlDbType.Decimal).Value = HandPayAmount;
          _sql_comm.Parameters.Add("@pTicketType", SqlDbType.Int).Value = TitoTicketType;
          _sql_comm.Parameters.Add("@pTicketStatus1", SqlDbType.Int).Value = TicketStatus;
          _sql_comm.Parameters.Add("@pTicketStatus2", SqlDbType.Int).Value = TITO_TICKET_STATUS.PENDING_PRINT;
          using (SqlDataAdapter _data = new SqlDataAdapter(_sql_comm))
          {
            _data.Fill(TicketsTable);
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

    /// <summary>
    /// Returns the newest ticket with the given validation number, mapped by the DataRow MapTicket,
    /// or null when none exists. A failed query also gives null, because LoadTicketsByCondition
    /// leaves a new empty table in that case.
    /// </summary>
    public static Ticket LoadTicketByValidationNumber(Int64 ValidationNumber, SqlTransaction Trx)
    {
      DataTable _tickets;
      _tickets = new DataTable();
      // The condition compares the stored encrypted column, so the number is encrypted before
      // comparing.
      LoadTicketsByCondition(String.Format("TI_VALIDATION_NUMBER = DBO.ENCRYPT({0})", ValidationNumber), ref _tickets, Trx);

      if (_tickets.Rows.Count > 0)
      {
        return MapTicket(_tickets.Rows[0]);
      }

      return null;

    }
    public static Ticket LoadTicket(Int64 TicketId)
    {
      // Runs LoadTicket inside its own DB_TRX and passes false for IsApplyTax.
      using (DB_TRX _TRX = new DB_TRX())
      {
        return LoadTicket(TicketId, _TRX.SqlTransaction, false);
      }
    } // LoadTicket
    /// <summary>
    /// Returns a mapped ticket when the query succeeds and exactly one row matches; otherwise it
    /// returns the unpopulated new Ticket, which callers such as UndoTicket detect by TicketID
    /// below 1.
    /// </summary>
    public static Ticket LoadTicket(Int64 TicketId, SqlTransaction SqlTrx, bool IsApplyTax)
    {
      Ticket _ticket_data;
      DataTable _tickets;

      Boolean _error;

      _ticket_data = new Ticket();
      _tickets = new DataTable();


      _error = false;

      if (!LoadTicketsByCondition(" TI_TICKET_ID = " + TicketId, ref _tickets, SqlTrx))
      {
        _error = true;
      }

      if (_tickets.Rows.Count != 1)
      {
        _error = true;
      }

      if (!_error)
      {
        _ticket_data = MapTicket(_tickets.Rows[0]);
      }


      return _ticket_data;
    } // LoadTicket

    /// <summary>
    /// Loads several tickets with one IN list built from the ids; for example [5, 9, 12] gives
    /// TI_TICKET_ID IN ( 5,9,12 ). The result is all or nothing: if the row count differs from
    /// ids.Count, for instance because an id is missing or repeated, an empty list is returned.
    /// Rows come back newest first, not in the order of ids.
    /// </summary>
    public static List<Ticket> LoadTickets(List<Int64> ids, SqlTransaction SqlTrx, bool IsApplyTax)
    {
      List<Ticket> _ticket_list;
      DataTable _tickets;

      Boolean _error;

      _tickets = new DataTable();
      _ticket_list = new List<Ticket>();

      _error = false;

      string idsCondition = string.Empty;

      for (int i = 0; i < ids.Count; i++)
      {
        idsCondition += ids[i];
        if (i != ids.Count - 1)
        {
          idsCondition += ",";
        }
      }

      if (!LoadTicketsByCondition(" TI_TICKET_ID IN ( " + idsCondition + " )", ref _tickets, SqlTrx))
      {
        _error = true;
      }

      if (_tickets.Rows.Count != ids.Count)
      {
        _error = true;
      }

      if (!_error)
      {
        for (int i = 0; i < _tickets.Rows.Count; i++)
        {
          _ticket_list.Add(MapTicket(_tickets.Rows[i]));
        }
      }

      return _ticket_list;
    } // LoadTickets





    /// <summary>
    /// Maps one row from LoadTicketsByCondition by the aliases that query defines
    /// (MONEY_COLLECTION, LAST_TERMINAL_ID, PROMOTION, VENUE_ID and others), so renaming a column
    /// there breaks these casts. The direct casts hold because the query wraps those columns in
    /// ISNULL; only expiration and last-action time may be DBNull, and then they keep their
    /// defaults.
    /// </summary>
    private static Ticket MapTicket(DataRow _row)
    {
      Ticket _ticket;
      _ticket = new Ticket();

      _ticket.TicketID = (Int64)_row["TI_TICKET_ID"];
      _ticket.ValidationNumber = (Int64)_row["TI_VALIDATION_NUMBER"];
      _ticket.FormattedTicketNumber = (String)_row["TI_FORMATTED_TICKET_NUMBER"];
      _ticket.ValidationType = (TITO_VALIDATION_TYPE)_row["TI_VALIDATION_TYPE"];
      _ticket.Amount = (Decimal)_row["TI_AMOUNT"];
      _ticket.Status = (TITO_TICKET_STATUS)_row["TI_STATUS"];
      _ticket.TicketType = (TITO_TICKET_TYPE)_row["TI_TYPE_ID"];
      _ticket.CreatedDateTime = (DateTime)_row["TI_CREATED_DATETIME"];
      _ticket.CreatedTerminalId = (Int32)_row["TI_CREATED_TERMINAL_ID"];
      _ticket.CreatedTerminalName = (String)_row["TERMINAL_NAME"];
      _ticket.CreatedTerminalType = (Int32)_row["TI_CREATED_TERMINAL_TYPE"];
      _ticket.TransactionId = (Int64)_row["TI_TRANSACTION_ID"];
      _ticket.AccountOperationId = (Int64)_row["TI_ACCOUNT_OPERATION_ID"];
      _ticket.CreatedPlaySessionId = (Int64)_row["TI_CREATED_PLAY_SESSION_ID"];
      if (_row["TI_EXPIRATION_DATETIME"] != null && _row["TI_EXPIRATION_DATETIME"] != DBNull.Value)
      {
        _ticket.ExpirationDateTime = (DateTime)_row["TI_EXPIRATION_DATETIME"];
      }
      _ticket.MoneyCollectionID = (Int64)_row["MONEY_COLLECTION"];
      _ticket.CreatedAccountID = (Int64)_row["CREATED_ACCOUNT_ID"];
      _ticket.LastActionTerminalID = (Int32)_row["LAST_TERMINAL_ID"];
      _ticket.LastActionTerminalName = (String)_row["LAST_TERMINAL_NAME"];
      if (_row["TI_LAST_ACTION_DATETIME"] != null && _row["TI_LAST_ACTION_DATETIME"] != DBNull.Value)
      {
        _ticket.LastActionDateTime = (DateTime)_row["TI_LAST_ACTION_DATETIME"];
      }
      _ticket.LastActionAccountID = (Int64)_row["LAST_ACCOUNT_ID"];
      _ticket.LastActionTerminalType = (Int32)_row["LAST_TERMINAL_TYPE"];
      _ticket.PromotionID = (Int64)_row["PROMOTION"];
      _ticket.CollectedMoneyCollection = (Int64)_row["COLLECTED"];
      _ticket.MachineTicketNumber = (Int32)_row["TI_MACHINE_NUMBER"];
      _ticket.Amt_0 = (Decimal)_row["TI_AMT0"];
      _ticket.Cur_0 = (String) _row["TI_CUR0"];
      _ticket.Amt_1 = (Decimal)_row["TI_AMT1"];
      _ticket.Cur_1 = (String)_row["TI_CUR1"];
      _ticket.VenueId = (Int32)_row["VENUE_ID"];
      // The stored column records that tax was applied, so the gross-amount flag is its negation.
      _ticket.IsGrossAmount = !((Boolean)_row["TI_TAX_APPLIED"]);

      return _ticket;
    }
    /// <summary>
    /// Runs the shared ticket SELECT with an optional WHERE condition and fills a new table into
    /// TicketsTable, newest first. The condition text is appended as given, so callers format ids
    /// or DBO.ENCRYPT calls into it themselves. On failure the new table stays empty and false is
    /// returned after logging.
    /// </summary>
    public static Boolean LoadTicketsByCondition(String Condition, ref DataTable TicketsTable, SqlTransaction SqlTrx)
    {

      StringBuilder _sb;

      TicketsTable = new DataTable(); ;
      _sb = new StringBuilder();
      // DISTINCT collapses rows that the left joins repeat with identical values.
      _sb.AppendLine("   SELECT DISTINCT  TI_TICKET_ID                                                                                                                                      ");
      _sb.AppendLine("          , DBO.DECRYPT(TI_VALIDATION_NUMBER) AS TI_VALIDATION_NUMBER                                                                                         ");
      _sb.AppendLine("          , TI_FORMATTED_TICKET_NUMBER                                                                                                                        ");
      // TI_AMOUNT is reported in @pNatCur: TI_AMT0, or TI_AMOUNT when TI_AMT0 is null or 0, is
      // converted from TI_CUR0, defaulting to @pNatCur, by dbo.ApplyExchange2.
      _sb.AppendLine("          , dbo.ApplyExchange2((CASE WHEN TI_AMT0 is null or TI_AMT0 = 0 THEN TI_AMOUNT ELSE TI_AMT0 END), ISNULL(TI_CUR0, @pNatCur), @pNatCur) as TI_AMOUNT  ");
      _sb.AppendLine("          , TI_STATUS                                                                                                                                         ");
      _sb.AppendLine("          , TI_TYPE_ID                                                                                                                                        ");
      _sb.AppendLine("          , TI_CREATED_DATETIME                                                                                                                               ");
      _sb.AppendLine("          , TI_CREATED_TERMINAL_ID                                                                                                                            ");
      // Created terminal types 0 and 2 take their name from CASHIER_TERMINALS and other types from
      // TERMINALS, while the last-action name switches only on type 0; missing names become empty
      // strings.
      _sb.AppendLine("          , ISNULL(CASE WHEN TI_CREATED_TERMINAL_TYPE IN (0, 2) THEN CT.CT_NAME ELSE TE.TE_NAME END, '') TERMINAL_NAME                                        ");
      _sb.AppendLine("          , TI_CREATED_TERMINAL_TYPE                                                                                                                          ");
      _sb.AppendLine("          , ISNULL(TT.TT_NAME, '') TERMINAL_TYPE_NAME                                                                                                         ");
      _sb.AppendLine("          , TI_EXPIRATION_DATETIME                                                                                                                            ");
      _sb.AppendLine("          , ISNULL(TI_MONEY_COLLECTION_ID, 0) MONEY_COLLECTION                                                                                                ");
      _sb.AppendLine("          , ISNULL(TI_CREATED_ACCOUNT_ID, 0) CREATED_ACCOUNT_ID                                                                                               ");
      _sb.AppendLine("          , ISNULL(TI_LAST_ACTION_TERMINAL_ID, 0) LAST_TERMINAL_ID                                                                                            ");
      _sb.AppendLine("          , ISNULL(CASE WHEN TI_LAST_ACTION_TERMINAL_TYPE = 0 THEN CT2.CT_NAME ELSE TE2.TE_NAME END, '') LAST_TERMINAL_NAME                                   ");
      _sb.AppendLine("          , TI_LAST_ACTION_DATETIME                                                                                                                           ");
      _sb.AppendLine("          , ISNULL(TI_LAST_ACTION_ACCOUNT_ID, 0) LAST_ACCOUNT_ID                                                                                              ");
      _sb.AppendLine("          , ISNULL(TI_LAST_ACTION_TERMINAL_TYPE, 0) LAST_TERMINAL_TYPE                                                                                        ");
      _sb.AppendLine("          , ISNULL(TT2.TT_NAME, '') LAST_TERMINAL_TYPE_NAME                                                                                                   ");
      _sb.AppendLine("          , ISNULL(TI_PROMOTION_ID, 0) PROMOTION                                                                                                              ");
      _sb.AppendLine("          , ISNULL(TI_COLLECTED_MONEY_COLLECTION, 0) COLLECTED                                                                                                ");
      _sb.AppendLine("          , TI_VALIDATION_TYPE                                                                                                                                ");
      _sb.AppendLine("          , ISNULL(TI_MACHINE_NUMBER, 0) TI_MACHINE_NUMBER                                                                                                    ");
      _sb.AppendLine("          , ISNULL(TI_TRANSACTION_ID, 0) TI_TRANSACTION_ID                                                                                                    ");
      _sb.AppendLine("          , ISNULL(TI_CREATED_PLAY_SESSION_ID, 0) TI_CREATED_PLAY_SESSION_ID                                                                                  ");
      _sb.AppendLine("          , ISNULL(TI_AMT0, TI_AMOUNT) as TI_AMT0                                                                                                             ");
      _sb.AppendLine("          , ISNULL(TI_CUR0, @pNatCur) as TI_CUR0                                                                                                              ");
      // TI_AMT1 falls back to the converted original amount when the column is null, and TI_CUR1
      // falls back to @pNatCur.
      _sb.AppendLine("          , ISNULL(TI_AMT1, dbo.ApplyExchange2(ISNULL(TI_AMT0, TI_AMOUNT), ISNULL(TI_CUR0, @pNatCur), @pNatCur) ) as TI_AMT1                                  ");
      _sb.AppendLine("          , ISNULL(TI_CUR1, @pNatCur) as TI_CUR1                                                                                                              ");
      _sb.AppendLine("          , ISNULL(TI_COLLECTED, 0) TI_COLLECTED                                                                                                              ");
      _sb.AppendLine("          , ISNULL(TI_ACCOUNT_OPERATION_ID, 0) TI_ACCOUNT_OPERATION_ID                                                                                        ");
      _sb.AppendLine("          , ISNULL(TI_PRIZE_TAX_AMOUNT, 0) TI_PRIZE_TAX_AMOUNT                                                                                                ");
      _sb.AppendLine("          , ISNULL(TI_PRIZE_TAX_PCT, 0) TI_PRIZE_TAX_PCT                                                                                                      ");
      _sb.AppendLine("          , ISNULL(infoCreated.VE_VENUE_ID, 0) as VENUE_ID                                                                                                    ");
      _sb.AppendLine("          , ISNULL(TI_TAX_APPLIED, 0) as TI_TAX_APPLIED                                                                                                       ");
      _sb.AppendLine("          , (SELECT TE_NAME FROM TERMINALS ts WHERE ts.TE_TERMINAL_ID = hp.HP_TERMINAL_ID) TERMINAL_HANDPAY                                                   ");
      _sb.AppendLine("FROM			TICKETS														TI                                                                                                                ");
      _sb.AppendLine("LEFT JOIN [dbo].[HANDPAYS] hp                                                                                                                                 ");
      _sb.AppendLine("	ON	1=1                                                                                                                                                     ");
      _sb.AppendLine("	AND TI.TI_TRANSACTION_ID = hp.HP_OPERATION_ID                                                                                                               ");
      _sb.AppendLine("LEFT JOIN TERMINALS												TE                                                                                                                  ");
      _sb.AppendLine("	ON	1=1                                                                                                                                                     ");
      _sb.AppendLine("	AND TE.TE_TERMINAL_ID = TI_CREATED_TERMINAL_ID                                                                                                              ");
      _sb.AppendLine("LEFT JOIN TERMINALS												TE2                                                                                                                 ");
      _sb.AppendLine("	ON	1=1                                                                                                                                                     ");
      _sb.AppendLine("	AND TE2.TE_TERMINAL_ID = TI_LAST_ACTION_TERMINAL_ID                                                                                                         ");
      _sb.AppendLine("LEFT JOIN CASHIER_TERMINALS								CT                                                                                                                  ");
      _sb.AppendLine("	ON	1=1                                                                                                                                                     ");
      _sb.AppendLine("	AND ( CT.CT_terminal_ID = TI_CREATED_TERMINAL_ID                                                                                                            ");
      _sb.AppendLine("	  AND TE.TE_TERMINAL_ID = CT.CT_TERMINAL_ID)                                                                                                                ");
      _sb.AppendLine("  OR (CT.ct_cashier_id = TI_CREATED_TERMINAL_ID)                                                                                                              ");
      _sb.AppendLine("LEFT JOIN CASHIER_TERMINALS								CT2                                                                                                                 ");
      _sb.AppendLine("	ON	1=1                                                                                                                                                     ");
      _sb.AppendLine("	AND CT2.CT_CASHIER_ID = TI_LAST_ACTION_TERMINAL_ID                                                                                                          ");
      _sb.AppendLine("LEFT JOIN TERMINAL_TYPES										TT                                                                                                                ");
      _sb.AppendLine("	ON	1=1                                                                                                                                                     ");
      _sb.AppendLine("	AND TT.TT_TYPE = TI_CREATED_TERMINAL_TYPE                                                                                                                   ");
      _sb.AppendLine("LEFT JOIN TERMINAL_TYPES										TT2                                                                                                               ");
      _sb.AppendLine("	ON	1=1                                                                                                                                                     ");
      _sb.AppendLine("	AND TT2.TT_TYPE = TI_LAST_ACTION_TERMINAL_TYPE                                                                                                              ");
      _sb.AppendLine("LEFT JOIN dbo.fn_GetBankAreaVenueInfo(NULL) infoCreated                                                                                                       ");
      _sb.AppendLine("	ON	1=1                                                                                                                                                     ");
      _sb.AppendLine("	AND (	infoCreated.BK_BANK_ID = TE.TE_BANK_ID			OR infoCreated.BK_BANK_ID = CT.CT_BANK_ID )                                                               ");


      if (!String.IsNullOrEmpty(Condition))
      {
        _sb.AppendLine("    WHERE   " + Condition);
      }

      _sb.AppendLine(" ORDER BY   TI_CREATED_DATETIME DESC ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          // @pNatCur is the cashier's current ISO code in floor dual-currency mode when one is
          // set, otherwise the national currency, so every converted amount above follows that
          // choice.
          if (Bralavia.CommonExtended.CashierInfo.IsFloorDualCurrencyEnabled() && !String.IsNullOrEmpty(CommonCashierInformation.CurrentIsoCode))
          {
            _sql_cmd.Parameters.Add("@pNatCur", SqlDbType.NVarChar).Value = CommonCashierInformation.CurrentIsoCode;
          }
          else
          {
            _sql_cmd.Parameters.Add("@pNatCur", SqlDbType.NVarChar).Value = WELVOLIA.Common.CurrencyExchange.GetNationalCurrency();
          }

          using (SqlDataAdapter _da = new SqlDataAdapter(_sql_cmd))
          {
            _da.Fill(TicketsTable);
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }

      return true;
    } // LoadTicketsByCondition
    /// <summary>
    /// Reads the account promotion currently assigned to the terminal, joined to its promotion row.
    /// No match leaves the outputs at 0 and DateTime.MinValue, which DB_CreateTicket treats as
    /// nothing found; a promotion without expiration yields the day after today's opening, with a
    /// warning. Exceptions are not caught here.
    /// </summary>
    private void GetAccountPromotionAndExpirationDate(Int64 TerminalId, out Int64 AccountPromotionId, out DateTime ExpirationDate, out Int64 PromotionId, SqlTransaction Trx)
    {
      StringBuilder _sb = new StringBuilder();

      ExpirationDate = DateTime.MinValue;
      AccountPromotionId = 0;
      PromotionId = 0;

      _sb.AppendLine("    SELECT   TE_ACCOUNT_PROMOTION_ID                                         ");
      _sb.AppendLine("           , ACP_EXPIRATION                                                  ");
      _sb.AppendLine("           , ACP_PROMO_ID                                                    ");
      _sb.AppendLine("      FROM   TERMINALS                                                       ");
      _sb.AppendLine("INNER JOIN   ACCOUNT_PROMOTIONS ON TE_ACCOUNT_PROMOTION_ID = ACP_UNIQUE_ID   ");
      _sb.AppendLine("     WHERE   TE_TERMINAL_ID = @pCreatedTerminalId                            ");

      using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
      {
        _sql_cmd.Parameters.Add("@pCreatedTerminalId", SqlDbType.BigInt).Value = TerminalId;

        using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
        {
          if (_reader.Read())
          {
            AccountPromotionId = _reader.GetInt64(0);
            PromotionId = _reader.GetInt64(2);
            if (!_reader.IsDBNull(1))
            {
              ExpirationDate = _reader.GetDateTime(1);
            }
            else
            {
              ExpirationDate = Misc.TodayOpening().AddDays(1);
              Log.Warning("ACP_PROMO_ID " + PromotionId.ToString() + " DOESNT EXPIRE, TICKET EXPIRATION SET TO 1 DAY");
            }
          }
        }
      }
    }

    /// <summary>
    /// Inserts a discarded ticket status change in the tickets audit
    /// </summary>
    public static bool DB_InsertTicketsAuditStatusChange(Int64 ValidationNumber, 
                                                         ENUM_TITO_REDEEM_TICKET_TRANS_STATUS MachineStatus,
                                                         ENUM_TITO_IS_VALID_TICKET_MSG ValidateStatus, SqlTransaction SqlTrx)
    {
      StringBuilder _sb = new StringBuilder();
      try
      {
        // The audit row is written with ticket id 0 and status DISCARDED, keyed by the encrypted
        // validation number, with the machine and validation reject reasons; the insert time comes
        // from GETDATE(). True only when one row is inserted.
        _sb.AppendLine(" INSERT INTO TICKETS_AUDIT_STATUS_CHANGE               ");
        _sb.AppendLine("             (                                         ");
        _sb.AppendLine("               TIA_INSERT_DATE                         ");
        _sb.AppendLine("             , TIA_TICKET_ID                           ");
        _sb.AppendLine("             , TIA_VALIDATION_NUMBER                   ");
        _sb.AppendLine("             , TIA_STATUS                              ");
        _sb.AppendLine("             , TIA_REJECT_REASON_EGM                   ");
        _sb.AppendLine("             , TIA_REJECT_REASON_WCP                   ");
        _sb.AppendLine("             )                                         ");
        _sb.AppendLine("     VALUES  (                                         ");
        _sb.AppendLine("               GETDATE()                               ");
        _sb.AppendLine("             , 0                                       ");
        _sb.AppendLine("             , DBO.ENCRYPT(@pTiValidationNumber)       ");
        _sb.AppendLine("             , @pTiStatus                              "); //status = TITO_TICKET_STATUS.DISCARDED
        _sb.AppendLine("             , @pMachineStatus                         ");
        _sb.AppendLine("             , @pValidateStatus)                       ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pTiValidationNumber", SqlDbType.BigInt).Value = ValidationNumber;
          _sql_cmd.Parameters.Add("@pTiStatus", SqlDbType.Int).Value = TITO_TICKET_STATUS.DISCARDED;
          _sql_cmd.Parameters.Add("@pMachineStatus", SqlDbType.BigInt).Value = MachineStatus;
          _sql_cmd.Parameters.Add("@pValidateStatus", SqlDbType.BigInt).Value = ValidateStatus;

          if (_sql_cmd.ExecuteNonQuery() == 1)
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
    }

    /// <summary>
    /// Updates the reject reasons of a ticket
    /// </summary>
    public static bool DB_UpdateTicketRejectReason(Int64 TicketId,
                                                   ENUM_TITO_REDEEM_TICKET_TRANS_STATUS MachineStatus,
                                                   ENUM_TITO_IS_VALID_TICKET_MSG ValidateStatus, SqlTransaction SqlTrx)
    {
      StringBuilder _sb = new StringBuilder();

      try
      {
        // Stores both reject reasons on the ticket row; true only when exactly one row was
        // updated, so an unknown id returns false.
        _sb.AppendLine("  UPDATE                                                ");
        _sb.AppendLine(" TICKETS                                                ");
        _sb.AppendLine("     SET  TI_REJECT_REASON_EGM  = @pMachineStatus       ");
        _sb.AppendLine("        , TI_REJECT_REASON_WCP  = @pValidateStatus      ");
        _sb.AppendLine("   WHERE  TI_TICKET_ID          = @pTicketId            ");


        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pTicketId", SqlDbType.BigInt).Value = TicketId;

          _sql_cmd.Parameters.Add("@pMachineStatus", SqlDbType.BigInt).Value = MachineStatus;
          _sql_cmd.Parameters.Add("@pValidateStatus", SqlDbType.BigInt).Value = ValidateStatus;

          if (_sql_cmd.ExecuteNonQuery() == 1)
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
    }

    /// <summary>
    /// Undo ticket
    /// </summary> 
    public static bool UndoTicket(Int64 TicketId, out TITO_TICKET_STATUS TicketStatus, SqlTransaction Trx, long UserId = 0, bool forceUserId = false)
    {
      // The out status defaults to DISCARDED. A non-positive TicketId returns true without
      // touching the database; otherwise the status before the change is returned and the ticket
      // is set to DISCARDED, so the caller can tell what was undone.
      TicketStatus = TITO_TICKET_STATUS.DISCARDED;

      if (TicketId > 0)
      {
        Ticket _ticket_data;
        _ticket_data = LoadTicket(TicketId, Trx, false);

        if (_ticket_data.TicketID < 1)
        {
          return false;
        }

        TicketStatus = _ticket_data.Status;
        _ticket_data.Status = TITO_TICKET_STATUS.DISCARDED;
        _ticket_data.LastActionDateTime = WGDB.Now;
        // A non-zero UserId becomes the last-action user, but DB_UpdateTicket may still replace it
        // with the session authorizer unless forceUserId is true.
        if (UserId != 0)
        {
          _ticket_data.LastActionUserId = UserId;
        }

        if (!DB_UpdateTicket(_ticket_data, Trx, forceUserId))
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Undo ticket voided
    /// </summary> 
    public static bool UndoTicketVoided(Int64 TicketId, out TITO_TICKET_STATUS TicketStatus, SqlTransaction Trx, long UserId = 0)
    {
      TicketStatus = TITO_TICKET_STATUS.DISCARDED;

      if (TicketId > 0)
      {
        Ticket _ticket_data;
        _ticket_data = LoadTicket(TicketId, Trx, false);

        if (_ticket_data.TicketID < 1)
        {
          return false;
        }

        // The restored status is the newest audit entry that was VALID or PENDING_PRINT, or
        // PENDING_CANCEL when PendingCancel.AllowToVoid is 1; with no such entry the ticket is
        // left unchanged and false returned. Non-positive ids return true with DISCARDED, as in
        // UndoTicket, and forceUserId is false here, so a session authorizer overrides UserId.
        if (!GetPreviousTicketStatus(TicketId, out TicketStatus, Trx))
        {
          return false;
        }

        _ticket_data.Status = TicketStatus;
        _ticket_data.LastActionDateTime = WGDB.Now;
        if (UserId != 0)
        {
          _ticket_data.LastActionUserId = UserId;
        }

        if (!DB_UpdateTicket(_ticket_data, Trx, false))
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Update flag tax applied
    /// </summary>   
    public static bool UpdateTicketToSetFlagIsGrossAmount(Ticket Ticket, bool IsGrossAmount,SqlTransaction Trx)
    {
      // Reloads the ticket, so every written column except the flag and action time comes from the
      // stored row rather than from the caller's object. Non-positive ids return true with no
      // database work.
      if (Ticket.TicketID > 0)
      {
        Ticket _ticket_data;
        _ticket_data = LoadTicket(Ticket.TicketID, Trx, false);

        if (_ticket_data.TicketID < 1)
        {
          return false;
        }

        _ticket_data.IsGrossAmount = IsGrossAmount;
        _ticket_data.LastActionDateTime = WGDB.Now;
        if (!DB_UpdateTicket(_ticket_data, Trx, false))
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Get Partial tickets to insert to cashier when Limit Exceeded button is pressed
    /// According with the limit amount
    /// </summary>   
    public static List<decimal> GetPartialTicketsAmountsByLimit(decimal TotalAmount, decimal LimitAmount)
    {
      List<decimal> _amounts_to_insert = new List<decimal>();
      decimal _min_ticket_amount;

      // Each partial ticket is one unit below the limit. Example: total 250 with limit 101 gives a
      // step of 100, two full tickets and a remainder of 50, so [100, 100, 50]. A limit of 0 or
      // less returns the whole total as one entry; a limit of exactly 1 makes the step 0, the
      // division throws, the error is logged and an empty list is returned.
      _min_ticket_amount = LimitAmount - 1;

      try
      {
        if (LimitAmount > 0)
        {
          Int32 _ticket_to_create;

          _ticket_to_create = (Int32)(TotalAmount / _min_ticket_amount);

          decimal _amount_reminder;

          _amount_reminder = 0;

          for (int i = 0; i < _ticket_to_create; i++)
          {
            _amounts_to_insert.Add(_min_ticket_amount);
          }
          _amount_reminder = TotalAmount % _min_ticket_amount;
          if (_amount_reminder > 0)
          {
            _amounts_to_insert.Add(_amount_reminder);
          }
        }
        else
        {
          _amounts_to_insert.Add(TotalAmount);
        }
      }
      catch (Exception _ex)
      {
        Log.Message(string.Format("Class: WELVOLIA.CommonA.Ticket | Method: GetPartialTicketsAmountsByLimit | params: TotalAmount = {0} - LimitAmount = {1}", TotalAmount, LimitAmount));
        Log.Exception(_ex);
      }
      return _amounts_to_insert;
    }

    /// <summary>
    /// Check Operation id include a partial ticket to prevent undo and it wont be able to undo the operation 
    /// </summary>   
    public static bool CanUndoOperationForPartialTickets(Int64 OperationId, SqlTransaction Trx)
    {
      Boolean _return = false;
      StringBuilder _sb;

      _sb = new StringBuilder();
      String _str_ticket_status = string.Empty;

      try
      {
        // Counts cashier-created tickets of the operation that have a handpay payment-ticket
        // cashier movement, minus those in a status from GetAllowedTicketStatus. Undo is allowed
        // only when the difference is 0, meaning no such ticket is outside those statuses. Both
        // counts use the same joins, so repeated movements inflate both sides alike. Null results
        // and exceptions give false.
        _str_ticket_status = GetAllowedTicketStatus();

        _sb.AppendLine("SELECT(																															");
        _sb.AppendLine("(SELECT COUNT(TI_TICKET_ID)																										");
        _sb.AppendLine("FROM ACCOUNT_OPERATIONS																											");
		_sb.AppendLine("INNER JOIN CASHIER_MOVEMENTS ON CM_OPERATION_ID = AO_OPERATION_ID                                                                  ");
		_sb.AppendLine(string.Format("	AND CM_TYPE IN({0},{1})  ", (int)CASHIER_MOVEMENT.HANDPAY_MANUAL_PAYMENT_TICKET, (int)CASHIER_MOVEMENT.HANDPAY_PAYMENT_TICKET) );
        _sb.AppendLine("INNER JOIN TICKETS ON TI_TRANSACTION_ID = AO_OPERATION_ID					                                                        ");
        _sb.AppendLine(string.Format("	AND TI_TRANSACTION_ID = {0}																						", OperationId));
        _sb.AppendLine(string.Format("	AND TI_CREATED_TERMINAL_TYPE = {0}																				", 0));
        _sb.AppendLine(")																																");
        _sb.AppendLine("-																																");
        _sb.AppendLine("(SELECT COUNT(TI_TICKET_ID)																										");
        _sb.AppendLine("FROM ACCOUNT_OPERATIONS																											");
        _sb.AppendLine("INNER JOIN CASHIER_MOVEMENTS ON CM_OPERATION_ID = AO_OPERATION_ID                                                                  ");
        _sb.AppendLine(string.Format("	AND CM_TYPE IN({0},{1})  ", (int)CASHIER_MOVEMENT.HANDPAY_MANUAL_PAYMENT_TICKET, (int)CASHIER_MOVEMENT.HANDPAY_PAYMENT_TICKET) );
        _sb.AppendLine("INNER JOIN TICKETS ON TI_TRANSACTION_ID = AO_OPERATION_ID                                                                          ");
        _sb.AppendLine(string.Format("    AND TI_TRANSACTION_ID = {0}                                                                                     ", OperationId));
        _sb.AppendLine(string.Format("	AND TI_CREATED_TERMINAL_TYPE = {0}																				", 0));
        _sb.AppendLine("WHERE TI_STATUS IN(" + _str_ticket_status + ")))																	");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          Object _o = _sql_cmd.ExecuteScalar();
          Int32 _num_tickets;
          if (_o != null && Int32.TryParse(_o.ToString(), out _num_tickets))
          {
            _return = (_num_tickets == 0);
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Message(string.Format("Class: WELVOLIA.CommonA.Ticket | Method: CanUndoOperationForPartialTickets | params: OperationId = {0}", OperationId));
        Log.Exception(_ex);
        _return = false;
      }

      return _return;
    }


    /// <summary>
    /// Check if is ticket of Handpay Payment
    /// </summary>   
    public static bool IsPaymentTicket(Int64 HandpayId, SqlTransaction SqlTrx)
    {
      Boolean _return = false;
      StringBuilder _sb;

      try
      {

        // True when the handpay's ticket has a cashier movement on its transaction of type
        // HANDPAY_PAYMENT_TICKET or HANDPAY_MANUAL_PAYMENT_TICKET. Only the first row read is
        // inspected; no row, a null type or an error returns false.
        _sb = new StringBuilder();
        _sb.AppendLine("     SELECT   CM_TYPE                                                       ");
        _sb.AppendLine("       FROM   HANDPAYS HP                                                   ");
        _sb.AppendLine(" INNER JOIN   TICKETS T                                                     ");
        _sb.AppendLine("         ON   HP.HP_TICKET_ID=T.TI_TICKET_ID                                ");
        _sb.AppendLine("  LEFT JOIN   CASHIER_MOVEMENTS                                             ");
        _sb.AppendLine("         ON   CM_OPERATION_ID = TI_TRANSACTION_ID                           ");
        _sb.AppendLine("      WHERE   HP_ID = @PHPID                                                ");
        _sb.AppendLine("        AND   CM_TYPE IN (@pMovHPPaymentTicket,@pMovManualHPPaymentTicket)  ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pHpId", SqlDbType.BigInt).Value = HandpayId;
          _sql_cmd.Parameters.Add("@pMovHPPaymentTicket", SqlDbType.Int).Value = CASHIER_MOVEMENT.HANDPAY_PAYMENT_TICKET;
          _sql_cmd.Parameters.Add("@pMovManualHPPaymentTicket", SqlDbType.Int).Value = CASHIER_MOVEMENT.HANDPAY_MANUAL_PAYMENT_TICKET;
          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            if (_reader.Read())
            {
              if (!_reader.IsDBNull(0))
              {
                _return = (_reader.GetInt32(0) == (Int32)CASHIER_MOVEMENT.HANDPAY_PAYMENT_TICKET || _reader.GetInt32(0) == (Int32)CASHIER_MOVEMENT.HANDPAY_MANUAL_PAYMENT_TICKET); // Verified the normal payment ticket and manual ticket made by LPS
              }
            }
          }
        }
      }
      catch (Exception _ex)
      {
        _return = false;
        Log.Exception(_ex);
      }
      return _return;
    } // IsPaymentTicket

    /// <summary>
    /// Gets Output Items Paid With Ticket
    /// </summary>
    public static DataTable GetItemOutTicketsByOperationIdLPS(List<Int64> OperationIds, SqlTransaction Trx)
    {
      DataTable _dt_itemouttickets;
      StringBuilder _sb;
      String _subcadena_opIds = string.Empty;

      try
      {
        _dt_itemouttickets = new DataTable();
        _sb = new StringBuilder();

        // Joins the ids into a comma list, for example [7, 8] becomes 7,8, and returns every
        // TICKETS column for those transactions. An empty list leaves the IN clause empty, so the
        // query fails and null is returned after logging.
        foreach (Int64 _OperationId in OperationIds)
        {
          if (string.IsNullOrEmpty(_subcadena_opIds))
          {
            _subcadena_opIds = _OperationId.ToString();
          }
          else
          {
            _subcadena_opIds = _subcadena_opIds + "," + _OperationId.ToString();
          }
        }

        _sb.AppendLine("SELECT * FROM TICKETS WHERE TI_TRANSACTION_ID IN(" + _subcadena_opIds + ")");


        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _dt_itemouttickets.Load(_sql_cmd.ExecuteReader());

        }

        return _dt_itemouttickets;
      }
      catch (Exception _ex)
      {
        Log.Warning("Class: WELVOLIA.CommonA.Ticket | Method: GetOutputItemsPaidWithTicketLPS | params: OperationIds = " + _subcadena_opIds);
        Log.Exception(_ex);
      }

      return null;

    } // GetItemOutTicketsByOperationIdLPS  

    /// <summary>
    /// Gets the id and status of several tickets
    /// </summary>
    public static DataTable GetTicketsStatus(IList<string> tickets, SqlTransaction SqlTrx)
    {
      StringBuilder _sb = new StringBuilder();
      DataTable _dt_tickets = new DataTable();
      try
      {
        // Each id gets its own parameter, @pTicketId0, @pTicketId1 and so on, bound as Int64 after
        // parsing the string. A non-numeric id makes Int64.Parse throw, which is logged and leaves
        // the returned table empty; otherwise the table carries TI_TICKET_ID and TI_STATUS.
        String[] _param_names = new String[tickets.Count];
        for (int _idx = 0; _idx < tickets.Count; _idx++)
        {
          _param_names[_idx] = "@pTicketId" + _idx;
        }

        _sb.AppendLine(" SELECT   TI_TICKET_ID                                                                  ");
        _sb.AppendLine("          , TI_STATUS                                                                   ");
        _sb.AppendLine("   FROM   TICKETS                                                                       ");
        _sb.AppendLine("  WHERE   TI_TICKET_ID IN (" + string.Join(",", _param_names) + ") ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          for (int _idx = 0; _idx < tickets.Count; _idx++)
          {
            _sql_cmd.Parameters.Add(_param_names[_idx], SqlDbType.BigInt).Value = Int64.Parse(tickets[_idx]);
          }

          using (SqlDataAdapter _data = new SqlDataAdapter(_sql_cmd))
          {
            _data.Fill(_dt_tickets);
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return _dt_tickets;
    }


    /// <summary>
    /// Get the allowed ticket statuses checking the params "PendingPrint.AllowToRedeem" and "PendingCancel.AllowToRedeem"
    /// </summary> 
    private static String GetAllowedTicketStatus()
    {
      String _str_ticket_status = string.Empty;
      try
      {
        // Builds the comma list used inside SQL IN clauses: VALID and DISCARDED always, then
        // PENDING_PRINT and PENDING_CANCEL when their AllowToRedeem params are on (both off by
        // default). On error the string is empty, which makes the IN clause in
        // CanUndoOperationForPartialTickets fail and that method return false.
        _str_ticket_status = ((Int32)TITO_TICKET_STATUS.VALID).ToString(); // VALID
        _str_ticket_status += "," + ((Int32)TITO_TICKET_STATUS.DISCARDED).ToString(); // DISCARDED

        if (GeneralParam.GetBoolean("TITO", "PendingPrint.AllowToRedeem", false))
        {
          _str_ticket_status += "," + ((Int32)TITO_TICKET_STATUS.PENDING_PRINT).ToString(); // PENDING_PRINT
        }
        if (GeneralParam.GetBoolean("TITO", "PendingCancel.AllowToRedeem", false))
        {
          _str_ticket_status += "," + ((Int32)TITO_TICKET_STATUS.PENDING_CANCEL).ToString(); // PENDING_CANCEL
        }
      }
      catch (Exception _ex)
      {
        Log.Message("Class: WELVOLIA.CommonA.Ticket | Method: GetTicketStatusByGeneralParam");
        Log.Exception(_ex);
        _str_ticket_status = string.Empty;
      }


      return _str_ticket_status;
    }


    /// <summary>
    /// Get previous ticket status from the tickets audit
    /// </summary>
    private static bool GetPreviousTicketStatus(Int64 TicketId, out TITO_TICKET_STATUS TicketStatus, SqlTransaction Trx)
    {

      TicketStatus = TITO_TICKET_STATUS.DISCARDED;

      StringBuilder _sb;
      _sb = new StringBuilder();


      _sb.AppendLine("DECLARE @PendingCancelVoid INT");
      // PendingCancel.AllowToVoid is read straight from GENERAL_PARAMS in SQL, defaulting to 0
      // when missing, and the newest audit row (highest TIA_ID) with a restorable status wins. No
      // qualifying row returns false with DISCARDED; exceptions are not caught here.
      _sb.AppendLine("SET @PendingCancelVoid = ISNULL((SELECT GP_KEY_VALUE FROM GENERAL_PARAMS WHERE GP_GROUP_KEY = 'TITO' AND GP_SUBJECT_KEY = 'PendingCancel.AllowToVoid'), 0)");
      _sb.AppendLine(" SELECT TOP 1 TIA_STATUS																		  ");
      _sb.AppendLine(" FROM  TICKETS_AUDIT_STATUS_CHANGE															      ");
      _sb.AppendLine(" WHERE TIA_TICKET_ID = @TicketId															      ");
      _sb.AppendLine("		AND ( 																					  ");
      _sb.AppendLine("					TIA_STATUS IN (@Valid, @PendingPrint)										  ");
      _sb.AppendLine("					OR (TIA_STATUS = @PendingCancel AND @PendingCancelVoid = 1 )				  ");
      _sb.AppendLine("				)																				  ");
      _sb.AppendLine(" ORDER BY TIA_ID DESC																			  ");




      using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
      {
        _cmd.Parameters.Add("@Valid", SqlDbType.Int).Value = TITO_TICKET_STATUS.VALID;
        _cmd.Parameters.Add("@PendingPrint", SqlDbType.Int).Value = TITO_TICKET_STATUS.PENDING_PRINT;
        _cmd.Parameters.Add("@PendingCancel", SqlDbType.Int).Value = TITO_TICKET_STATUS.PENDING_CANCEL;
        _cmd.Parameters.Add("@TicketId", SqlDbType.BigInt).Value = TicketId;
        using (SqlDataReader _sql_reader = _cmd.ExecuteReader())
        {
          if (_sql_reader.Read())
          {
            TicketStatus = (TITO_TICKET_STATUS)_sql_reader.GetInt32(0);
            return true;
          }
        }
      }
      return false;
    }

    #endregion
    /// <summary>
    /// Inserts with the national currency as terminal ISO code, no play session and auxiliary
    /// promotion id 0, leaving promo ids, pending print and the live operation to the full
    /// overload.
    /// </summary>
    public bool DB_InsertTicket(Ticket ticket, bool TicketMustBePrinted, SqlTransaction SqlTrx, string TCPClient = null, string request=null)
    {
      string _national_currency;
      _national_currency = CurrencyExchange.GetNationalCurrency();
      return DB_InsertTicket(ticket, true, 0,0,_national_currency, SqlTrx, TCPClient, request);
    } // DB_InsertTicket

    public bool DB_InsertTicket(Ticket ticket, Boolean TicketMustBePrinted, long CreatedPlaySessionId,long AuxPromotionIdValue,string TerminalIsoCode, SqlTransaction SqlTrx, string TCPClient, string request = null)
    {
      SqlParameter _param_ticket_id;
      SqlParameter _param_validation_number;
      SqlParameter _param_transaction_id;
      int _time_to_check_duplicity_in_cashout;
      Boolean _pending_print_enabled;
      Currency _amt0;
      String _cur0;
      LiveOperation _live_operation;

      // Amt_0 and Cur_0 are sent as @pAmt0 and a three-character @pCur0; an empty Cur_0 falls back
      // to the cashier's current ISO code in dual-currency mode, otherwise to the RegionalOptions
      // CurrencyISOCode param.
      _amt0 = ticket.Amt_0;
      _cur0 = ticket.Cur_0;

      if (String.IsNullOrEmpty(_cur0))
      {
        _cur0 = Bralavia.CommonExtended.CashierInfo.IsFloorDualCurrencyEnabled() ? CommonCashierInformation.CurrentIsoCode : GeneralParam.GetString("RegionalOptions", "CurrencyISOCode");
      }

      String _name_proc = "TITO_CreateTicket";

      //We suppose that ticket is created in site-local.
      _live_operation = new LiveOperation(ticket.CreatedTerminalId, false);

      _param_validation_number = new SqlParameter();
      _param_transaction_id = new SqlParameter();

      // PendingPrint.Enabled (default true) is passed to the procedure and, after the call,
      // decides whether the returned validation number and transaction id replace the ticket's
      // own; the duplicity-check time is read from general params and passed as well.
      _pending_print_enabled = GeneralParam.GetBoolean("TITO", "PendingPrint.Enabled", true);

      _time_to_check_duplicity_in_cashout = GeneralParam.GetInt32("TITO", "Tickets.TimeToCheckDuplicityInCashOut", 5, 0, 14);

      using (SqlCommand _sql_cmd = new SqlCommand(_name_proc, SqlTrx.Connection, SqlTrx))
      {
        _sql_cmd.CommandType = CommandType.StoredProcedure;

        _sql_cmd.Parameters.Add("@pTicketValidationNumber", SqlDbType.BigInt).Value = ticket.ValidationNumber;
        _sql_cmd.Parameters.Add("@pTicketAmount", SqlDbType.Money).Value = ticket.Amount;
        _sql_cmd.Parameters.Add("@pTicketStatus", SqlDbType.Int).Value = ticket.Status;
        // @pTicketStatusCheck carries PENDING_PRINT when TicketMustBePrinted is true, otherwise
        // VALID, alongside the ticket's actual Status.
        _sql_cmd.Parameters.Add("@pTicketStatusCheck", SqlDbType.Int).Value = TicketMustBePrinted ? TITO_TICKET_STATUS.PENDING_PRINT : TITO_TICKET_STATUS.VALID;
        _sql_cmd.Parameters.Add("@pTicketType", SqlDbType.Int).Value = ticket.TicketType;
        _sql_cmd.Parameters.Add("@pTicketCreatedDateTime", SqlDbType.DateTime).Value = ticket.CreatedDateTime;
        _sql_cmd.Parameters.Add("@pCreatedTerminalId", SqlDbType.Int).Value = ticket.CreatedTerminalId;
        _sql_cmd.Parameters.Add("@pTerminalType", SqlDbType.Int).Value = ticket.CreatedTerminalType;
        _sql_cmd.Parameters.Add("@pTicketExpirationDateTime", SqlDbType.DateTime).Value = ticket.ExpirationDateTime;
        _sql_cmd.Parameters.Add("@pTicketCreatedAccountID", SqlDbType.BigInt).Value = ticket.CreatedAccountID;

        // Zero promotion, transaction and play session ids are sent as NULL rather than 0.
        if (ticket.PromotionID != 0)
          _sql_cmd.Parameters.Add("@pPromotionId", SqlDbType.BigInt).Value = ticket.PromotionID;
        else
          _sql_cmd.Parameters.Add("@pPromotionId", SqlDbType.BigInt).Value = DBNull.Value;

        _sql_cmd.Parameters.Add("@pValidationType", SqlDbType.Int).Value = (Int32)ticket.ValidationType;
        _sql_cmd.Parameters.Add("@pMachineTicketNumber", SqlDbType.Int).Value = (Int32)ticket.MachineTicketNumber;

        if (ticket.TransactionId != 0)
          _sql_cmd.Parameters.Add("@pTransactionId", SqlDbType.BigInt).Value = (Int64)ticket.TransactionId;
        else
          _sql_cmd.Parameters.Add("@pTransactionId", SqlDbType.BigInt).Value = DBNull.Value;

        if (ticket.CreatedPlaySessionId != 0)
          _sql_cmd.Parameters.Add("@pCreatedPlaySessionId", SqlDbType.BigInt).Value = (Int64)ticket.CreatedPlaySessionId;
        else
          _sql_cmd.Parameters.Add("@pCreatedPlaySessionId", SqlDbType.BigInt).Value = DBNull.Value;

        // For promo tickets with a CreatedPlaySessionId argument of 0, the account promotion sent
        // is the ticket's AccountPromoId, which DB_CreateTicket may have set from the terminal
        // lookup; in all other cases the AuxPromotionIdValue argument is sent.
        if (CreatedPlaySessionId == 0)
        {
          if ((ticket.TicketType == TITO_TICKET_TYPE.PROMO_NONREDEEM) ||
              (ticket.TicketType == TITO_TICKET_TYPE.PROMO_REDEEM))
          {
            AuxPromotionIdValue = (Int64)ticket.AccountPromoId;
          }
        }
        _sql_cmd.Parameters.Add("@pAccountPromotion", SqlDbType.BigInt).Value = AuxPromotionIdValue;

        _sql_cmd.Parameters.Add("@pAmt0", SqlDbType.Money).Value = (Decimal)_amt0;
        _sql_cmd.Parameters.Add("@pCur0", SqlDbType.NVarChar, 3).Value = _cur0;
        _sql_cmd.Parameters.Add("@pPendingPrintEnabled", SqlDbType.Bit).Value = _pending_print_enabled;
        _sql_cmd.Parameters.Add("@pTimeToCheckDuplicityInCashout", SqlDbType.Int).Value = _time_to_check_duplicity_in_cashout;

        // Three output parameters return the new ticket id, the validation number and the
        // transaction id.
        _param_ticket_id = _sql_cmd.Parameters.Add("@pTicketId", SqlDbType.BigInt);
        _param_ticket_id.SourceColumn = "TI_TICKET_ID";
        _param_ticket_id.Direction = ParameterDirection.Output;

        _param_validation_number = _sql_cmd.Parameters.Add("@pValidationNumberOutput", SqlDbType.BigInt);
        _param_validation_number.SourceColumn = "TI_VALIDATION_NUMBER";
        _param_validation_number.Direction = ParameterDirection.Output;

        _param_transaction_id = _sql_cmd.Parameters.Add("@pTransactionIdOutput", SqlDbType.BigInt);
        _param_transaction_id.SourceColumn = "TI_TRANSACTION_ID";
        _param_transaction_id.Direction = ParameterDirection.Output;

        // The call must report exactly one affected row, or false is returned and the ticket
        // object is left unchanged. Exceptions are not caught here; DB_CreateTicket's try block
        // logs them.
        if (_sql_cmd.ExecuteNonQuery() != 1)
        {
          return false;
        }
        ticket.TicketID = (Int64)_param_ticket_id.Value;

        if (_pending_print_enabled)
        {
          ticket.ValidationNumber = (Int64)_param_validation_number.Value;
          ticket.TransactionId = (Int64)_param_transaction_id.Value;
        }
      }

      // When the LPS thread is not connected, the ticket is registered as a live operation and
      // that call's result becomes the return value; otherwise the insert alone counts as success.
      if (!Bralavia.CommonExtended.LocalPaymentSystem.LpsThreadConnected)
      {
        return _live_operation.AddTicketLiveOperation(ticket, TCPClient, request,SqlTrx);
      }

      return true;
    }
  }
}
