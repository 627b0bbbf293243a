// OperationUndo (part): whether an operation can be undone (the IsXReversible checks), reading it
// (ACCOUNT_OPERATIONS), recording its undo operation and marking it undone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Database;
using Bralavia.Enums;
using Bralavia.Logger;
using Bralavia.Operations.Application.BusinessLayer.Operations.Dtos;
using Bralavia.Operations.Application.BusinessLayer.Operations.Factory;
using Bralavia.Operations.Application.Controllers.Interfaces;
using WELVOLIA.Common.OperationsBusiness;

namespace WELVOLIA.Common
{
  public partial class OperationUndo
  {
    #region Members

    // Share of a gift's amounts that its undo gives back (all of it).
    private static Decimal m_gtt_amount_percentage = 1;

    /// <summary>
    /// Static, so one controller serves every undo in the process; it stays null until the first
    /// DB_InsertUndoOperation call creates it, and every later call reuses it.
    /// </summary>
    private static IOperationsController m_undo_operations_controller;

    #endregion

    #region Public Methods

    //------------------------------------------------------------------------------
    // PURPOSE: Whether the close of a cashier session (Input.OperationIdForUndo) can be undone,
    //          to reopen the session.
    //
    public static Boolean IsCloseCashierSessionReversible(InputUndoOperation Input, SqlTransaction Trx, out AccountOperations.Operation AccountOperation, out UndoError Error)
    {
      // Only reorders the arguments for the private overload, which finds the close by
      // Input.OperationIdForUndo alone: no account, no cashier session filter, any code and no
      // cash check.
      return IsCloseCashierSessionReversible(Input.CardData, Input, out AccountOperation, out Error, Trx);
    } // IsCloseCashierSessionReversible

    //------------------------------------------------------------------------------
    // PURPOSE: The message shown for an undo that could not be done, by its reason.
    //
    public static String GetErrorMessage(UndoError Error)
    {
      // Each reason maps to a resource text. None gives an empty string, so a caller can show the
      // result without testing for success first.
      switch (Error)
      {
        case UndoError.None:
          return String.Empty;

        // Both balance shortfalls share the single message about an amount that exceeds what is
        // available.
        case UndoError.NotEnoughCardBalance:
        case UndoError.NotEnoughTaxProvidersBalance:
          return Resource.String("STR_FRM_AMOUNT_INPUT_MSG_AMOUNT_EXCEED_BANK");

        // Every other reason, InsuficientCash and InsuficientChips included, falls back to the
        // generic not-reversible text.
        default:
          return Resource.String("STR_UNDO_OPERATION_NO_REVERSIBLE");
      }
    } // GetErrorMessage

    #endregion

    #region Reversibility checks

    /// <summary>
    /// Handpay: any operation code (NOT_SET) is accepted and no cash is checked, so only the lookup
    /// in GetOperation decides; IsTicketUndo plays no part in the check.
    /// </summary>
    private static Boolean IsHandpayReversible(CardData Card, Int64 OperationId, Int64 CashierSessionId, out AccountOperations.Operation AccountOperation,
                                               out CurrencyIsoType IsoType, out Decimal IsoAmount, out UndoError Error, SqlTransaction Trx, Boolean IsTicketUndo)
    {
      return IsReversible(AccountIdOf(Card), OperationId, CashierSessionId, OperationCode.NOT_SET, false, false, out AccountOperation, out IsoType, out IsoAmount, out Error, Trx);
    } // IsHandpayReversible

    private static Boolean IsCashInReversible(CardData Card, Int64 OperationId, Int64 CashierSessionId, OperationCode Code, out AccountOperations.Operation AccountOperation,
                                              out CurrencyIsoType IsoType, out Decimal IsoAmount, out UndoError Error, SqlTransaction Trx, Boolean UseTodayOpening)
    {
      // A cash in is undone by paying the money back, so NeedsCash is true and the session must
      // hold it; UseTodayOpening limits the search to operations since today's opening.
      return IsReversible(AccountIdOf(Card), OperationId, CashierSessionId, Code, true, UseTodayOpening, out AccountOperation, out IsoType, out IsoAmount, out Error, Trx);
    } // IsCashInReversible

    // TITO: as a cash in, with the tickets of the operation; the cash check can be skipped.
    private static Boolean IsTITOReversible(CardData Card, Int64 OperationId, Int64 CashierSessionId, OperationCode Code, out AccountOperations.Operation AccountOperation,
                                            out CurrencyIsoType IsoType, out Decimal IsoAmount, out UndoError Error, out List<Int64> TicketsList, Boolean IgnoreCashEnough,
                                            BankCardCancelMethod CancelMethod, SqlTransaction Trx)
    {
      // Set before anything else, so the caller always gets a list, even an empty one when the
      // check fails.
      TicketsList = new List<Int64>();

      // NeedsCash is the negation of IgnoreCashEnough: IgnoreCashEnough true gives NeedsCash
      // false, and HasEnoughCashToUndo is not called.
      if (!IsReversible(AccountIdOf(Card), OperationId, CashierSessionId, Code, !IgnoreCashEnough, false, out AccountOperation, out IsoType, out IsoAmount, out Error, Trx))
      {
        return false;
      }

      // An operation without tickets is still reversible; the list is reset to empty instead of
      // being left as HasTickets set it.
      if (!HasTickets(AccountOperation.OperationId, out TicketsList, Trx))
      {
        TicketsList = new List<Int64>();
      }

      return true;
    } // IsTITOReversible

    // Chips sale: the chips come back and their cash goes out of the cashier.
    private static Boolean IsChipsSaleReversible(CardData Card, Int64 OperationId, Int64 CashierSessionId, out AccountOperations.Operation AccountOperation,
                                                 out CurrencyIsoType IsoType, out Decimal IsoAmount, out Int64 GamingTableSessionId, out List<Int64> TicketsList,
                                                 out UndoError Error, SqlTransaction Trx)
    {
      // IsSale true makes IsChipsOperationReversible check the session's cash instead of its
      // chips.
      return IsChipsOperationReversible(Card, OperationId, CashierSessionId, true, out AccountOperation, out IsoType, out IsoAmount, out GamingTableSessionId, out TicketsList, out Error, Trx);
    } // IsChipsSaleReversible

    // Chips purchase: the chips bought go back out of the cashier, which must still hold them.
    private static Boolean IsChipsPurchaseReversible(CardData Card, Int64 OperationId, Int64 CashierSessionId, out AccountOperations.Operation AccountOperation,
                                                     out CurrencyIsoType IsoType, out Decimal IsoAmount, out Int64 GamingTableSessionId, out List<Int64> TicketsList,
                                                     out UndoError Error, SqlTransaction Trx)
    {
      // IsSale false makes IsChipsOperationReversible check the session's chips against the
      // operation's amount.
      return IsChipsOperationReversible(Card, OperationId, CashierSessionId, false, out AccountOperation, out IsoType, out IsoAmount, out GamingTableSessionId, out TicketsList, out Error, Trx);
    } // IsChipsPurchaseReversible

    private static Boolean IsChipsPurchaseWithCashOutReversible(CardData Card, Int64 OperationId, Int64 CashierSessionId, out AccountOperations.Operation AccountOperation,
                                                                out CurrencyIsoType IsoType, out Decimal IsoAmount, out Int64 GamingTableSessionId, out List<Int64> TicketsList,
                                                                out UndoError Error, SqlTransaction Trx)
    {
      // Checked exactly as a plain chips purchase, with the same chips rule and the same values
      // returned.
      return IsChipsOperationReversible(Card, OperationId, CashierSessionId, false, out AccountOperation, out IsoType, out IsoAmount, out GamingTableSessionId, out TicketsList, out Error, Trx);
    } // IsChipsPurchaseWithCashOutReversible

    private static Boolean IsCashAdvanceReversible(CardData Card, Int64 OperationId, Int64 CashierSessionId, Boolean UseTodayOpening, out AccountOperations.Operation AccountOperation,
                                                   out CurrencyIsoType IsoType, out Decimal IsoAmount, out Int64 GamingTableSessionId, out List<Int64> TicketsList,
                                                   out UndoError Error, SqlTransaction Trx)
    {
      // A cash advance has no gaming table session, so 0 always goes back to the caller.
      GamingTableSessionId = 0;
      TicketsList = new List<Int64>();

      // The fixed code CASH_ADVANCE means an operation of another code with this id is not found;
      // cash is checked, and today's opening limits the search when asked.
      if (!IsReversible(AccountIdOf(Card), OperationId, CashierSessionId, OperationCode.CASH_ADVANCE, true, UseTodayOpening, out AccountOperation, out IsoType, out IsoAmount, out Error, Trx))
      {
        return false;
      }

      // As with TITO, a missing ticket list does not stop the undo; the caller gets an empty list.
      if (!HasTickets(AccountOperation.OperationId, out TicketsList, Trx))
      {
        TicketsList = new List<Int64>();
      }

      return true;
    } // IsCashAdvanceReversible

    private static Boolean IsMBCashInReversible(MBCardData MBCard, Int64 OperationId, Int64 CashierSessionId, OperationCode Code, out AccountOperations.Operation AccountOperation,
                                                out CurrencyIsoType IsoType, out Decimal IsoAmount, out UndoError Error, SqlTransaction Trx)
    {
      // Account 0: the operation is found only by OperationId, since GetOperation returns false
      // when both the id and the account are 0; MBCard plays no part in the check.
      return IsReversible(0, OperationId, CashierSessionId, Code, true, false, out AccountOperation, out IsoType, out IsoAmount, out Error, Trx);
    } // IsMBCashInReversible

    private static Boolean IsWithdrawReversible(CardData Card, InputUndoOperation Input, out AccountOperations.Operation AccountOperation, out UndoError Error, SqlTransaction Trx)
    {
      // Withdraw: fixed code CASH_WITHDRAW and no cash check; the session and the today's-opening
      // limit come from Input.
      return IsReversible(AccountIdOf(Card), Input.OperationIdForUndo, Input.CashierSessionInfo.CashierSessionId, OperationCode.CASH_WITHDRAW, false, Input.UseTodayOpening,
                          out AccountOperation, out Error, Trx);
    } // IsWithdrawReversible

    private static Boolean IsCollectInTerminalRevesible(CardData Card, Int64 OperationId, Int64 CashierSessionId, out AccountOperations.Operation AccountOperation, out UndoError Error, SqlTransaction Trx)
    {
      // Collect: account 0 and no cash check, so the operation is found by its id, the session and
      // the code COLLECT_FROM_TERMINAL.
      return IsReversible(0, OperationId, CashierSessionId, OperationCode.COLLECT_FROM_TERMINAL, false, false, out AccountOperation, out Error, Trx);
    } // IsCollectInTerminalRevesible

    // A refill took money out of the cashier into the terminal: its undo brings it back.
    private static Boolean IsRefillInTerminalRevesible(CardData Card, Int64 OperationId, Int64 CashierSessionId, out AccountOperations.Operation AccountOperation,
                                                       out CurrencyIsoType IsoType, out Decimal IsoAmount, out UndoError Error, SqlTransaction Trx)
    {
      // Same lookup as a collect but with code REFILL_IN_TERMINAL, and the currency and amount
      // outs are passed back.
      return IsReversible(0, OperationId, CashierSessionId, OperationCode.REFILL_IN_TERMINAL, false, false, out AccountOperation, out IsoType, out IsoAmount, out Error, Trx);
    } // IsRefillInTerminalRevesible

    private static Boolean IsCurrencyExchangeReversible(CardData Card, Int64 OperationId, Int64 CashierSessionId, OperationCode Code, out AccountOperations.Operation AccountOperation,
                                                        out CurrencyIsoType IsoType, out Decimal IsoAmount, out UndoError Error, SqlTransaction Trx)
    {
      // Currency exchange: NeedsCash is true, so the session must hold what the undo pays back,
      // and HasEnoughCashToUndo may set the currency and amount returned.
      return IsReversible(AccountIdOf(Card), OperationId, CashierSessionId, Code, true, false, out AccountOperation, out IsoType, out IsoAmount, out Error, Trx);
    } // IsCurrencyExchangeReversible

    private static Boolean IsCustomerEntranceReversible(CardData Card, Int64 OperationId, Int64 CashierSessionId, OperationCode Code, out AccountOperations.Operation AccountOperation,
                                                        out CurrencyIsoType IsoType, out Decimal IsoAmount, out UndoError Error, SqlTransaction Trx)
    {
      // Customer entrance follows the same rule as a currency exchange: the code from the caller
      // and a cash check.
      return IsReversible(AccountIdOf(Card), OperationId, CashierSessionId, Code, true, false, out AccountOperation, out IsoType, out IsoAmount, out Error, Trx);
    } // IsCustomerEntranceReversible

    // The close of a cashier session is undone from any session (the session is reopened).
    private static Boolean IsCloseCashierSessionReversible(CardData Card, InputUndoOperation Input, out AccountOperations.Operation AccountOperation, out UndoError Error, SqlTransaction Trx)
    {
      // Cashier session 0 drops the session filter in GetOperation and account 0 leaves the
      // operation id as the only key, so a close from any session can be found.
      return IsReversible(0, Input.OperationIdForUndo, 0, OperationCode.NOT_SET, false, false, out AccountOperation, out Error, Trx);
    } // IsCloseCashierSessionReversible

    private static Boolean IsTransferReversible(CardData Card, InputUndoOperation Input, out AccountOperations.Operation AccountOperation, out UndoError Error, SqlTransaction Trx)
    {
      // The code comes from Input.CodeOperation; NOT_SET there accepts an operation of any code.
      return IsReversible(AccountIdOf(Card), Input.OperationIdForUndo, Input.CashierSessionInfo.CashierSessionId, Input.CodeOperation, false, Input.UseTodayOpening,
                          out AccountOperation, out Error, Trx);
    } // IsTransferReversible

    private static Boolean IsTournamentPrizePayoutReversible(CardData Card, Int64 OperationId, Int64 CashierSessionId, out AccountOperations.Operation AccountOperation,
                                                             out CurrencyIsoType IsoType, out Decimal IsoAmount, out UndoError Error, SqlTransaction Trx)
    {
      // The lookup uses the fixed code TOURNAMENT_BUY_IN with the cash check on.
      return IsReversible(AccountIdOf(Card), OperationId, CashierSessionId, OperationCode.TOURNAMENT_BUY_IN, true, false, out AccountOperation, out IsoType, out IsoAmount, out Error, Trx);
    } // IsTournamentPrizePayoutReversible

    private static Boolean IsEnrollReversible(CardData Card, Int64 OperationId, Int64 CashierSessionId, out AccountOperations.Operation AccountOperation,
                                              out CurrencyIsoType IsoType, out Decimal IsoAmount, out UndoError Error, SqlTransaction Trx)
    {
      // Enroll: any code and no cash check, the same lookup as a handpay.
      return IsReversible(AccountIdOf(Card), OperationId, CashierSessionId, OperationCode.NOT_SET, false, false, out AccountOperation, out IsoType, out IsoAmount, out Error, Trx);
    } // IsEnrollReversible

    private static Boolean IsRebuyReversible(CardData Card, Int64 OperationId, Int64 CashierSessionId, out AccountOperations.Operation AccountOperation,
                                             out CurrencyIsoType IsoType, out Decimal IsoAmount, out UndoError Error, SqlTransaction Trx)
    {
      // Rebuy: any code and no cash check, the same lookup as an enroll.
      return IsReversible(AccountIdOf(Card), OperationId, CashierSessionId, OperationCode.NOT_SET, false, false, out AccountOperation, out IsoType, out IsoAmount, out Error, Trx);
    } // IsRebuyReversible

    private static Boolean IsChipsOperationReversible(CardData Card, Int64 OperationId, Int64 CashierSessionId, Boolean IsSale, out AccountOperations.Operation AccountOperation,
                                                      out CurrencyIsoType IsoType, out Decimal IsoAmount, out Int64 GamingTableSessionId, out List<Int64> TicketsList,
                                                      out UndoError Error, SqlTransaction Trx)
    {
      CurrencyIsoType _cash_iso_type;
      Decimal _cash_amount;

      GamingTableSessionId = 0;
      TicketsList = new List<Int64>();

      // NeedsCash is false here: the cash or chips check follows below, once the values of the
      // chips movement are known.
      if (!IsReversible(AccountIdOf(Card), OperationId, CashierSessionId, OperationCode.NOT_SET, false, false, out AccountOperation, out IsoType, out IsoAmount, out Error, Trx))
      {
        return false;
      }

      // The chips movement gives the currency, amount and table session; when no movement matches,
      // IsoAmount falls back to the operation's amount.
      if (GetValuesToUndoChipsOperation(AccountOperation.OperationId, out IsoType, out IsoAmount, out GamingTableSessionId, Trx) == false)
      {
        IsoAmount = AccountOperation.Amount;
      }

      if (IsSale)
      {
        // The currency and amount outs of the cash check are discarded, so a sale keeps the values
        // read from its chips movement, unlike IsReversible, where the check can replace them.
        if (!HasEnoughCashToUndo(AccountOperation, CashierSessionId, out _cash_iso_type, out _cash_amount, Trx))
        {
          Error = UndoError.InsuficientCash;
          return false;
        }
      }
      else if (!HasEnoughChipsToUndo(AccountOperation.Amount, CashierSessionId, AccountOperation.OperationId, Trx))
      {
        // For a purchase the session must still hold the chips, checked against
        // AccountOperation.Amount, not against IsoAmount.
        Error = UndoError.InsuficientChips;
        return false;
      }

      // Tickets are read last, only once every check has passed; none found still gives success
      // with an empty list.
      if (!HasTickets(AccountOperation.OperationId, out TicketsList, Trx))
      {
        TicketsList = new List<Int64>();
      }

      return true;
    } // IsChipsOperationReversible

    private static Boolean IsReversible(Int64 AccountId, Int64 OperationId, Int64 CashierSessionId, OperationCode Code, Boolean NeedsCash, Boolean UseTodayOpening,
                                        out AccountOperations.Operation AccountOperation, out UndoError Error, SqlTransaction Trx)
    {
      CurrencyIsoType _iso_type;
      Decimal _iso_amount;

      // For callers that need only the operation and the error, the currency and amount outs are
      // dropped.
      return IsReversible(AccountId, OperationId, CashierSessionId, Code, NeedsCash, UseTodayOpening, out AccountOperation, out _iso_type, out _iso_amount, out Error, Trx);
    } // IsReversible

    //------------------------------------------------------------------------------
    // PURPOSE: The rule shared by the checks: the operation (or, with no id, the account's last
    //          one) must stand in the cashier session, not undone, of the code asked (NOT_SET: any);
    //          when its undo pays money out, the session must hold enough cash.
    //
    private static Boolean IsReversible(Int64 AccountId, Int64 OperationId, Int64 CashierSessionId, OperationCode Code, Boolean NeedsCash, Boolean UseTodayOpening,
                                        out AccountOperations.Operation AccountOperation, out CurrencyIsoType IsoType, out Decimal IsoAmount, out UndoError Error, SqlTransaction Trx)
    {
      // Defaults: national currency, zero amount and the not-found error, so every failed lookup
      // returns exactly these.
      IsoType = new CurrencyIsoType(CurrencyExchange.GetNationalCurrency(), CurrencyExchangeType.CURRENCY);
      IsoAmount = 0;
      Error = UndoError.NoReversibleOperations;

      // The lookup itself applies the rules of not undone, session, code and today's opening; a
      // row that fails any of them reads as not found.
      if (!GetOperation(AccountId, OperationId, CashierSessionId, out AccountOperation, Code, Trx, UseTodayOpening))
      {
        return false;
      }

      // IsoAmount starts as the operation's amount; HasEnoughCashToUndo can then overwrite both
      // IsoType and IsoAmount through its outs.
      IsoAmount = AccountOperation.Amount;

      // With NeedsCash false the cash check is skipped, so IsoType stays the national currency and
      // IsoAmount the operation's amount.
      if (NeedsCash && !HasEnoughCashToUndo(AccountOperation, CashierSessionId, out IsoType, out IsoAmount, Trx))
      {
        Error = UndoError.InsuficientCash;
        return false;
      }

      // Reached only when the lookup and, if asked, the cash check have both passed.
      Error = UndoError.None;

      return true;
    } // IsReversible

    private static Int64 AccountIdOf(CardData Card)
    {
      // A null card maps to account 0, which GetOperation reads as no account, so the operation id
      // alone must then find the row.
      return Card == null ? 0 : Card.AccountId;
    } // AccountIdOf

    #endregion

    #region Data access

    //------------------------------------------------------------------------------
    // PURPOSE: Reads the operation to undo (ACCOUNT_OPERATIONS): by its id, or the last one of
    //          the account when the id is 0; not undone, of the cashier session when one is given,
    //          of the code when one is given, and since today's opening when asked.
    //
    private static Boolean GetOperation(Int64 AccountId, Int64 OperationId, Int64 CashierSessionId, out AccountOperations.Operation AccountOperation, OperationCode CodeOperation,
                                        SqlTransaction Trx, Boolean UseTodayOpening)
    {
      StringBuilder _sb;

      // Never null for the caller, even when the lookup fails.
      AccountOperation = new AccountOperations.Operation();

      // With neither an id nor an account there is no key to search by.
      if (OperationId == 0 && AccountId == 0)
      {
        return false;
      }

      _sb = new StringBuilder();
      _sb.AppendLine("   SELECT   TOP 1 AO_OPERATION_ID                                   ");
      _sb.AppendLine("          , AO_CODE                                                 ");
      _sb.AppendLine("          , ISNULL(AO_ACCOUNT_ID, 0)                                ");
      _sb.AppendLine("          , ISNULL(AO_AMOUNT, 0)                                    ");
      _sb.AppendLine("          , ISNULL(AO_REDEEMABLE, 0)                                ");
      _sb.AppendLine("     FROM   ACCOUNT_OPERATIONS                                      ");
      // A null undo status counts as not undone, so older rows without a status can still be
      // undone.
      _sb.AppendLine("    WHERE   ISNULL(AO_UNDO_STATUS, @pUndoNone) = @pUndoNone         ");
      // Given an id, the account is not used as a filter; only without an id does the account
      // choose the row.
      if (OperationId != 0)
      {
        _sb.AppendLine("      AND   AO_OPERATION_ID = @pOperationId                         ");
      }
      else
      {
        _sb.AppendLine("      AND   AO_ACCOUNT_ID = @pAccountId                             ");
      }
      // A session of 0, a code of NOT_SET and UseTodayOpening false each leave their filter out of
      // the query.
      if (CashierSessionId != 0)
      {
        _sb.AppendLine("      AND   AO_CASHIER_SESSION_ID = @pCashierSessionId              ");
      }
      if (CodeOperation != OperationCode.NOT_SET)
      {
        _sb.AppendLine("      AND   AO_CODE = @pCode                                        ");
      }
      if (UseTodayOpening)
      {
        _sb.AppendLine("      AND   AO_DATETIME >= @pTodayOpening                           ");
      }
      // TOP 1 with a descending id: by id at most one row matches; by account the newest not
      // undone one is taken, e.g. 10 and 11 not undone and 12 undone gives 11.
      _sb.AppendLine(" ORDER BY   AO_OPERATION_ID DESC                                    ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          // Every parameter is added whether or not its filter was appended; SQL Server ignores
          // the ones the text does not use.
          _cmd.Parameters.Add("@pUndoNone", SqlDbType.Int).Value = (Int32)UndoStatus.None;
          _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = CashierSessionId;
          _cmd.Parameters.Add("@pCode", SqlDbType.Int).Value = (Int32)CodeOperation;
          // Even when unused, the date must fit SQL Server's datetime, which starts in 1753:
          // DateTime.MinValue (year 1) would not, while year 1801 does.
          _cmd.Parameters.Add("@pTodayOpening", SqlDbType.DateTime).Value = UseTodayOpening ? Misc.TodayOpening() : DateTime.MinValue.AddYears(1800);

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            // No row means the operation is missing, already undone, or outside one of the
            // filters.
            if (!_reader.Read())
            {
              return false;
            }

            AccountOperation.OperationId = _reader.GetInt64(0);
            // Columns are read by position, so this order must match the SELECT list; the ISNULLs
            // keep the conversions from meeting nulls.
            AccountOperation.Code = (OperationCode)Convert.ToInt32(_reader[1]);
            AccountOperation.AccountId = Convert.ToInt64(_reader[2]);
            AccountOperation.Amount = Convert.ToDecimal(_reader[3]);
            AccountOperation.Redeemable = Convert.ToDecimal(_reader[4]);

            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        // A database error is logged and reported like a missing operation, as false.
        Log.Exception(_ex);
      }

      return false;
    } // GetOperation

    //------------------------------------------------------------------------------
    // PURPOSE: The undo operation (CASHIER_OPERATION_UNDO) of an operation, in the cashier session.
    //
    private static Boolean DB_InsertUndoOperation(AccountOperations.Operation AccountOperation, Int64 CashierSessionId, out Int64 UndoOperationId, SqlTransaction Trx, Int32 VenueId)
    {
      InsertOperationRequestDto _request;
      Bralavia.Domain.BusinessLayer.Dtos.ResponseDto<Int64> _response;

      UndoOperationId = 0;

      try
      {
        // The controller is built once from the logger and then kept in the static field.
        if (m_undo_operations_controller == null)
        {
          m_undo_operations_controller = InsertOperationFactory.GetOperationsController(Log.GetLogger());
        }

        // The undo operation gets code CASHIER_OPERATION_UNDO, the undone operation's account,
        // amount and non-redeemable part, and the given session, with 0 as the fourth argument.
        _request = new InsertOperationsFactory().Create(OperationCode.CASHIER_OPERATION_UNDO, AccountOperation.AccountId, CashierSessionId, 0, AccountOperation.Amount, AccountOperation.NonRedemable);
        _response = m_undo_operations_controller.OperationsBusinessLogic.InsertOperation(_request, Trx);

        // A null response, a failed one, or a returned id of 0 all count as no undo operation, and
        // UndoOperationId stays 0.
        if (_response == null || !_response.Success || _response.DataOut == 0)
        {
          return false;
        }

        UndoOperationId = _response.DataOut;

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DB_InsertUndoOperation

    //------------------------------------------------------------------------------
    // PURPOSE: The operation becomes undone (AO_UNDO_STATUS, AO_UNDO_OPERATION_ID) and its undo
    //          operation is marked as such; false when it was already undone.
    //
    private static Boolean DB_MarkAsUndone(Int64 OperationId, Int64 UndoOperationId, SqlTransaction Trx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      // Both updates run as one batch on the caller's transaction.
      _sb.AppendLine(" UPDATE   ACCOUNT_OPERATIONS                                  ");
      _sb.AppendLine("    SET   AO_UNDO_STATUS       = @pUndone                     ");
      _sb.AppendLine("        , AO_UNDO_OPERATION_ID = @pUndoOperationId            ");
      _sb.AppendLine("  WHERE   AO_OPERATION_ID      = @pOperationId                ");
      // Only a not undone operation (null status counts) changes, so a second call for the same
      // operation matches no row.
      _sb.AppendLine("    AND   ISNULL(AO_UNDO_STATUS, @pNone) = @pNone             ");
      // When the first update changed no row the batch ends here, so the undo operation is not
      // marked either.
      _sb.AppendLine(" IF @@ROWCOUNT = 0 RETURN                                     ");
      _sb.AppendLine(" UPDATE   ACCOUNT_OPERATIONS                                  ");
      // The undo operation points back at the undone one, so the two rows reference each other
      // through AO_UNDO_OPERATION_ID.
      _sb.AppendLine("    SET   AO_UNDO_STATUS       = @pUndoOperation              ");
      _sb.AppendLine("        , AO_UNDO_OPERATION_ID = @pOperationId                ");
      _sb.AppendLine("  WHERE   AO_OPERATION_ID      = @pUndoOperationId            ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pUndone", SqlDbType.Int).Value = (Int32)UndoStatus.Undone;
          _cmd.Parameters.Add("@pUndoOperation", SqlDbType.Int).Value = (Int32)UndoStatus.UndoOperation;
          _cmd.Parameters.Add("@pNone", SqlDbType.Int).Value = (Int32)UndoStatus.None;
          _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
          _cmd.Parameters.Add("@pUndoOperationId", SqlDbType.BigInt).Value = UndoOperationId;

          // The rows of both updates count together, e.g. 2 when both change; 0 only when the
          // operation was missing or already undone.
          return _cmd.ExecuteNonQuery() >= 1;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DB_MarkAsUndone

    //------------------------------------------------------------------------------
    // PURPOSE: The bank transactions (card, check, transfer) of the operation, repeated with the
    //          opposite amount for its undo operation.
    //
    private static Boolean DB_InsertUndoBankTransactionMovement(Int64 OperationId, Int64 UndoOperationId, SqlTransaction Trx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      // Each bank transaction of the undone operation is copied with all its details, only the
      // operation id being replaced by the undo's.
      _sb.AppendLine(" INSERT INTO   BANK_TRANSACTIONS                                                                      ");
      _sb.AppendLine("             ( BT_OPERATION_ID, BT_TYPE, BT_ISO_CODE, BT_AMOUNT, BT_TRANSACTION_TYPE, BT_DOCUMENT_NUMBER ");
      _sb.AppendLine("             , BT_BANK_NAME, BT_BANK_COUNTRY, BT_HOLDER_NAME, BT_CARD_TRACK_DATA, BT_ACCOUNT_TRACK_DATA ");
      _sb.AppendLine("             , BT_ACCOUNT_HOLDER_NAME, BT_CASHIER_ID, BT_CASHIER_NAME, BT_USER_ID, BT_USER_NAME, BT_COMMENTS ) ");
      // The amount is negated: a card payment of 250 gets a row of -250 under the undo operation,
      // so the two net to zero.
      _sb.AppendLine("      SELECT   @pUndoOperationId, BT_TYPE, BT_ISO_CODE, -BT_AMOUNT, BT_TRANSACTION_TYPE, BT_DOCUMENT_NUMBER ");
      _sb.AppendLine("             , BT_BANK_NAME, BT_BANK_COUNTRY, BT_HOLDER_NAME, BT_CARD_TRACK_DATA, BT_ACCOUNT_TRACK_DATA ");
      _sb.AppendLine("             , BT_ACCOUNT_HOLDER_NAME, BT_CASHIER_ID, BT_CASHIER_NAME, BT_USER_ID, BT_USER_NAME, BT_COMMENTS ");
      _sb.AppendLine("        FROM   BANK_TRANSACTIONS                                                                      ");
      _sb.AppendLine("       WHERE   BT_OPERATION_ID = @pOperationId                                                        ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
          _cmd.Parameters.Add("@pUndoOperationId", SqlDbType.BigInt).Value = UndoOperationId;
          // The row count is ignored: an operation with no bank transactions still returns true.
          _cmd.ExecuteNonQuery();

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DB_InsertUndoBankTransactionMovement

    //------------------------------------------------------------------------------
    // PURPOSE: The rounding of a chips sale given back (ROUNDING_DEVOLUTION movements of the undo)
    //          leaves the account's chips sales rounding (AC_SALES_CHIPS_ROUNDING_AMOUNT).
    //
    private static Boolean UpdateUndoRoundingSaleChips(DataTable CashierMovements, Int64 AccountId, SqlTransaction Trx)
    {
      Decimal _rounding;

      // No movements or no account: there is nothing to adjust, which counts as success.
      if (CashierMovements == null || AccountId == 0)
      {
        return true;
      }

      _rounding = 0;
      foreach (DataRow _row in CashierMovements.Rows)
      {
        // Only ROUNDING_DEVOLUTION rows count, each adding its add amount minus its sub amount to
        // the sum.
        if (Convert.ToInt32(_row["CM_TYPE"]) == (Int32)CASHIER_MOVEMENT.ROUNDING_DEVOLUTION)
        {
          _rounding += Convert.ToDecimal(_row["CM_ADD_AMOUNT"]) - Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
        }
      }

      // A net rounding of zero needs no update and counts as success.
      if (_rounding == 0)
      {
        return true;
      }

      try
      {
        using (SqlCommand _cmd = new SqlCommand(" UPDATE ACCOUNTS SET AC_SALES_CHIPS_ROUNDING_AMOUNT = AC_SALES_CHIPS_ROUNDING_AMOUNT - @pRounding WHERE AC_ACCOUNT_ID = @pAccountId ", Trx.Connection, Trx))
        {
          // The absolute value makes the sign of the sum irrelevant: a sum of 0.30 or -0.30 both
          // take 0.30 off the account's rounding.
          _cmd.Parameters.Add("@pRounding", SqlDbType.Money).Value = Math.Abs(_rounding);
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

          // Exactly one account row must change; any other count is a failure.
          return _cmd.ExecuteNonQuery() == 1;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // UpdateUndoRoundingSaleChips

    //------------------------------------------------------------------------------
    // PURPOSE: The account's maximum devolution (AC_INITIAL_CASH_IN) after the undo; when the
    //          card price was given back, the card is no longer paid (AC_CARD_PAID).
    //
    private static Boolean DB_UpdateMaxDevolution(Int64 AccountId, Int64 OperationId, Decimal MaxDevolution, Boolean CardPaidUndone, SqlTransaction Trx)
    {
      StringBuilder _sb;

      // Without an account there is nothing to update, which counts as success.
      if (AccountId == 0)
      {
        return true;
      }

      _sb = new StringBuilder();
      _sb.AppendLine(" UPDATE   ACCOUNTS                            ");
      _sb.AppendLine("    SET   AC_INITIAL_CASH_IN = @pMaxDevolution ");
      // AC_CARD_PAID is cleared only when the undo gave the card price back; otherwise it is left
      // as is.
      if (CardPaidUndone)
      {
        _sb.AppendLine("        , AC_CARD_PAID       = 0               ");
      }
      _sb.AppendLine("  WHERE   AC_ACCOUNT_ID      = @pAccountId     ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          // A negative value is stored as 0: a computed -20 becomes 0, so the column never goes
          // below zero.
          _cmd.Parameters.Add("@pMaxDevolution", SqlDbType.Money).Value = Math.Max(0, MaxDevolution);
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

          // Exactly one account row must change for success.
          return _cmd.ExecuteNonQuery() == 1;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        // The account and operation ids are logged along with the exception to trace which undo
        // failed.
        Log.Error(String.Format("DB_UpdateMaxDevolution: AccountId {0}, OperationId {1}", AccountId, OperationId));
      }

      return false;
    } // DB_UpdateMaxDevolution

    // Whether the operation has a start or end card session
    // account movement.
    private static Boolean HasTerminalDeskDrawPlaySession(Int64 OperationId, SqlTransaction Trx)
    {
      StringBuilder _sql_txt;

      _sql_txt = new StringBuilder();
      _sql_txt.AppendLine("  SELECT   COUNT(*)                                            ");
      // The index hint makes the count use IX_am_operation_id for the lookup by operation id.
      _sql_txt.AppendLine("    FROM   ACCOUNT_MOVEMENTS WITH(INDEX(IX_am_operation_id))   ");
      _sql_txt.AppendLine("   WHERE   AM_OPERATION_ID = @pOperationId                     ");
      _sql_txt.AppendLine("     AND   AM_TYPE       in (@pType, @pType2)                  ");

      int _count;

      // No try/catch here: an error reaches the caller as an exception, not as false.
      using (SqlCommand _sql_cmd = new SqlCommand(_sql_txt.ToString(), Trx.Connection, Trx))
      {
        _sql_cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
        _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = MovementType.StartCardSession;
        _sql_cmd.Parameters.Add("@pType2", SqlDbType.Int).Value = MovementType.EndCardSession;

        // COUNT(*) returns an int, so the unboxing cast to Int32 matches the scalar's type.
        _count = (Int32)_sql_cmd.ExecuteScalar();
      }

      return _count > 0;
    } // HasTerminalDeskDrawPlaySession

    // The currency, amount and gaming table session of a chips
    // purchase or sale, from its first matching cashier movement; false when there is none.
    private static Boolean GetValuesToUndoChipsOperation(Int64 OperationId, out CurrencyIsoType IsoType, out Decimal IsoAmount, out Int64 GamingTableSessionId, SqlTransaction Trx)
    {
      StringBuilder _sql_txt;

      // Set before the query so the outs hold empty values when no movement matches.
      IsoType = new CurrencyIsoType();
      IsoAmount = 0;
      GamingTableSessionId = 0;

      _sql_txt = new StringBuilder();
      _sql_txt.AppendLine("  SELECT   ISNULL(CM_CURRENCY_ISO_CODE, '') AS CM_CURRENCY_ISO_CODE ");
      _sql_txt.AppendLine("         , ISNULL(CM_GAMING_TABLE_SESSION_ID, 0) AS CM_GAMING_TABLE_SESSION_ID");
      // Purchase totals are read from CM_ADD_AMOUNT; sale totals and the remaining amount
      // movements from CM_SUB_AMOUNT.
      _sql_txt.AppendLine("         , CASE WHEN CM_TYPE = @pChipsPurchaseTotal OR CM_TYPE = @pChipsPurchaseTotalExchange ");
      _sql_txt.AppendLine("                  THEN CM_ADD_AMOUNT ");
      _sql_txt.AppendLine("                  ELSE CM_SUB_AMOUNT END AS AMOUNT  ");
      _sql_txt.AppendLine("         , CM_CAGE_CURRENCY_TYPE ");
      _sql_txt.AppendLine("         , CM_INITIAL_BALANCE");
      _sql_txt.AppendLine("    FROM   CASHIER_MOVEMENTS ");
      _sql_txt.AppendLine("   WHERE   CM_OPERATION_ID = @pOperationId ");
      // There is no ORDER BY, so which of several matching movements is read first is left to SQL
      // Server.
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

        // Like HasTerminalDeskDrawPlaySession, any database error propagates to the caller.
        using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
        {
          if (_sql_reader.Read())
          {
            IsoType.IsoCode = _sql_reader.GetString(0);
            // The cage currency type of the movement is converted into the exchange type the undo
            // works with.
            IsoType.Type = ((CageCurrencyType)_sql_reader.GetInt32(3)).ConvertToCurrencyExchangeType();
            GamingTableSessionId = _sql_reader.GetInt64(1);
            IsoAmount = _sql_reader.GetDecimal(2);

            // In TITO mode, a foreign currency takes its amount from CM_INITIAL_BALANCE instead of
            // the add or sub amount read above.
            if (WELVOLIA.Common.TITO.Utils.IsTitoMode() && IsoType.IsoCode != CurrencyExchange.GetNationalCurrency())
            {
              IsoAmount = _sql_reader.GetDecimal(4);
            }
            return true;
          }
        }
      }

      // No matching movement: IsChipsOperationReversible then uses the operation's own amount.
      return false;
    } // GetValuesToUndoChipsOperation

    #endregion
  } // OperationUndo
}
