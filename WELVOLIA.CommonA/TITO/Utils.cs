/*
 * Moves money out of and into account balances inside a caller-supplied SqlTransaction, and
 * provides related ticket helpers: promotion lookup, per-ticket limits, expiry days, type names,
 * virtual-account checks, automatic handpay rules and printed address text. The first
 * AccountBalanceOut overload and the last AccountBalanceIn overload read the starting balance by
 * passing a zero delta to MultiPromos.Trx_UpdateAccountBalance. They then apply a negated or
 * positive delta and adjust ACCOUNTS columns such as AC_INITIAL_CASH_IN and
 * AC_PROMO_INI_RE_BALANCE. Every AccountBalanceIn overload ends in the last one, and
 * MaxDevolutionAmount supplies the value added to AC_INITIAL_CASH_IN. GetValueAddres tries
 * TITO_GetFormattedValueAddress first and falls back to a simpler template, while
 * IsVirtualAccountById and TITO_GetFormattedValueAddress open their own DB_TRX instead of joining
 * a caller's transaction.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using WELVOLIA.Common;
using System.Transactions;
using Bralavia.Database;
using Bralavia.Constants;
using Bralavia.Enums;
using Bralavia.Logger;
using Bralavia.Taxes.Application.Controllers.Interfaces;
using Bralavia.Taxes.Application.Controllers;
using Bralavia.Taxes.Application.BusinessLayer.Split.Dtos;
using Bralavia.Domain.BusinessLayer.Dtos;

namespace WELVOLIA.CommonA.TITO
{
  /// <summary>
  /// All members are static and keep no state of their own; every SQL command built here runs
  /// either on the SqlTransaction passed in or on a DB_TRX opened locally.
  /// </summary>
  public class Utils
  {
    /// <summary>
    /// Reads one ACCOUNT_PROMOTIONS row by unique id, accepted only while its status is active or
    /// redeemed. Because of TOP 1, Fill yields 0 or 1 rows, so the result is true exactly when the
    /// row exists. On a miss PromoTable is an empty table, and if an exception is thrown before the
    /// table is created it stays null. The caller's transaction is used, so the read runs inside
    /// the same unit of work as the caller's writes.
    /// </summary>
    public static Boolean LoadPromoTable(Int64 AccountPromotionId, out DataTable PromoTable, SqlTransaction SqlTrx)
    {
      PromoTable = null;

      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine(" SELECT TOP 1 ACP_UNIQUE_ID, ACP_ACCOUNT_ID, ACP_BALANCE, ACP_CREDIT_TYPE, ACP_PROMO_NAME ");
      _sb.AppendLine("      , ACP_PROMO_TYPE, ACP_PROMO_ID, ACP_ACTIVATION, ACP_STATUS ");
      _sb.AppendLine("   FROM ACCOUNT_PROMOTIONS           ");
      _sb.AppendLine("  WHERE ACP_UNIQUE_ID = @pAccountPromoId ");
      _sb.AppendLine("    AND ACP_STATUS in( @pActive, @pRedeemed )");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pAccountPromoId", SqlDbType.BigInt).Value = AccountPromotionId;
          _sql_cmd.Parameters.Add("@pActive", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.ACTIVE;
          _sql_cmd.Parameters.Add("@pRedeemed", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.REDEEMED;

          PromoTable = new DataTable();

          using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_cmd))
          {
            if (_sql_da.Fill(PromoTable) != 1)
            {
              return false;
            }
          }

          return true;
        }
      }
      catch (Exception _ex)
      {
        // Exceptions are logged and reported as false, the same as a missing row, so callers
        // cannot tell the two apart.
        Log.Exception(_ex);
      }

      return false;
    } // LoadPromoTable

    /// <summary>
    /// Returns Amount unchanged when it is within the limit for its kind, and 0 when it exceeds it;
    /// jackpot and ticket limits are separate general parameters. The test is strictly greater, so
    /// with a limit of 1,000 an amount of 1,000 is returned as is and 1,000.01 returns 0. A limit
    /// of 0 turns every positive amount into 0.
    /// </summary>
    public static Currency MaxDevolutionAmount(Currency Amount, Boolean IsJackpot)
    {
      Currency _max_ticket_limit;

      if (IsJackpot)
      {
        _max_ticket_limit = GeneralParam.GetCurrency("TITO", "Jackpot.LimitBeforePrize");
      }
      else
      {
        _max_ticket_limit = GeneralParam.GetCurrency("TITO", "Tickets.LimitBeforePrize");
      }

      if (Amount > _max_ticket_limit)
      {
        return 0;
      }

      return Amount;
    }

    /// <summary>
    /// Non-jackpot shortcut; the AccountBalanceIn overloads use it to derive MaxDevolution.
    /// </summary>
    public static Currency MaxDevolutionAmount(Currency Amount)
    {
      return MaxDevolutionAmount(Amount, false);
    }

    /// <summary>
    /// Sums the ticket amounts that pass the per-ticket limit. Tickets with CreatedTerminalType 2
    /// are counted in full without any limit check, and the others go through the jackpot or ticket
    /// limit according to TicketType. A ticket that fails contributes nothing, and one that passes
    /// contributes its whole Amount. Example with a ticket limit of 500: tickets of 300 and 700
    /// give 300, but if the 700 ticket has CreatedTerminalType 2 the total is 1,000. An empty list
    /// gives 0.
    /// </summary>
    public static Currency MaxDevolutionAmount(List<Ticket> TicketList)
    {
      Currency _amount;
      Currency _max_devolution;

      _max_devolution = 0;
      foreach (Ticket _ticket in TicketList)
      {
        if(_ticket.CreatedTerminalType == 2) 
        {
          _amount = _ticket.Amount;
        }
        else
        {
          _amount = MaxDevolutionAmount(_ticket.Amount, _ticket.TicketType == TITO_TICKET_TYPE.JACKPOT);
        }

        if (_amount != 0)
        {
          _max_devolution += _ticket.Amount;
        }
      }

      return _max_devolution;
    }

    /// <summary>
    /// Takes Amount out of an account and reports the balances before and after. It reads the
    /// current balance, returns early with FinalBalance equal to InitialBalance when nothing is to
    /// be taken, then loads the card and split parameters and hands off to the overload that does
    /// the work. Any failed step returns false. The caller owns SqlTrx and decides whether to roll
    /// back, since the second overload can fail after some of its updates have run.
    /// </summary>
    public static Boolean AccountBalanceOut(Int64 accountId, Common.MultiPromos.AccountBalance Amount, Int64 AccountPromotionId, out Common.MultiPromos.AccountBalance InitialBalance, out Common.MultiPromos.AccountBalance FinalBalance, SqlTransaction SqlTrx)
    {
      InitialBalance = Common.MultiPromos.AccountBalance.Zero;
      FinalBalance = Common.MultiPromos.AccountBalance.Zero;

            try
      {
        ISplitController _splitsController = new SplitController(Log.GetLogger());

        // Get Initial Balance
        if (!MultiPromos.Trx_UpdateAccountBalance(accountId, Common.MultiPromos.AccountBalance.Zero, out InitialBalance, SqlTrx))
        {
          return false;
        }

        if (Amount == Common.MultiPromos.AccountBalance.Zero)
        {
          FinalBalance = InitialBalance;
          return true;
        }

        CardData _card;
        _card = new CardData();

        if (!CardData.DB_CardGetAllData(accountId, _card, SqlTrx))
        {
          return false;
        }

        // Split parameters must load successfully or the whole operation fails, even when Amount
        // holds only promo credit.
        ResponseDto<TypeSplitsDto> TypeSplitsDtoResponse = _splitsController.SplitBusinessLogic.ReadSplitParameters();

        if (!TypeSplitsDtoResponse.Success)
        {
          return false;
        }

        TypeSplitsDto Splits = TypeSplitsDtoResponse.DataOut;
        return AccountBalanceOut(_card, Splits, Amount, AccountPromotionId, InitialBalance, out FinalBalance, SqlTrx);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // AccountBalanceOut

    /// <summary>
    /// Applies the withdrawal in two independent parts: promotional credit first, then redeemable
    /// cash. Each part changes the balance, then adjusts ACCOUNTS columns through an UPDATE that
    /// must touch exactly one row. InitialBalance must be the balance read before the call, because
    /// both parts work from it and not from the balance left by the other part. When both parts
    /// run, FinalBalance ends as the value returned by the redeemable update.
    /// </summary>
    public static Boolean AccountBalanceOut(CardData Card, TypeSplitsDto Splits, Common.MultiPromos.AccountBalance Amount, Int64 AccountPromotionId, Common.MultiPromos.AccountBalance InitialBalance, out Common.MultiPromos.AccountBalance FinalBalance, SqlTransaction transaction)
    {
      FinalBalance = Common.MultiPromos.AccountBalance.Zero;

      try
      {
        Common.MultiPromos.PromoBalance _promo_balance;
        DataTable _dt_promo;
        StringBuilder _sb;
        Currency _promo_amount;
        Currency _promo_not_redeemable;

        // Unlike the first overload, a zero Amount here returns true with FinalBalance left at
        // Zero rather than the current balance.
        if (Amount == Common.MultiPromos.AccountBalance.Zero)
        {
          return true;
        }

        FinalBalance = Common.MultiPromos.AccountBalance.Zero;

        if (Amount.PromoRedeemable > 0 || Amount.PromoNotRedeemable > 0)
        {
          // With a promotion id, the amount removed comes from the promotion action's result, not
          // from the promo figures in Amount; Amount only decides that this branch runs.
          if (AccountPromotionId > 0)
          {
            // AccountPromotionId: Ticket PromotioCancellable

            // Load Promo
            if (!Utils.LoadPromoTable(AccountPromotionId, out _dt_promo, transaction))
            {
              return false;
            }

            // Calculate Promo Balance
            if (AccountPromotion.Trx_PromotionApplySystemAction(new AccountPromotion.PromotionAction(AccountPromotion.Trx_CancelByPlayerPromotion)
                                                              , _dt_promo
                                                              , false
                                                              , out _promo_balance
                                                              , transaction) != 1)
            {
              return false;
            }

            // Check Balance
            if (_promo_balance.Balance.TotalBalance != ((decimal)_dt_promo.Rows[0]["ACP_BALANCE"]))
            {
              return false;
            }

            // Execute Promo Balance
            FinalBalance = InitialBalance - _promo_balance.Balance;
          }
          else
          {
            // No AccountPromotionId

            _promo_not_redeemable = Math.Min(InitialBalance.PromoNotRedeemable, Amount.PromoNotRedeemable);
            _promo_amount = Math.Min(InitialBalance.PromoRedeemable, Amount.PromoRedeemable);

            Common.MultiPromos.AccountBalance _ab = new Common.MultiPromos.AccountBalance(0, _promo_amount, _promo_not_redeemable);

            // The delta is negated so that the shared update routine subtracts it.
            if (!MultiPromos.Trx_UpdateAccountBalance(Card.AccountId, Common.MultiPromos.AccountBalance.Negate(_ab), out FinalBalance, transaction))
            {
              return false;
            }
          }

          // AC_PROMO_INI_RE_BALANCE is reduced by the full requested PromoRedeemable, not the
          // clamped figure, and exactly one account row must change.
          if(Amount.PromoRedeemable > 0)
          {
            _sb = new StringBuilder();
            _sb.AppendLine("UPDATE   ACCOUNTS ");
            _sb.AppendLine("   SET   AC_PROMO_INI_RE_BALANCE = AC_PROMO_INI_RE_BALANCE - @pRedeemableAmount ");
            _sb.AppendLine("       , AC_CANCELLABLE_OPERATION_ID = NULL ");
            _sb.AppendLine("       , AC_LAST_ACTIVITY = GETDATE() ");
            _sb.AppendLine(" WHERE   AC_ACCOUNT_ID = @pAccountId");


            using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), transaction.Connection, transaction))
            {
              _cmd.Parameters.Add("@pRedeemableAmount", SqlDbType.Money).Value = Amount.PromoRedeemable;
              _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = Card.AccountId;

              if (_cmd.ExecuteNonQuery() != 1)
              {
                return false;
              }
            }
          }
        }

        // Redeemable cash is taken first from the redeemable balance and any shortfall from
        // redeemable promo credit. Example: holding 80 redeemable and 40 promo redeemable, a
        // request of 100 removes 80 and 20. A request of 150 removes 80 and 40, and the remaining
        // 30 is not taken from anywhere.
        if (Amount.Redeemable > 0)
        {
          Common.MultiPromos.AccountBalance _ab_redeemable;
          Currency _redeemable;
          Currency _promo_redeemable;

          _redeemable = Math.Min(InitialBalance.Redeemable, Amount.Redeemable);
          _promo_redeemable = Math.Min(InitialBalance.PromoRedeemable, Math.Max(0, Amount.Redeemable - (Decimal)_redeemable));
          _ab_redeemable = new Common.MultiPromos.AccountBalance(_redeemable, _promo_redeemable, 0);


          if (!MultiPromos.Trx_UpdateAccountBalance(Card.AccountId, Common.MultiPromos.AccountBalance.Negate(_ab_redeemable), out FinalBalance, transaction))
          {
            return false;
          }

          // MaxDevolution drops by the full requested amount and never goes below zero: 150 minus
          // 100 leaves 50, and 80 minus 100 leaves 0. It is written as an absolute value, while
          // the promo column beside it is decremented in SQL.
          Currency _new_max_devolution = Math.Max(0, Card.MaxDevolution - Amount.Redeemable);
          _sb = new StringBuilder();
          _sb.AppendLine("UPDATE  ACCOUNTS ");
          _sb.AppendLine("   SET  AC_INITIAL_CASH_IN          = @pNewMaxDevolution ");
          _sb.AppendLine("      , AC_CANCELLABLE_OPERATION_ID = NULL ");
          _sb.AppendLine("      , AC_LAST_ACTIVITY            = GETDATE() ");
          _sb.AppendLine("      , AC_PROMO_INI_RE_BALANCE     = AC_PROMO_INI_RE_BALANCE - @pRedeemableAmount ");
          _sb.AppendLine(" WHERE  AC_ACCOUNT_ID               = @pAccountId");

          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), transaction.Connection, transaction))
          {
            _cmd.Parameters.Add("@pNewMaxDevolution", SqlDbType.Money).Value = _new_max_devolution.SqlMoney;
            _cmd.Parameters.Add("@pRedeemableAmount", SqlDbType.Money).Value = Amount.Redeemable;
            _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = Card.AccountId;

            if (_cmd.ExecuteNonQuery() != 1)
            {
              return false;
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
    } // AccountBalanceOut

    /// <summary>
    /// Credits a cash Amount; the MaxDevolution added is the amount itself when within the ticket
    /// limit, otherwise 0.
    /// </summary>
    public static Boolean AccountBalanceIn(Int64 AccountId, Currency Amount, out Common.MultiPromos.AccountBalance InitialBalance, out Common.MultiPromos.AccountBalance FinalBalance, SqlTransaction SqlTrx)
    {
      Currency _max_devolution;

      _max_devolution = MaxDevolutionAmount(Amount);

      return AccountBalanceIn(AccountId, Amount, _max_devolution, out InitialBalance, out FinalBalance, SqlTrx);
    }

    /// <summary>
    /// MaxDevolution is tested on Redeemable plus PromoRedeemable, so a 600 plus 500 credit against
    /// a 1,000 limit adds 0 to AC_INITIAL_CASH_IN. PromoNotRedeemable never counts toward it.
    /// </summary>
    public static Boolean AccountBalanceIn(Int64 AccountId, Common.MultiPromos.AccountBalance Amount, out Common.MultiPromos.AccountBalance InitialBalance, out Common.MultiPromos.AccountBalance FinalBalance, SqlTransaction SqlTrx)
    {
      Currency _max_devolution;

      _max_devolution = MaxDevolutionAmount(Amount.Redeemable + Amount.PromoRedeemable);

      return AccountBalanceIn(AccountId, Amount, _max_devolution, out InitialBalance, out FinalBalance, SqlTrx);
    }

    /// <summary>
    /// Wraps the whole TotalAmount as redeemable cash with no promo parts.
    /// </summary>
    public static Boolean AccountBalanceIn(Int64 AccountId, Currency TotalAmount, Currency MaxDevolution, out Common.MultiPromos.AccountBalance InitialBalance, out Common.MultiPromos.AccountBalance FinalBalance, SqlTransaction SqlTrx)
    {
      Common.MultiPromos.AccountBalance _ab;

      _ab = new Common.MultiPromos.AccountBalance(TotalAmount, 0, 0);

      return AccountBalanceIn(AccountId, _ab, MaxDevolution, out InitialBalance, out FinalBalance, SqlTrx);
    }

    /// <summary>
    /// Credits the account and raises AC_INITIAL_CASH_IN by MaxDevolution. The writes run in order:
    /// balance read, split parameters, cash-in update, then the balance add. Redeemable cash is
    /// split by the CompanyA cash-in percentage: the rounded share stays redeemable and the rest is
    /// credited as promo redeemable (prepaid). TotalAmount.PromoRedeemable joins that prepaid part,
    /// and PromoNotRedeemable passes through unchanged. MaxDevolution is added as given and is not
    /// derived from the split.
    /// </summary>
    public static Boolean AccountBalanceIn(Int64 AccountId, Common.MultiPromos.AccountBalance TotalAmount, Currency MaxDevolution, out Common.MultiPromos.AccountBalance InitialBalance, out Common.MultiPromos.AccountBalance FinalBalance, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      Common.MultiPromos.AccountBalance _ab;
      Currency _redeemable;
      Currency _promo_redeemable;
      Currency _promo_not_redeemable;
      Currency _devolution_redeemable;
      Currency _devolution;
      Currency _devolution_pre_paid;

      InitialBalance = Common.MultiPromos.AccountBalance.Zero;
      FinalBalance = Common.MultiPromos.AccountBalance.Zero;

      try
      {
        if (!MultiPromos.Trx_UpdateAccountBalance(AccountId, Common.MultiPromos.AccountBalance.Zero, out InitialBalance, SqlTrx))
        {
          return false;
        }

        // Set DevolutionPrepaid

        ISplitController _splitsController = new SplitController(Log.GetLogger());
        // If split parameters cannot be read, the call returns false before the cash-in update and
        // the balance add run.
        ResponseDto<TypeSplitsDto> TypeSplitsDtoResponse = _splitsController.SplitBusinessLogic.ReadSplitParameters();

        if (!TypeSplitsDtoResponse.Success)
        {
          return false;
        }

        TypeSplitsDto Splits = TypeSplitsDtoResponse.DataOut;

        _redeemable = TotalAmount.Redeemable;
        _devolution_redeemable = _redeemable;


        _promo_not_redeemable = TotalAmount.PromoNotRedeemable;

        _devolution_pre_paid = (Currency)0;
        _promo_redeemable = (Currency)0;
        _devolution = _devolution_redeemable;

        // Example with CashinPct 60 and 100 redeemable: 60 stays cash and 40 becomes prepaid; with
        // CashinPct 100 all 100 stays cash. Rounding is to cents with halves away from zero, so
        // 0.125 becomes 0.13. When Redeemable is not positive the split is skipped and _devolution
        // keeps the raw Redeemable.
        if (TotalAmount.Redeemable > 0)
        {
          _redeemable = Math.Round((_devolution_redeemable * Splits.CompanyA.CashinPct / 100), 2, MidpointRounding.AwayFromZero);
          _promo_redeemable = _devolution_redeemable - _redeemable;
          _devolution = _redeemable + _promo_redeemable;
          _devolution_pre_paid = (Currency)0;

          if (_promo_redeemable > 0)
          {
            _devolution = _redeemable;
            _devolution_pre_paid = _promo_redeemable;
          }
        }

        // Continuing the example, 100 redeemable at 60 percent plus 20 promo redeemable gives a
        // prepaid part of 60.
        _devolution_pre_paid = _devolution_pre_paid + (Currency)TotalAmount.PromoRedeemable;

        _sb = new StringBuilder();
        _sb.AppendLine("UPDATE   ACCOUNTS ");
        _sb.AppendLine("   SET   AC_INITIAL_CASH_IN = AC_INITIAL_CASH_IN + @pDevolution ");
        _sb.AppendLine(" WHERE   AC_ACCOUNT_ID      = @pAccountId");

        // MaxDevolution is added even when no balance is credited afterwards. An update that
        // touches no row is logged and fails before any balance change.
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pDevolution", SqlDbType.Money).Value = MaxDevolution.SqlMoney;
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

          if (_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error("AccountBalanceIn: Update Initial CashIn. AccountId: " + AccountId);
            return false;
          }
        }

        // When no cash, prepaid or non-redeemable amount is present, no balance is added.
        // FinalBalance then stays zero.
        if ((Currency)_devolution > 0 || (Currency)_devolution_pre_paid > 0 || (Currency)_promo_not_redeemable > 0)
        {
          // Add Balance
          _ab = new Common.MultiPromos.AccountBalance(_devolution, _devolution_pre_paid, _promo_not_redeemable);

          if (!MultiPromos.Trx_UpdateAccountBalance(AccountId, _ab, out FinalBalance, SqlTrx))
          {
            return false;
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;

    } // AccountBalanceIn

    /// <summary>
    /// Returns the number of days until a ticket of the given type expires, taken from general
    /// parameters (default 0) or, for dealer copies, from the gaming table setting. The result is
    /// clamped to at least 1, so unlisted types, unset parameters and negative values all give 1
    /// day.
    /// </summary>
    public static int DefaultTicketExpiration(TITO_TICKET_TYPE TicketType)
    {
      Int32 _expiration_days;

      switch (TicketType)
      {
        case TITO_TICKET_TYPE.CASHABLE:
          _expiration_days = GeneralParam.GetInt32("TITO", "CashableTickets.ExpirationDays", 0);
          break;

        case TITO_TICKET_TYPE.CHIPS_DEALER_COPY                :
          _expiration_days = GamingTableBusinessLogic.GetDealerCopyTicketsExpirationDays();

          if (_expiration_days == 0)
          {
            // A dealer-copy setting of 0 becomes the whole days left until DateTime.MaxValue; the
            // Int32 cast truncates TotalDays, and the figure fits because DateTime spans fewer
            // than 3.7 million days.
            _expiration_days = (Int32)(DateTime.MaxValue - WGDB.Now).TotalDays;
          }

          break;

        case TITO_TICKET_TYPE.PROMO_NONREDEEM:
          _expiration_days = GeneralParam.GetInt32("TITO", "PromotionalTickets.NonRedeemable.ExpirationDays", 0);
          break;

        case TITO_TICKET_TYPE.PROMO_REDEEM:
          _expiration_days = GeneralParam.GetInt32("TITO", "PromotionalTickets.Redeemable.ExpirationDays", 0);
          break;

        default:
          _expiration_days = 0;
          break;
      }

      _expiration_days = Math.Max(1, _expiration_days);

      return _expiration_days;
    } // DefaultTicketExpiration

    /// <summary>
    /// Cashable and promotional titles come from general parameters, and handpay, jackpot and
    /// offline names come from resource strings; any other type gets an empty string.
    /// </summary>
    public static String GetTicketTypeName(TITO_TICKET_TYPE TicketType)
    {
      String _str_type;

      switch (TicketType)
      {
        case TITO_TICKET_TYPE.CASHABLE:
          _str_type = GeneralParam.GetString("TITO", "CashableTickets.Title");
          break;

        case TITO_TICKET_TYPE.PROMO_REDEEM:
          _str_type = GeneralParam.GetString("TITO", "PromotionalTickets.Redeemable.Title");
          break;

        case TITO_TICKET_TYPE.PROMO_NONREDEEM:
          _str_type = GeneralParam.GetString("TITO", "PromotionalTickets.NonRedeemable.Title");
          break;

        case TITO_TICKET_TYPE.HANDPAY:
          _str_type = Resource.String("STR_UC_CARD_BTN_HAND_PAY");
          break;

        case TITO_TICKET_TYPE.JACKPOT:
          _str_type = Resource.String("STR_FRM_CONTAINER_BTN_JACKPOT");
          break;

        case TITO_TICKET_TYPE.OFFLINE:
          _str_type = Resource.String("STR_UC_TICKET_OFFLINE_NAME");
          break;

        default:
          _str_type = String.Empty;
          break;
      }

      return _str_type;
    } // GetTicketTypeName

    /// <summary>
    /// True only in TITO mode and only for the two virtual account types; outside that mode every
    /// type is reported as not virtual.
    /// </summary>
    public static Boolean IsVirtualAccountByType(AccountType AccountType)
    {
      return (WELVOLIA.Common.TITO.Utils.IsTitoMode() && (AccountType == AccountType.ACCOUNT_VIRTUAL_TERMINAL || AccountType == AccountType.ACCOUNT_VIRTUAL_CAGE));
    }

    /// <summary>
    /// Looks the account up in its own DB_TRX, so it takes no part in any caller's transaction. The
    /// virtual types are written into the SQL as integer literals from the enum. COUNT returns an
    /// Int32, and the result is true only when exactly one matching row exists; a missing account,
    /// any other type or an exception gives false.
    /// </summary>
    public static Boolean IsVirtualAccountById(Int64 AccountId)
    {
      Object _obj;

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          StringBuilder _sb;
          _sb = new StringBuilder();

          _sb.AppendLine(" SELECT   COUNT(AC_ACCOUNT_ID) ");
          _sb.AppendLine("   FROM   ACCOUNTS ");
          _sb.AppendLine("  WHERE   AC_ACCOUNT_ID = @pAccountId ");
          _sb.AppendLine("    AND   AC_TYPE IN ( "
                              + (int)AccountType.ACCOUNT_VIRTUAL_TERMINAL + ", "
                              + (int)AccountType.ACCOUNT_VIRTUAL_CAGE
                              + " ) ");

          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

            _obj = _sql_cmd.ExecuteScalar();

            if (_obj == null || _obj == System.DBNull.Value)
            {
              return false;
            }

            return ((Int32)_obj == 1);
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // IsVirtualAccount

    /// <summary>
    /// Decides whether a handpay may be paid without cashier action. The terminal's SAS flag must
    /// be set first. The AutoPayMode general parameter then selects which handpay types qualify:
    /// manual only, cancelled credits only, or both; mode NONE or any other value refuses. Finally
    /// AutoPayMaxLimit, when non-zero, caps the amount.
    /// </summary>
    public static Boolean Handpays_AutomaticallyPay(Int32 TerminalId, Int64 HandpayCents, HANDPAY_TYPE HandpayType, SqlTransaction Trx)
    {
      Int32 _conf_mode;
      Currency _conf_limit;

      if (!Terminal.SASFlagActived(SAS_FLAGS.HANDPAY_NO_EIGHT_MASK_PAYMENT, TerminalId, Trx))
      {
        return false;
      }

      _conf_mode = GeneralParam.GetInt32("Cashier.Handpays", "AutoPayMode", 0, 0, (int)ENUM_AUTOPAY_MODE.AUTOPAY_HANDPAY_TICKETS);
      switch (_conf_mode)
      {
        case (Int32)ENUM_AUTOPAY_MODE.NONE:
          return false;

        case (Int32)ENUM_AUTOPAY_MODE.AUTOPAY_HANDPAY_ONLY:
          if (HandpayType != HANDPAY_TYPE.MANUAL)
          {
            return false;
          }
          break;

        case (Int32)ENUM_AUTOPAY_MODE.AUTOPAY_TICKETS_ONLY:
          if (HandpayType != HANDPAY_TYPE.CANCELLED_CREDITS)
          {
            return false;
          }
          break;

        case (Int32)ENUM_AUTOPAY_MODE.AUTOPAY_HANDPAY_TICKETS:
          if (HandpayType != HANDPAY_TYPE.MANUAL && HandpayType != HANDPAY_TYPE.CANCELLED_CREDITS)
          {
            return false;
          }
          break;

        default:
          return false;
      } // switch (_conf_mode)

      _conf_limit = GeneralParam.GetCurrency("Cashier.Handpays", "AutoPayMaxLimit");
      // HandpayCents is converted with integer division, so fractions of a unit are dropped:
      // 12,345 cents compare as 123, and a limit of 123 still allows that handpay. A limit of 0
      // means no cap.
      if (_conf_limit != 0 && _conf_limit < HandpayCents / 100)
      {
        return false;
      }

      return true;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Gets the value of the ticket addres address to print on the ticket where index is 1 or 2 
    //
    //  PARAMS:
    //      - INPUT
    //          - TerminalInfo
    //         -IndexAddres : int 
    //
    // RETURNS:
    //          - If parameter exist, return parameter valued
    //          - If parameter empty, return  "---"
    //------------------------------------------------------------------------------
    public static String GetValueAddres(Terminal.TerminalInfo TerminalInfo, long CashierSessionId, int IndexAddres)
    {
      String _value_address;
      String _value_addres_aux;

      _value_addres_aux = String.Empty;

      // The cashier-formatted address is used whenever it yields text. It comes back empty when
      // its template is unset, the index is not 1 or 2, or its queries throw, and then the
      // per-venue template below is used.
      _value_address = TITO_GetFormattedValueAddress(TerminalInfo, CashierSessionId, IndexAddres);

      if (!String.IsNullOrEmpty(_value_address))
      {
        return _value_address;
      }

      _value_address = String.Empty;

      // Only index 1 or 2 has a template; any other index returns empty text, not "---".
      if (IndexAddres == 1)
      {
        _value_addres_aux = GeneralParam.GetString(Terminal.GetGroupKey(TerminalInfo.VenueId, "TITO"), "Tickets.Address1", "");
      }
      else if (IndexAddres == 2)
      {
        _value_addres_aux = GeneralParam.GetString(Terminal.GetGroupKey(TerminalInfo.VenueId, "TITO"), "Tickets.Address2", "");
      }
      else
      {
        return string.Empty;
      }

      // Each @ placeholder is replaced with terminal data, or with "---" when that data is empty
      // or HostId is 0; an empty template stays empty. Example: "@TerminalName / @AreaName" with
      // name T1 and no area gives "T1 / ---".
      _value_address = _value_addres_aux
              .Replace("@TerminalName", string.IsNullOrEmpty(TerminalInfo.Name) ? "---" : TerminalInfo.Name)
              .Replace("@HostID", TerminalInfo.HostId == 0 ? "---" : TerminalInfo.HostId.ToString())
              .Replace("@AreaName", string.IsNullOrEmpty(TerminalInfo.AreaName) ? "---" : TerminalInfo.AreaName)
              .Replace("@BankName", string.IsNullOrEmpty(TerminalInfo.BankName) ? "---" : TerminalInfo.BankName)
              .Replace("@FloorID", string.IsNullOrEmpty(TerminalInfo.FloorId) ? "---" : TerminalInfo.FloorId);

      return _value_address;
    } // GetValueAddres

    //------------------------------------------------------------------------------
    // PURPOSE: Gets the TITO Value Addres
    //
    //  PARAMS:
    //      - INPUT
    //          - Terminal Info
    //          - Cashier Session Id
    //          - Index Address : int 
    //
    // RETURNS:
    //          - If parameter exist, return parameter valued
    //          - If parameter empty, return empty string
    //------------------------------------------------------------------------------
    public static String TITO_GetFormattedValueAddress(Terminal.TerminalInfo TerminalInfo, long CashierSessionId, int IndexAddress)
    {
      String _value_address;
      string _value_address_aux;

      _value_address_aux = string.Empty;

      // The template is chosen by the venue's group key, as in GetValueAddres, but from the
      // cashier format parameters.
      if (IndexAddress == 1)
      {
        _value_address_aux = GeneralParam.GetString(Terminal.GetGroupKey(TerminalInfo.VenueId, "TITO"), "Tickets.Cashier.FormatAddress1", "");
      }
      else if (IndexAddress == 2)
      {
        _value_address_aux = GeneralParam.GetString(Terminal.GetGroupKey(TerminalInfo.VenueId, "TITO"), "Tickets.Cashier.FormatAddress2", "");
      }
      else
      {
        return string.Empty;
      }

      // An unset template returns before either query runs.
      if (string.IsNullOrEmpty(_value_address_aux))
      {
        return string.Empty;
      }

      _value_address = string.Empty;

      String _term_name = string.Empty;
      String _floor_id = string.Empty;
      String _site_id = string.Empty;
      String _site_name = string.Empty;
      String _area_id = string.Empty;
      String _area_name = string.Empty;
      Boolean _zone_smoking = false;
      String _bank_id = string.Empty;
      String _bank_name = string.Empty;
      Int32 _position = 0;
      String _location = string.Empty;

      Int64 _session_id = CashierSessionId;
      Int32 _cashier_id = 0;
      String _session_user_name = string.Empty;
      String _session_name = string.Empty;

      StringBuilder _sb;

      _sb = new StringBuilder();
      // Reads the location of the cashier terminal whose CT_CASHIER_ID equals
      // TerminalInfo.TerminalId. The bank join is inner, so a terminal without a bank yields no
      // row; area and venue are optional and come back NULL, which is read as empty text.
      _sb.AppendLine("      SELECT    CT_NAME                                                                                ");
      _sb.AppendLine("             ,  CT_FLOOR_ID                                                                            ");
      _sb.AppendLine("             ,  VE_EXTERNAL_VENUE_ID                                                                   ");
      _sb.AppendLine("             ,  VE_SHORTNAME                                                                           ");
      _sb.AppendLine("             ,  AR_EXTERNAL_ID                                                                         ");
      _sb.AppendLine("             ,  AR_NAME                                                                                ");
      _sb.AppendLine("             ,  AR_SMOKING                                                                             ");
      _sb.AppendLine("             ,  BK_EXTERNAL_ID                                                                         ");
      _sb.AppendLine("             ,  BK_NAME                                                                                ");
      _sb.AppendLine("             ,  CT_POSITION                                                                            ");
      _sb.AppendLine("      \t     ,  dbo.fn_GetLocationValue(AR_EXTERNAL_ID,  BK_EXTERNAL_ID,  CT_POSITION,  AR_SMOKING)    ");
      _sb.AppendLine("             ,  CT_CASHIER_ID                                                                          ");
      _sb.AppendLine("        FROM    CASHIER_TERMINALS                                                                      ");
      _sb.AppendLine("       INNER  JOIN  BANKS     ON  BK_BANK_ID  =  CT_BANK_ID                                            ");
      _sb.AppendLine("        LEFT  JOIN  AREAS     ON  AR_AREA_ID  =  BK_AREA_ID                                            ");
      _sb.AppendLine("        LEFT  JOIN  VENUES    ON  VE_VENUE_ID =  AR_VENUE_ID                                           ");
      _sb.AppendLine("       WHERE  CT_CASHIER_ID  =  @pTerminaId                                                            ");

      try
      {
        // Both queries share one locally opened DB_TRX, separate from any caller's transaction.
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pTerminaId", SqlDbType.BigInt).Value = TerminalInfo.TerminalId;

            using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
            {
              // Only the first row is used. With no row, every field keeps its empty or zero
              // default, and the placeholders are still replaced with those defaults.
              if (_reader.Read())
              {
                _term_name = (_reader.IsDBNull(0) ? "" : _reader.GetString(0));
                _floor_id = (_reader.IsDBNull(1) ? "" : _reader.GetString(1));
                _site_id = (_reader.IsDBNull(2) ? "" : _reader.GetString(2));
                _site_name = (_reader.IsDBNull(3) ? "" : _reader.GetString(3));
                _area_id = (_reader.IsDBNull(4) ? "" : _reader.GetString(4));
                _area_name = (_reader.IsDBNull(5) ? "" : _reader.GetString(5));
                // A NULL smoking flag counts as false, so the zone prints as Not Smoking.
                _zone_smoking = ((_reader.IsDBNull(6) ? false : _reader.GetBoolean(6)));
                _bank_id = (_reader.IsDBNull(7) ? "" : _reader.GetString(7));
                _bank_name = (_reader.IsDBNull(8) ? "" : _reader.GetString(8));
                _position = ((_reader.IsDBNull(9) ? 0 : _reader.GetInt32(9)));
                _location = (_reader.IsDBNull(10) ? "" : _reader.GetString(10));
                _cashier_id = (_reader.IsDBNull(11) ? 0 : _reader.GetInt32(11));
              }
            }
          }

          _sb = new StringBuilder();

          _sb.AppendLine("   SELECT    GU_USERNAME                                      ");
          _sb.AppendLine("          ,  CS_NAME                                          ");
          _sb.AppendLine("     FROM    CASHIER_SESSIONS                                 ");
          _sb.AppendLine("    INNER JOIN GUI_USERS ON GU_USER_ID  =  CS_USER_ID         ");
          _sb.AppendLine("    WHERE CS_SESSION_ID  =  @pCashierSessionId                ");

          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            // The session user and name come from the cashier session; an unknown session leaves
            // both empty.
            _sql_cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = CashierSessionId;

            using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
            {
              if (_reader.Read())
              {
                _session_user_name = (_reader.IsDBNull(0) ? "" : _reader.GetString(0));
                _session_name = (_reader.IsDBNull(1) ? "" : _reader.GetString(1));
              }
            }
          }
        }


        // Composite placeholders join id and name with " - ", so a missing area prints as " - ". A
        // zero position, cashier id or session id prints as empty. Example: "%Area %Zone" with
        // area A1 named Main and no smoking flag gives "A1 - Main Not Smoking".
        _value_address_aux = _value_address_aux.Replace("%Name", _term_name);
        _value_address_aux = _value_address_aux.Replace("%FloorId", _floor_id);
        _value_address_aux = _value_address_aux.Replace("%Site", _site_id + " - " + _site_name);
        _value_address_aux = _value_address_aux.Replace("%Area", _area_id + " - " + _area_name);
        _value_address_aux = _value_address_aux.Replace("%Zone", (_zone_smoking ? "" : "Not ") + "Smoking");
        _value_address_aux = _value_address_aux.Replace("%Bank", _bank_id + " - " + _bank_name);
        _value_address_aux = _value_address_aux.Replace("%Position", (_position == 0 ? "" : _position.ToString()));
        _value_address_aux = _value_address_aux.Replace("%Location", _location);
        _value_address_aux = _value_address_aux.Replace("%CashierId", (_cashier_id == 0 ? "" : _cashier_id.ToString()));
        _value_address_aux = _value_address_aux.Replace("%SessionId", (_session_id == 0 ? "" : _session_id.ToString()));
        _value_address_aux = _value_address_aux.Replace("%SessionUserName", _session_user_name);
        _value_address_aux = _value_address_aux.Replace("%SessionName", _session_name);

        // The result is assigned only after every replacement, so an exception anywhere above
        // returns empty text rather than a half-filled template.
        _value_address = _value_address_aux;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _value_address;
    } // TITO_GetFormattedValueAddress
  }
}
