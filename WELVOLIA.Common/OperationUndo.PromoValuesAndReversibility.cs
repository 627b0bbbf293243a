/*
 * Computes the balance changes and reversibility checks used to undo a cashier operation, and
 * every database step runs on the caller's SqlTransaction. CheckIfOperationIsReversible chooses a
 * check for the operation code. That check fills the AccountOperation, currency and amount, and
 * clears the shared ContinueOperations flag when it fails. CalculateValuesOperationWithPromo takes
 * a CancellableOperation, such as the one SetCancellableOperationInformation builds, and turns it
 * into BalanceUndone and the amounts to subtract. When a terminal draw was played, it uses the
 * CASHDESK_DRAWS and CASHIER_MOVEMENTS lookups. DB_InsertUndoMobileBankMovements writes mirrored
 * mobile bank movements for the undone operation and marks the original as undone.
 */
#pragma warning disable 1591
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Bralavia.Accounts.Application;
using Bralavia.Buckets.Application.Domain;
using Bralavia.Customers.Application;
using Bralavia.Enums;
using Bralavia.Handpays.Application;
using Bralavia.Operations.Application.Domain;
using Bralavia.Operations.Application.Domain.AccountOperation;
using Bralavia.CashierTerminal.Application.Services;
using Bralavia.LoyaltyProgram.Application.Dtos.Magicnumber;
using Bralavia.LoyaltyProgram.Application.Interfaces;
using Bralavia.LoyaltyProgram.Application.Services.Magicnumber;
using Bralavia.LoyaltyProgram.Application.Types;
using Bralavia.LoyaltyProgram.Domain;
using Bralavia.LoyaltyProgram.Domain.MagicNumber;
using Bralavia.LoyaltyProgram.Domain.Models;
using Bralavia.Promotions.Application.Interfaces;
using Bralavia.DependencyManager;
using Bralavia.Accounts.Application.Services;
using Bralavia.Buckets.Application.Services;
using Bralavia.CashierTerminal.Application.Dtos;
using Bralavia.CashierTerminal.Application.Helpers;
using Bralavia.CashierTerminal.Application.Interfaces;
using Bralavia.BlackList.Application;
using Bralavia.Handpays.Application.Services;
using Bralavia.Buckets.Application.Interfaces;
using Bralavia.CashierTerminal.Application.Types;
using Bralavia.CashierTerminal.Application.InternalServices;
using System.Data.Common;
using Bralavia.Configuration;
using Bralavia.CashierTerminal.Application.Dtos.MgmTransactions;
using Bralavia.CommonExtended;
using Bralavia.Constants.Legacy;
using Bralavia.Logger;
using WELVOLIA.CommonA.TerminalDraw;

namespace WELVOLIA.Common
{
  public partial class OperationUndo
  {
    #region Private methods

    /// <summary>
    /// Returns true when the account has a WIN play session that started after its latest
    /// TERMINAL_DRAW session and that is still open or has a played amount above zero. If the
    /// account has no terminal draw session, the subquery yields NULL, the comparison matches no
    /// row, and the result is false.
    /// </summary>
    private static Boolean CheckIfPlayAfterTerminalDrawIsPlayed(SqlTransaction Trx, Int64 UndoOperationId, Int64 AccountId)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();

      _sb.AppendLine(" SELECT 1                                                       ");
      _sb.AppendLine("   FROM PLAY_SESSIONS                                           ");
      // The subquery takes the start time of the account's newest terminal draw session, because
      // ORDER BY 1 DESC with TOP 1 picks the latest PS_STARTED.
      _sb.AppendLine("  WHERE PS_STARTED >  (                                         ");
      _sb.AppendLine("                         SELECT TOP 1 PS_STARTED                ");
      _sb.AppendLine("                           FROM PLAY_SESSIONS                   ");
      _sb.AppendLine("                          WHERE PS_TYPE = @pTerminalDrawType    ");
      _sb.AppendLine("                            AND PS_ACCOUNT_ID = @pAccountId     ");
      _sb.AppendLine("                          ORDER BY 1 DESC                       ");
      _sb.AppendLine("                       )                                        ");
      _sb.AppendLine("    AND  PS_TYPE = @pPSWin                                      ");
      _sb.AppendLine("    AND  PS_ACCOUNT_ID = @pAccountId                            ");
      _sb.AppendLine("    AND ( PS_STATUS = @pPStatus                                 ");
      _sb.AppendLine("     OR PS_PLAYED_AMOUNT > 0.00)                                ");

      using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
      {
        _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = UndoOperationId;
        _cmd.Parameters.Add("@pTerminalDrawType", SqlDbType.Int).Value = PlaySessionType.TERMINAL_DRAW;
        _cmd.Parameters.Add("@pPSWin", SqlDbType.Int).Value = PlaySessionType.WIN;
        _cmd.Parameters.Add("@pPStatus", SqlDbType.Int).Value = PlaySessionStatus.Opened;
        _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

        // Any returned row means a later qualifying session exists, because SELECT 1 yields no row
        // when nothing matches.
        if (_cmd.ExecuteScalar() != null)
        {
          return true;
        }
      }

      return false;
    }
    /// <summary>
    /// Reads CD_RE_BET of the cash desk draw recorded for the operation. ExecuteScalar takes the
    /// first row when several match, and the method returns -1 when none does.
    /// </summary>
    private static Decimal GetBetOfTerminalDraw(SqlTransaction Trx, Int64 OperationId)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();

      _sb.AppendLine("  SELECT   CD_RE_BET                                      ");
      _sb.AppendLine("    FROM   CASHDESK_DRAWS                                 ");
      _sb.AppendLine("   WHERE   CD_OPERATION_ID      = @pOperationId           ");

      using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
      {
        _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;

        Object _value;
        _value = _cmd.ExecuteScalar();
        if (_value != null)
        {
          return Convert.ToDecimal(_value);
        }
      }

      // -1 marks "no draw row" so that it differs from a real bet. The caller uses the result
      // directly in its prize arithmetic without checking for this value.
      return -1;

    }
    /// <summary>
    /// Reads the CM_ADD_AMOUNT of the operation's cashier movement of type
    /// TERMINAL_DRAW_COMMISION_SPLIT_A. This amount is subtracted in every prize formula of
    /// CalculateValuesOperationWithPromo.
    /// </summary>
    private static Decimal GetSplitATax(SqlTransaction Trx, Int64 OperationId)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();

      _sb.AppendLine("  SELECT   CM_ADD_AMOUNT                                  ");
      _sb.AppendLine("    FROM   CASHIER_MOVEMENTS                              ");
      _sb.AppendLine("   WHERE   CM_OPERATION_ID      = @pOperationId           ");
      _sb.AppendLine("     AND   CM_TYPE              = @pCmType                ");


      using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
      {
        _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
        _cmd.Parameters.Add("@pCmType", SqlDbType.BigInt).Value = CASHIER_MOVEMENT.TERMINAL_DRAW_COMMISION_SPLIT_A;

        Object _value;
        _value = _cmd.ExecuteScalar();
        if (_value != null)
        {
          return Convert.ToDecimal(_value);
        }
      }

      // 0 rather than -1 when there is no such movement, so a draw without this commission
      // subtracts nothing.
      return 0;

    }
    /// <summary>
    /// Reads CD_RE_WON for the operation's cash desk draw and returns -1 when no row exists. It
    /// follows the same pattern as GetBetOfTerminalDraw.
    /// </summary>
    private static Decimal GetREWonOfTerminalDraw(SqlTransaction Trx, Int64 OperationId)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();

      _sb.AppendLine("  SELECT   CD_RE_WON                                      ");
      _sb.AppendLine("    FROM   CASHDESK_DRAWS                                 ");
      _sb.AppendLine("   WHERE   CD_OPERATION_ID      = @pOperationId           ");

      using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
      {
        _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;

        Object _value;
        _value = _cmd.ExecuteScalar();
        if (_value != null)
        {
          return Convert.ToDecimal(_value);
        }
      }

      return -1;
    }
    /// <summary>
    /// Reads CD_PRIZE_ID, which CalculateValuesOperationWithPromo compares against the
    /// TerminalDraw.PrizeType values. The -1 returned for a missing row matches no case there, so
    /// the pre-switch amounts stay in force.
    /// </summary>
    private static Int32 GetPrizeTypeOfTerminalDraw(SqlTransaction Trx, Int64 OperationId)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();

      _sb.AppendLine("  SELECT   CD_PRIZE_ID                                    ");
      _sb.AppendLine("    FROM   CASHDESK_DRAWS                                 ");
      _sb.AppendLine("   WHERE   CD_OPERATION_ID      = @pOperationId           ");

      using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
      {
        _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;

        Object _value;
        _value = _cmd.ExecuteScalar();
        if (_value != null)
        {
          return Convert.ToInt32(_value);
        }
      }

      return -1;
    }

    /// <summary>
    /// Adjusts ref values for movement types involving chips or cash-in: the final balance is
    /// pinned to the initial balance, and for most of those types the added amount becomes the card
    /// price. Any other movement type leaves every ref argument unchanged.
    /// </summary>
    private static void InitialCashInForChips(ref Currency CardPrice, ref Currency InitialBalance, ref Currency FinalBalance, ref Currency AddAmount, ref Boolean CardPaidUndone, MovementType MovementType)
    {
      if (MovementType == MovementType.CageFillerOutChips || MovementType == MovementType.CashIn || MovementType == MovementType.ChipsChange
        || MovementType == MovementType.HandpayChips || MovementType == MovementType.DoubleHandipayChips || MovementType == MovementType.TripleHandpayChips
        || MovementType == MovementType.QuadrupleHandpayChips)
      {
        // If there's a markup price with the chips, discharge it in the same cash desk of the original cash
        //   - Add the chips price to the card
        //   - The final balance is the same as the intial in the card
        FinalBalance = InitialBalance;

        // This list equals the outer one minus CageFillerOutChips. That type therefore only gets
        // FinalBalance = InitialBalance, while CardPaidUndone and CardPrice keep the caller's
        // values.
        if (MovementType == MovementType.CashIn
           || MovementType == MovementType.HandpayChips || MovementType == MovementType.DoubleHandipayChips || MovementType == MovementType.TripleHandpayChips
           || MovementType == MovementType.QuadrupleHandpayChips || MovementType == MovementType.ChipsChange)
        {
          CardPaidUndone = true;
          CardPrice = AddAmount;
        }

      }
    }

    /// <summary>
    /// Fills the ref outputs with the amounts to take back for the operation being undone, and
    /// returns the list of operations whose promotions were looked up. For the first group of codes
    /// the list holds just the given CancellableOperation, and BalanceUndone carries negated
    /// amounts. For cash-out-like codes the list is empty and BalanceUndone holds the operation's
    /// positive balances. For any other code, nothing changes and an empty list is returned. Gaming
    /// table session updates that fail clear ContinueOperations.
    /// </summary>
    private static List<CancellableOperation> CalculateValuesOperationWithPromo(OperationUndo.InputUndoOperation Input, SqlTransaction Trx, MultiPromos.AccountBalance acIniBalance, CurrencyIsoType IsoType, CancellableOperation CancellableOperation, ref MultiPromos.AccountBalance BalanceUndone, ref DataTable dt_AccountPromotions, ref MultiPromos.PromoBalance OpPromosBalance, AccountOperations.Operation AccountOperation, long GamingTableSessionId, DataTable CashierMovements, ref Currency TotalChips, ref bool ContinueOperations, ref Currency MissingRedeemable, ref Currency MissingPromoRedeemable, ref Currency RedeemableToSubstract, ref Currency PromoRedeemableToSubstract, ref Currency PromoNoRedeemableToSubstract)
    {
      List<CancellableOperation> _list_operations;
      Decimal _custodyProvision;

      Boolean _terminal_draw_is_played = false;

      _list_operations = new List<CancellableOperation>();

      // In the first group, the promotions still active for this operation are fetched into
      // OpPromosBalance and dt_AccountPromotions before the amounts are worked out.
      switch (AccountOperation.Code)
      {
        case OperationCode.CANCELLATION:
        case OperationCode.TERMINAL_DRAW:
        case OperationCode.MB_CASH_DEPOSIT:
        case OperationCode.CASH_DEPOSIT:
        case OperationCode.RE_TICKET_OUT:
        case OperationCode.CHIPS_SALE_WITHOUT_CASH_OUT:
        case OperationCode.CHIPS_PURCHASE:
        case OperationCode.TOURNAMENT_BUY_IN:
          _list_operations = new List<CancellableOperation>();
          _list_operations.Add(CancellableOperation);

          //Cancellamos los promocionales asociados a la operacion
          CardData.GetPromotionsToBeCancelledDueToRedeem(AccountOperation.AccountId,
                                                           (Int32)ACCOUNT_PROMO_STATUS.ACTIVE,
                                                            _list_operations,
                                                            false,
                                                            true,
                                              out OpPromosBalance,
                                              out dt_AccountPromotions,
                                              Trx,
                                              false);

          // The result is kept because it picks the prize formulas below and also decides, near
          // the end of this case, whether custody provision is taken from Redeemable.
          _terminal_draw_is_played = CheckIfTerminalDrawIsPlayed(Trx, Input.OperationIdForUndo);

          // When a draw was played, the amounts come from the draw's bet, prize type, split A
          // commission and the configured prize of "CashDesk.DrawConfiguration.02". The plain
          // clamp in the else branch is not used.
          if (_terminal_draw_is_played)
          {
            Decimal _bet;
            Decimal _prize;
            Decimal _split_a_tax;
            Int32 _prize_type;

            _bet = GetBetOfTerminalDraw(Trx, Input.OperationIdForUndo);
            _split_a_tax = GetSplitATax(Trx, Input.OperationIdForUndo);
            _prize_type = GetPrizeTypeOfTerminalDraw(Trx, Input.OperationIdForUndo);

            // Default amounts, which stay in force when the prize type or its configured PrizeType
            // matches no branch below.
            RedeemableToSubstract = CancellableOperation.Balance.Redeemable;
            PromoRedeemableToSubstract = Math.Min(CancellableOperation.Balance.PromoRedeemable, acIniBalance.PromoRedeemable);

            // Example for a winner prize with CoverCoupon: with Redeemable 100, bet 20, Amount
            // 150, prize 50 and split 5, the bracket reduces to 100. RedeemableToSubstract becomes
            // 100 + (150 - 100 + 50 - 5) = 195. With NonRedeemableCredits it becomes 100 - 20 =
            // 80, and PromoNoRedeemableToSubstract becomes 150 - 100 + 20 + 50 - 5 = 115.
            switch (_prize_type)
            {
              case (Int32)TerminalDraw.PrizeType.WinnerPrize1:
                _prize = GeneralParam.GetDecimal("CashDesk.DrawConfiguration.02", "WinnerPrize1.Fixed");
                if (GeneralParam.GetInt32("CashDesk.DrawConfiguration.02", "WinnerPrize1.PrizeType") == (Int32)TerminalDraw.TerminalPrizeType.CoverCoupon)
                {
                  // CoverCoupon adds the rest of the operation amount, plus the prize minus the
                  // split commission, on top of the redeemable default. All the amount is taken
                  // back from redeemable credit.
                  RedeemableToSubstract += AccountOperation.Amount - (CancellableOperation.Balance.Redeemable - _bet + _bet) + _prize - _split_a_tax;
                }
                else if (GeneralParam.GetInt32("CashDesk.DrawConfiguration.02", "WinnerPrize1.PrizeType") == (Int32)TerminalDraw.TerminalPrizeType.NonRedeemableCredits)
                {
                  // NonRedeemableCredits splits the amount: the redeemable part minus the bet
                  // comes back from redeemable credit, and the bet plus prize minus commission
                  // comes back from non-redeemable promo credit.
                  RedeemableToSubstract = (CancellableOperation.Balance.Redeemable - _bet);
                  PromoNoRedeemableToSubstract = AccountOperation.Amount - CancellableOperation.Balance.Redeemable + _bet + _prize - _split_a_tax;
                }
                break;

              case (Int32)TerminalDraw.PrizeType.WinnerPrize2:
                _prize = GeneralParam.GetDecimal("CashDesk.DrawConfiguration.02", "WinnerPrize2.Fixed");
                if (GeneralParam.GetInt32("CashDesk.DrawConfiguration.02", "WinnerPrize2.PrizeType") == (Int32)TerminalDraw.TerminalPrizeType.CoverCoupon)
                {
                  RedeemableToSubstract += AccountOperation.Amount - (CancellableOperation.Balance.Redeemable - _bet + _bet) + _prize - _split_a_tax;
                }
                else if (GeneralParam.GetInt32("CashDesk.DrawConfiguration.02", "WinnerPrize2.PrizeType") == (Int32)TerminalDraw.TerminalPrizeType.NonRedeemableCredits)
                {
                  RedeemableToSubstract = (CancellableOperation.Balance.Redeemable - _bet);
                  PromoNoRedeemableToSubstract = AccountOperation.Amount - CancellableOperation.Balance.Redeemable + _bet + _prize - _split_a_tax;
                }
                break;

              case (Int32)TerminalDraw.PrizeType.WinnerPrize3:
                _prize = GeneralParam.GetDecimal("CashDesk.DrawConfiguration.02", "WinnerPrize3.Fixed");
                if (GeneralParam.GetInt32("CashDesk.DrawConfiguration.02", "WinnerPrize3.PrizeType") == (Int32)TerminalDraw.TerminalPrizeType.CoverCoupon)
                {
                  RedeemableToSubstract += AccountOperation.Amount - (CancellableOperation.Balance.Redeemable - _bet + _bet) + _prize - _split_a_tax;
                  PromoRedeemableToSubstract = Math.Min(CancellableOperation.Balance.PromoRedeemable, acIniBalance.PromoRedeemable);
                }
                else if (GeneralParam.GetInt32("CashDesk.DrawConfiguration.02", "WinnerPrize3.PrizeType") == (Int32)TerminalDraw.TerminalPrizeType.NonRedeemableCredits)
                {
                  RedeemableToSubstract = (CancellableOperation.Balance.Redeemable - _bet);
                  PromoNoRedeemableToSubstract = AccountOperation.Amount - CancellableOperation.Balance.Redeemable + _bet + _prize - _split_a_tax;
                }
                break;

              case (Int32)TerminalDraw.PrizeType.WinnerPrize4:
                _prize = GeneralParam.GetDecimal("CashDesk.DrawConfiguration.02", "WinnerPrize4.Fixed");
                if (GeneralParam.GetInt32("CashDesk.DrawConfiguration.02", "WinnerPrize4.PrizeType") == (Int32)TerminalDraw.TerminalPrizeType.CoverCoupon)
                {
                  RedeemableToSubstract += AccountOperation.Amount - (CancellableOperation.Balance.Redeemable - _bet + _bet) + _prize - _split_a_tax;
                }
                else if (GeneralParam.GetInt32("CashDesk.DrawConfiguration.02", "WinnerPrize4.PrizeType") == (Int32)TerminalDraw.TerminalPrizeType.NonRedeemableCredits)
                {
                  RedeemableToSubstract = (CancellableOperation.Balance.Redeemable - _bet);
                  PromoNoRedeemableToSubstract = AccountOperation.Amount - CancellableOperation.Balance.Redeemable + _bet + _prize - _split_a_tax;
                }
                break;

              // The loser prize always sets RedeemableToSubstract to the redeemable part minus the
              // bet. Only the place of the remainder depends on the configured PrizeType.
              case (Int32)TerminalDraw.PrizeType.LoserPrize1:
                Decimal _loser_prize;
                _loser_prize = GeneralParam.GetDecimal("CashDesk.DrawConfiguration.02", "LoserPrize1.Fixed");
                RedeemableToSubstract = (CancellableOperation.Balance.Redeemable - _bet);
                if (GeneralParam.GetInt32("CashDesk.DrawConfiguration.02", "LoserPrize1.PrizeType") == (Int32)TerminalDraw.TerminalPrizeType.CoverCoupon)
                {
                  // Example: with Amount 150, Redeemable 100, bet 20, loser prize 10,
                  // PromoRedeemable 5 and split 5, PromoRedeemableToSubstract = 150 - 100 + 20 +
                  // 10 + 5 - 5 = 80.
                  PromoRedeemableToSubstract = AccountOperation.Amount - CancellableOperation.Balance.Redeemable + _bet + _loser_prize + CancellableOperation.Balance.PromoRedeemable - _split_a_tax;
                }
                else if (GeneralParam.GetInt32("CashDesk.DrawConfiguration.02", "LoserPrize1.PrizeType") == (Int32)TerminalDraw.TerminalPrizeType.NonRedeemableCredits)
                {
                  PromoNoRedeemableToSubstract = AccountOperation.Amount - CancellableOperation.Balance.Redeemable + _bet + _loser_prize - _split_a_tax;
                }
                break;
            }
          }
          else
          {
            // Without a played draw, each part is clamped to what the account still holds at the
            // start. Example: the operation added 100 redeemable and the account now has 60, so 60
            // is taken here.
            RedeemableToSubstract = Math.Min(CancellableOperation.Balance.Redeemable, acIniBalance.Redeemable);
            PromoRedeemableToSubstract = Math.Min(CancellableOperation.Balance.PromoRedeemable, acIniBalance.PromoRedeemable);
          }

          // The shortfall between what the operation added and what the account still holds, never
          // below zero. In the example above, 100 - 60 gives 40.
          MissingRedeemable = Math.Max(0, CancellableOperation.Balance.Redeemable - acIniBalance.Redeemable);
          MissingPromoRedeemable = Math.Max(0, CancellableOperation.Balance.PromoRedeemable - acIniBalance.PromoRedeemable);

          // Without a played draw, the shortfall is added back, so the totals equal the
          // operation's own amounts: 60 + 40 = 100. In the draw path, the shortfall is only
          // reported through the ref outputs.
          if (!CheckIfTerminalDrawIsPlayed(Trx, Input.OperationIdForUndo))
          {
            RedeemableToSubstract = RedeemableToSubstract + MissingRedeemable;
            PromoRedeemableToSubstract = PromoRedeemableToSubstract + MissingPromoRedeemable;
          }

          // Negated, so that applying BalanceUndone takes the amounts away from the account.
          // PromoNoRedeemableToSubstract is only set by the draw formulas and otherwise keeps the
          // value the caller passed.
          BalanceUndone = new MultiPromos.AccountBalance(-RedeemableToSubstract
                                                        , -PromoRedeemableToSubstract
                                                        , -PromoNoRedeemableToSubstract);

          // A chips purchase always updates the gaming table session with TotalChips, and a
          // failure stops further operations. A chips sale without cash out does so only when
          // manual conciliation is disabled and nothing failed before.
          if (AccountOperation.Code == OperationCode.CHIPS_PURCHASE)
          {
            if (!UpdateGamingTableSession(Input.CashierSessionInfo.CashierSessionId,
                                                GamingTableSessionId,
                                                                    OperationCode.CHIPS_PURCHASE,
                                                                    TotalChips,
                                                                    IsoType,
                                                                    Trx))
            {
              ContinueOperations = false;
            }
          }

          if (ContinueOperations && !GamingTableBusinessLogic.IsEnableManualConciliation() && AccountOperation.Code == OperationCode.CHIPS_SALE_WITHOUT_CASH_OUT)
          {
            if (!UpdateGamingTableSession(Input.CashierSessionInfo.CashierSessionId,
                                                                        GamingTableSessionId,
                                                                        OperationCode.CHIPS_SALE_WITHOUT_CASH_OUT,
                                                                        TotalChips,
                                                                        IsoType,
                                                                        Trx))
            {
              ContinueOperations = false;
            }
          }

          // Sums CM_ADD_AMOUNT of the caller's cashier movements with CM_TYPE 583 into
          // CustodyProvision. DataTable.Compute gives DBNull when no row matches, its text does
          // not parse, and the provision becomes 0.
          if (Decimal.TryParse(CashierMovements.Compute("SUM(CM_ADD_AMOUNT)", "CM_TYPE=583 ").ToString(), out _custodyProvision))
          {
            BalanceUndone.CustodyProvision = _custodyProvision;

            // Only after a played draw is the provision also subtracted from the already negative
            // Redeemable. Example: -195 with a provision of 10 becomes -205.
            if (_terminal_draw_is_played)
            {
              BalanceUndone.Redeemable -= BalanceUndone.CustodyProvision;
            }
          }
          else
          {
            BalanceUndone.CustodyProvision = 0;
          }

          break;

        // Cash-out-like codes return the operation's redeemable and promo redeemable amounts with
        // their signs unchanged, set non-redeemable to 0, and leave the returned list empty.
        case OperationCode.CASH_OUT:
        case OperationCode.HANDPAY:
        case OperationCode.TITO_CASH_DESK_OVERWRITE:
        case OperationCode.TITO_CASH_DESK_OVERWRITE_STORNO:
        case OperationCode.CHIPS_SALE: // Operacion de venta de fichas.
          BalanceUndone = new MultiPromos.AccountBalance(CancellableOperation.Balance.Redeemable,
                                                             CancellableOperation.Balance.PromoRedeemable,
                                                             0);

          // Only a chips sale, and only when manual conciliation is disabled, moves the gaming
          // table session. Failing that update clears ContinueOperations.
          if (!GamingTableBusinessLogic.IsEnableManualConciliation() && AccountOperation.Code == OperationCode.CHIPS_SALE)
          {
            if (!UpdateGamingTableSession(Input.CashierSessionInfo.CashierSessionId,
                                                                          GamingTableSessionId,
                                                                          OperationCode.CHIPS_SALE,
                                                                          TotalChips,
                                                                          IsoType,
                                                                          Trx))
            {
              ContinueOperations = false;
            }
          }
          break;
        // Any other code leaves BalanceUndone and every ref amount unchanged and returns an empty
        // list.
        default:
          break;
      }

      return _list_operations;
    }
    /// <summary>
    /// Builds a CancellableOperation whose balance mirrors the operation's redeemable, promo
    /// redeemable and promo non-redeemable amounts, with the same operation id. This is the shape
    /// CalculateValuesOperationWithPromo reads.
    /// </summary>
    private static CancellableOperation SetCancellableOperationInformation(AccountOperations.Operation AccountOperation)
    {

      CancellableOperation _cancellable_operation = new CancellableOperation();

      _cancellable_operation.Balance.Redeemable = AccountOperation.Redeemable;
      _cancellable_operation.Balance.PromoRedeemable = AccountOperation.PromoRedeemable;
      _cancellable_operation.Balance.PromoNotRedeemable = AccountOperation.PromoNonRedeemable;
      _cancellable_operation.OperationId = AccountOperation.OperationId;

      return _cancellable_operation;
    }
    /// <summary>
    /// Runs the reversibility check that fits Input.CodeOperation. The check fills
    /// AccountOperation, IsoType, IsoAmount, Error and, for chips and cash advance codes,
    /// GamingTableSessionId and TicketsList. A failed check clears ContinueOperations and returns
    /// at once. An unknown code clears the flag and leaves Error as the caller passed it.
    /// </summary>
    private static void CheckIfOperationIsReversible(InputUndoOperation Input, ref UndoError Error, SqlTransaction Trx, ref CurrencyIsoType IsoType, ref Int64 GamingTableSessionId, ref List<Int64> TicketsList, ref Boolean ContinueOperations, out Decimal IsoAmount, out AccountOperations.Operation AccountOperation, Boolean IgnoreCashEnough, Boolean UseTodayOpening = false)
    {
      // Both outs are set first, so every path, including the default branch and the non-TITO
      // handpay path, returns with them assigned. Checks that do not produce an amount leave
      // IsoAmount at 0.
      IsoAmount = 0;
      AccountOperation = new AccountOperations.Operation();
      Currency _total_rechage = 0;

      switch (Input.CodeOperation)
      {
        case OperationCode.HANDPAY:
        case OperationCode.JACKPOT:
          {
            // Outside TITO mode the flag is cleared, but IsHandpayReversible still runs so that
            // the outs and Error get filled.
            if (!WELVOLIA.Common.TITO.Utils.IsTitoMode())
            {
              ContinueOperations = false;
            }

            if (!IsHandpayReversible(Input.CardData,
                                     Input.OperationIdForUndo,
                                     Input.CashierSessionInfo.CashierSessionId,
                                     out AccountOperation,
                                     out IsoType,
                                     out IsoAmount,
                                     out Error,
                                     Trx,
                                     Input.IsTicketUndo))
            {
              ContinueOperations = false;
              return;
            }
          }
          break;
        case OperationCode.TERMINAL_DRAW:
        case OperationCode.CASH_DEPOSIT:
        case OperationCode.HANDPAY_CANCELLATION:
        case OperationCode.JACKPOT_CANCELLATION:
        case OperationCode.ADD_PLAY_SESSION_TO_PLAYER:
        case OperationCode.CASH_IN_WITH_PROMOTION:
        case OperationCode.CASH_DEPOSIT_COVER_COUPON:
        case OperationCode.NOT_SET:
          {
            // For cash deposit and terminal draw, the recharges linked to the operation are read
            // first and then deleted. A failure in either step clears ContinueOperations but does
            // not return, so the cash-in or TITO check below still runs.
            if (Input.CodeOperation == OperationCode.CASH_DEPOSIT
              || Input.CodeOperation == OperationCode.TERMINAL_DRAW)
            {

              // Check if the terminal draw is in use
              if (WELVOLIA.CommonA.Misc.IsTerminalDrawEnabled())
              {
                // The total read here only serves as a success check; a read failure is logged
                // with the operation id.
                if (!WELVOLIA.CommonA.TerminalDraw.TerminalDraw.DB_GetTerminalDrawRechargesAmountByOperationId(Input.OperationIdForUndo,
                                                                                              out _total_rechage,
                                                                                              Trx))
                {
                  Log.Error(String.Format("Error in GetTerminalDrawRechargesAmountByOperationId(). OperationId: {0}", Input.OperationIdForUndo));
                  ContinueOperations = false;
                }
              }

              // In CashDesk draw, there is chips change
              if (WELVOLIA.CommonA.Misc.IsTerminalDrawEnabled() || CashDeskDraw.RelatedDeviceDraw(Input.CashierSessionInfo) != Bralavia.Constants.Legacy.CashDeskDraw.RelatedDeviceDrawMode.NONE)
              {
                // Delete the terminal draw recharge ten 
                if (!WELVOLIA.CommonA.TerminalDraw.TerminalDraw.DB_DeleteTerminalDrawRechargeByOperationId(Input.OperationIdForUndo, Trx))
                {
                  ContinueOperations = false;
                }
              }
            }

            // The non-TITO path uses IsCashInReversible, which also honours UseTodayOpening. The
            // TITO path uses IsTITOReversible, which returns the tickets involved and takes
            // IgnoreCashEnough and the cancel method.
            if (!WELVOLIA.Common.TITO.Utils.IsTitoMode())
            {
              if (!IsCashInReversible(Input.CardData,
                                          Input.OperationIdForUndo,
                                          Input.CashierSessionInfo.CashierSessionId,
                                          Input.CodeOperation,
                                          out AccountOperation,
                                          out IsoType,
                                          out IsoAmount,
                                          out Error,
                                          Trx,
                                          UseTodayOpening))
              {
                ContinueOperations = false;
                return;
              }
            }

            // this method is valid for TITA
            if (WELVOLIA.Common.TITO.Utils.IsTitoMode())
            {
              if (!IsTITOReversible(Input.CardData, Input.OperationIdForUndo, Input.CashierSessionInfo.CashierSessionId, Input.CodeOperation, out AccountOperation,
                                     out IsoType, out IsoAmount, out Error, out TicketsList, IgnoreCashEnough, Input.CancelMethod, Trx))
              {
                ContinueOperations = false;
                return;
              }
            }
          }
          break;

        // Chips sale, purchase, purchase with cash out and cash advance checks also return the
        // gaming table session and ticket ids. CalculateValuesOperationWithPromo later uses the
        // session to update the table.
        case OperationCode.CHIPS_SALE:
        case OperationCode.CHIPS_SALE_WITHOUT_CASH_OUT:

          if (!IsChipsSaleReversible(Input.CardData, Input.OperationIdForUndo, Input.CashierSessionInfo.CashierSessionId,
                                    out AccountOperation,
                                    out IsoType, out IsoAmount,
                                    out GamingTableSessionId,
                                    out TicketsList,
                                    out Error, Trx))
          {
            ContinueOperations = false;
            return;
          }
          break;

        case OperationCode.CHIPS_PURCHASE:

          if (!IsChipsPurchaseReversible(Input.CardData, Input.OperationIdForUndo, Input.CashierSessionInfo.CashierSessionId,
                                     out AccountOperation,
                                     out IsoType, out IsoAmount,
                                     out GamingTableSessionId,
                                     out TicketsList,
                                     out Error, Trx))
          {
            ContinueOperations = false;
            return;
          }

          break;

        case OperationCode.CHIPS_PURCHASE_WITH_CASH_OUT:
          if (!IsChipsPurchaseWithCashOutReversible(Input.CardData, Input.OperationIdForUndo, Input.CashierSessionInfo.CashierSessionId,
                                     out AccountOperation,
                                     out IsoType, out IsoAmount,
                                     out GamingTableSessionId,
                                     out TicketsList,
                                     out Error, Trx))
          {
            ContinueOperations = false;
            return;
          }

          break;

        case OperationCode.CASH_ADVANCE:
          if (!IsCashAdvanceReversible(Input.CardData, Input.OperationIdForUndo, Input.CashierSessionInfo.CashierSessionId,
                                     Input.UseTodayOpening,
                                     out AccountOperation,
                                     out IsoType, out IsoAmount,
                                     out GamingTableSessionId,
                                     out TicketsList,
                                     out Error, Trx))
          {
            ContinueOperations = false;
            return;
          }
          break;

        // Mobile bank codes are checked against Input.MBCardData instead of the player card data.
        case OperationCode.MB_CASH_IN:
        case OperationCode.MB_CASH_DEPOSIT:
          if (!IsMBCashInReversible(Input.MBCardData,
                                    Input.OperationIdForUndo,
                                    Input.CashierSessionInfo.CashierSessionId,
                                    Input.CodeOperation,
                                    out AccountOperation,
                                    out IsoType,
                                    out IsoAmount,
                                    out Error,
                                    Trx))
          {
            ContinueOperations = false;
            return;
          }
          break;

        case OperationCode.CASH_WITHDRAW:
          // Withdraw, close-session and transfer checks receive the whole Input instead of
          // separate ids, and return no currency or amount.
          if (!IsWithdrawReversible(Input.CardData, Input, out AccountOperation, out Error, Trx))
          {
            ContinueOperations = false;
            return;
          }
          break;

        case OperationCode.COLLECT_FROM_TERMINAL:
          if (!IsCollectInTerminalRevesible(Input.CardData, Input.OperationIdForUndo, Input.CashierSessionInfo.CashierSessionId,
                                            out AccountOperation, out Error, Trx))
          {
            ContinueOperations = false;
            return;
          }

          break;

        case OperationCode.REFILL_IN_TERMINAL:
          if (!IsRefillInTerminalRevesible(Input.CardData,
                                           Input.OperationIdForUndo,
                                           Input.CashierSessionInfo.CashierSessionId,
                                           out AccountOperation,
                                           out IsoType,
                                           out IsoAmount,
                                           out Error,
                                           Trx))
          {
            ContinueOperations = false;
            return;
          }
          break;

        case OperationCode.EXPED_CURRENCY_CHANGE:
        case OperationCode.CURRENCY_CHANGE:
          if (!IsCurrencyExchangeReversible(Input.CardData,
                                            Input.OperationIdForUndo,
                                            Input.CashierSessionInfo.CashierSessionId,
                                            Input.CodeOperation,
                                            out AccountOperation,
                                            out IsoType,
                                            out IsoAmount,
                                            out Error,
                                            Trx))
          {
            ContinueOperations = false;
            return;
          }
          break;

        case OperationCode.CUSTOMER_ENTRANCE:
          if (!IsCustomerEntranceReversible(Input.CardData,
                                            Input.OperationIdForUndo,
                                            Input.CashierSessionInfo.CashierSessionId,
                                            Input.CodeOperation,
                                            out AccountOperation,
                                            out IsoType,
                                            out IsoAmount,
                                            out Error,
                                            Trx))
          {
            ContinueOperations = false;
            return;
          }
          break;

        case OperationCode.CAGE_CLOSE_SESSION:
        case OperationCode.CAGE_CLOSE_SESSION_STORNO:
          if (!IsCloseCashierSessionReversible(Input.CardData, Input, out AccountOperation, out Error, Trx))
          {
            ContinueOperations = false;
            return;
          }
          break;

        case OperationCode.CARD_TO_CARD_TRANSFER_OUT:
        case OperationCode.CARD_TO_CARD_TRANSFER_IN:
          if (!IsTransferReversible(Input.CardData, Input, out AccountOperation, out Error, Trx))
          {
            ContinueOperations = false;
            return;
          }
          break;

        case OperationCode.TOURNAMENT_BUY_IN:
          if (!IsTournamentPrizePayoutReversible(Input.CardData,
                                                 Input.OperationIdForUndo,
                                                 Input.CashierSessionInfo.CashierSessionId,
                                                 out AccountOperation,
                                                 out IsoType,
                                                 out IsoAmount,
                                                 out Error,
                                                 Trx))
          {
            ContinueOperations = false;
            return;
          }
          break;

        case OperationCode.CREDIT_LINE_CREATE:
        case OperationCode.CREDIT_LINE_UPDATE:
          if (!IsEnrollReversible(Input.CardData,
                                  Input.OperationIdForUndo,
                                  Input.CashierSessionInfo.CashierSessionId,
                                  out AccountOperation,
                                  out IsoType,
                                  out IsoAmount,
                                  out Error,
                                  Trx))
          {
            ContinueOperations = false;
            return;
          }
          break;

        case OperationCode.CREDIT_LINE_REBUY:
        case OperationCode.CREDIT_LINE_EDIT:
          if (!IsRebuyReversible(Input.CardData,
                                 Input.OperationIdForUndo,
                                 Input.CashierSessionInfo.CashierSessionId,
                                 out AccountOperation,
                                 out IsoType,
                                 out IsoAmount,
                                 out Error,
                                 Trx))
          {
            ContinueOperations = false;
            return;
          }
          break;

        // Codes not listed here cannot be undone. The flag is cleared, no error is set, and the
        // outs keep their defaults.
        default:
          ContinueOperations = false;
          break;
      }
    }
    /// <summary>
    /// Writes, for each mobile bank movement of the operation, a mirrored movement tied to
    /// UndoOperationId, updates the mobile bank totals, and marks the original operation as undone.
    /// It returns false if any step fails or throws. AmountToChange and MovementType report the
    /// last over-cash or shortfall row seen. Otherwise they stay at 0 and -1.
    /// </summary>
    public static Boolean DB_InsertUndoMobileBankMovements(Int64 OperationId, Int64 UndoOperationId, CashierSessionInfo Session, out Decimal AmountToChange, out MBMovementType MovementType, SqlTransaction Trx)
    {
      DataTable _dt;
      _dt = new DataTable();
      MovementType = (MBMovementType)(-1);
      AmountToChange = 0.0m;

      // When the movements cannot be read, it returns false before any write.
      if (!GetLastBankMovementByOperation(OperationId, out _dt, Trx))
      {
        return false;
      }

      try
      {
        Int64 _id_new;
        MBMovementData _mov_dat;
        MBInputParams _input_refund;
        Decimal _initial_balance;

        _input_refund = new MBInputParams();

        // Each row is edited in place: the amounts are negated and the old final balance becomes
        // the new initial balance. Totals added to _input_refund below therefore carry the negated
        // sign.
        foreach (DataRow _dr_mov in _dt.Rows)
        {
          _mov_dat = new MBMovementData();
          _initial_balance = (Decimal)_dr_mov["MBM_INITIAL_BALANCE"];
          _dr_mov["MBM_SUB_AMOUNT"] = -(Decimal)_dr_mov["MBM_SUB_AMOUNT"];
          _dr_mov["MBM_ADD_AMOUNT"] = -(Decimal)_dr_mov["MBM_ADD_AMOUNT"];
          _dr_mov["MBM_INITIAL_BALANCE"] = _dr_mov["MBM_FINAL_BALANCE"];

          switch ((MBMovementType)_dr_mov["MBM_TYPE"])
          {
            // The sub amount is already negated, so subtracting it restores the balance. Example:
            // initial 200, sub 30, final 170 gives a new initial of 170, sub -30 and final 170 -
            // (-30) = 200.
            case MBMovementType.CashOut:
              _dr_mov["MBM_FINAL_BALANCE"] = (Decimal)_dr_mov["MBM_FINAL_BALANCE"] - (Decimal)_dr_mov["MBM_SUB_AMOUNT"];
              _mov_dat.Amount_01 = -(Decimal)_dr_mov["MBM_AMOUNT_01"];
              _mov_dat.Amount_02 = -(Decimal)_dr_mov["MBM_AMOUNT_02"];
              break;
            // Cash-in rows return the final balance to the original initial balance, for example
            // 150 back to 100 with add -50. They also supply the card and cashier session used for
            // the refund update after the loop.
            case MBMovementType.CashIn:
              _dr_mov["MBM_FINAL_BALANCE"] = _initial_balance.ToString();
              _input_refund.MB_Deposit += (Decimal)_dr_mov["MBM_ADD_AMOUNT"];
              _input_refund.MB_CardId = (Int64)_dr_mov["MBM_MB_ID"];
              _input_refund.MB_CashierSessionId = (Int64)_dr_mov["MBM_CASHIER_SESSION_ID"];
              break;
            case MBMovementType.CashInTerminal:
              _dr_mov["MBM_FINAL_BALANCE"] = _initial_balance.ToString();
              _input_refund.MB_CashIn += (Decimal)_dr_mov["MBM_ADD_AMOUNT"];
              break;
            // Over-cash and shortfall rows update AmountToChange and MovementType each time. With
            // several such rows, the last one wins.
            case MBMovementType.OverCash:
              _dr_mov["MBM_FINAL_BALANCE"] = _initial_balance.ToString();
              _input_refund.MB_OverCash += (Decimal)_dr_mov["MBM_ADD_AMOUNT"];
              AmountToChange = _input_refund.MB_OverCash;
              MovementType = MBMovementType.OverCash;
              break;
            case MBMovementType.ShortFallCash:
              _dr_mov["MBM_FINAL_BALANCE"] = _initial_balance.ToString();
              _input_refund.MB_ShortFallCash = _input_refund.MB_ShortFallCash + (Decimal)_dr_mov["MBM_SUB_AMOUNT"];
              AmountToChange = _input_refund.MB_ShortFallCash;
              MovementType = MBMovementType.ShortFallCash;
              break;
            default:
              break;
          }

          // The mirrored movement is tied to the undo operation. Its other fields come from the
          // edited row, and the cashier terminal comes from the current session instead of the
          // original one.
          _dr_mov["MBM_OPERATION_ID"] = UndoOperationId;
          _id_new = (Int64)_dr_mov["MBM_MOVEMENT_ID"];
          _mov_dat.CashierId = Session.TerminalId;
          _mov_dat.CardId = (Int64)_dr_mov["MBM_MB_ID"];
          _mov_dat.Type = (MBMovementType)_dr_mov["MBM_TYPE"];
          _mov_dat.CashierSessionId = (Int64)_dr_mov["MBM_CASHIER_SESSION_ID"];
          _mov_dat.InitialBalance = (Decimal)_dr_mov["MBM_INITIAL_BALANCE"];
          _mov_dat.SubAmount = (Decimal)_dr_mov["MBM_SUB_AMOUNT"];
          _mov_dat.AddAmount = (Decimal)_dr_mov["MBM_ADD_AMOUNT"];
          _mov_dat.FinalBalance = (Decimal)_dr_mov["MBM_FINAL_BALANCE"];
          _mov_dat.CashierName = Session.TerminalName;
          _mov_dat.OperationId = (Int64)_dr_mov["MBM_OPERATION_ID"];

          // Each row is inserted before the next one is processed. A failure returns false and
          // leaves the earlier inserts to the caller's transaction.
          if (!MobileBank.DB_InsertMBCardMovement(_mov_dat, out _id_new, Trx))
          {
            return false;
          }

          // Cash-out rows update the mobile bank transaction one row at a time. Cash-in related
          // amounts are gathered and applied once after the loop.
          if (_mov_dat.Type == MBMovementType.CashOut)
          {
            // UPDATE MB AMOUNT TO ADD
            if (!DB_UpdateMobileBankTransaction(_mov_dat, Trx))
            {
              return false;
            }
          }
        } // All Rows on Datatable

        // The refund update only runs when a cash-in row has set both the card and cashier session
        // ids away from -1.
        if (_input_refund.MB_CardId != -1 && _input_refund.MB_CashierSessionId != -1)
        {
          // UPDATE MB TO RECOVER BALANCE
          if (!DB_UpdateMobileBankTransaction(_input_refund, Trx))
          {
            return false;
          }
        }

        // SET OPERATION AS CANCEL
        if (!DB_MarkAsUndone(OperationId, UndoOperationId, Trx))
        {
          return false;
        }

        // True only after every insert, update and the mark-as-undone step have succeeded.
        return true;
      }
      catch (Exception _ex)
      {
        // Any exception during the rewrite is logged and turned into a false result, so callers
        // only see the boolean.
        Log.Exception(_ex);
      }

      return false;
    }

    #endregion

  } // OperationUndo
}
#pragma warning restore 1591
