/*
 * Keeps an account's pending terminal-draw rows in TERMINAL_DRAWS_RECHARGES and turns them into
 * played draws. Recharge and purchase paths write one pending row per operation through
 * GenerateTerminalDrawRecharge, with the bet placed on RE, NR or points by game type and optional
 * buffet columns. A terminal then calls TerminalDrawGetPendingDraw, which compares the redeemable
 * balance with the summed draw price and opens a play session. It next calls
 * TerminalDrawProcessDraw, which marks rows SELECTED in the statement that reads them, runs the
 * cash-desk draw for each, saves movements, promotions and vouchers, deletes each played row and
 * builds one prize plan. Game id 1 selects the welcome arithmetic when prices and prizes are
 * computed from stored rows, while other ids read them from PromoGame and the joined account
 * promotion; write paths share the caller's SqlTransaction, and the overloads that open a DB_TRX
 * for a write commit only when the inner call returns true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using WELVOLIA.Common;
using WELVOLIA.Common.Draw.Application.Interfaces;
using WELVOLIA.Common.Draw.Infrastructure.Factories;
using WELVOLIA.Common.InTouch;
using WELVOLIA.Common.OperationsBusiness;
using WELVOLIA.Common.TerminalDraw;
using WELVOLIA.Common.TerminalDraw.Persistence;
using WELVOLIA.CommonA.InTouch;
using WELVOLIA.CommonA.Vouchers.VoucherSpecificLogic;
using WELVOLIA.Common.CashDesk.Application.Interfaces;
using WELVOLIA.Common.CashDesk.Infrastructure.Factories;
using WELVOLIA.Common.VoucherBusinessLogic.Factories;
using WELVOLIA.CommonA;
using Bralavia.Vouchers.Application.Common.Enums;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using Bralavia.Accounts.Application.Controllers;
using Bralavia.Accounts.Application.Controllers.Interfaces;
using Bralavia.Logger;
using VoucherBusinessLogic = Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Constants.Legacy;
using ENUM_DRAW_CONFIGURATION = Bralavia.Constants.Legacy.ENUM_DRAW_CONFIGURATION;
using Bralavia.CashierBusinessLogicHelper;
using Bralavia.Database;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Buckets.Application.Dtos;
using Bralavia.Promotions.Application.Interfaces;
using Bralavia.Operations.Application.BusinessLayer.Operations.Dtos;
using Bralavia.Operations.Application.BusinessLayer.Operations.Interfaces;
using Bralavia.Enums;
using DrawType = Bralavia.Constants.Legacy.Draws.DrawType;
using Prize = Bralavia.Constants.Legacy.CashDeskDraw;
using VoucherBuilder = Bralavia.Vouchers.Application.VoucherBusinessLogics.VoucherBuilder;

namespace WELVOLIA.CommonA.TerminalDraw
{
  /// <summary>
  /// Static helpers layered on the Common TerminalDraw base. MustInsertTerminalDrawRecharge,
  /// CheckAccountTerminalInSession, the two PlayDrawInsert methods and GetPlayDrawOperationCode are
  /// instance members, so the purchase entry points need an instance while the pending-draw and
  /// processing flow is called statically.
  /// </summary>
  public class TerminalDraw : WELVOLIA.Common.TerminalDraw.TerminalDraw
  {
    /// <summary>
    /// Constant passed to every WCPPlayerRequestGift built by GetGiftPlayerRequestInternal.
    /// </summary>
    private const Int64 K_GIFTS_TO_PURCHASE = 1;
    /// <summary>
    /// Game id that marks the welcome draw. Checks written with == treat only id 1 as welcome,
    /// while checks written with &lt;= also send id 0 (no game given) down the welcome path, as in
    /// TerminalDrawProcessDraw, TerminalDrawSetPromotionStatusToBought and
    /// AddPromoGameAccountPromotion.
    /// </summary>
    private const Int64 K_GAME_WELCOME_DRAW = 1;
    /// <summary>
    /// Expression-bodied property: every read builds a new AccountsController with the current
    /// logger, so no controller instance is kept between calls.
    /// </summary>
    private static IAccountsController _accountsController => new AccountsController(Log.GetLogger());

    /// <summary>
    /// Return the draw price for that gameId
    /// </summary>
    /// <param name="AccountId"></param>
    /// <param name="GameId"></param>
    /// <param name="Price"></param>
    /// <param name="NetPrize"></param>
    /// <param name="PyramidPrize"></param>
    /// <returns></returns>
    public static Boolean GetDrawPrize(Int64 AccountId, Int64 GameId, out Currency Price, out Currency NetPrize, out Currency PyramidPrize)
    {
      // Receives the readiness flag, which the called overload always sets to true for the welcome
      // game type passed below; it is then discarded.
      Boolean _ready_for_participate;

      // Welcome shortcut: no gift and operation id 0, so the pending read below is not filtered by
      // operation and uses the cashier group size.
      return GetDrawPrize(AccountId, GameId, PromoGame.GameType.Welcome, 0, 0, out Price, out NetPrize, out PyramidPrize, out _ready_for_participate);
    }

    /// <summary>
    /// Prices the account's pending draws for one game without changing anything. It returns false
    /// only when the read or the price sum fails; an account with no pending rows returns true with
    /// every amount zero and ReadyForParticipate false.
    /// </summary>
    public static Boolean GetDrawPrize(Int64 AccountId, Int64 GameId, PromoGame.GameType GameType, Int64 GiftId, Int64 OperationId, out Currency Price, out Currency NetPrize, out Currency PyramidPrize, out Boolean ReadyForParticipate)
    {
      TerminalDrawAccountEntity _terminalDrawRechargeList;

      Price         = 0;
      NetPrize      = 0;
      PyramidPrize  = 0;

      ReadyForParticipate = false;

      // Get draw price and net prize
      if (!GetPendingTerminalDrawRechargesByAccount(AccountId, GameId, OperationId, false, out _terminalDrawRechargeList, ENUM_DRAW_CONFIGURATION.CASHIER))
      {
        Log.Error(String.Format("TerminalDraw Error: GetTerminalDrawRechargesByAccount(). AccountId: {0} ", AccountId));

        return false;
      }

      // No pending rows is a valid outcome: the outputs keep the zeros set above, and
      // ReadyForParticipate stays false even for game types that would otherwise be ready.
      if (_terminalDrawRechargeList.Games.Count == 0)
      {
        return true;
      }

      Decimal _total_charge_draw;
      // The price is the sum over every pending recharge: game-1 rows cost a percentage of their
      // RE bet capped at a configured maximum, other games cost the PromoGame price balance once
      // per row; see CalculateTotalChargeDraw.
      if (!CalculateTotalChargeDraw(_terminalDrawRechargeList.Games, out _total_charge_draw))
      {
        Log.Error("TerminalDraw Error: CalculateTotalChargeDraw()");

        return false;
      }

      // For PlayPoint the player is ready when more than one entry is in Games or when no gift is
      // being bought; every other game type is ready once a row exists. Example: one PlayPoint
      // entry with GiftId 7 gives false, the same entry with GiftId 0 gives true.
      ReadyForParticipate = GameType == PromoGame.GameType.PlayPoint ? (_terminalDrawRechargeList.Games.Count > 1 || GiftId == 0) : true;

      Price         = _total_charge_draw;
      // Both prize totals are computed by the Games list from the per-row values that SetDrawPrize
      // filled from the joined account promotion.
      NetPrize      = _terminalDrawRechargeList.Games.NetPrize();
      PyramidPrize  = _terminalDrawRechargeList.Games.PyramidPrize();

      return true;
    }

    /// <summary>
    /// Generate Terminal Draw for the chips sale operation. Only one draw
    /// </summary>
    /// <param name="OperationId"></param>
    /// <param name="AccountId"></param>
    /// <param name="SplitA"></param>
    /// <param name="SplitB"></param>
    /// <returns></returns>
    public static Boolean GenerateTerminalDrawRecharge(Int64 OperationId, 
                                                       Int64 AccountId, 
                                                       Currency SplitA, 
                                                       Currency SplitB, 
                                                       out RECHARGE_ERROR_CODE RechargeErrorCode, 
                                                       out String ErrorMessage, 
                                                       SqlTransaction Trx, 
                                                       Buffet Buffet = null)
    {

      // Welcome overload: bet amount 0, game id 1, unique id 0. The welcome path ignores the bet
      // amount and derives every stored amount from the two splits.
      return GenerateTerminalDrawRecharge(OperationId, AccountId, SplitA, SplitB, 0, 1, PromoGame.GameType.Welcome, 0, out RechargeErrorCode, out ErrorMessage, Trx, Buffet);

    }

    /// <summary>
    /// Variant for callers that need neither the error code nor the message, used by
    /// PlayRewardPromotionManager; no Buffet is passed, so the called overload creates a new one.
    /// </summary>
    public static Boolean GenerateTerminalDrawRecharge(Int64 OperationId, 
                                                       Int64 AccountId, 
                                                       Currency SplitA,
                                                       Currency SplitB,
                                                       Currency BetAmount,
                                                       Int64 GameId,
                                                       PromoGame.GameType GameType,
                                                       Int64 UniqueId,
                                                       SqlTransaction Trx)
    {
      RECHARGE_ERROR_CODE _recharge_error_code;
      String _error_message;

      return GenerateTerminalDrawRecharge(OperationId, AccountId, SplitA, SplitB, BetAmount, GameId, GameType, UniqueId, out _recharge_error_code, out _error_message, Trx);
    }

    /// <summary>
    /// Currency-typed twin of the Decimal overload further down. Out arguments must match the
    /// parameter type exactly, so a call with Decimal locals never binds here.
    /// </summary>
    private static void GetDrawAmounts_WelcomeDraw(Currency SplitA, Currency SplitB, out Currency TotalAmountCashIn, out Currency DrawPrizeRE, out Currency DrawPrizeNR)
    {
      // With SplitA 60 and SplitB 40 the total is 100 and the RE part 100 - 40 = 60, which is
      // SplitA; nothing is placed on NR.
      TotalAmountCashIn = SplitA + SplitB;
      DrawPrizeRE       = TotalAmountCashIn - SplitB;
      DrawPrizeNR       = 0;
    }

    /// <summary>
    /// Generate Terminal Draw for the chips sale operation. Only one draw
    /// </summary>
    /// <param name="OperationId"></param>
    /// <param name="AccountId"></param>
    /// <param name="SplitA"></param>
    /// <param name="SplitB"></param>
    /// <returns></returns>
    public static Boolean GenerateTerminalDrawRecharge(Int64 OperationId, 
                                                       Int64 AccountId, 
                                                       Currency SplitA, 
                                                       Currency SplitB, 
                                                       Decimal BetAmount, 
                                                       Int64 GameId, 
                                                       PromoGame.GameType GameType, 
                                                       Int64 UniqueId, 
                                                       out RECHARGE_ERROR_CODE RechargeErrorCode, 
                                                       out String ErrorMessage, 
                                                       SqlTransaction Trx, 
                                                       Buffet Buffet = null)
    {
      // Error outputs start as OK and only a failed insert changes them. An exception returns
      // false but leaves RechargeErrorCode OK and ErrorMessage empty, so callers must rely on the
      // return value.
      RechargeErrorCode = RECHARGE_ERROR_CODE.OK;
      ErrorMessage = String.Empty;

      TerminalDrawAccountEntity _terminalDrawRecharge;
      RechargeData _recharge_data;
      PromoGame _promo_game;
      Decimal _amount_total_cash_in;
      Decimal _amount_re_bet;
      Decimal _amount_points_bet;
      Decimal _amount_nr_bet;

      // Holds a single recharge for this operation; DB_InsertTerminalDrawRecharge reads only its
      // first game's first recharge.
      _terminalDrawRecharge = new TerminalDrawAccountEntity();
      _recharge_data = new RechargeData();
      _amount_points_bet = 0;
      _amount_nr_bet = 0;
      _amount_re_bet = 0;
      _amount_total_cash_in = 0;

      try
      {
        // The stored game type comes from the caller and overrides the loaded record; from the
        // record only ReturnPriceUnits is read below.
        _promo_game = new PromoGame(GameId) { Type = GameType };

        if (_promo_game.Type == PromoGame.GameType.Welcome)
        {
          // Resolves to the Decimal overload because the out locals are Decimal. The welcome row
          // stores the total cash-in and an RE bet equal to SplitA, and SetDrawPrize later
          // recovers SplitB as total minus bets.
          GetDrawAmounts_WelcomeDraw(SplitA, SplitB, out _amount_total_cash_in, out _amount_re_bet, out _amount_nr_bet);
        }
        else
        {
          // Places BetAmount on exactly one of RE, NR or points, chosen by game type and by the
          // game's ReturnPriceUnits.
          GetDrawAmounts_PromoGame(_promo_game.Type, _promo_game.ReturnPriceUnits, BetAmount, out _amount_re_bet, out _amount_nr_bet, out _amount_points_bet);

          _amount_total_cash_in = SplitA + SplitB;

          if (_promo_game.Type == PromoGame.GameType.PlayPoint)
          {
            // PlayPoint forces the total to 1, which always passes the insert condition below; the
            // real bet sits in the points column.
            _amount_total_cash_in = 1;
          }
        }
        // A row is written when there is cash-in or promo games are enabled; otherwise the method
        // returns true having written nothing. Example: a welcome call with both splits 0 while
        // promo games are disabled inserts no row.
        if (_amount_total_cash_in > 0 || Misc.IsPromoGamesEnabled())
        {
          // DB_InsertTerminalDrawRecharge reads Buffet.Apply without a null check, so a Buffet
          // object must exist before the insert.
          if (Buffet == null)
          {
            Buffet = new Buffet();
          }

          // RechargeData carries these values into the entity; the game type is stored as its
          // integer value.
          _recharge_data.AccountId = AccountId;
          _recharge_data.OperationId = OperationId;
          _recharge_data.GameId = GameId;
          _recharge_data.GameType = (int)GameType;
          _recharge_data.AmountTotalCashIn = _amount_total_cash_in;
          _recharge_data.AmountReBet = _amount_re_bet;
          _recharge_data.AmountNrBet = _amount_nr_bet;
          _recharge_data.AmountPointsBet = _amount_points_bet;

          _terminalDrawRecharge.AddRecharge(_recharge_data);
          // The insert must affect exactly one row; any other count, and any SQL error caught
          // inside the insert, is reported here as a play-session error.
          if (!DB_InsertTerminalDrawRecharge(_terminalDrawRecharge, OperationId, UniqueId, Buffet, Trx))
          {
            Log.Error("SaveDraw failed!");
            RechargeErrorCode = RECHARGE_ERROR_CODE.PLAY_SESSION_ERROR;
            ErrorMessage = "SaveDraw failed!";

            return false;
          }
        }

        // Also reached when no row was needed and none was written.
        return true;
      }
      catch (Exception _ex)
      {
        // Exceptions, for instance from loading the PromoGame, end here and make the method return
        // false.
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Decimal version used by the main GenerateTerminalDrawRecharge. RE = (A + B) - B, which is A;
    /// with A 25.50 and B 0 the row gets total 25.50, RE 25.50 and NR 0.
    /// </summary>
    private static void GetDrawAmounts_WelcomeDraw(Currency SplitA, Currency SplitB, out Decimal TotalAmountCashIn, out Decimal DrawPriceRE, out Decimal DrawPriceNR)
    {
      TotalAmountCashIn = SplitA + SplitB;
      DrawPriceRE = TotalAmountCashIn - SplitB;
      DrawPriceNR = 0;
    }

    /// <summary>
    /// Routes the whole bet to one bucket. PlayPoint always uses points whatever the price type;
    /// otherwise an RE price type puts it on RE and every other price type on NR. Example: a
    /// PlayReward game with non-RE units and bet 10 gives RE 0, NR 10, points 0.
    /// </summary>
    private static void GetDrawAmounts_PromoGame(PromoGame.GameType GameType, ACCOUNT_PROMO_CREDIT_TYPE PriceType, Decimal BetAmount, out Decimal DrawPriceRE, out Decimal DrawPriceNR, out Decimal DrawPointsPrice)
    {
      DrawPriceRE     = 0;
      DrawPriceNR     = 0;
      DrawPointsPrice = 0;

      if (GameType == PromoGame.GameType.PlayPoint)
      {
        DrawPointsPrice = BetAmount;
        return;
      }

      if (PriceType == ACCOUNT_PROMO_CREDIT_TYPE.RE)
      {
        DrawPriceRE = BetAmount;
      }
      else
      {
        DrawPriceNR = BetAmount;
      }
    }

    /// <summary>
    /// Get Pending Terminal Draws By Account
    /// </summary>
    public static Boolean GetPendingTerminalDrawRechargesByAccount(Int64 AccountId, Int64 GameId, Int64 OperationId, Boolean IsBuffet, out TerminalDrawAccountEntity TerminalDrawRechargeList, SqlTransaction SqlTrx, ENUM_DRAW_CONFIGURATION Draw = ENUM_DRAW_CONFIGURATION.CASHIER)
    {
      // Parameter-order adapter: takes the transaction before the draw configuration and forwards
      // with AllPendingTerminalDraw false, so the read is limited to the configured group size.
      return GetPendingTerminalDrawRechargesByAccount(AccountId, GameId, OperationId, IsBuffet, out TerminalDrawRechargeList, Draw, SqlTrx);
    }

    /// <summary>
    /// Get Pending Terminal Draws By Account
    /// </summary>
    public static Boolean GetPendingTerminalDrawRechargesByAccount(Int64 AccountId, Int64 GameId, Int64 OperationId, Boolean IsBuffet, out TerminalDrawAccountEntity TerminalDrawRechargeList, ENUM_DRAW_CONFIGURATION Draw = ENUM_DRAW_CONFIGURATION.CASHIER)
    {
      // Opens its own DB_TRX only to read; the transaction is never committed, since nothing is
      // written.
      using (DB_TRX _trx = new DB_TRX())
      {
        return GetPendingTerminalDrawRechargesByAccount(AccountId, GameId, OperationId, IsBuffet, out TerminalDrawRechargeList, Draw, _trx.SqlTransaction, false);
      }
    }

    /// <summary>
    /// Get Pending Terminal Draws By Account
    /// </summary>
    public static Boolean GetPendingTerminalDrawRechargesByAccount(Int64 AccountId, Int64 GameId, Boolean IsBuffet, out TerminalDrawAccountEntity TerminalDrawRechargeList, SqlTransaction Trx)
    {
      // No operation filter and the cashier group size.
      return GetPendingTerminalDrawRechargesByAccount(AccountId, GameId, 0, IsBuffet, out TerminalDrawRechargeList, ENUM_DRAW_CONFIGURATION.CASHIER, Trx, false);
    }

    /// <summary>
    /// Reads the account's pending rows for one game without changing their status. Unless
    /// AllPendingTerminalDraw is set, at most the configured number of draw groups is read, in
    /// priority order; the game comes from GameId or, when GameId is 0 or less, from the account's
    /// highest-priority pending row.
    /// </summary>
    public static Boolean GetPendingTerminalDrawRechargesByAccount(Int64 AccountId, Int64 GameId, Int64 OperationId, Boolean IsBuffet, out TerminalDrawAccountEntity TerminalDrawRechargeList, ENUM_DRAW_CONFIGURATION Draw, SqlTransaction Trx, Boolean AllPendingTerminalDraw = false)
    {
      // Created before the try, so the out value is an empty entity even when the read fails.
      TerminalDrawRechargeList = new TerminalDrawAccountEntity();

      StringBuilder _sb;
      DataTable _dt_terminal_draw;
      RechargeData _recharge_data;
      Int64 _game_id_old;
      // Holds the extra WHERE line for an operation; it stays empty when OperationId is 0 or less.
      String _operation_filter;

      _sb = new StringBuilder();
      _dt_terminal_draw = new DataTable();
      _recharge_data = new RechargeData();

      _operation_filter = String.Empty;

      try
      {
        // Check operation ID
        if (OperationId > 0)
        {
          // The operation id is copied into a script variable and the filter line refers to that
          // variable, while the bound parameter carries the value.
          _sb.AppendLine("   DECLARE  @pOperationId AS BIGINT                      ");
          _sb.AppendLine("   SET      @pOperationId = @pOperationIdValue           ");

          _operation_filter = "      AND    TDR_OPERATION_ID  =  @pOperationId ";
        }

        _sb.AppendLine("   DECLARE  @pGameId AS BIGINT                        ");

        if (GameId > 0)
        {
          // A positive GameId is used as given and the lookup in the other branch is not added to
          // the script.
          _sb.AppendLine("   SET      @pGameId = @pGameIdValue                  ");
        }
        else
        {
          // When no game is given, the game of the highest-priority pending row is used for the
          // whole read. With no pending rows, @pGameId stays NULL, so the result is an empty list
          // and the method still returns true.
          _sb.AppendLine("    SELECT  TOP(1) @pGameId = TDR_GAME_ID                 ");
          _sb.AppendLine("      FROM  TERMINAL_DRAWS_RECHARGES                      ");
          _sb.AppendLine(" LEFT JOIN  ACCOUNT_PROMOTIONS                            ");
          _sb.AppendLine("        ON  TDR_UNIQUE_ID  =  ACP_UNIQUE_ID               ");
          _sb.AppendLine("     WHERE  TDR_ACCOUNT_ID  = @pAccountId                 ");
          _sb.AppendLine("       AND  TDR_STATUS      = @pStatus                    ");
          _sb.AppendLine("  ORDER BY  TDR_ACCOUNT_ID                                ");
          // The gift has priority
          _sb.AppendLine("           ,CASE WHEN TDR_GAME_TYPE  = 0	 THEN  0        ");
          _sb.AppendLine("                 WHEN ACP_PROMO_TYPE = 27	 THEN  1        ");
          _sb.AppendLine("                 ELSE							               2        ");
          _sb.AppendLine("            END                                           ");
          _sb.AppendLine("           ,TDR_GAME_ID                                   ");
          _sb.AppendLine("           ,TDR_GAME_TYPE                                 ");
        }

        // TOP with a parameter limits how many rows are returned; the count is bound further down
        // from the group setting chosen by Draw.
        if (!AllPendingTerminalDraw)
        {
          _sb.AppendLine("SELECT TOP (@pNumberOfDraws) TDR_ACCOUNT_ID          ");
        }
        else
        {
          _sb.AppendLine("SELECT TDR_ACCOUNT_ID                                ");
        }

        _sb.AppendLine("           , TDR_UNIQUE_ID                                  ");
        _sb.AppendLine("           , TDR_GAME_ID                                    ");
        _sb.AppendLine("           , TDR_OPERATION_ID                               ");
        _sb.AppendLine("           , TDR_TOTAL_CASH_IN            AS TOTAL_CASH_IN  ");
        _sb.AppendLine("           , TDR_RE_BET                   AS RE_BET         ");
        _sb.AppendLine("           , TDR_NR_BET                   AS NR_BET         ");
        _sb.AppendLine("           , TDR_POINTS_BET               AS POINTS_BET     ");
        _sb.AppendLine("           , TDR_GAME_TYPE                AS GAME_TYPE      ");
        // ISNULL keeps the prize columns numeric when the LEFT JOIN finds no account promotion for
        // the row's unique id, so SetDrawPrize reads 0 instead of DBNull.
        _sb.AppendLine("           , ISNULL(ACP_TOTAL_PRIZE   , 0) AS TOTAL_PRIZE   ");
        _sb.AppendLine("           , ISNULL(ACP_PYRAMID_PRIZE , 0) AS PYRAMID_PRIZE ");
        _sb.AppendLine("           , ISNULL(ACP_DRAW_PRICE    , 0) AS DRAW_PRICE    ");

        _sb.AppendLine("     FROM    TERMINAL_DRAWS_RECHARGES                       ");
        _sb.AppendLine("LEFT JOIN    ACCOUNT_PROMOTIONS                             ");
        _sb.AppendLine("       ON    TDR_UNIQUE_ID  =  ACP_UNIQUE_ID                ");
        _sb.AppendLine("    WHERE    TDR_ACCOUNT_ID =  @pAccountId                  ");
        _sb.AppendLine("      AND    TDR_STATUS     =  @pStatus                     ");
        _sb.AppendLine("      AND    TDR_GAME_ID    =  @pGameId                     ");
        // Adds the operation filter only when one was built; otherwise an empty line leaves the
        // script's meaning unchanged.
        _sb.AppendLine((!String.IsNullOrEmpty(_operation_filter) ? _operation_filter : String.Empty));
        // Buffet reads take only ANDROID draw-type rows. Other reads exclude ANDROID rows only
        // while promo games are disabled, treating a NULL draw type as 0; with promo games enabled
        // no draw-type filter is applied.
        if (IsBuffet)
        {
          _sb.AppendLine("   AND       TRD_DRAW_TYPE    =  @pDrawType               ");
        }
        else if (!Misc.IsPromoGamesEnabled())
        {
          _sb.AppendLine("   AND       ISNULL(TRD_DRAW_TYPE, 0)    <>  @pDrawType   ");
        }
        // Uses the same ordering as the game lookup above, so within the chosen game the rows come
        // back in that same priority.
        _sb.AppendLine(" ORDER BY    TDR_ACCOUNT_ID                                 ");
        // The gift has priority
        _sb.AppendLine("           , CASE WHEN TDR_GAME_TYPE  = 0	  THEN  0         ");
        _sb.AppendLine("                  WHEN ACP_PROMO_TYPE = 27	THEN  1         ");
        _sb.AppendLine("                  ELSE							              2         ");
        _sb.AppendLine("             END                                            ");
        _sb.AppendLine("           , TDR_GAME_ID                                    ");
        _sb.AppendLine("           , TDR_GAME_TYPE                                  ");

        // The command runs on the caller's transaction and its connection.
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = StatusTerminalDraw.PENDING;
          // Both value parameters are bound on every call; when the script does not declare the
          // matching variable the parameter is simply not referenced.
          _cmd.Parameters.Add("@pOperationIdValue", SqlDbType.BigInt).Value = OperationId;
          _cmd.Parameters.Add("@pGameIdValue", SqlDbType.BigInt).Value = GameId;

          // With AllPendingTerminalDraw the SELECT has no TOP, so @pNumberOfDraws is not bound.
          if (!AllPendingTerminalDraw)
          {
            // TERMINAL takes the group size from GetTerminalDrawGroups; every other configuration
            // takes it from GetCashierDrawGroups.
            if (Draw == ENUM_DRAW_CONFIGURATION.TERMINAL)
            {
              _cmd.Parameters.Add("@pNumberOfDraws", SqlDbType.Int).Value = GetTerminalDrawGroups();
            }
            else
            {
              _cmd.Parameters.Add("@pNumberOfDraws", SqlDbType.Int).Value = GetCashierDrawGroups();
            }
          }
          // Always bound, though only referenced by the draw-type filters appended above.
          _cmd.Parameters.Add("@pDrawType", SqlDbType.Int).Value = (Int32)DrawType.ANDROID;

          using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
          {
            // Fill loads the whole result into memory before any row is mapped.
            _da.Fill(_dt_terminal_draw);
          }
        }

        // Starts below any game type, so the first row is always accepted.
        _game_id_old = -1;

        // Loop to set the data
        foreach (DataRow _row in _dt_terminal_draw.Rows)
        {
          // The same RechargeData variable is refilled for every row; each field set here is
          // overwritten each time, and SetDrawPrize sets the amount and prize fields.
          _recharge_data.TerminalId = 0;
          _recharge_data.AccountId = AccountId;
          _recharge_data.AccountPromoId = (Int64)_row["TDR_UNIQUE_ID"];
          _recharge_data.OperationId = (Int64)_row["TDR_OPERATION_ID"];
          _recharge_data.GameId = (Int64)_row["TDR_GAME_ID"];
          _recharge_data.GameType = (Int64)_row["GAME_TYPE"];

          // Amount and prize fields depend on the row's game id; see SetDrawPrize.
          SetDrawPrize(_recharge_data.GameId, _row, ref _recharge_data);

          // A row is added only if it is the first one or its game type equals that of the row
          // just before it, added or not. Example: types 0, 0, 2, 2 add the first, second and
          // fourth rows, since the fourth row follows a row of type 2.
          if (_game_id_old < 0 || _game_id_old == _recharge_data.GameType)
          {
            TerminalDrawRechargeList.AddRecharge(_recharge_data);
          }

          _game_id_old = _recharge_data.GameType;
        }

        // An empty result is still a success and returns an empty entity.
        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Get Pending Terminal Draws By OperationId
    /// </summary>
    public static Boolean GetPendingTerminalDrawRechargesByOperationId(Int64 OperationId, out TerminalDrawAccountEntity TerminalDrawRechargeList, SqlTransaction Trx)
    {
      // Reads every pending row of one operation, with no account, game or count limit.
      TerminalDrawRechargeList = new TerminalDrawAccountEntity();

      StringBuilder _sb;
      DataTable _dt_terminal_draw;
      RechargeData _recharge_data;

      try
      {
        _recharge_data = new RechargeData();
        _dt_terminal_draw = new DataTable();

        _sb = new StringBuilder();

        _sb.AppendLine("     SELECT TDR_ID                                         ");
        _sb.AppendLine("          , TDR_UNIQUE_ID                                  ");
        _sb.AppendLine("          , TDR_GAME_ID                                    ");
        _sb.AppendLine("          , TDR_OPERATION_ID                               ");
        _sb.AppendLine("          , TDR_TOTAL_CASH_IN            AS TOTAL_CASH_IN  ");
        _sb.AppendLine("          , TDR_RE_BET                   AS RE_BET         ");
        _sb.AppendLine("          , TDR_NR_BET                   AS NR_BET         ");
        _sb.AppendLine("          , TDR_POINTS_BET               AS POINTS_BET     ");
        _sb.AppendLine("          , TDR_GAME_TYPE                AS GAME_TYPE      ");
        // The prize columns are selected as constant 0, so for non-welcome rows SetDrawPrize sees
        // zero prizes and only the price return comes from the game record.
        _sb.AppendLine("          , 0                            AS TOTAL_PRIZE    ");
        _sb.AppendLine("          , 0                            AS PYRAMID_PRIZE  ");
        _sb.AppendLine("          , 0                            AS DRAW_PRICE     ");
        _sb.AppendLine("      FROM  TERMINAL_DRAWS_RECHARGES                       ");
        _sb.AppendLine("     WHERE  TDR_OPERATION_ID = @pOperationId               ");
        _sb.AppendLine("       AND  TDR_STATUS       = @pStatus                    ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
          _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = StatusTerminalDraw.PENDING;

          using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
          {
            _da.Fill(_dt_terminal_draw);
          }

          foreach (DataRow _row in _dt_terminal_draw.Rows)
          {
            // This reader does not set the account, account-promotion or TdrId fields.
            _recharge_data.OperationId = OperationId;
            _recharge_data.GameId = (Int64)_row["TDR_GAME_ID"];
            _recharge_data.GameType = (Int64)_row["GAME_TYPE"];
            SetDrawPrize(_recharge_data.GameId, _row, ref _recharge_data);

            TerminalDrawRechargeList.AddRecharge(_recharge_data);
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
    /// Get Terminal Draw Recharges Split B already played by Operation Id
    /// </summary>
    public static Boolean GetTerminalDrawRechargesSplitBPlayedByOperationId(Int64 AccountId, Int64 OperationId, out Currency AmountSplitB, SqlTransaction Trx)
    {
      // Reads the NR-play cashier amount tied to a split-B cash-in account movement in a
      // terminal-draw play session of one account and operation; it stays zero when nothing
      // matches.
      AmountSplitB = 0;

      try
      {
        StringBuilder _sb;
        _sb = new StringBuilder();

        _sb.AppendLine("    SELECT  AM_ACCOUNT_ID                           ");
        _sb.AppendLine("          ,	AM_TYPE                                 ");
        _sb.AppendLine("          ,	CM_TYPE                                 ");
        _sb.AppendLine("        	,	PS_TYPE                                 ");
        _sb.AppendLine("        	,	CM_ADD_AMOUNT                           ");
        _sb.AppendLine("      FROM  ACCOUNT_MOVEMENTS                       ");
        _sb.AppendLine("INNER JOIN  CASHIER_MOVEMENTS                       ");
        _sb.AppendLine("        ON  CM_OPERATION_ID    = AM_OPERATION_ID    ");
        _sb.AppendLine("INNER JOIN  PLAY_SESSIONS                           ");
        _sb.AppendLine("        ON  PS_PLAY_SESSION_ID = AM_PLAY_SESSION_ID ");
        _sb.AppendLine("     WHERE  CM_ACCOUNT_ID      = @pAccountId        ");
        _sb.AppendLine("       AND  CM_OPERATION_ID    = @pOperationId      ");
        _sb.AppendLine("       AND  CM_TYPE            = @pCmType           ");
        _sb.AppendLine("       AND  AM_TYPE            = @pAmType           ");
        _sb.AppendLine("       AND  PS_TYPE            = @pPsType           ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
          _cmd.Parameters.Add("@pCmType", SqlDbType.Int).Value = CASHIER_MOVEMENT.DRAW_NR_PLAY;
          _cmd.Parameters.Add("@pAmType", SqlDbType.Int).Value = MovementType.CashIn_Split2;
          _cmd.Parameters.Add("@pPsType", SqlDbType.Int).Value = PlaySessionType.TERMINAL_DRAW;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            // Only the first joined row is read and further matches are ignored; column 4 is
            // CM_ADD_AMOUNT in the SELECT list.
            if (_reader.Read())
            {
              AmountSplitB = _reader.GetSqlMoney(4);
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
    /// Process Pending Terminal Draw Recharges By Account
    /// </summary>
    public static Boolean ProcessPendingTerminalDrawRechargesByAccount(Int64 AccountId, Int64 GameId, Boolean IsBuffet, out TerminalDrawAccountEntity TerminalDrawRechargeList, SqlTransaction Trx)
    {
      // Cashier group size and no operation filter.
      return ProcessPendingTerminalDrawRechargesByAccount(AccountId, GameId, 0, IsBuffet, out TerminalDrawRechargeList, ENUM_DRAW_CONFIGURATION.CASHIER, Trx);
    }

    public static Boolean ProcessPendingTerminalDrawRechargesByAccount(Int64 AccountId, Int64 GameId, out TerminalDrawAccountEntity TerminalDrawRechargeList, SqlTransaction Trx)
    {
      // Same with IsBuffet false; TerminalDrawProcessDraw claims its rows through this overload.
      return ProcessPendingTerminalDrawRechargesByAccount(AccountId, GameId, 0, false, out TerminalDrawRechargeList, ENUM_DRAW_CONFIGURATION.CASHIER, Trx);
    }

    /// <summary>
    /// Claims pending rows for play: one batch sets up to the configured number of the account's
    /// pending rows for one game to SELECTED and returns them with their promotion and buffet data.
    /// Claimed rows no longer match the PENDING filters of the other readers and deletes; the
    /// caller's transaction decides whether the change stays.
    /// </summary>
    public static Boolean ProcessPendingTerminalDrawRechargesByAccount(Int64 AccountId, Int64 GameId, Int64 OperationId, Boolean IsBuffet, out TerminalDrawAccountEntity TerminalDrawRechargeList, ENUM_DRAW_CONFIGURATION Draw, SqlTransaction Trx)
    {
      // Created before the try, so a failure still returns an empty entity.
      TerminalDrawRechargeList = new TerminalDrawAccountEntity();

      StringBuilder _sb;
      DataTable _dt_terminal_draw;
      String _operation_filter;
      RechargeData _recharge_data;

      _sb = new StringBuilder();
      _dt_terminal_draw = new DataTable();
      _operation_filter = String.Empty;
      _recharge_data = new RechargeData();

      try
      {
        if (OperationId > 0)
        {
          _sb.AppendLine("   DECLARE  @pOperationId AS BIGINT                      ");
          _sb.AppendLine("   SET      @pOperationId = @pOperationIdValue           ");

          _operation_filter = "      AND    TDR_OPERATION_ID  =  @pOperationId ";
        }

        _sb.AppendLine("   DECLARE  @pGameId AS BIGINT                        ");

        if (GameId > 0)
        {
          _sb.AppendLine("   SET      @pGameId = @pGameIdValue                  ");
        }
        else
        {
          // When no game is given, the game is taken from the account's first pending row by
          // priority: game type 0 first, then promo type 27, then promotion order. With no pending
          // rows, @pGameId stays NULL and the filters below match nothing.
          _sb.AppendLine("    SELECT  TOP(1) @pGameId = TDR_GAME_ID                 ");
          _sb.AppendLine("      FROM  TERMINAL_DRAWS_RECHARGES                      ");
          _sb.AppendLine(" LEFT JOIN  ACCOUNT_PROMOTIONS                            ");
          _sb.AppendLine("        ON  TDR_UNIQUE_ID  =  ACP_UNIQUE_ID               ");
          _sb.AppendLine(" LEFT JOIN  PROMOTIONS                                    ");
          _sb.AppendLine("        ON  PM_PROMOTION_ID = ACP_PROMO_ID                ");
          _sb.AppendLine("     WHERE  TDR_ACCOUNT_ID  = @pAccountId                 ");
          _sb.AppendLine("       AND  TDR_STATUS      = @pStatusPending             ");
          _sb.AppendLine("  ORDER BY  TDR_ACCOUNT_ID                                ");
          // The Gift type has priority over anything
          _sb.AppendLine("           ,CASE WHEN TDR_GAME_TYPE  = 0	   THEN  0      ");
          _sb.AppendLine("                 WHEN ACP_PROMO_TYPE = 27	 THEN  1      ");
          _sb.AppendLine("                 ELSE							               2      ");
          _sb.AppendLine("            END                                           ");
          _sb.AppendLine("           ,PM_ORDER                                      ");
          _sb.AppendLine("           ,TDR_GAME_ID                                   ");
          _sb.AppendLine("           ,TDR_GAME_TYPE                                 ");
        }

        // Table variable that receives the updated rows through OUTPUT, so the rows changed and
        // the rows returned are the same set; its columns follow the OUTPUT list in the same
        // order.
        _sb.AppendLine(" DECLARE @temp_terminalDraw                     ");
        _sb.AppendLine("   TABLE (                                      ");
        _sb.AppendLine("          TDR_ID            BIGINT NOT NULL,    ");
        _sb.AppendLine("          TDR_UNIQUE_ID     BIGINT NOT NULL,    ");
        _sb.AppendLine("          TDR_ACCOUNT_ID    BIGINT NOT NULL,    ");
        _sb.AppendLine("          TDR_GAME_ID       BIGINT NOT NULL,    ");
        _sb.AppendLine("          TDR_GAME_TYPE     BIGINT NOT NULL,    ");
        _sb.AppendLine("          TDR_OPERATION_ID  BIGINT NOT NULL,    ");
        _sb.AppendLine("          TDR_TOTAL_CASH_IN MONEY  NULL,        ");
        _sb.AppendLine("          TDR_RE_BET        MONEY  NULL,        ");
        _sb.AppendLine("          TDR_NR_BET        MONEY  NULL,        ");
        _sb.AppendLine("          TDR_POINTS_BET    MONEY  NULL,        ");
        _sb.AppendLine("          TRD_DRAW_PRICE             MONEY  NULL,        ");
        _sb.AppendLine("          TRD_DRAW_NUM_PLAYS         INT    NULL,        ");
        _sb.AppendLine("          TRD_DRAW_NUM_WINNER_PLAYS  INT    NULL,        ");
        _sb.AppendLine("          TRD_TOTAL_BET              MONEY  NULL,        ");
        _sb.AppendLine("          TRD_TOTAL_WIN              MONEY  NULL,        ");
        _sb.AppendLine("          TRD_BUFFET_AMOUNT          MONEY  NULL)        ");

        // update with ouput
        _sb.AppendLine("  UPDATE  TOP (@pNumberOfDraws)  TERMINAL_DRAWS_RECHARGES      ");
        _sb.AppendLine("     SET   TDR_STATUS = @pStatus                ");
        _sb.AppendLine("  OUTPUT   INSERTED.TDR_ID                      ");
        _sb.AppendLine("         , INSERTED.TDR_UNIQUE_ID               ");
        _sb.AppendLine("         , INSERTED.TDR_ACCOUNT_ID              ");
        _sb.AppendLine("         , INSERTED.TDR_GAME_ID                 ");
        _sb.AppendLine("         , INSERTED.TDR_GAME_TYPE               ");
        _sb.AppendLine("         , INSERTED.TDR_OPERATION_ID            ");
        _sb.AppendLine("         , INSERTED.TDR_TOTAL_CASH_IN           ");
        _sb.AppendLine("         , INSERTED.TDR_RE_BET                  ");
        _sb.AppendLine("         , INSERTED.TDR_NR_BET                  ");
        _sb.AppendLine("         , INSERTED.TDR_POINTS_BET              ");
        _sb.AppendLine("         , INSERTED.TRD_DRAW_PRICE              ");
        _sb.AppendLine("         , INSERTED.TRD_DRAW_NUM_PLAYS          ");
        _sb.AppendLine("         , INSERTED.TRD_DRAW_NUM_WINNER_PLAYS   ");
        _sb.AppendLine("         , INSERTED.TRD_TOTAL_BET               ");
        _sb.AppendLine("         , INSERTED.TRD_TOTAL_WIN               ");
        _sb.AppendLine("         , INSERTED.TRD_BUFFET_AMOUNT           ");
        _sb.AppendLine("    INTO   @temp_terminalDraw                   ");
        // Only pending rows are taken, and of those the first ones in the order the read below
        // draws them.
        _sb.AppendLine("   WHERE   TDR_ID IN ( SELECT TOP (@pNumberOfDraws) TDR_ID     ");
        _sb.AppendLine("                         FROM TERMINAL_DRAWS_RECHARGES         ");
        _sb.AppendLine("                    LEFT JOIN ACCOUNT_PROMOTIONS               ");
        _sb.AppendLine("                           ON TDR_UNIQUE_ID  =  ACP_UNIQUE_ID  ");
        _sb.AppendLine("                    LEFT JOIN PROMOTIONS                       ");
        _sb.AppendLine("                           ON PM_PROMOTION_ID = ACP_PROMO_ID   ");
        _sb.AppendLine("   WHERE   TDR_ACCOUNT_ID   = @pAccountId       ");
        _sb.AppendLine("     AND   TDR_GAME_ID      = @pGameId          ");
        _sb.AppendLine("     AND   TDR_STATUS       = @pStatusPending   ");
        _sb.AppendLine((!String.IsNullOrEmpty(_operation_filter) ? _operation_filter : String.Empty));
        // Oldest operation first, then the priority and promotion order used in the game lookup;
        // the final SELECT repeats this order so rows come back in the order they were chosen.
        _sb.AppendLine("                     ORDER BY TDR_OPERATION_ID ASC             ");
        _sb.AppendLine("                            , TDR_ACCOUNT_ID                   ");
        _sb.AppendLine("                            , CASE WHEN TDR_GAME_TYPE  = 0  THEN  0 ");
        _sb.AppendLine("                                   WHEN ACP_PROMO_TYPE = 27 THEN  1 ");
        _sb.AppendLine("                                   ELSE                           2 ");
        _sb.AppendLine("                              END                              ");
        _sb.AppendLine("                            , PM_ORDER                         ");
        _sb.AppendLine("                            , TDR_GAME_ID                      ");
        _sb.AppendLine("                            , TDR_GAME_TYPE )                  ");

        // Reads back only the rows just claimed, from the table variable, joining the promotion
        // tables again for the prize columns; the TOP uses the same count as the UPDATE.
        _sb.AppendLine("SELECT TOP (@pNumberOfDraws)                                ");
        _sb.AppendLine("             TDR_ID                                         ");
        _sb.AppendLine("           , TDR_ACCOUNT_ID                                 ");
        _sb.AppendLine("           , TDR_UNIQUE_ID                                  ");
        _sb.AppendLine("           , TDR_GAME_ID                                    ");
        _sb.AppendLine("           , TDR_GAME_TYPE                                  ");
        _sb.AppendLine("           , TDR_OPERATION_ID                               ");
        _sb.AppendLine("           , TDR_TOTAL_CASH_IN          AS TOTAL_CASH_IN    ");
        _sb.AppendLine("           , TDR_RE_BET                 AS RE_BET           ");
        _sb.AppendLine("           , TDR_NR_BET                 AS NR_BET           ");
        _sb.AppendLine("           , TDR_POINTS_BET             AS POINTS_BET       ");
        _sb.AppendLine("           , ISNULL(ACP_TOTAL_PRIZE  , 0) AS TOTAL_PRIZE    ");
        _sb.AppendLine("           , ISNULL(ACP_PYRAMID_PRIZE, 0) AS PYRAMID_PRIZE  ");
        _sb.AppendLine("           , ISNULL(ACP_DRAW_PRICE   , 0) AS DRAW_PRICE     ");
        _sb.AppendLine("           , ISNULL(TRD_DRAW_PRICE   , 0) AS TRD_DRAW_PRICE ");
        _sb.AppendLine("           , ISNULL(TRD_DRAW_NUM_PLAYS   , 0) AS TRD_DRAW_NUM_PLAYS ");
        _sb.AppendLine("           , ISNULL(TRD_DRAW_NUM_WINNER_PLAYS   , 0) AS TRD_DRAW_NUM_WINNER_PLAYS ");
        _sb.AppendLine("           , ISNULL(TRD_TOTAL_BET   , 0) AS TRD_TOTAL_BET ");
        _sb.AppendLine("           , ISNULL(TRD_TOTAL_WIN   , 0) AS TRD_TOTAL_WIN ");
        _sb.AppendLine("           , ISNULL(TRD_BUFFET_AMOUNT   , 0) AS TRD_BUFFET_AMOUNT ");
        _sb.AppendLine("     FROM    @temp_terminalDraw                             ");
        _sb.AppendLine("LEFT JOIN    ACCOUNT_PROMOTIONS                             ");
        _sb.AppendLine("       ON    TDR_UNIQUE_ID  =  ACP_UNIQUE_ID                ");
        _sb.AppendLine("LEFT JOIN    PROMOTIONS                                     ");
        _sb.AppendLine("       ON    PM_PROMOTION_ID = ACP_PROMO_ID                 ");
        _sb.AppendLine(" ORDER BY    TDR_OPERATION_ID ASC                           ");
        _sb.AppendLine("           , TDR_ACCOUNT_ID                                 ");
        // The gift has priority
        _sb.AppendLine("           , CASE WHEN TDR_GAME_TYPE  = 0	   THEN  0       ");
        _sb.AppendLine("                  WHEN ACP_PROMO_TYPE = 27	 THEN  1       ");
        _sb.AppendLine("                  ELSE							               2       ");
        _sb.AppendLine("             END                                            ");
        _sb.AppendLine("           , PM_ORDER                                       ");
        _sb.AppendLine("           , TDR_GAME_ID                                    ");
        _sb.AppendLine("           , TDR_GAME_TYPE                                  ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          // @pStatus is the status written by the UPDATE, while @pStatusPending is the status a
          // row must have to choose the game and to be claimed.
          _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = StatusTerminalDraw.SELECTED;
          _cmd.Parameters.Add("@pStatusPending", SqlDbType.Int).Value = StatusTerminalDraw.PENDING;
          _cmd.Parameters.Add("@pOperationIdValue", SqlDbType.BigInt).Value = OperationId;
          _cmd.Parameters.Add("@pGameIdValue", SqlDbType.BigInt).Value = GameId;

          // Draw only changes the group size here: GetTerminalDrawGroups for TERMINAL,
          // GetCashierDrawGroups otherwise.
          if (Draw == ENUM_DRAW_CONFIGURATION.TERMINAL)
          {
            _cmd.Parameters.Add("@pNumberOfDraws", SqlDbType.Int).Value = GetTerminalDrawGroups();
          }
          else
          {
            _cmd.Parameters.Add("@pNumberOfDraws", SqlDbType.Int).Value = GetCashierDrawGroups();
          }

          using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
          {
            // Executes the whole batch, so the claiming UPDATE and the read run in one command.
            _da.Fill(_dt_terminal_draw);
          }

          // Loop to set the data
          foreach (DataRow _row in _dt_terminal_draw.Rows)
          {
            _recharge_data.TerminalId = 0;
            _recharge_data.AccountId = AccountId;
            _recharge_data.AccountPromoId = (Int64)_row["TDR_UNIQUE_ID"];
            // TdrId is filled only by this reader; TerminalDrawProcessDraw uses it to delete each
            // played row.
            _recharge_data.TdrId = (Int64)_row["TDR_ID"];
            _recharge_data.OperationId = (Int64)_row["TDR_OPERATION_ID"];
            _recharge_data.GameId = (Int64)_row["TDR_GAME_ID"];
            _recharge_data.GameType = (Int64)_row["TDR_GAME_TYPE"];

            SetDrawPrize(_recharge_data.GameId, _row, ref _recharge_data);
            // Buffet data is attached to every claimed row, whether or not the row was written
            // with buffet columns.
            SetBuffet(_row, ref _recharge_data);

            TerminalDrawRechargeList.AddRecharge(_recharge_data);
          }

          // Runs after the rows are read; its failure makes the whole call false, while the
          // SELECTED marks stay in the transaction for the caller to commit or discard.
          if (!MultiPromos.Trx_ResetCancellableOperation(AccountId, Trx))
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
    }

    /// <summary>
    /// Set Buffet
    /// </summary>
    /// <param name="Row"></param>
    /// <param name="RechargeData"></param>
    private static void SetBuffet(DataRow Row, ref RechargeData RechargeData)
    {

      // Every row gets a Buffet with Apply true and the ANDROID draw type; the numeric fields fall
      // back to 0 on DBNull, though the SELECT already wraps each column in ISNULL.
      RechargeData.Buffet = new Buffet();
      RechargeData.Buffet.Apply = true;
      RechargeData.Buffet.DrawType = (Int32)DrawType.ANDROID;


      // Buffet Data
      RechargeData.Buffet.DrawPrice = Row["TRD_DRAW_PRICE"] != DBNull.Value ? (Decimal)Row["TRD_DRAW_PRICE"] : 0;
      RechargeData.Buffet.DrawNumPlays = Row["TRD_DRAW_NUM_PLAYS"] != DBNull.Value ? (Int32)Row["TRD_DRAW_NUM_PLAYS"] : 0;
      RechargeData.Buffet.DrawNumWinnerPlays = Row["TRD_DRAW_NUM_WINNER_PLAYS"] != DBNull.Value ? (Int32)Row["TRD_DRAW_NUM_WINNER_PLAYS"] : 0;
      RechargeData.Buffet.TotalBet = Row["TRD_TOTAL_BET"] != DBNull.Value ? (Decimal)Row["TRD_TOTAL_BET"] :0;
      RechargeData.Buffet.TotalWin = Row["TRD_TOTAL_WIN"] != DBNull.Value ? (Decimal)Row["TRD_TOTAL_WIN"] : 0;
      RechargeData.Buffet.BuffetAmount = Row["TRD_BUFFET_AMOUNT"] != DBNull.Value ? (Decimal)Row["TRD_BUFFET_AMOUNT"] : 0;

    }


    /// <summary>
    /// Set Draw Prize
    /// </summary>
    /// <param name="Row"></param>
    /// <param name="RechargeData"></param>
    private static void SetDrawPrize(Int64 GameId, DataRow Row, ref RechargeData RechargeData)
    {
      // Clears the amounts first because the same RechargeData is reused across rows; each branch
      // then fills only the fields it uses.
      RechargeData.AmountTotalCashIn = 0;
      RechargeData.AmountReBet = 0;
      RechargeData.AmountNrBet = 0;
      RechargeData.BasePrize = 0;
      RechargeData.NetPrize = 0;
      RechargeData.PyramidPrize = 0;
      RechargeData.DrawPrice = 0;
      RechargeData.PriceReturn = 0;
      RechargeData.TotalPrize = 0;

      // Welcome Draw

      if (GameId == K_GAME_WELCOME_DRAW)
      {
        // Game-1 rows take their amounts straight from the recharge columns.
        RechargeData.AmountTotalCashIn = Convert.ToDecimal(Row["TOTAL_CASH_IN"] ?? 0);
        RechargeData.AmountReBet = Convert.ToDecimal(Row["RE_BET"] ?? 0);
        RechargeData.AmountNrBet = Convert.ToDecimal(Row["NR_BET"] ?? 0);
        RechargeData.AmountPointsBet = Convert.ToDecimal(Row["POINTS_BET"] ?? 0);

        // The total prize is what was paid in beyond the bets. Example: total cash-in 100, RE bet
        // 60 and NR bet 0 give 40, which equals the SplitB the row was written with.
        RechargeData.TotalPrize = RechargeData.AmountTotalCashIn - (RechargeData.AmountReBet + RechargeData.AmountNrBet);
      }
      else
      {
        // All other draws

        RechargeData.PyramidPrize = Convert.ToDecimal(Row["PYRAMID_PRIZE"] ?? 0);
        // Other games take prize values from the joined account promotion and the price return
        // from the game record, which is loaded once per row.
        RechargeData.DrawPrice = Convert.ToDecimal(Row["DRAW_PRICE"] ?? 0);
        RechargeData.TotalPrize = Convert.ToDecimal(Row["TOTAL_PRIZE"] ?? 0);
        RechargeData.AmountPointsBet = Convert.ToDecimal(Row["POINTS_BET"] ?? 0);
        RechargeData.PriceReturn = new PromoGame(GameId).TotalPriceCalculated;
      }

      // The base prize removes both the pyramid part and the price return; the net prize removes
      // only the price return. Example: total 500, pyramid 100 and return 50 give base 350 and net
      // 450. Game-1 rows have pyramid and return 0, so base and net equal the total.
      RechargeData.BasePrize = RechargeData.TotalPrize - (RechargeData.PyramidPrize + RechargeData.PriceReturn);
      RechargeData.NetPrize = RechargeData.TotalPrize - RechargeData.PriceReturn;
    }

    /// <summary>
    /// Delete Terminal Draws Recharge By Account Id
    /// </summary>
    public static Boolean DB_DeleteTerminalDrawRechargeByAccountId(Int64 AccountId, StatusTerminalDraw Status, SqlTransaction Trx)
    {
      // Deletes without requiring any row to match.
      return DB_DeleteTerminalDrawRechargeByAccountId(AccountId, Status, false, Trx);
    }

    /// <summary>
    /// Delete Terminal Draws Recharge By Account Id
    /// </summary>
    public static Boolean DB_DeleteTerminalDrawRechargeByAccountId(Int64 AccountId, StatusTerminalDraw Status, Boolean CheckDeleted, SqlTransaction Trx)
    {
      Int64 _num_rows_deleted;

      _num_rows_deleted = 0;

      try
      {
        StringBuilder _sb;
        _sb = new StringBuilder();
        _sb.AppendLine(" DELETE                                                    ");
        _sb.AppendLine("   FROM   TERMINAL_DRAWS_RECHARGES                         ");
        _sb.AppendLine("  WHERE   TDR_ACCOUNT_ID = @pAccountId                     ");
        _sb.AppendLine("    AND   TDR_STATUS     = @pStatus                        ");
        // PlayReward and PlayPoint rows are kept; rows of every other game type in the given
        // status are removed for the account.
        _sb.AppendLine("    AND   TDR_GAME_TYPE NOT IN (@pPlayReward, @pPlayPoint) ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId; ;
          _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = Status;
          _cmd.Parameters.Add("@pPlayReward", SqlDbType.Int).Value = PromoGame.GameType.PlayReward;
          _cmd.Parameters.Add("@pPlayPoint", SqlDbType.Int).Value = PromoGame.GameType.PlayPoint;

          _num_rows_deleted = _cmd.ExecuteNonQuery();

          // With CheckDeleted the call succeeds only if at least one row went; without it any
          // completed delete succeeds, even of zero rows.
          if ((CheckDeleted && _num_rows_deleted > 0) || !CheckDeleted)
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
    /// Delete Terminal Draws Recharge By OperationId
    /// </summary>
    public static Boolean DB_DeleteTerminalDrawRechargeByOperationId(Int64 OperationId, SqlTransaction Trx)
    {
      StringBuilder _sb;
      _sb = new StringBuilder();

      try
      {
        // Removes every pending row of one operation; deleting zero rows still counts as success.
        _sb.AppendLine(" DELETE FROM TERMINAL_DRAWS_RECHARGES          ");
        _sb.AppendLine("       WHERE TDR_OPERATION_ID  = @pOperationId ");
        _sb.AppendLine("         AND TDR_STATUS        = @pStatus      ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId; ;
          _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = StatusTerminalDraw.PENDING;

          _cmd.ExecuteNonQuery();

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Delete Terminal Draws Recharge By UniqueId
    /// </summary>
    public static Boolean DB_DeleteTerminalDrawRechargeByUniqueIdAndaccountId(Int64 UniqueId, Int64 AccountId, SqlTransaction Trx)
    {
      StringBuilder _sb;
      _sb = new StringBuilder();

      try
      {
        // Only a pending row with this unique id on this account is removed; deleting zero rows
        // still counts as success.
        _sb.AppendLine(" DELETE                                       ");
        _sb.AppendLine("   FROM   TERMINAL_DRAWS_RECHARGES            ");
        _sb.AppendLine("  WHERE   TDR_UNIQUE_ID        = @pUniqueId   ");
        _sb.AppendLine("    AND   TDR_ACCOUNT_ID       = @pAccountId  ");
        _sb.AppendLine("    AND   TDR_STATUS           = @pStatus     ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pUniqueId", SqlDbType.BigInt).Value = UniqueId; ;
          _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = StatusTerminalDraw.PENDING;
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

          _cmd.ExecuteNonQuery();

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Delete Terminal Draws Recharge By Id
    /// </summary>
    public static Boolean DB_DeleteTerminalDrawRechargeById(Int64 TdrId, SqlTransaction Trx)
    {
      StringBuilder _sb;
      _sb = new StringBuilder();

      try
      {
        // Deletes by TDR_ID with no status filter, so it also removes rows already marked
        // SELECTED; success requires exactly one deleted row.
        _sb.AppendLine(" DELETE FROM TERMINAL_DRAWS_RECHARGES ");
        _sb.AppendLine("       WHERE TDR_ID = @pTdrId         ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pTdrId", SqlDbType.BigInt).Value = TdrId;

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
    }

    /// <summary>
    /// Moves the account promotions of each operation from PromoFromType to PromoType. It returns
    /// true without touching anything when the target status and game type need no update, and
    /// stops at the first operation that fails, leaving earlier updates in the transaction.
    /// </summary>
    public static Boolean UpdatePromotionStatus(List<Int64> OperationsId, ACCOUNT_PROMO_STATUS PromoFromType, ACCOUNT_PROMO_STATUS PromoType, PromoGame.GameType GameType, SqlTransaction SqlTrx)
    {
      if (!MustUpdateAccountPromotionStatus(PromoType, GameType))
      {
        return true;
      }

      foreach (Int64 _operation_id in OperationsId)
      {
        // Each operation id must match exactly one account promotion that is already in the target
        // status or in the from status.
        if (!DB_UpdatePromotionStatus(_operation_id, PromoFromType, PromoType, SqlTrx))
        {
          Log.Error(String.Format("TerminalDraw Error: UpdatePromotionStatus(). Operation Id: {0}.", _operation_id));

          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// ChargeDraw is set before the balance test, so a false return for low balance still reports
    /// the price. Example: price 30 against a redeemable balance of 25 returns false with
    /// ChargeDraw 30.
    /// </summary>
    public static Boolean CheckIfEnoughBalanceForTerminalDraw(Int64 AccountId, List<TerminalDrawGamesEntity> Games, out Decimal ChargeDraw, SqlTransaction Trx)
    {
      Common.MultiPromos.AccountBalance _account_balance;
      Decimal _calculated_charge_draw;

      _calculated_charge_draw = 0;
      ChargeDraw = 0;

      try
      {
        //Obtenemos el saldo del jugador antes de procesar el sorteo
        if (!MultiPromos.Trx_UpdateAccountBalance(AccountId, Common.MultiPromos.AccountBalance.Zero, out _account_balance, Trx))
        {
          Log.Error(String.Format("TerminalDraw Error. CheckIfEnoughBalanceForTerminalDraw(): Trx_UpdateAccountBalance(): AccountId: {0} ", AccountId));

          return false;
        }

        // The balance is fetched first, and only its TotalRedeemable is compared with the summed
        // price.
        if (!CalculateTotalChargeDraw(Games, out _calculated_charge_draw))
        {
          Log.Error("TerminalDraw Error. CheckIfEnoughBalanceForTerminalDraw(): CalculateTotalChargeDraw()");

          return false;
        }

        ChargeDraw = _calculated_charge_draw;

        // Check balance
        if (_account_balance.TotalRedeemable >= ChargeDraw)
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

    /// <summary>
    /// Get Terminal Draw Recharges Amount By Operation Id
    /// </summary>
    public static Boolean DB_GetTerminalDrawRechargesAmountByOperationId(Int64 OperationId, out Currency Amount, SqlTransaction Trx)
    {
      // Reads the cash-in of one pending row of the operation; no row or a NULL value leaves
      // Amount 0 and still returns true.
      Amount = 0;

      try
      {
        StringBuilder _sb;
        _sb = new StringBuilder();

        _sb.AppendLine(" SELECT   TDR_TOTAL_CASH_IN                 ");
        _sb.AppendLine("   FROM   TERMINAL_DRAWS_RECHARGES          ");
        _sb.AppendLine("  WHERE   TDR_OPERATION_ID  = @pOperationId ");
        _sb.AppendLine("    AND   TDR_STATUS        = @pStatus      ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
          _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = StatusTerminalDraw.PENDING;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            // When several pending rows share the operation, only the first one read is used.
            if (_reader.Read())
            {
              if (!_reader.IsDBNull(0))
              {
                Amount = _reader.GetSqlMoney(0);
              }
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
    /// Get the pending day of the draw assigned
    /// </summary>
    public static Boolean TerminalDrawGetPendingDraw(Int64 AccountId, Int32 InternalId, Int64 GameId, out TerminalDrawAccountEntity AccountEntity)
    {
      // Commits only when the inner call succeeds, because that call may open a play session.
      using (DB_TRX _trx = new DB_TRX())
      {
        // Operation id 0 means no operation filter.
        if (TerminalDrawGetPendingDraw(AccountId, InternalId, GameId, 0, out AccountEntity,_trx.SqlTransaction))
        {
          return _trx.Commit();
        }
      }

      return false;
    }

    /// <summary>
    /// Get the pending day of the draw assigned
    /// </summary>
    public static Boolean TerminalDrawGetPendingDraw(Int64 AccountId, Int32 InternalId, out TerminalDrawAccountEntity AccountEntity, SqlTransaction SqlTrx)
    {
      // No game or operation filter: the game is chosen from the account's highest-priority
      // pending row.
      return TerminalDrawGetPendingDraw(AccountId, InternalId, 0, 0, out AccountEntity, SqlTrx);
    }

    /// <summary>
    /// Get the pending day of the draw assigned
    /// </summary>
    public static Boolean TerminalDrawGetPendingDraw(Int64 AccountId, Int32 InternalId, Int64 GameId, Int64 OperationId, out TerminalDrawAccountEntity AccountEntity, SqlTransaction SqlTrx)
    {
      // With terminal draw disabled the call reports success with an empty entity, so no draw is
      // offered.
      if(!Misc.IsTerminalDrawEnabled())
      {
        AccountEntity = new TerminalDrawAccountEntity();
        return true;
      }

      AccountEntity = new TerminalDrawAccountEntity();

      Int64 _play_session_id;
      Int64 _play_session_id_po;
      Int64 _promo_game_id;

      TerminalDrawAccountEntity _terminal_draw_recharges;
      Decimal _total_charge_draw;
      Common.MultiPromos.AccountBalance _account_balance;

      //Obtenemos el saldo del jugador antes de procesar el sorteo
      if (!MultiPromos.Trx_UpdateAccountBalance(AccountId, Common.MultiPromos.AccountBalance.Zero, out _account_balance, SqlTrx))
      {
        Log.Error(String.Format("TerminalDraw Error: Trx_UpdateAccountBalance(): TerminalId: {0}; AccountId: {1} ", InternalId, AccountId));

        return false;
      }

      // Close opened sessions
      if (WELVOLIA.Common.GeneralParam.GetBoolean("CashDesk.DrawConfiguration" + CashDeskDrawBusinessLogic.GetCashDeskPostfij((int)ENUM_CASHDESK.DRAW_02), "CloseOpenedSessionsBeforeNewGame", false))
      {
        // Optional step driven by the DRAW_02 configuration group; a failure is logged and the
        // lookup carries on.
        if (!CashDeskDrawBusinessLogic.Trx_CloseOpenPlaySessions(InternalId, AccountId, SqlTrx))
        {
          Log.Error(String.Format("TerminalDraw Error: -WCP_MsgTerminalDrawGetPendingDraw- Trx_CloseOpenPlaySessions(): AccountId: {0}, TerminalId: {1} ", AccountId, InternalId));
        }
      }

      // Obtenemos los regalos redimidos pendientes de jugar
      if (!GetPendingTerminalDrawRechargesByAccount(AccountId, GameId, OperationId, false, out _terminal_draw_recharges, SqlTrx))
      {
        Log.Error(String.Format("TerminalDraw Error: GetTerminalDrawRechargesByAccount(): AccountId: {0} ", AccountId));
        return false;
      }

      //Si hay regalos redimidos y tenemos saldo suficiente entonces abrimos la session.
      if (!CheckAccountEntity(_terminal_draw_recharges))
      {
        // An entity that fails CheckAccountEntity is logged but the call still returns true with
        // an empty AccountEntity, so no draw is offered rather than an error.
        Log.Error("TerminalDraw Error: GetTerminalDrawRechargesByAccount(): Error on get Terminal Draw Recharges");
        return true;
      }

      // The game id of the Games list decides the game for the session and which parameter set is
      // applied below.
      _promo_game_id = _terminal_draw_recharges.Games.Id();
      // The session opens only when rows exist and the redeemable balance covers their summed
      // price; otherwise the call returns true with AccountEntity empty.
      if (_terminal_draw_recharges.Games.Count > 0 && CheckIfEnoughBalanceForTerminalDraw(AccountId, _terminal_draw_recharges.Games, out _total_charge_draw, SqlTrx))
      {
        // The pending list becomes the output only after the price check passed.
        AccountEntity = _terminal_draw_recharges;
        CashDeskDraw _terminal_params = new CashDeskDraw((Int16)ENUM_CASHDESK.DRAW_02, _promo_game_id);

        _terminal_params.Parameters = new Parameters(_promo_game_id, 0);
        _terminal_params.Result = new Result();
        _terminal_params.Parameters.m_terminal_id = InternalId;
        _terminal_params.Parameters.m_account_id = AccountId;
        // Forces a new play session for this terminal and account, built for the DRAW_02 cash desk
        // and the chosen game.
        _terminal_params.Parameters.m_force_open_session = true;

        if (!CashDeskDrawBusinessLogic.Trx_InsertPlaySession(_terminal_params, _account_balance, out _play_session_id, out _play_session_id_po, ENUM_DRAW_CONFIGURATION.CASHIER, SqlTrx))
        {
          Log.Error(String.Format("TerminalDraw Error: -WCP_MsgTerminalDrawGetPendingDraw- Trx_InsertPlaySession(): AccountId: {0}, TerminalId: {1} ", AccountId, InternalId));

          return false;
        }

        // Records the game type against the new play session; a failed insert is logged and does
        // not stop the call.
        PromoGameTypePlaySession _insert = new PromoGameTypePlaySession();
        _insert.PlaySessionId = _play_session_id;
        // Type() is read from the list just assigned, the same one that chose the game.
        _insert.GameType = AccountEntity.Games.Type();

        if (!_insert.Insert())
        {
          Log.Error(String.Format("TerminalDraw Error: -WCP_MsgTerminalDrawGetPendingDraw- Trx_InsertPlaySession(): AccountId: {0}, TerminalId: {1} ", AccountId, InternalId));
        }

        // Screen messages are set for every game; timeouts, URL, session and amounts then come
        // from configuration for game 1 or from the PromoGame record for other games.
        SetAccountEntityParams_ScreenMessages(ref AccountEntity);
        if (_promo_game_id == K_GAME_WELCOME_DRAW)
        {
          SetAccountEntityParams_WelcomeDraw(ref AccountEntity, _play_session_id, _account_balance.TotalBalance, _total_charge_draw);
        }
        else
        {
          SetAccountentityParams_PromoGame(ref AccountEntity, _promo_game_id, _play_session_id, _account_balance.TotalBalance, _total_charge_draw);
        }
      }

      return true;
    }

    /// <summary>
    /// Set the promotions in status STATUS_BOUGHT and last status in TDR_STATUS
    /// </summary>
    public static Boolean TerminalDrawSetPromotionStatusToBought(Int64 AccountId, Int32 InternalId, Int64 GameId, Int64 OperationId)
    {
      TerminalDrawAccountEntity _account_entity;

      using (DB_TRX _trx = new DB_TRX())
      {
        if (TerminalDrawSetPromotionStatusToBought(AccountId, InternalId, GameId, OperationId, out _account_entity, _trx.SqlTransaction))
        {
          return _trx.Commit();
        }
      }

      return false;
    }

    /// <summary>
    /// Marks the account promotions behind the pending rows of one promo game as BOUGHT. Game ids 0
    /// and 1 return true at once with an empty entity.
    /// </summary>
    public static Boolean TerminalDrawSetPromotionStatusToBought(Int64 AccountId, Int32 InternalId, Int64 GameId, Int64 OperationId, out TerminalDrawAccountEntity AccountEntity, SqlTransaction SqlTrx)
    {
      AccountEntity = new TerminalDrawAccountEntity();

      if (GameId <= K_GAME_WELCOME_DRAW)
      {
        return true;
      }

      // Obtenemos los regalos redimidos pendientes de jugar
      if (!GetPendingTerminalDrawRechargesByAccount(AccountId, GameId, OperationId, false, out AccountEntity, SqlTrx))
      {
        Log.Error(String.Format("TerminalDraw Error: GetTerminalDrawRechargesByAccount(): AccountId: {0} ", AccountId));
        return false;
      }

      // Update promotion status
      if (!CheckAccountEntity(AccountEntity))
      {
        Log.Error("TerminalDraw Error: Not CheckAccountEntity().");
        return false;
      }

      // Each operation must move exactly one account promotion from USED to BOUGHT; a promotion
      // already BOUGHT also counts, so repeating the call succeeds.
      if (!UpdatePromotionStatus(AccountEntity.Games.OperationsId(), 
                                 ACCOUNT_PROMO_STATUS.USED,
                                 ACCOUNT_PROMO_STATUS.BOUGHT,
                                 AccountEntity.Games.Type(),
                                 SqlTrx))
      {
        Log.Error("TerminalDraw Error: Not UpdatePromotionStatus().");
        return false;
      }

      return true;
    }

      public static Boolean CheckAccountEntity(TerminalDrawAccountEntity AccountEntity)
    {
      // Games must exist and pass the list's own operation-id check.
      return (AccountEntity.Games != null && AccountEntity.Games.CheckOperationId());
    }

    /// <summary>
    /// Processes pending draws
    /// </summary>
    /// <param name="InternalId"></param>
    /// <param name="AccountEntity"></param>
    /// <param name="PrizePlanGames"></param>
    /// <returns></returns>
    public static Boolean TerminalDrawProcessDraw(Int32 InternalId, TerminalDrawAccountEntity AccountEntity, Int64 GameId, out TerminalDrawPrizePlanGames PrizePlanGames)
    {
      Result _terminal_draw_result;

      // Commits only if the draw produced a result; a false return leaves the SELECTED marks,
      // movements and deletions uncommitted.
      using (DB_TRX _trx = new DB_TRX())
      {
        if (TerminalDrawProcessDraw(InternalId, AccountEntity, GameId, out PrizePlanGames, _trx.SqlTransaction, ENUM_DRAW_CONFIGURATION.CASHIER, out _terminal_draw_result, "No"))
        {
          return _trx.Commit();
        }
      }

      return false;
    }

    public static Boolean TerminalDrawProcessDraw(Int32 InternalId, TerminalDrawAccountEntity AccountEntity, out TerminalDrawPrizePlanGames PrizePlanGames, SqlTransaction SqlTrx)
    {
      Result _terminal_draw_result;

      // Game 0 lets the claimed rows decide the game, and the cashier draw configuration is used.
      return TerminalDrawProcessDraw(InternalId, AccountEntity, 0, out PrizePlanGames, SqlTrx, ENUM_DRAW_CONFIGURATION.CASHIER, out _terminal_draw_result, "No");
    }

    /// <summary>
    /// Plays every claimed recharge of one game. Rows are claimed as SELECTED first; each then runs
    /// the cash-desk draw, saves its account movements and promotions, activates them, writes
    /// vouchers and is deleted. After the loop the balance is refreshed and one prize plan is built
    /// from the summed amounts. It returns false when no row was played, when a required step
    /// fails, or on an exception.
    /// </summary>
    public static Boolean TerminalDrawProcessDraw(Int32 InternalId, TerminalDrawAccountEntity AccountEntity, Int64 GameId, out TerminalDrawPrizePlanGames PrizePlanGames, SqlTransaction SqlTrx, ENUM_DRAW_CONFIGURATION Draw, out Result DrawResult, string WebGameTablet = "No")
    {
      RechargeOutputParameters _output_values;
      RechargeInputParameters _input_values;
      AccountMovementsTable _account_movements;
      CashierMovementsTable _cashier_movements;
      DataTable _promotions;
      Boolean _at_least_an_operation;
      Currency _participation_amount;
      Currency _re_awarded;
      Currency _nr_awarded;
      Boolean _is_winner;
      Common.MultiPromos.AccountBalance _account_balance;
      Int64 _play_session_id;
      TerminalDrawAccountEntity _terminal_draw_recharges;
      AccountPromotion _account_promotion;
      PrizePlanData _prize_plan_data;

      _account_promotion = null;

      // Starts non-null so a success always returns a list; it is set to null only when claiming
      // rows fails.
      PrizePlanGames = new TerminalDrawPrizePlanGames();
      // Stays null unless at least one draw ran.
      DrawResult = null;
      try
      {
        _at_least_an_operation = false;
        _participation_amount = 0;
        _re_awarded = 0;
        _nr_awarded = 0;
        _is_winner = false;
        _play_session_id = 0;

        _prize_plan_data = new PrizePlanData();

        //Obtenemos los regalos redimidos pendientes de jugar y ***SE MARCAN COMO SELECTED CON BLOQUEO DE REGISTROS***
        if (!ProcessPendingTerminalDrawRechargesByAccount(AccountEntity.AccountId, GameId, out _terminal_draw_recharges, SqlTrx))
        {
          PrizePlanGames = null;
          Log.Error(String.Format("TerminalDraw Error: ProcessPendingTerminalDrawRechargesByAccount(): TerminalId: {0}; AccountId: {1} ", InternalId, AccountEntity.AccountId));

          return false;
        }

        // With no game given, the game of the first claimed entry is used for the draws and for
        // the prize plan. Claiming always uses the cashier group size, whatever Draw is.
        if (GameId == 0 && CheckAccountEntity(_terminal_draw_recharges))
        {
          GameId = _terminal_draw_recharges.Games.Id();
        }

        // The play session comes from the caller's entity, normally filled by
        // TerminalDrawGetPendingDraw, and is handed only to the first draw; later draws are not
        // given it, and each draw returns its own session id, so the last one ends up in the prize
        // plan.
        _play_session_id = AccountEntity.Games.PlaySessionId();
        foreach (TerminalDrawGamesEntity _game_entity in _terminal_draw_recharges.Games)
        {

          foreach (TerminalDrawRechargeEntity _recharges in _game_entity.Recharges)
          {
            // Fresh tables and parameters for every recharge, so each draw saves and activates
            // only its own movements and promotions.
            _promotions = AccountPromotion.CreateAccountPromotionTable();
            _input_values = new RechargeInputParameters();
            _account_movements = new AccountMovementsTable(new CashierSessionInfo());
            _cashier_movements = new CashierMovementsTable(new CashierSessionInfo());
            _output_values = new RechargeOutputParameters();

            _input_values.AccountId = AccountEntity.AccountId;
            _input_values.CashDeskDraw = Draw;
            _input_values.TerminalId = InternalId;
            _input_values.WebGameTablet = WebGameTablet;
 
           if (!_at_least_an_operation)
            {
              _input_values.PlaySessionId = _play_session_id;
              _play_session_id = 0;
            }

            // Welcome-type games pass the RE bet as split A; every game passes the row's net prize
            // as split B. Example: a game-1 row of Welcome type with total 100, RE 60 and NR 0
            // gives A 60 and B 40.
            GetDrawSplitPrizes(GameId, _recharges, out Currency _split_A, out Currency _split_B);

            // Process draws
            if (!CashDeskDrawBusinessLogic.ConditionallyCashDeskDraw(_recharges.OperationId,
                                                                     _input_values,
                                                                     _recharges.AmountTotalCashIn,
                                                                     _promotions,
                                                                     _account_movements,
                                                                     _cashier_movements,
                                                                     SqlTrx,
                                                                     _split_A,
                                                                     _split_B,
                                                                     0,
                                                                     0,
                                                                     _account_promotion,
                                                                     GameId,
                                                                     out _output_values,
                                                                     out _play_session_id))
            {
              Log.Error(String.Format("TerminalDraw Error: ConditionallyCashDeskDraw(): TerminalId: {0}; AccountId: {1} ", InternalId, AccountEntity.AccountId));

              return false;
            }

            // DrawResult keeps only the last recharge's result.
            DrawResult = _output_values.CashDeskDrawResult;

            if (!_account_movements.Save(SqlTrx))
            {
              Log.Error(String.Format("TerminalDraw Error: AccountMovements.Save(): TerminalId: {0}; AccountId: {1} ", InternalId, AccountEntity.AccountId));

              return false;
            }

            if (!AccountPromotion.InsertAccountPromotions(_promotions, false, SqlTrx, false))
            {
              Log.Error(String.Format("TerminalDraw Error: InsertAccountPromotions(): TerminalId: {0}; AccountId: {1} ", InternalId, AccountEntity.AccountId));

              return false;
            }

            // Passes this recharge's promotion table for the promo game's own account promotion;
            // it runs after InsertAccountPromotions and before Trx_ActivatePromotionsOnAccount.
            if (!AddPromoGameAccountPromotion(GameId, _recharges, _input_values.AccountId, _account_promotion, _promotions, SqlTrx))
            {
              return false;
            }

            // Both filters select rows of the in-memory promotion table by comparing
            // ACP_PROMO_TYPE with integer values of ACCOUNT_PROMO_STATUS members; no match gives
            // 0.
            _output_values.CoverCouponAccountPromotionId = GetAccountPromotionId(_promotions, String.Format("{0}{1}", "ACP_PROMO_TYPE = ", (Int32)ACCOUNT_PROMO_STATUS.CALCULATED));
            _output_values.AccountPromotionId = GetAccountPromotionId(_promotions, String.Format("{0}{1}{2}{3}", "ACP_PROMO_TYPE <> ", (Int32)ACCOUNT_PROMO_STATUS.COVERED, " AND ACP_PROMO_TYPE <> ", (Int32)ACCOUNT_PROMO_STATUS.CALCULATED));

            // Activation uses this recharge's movement tables, filled by the draw and the
            // promotion steps above.
            if (!AccountPromotion.Trx_ActivatePromotionsOnAccount(_promotions, _account_movements, _cashier_movements, SqlTrx, _input_values.CashDeskDraw, true, false))
            {
              Log.Error(String.Format("TerminalDraw Error: Trx_ActivatePromotionsOnAccount(): TerminalId: {0}; AccountId: {1} ", InternalId, AccountEntity.AccountId));

              return false;
            }

            // Amounts are summed across all recharges for the prize plan.
            _participation_amount   = _participation_amount + _output_values.CashDeskDrawResult.m_participation_amount;
            _re_awarded             = _re_awarded + _output_values.CashDeskDrawResult.m_re_awarded;
            _nr_awarded             = _nr_awarded + _output_values.CashDeskDrawResult.m_nr_awarded;

            // The winner flag only turns on, so once any draw wins, every later voucher call in
            // the loop is told the player is a winner.
            if (_output_values.CashDeskDrawResult.m_is_winner)
            {
              _is_winner              = _output_values.CashDeskDrawResult.m_is_winner;
            }

            // A voucher failure is logged and does not stop the draw.
            if (!CreateTerminalDrawVouchers(_input_values.VoucherAccountInfo,
                                            _output_values.OperationId, _input_values,
                                            _output_values,
                                            PrintMode.Preview,
                                            _is_winner,
                                            _output_values.CashDeskDrawResult.m_prize_category.m_prize_type != Prize.PrizeType.NO_PRIZE,
                                            SqlTrx))
            {
              Log.Error(String.Format("TerminalDraw Error: CreateTerminalDrawVouchers(): TerminalId: {0}; AccountId: {1} ", InternalId, AccountEntity.AccountId));
            }


            // Delete to control error
            if (!DB_DeleteTerminalDrawRechargeById(_recharges.TdrId, SqlTrx))
            {
              Log.Error(String.Format("TerminalDraw Error: DB_DeleteTerminalDrawRechargeById(): TerminalId: {0}; AccountId: {1} ", InternalId, AccountEntity.AccountId));
              return false;
            }

            // Reached only after every step for this recharge succeeded; deleting the row by
            // TdrId, which must remove exactly one row, is what keeps it out of later selections.
            _at_least_an_operation = true;
          }
        }

        // With no row played the method falls through and returns false with an empty prize plan
        // list.
        if(_at_least_an_operation)
        {
          //Call again the PSA_Update in order to obtain balance after drawn.
          if (!MultiPromos.Trx_UpdateAccountBalance(AccountEntity.AccountId, Common.MultiPromos.AccountBalance.Zero, out _account_balance, SqlTrx))
          {
            Log.Error(String.Format("TerminalDraw Error: Trx_UpdateAccountBalance(): TerminalId: {0}; AccountId: {1} ", InternalId, AccountEntity.AccountId));

            return false;
          }

          // Game ids 0 and 1 take the prize plan texts from configuration; higher ids take them
          // from the PromoGame record.
          if (GameId <= K_GAME_WELCOME_DRAW)
          {
            SetPrizePlanData_WelcomeDraw(ref _prize_plan_data, _play_session_id, _account_balance.TotalBalance, _participation_amount, _re_awarded, _nr_awarded, _is_winner);
          }
          else
          {
            SetPrizePlanData_PromoGame(ref _prize_plan_data, GameId, _play_session_id, _account_balance.TotalBalance, _participation_amount, _re_awarded, _nr_awarded, _is_winner);
          }

          // One prize plan per call, however many recharges were played.
          PrizePlanGames.AddPrizePlan(_prize_plan_data);
          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Builds the terminal-draw vouchers for one operation in the given print mode. Every call
    /// builds one voucher with the loser flag false; a non-winner gets a second, loser voucher only
    /// when PrintLoserVoucher is set, which TerminalDrawProcessDraw sets when the prize category is
    /// not NO_PRIZE. Only an exception returns false.
    /// </summary>
    private static Boolean CreateTerminalDrawVouchers(String[] VoucherAccountInfo,
                                                      Int64 OperationId,
                                                      RechargeInputParameters InputParameters,
                                                      RechargeOutputParameters OutputParameters,
                                                      PrintMode PrintMode,
                                                      Boolean IsWinner,
                                                      Boolean PrintLoserVoucher,
                                                      SqlTransaction SqlTrx)
    {
      try
      {
        // The first voucher is always built, with the loser flag false.
        VoucherBuilder.GetVoucherTerminalDraw(new VoucherBuilderGetVoucherTerminalDrawFactory().Create(OperationId,
                                                                                                       PrintMode,
                                                                                                       VoucherAccountInfo,
                                                                                                       InputParameters,
                                                                                                       OutputParameters,
                                                                                                       IsWinner,
                                                                                                       false, // Helper. The voucher loser is printed sepparately.
                                                                                                       SqlTrx),
                                              SqlTrx);

        // Check by configuration. Always winners
        if (IsWinner)
        {
          return true;
        }

        if (PrintLoserVoucher)
        {
          VoucherBuilder.GetVoucherTerminalDraw(new VoucherBuilderGetVoucherTerminalDrawFactory().Create(OperationId,
                                                                                                         PrintMode,
                                                                                                         VoucherAccountInfo,
                                                                                                         InputParameters,
                                                                                                         OutputParameters,
                                                                                                         IsWinner,
                                                                                                         true, // Helper. The voucher loser is printed sepparately.
                                                                                                         SqlTrx),
                                                SqlTrx);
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
    /// For promo games, reads the promotion linked to the game for this account, priced with the
    /// row's points bet and tied to its account promotion id, then hands it to
    /// InsertPromotionToAccount with the row's operation, draw price and total prize.
    /// </summary>
    private static Boolean AddPromoGameAccountPromotion(Int64 GameId, TerminalDrawRechargeEntity Recharge, Int64 AccountId, AccountPromotion AccountPromotion, DataTable Promotions, SqlTransaction SqlTrx)
    {
      try
      {
        // Game ids 0 and 1 have no promo-game promotion to add and succeed at once.
        if (GameId <= K_GAME_WELCOME_DRAW)
        {
          return true;
        }
        PromoGame _promo_game;

        _promo_game = new PromoGame(GameId);

        AccountPromotion _promo_data;
        if (!Promotion.ReadPromotionData(SqlTrx, _promo_game.PromotionId, AccountId, Recharge.AmountPointsBet, Recharge.AccountPromoId, out _promo_data))
        {
          Log.Error(String.Format("AddPromoGameAccountPromotion: Promotion.ReadPromotionData(). Promotion {0}. AccountId {1}", _promo_game.PromotionId, AccountId));
          return false;
        }

        if (!AccountPromotion.InsertPromotionToAccount(Recharge.OperationId, Recharge.AccountPromoId, AccountId, 0, Recharge.AmountPointsBet, Recharge.DrawPrice, true, Recharge.TotalPrize, _promo_data, AccountPromotion, Promotions))
        {
          Log.Error(String.Format("AddPromoGameAccountPromotion(): AccountPromotion.InsertPromotionToAccount().OperationId {0}; AccountId: {1}", Recharge.OperationId, AccountId));
          return false;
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
    /// Close the PlaySessions from the Draw Game
    /// </summary>
    public static Boolean ProcessTerminalDrawEnd(Int32 TerminalId, Int64 PlaySessionId, Int64 TimeElapsed, Boolean ClosePlaySession)
    {
      using (DB_TRX _trx = new DB_TRX())
      {
        if (ProcessTerminalDrawEnd(TerminalId, PlaySessionId, TimeElapsed, ClosePlaySession, _trx.SqlTransaction))
        {
          return _trx.Commit();
        }
      }

      return false;
    }

    /// <summary>
    /// Marks the draw play session finished and, when ClosePlaySession is set, asks for it to be
    /// closed.
    /// </summary>
    public static Boolean ProcessTerminalDrawEnd(Int32 TerminalId, Int64 PlaySessionId, Int64 TimeElapsed, Boolean ClosePlaySession, SqlTransaction SqlTrx)
    {
      if (!CashDeskDrawBusinessLogic.Trx_UpdatePlaySessionFinished(TerminalId, PlaySessionId, TimeElapsed, ClosePlaySession, SqlTrx))
      {
        Log.Error(String.Format("TerminalDraw Error: Trx_UpdatePlaySessionFinished()"));

        return false;
      }

      return true;
    }
  
    /// <summary>
    /// Registers a play-draw purchase for an account. PlayCash and PlayReward create their pending
    /// recharge row inside one DB_TRX committed at the end; PlayPoint goes through the gift
    /// request, which does not receive that transaction. Any other game type does nothing, still
    /// commits and returns true.
    /// </summary>
    public static Boolean AddTerminalDrawRecharge_InSession(OperationCode OperationCode, 
                                                             Int64 AccountId,
                                                             Int32 AccountLevel,
                                                             String TrackData,
                                                             String Pin,
                                                             String TerminalName,
                                                             Int64 PromotionId,
                                                             Int64 GameId, 
                                                             Int64 GiftId,
                                                             Currency Amount,
                                                             Currency PromotionAmount,
                                                             PromoGame.GameType GameType,
                                                             out Int64 OperationId,
                                                             out WCP_ResponseCodes ResponseCode,
                                                             out String ErrorMessage )
    {
      OperationId = 0;
      ResponseCode = WCP_ResponseCodes.WCP_RC_ERROR;
      ErrorMessage = String.Empty;

      try
      {
        // AccountPromotion Table
        AccountPromotion.CreateAccountPromotionTable();
        
        using (DB_TRX _db_trx = new DB_TRX())
        {
          if (GameType == PromoGame.GameType.PlayCash || GameType == PromoGame.GameType.PlayReward)
          {
            if (GameType == PromoGame.GameType.PlayCash)
            {
              // When PlayCash runs automatically the call stops here with ResponseCode OK and a
              // false return, which PlayDrawInsert_PromoGame reports with a success-style message.
              if (Promotion.ExecutePlayCashAutomatically())
              {
                ResponseCode = WCP_ResponseCodes.WCP_RC_OK;
                return false;
              }
              AccountPromotion _promo_data = new AccountPromotion();
              if (!Promotion.ReadPromotionData(_db_trx.SqlTransaction, PromotionId, _promo_data))
              {
                string _msg = string.Format(
                  "AccountId={0}, TerminalName={1}, GiftId={2}, PromotionId={3}, Type={4}, Price={5}",
                  AccountId, TerminalName, GiftId, PromotionId, GameType.ToString(), Amount);
                ErrorMessage = "AddTerminalDrawRecharge_InSession. Error to read a promotion. " + _msg;
                // The thrown exception is caught below, so the caller receives false with this
                // ErrorMessage and ResponseCode still WCP_RC_ERROR.
                throw new Exception(ErrorMessage);
              }

              // PlayCash takes its promotion amount from the promotion's minimum cash-in reward
              // instead of the caller's value.
              PromotionAmount = _promo_data.min_cash_in_reward;
            }

            // PlayReward
            if (!PlayRewardPromotionManager(OperationCode, AccountId, PromotionId, Amount, PromotionAmount, GameId, GameType, out OperationId, _db_trx.SqlTransaction))
            {
              return false;
            }
          }
          else if (GameType == PromoGame.GameType.PlayPoint)
          {
            // PlayPoint
            if (!ProcessGiftPlayerRequest(AccountId, AccountLevel, TrackData, Pin, TerminalName, PromotionId, GiftId, Amount, out OperationId, out ResponseCode, out ErrorMessage))
            {
              return false;
            }
          }

          // A failed commit leaves ResponseCode as WCP_RC_ERROR and returns false.
          if (_db_trx.Commit())
          {
            ResponseCode = WCP_ResponseCodes.WCP_RC_OK;
            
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
    /// Wrapper that only reads; its transaction is not committed.
    /// </summary>
    public static Boolean CheckExistsTerminalDrawRechargeByAccountId(Int64 AccountId)
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return CheckExistsTerminalDrawRechargeByAccountId(AccountId, _db_trx.SqlTransaction);
      }
    }

    /// <summary>
    /// True when the account has any recharge row in any status; errors return false.
    /// </summary>
    public static Boolean CheckExistsTerminalDrawRechargeByAccountId(Int64 AccountId, SqlTransaction Trx)
    {
      try
      {
        StringBuilder _sb;
        _sb = new StringBuilder();

        // Any status counts; ConditionallyApplyBuffet uses this together with the play-session
        // check below.
        _sb.AppendLine(" SELECT   1                             ");
        _sb.AppendLine("   FROM   TERMINAL_DRAWS_RECHARGES      ");
        _sb.AppendLine("  WHERE   TDR_ACCOUNT_ID =  @pAccountId ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

          var _result = _cmd.ExecuteScalar();

          if (_result != null && _result != DBNull.Value)
          {
            return true;
          }

          return false;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Get the Draw Prizes
    /// </summary>
    /// <param name="GameId"></param>
    /// <param name="Recharge"></param>
    /// <param name="SplitA"></param>
    /// <param name="SplitB"></param>
    private static void GetDrawSplitPrizes(Int64 GameId, TerminalDrawRechargeEntity Recharge, out Currency SplitA, out Currency SplitB)
    {
      // Split A is the RE bet only for welcome-type games; split B is always the row's net prize.
      SplitA = new PromoGame(GameId).Type == PromoGame.GameType.Welcome ? Recharge.AmountReBet : 0;
      SplitB = Recharge.NetPrize;
    }

    /// <summary>
    /// Calculate total charge of draws
    /// </summary>
    /// <param name="Games"></param>
    /// <param name="TotalChargeDraw"></param>
    /// <returns></returns>
    private static Boolean CalculateTotalChargeDraw(List<TerminalDrawGamesEntity> Games, out Decimal TotalChargeDraw)
    {
      // Sums, over every recharge of every game, the TotalBalance of its price and fails on the
      // first recharge that cannot be priced. An empty list gives 0 and true.
      TotalChargeDraw = 0;
      Common.MultiPromos.AccountBalance _account_balance_recharge = new Common.MultiPromos.AccountBalance();

      foreach (TerminalDrawGamesEntity _game in Games)
      {
        foreach (TerminalDrawRechargeEntity _recharges in _game.Recharges)
        {
          // get the accountBalance required to play
          if (!GetChargeDraw(_recharges, out _account_balance_recharge))
          {
            return false;
          }
          // TotalBalance is the part summed, for welcome and promo prices alike.
          TotalChargeDraw += _account_balance_recharge.TotalBalance;
        }
      }
      return true;
    }

    /// <summary>
    /// Chooses the price rule by the row's game id: id 1 uses the welcome participation price, any
    /// other id the PromoGame price.
    /// </summary>
    private static Boolean GetChargeDraw(TerminalDrawRechargeEntity Recharge, out Common.MultiPromos.AccountBalance AccountBalanceRecharge)
    {
      // Para regalo, no es preciso GAME_ID, ya que los datos son enviados desde el front.
      if (Recharge.GameId == K_GAME_WELCOME_DRAW)
      {
        return GetRecharge_WelcomeDraw(Recharge, out AccountBalanceRecharge);
      }

      return GetRecharge_PromoGame(Recharge, out AccountBalanceRecharge);
    }

    /// <summary>
    /// Gets the recharge amount in chips of the Terminal Draw and Welcome Draw
    /// </summary>
    /// <param name="Amount"></param>
    /// <returns></returns>
    private static Boolean GetRecharge_WelcomeDraw(TerminalDrawRechargeEntity Recharge, out Common.MultiPromos.AccountBalance AccountBalanceRecharge)
    {
      AccountBalanceRecharge = new Common.MultiPromos.AccountBalance();

      try
      {
        Decimal _participation_amount;
        Decimal _max_participation_price;

        // The participation price is applied as a percentage of the RE bet, then capped. Example:
        // price 10 and RE bet 200 give 20; with a maximum of 15 the result is 15.
        _max_participation_price = CashDeskDrawBusinessLogic.GetMaxParticipationPrice((Int32)ENUM_CASHDESK.DRAW_02);

        _participation_amount = Math.Min(CashDeskDrawBusinessLogic.GetParticipationPrice((Int32)ENUM_CASHDESK.DRAW_02) / 100 * Recharge.AmountReBet, _max_participation_price);

        // The price is returned as a balance built with the amount as its first argument;
        // CalculateTotalChargeDraw reads its TotalBalance.
        AccountBalanceRecharge = new Common.MultiPromos.AccountBalance(_participation_amount, 0, 0);

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Gets the recharge amount in points or chips of the PromoGame
    /// </summary>
    /// <param name="GameId"></param>
    /// <param name="BetAmount"></param>
    /// <returns></returns>
    private static Boolean GetRecharge_PromoGame(TerminalDrawRechargeEntity Recharge, out Common.MultiPromos.AccountBalance AccountBalanceRecharge)
    {
      AccountBalanceRecharge = new Common.MultiPromos.AccountBalance();
      try
      {
        // Every recharge of a promo game costs the game's full price balance, so two pending rows
        // of the same game cost twice the price.
        AccountBalanceRecharge = new PromoGame(Recharge.GameId).GetPriceBalance(false);


        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Checks if exists a TERMINAL_DRAW PlaySession
    /// </summary>
    public static Boolean CheckExistsTerminalDrawPlaySessionByAccountId(Int64 AccountId, SqlTransaction Trx)
    {
      try
      {
        StringBuilder _sb;
        _sb = new StringBuilder();

        // True when the account started a terminal-draw play session in the day window from
        // TodayOpening to one day later, the upper bound excluded.
        _sb.AppendLine("SELECT   TOP 1 PS_PLAY_SESSION_ID                                                       ");
        _sb.AppendLine("  FROM   PLAY_SESSIONS                                                                  ");
        _sb.AppendLine(" WHERE   PS_TYPE        = @pPsType                                                      ");
        _sb.AppendLine("   AND   PS_ACCOUNT_ID  = @pAccountId                                                   ");
        _sb.AppendLine("   AND   PS_STARTED    >= @pOpeningTime                                                 ");
        _sb.AppendLine("   AND   PS_STARTED    <  @pClosingTime                                                 ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _cmd.Parameters.Add("@pPsType", SqlDbType.Int).Value = PlaySessionType.TERMINAL_DRAW;
          _cmd.Parameters.Add("@pOpeningTime", SqlDbType.DateTime).Value = Misc.TodayOpening();
          _cmd.Parameters.Add("@pClosingTime", SqlDbType.DateTime).Value = Misc.TodayOpening().AddDays(1);

          var _result = _cmd.ExecuteScalar();

          if (_result != null && _result != DBNull.Value)
          {
            return true;
          }

          return false;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Crea los registros en la tabla TERMINAL_DRAWS_RECHARGES
    /// </summary>
    /// <param name="TerminalDrawRecharges"></param> 
    private static Boolean DB_InsertTerminalDrawRecharge(TerminalDrawAccountEntity TerminalDrawRecharge, Int64 OperationId, Int64 UniqueId, Buffet Buffet, SqlTransaction SqlTrx)
    {
      try
      {
        // The column list depends on Buffet.Apply, and the buffet parameters below are bound only
        // in that same case, keeping SQL and parameters in step.
        using (SqlCommand _cmd = new SqlCommand(GenerateInsertQuery(Buffet.Apply).ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pUniqueId", SqlDbType.BigInt).Value = UniqueId;
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = TerminalDrawRecharge.AccountId;
          _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = StatusTerminalDraw.PENDING;
          // Only the first recharge of the first game is written; GenerateTerminalDrawRecharge
          // puts exactly one recharge in the entity.
          _cmd.Parameters.Add("@pTotalCashIn", SqlDbType.Money).Value = TerminalDrawRecharge.Games[0].Recharges[0].AmountTotalCashIn;
          _cmd.Parameters.Add("@pReBet", SqlDbType.Money).Value = TerminalDrawRecharge.Games[0].Recharges[0].AmountReBet;
          _cmd.Parameters.Add("@pNrBet", SqlDbType.Money).Value = TerminalDrawRecharge.Games[0].Recharges[0].AmountNrBet;
          _cmd.Parameters.Add("@pPointsBet", SqlDbType.Money).Value = TerminalDrawRecharge.Games[0].Recharges[0].AmountPointsBet;
          _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
          // Game id and type come from the entity's game list, not from the recharge.
          _cmd.Parameters.Add("@pGameId", SqlDbType.BigInt).Value = TerminalDrawRecharge.Games.Id();
          _cmd.Parameters.Add("@pGameType", SqlDbType.BigInt).Value = TerminalDrawRecharge.Games.Type();

          if (Buffet.Apply)
          {
            // Buffet
            _cmd.Parameters.Add("@pDrawType", SqlDbType.Int).Value = Buffet.DrawType;
            _cmd.Parameters.Add("@pDrawPrice", SqlDbType.Money).Value = Buffet.DrawPrice;
            _cmd.Parameters.Add("@pDrawNumPlays", SqlDbType.Int).Value = Buffet.DrawNumPlays;
            _cmd.Parameters.Add("@pDrawNumWinnerPlays", SqlDbType.Int).Value = Buffet.DrawNumWinnerPlays;
            _cmd.Parameters.Add("@pTotalBet", SqlDbType.Money).Value = Buffet.TotalBet;
            // The stored total win includes the service charge on the loser.
            _cmd.Parameters.Add("@pTotalWin", SqlDbType.Money).Value = Buffet.TotalWin + Buffet.ServiceChargeOnLoser;
            _cmd.Parameters.Add("@pBuffetAmount", SqlDbType.Money).Value = Buffet.BuffetAmount;
          }
      
          // Success requires exactly one inserted row.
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
    }

    /// <summary>
    /// Generate Sql Insert Query
    /// </summary>
    /// <returns></returns>
    private static StringBuilder GenerateInsertQuery(Boolean BuffetApply)
    {
      StringBuilder _sb;
      _sb = new StringBuilder();

      _sb.AppendLine("   INSERT INTO   TERMINAL_DRAWS_RECHARGES  ");
      _sb.AppendLine("               ( TDR_ACCOUNT_ID            ");
      _sb.AppendLine("               , TDR_STATUS                ");
      _sb.AppendLine("               , TDR_TOTAL_CASH_IN         ");
      _sb.AppendLine("               , TDR_RE_BET                ");
      _sb.AppendLine("               , TDR_NR_BET                ");
      _sb.AppendLine("               , TDR_POINTS_BET            ");
      _sb.AppendLine("               , TDR_OPERATION_ID          ");
      // The buffet columns and their parameters are placed at the same position in both lists,
      // right after the operation id, so columns and values stay aligned.
      if (BuffetApply)
      {
        // Buffet Fields
        GetBuffetFields(BuffetApply, _sb);
      }
      _sb.AppendLine("               , TDR_GAME_ID               ");
      _sb.AppendLine("               , TDR_GAME_TYPE             ");
      _sb.AppendLine("               , TDR_UNIQUE_ID)            ");
      _sb.AppendLine("        VALUES (                           ");
      _sb.AppendLine("                 @pAccountId               ");
      _sb.AppendLine("               , @pStatus                  ");
      _sb.AppendLine("               , @pTotalCashIn             ");
      _sb.AppendLine("               , @pReBet                   ");
      _sb.AppendLine("               , @pNrBet                   ");
      _sb.AppendLine("               , @pPointsBet               ");
      _sb.AppendLine("               , @pOperationId             ");   
      if (BuffetApply)
      {
        // Buffet Params
        GetBuffetParams(BuffetApply, _sb);
      }
      _sb.AppendLine("               , @pGameId                  ");
      _sb.AppendLine("               , @pGameType                ");
      _sb.AppendLine("               , @pUniqueId)               ");

      return _sb;
    }
    /// <summary>
    /// Appends the seven buffet column names; the flag is checked again, so a false call adds
    /// nothing.
    /// </summary>
    private static void GetBuffetFields(Boolean BuffetApply, StringBuilder Builder)
    {
      if (BuffetApply)
      {
        // Buffet
        Builder.AppendLine("               , TRD_DRAW_TYPE              ");
        Builder.AppendLine("               , TRD_DRAW_PRICE             ");
        Builder.AppendLine("               , TRD_DRAW_NUM_PLAYS         ");
        Builder.AppendLine("               , TRD_DRAW_NUM_WINNER_PLAYS  ");
        Builder.AppendLine("               , TRD_TOTAL_BET              ");
        Builder.AppendLine("               , TRD_TOTAL_WIN              ");
        Builder.AppendLine("               , TRD_BUFFET_AMOUNT          ");
      }
    }

    /// <summary>
    /// Appends the buffet parameter names in the same order as GetBuffetFields.
    /// </summary>
    private static void GetBuffetParams(Boolean BuffetApply, StringBuilder Builder)
    {
      if (BuffetApply)
      {
        // Buffet 
        Builder.AppendLine("               , @pDrawType                 ");
        Builder.AppendLine("               , @pDrawPrice                ");
        Builder.AppendLine("               , @pDrawNumPlays             ");
        Builder.AppendLine("               , @pDrawNumWinnerPlays       ");
        Builder.AppendLine("               , @pTotalBet                 ");
        Builder.AppendLine("               , @pTotalWin                 ");
        Builder.AppendLine("               , @pBuffetAmount             ");
      }

    }
    /// <summary>
    /// Returns the ACP_UNIQUE_ID of the first row matching a DataTable.Select filter, or 0 when
    /// none matches.
    /// </summary>
    private static Int64 GetAccountPromotionId(DataTable Promotions, String Filter)
    {
      DataRow[] _account_promotions = Promotions.Select(Filter);
      if (_account_promotions.Length > 0)
      {
        return (Int64)_account_promotions[0]["ACP_UNIQUE_ID"];
      }

      return 0;
    }

    /// <summary>
    /// Only the first game entry receives the messages; each is read from the DRAW_02 configuration
    /// group and defaults to empty.
    /// </summary>
    private static void SetAccountEntityParams_ScreenMessages(ref TerminalDrawAccountEntity AccountEntity)
    {
      // Screen messages and labels
      AccountEntity.Games[0].FirstScreenMessageLine0 = GeneralParam.GetString("CashDesk.DrawConfiguration" + CashDeskDrawBusinessLogic.GetCashDeskPostfij((Int32)ENUM_CASHDESK.DRAW_02), "TerminalGameFirstDrawScreenMessageLine0", String.Empty);
      AccountEntity.Games[0].FirstScreenMessageLine1 = GeneralParam.GetString("CashDesk.DrawConfiguration" + CashDeskDrawBusinessLogic.GetCashDeskPostfij((Int32)ENUM_CASHDESK.DRAW_02), "TerminalGameFirstDrawScreenMessageLine1", String.Empty);
      AccountEntity.Games[0].FirstScreenMessageLine2 = GeneralParam.GetString("CashDesk.DrawConfiguration" + CashDeskDrawBusinessLogic.GetCashDeskPostfij((Int32)ENUM_CASHDESK.DRAW_02), "TerminalGameFirstDrawScreenMessageLine2", String.Empty);
      AccountEntity.Games[0].SecondScreenMessageLine0 = GeneralParam.GetString("CashDesk.DrawConfiguration" + CashDeskDrawBusinessLogic.GetCashDeskPostfij((Int32)ENUM_CASHDESK.DRAW_02), "TerminalGameSecondDrawScreenMessageLine0", String.Empty);
      AccountEntity.Games[0].SecondScreenMessageLine1 = GeneralParam.GetString("CashDesk.DrawConfiguration" + CashDeskDrawBusinessLogic.GetCashDeskPostfij((Int32)ENUM_CASHDESK.DRAW_02), "TerminalGameSecondDrawScreenMessageLine1", String.Empty);
      AccountEntity.Games[0].SecondScreenMessageLine2 = GeneralParam.GetString("CashDesk.DrawConfiguration" + CashDeskDrawBusinessLogic.GetCashDeskPostfij((Int32)ENUM_CASHDESK.DRAW_02), "TerminalGameSecondDrawScreenMessageLine2", String.Empty);
      AccountEntity.Games[0].SecondScreenMessageLine3 = GeneralParam.GetString("CashDesk.DrawConfiguration" + CashDeskDrawBusinessLogic.GetCashDeskPostfij((Int32)ENUM_CASHDESK.DRAW_02), "TerminalGameSecondDrawScreenMessageLine3", String.Empty);
    }

    private static void SetAccountEntityParams_WelcomeDraw(ref TerminalDrawAccountEntity AccountEntity, Int64 PlaySessionId, Decimal TotalBalance, Decimal TotalBetAmount)
    {
      // Timeout and controls
      AccountEntity.Games[0].FirstScreenTimeOut = GeneralParam.GetInt32("CashDesk.DrawConfiguration" + CashDeskDrawBusinessLogic.GetCashDeskPostfij((Int32)ENUM_CASHDESK.DRAW_02), "TerminalGameFirstDrawScreenTimeOut", Misc.DisplayTouchDefaultTimeout());
      AccountEntity.Games[0].TimeoutExpiresParticipateInDraw = GeneralParam.GetBoolean("CashDesk.DrawConfiguration" + CashDeskDrawBusinessLogic.GetCashDeskPostfij((Int32)ENUM_CASHDESK.DRAW_02), "TerminalGameFirsIfTimeOutExpiresParticipateInDraw", false);
      // The player is forced to take part only when the force setting is on and the buy-dialog
      // setting under CashDesk.DrawConfiguration.02 is off.
      AccountEntity.Games[0].ForceParticipateInDraw = GeneralParam.GetBoolean("CashDesk.DrawConfiguration" + CashDeskDrawBusinessLogic.GetCashDeskPostfij((Int32)ENUM_CASHDESK.DRAW_02), "TerminalGameFirstDrawScreenForceParticipateInDraw", false) && !GeneralParam.GetBoolean("CashDesk.DrawConfiguration.02", "ShowTheBuyDialog", false);
      // The second screen timeout defaults to 10 when unset, while the first screen timeout
      // defaults to the touch display default.
      AccountEntity.Games[0].SecondScreenTimeOut = GeneralParam.GetInt32("CashDesk.DrawConfiguration" + CashDeskDrawBusinessLogic.GetCashDeskPostfij((Int32)ENUM_CASHDESK.DRAW_02), "TerminalGameTimeout", 10);
      AccountEntity.Games[0].ForceExecuteDraw = GeneralParam.GetBoolean("CashDesk.DrawConfiguration" + CashDeskDrawBusinessLogic.GetCashDeskPostfij((Int32)ENUM_CASHDESK.DRAW_02), "TerminalGameSecondDrawScreenForceExecuteDraw", false);
      // The configured URL is passed through Misc.ReplaceUrlParam before use.
      AccountEntity.Games[0].GameUrl = Misc.ReplaceUrlParam(GeneralParam.GetString("CashDesk.DrawConfiguration" + CashDeskDrawBusinessLogic.GetCashDeskPostfij((Int32)ENUM_CASHDESK.DRAW_02), "TerminalGameUrl", String.Empty));
      AccountEntity.Games[0].PlaySessionId = PlaySessionId;
      AccountEntity.Games[0].BalanceAmount = TotalBalance;
      AccountEntity.Games[0].TotalBetAmount = TotalBetAmount;
    }

    private static void SetAccountentityParams_PromoGame(ref TerminalDrawAccountEntity AccountEntity, Int64 GameId, Int64 PlaySessionId, Decimal TotalBalance, Decimal TotalBetAmount)
    {
      PromoGame _promo_game = new PromoGame(GameId);

      // Promo games force participation exactly when they do not show the buy dialog, and never
      // let an expired timeout count as taking part.
      AccountEntity.Games[0].ForceParticipateInDraw = !_promo_game.ShowBuyDialog;
      AccountEntity.Games[0].FirstScreenTimeOut = _promo_game.AutoCancel;
      AccountEntity.Games[0].SecondScreenTimeOut = _promo_game.TransferTimeOut;
      AccountEntity.Games[0].TimeoutExpiresParticipateInDraw = false;
      AccountEntity.Games[0].GameUrl = _promo_game.GameURL;
      AccountEntity.Games[0].PlaySessionId = PlaySessionId;
      AccountEntity.Games[0].BalanceAmount = TotalBalance;
      AccountEntity.Games[0].TotalBetAmount = TotalBetAmount;
    }

    /// <summary>
    /// Group size for terminal draws, used as the TOP count when pending rows are read with the
    /// TERMINAL configuration.
    /// </summary>
    public static Int32 GetTerminalDrawGroups()
    {
      return GeneralParam.GetInt32("CashDesk.Draw.02", "GroupDraws", 1, 1, 20);
    }

    public static Int32 GetCashierDrawGroups()
    {
      // Group size for cashier draws, also the count used when TerminalDrawProcessDraw claims
      // rows.
      return GeneralParam.GetInt32("CashDesk.Draw", "GroupDraws", 1, 1, 20);
    }

    public static Boolean IsShowTheBuyDialog()
    {
      return GeneralParam.GetBoolean("CashDesk.DrawConfiguration" + CashDeskDrawBusinessLogic.GetCashDeskPostfij((Int32)ENUM_CASHDESK.DRAW_02), "ShowTheBuyDialog", false);
    }

    /// <summary>
    /// Welcome prize plan: texts, timeout and forcing rule come from the DRAW_02 configuration
    /// group; amounts, winner flag and session come from the played draws.
    /// </summary>
    private static void SetPrizePlanData_WelcomeDraw(ref PrizePlanData PrizePlanData, Int64 PlaySessionId, Decimal TotalBalance, Decimal AmountREPlayed, Decimal AmountREWon, Decimal AmountNRWon, Boolean IsWinner)
    {
      PrizePlanData.TerminalGameName = GeneralParam.GetString("CashDesk.DrawConfiguration" + CashDeskDrawBusinessLogic.GetCashDeskPostfij((Int32)ENUM_CASHDESK.DRAW_02), "TerminalGameName", "Sorteo en Máquina");
      PrizePlanData.ResultWinnerScreenMessageLine0 = GeneralParam.GetString("CashDesk.DrawConfiguration" + CashDeskDrawBusinessLogic.GetCashDeskPostfij((Int32)ENUM_CASHDESK.DRAW_02), "TerminalGameResultWinnerDrawScreenMessageLine0", String.Empty);
      PrizePlanData.ResultWinnerScreenMessageLine1 = GeneralParam.GetString("CashDesk.DrawConfiguration" + CashDeskDrawBusinessLogic.GetCashDeskPostfij((Int32)ENUM_CASHDESK.DRAW_02), "TerminalGameResultWinnerDrawScreenMessageLine1", String.Empty);
      PrizePlanData.ResultWinnerScreenMessageLine2 = GeneralParam.GetString("CashDesk.DrawConfiguration" + CashDeskDrawBusinessLogic.GetCashDeskPostfij((Int32)ENUM_CASHDESK.DRAW_02), "TerminalGameResultWinnerDrawScreenMessageLine2", String.Empty);
      PrizePlanData.ResultWinnerScreenMessageLine3 = GeneralParam.GetString("CashDesk.DrawConfiguration" + CashDeskDrawBusinessLogic.GetCashDeskPostfij((Int32)ENUM_CASHDESK.DRAW_02), "TerminalGameResultWinnerDrawScreenMessageLine3", String.Empty);
      PrizePlanData.ResultLooserScreenMessageLine0 = GeneralParam.GetString("CashDesk.DrawConfiguration" + CashDeskDrawBusinessLogic.GetCashDeskPostfij((Int32)ENUM_CASHDESK.DRAW_02), "TerminalGameResultLooserDrawScreenMessageLine0", String.Empty);
      PrizePlanData.ResultLooserScreenMessageLine1 = GeneralParam.GetString("CashDesk.DrawConfiguration" + CashDeskDrawBusinessLogic.GetCashDeskPostfij((Int32)ENUM_CASHDESK.DRAW_02), "TerminalGameResultLooserDrawScreenMessageLine1", String.Empty);
      PrizePlanData.ResultLooserScreenMessageLine2 = GeneralParam.GetString("CashDesk.DrawConfiguration" + CashDeskDrawBusinessLogic.GetCashDeskPostfij((Int32)ENUM_CASHDESK.DRAW_02), "TerminalGameResultLooserDrawScreenMessageLine2", String.Empty);
      PrizePlanData.ResultLooserScreenMessageLine3 = GeneralParam.GetString("CashDesk.DrawConfiguration" + CashDeskDrawBusinessLogic.GetCashDeskPostfij((Int32)ENUM_CASHDESK.DRAW_02), "TerminalGameResultLooserDrawScreenMessageLine3", String.Empty);
      PrizePlanData.TerminalGameTimeOut = GeneralParam.GetInt32("CashDesk.DrawConfiguration" + CashDeskDrawBusinessLogic.GetCashDeskPostfij((Int32)ENUM_CASHDESK.DRAW_02), "TerminalGameTimeout", Misc.DisplayTouchDefaultTimeout());
      PrizePlanData.Forced = GeneralParam.GetBoolean("CashDesk.DrawConfiguration" + CashDeskDrawBusinessLogic.GetCashDeskPostfij((Int32)ENUM_CASHDESK.DRAW_02), "TerminalGameFirstDrawScreenForceParticipateInDraw", false) && !GeneralParam.GetBoolean("CashDesk.DrawConfiguration.02", "ShowTheBuyDialog", false);
      PrizePlanData.IsWinner = IsWinner;
      PrizePlanData.AmountRePlayedDraw = AmountREPlayed;
      PrizePlanData.AmountRePlayedWon = AmountREWon;
      PrizePlanData.AmountNrPlayedWon = AmountNRWon;
      PrizePlanData.AmountTotalBalance = TotalBalance;
      PrizePlanData.PlaySessionId = PlaySessionId;
    }

    /// <summary>
    /// Promo prize plan: URL, name and timeout come from the game record, the rest from the played
    /// draws.
    /// </summary>
    private static void SetPrizePlanData_PromoGame(ref PrizePlanData PrizePlanData, Int64 GameId, Int64 PlaySessionId, Decimal TotalBalance, Decimal AmountREPlayed, Decimal AmountREWon, Decimal AmountNRWon, Boolean IsWinner)
    {
      PromoGame _promo_game = new PromoGame(GameId);

      PrizePlanData.TerminalGameUrl = _promo_game.GameURL;
      PrizePlanData.TerminalGameName = _promo_game.Name;
      PrizePlanData.TerminalGameTimeOut = _promo_game.TransferTimeOut;
      PrizePlanData.IsWinner = IsWinner;
      PrizePlanData.AmountRePlayedDraw = AmountREPlayed;
      PrizePlanData.AmountRePlayedWon = AmountREWon;
      PrizePlanData.AmountNrPlayedWon = AmountNRWon;
      PrizePlanData.AmountTotalBalance = TotalBalance;
      PrizePlanData.PlaySessionId = PlaySessionId;
    }

    /// <summary>
    /// Only REDEEMED and BOUGHT targets are handled; any other target is logged and reported as
    /// needing no update, which UpdatePromotionStatus turns into success.
    /// </summary>
    private static Boolean MustUpdateAccountPromotionStatus(ACCOUNT_PROMO_STATUS PromoType, PromoGame.GameType GameType)
    {
      switch (PromoType)
      {
        case ACCOUNT_PROMO_STATUS.REDEEMED:
          return MustUpdateAccountPromotionStatusToRedeemed(GameType);

        case ACCOUNT_PROMO_STATUS.BOUGHT:
          return MustUpdateAccountPromotionStatusToBought(GameType);

        default:
          Log.Message("Error on MustUpdateAccountPromotionStatus(). Invalid ACCOUNT_PROMO_STATUS.");
          return false;
      }
    }

    /// <summary>
    /// Writes ToType to the operation's account promotions that are in either the target or the
    /// from status, so already-moved promotions count again; success means exactly one row matched.
    /// Example: an operation with two such promotions updates both yet returns false.
    /// </summary>
    private static Boolean DB_UpdatePromotionStatus(Int64 OperationID, ACCOUNT_PROMO_STATUS FromType, ACCOUNT_PROMO_STATUS ToType, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      _sb = new StringBuilder();

      try
      {
        _sb.AppendLine(" UPDATE   ACCOUNT_PROMOTIONS                      ");
        _sb.AppendLine("    SET   ACP_STATUS = @pStatus                   ");
        _sb.AppendLine("  WHERE   ACP_OPERATION_ID = @pTdrId              ");
        _sb.AppendLine("    AND   ACP_STATUS IN (@pStatus, @pFromStatus)  ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = ToType;
          _cmd.Parameters.Add("@pFromStatus", SqlDbType.Int).Value = FromType;
          _cmd.Parameters.Add("@pTdrId", SqlDbType.BigInt).Value = OperationID;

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
    }

    /// <summary>
    /// Welcome games never change promotion status; every other type does, for both targets.
    /// </summary>
    private static Boolean MustUpdateAccountPromotionStatusToBought(PromoGame.GameType Type)
    {
      return Type != PromoGame.GameType.Welcome;
    }

    private static Boolean MustUpdateAccountPromotionStatusToRedeemed(PromoGame.GameType Type)
    {
      return Type != PromoGame.GameType.Welcome;
    }

    #region Manage Buy Play Gift and PlayReward

    /// <summary>
    /// Loads the gift, builds the player request and lets it carry out the purchase, which yields
    /// the operation id. ResponseCode stays WCP_RC_GIFT_CANT_CREATE when the request cannot be
    /// built and takes the request's own code when processing fails.
    /// </summary>
    private static Boolean ProcessGiftPlayerRequest(Int64 AccountId, Int32 AccountLevel, String TrackData, String Pin, String TerminalName, Int64 PromotionId, Int64 GiftId, Decimal GiftPrice, out Int64 OperationId, out WCP_ResponseCodes ResponseCode, out String ErrorMessage)
    {
      WCPPlayerRequestGift _req_player_gift;
      ArrayList _voucher_list;
      OperationId = 0;
      ErrorMessage = String.Empty;
      Ticket _ticket;
      Common.MultiPromos.PromoBalance _promo_balance_used;

      ResponseCode = WCP_ResponseCodes.WCP_RC_GIFT_CANT_CREATE;

      if (!GetGiftPlayerRequestInternal(AccountId, AccountLevel, TrackData, Pin, TerminalName, PromotionId, GiftId, GiftPrice, out _req_player_gift))
      {
        ErrorMessage = Resource.String("PROCESS_GIFT_REQUEST_ERROR_ON_PROCESS_BUY_PLAYPOINTS");
        string _msg = string.Format("AccountId={0}, TerminalName={1}, GiftId={2}, PromotionId={3}",
                                    AccountId, TerminalName, GiftId, PromotionId);
        Log.Message("Error on ProcessGiftPlayerRequest(). Can't get gift player request. " + _msg);
        return false;
      }

      if (!_req_player_gift.ProcessPlayerRequestGift(_req_player_gift, out _voucher_list, out _ticket, out _promo_balance_used, out OperationId, out ResponseCode))
      {
        // The failure text carries the response code through GetHashCode rather than a localized
        // message.
        ErrorMessage = "ERROR CODE: " + ResponseCode.GetHashCode();
        string _msg = string.Format("AccountId={0}, TerminalName={1}, GiftId={2}, PromotionId={3}",
                                    AccountId, TerminalName, GiftId, PromotionId);
        Log.Message("Error on ProcessGiftPlayerRequest(). Bad request ProcessPlayerRequestGift(). " + _msg);

        return false;
      }

      ResponseCode = WCP_ResponseCodes.WCP_RC_OK;
      return true;
    }

    /// <summary>
    /// Maps gift response codes to localized texts; OK and unlisted codes give an empty string, and
    /// cant-create, unknown user and invalid price share one text.
    /// </summary>
    private static String GetRequestGiftErrorMessageByResponseCode(WCP_ResponseCodes ResponseCode)
    {
      switch (ResponseCode)
      {
        case WCP_ResponseCodes.WCP_RC_OK:
          return String.Empty;
        case WCP_ResponseCodes.WCP_RC_GIFT_USER_WHITOUT_PIN:
          return Resource.String("PROCESS_GIFT_REQUEST_ERROR_ACCOUNT_NO_PIN");
        case WCP_ResponseCodes.WCP_RC_GIFT_USER_BLOCKED:
          return Resource.String("PROCESS_GIFT_REQUEST_ERROR_ACCOUNT_BLOCKED");
        case WCP_ResponseCodes.WCP_RC_GIFT_INVALID_PIN:
          return Resource.String("PROCESS_GIFT_REQUEST_ERROR_ACCOUNT_WRONG_PIN");
        case WCP_ResponseCodes.WCP_RC_GIFT_INVALID_CARD:
          return Resource.String("PROCESS_GIFT_REQUEST_ERROR_ACCOUNT_CARD_NOT_VALID");
        case WCP_ResponseCodes.WCP_RC_GIFT_CARD_ERROR:
          return Resource.String("PROCESS_GIFT_REQUEST_ERROR_CARD_ERROR");
        case WCP_ResponseCodes.WCP_RC_GIFT_NOT_ENOUGH_POINTS:
          return Resource.String("PROCESS_GIFT_REQUEST_ERROR_NOT_ENOUGH_POINTS");
        case WCP_ResponseCodes.WCP_RC_GIFT_NOT_AVAILABLE:
          return Resource.String("PROCESS_GIFT_REQUEST_ERROR_NOT_AVAILABLE");
        case WCP_ResponseCodes.WCP_RC_GIFT_NO_STOCK:
          return Resource.String("PROCESS_GIFT_REQUEST_ERROR_NOT_ENOUGH_STOCK");
        case WCP_ResponseCodes.WCP_RC_GIFT_CARD_HAS_NON_REDEEMABLE:
          return Resource.String("PROCESS_GIFT_REQUEST_ERROR_CARD_HAS_NON_REDEEMABLE");
        case WCP_ResponseCodes.WCP_RC_GIFT_NOT_ALLOWED:
          return Resource.String("PROCESS_GIFT_REQUEST_ERROR_NOT_ALLOWED_TO_REDEEM_POINTS");
        case WCP_ResponseCodes.WCP_RC_GIFT_NOT_ENABLED:
          return Resource.String("PROCESS_GIFT_REQUEST_ERROR_FUNCTIONALITY_NOT_ENABLED");
        case WCP_ResponseCodes.WCP_RC_GIFT_CANT_CREATE:
        case WCP_ResponseCodes.WCP_RC_GIFT_USER_NOT_EXISTS:
        case WCP_ResponseCodes.WCP_RC_GIFT_PRICE_INVALID:
          return Resource.String("PROCESS_GIFT_REQUEST_ERROR_ON_PROCESS_BUY_PLAYPOINTS");
        default:
          return String.Empty;
      }
    }

    /// <summary>
    /// Gets a PlayerRequestGift through a number of card and pin.
    /// </summary>
    /// <param name="CardNumber"></param>
    /// <param name="Pin"></param>
    /// <param name="PlayerRequest"></param>
    /// <returns></returns>
    private static Boolean GetGiftPlayerRequestInternal(Int64 AccountId, Int32 AccountLevel, String TrackData, String Pin, String TerminalName, Int64 PromotionId, Int64 GiftId, Decimal GiftPrice, out WCPPlayerRequestGift PlayerRequest)
    {
      PlayerRequest = null;
      try
      {
        Gift _gift = new Gift();
        // A gift that cannot be loaded for this account ends the request with false.
        if (!_gift.DB_GiftData(GiftId, AccountId))
        {
          string _msg = string.Format("AccountId={0}, TerminalName={1}, GiftId={2}, PromotionId={3}",
                                      AccountId, TerminalName, GiftId, PromotionId);
          Log.Message("Error on GetGiftPlayerRequestInternal(). Invalid Gift Id. " + _msg);
          return false;
        }

        // The request carries the gift's points times 100, the constant gift count, the account
        // and the terminal name.
        PlayerRequest = new WCPPlayerRequestGift(_gift.GiftId, TrackData, Pin, _gift.Points * 100, K_GIFTS_TO_PURCHASE,
                                                 AccountId, TerminalName, 0, null);
        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
      return false;
    }

    /// <summary>
    /// Insert a new operation in plays session -> account_operations
    /// Create terminal draw
    /// </summary>
    private static Boolean PlayRewardPromotionManager(OperationCode OperationCode, Int64 AccountId, Int64 PromotionId, Currency BetAmount, Currency PromotionAmount, Int64 GameId, PromoGame.GameType GameType, out Int64 OperationId, SqlTransaction SqlTrx)
    {
      // Creates the operation, links the account promotion to it, then writes the pending
      // recharge. The order matters: the operation id feeds the link, and the unique id returned
      // by the link is stored on the recharge so later reads can join it to ACCOUNT_PROMOTIONS.
      Int64 _unique_id;
      InsertOperationRequestDto _insert_operation_request_dto;

      // Insert new operation -> Account_operations
      _insert_operation_request_dto = CommonOperationsFactory.Create(0).Create(OperationCode, AccountId, PromotionId, BetAmount, PromotionAmount);
      ResponseDto<Int64> _result = InsertOperationFactory.GetOperationsController(Log.GetLogger()).OperationsBusinessLogic.InsertOperation(_insert_operation_request_dto, SqlTrx);
      // OperationId is copied before the success check, so it is returned even when the insert
      // failed.
      OperationId = _result.DataOut;
      if (!_result.Success)
      {
        string _msg = string.Format("AccountId={0}, PromotionId={1}, Type={2}, Price={3}",
                                    AccountId, PromotionId, GameType.ToString(), BetAmount);
        Log.Message("Error on PlayRewardPromotionManager(). Can't insert account operation. " + _msg);

        return false;
      }

      // Update AccountPromotion with the new operation id
      if (!new AccountPromotion().RelateAccountPromotionWithTerminalDraw(AccountId, PromotionId, OperationId, SqlTrx, out _unique_id))
      {
        string _msg = string.Format("AccountId={0}, PromotionId={1}, Type={2}, Price={3}",
                                    AccountId, PromotionId, GameType.ToString(), BetAmount);
        Log.Message("Error on PlayRewardPromotionManager(). Update AccountPromotion failed. " + _msg);

        return false;
      }

      // Insert into TerminalDrawRecharges
      if (!GenerateTerminalDrawRecharge(OperationId, AccountId, PromotionAmount, 0, BetAmount, GameId, GameType, _unique_id, SqlTrx))
      {
        string _msg = string.Format("AccountId={0}, PromotionId={1}, Type={2}, Price={3}",
                                    AccountId, PromotionId, GameType.ToString(), BetAmount);
        Log.Message("Error on PlayRewardPromotionManager(). Can't insert terminal draw recharge. " + _msg);

        return false;
      }

      return true;
    }

    public static Boolean ProcesRequest()
    {
      return true;
    }

    #endregion //Manage Buy Play Gift and PlayReward

    /// <summary>
    /// Apply the buffet when the account not exists GameId = 27 in table Terminal Draw Recharge. 
    /// </summary>
    /// <param name="AccountId"></param>
    /// <param name="RedeemableAmountToAdd"></param>
    /// <param name="SqlTrx"></param>
    /// <param name="BuffeteAmount"></param>
    /// <returns></returns>
    internal static Boolean ConditionallyApplyBuffet(Int64 AccountId, Currency RedeemableAmountToAdd, out Currency BuffeteAmount, SqlTransaction SqlTrx)
    {
      // Returns the buffet amount for a redeemable recharge. It is zero with success when buffet
      // draws are disabled, or when the account already has a recharge row or a terminal-draw
      // session today while Buffet.Draw.OnlyOne is on (default true); otherwise the range table
      // decides.
      BuffeteAmount = 0;

      // Check buffet draw enabled.
      if (!Misc.IsBuffetTerminalDrawEnabled())
      {
        return true;
      }

      if (CheckExistsTerminalDrawRechargeByAccountId(AccountId, SqlTrx) ||
          CheckExistsTerminalDrawPlaySessionByAccountId(AccountId, SqlTrx))
      {
        if (GeneralParam.GetBoolean("Cashier", "Buffet.Draw.OnlyOne", true))
        {
          return true;
        }
      }

      // A negative recharge, one below the first range or a malformed range makes this method
      // return false.
      if (!BuffetAmount(RedeemableAmountToAdd, out BuffeteAmount))
      {
        return false;
      }

      return true;

    }

    /// <summary>
    /// Walks the ranges in order, each written as minimum;amount. A range applies when the recharge
    /// reaches both its minimum and its amount; the walk stops at the first range that does not
    /// apply and keeps the last amount that did. With the built-in list, 250 passes 0;10, 100;15
    /// and 200;25, stops at 500;75 and yields 25; a recharge of 5 fails 0;10 and returns false.
    /// </summary>
    private static Boolean BuffetAmount(Currency Recharge, out Currency BuffetAmount)
   {
      BuffetAmount = 0.0m;
      Boolean _is_applied = false;

      // A negative recharge never gets a buffet.
      if ((Decimal)Recharge < 0)
        return false;

      String _ranges = GeneralParam.GetString("Cashier", "Buffet.Draw.Ranges");
      // An unset setting falls back to a built-in range list and logs a warning.
      if (String.IsNullOrEmpty(_ranges))
      {
        _ranges = "0;10|100;15|200;25|500;75|1000;100|5000;250";
        Log.Warning("Cashier.Buffet.Draw.Ranges not configured, take the defaults");
      }

      foreach (String _range in _ranges.Split(new String[] { "|" }, StringSplitOptions.RemoveEmptyEntries))
      {
        String[] _limit = _range.Split(new String[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

        // A malformed entry stops the walk and makes the method return false, even after earlier
        // ranges applied; BuffetAmount then keeps the last amount set.
        if (_limit.Length != 2)
        {
          _is_applied = false;
          break;
        }

        Decimal _min;
        Decimal _added;
        if (!Decimal.TryParse(_limit[0], out _min) || !Decimal.TryParse(_limit[1], out _added))
        {
          _is_applied = false;
          break;
        }

        // Both tests must hold: the recharge must reach the range minimum and also the amount the
        // range would add.
        if ((Decimal)Recharge >= _min && (Decimal)Recharge >= _added)
        {
          BuffetAmount = _added;
          _is_applied = true;
        }
        else
        {
          break;
        }
      }

      if (_is_applied)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Marks a terminal as connected for the current hour, keyed by the time truncated to the hour;
    /// for example 14:37 becomes 14:00 of the same day. An existing row for that hour and master id
    /// is updated; otherwise a row is inserted with the terminal as its own master, status 0 and
    /// connected 1.
    /// </summary>
    private static Boolean SetConnectedTerminal(Int64 TerminalId, SqlTransaction Trx)
    {
      DateTime _base_hour;

      DateTime _now;
      _now = WGDB.Now;
      _base_hour = new DateTime(_now.Year, _now.Month, _now.Day, _now.Hour, 0, 0);

      try
      {
        //Check if draw terminal is in TERMINALS_CONNECTED
        using (SqlCommand _cmd = new SqlCommand(   " update terminals_connected " 
                                                 + " set tc_connected = 1 " 
                                                 + " where tc_date=@pBaseHour "
                                                 + " and tc_master_id = @pTerminalId " , Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pBaseHour", SqlDbType.DateTime).Value = _base_hour;
          _cmd.Parameters.Add("@pTerminalID", SqlDbType.Int).Value = TerminalId;

          // A non-zero count means a row for this hour already existed and was updated.
          if (_cmd.ExecuteNonQuery() != 0)
          {
            return true; ;
          }
        }

        //If the draw terminal is not on TERMINALS_CONNECTED then insert it
        using (SqlCommand _cmd = new SqlCommand(" insert into terminals_connected" +
                                                "(tc_date, tc_terminal_id, tc_status, tc_connected, tc_master_id)" +
                                                " values(@pBaseHour,@pTerminalId,0,1,@pTerminalId) ", Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pBaseHour", SqlDbType.DateTime).Value = _base_hour;
          _cmd.Parameters.Add("@pTerminalID", SqlDbType.Int).Value = TerminalId;
          _cmd.ExecuteNonQuery();
          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Finds the terminal to draw on. When tablet assignment and tablet draws are enabled, a
    /// TerminalId of 0 picks a mobile-bank tablet by Position, and a non-zero TerminalId is read as
    /// a cashier id whose related tablet is looked up or created. Otherwise, or when that fails,
    /// the first terminal of TerminalType is used; with nothing found TerminalId becomes 0 and
    /// false is returned.
    /// </summary>
    public static Boolean GetDrawTerminalId(Int32 TerminalType, ref Int64 TerminalId, SqlTransaction Trx, int Position)
    {
      bool _check_terminal_status = false;
      try
      {
        //************************
        //TERMINAL GENERATION ONLY ANDROID
        //************************/
        if (CashDeskDraw.RelatedDeviceAssignTabletTerminal() && CashDeskDraw.IsDrawTabletEnabled())
        {
          _check_terminal_status = true;

          if (TerminalId == 0)
          {
            if (GetMobileBankAssignedTabletTerminal(TerminalType, ref TerminalId, Trx, Position))
            {
              return true;
            }
          }
          else if (GetCashierAssignedTabletTerminal(TerminalType, ref TerminalId, Trx))
          {
            return true;
          }
        }

        if (GetGenericDrawTerminal(TerminalType, ref TerminalId, Trx))
        {
          return true;
        }

        TerminalId = 0;
        return false;
      }
      finally
      {
        // Runs on every exit once the tablet branch was entered and a terminal id was found,
        // including when the generic fallback found it; the result of SetConnectedTerminal is
        // ignored.
        if (_check_terminal_status && TerminalId != 0)
        {
          SetConnectedTerminal(TerminalId, Trx);
        }

      }
    }

    /// <summary>
    /// Matches terminals whose draw device IP equals the related device IP of the cashier given in
    /// TerminalId, and replaces TerminalId with the first match. With none, a tablet terminal is
    /// created for the cashier through CreateTabletTerminal and the lookup is retried once with
    /// Create false, so it cannot recurse further.
    /// </summary>
    private static Boolean GetCashierAssignedTabletTerminal(Int32 TerminalType, ref Int64 TerminalId, SqlTransaction Trx, Boolean Create = true)
    {
      String _sql_term = 
                           @"SELECT        DBO.TERMINALS.TE_TERMINAL_ID, DBO.CASHIER_TERMINALS.CT_CASHIER_ID                                                                          " +
                           @"FROM        DBO.TERMINALS INNER JOIN  DBO.CASHIER_TERMINALS ON DBO.TERMINALS.TE_CASHIER_DRAW_DEVICE_IP = DBO.CASHIER_TERMINALS.CT_RELATED_DEVICE_IP   " +
                           @"WHERE        CT_CASHIER_ID = @pTerminalId                                                                                                             ";

      if (GetDrawTerminalId_Exec(_sql_term, TerminalType, ref TerminalId, Trx))
      {
        return true;
      }

      if (Create)
      {
        _sql_term = "exec dbo.CreateTabletTerminal '','', @pTerminalId";

        try
        {
          using (SqlCommand _cmd = new SqlCommand(_sql_term, Trx.Connection, Trx))
          {
            _cmd.Parameters.Add("@pTerminalId", SqlDbType.BigInt).Value = TerminalId;

            // The lookup is retried only when the procedure reports affected rows.
            if (_cmd.ExecuteNonQuery() != 0)
            {
              return GetCashierAssignedTabletTerminal((Int32)TerminalType, ref TerminalId, Trx, false);
            }
          }
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }
      }
      return false;
    }

    /// <summary>
    /// First tries mobile-bank terminals whose draw device IP no cashier terminal is related to,
    /// picking the entry at Position; if none qualify it falls back to the terminals already
    /// related to a cashier.
    /// </summary>
    private static Boolean GetMobileBankAssignedTabletTerminal(Int32 TerminalType, ref Int64 TerminalId, SqlTransaction Trx, int Position)
    {
      String _sql_not_in = "SELECT        DBO.TERMINALS.TE_TERMINAL_ID                                                                                                                  " +
                           "FROM        DBO.TERMINALS INNER JOIN  DBO.CASHIER_TERMINALS ON DBO.TERMINALS.TE_CASHIER_DRAW_DEVICE_IP = DBO.CASHIER_TERMINALS.CT_RELATED_DEVICE_IP  ";

      // Only active mobile-bank terminals whose draw device IP is set and non-empty qualify.
      String _sql_term = "SELECT TE_TERMINAL_ID                                            " +
                         "FROM TERMINALS                                                   " +
                         "WHERE NOT TE_TERMINAL_ID IN(" + _sql_not_in + ")            " +
                         "AND TE_TERMINAL_TYPE = " + (int)TerminalTypes.MOBILE_BANK_IMP + "      " +
                         "AND TE_CASHIER_DRAW_DEVICE_IP IS NOT NULL                      " +
                         "AND TE_CASHIER_DRAW_DEVICE_IP IS NOT NULL                      " +
                         "AND TE_CASHIER_DRAW_DEVICE_IP <> ''                            " +
                         "AND TE_ACTIVE = 1                                        ";


      if (GetDrawTerminalId_Exec(_sql_term, TerminalType, ref TerminalId, Trx, Position))
      {
        return true;
      }
      if (GetDrawTerminalId_Exec(_sql_not_in, TerminalType, ref TerminalId, Trx, Position))
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Fallback: the first terminal of the requested type, with no ordering given.
    /// </summary>
    private static Boolean GetGenericDrawTerminal(Int32 TerminalType, ref Int64 TerminalId, SqlTransaction Trx)
    {
      if (GetDrawTerminalId_Exec("SELECT TOP 1 TE_TERMINAL_ID FROM TERMINALS WHERE TE_TERMINAL_TYPE = @pTerminalType"
                                 , TerminalType, ref TerminalId, Trx))
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Returns the terminal id at zero-based Position in the result. If the result has fewer rows,
    /// the first row's id is kept and true is still returned. Example: ids 11, 12, 13 with Position
    /// 2 give 13, and with Position 5 give 11. No rows leave TerminalId unchanged and return false.
    /// </summary>
    private static Boolean GetDrawTerminalId_Exec(String SqlSentence, Int32 TerminalType, ref Int64 TerminalId, SqlTransaction Trx, int Position = 0)
    {
      int _pos = 0;
      try
      {
        using (SqlCommand _cmd = new SqlCommand(SqlSentence, Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pTerminalType", SqlDbType.Int).Value = TerminalType;
          // Both parameters are bound for every query; a query that does not use one of them
          // ignores it.
          _cmd.Parameters.Add("@pTerminalID", SqlDbType.Int).Value = TerminalId;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            if (_reader.Read())
            {
              TerminalId = _reader.GetInt32(0);
              if (Position == 0)
              {
                return true;
              }
              while (_reader.Read())
              {
                _pos++;
                if (_pos == Position)
                {
                  TerminalId = _reader.GetInt32(0);
                  return true;
                }
              }
              return true;
            }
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
    /// A purchase needs a recharge row for PlayReward and PlayPoint, and also for PlayCash unless
    /// PlayCash runs automatically.
    /// </summary>
    private Boolean MustInsertTerminalDrawRecharge(List<PromoGame> GameParams)
    {
      if (Promotion.ExecutePlayCashAutomatically())
      {
        return CheckAccountTerminalInSession() && (GameParams.GetGameType() == PromoGame.GameType.PlayReward || GameParams.GetGameType() == PromoGame.GameType.PlayPoint);
      }
      else
      {
        return CheckAccountTerminalInSession() && (GameParams.GetGameType() == PromoGame.GameType.PlayReward || GameParams.GetGameType() == PromoGame.GameType.PlayPoint || GameParams.GetGameType() == PromoGame.GameType.PlayCash);
      }
    }

    /// <summary>
    /// Always true, so MustInsertTerminalDrawRecharge depends only on the game type.
    /// </summary>
    public Boolean CheckAccountTerminalInSession()
    {
      return true;
    }

    /// <summary>
    /// Buys a play-point game for the account behind the gift's track data. The account id is
    /// looked up in its own transaction, which is not committed; the purchase then goes through
    /// AddTerminalDrawRecharge_InSession as PlayPoint with the gift id and price.
    /// </summary>
    public Boolean PlayDrawInsert_PlayPoint(WCPPlayerRequestGift PlayerGift, out Int64 operationId, out WCP_ResponseCodes ResponseCode, out String ErrorMessage)
    {
      operationId = 0;
      ResponseCode = WCP_ResponseCodes.WCP_RC_GIFT_CANT_CREATE;
      ErrorMessage = string.Empty;

      try
      { 
        PromoGame _promo_game;
        Int32 _level;
        Int64 _account_id = 0;

        using (DB_TRX _db_trx = new DB_TRX())
        {
          var _result = _accountsController.AccountsBusinessLogic.GetAccountIdFromExternalTrackData(PlayerGift.TrackData, _db_trx.SqlTransaction);
          // On lookup failure the method continues with account id 0, and the message set here is
          // replaced by the out ErrorMessage of AddTerminalDrawRecharge_InSession.
          if(!_result.Success)
          {
            ErrorMessage = "PlayDrawInsert_PlayPoint(): Error on get AccountId. TrackData=" + PlayerGift.TrackData;
          }
          else
          {
            _account_id = _result.DataOut;
          }
        }

        // The holder level is read for the account resolved above.
        _level = Accounts.GetAccountHolderLevel(_account_id);

        _promo_game = new PromoGame(PlayerGift.DrawId);
        _promo_game.Type = PromoGame.GameType.PlayPoint;
        _promo_game.GiftId = PlayerGift.GiftId;
        // The gift price is divided by 100 to get the game price passed on.
        _promo_game.Price = PlayerGift.GiftPrice / 100;

        if(!AddTerminalDrawRecharge_InSession(GetPlayDrawOperationCode(_promo_game.Type), 
                                               _account_id, 
                                               _level, 
                                               PlayerGift.TrackData, 
                                               PlayerGift.PlayerPin, 
                                               PlayerGift.TerminalName,
                                               _promo_game.PromotionId,
                                               _promo_game.Id, 
                                               _promo_game.GiftId, 
                                               _promo_game.Price, 
                                               _promo_game.NetPrize, 
                                               _promo_game.Type, 
                                               out operationId,
                                               out ResponseCode,
                                               out ErrorMessage))
        {

          // A generic message is built only when the inner call left none.
          if (String.IsNullOrEmpty(ErrorMessage))
          {
            string _msg = string.Format("AccountId={0}, TerminalName={1}, GiftId={2}, PromotionId={3}, Type={4}, Price={5}",
                                        _account_id, PlayerGift.TerminalName, _promo_game.GiftId, _promo_game.PromotionId,
                                        _promo_game.Type.ToString(), _promo_game.Price);
            ErrorMessage = "PlayDrawInsert_PlayPoint(): Error adding the terminal draw recharge. " + _msg;
            Log.Error(ErrorMessage);
          }

          return false;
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
    /// Buys a promo game for a known account. The game type comes from the game record and the
    /// promotion id from the caller; track data, PIN and terminal name are passed empty.
    /// </summary>
    public Boolean PlayDrawInsert_PromoGame(Int64 PromotionId, Int64 PromoGameId, Int64 AccountId, String PlayerPin, out Int64 operationId, out WCP_ResponseCodes ResponseCode, out String ErrorMessage)
    {
      operationId = 0;
      ResponseCode = WCP_ResponseCodes.WCP_RC_GIFT_CANT_CREATE;
      ErrorMessage = string.Empty;

      try
      {
        PromoGame _promo_game;
        Int32 _level;
        Int64 _account_id = 0;

        _account_id = AccountId;
        _level = Accounts.GetAccountHolderLevel(_account_id);

        _promo_game = new PromoGame(PromoGameId);
        // The caller's promotion id replaces the one on the game record.
        _promo_game.PromotionId = PromotionId;
        if (!AddTerminalDrawRecharge_InSession(GetPlayDrawOperationCode(_promo_game.Type),
                                               _account_id,
                                               _level,
                                               String.Empty,
                                               String.Empty,
                                               String.Empty,
                                               _promo_game.PromotionId,
                                               _promo_game.Id,
                                               _promo_game.GiftId,
                                               _promo_game.Price,
                                               _promo_game.NetPrize,
                                               _promo_game.Type,
                                               out operationId,
                                               out ResponseCode,
                                               out ErrorMessage))
        {
          // OK with a false return is the PlayCash-runs-automatically case, reported with a
          // success-style message while the method still returns false.
          if (ResponseCode == WCP_ResponseCodes.WCP_RC_OK)
          {
            ErrorMessage = "Data was retrieved successfully";
          }
          else if (String.IsNullOrEmpty(ErrorMessage))
          {
            string _msg = string.Format("AccountId={0}, GiftId={1}, PromotionId={2}, Type={3}, Price={4}",
                                        _account_id, _promo_game.GiftId, _promo_game.PromotionId,
                                        _promo_game.Type.ToString(), _promo_game.Price);
            ErrorMessage = "PlayDrawInsert_PromoGame(): Error adding the terminal draw recharge. " + _msg;
            Log.Error(ErrorMessage);
          }

          return false;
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
    /// Maps a game type to its purchase operation code; Welcome and any unlisted type log an error
    /// and give OperationCode.NULL.
    /// </summary>
    private OperationCode GetPlayDrawOperationCode(PromoGame.GameType type)
    {
      switch (type)
      {
        case PromoGame.GameType.PlayCash:
          return OperationCode.PLAY_CASH_BUY;
        case PromoGame.GameType.PlayReward:
          return OperationCode.PLAY_REWARD_BUY;
        case PromoGame.GameType.PlayPoint:
          return OperationCode.PLAY_POINTS_BUY;
        default:
          Log.Error("Error on GetPlayDrawBuyController(): Unknown GameType (" + type.ToString() + ".");
          return OperationCode.NULL;
      }
    }
  }
}
