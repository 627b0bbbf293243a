/*
 * Decides whether a player account may play a points-based bonus game on a terminal, draws a prize
 * for a chosen bet, and books the outcome. IsPlayerAllowedManagement loads the terminal
 * assignment, the account card, the redemption-points balance and the game configuration.
 * IsPlayerAllowed then applies the status, date, schedule, points, gender, level and limit filters
 * and fills four bet-amount slots. DrawManagement rechecks the daily and monthly limits for the
 * chosen bet and draws one prize category from the game's piramidation rows. SaveGameResult takes
 * a process entity of the type DrawManagement returns, and reads account, terminal and game ids
 * from it that the draw itself does not set. It adjusts the points bucket, writes movements, the
 * result row and the player's bet totals, and commits only when every step succeeds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Buckets.Application.BusinessLayer.Dtos;
using Bralavia.Buckets.Application.Controllers;
using Bralavia.Buckets.Application.Controllers.Interfaces;
using Bralavia.Constants.Legacy.CashDeskDraw;
using Bralavia.Constants.Legacy;
using Bralavia.Constants.Legacy.Buckets;
using Bralavia.Database;
using Bralavia.Logger;
using Bralavia.Operations.Application.BusinessLayer.Operations.Factory;
using Bralavia.Operations.Application.BusinessLayer.Operations.Factory.Interface;
using Bralavia.Operations.Application.Controllers.Interfaces;

namespace WELVOLIA.CommonA.BonusingGames
{
  /// <summary>
  /// Declares only static methods and holds no fields. State passes between methods through the
  /// response and process entities and through the SqlTransaction each public entry point opens.
  /// </summary>
  public class BonusingGames : WELVOLIA.Common.BonusingGames.BonusingGames
  {
    /// <summary>
    /// Returns Play only when IsPlayerAllowed passes every filter. OK, MinPointsRequired,
    /// InvalidGenderLevel, BetLimitReached and GameDeactivated give the reason a game is not
    /// offered, and ErrorInProcess reports a failed lookup. GameAmountsResponse is written in
    /// place: BalanceAmount, BetMessage and the amount slots.
    /// </summary>
    public static ResponseMessageGetAmounts IsPlayerAllowedManagement(Int64 AccountId, Int64 GameId, Int32 TerminalId,
                                                                      WELVOLIA.Common.BonusingGames.Persistence.BonusingGamesGetAmountsResponse GameAmountsResponse)
    {
      WELVOLIA.Common.BonusingGames.Persistence.BonusingGamesGameEntity _GameData;
      WELVOLIA.Common.CardData _CardInfo = new WELVOLIA.Common.CardData();
      try
      {
        // Every lookup below shares this transaction, which is never committed in this method.
        using (DB_TRX _DbTrx = new DB_TRX())
        {
          //If Bonusing game is enable in this Terminal if isn't enabled => Not Allow
          if (!IsBonusingGamesTerminalEnabled(TerminalId, GameId, _DbTrx.SqlTransaction, out Boolean _Enabled))
          {
            // A false return here means the query itself failed. A terminal that is simply not
            // linked to the game comes back as true with _Enabled false and is handled next.
            Log.Error(String.Format("BonusingGames Error: IsPlayerAllowedManagement()=>IsBonusingGamesTerminalEnabled(). AccountId: {0}; GameId:{1}; TerminalId:{2}",
              AccountId.ToString(), GameId.ToString(), TerminalId.ToString()));
            return ResponseMessageGetAmounts.ErrorInProcess;
          }

          if (_Enabled == false)
          {
            return ResponseMessageGetAmounts.GameDeactivated;
          }

          // Get Account Data
          if (!WELVOLIA.Common.CardData.DB_CardGetAllData(AccountId, _CardInfo, false, _DbTrx.SqlTransaction))
          {
            Log.Error(String.Format("BonusingGames Error: IsPlayerAllowedManagement()=>DB_CardGetAllData(). AccountId: {0}; GameId:{1}; TerminalId:{2}", AccountId.ToString(),
              GameId.ToString(), TerminalId.ToString()));
            return ResponseMessageGetAmounts.ErrorInProcess;
          }

          // Get Redemeption points 
          decimal _Result;
          // The balance is read for the account id that DB_CardGetAllData loaded into _CardInfo,
          // not directly from the AccountId argument.
          if (!WELVOLIA.Common.AccountImportPoints.DB_GetAccountBucket(_CardInfo.AccountId, BucketId.RedemptionPoints, out _Result, _DbTrx.SqlTransaction))
          {
            Log.Error(String.Format("BonusingGames Error: IsPlayerAllowedManagement()=>DB_GetAccountBucket(). AccountId: {0}; GameId:{1}; TerminalId:{2}", AccountId.ToString(),
              GameId.ToString(), TerminalId.ToString()));
            return ResponseMessageGetAmounts.ErrorInProcess;
          }

          // The balance is truncated, not rounded, for display: 123.75 points is reported as 123.
          // The untruncated _Result is what the filters in IsPlayerAllowed compare against.
          GameAmountsResponse.BalanceAmount = (Int64)Math.Truncate(_Result);

          // Get Game Data
          if (!GetGameData(GameId, _DbTrx.SqlTransaction, out _GameData))
          {
            Log.Error(String.Format("BonusingGames Error: IsPlayerAllowedManagement()=>GetGameData(). AccountId: {0}; GameId:{1}; TerminalId:{2}", AccountId.ToString(),
              GameId.ToString(), TerminalId.ToString()));
            return ResponseMessageGetAmounts.ErrorInProcess;
          }

          GameAmountsResponse.BetMessage = _GameData.BetMessage;

          // The finally block below still runs after this return and fills zero slots if no filter
          // got as far as FillBetAmounts.
          return IsPlayerAllowed(_GameData, _CardInfo, TerminalId, _Result, GameAmountsResponse, _DbTrx.SqlTransaction);
        }
      }
      catch (Exception _ex)
      {
        // An exception falls through to the final return of OK, so the caller sees the game as not
        // playable rather than as an error.
        Log.Exception(_ex);
      }
      finally
      {
        // Runs on every exit path, early returns included. If nothing has been added to the
        // amounts list, it gets four zero entries so the client receives the usual four slots.
        if (GameAmountsResponse.AmountsEntity.Amounts.Count == 0)
        {
          InitializeAmounts(GameAmountsResponse.AmountsEntity);
        }
      }

      return ResponseMessageGetAmounts.OK;
    }

    /// <summary>
    /// Applies the filters in a fixed order and stops at the first that fails. A disabled game, a
    /// time outside the date window and a time outside the schedule all return OK, the same value
    /// an exception produces. Only getting through every check yields Play.
    /// </summary>
    private static ResponseMessageGetAmounts IsPlayerAllowed(WELVOLIA.Common.BonusingGames.Persistence.BonusingGamesGameEntity GameData, WELVOLIA.Common.CardData CardInfo,
                                                             Int32 TerminalId, Decimal CurrentRedeemptionPoints,
                                                             WELVOLIA.Common.BonusingGames.Persistence.BonusingGamesGetAmountsResponse GameAmountsResponse, SqlTransaction Trx)
    {
      try
      {
        // Used only for the date window; IsSchedulerEnabled reads WGDB.Now again on its own.
        DateTime _now = WGDB.Now;

        // Check Disabled
        if (GameData.Status == 0)
        {
          return ResponseMessageGetAmounts.OK;
        }

        // 0. Range of date is not allowed, not play
        if (_now < GameData.DateStart || _now > GameData.DateFinish)
        {
          return ResponseMessageGetAmounts.OK;
        }

        // 1. Check Schedule
        if (!IsSchedulerEnabled(GameData))
        {
          return ResponseMessageGetAmounts.OK;
        }

        // 2. Min points
        if ((GameData.MinPoints > 0 && CurrentRedeemptionPoints < GameData.MinPoints) || CurrentRedeemptionPoints <= 0)
        {
          return ResponseMessageGetAmounts.MinPointsRequired;
        }

        // 3. Gender
        if (!Misc.IsGenderAllowed(CardInfo.PlayerTracking.HolderGender, (Bralavia.Constants.Legacy.Draws.DrawGenderFilter)GameData.GenderFilter))
        {
          return ResponseMessageGetAmounts.InvalidGenderLevel;
        }

        // 6 Holder level
        if (!Misc.IsLevelAllowed(CardInfo.PlayerTracking.CardLevel, GameData.LevelFilter))
        {
          return ResponseMessageGetAmounts.InvalidGenderLevel;
        }

        // 7 Get Limits by account
        WELVOLIA.Common.BonusingGames.Persistence.BonusingGamesAccountLimitsEntity _AccountLimits;
        // Read with the flag false here, while DrawManagement passes true. The entity supplies the
        // WorkingDayLimit and MonthLimit figures that the following checks add each bet amount to.
        if (!WELVOLIA.Common.BonusingGames.BonusingGamesLimits.GetLimitsByAccount(CardInfo.AccountId, GameData.GameId, Trx, false, out _AccountLimits))
        {
          Log.Error(String.Format("BonusingGames Error: IsPlayerAllowedManagement()=>GetLimitsByAccount(). AccountId: {0}; GameId:{1}; TerminalId:{2}", CardInfo.AccountId.ToString(),
            GameData.GameId.ToString(), TerminalId.ToString()));
          return ResponseMessageGetAmounts.ErrorInProcess;
        }

        //8. Prize Filter... 
        if (!IsEnoughPointsForPlaying(CurrentRedeemptionPoints, GameData, GameAmountsResponse.AmountsEntity))
        {
          // Reached only when every one of the four configured bet amounts is larger than the
          // balance.
          return ResponseMessageGetAmounts.MinPointsRequired;
        }

        // Continues when at least one bet amount still fits both the daily and the monthly totals.
        // As in DrawManagement, a limit of 0 means no limit.
        if (!IsBetLimitReached(CurrentRedeemptionPoints, GameData, GameAmountsResponse.AmountsEntity, _AccountLimits))
        {
          return ResponseMessageGetAmounts.BetLimitReached;
        }

        // Rebuilds the four slots with a per-slot playable flag. It repeats the balance and limit
        // tests slot by slot, so individual slots can be flagged 0 even though the game as a whole
        // passed.
        if (!FillBetAmounts(GameData, GameAmountsResponse.AmountsEntity, _AccountLimits, CurrentRedeemptionPoints))
        {
          Log.Error(String.Format("BonusingGames Error: IsPlayerAllowedManagement()=>FillBetAmounts(). AccountId: {0}; GameId:{1}; TerminalId:{2}", CardInfo.AccountId.ToString(),
            GameData.GameId.ToString(), TerminalId.ToString()));
          return ResponseMessageGetAmounts.ErrorInProcess;
        }

        //If Account is not on DB. insert in 0 values.
        if (!WELVOLIA.Common.BonusingGames.BonusingGamesLimits.InitLimitsByPlayerDB(CardInfo.AccountId, GameData.GameId))
        {
          Log.Error(String.Format("BonusingGames Error: IsPlayerAllowedManagement()=>InitLimitsByPlayerDB(). AccountId: {0}; GameId:{1}; TerminalId:{2}", CardInfo.AccountId.ToString(),
            GameData.GameId.ToString(), TerminalId.ToString()));
          return ResponseMessageGetAmounts.ErrorInProcess;
        }

        // Play is returned only after the slots are filled and InitLimitsByPlayerDB has succeeded.
        // That call is made without the transaction the other lookups use.
        return ResponseMessageGetAmounts.Play;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      // Also the result when any step above throws.
      return ResponseMessageGetAmounts.OK;
    }

    /// <summary>
    /// Runs the game-data stored procedure, which must return two result sets: the game row and at
    /// least one piramidation row. Either set being empty, or missing, gives false.
    /// </summary>
    private static Boolean GetGameData(Int64 GameId, SqlTransaction Trx,
                                                          out WELVOLIA.Common.BonusingGames.Persistence.BonusingGamesGameEntity GameData)
    {
      // Created before the try so the out parameter is set on every path. On a false return it may
      // be partly filled.
      GameData = new WELVOLIA.Common.BonusingGames.Persistence.BonusingGamesGameEntity();
      try
      {
        String _provider_list_xml;
        DataSet _ds;
        
        _ds = new DataSet();

        using (SqlCommand _sql_cmd = new SqlCommand("sp_BONUSING_GAMES_GetGameData", Trx.Connection, Trx))
        {
          _sql_cmd.CommandType = CommandType.StoredProcedure;
          _sql_cmd.Parameters.Add("@pGameId", SqlDbType.BigInt).Value = GameId;
          // Execute and retrieve rows
          using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_cmd))
          {
            _sql_da.Fill(_ds);
          }

          if (_ds.Tables[0].Rows.Count == 0 || _ds.Tables[1].Rows.Count == 0)
          {
            return false;
          }

          // Every field is read by column position from the first row of the first set. A column
          // whose type differs from its cast, or a NULL in a column read without IsNull, throws
          // and makes the method return false.
          foreach (DataRow _row in _ds.Tables[0].Rows)
          {
            GameData.GameId = (Int64)_ds.Tables[0].Rows[0][0];
            GameData.Name = !_ds.Tables[0].Rows[0].IsNull(1) ? (String)_ds.Tables[0].Rows[0][1] : String.Empty;
            GameData.Description = !_ds.Tables[0].Rows[0].IsNull(2) ? (String)_ds.Tables[0].Rows[0][2] : String.Empty;
            GameData.Status = (Int32)_ds.Tables[0].Rows[0][3];
            GameData.Type = (Int32)_ds.Tables[0].Rows[0][4];
            GameData.DateStart = (DateTime)_ds.Tables[0].Rows[0][5];
            GameData.DateFinish = (DateTime)_ds.Tables[0].Rows[0][6];
            GameData.ScheduleWeekday = (Int32)_ds.Tables[0].Rows[0][7];
            GameData.Schedule1TimeFrom = (Int32)_ds.Tables[0].Rows[0][8];
            GameData.Schedule1TimeTo = (Int32)_ds.Tables[0].Rows[0][9];
            GameData.Schedule2Enabled = (Boolean)_ds.Tables[0].Rows[0][10];
            GameData.Schedule2TimeFrom = (Int32)_ds.Tables[0].Rows[0][11];
            GameData.Schedule2TimeTo = (Int32)_ds.Tables[0].Rows[0][12];
            GameData.MinPoints = (Decimal)_ds.Tables[0].Rows[0][13];
            _provider_list_xml = !_ds.Tables[0].Rows[0].IsNull(14) ? (String)_ds.Tables[0].Rows[0][14] : String.Empty;
            // ProviderList is replaced only when the XML text is non-empty; otherwise it keeps the
            // entity's default.
            if (!String.IsNullOrEmpty(_provider_list_xml))
            {
              GameData.ProviderList = new WELVOLIA.Common.ProviderList();
              GameData.ProviderList.FromXml(_provider_list_xml);
            }

            GameData.GenderFilter = (Int32)_ds.Tables[0].Rows[0][15];
            GameData.LevelFilter = (Int32)_ds.Tables[0].Rows[0][16];
            // A NULL limit becomes 0, which the amounts checks and DrawManagement treat as no
            // limit.
            GameData.DailyLimit = !_ds.Tables[0].Rows[0].IsNull(17) ? (Decimal)_ds.Tables[0].Rows[0][17] : 0;
            GameData.MonthlyLimit = !_ds.Tables[0].Rows[0].IsNull(18) ? (Decimal)_ds.Tables[0].Rows[0][18] : 0;
            // Bet amounts arrive as decimals and are cast to whole numbers, dropping any fraction:
            // 10.90 becomes 10. A NULL slot becomes 0, which FillBetAmounts never marks as
            // playable.
            GameData.BetAmount1 = !_ds.Tables[0].Rows[0].IsNull(19) ? (Int64)(Decimal)_ds.Tables[0].Rows[0][19] : 0;
            GameData.BetAmount2 = !_ds.Tables[0].Rows[0].IsNull(20) ? (Int64)(Decimal)_ds.Tables[0].Rows[0][20] : 0;
            GameData.BetAmount3 = !_ds.Tables[0].Rows[0].IsNull(21) ? (Int64)(Decimal)_ds.Tables[0].Rows[0][21] : 0;
            GameData.BetAmount4 = !_ds.Tables[0].Rows[0].IsNull(22) ? (Int64)(Decimal)_ds.Tables[0].Rows[0][22] : 0;
            GameData.BetMessage = !_ds.Tables[0].Rows[0].IsNull(23) ? (String)_ds.Tables[0].Rows[0][23] : String.Empty;
          }

          foreach (DataRow _dtr in _ds.Tables[1].Rows)
          {
            // Each row of the second set becomes one piramidation entry, built from columns 4, 5,
            // 3 and 1 in that order. GetListPrizeCategories later turns these entries into the
            // draw's prize categories.
            WELVOLIA.Common.BonusingGames.Persistence.BonusingGamesGamePiramidiationEntity _piramidation_entity =
              new WELVOLIA.Common.BonusingGames.Persistence.BonusingGamesGamePiramidiationEntity((Decimal)_dtr[4],
                                                                                             (Decimal)_dtr[5],
                                                                                             (Decimal)_dtr[3],
                                                                                             (Int32)_dtr[1]);
            GameData.PiramidationConfig.Add(_piramidation_entity);
          }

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
    /// The return value reports whether the query ran. Enabled reports whether TERMINAL_GROUPS
    /// holds a row linking this terminal to this game under element type 15.
    /// </summary>
    public static Boolean IsBonusingGamesTerminalEnabled(Int32 TerminalId, Int64 GameId, SqlTransaction Trx, out Boolean Enabled)
    {
      Enabled = false;
      try
      {

        StringBuilder _sb = new StringBuilder();

        _sb.AppendLine(" SELECT   TG_TERMINAL_ID                  ");
        _sb.AppendLine("   FROM   TERMINAL_GROUPS                 ");
        _sb.AppendLine("  WHERE   TG_ELEMENT_TYPE = @pElementType ");
        _sb.AppendLine("    AND   TG_TERMINAL_ID  = @pTerminalId  ");
        _sb.AppendLine("    AND   TG_ELEMENT_ID  = @pGameId  ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pElementType", SqlDbType.Int).Value = 15;
          _cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
          _cmd.Parameters.Add("@pGameId", SqlDbType.Int).Value = GameId;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            // Only the presence of a matching row matters; the selected value is never read.
            if (_reader.Read())
            {
              Enabled = true;
            }

            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      // Reached only when the query throws; Enabled then stays false.
      return false;
    }

    /// <summary>
    /// Resets the list to four entries, each with amount 0 and flag 0. This is the same shape
    /// FillBetAmounts produces, so a rejected player still gets four slots.
    /// </summary>
    private static void InitializeAmounts(WELVOLIA.Common.BonusingGames.Persistence.BonusingGamesAmountsEntity GameAmountsData)
    {
      GameAmountsData.Amounts.Clear();
      GameAmountsData.AddAmount(new WELVOLIA.Common.BonusingGames.Persistence.AmountsData(0, 0));
      GameAmountsData.AddAmount(new WELVOLIA.Common.BonusingGames.Persistence.AmountsData(0, 0));
      GameAmountsData.AddAmount(new WELVOLIA.Common.BonusingGames.Persistence.AmountsData(0, 0));
      GameAmountsData.AddAmount(new WELVOLIA.Common.BonusingGames.Persistence.AmountsData(0, 0));
    }

    /// <summary>
    /// Clears the list and adds one entry per slot in order 1 to 4, each with its configured amount
    /// and a flag of 1 when that bet could be placed now. A slot qualifies when its amount is
    /// positive and the balance covers it. Adding it to the account's daily and monthly figures
    /// must also stay within each limit, where a limit of 0 or less means none.
    /// </summary>
    private static Boolean FillBetAmounts(WELVOLIA.Common.BonusingGames.Persistence.BonusingGamesGameEntity GameData, WELVOLIA.Common.BonusingGames.Persistence.BonusingGamesAmountsEntity GameAmountsData,
                                             WELVOLIA.Common.BonusingGames.Persistence.BonusingGamesAccountLimitsEntity AccountLimits, Decimal AccountRedeemptionPoints)
    {
      try
      {
        GameAmountsData.Amounts.Clear();
        // Example: DailyLimit 500, WorkingDayLimit 450, balance 1000. A 100 bet reaches 550 and
        // gets flag 0. A 50 bet reaches exactly 500 and gets flag 1, because this comparison is
        // inclusive.
        Boolean _can_play_bet = GameData.BetAmount1 > 0 && AccountRedeemptionPoints >= GameData.BetAmount1 && (GameData.DailyLimit <= 0 || (AccountLimits.WorkingDayLimit + GameData.BetAmount1) <= GameData.DailyLimit) && (GameData.MonthlyLimit <= 0 || (AccountLimits.MonthLimit + GameData.BetAmount1) <= GameData.MonthlyLimit);
        GameAmountsData.Amounts.Add(new WELVOLIA.Common.BonusingGames.Persistence.AmountsData(GameData.BetAmount1, _can_play_bet ? 1 : 0));

        _can_play_bet = GameData.BetAmount2 > 0 && AccountRedeemptionPoints >= GameData.BetAmount2 && (GameData.DailyLimit <= 0 || (AccountLimits.WorkingDayLimit + GameData.BetAmount2) <= GameData.DailyLimit) && (GameData.MonthlyLimit <= 0 || (AccountLimits.MonthLimit + GameData.BetAmount2) <= GameData.MonthlyLimit);
        GameAmountsData.Amounts.Add(new WELVOLIA.Common.BonusingGames.Persistence.AmountsData(GameData.BetAmount2, _can_play_bet ? 1 : 0));

        _can_play_bet = GameData.BetAmount3 > 0 && AccountRedeemptionPoints >= GameData.BetAmount3 && (GameData.DailyLimit <= 0 || (AccountLimits.WorkingDayLimit + GameData.BetAmount3) <= GameData.DailyLimit) && (GameData.MonthlyLimit <= 0 || (AccountLimits.MonthLimit + GameData.BetAmount3) <= GameData.MonthlyLimit);
        GameAmountsData.Amounts.Add(new WELVOLIA.Common.BonusingGames.Persistence.AmountsData(GameData.BetAmount3, _can_play_bet ? 1 : 0));

        _can_play_bet = GameData.BetAmount4 > 0 && AccountRedeemptionPoints >= GameData.BetAmount4 && (GameData.DailyLimit <= 0 || (AccountLimits.WorkingDayLimit + GameData.BetAmount4) <= GameData.DailyLimit) && (GameData.MonthlyLimit <= 0 || (AccountLimits.MonthLimit + GameData.BetAmount4) <= GameData.MonthlyLimit);
        GameAmountsData.Amounts.Add(new WELVOLIA.Common.BonusingGames.Persistence.AmountsData(GameData.BetAmount4, _can_play_bet ? 1 : 0));

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Returns false only when all four bet amounts exceed the balance. A slot configured as 0
    /// never exceeds it, so balance 50 with bets 100, 200, 0, 0 passes this check, and
    /// FillBetAmounts then flags every slot 0.
    /// </summary>
    private static Boolean IsEnoughPointsForPlaying(Decimal AccountRedeemptionPoints, WELVOLIA.Common.BonusingGames.Persistence.BonusingGamesGameEntity GameData, WELVOLIA.Common.BonusingGames.Persistence.BonusingGamesAmountsEntity GameAmountsData)
    {
      try
      {
        if ((Decimal)GameData.BetAmount1 > AccountRedeemptionPoints
            && (Decimal)GameData.BetAmount2 > AccountRedeemptionPoints
            && (Decimal)GameData.BetAmount3 > AccountRedeemptionPoints
            && (Decimal)GameData.BetAmount4 > AccountRedeemptionPoints)
        {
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
    /// Tests the slots in order and stops at the first that fits both limits; a limit of 0 or less
    /// is skipped. Example: DailyLimit 300, WorkingDayLimit 280, no monthly limit, bets 50, 100,
    /// 20, 200. Slot 1 reaches 330 and slot 2 reaches 380, both over, but slot 3 reaches exactly
    /// 300, which is not over, so true is returned. Unlike FillBetAmounts, it ignores the balance
    /// and whether a slot is 0.
    /// </summary>
    private static Boolean IsBetLimitReached(Decimal AccountRedeemptionPoints, WELVOLIA.Common.BonusingGames.Persistence.BonusingGamesGameEntity GameData, WELVOLIA.Common.BonusingGames.Persistence.BonusingGamesAmountsEntity GameAmountsData,
                                               WELVOLIA.Common.BonusingGames.Persistence.BonusingGamesAccountLimitsEntity AccountLimits)
    {
      try
      {
        // Bet1
        if ((GameData.DailyLimit > 0 && (AccountLimits.WorkingDayLimit + GameData.BetAmount1) > GameData.DailyLimit) || (GameData.MonthlyLimit > 0 && (AccountLimits.MonthLimit + GameData.BetAmount1) > GameData.MonthlyLimit))
        {
          // Bet2        
          if ((GameData.DailyLimit > 0 && (AccountLimits.WorkingDayLimit + GameData.BetAmount2) > GameData.DailyLimit) || (GameData.MonthlyLimit > 0 && (AccountLimits.MonthLimit + GameData.BetAmount2) > GameData.MonthlyLimit))
          {
            // Bet3
            if ((GameData.DailyLimit > 0 && (AccountLimits.WorkingDayLimit + GameData.BetAmount3) > GameData.DailyLimit) || (GameData.MonthlyLimit > 0 && (AccountLimits.MonthLimit + GameData.BetAmount3) > GameData.MonthlyLimit))
            {
              // Bet4
              if ((GameData.DailyLimit > 0 && (AccountLimits.WorkingDayLimit + GameData.BetAmount4) > GameData.DailyLimit) || (GameData.MonthlyLimit > 0 && (AccountLimits.MonthLimit + GameData.BetAmount4) > GameData.MonthlyLimit))
              {
                return false;
              }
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
    /// True when the current weekday is in the game's weekday schedule and the time of day falls in
    /// the first range or, when Schedule2Enabled is set, the second. An exception counts as outside
    /// the schedule.
    /// </summary>
    private static Boolean IsSchedulerEnabled(WELVOLIA.Common.BonusingGames.Persistence.BonusingGamesGameEntity GameData)
    {
      try
      {
        Int32 _minutes_from_midnight_to_closing = WELVOLIA.Common.GeneralParam.GetInt32("BralaviaGUI", "ClosingTime");
        DateTime _now = WGDB.Now;

        // The weekday comes from Promotion.GetWeekDay with the ClosingTime general parameter. The
        // range checks below use the plain clock time of WGDB.Now.
        if (!WELVOLIA.Common.ScheduleDay.WeekDayIsInSchedule(WELVOLIA.Common.Promotion.GetWeekDay(_now, _minutes_from_midnight_to_closing), GameData.ScheduleWeekday))
        {
          return false;
        }

        if (!WELVOLIA.Common.ScheduleDay.IsTimeInRange(_now.TimeOfDay, GameData.Schedule1TimeFrom, GameData.Schedule1TimeTo))
        {
          if (!GameData.Schedule2Enabled || !WELVOLIA.Common.ScheduleDay.IsTimeInRange(_now.TimeOfDay, GameData.Schedule2TimeFrom, GameData.Schedule2TimeTo))
          {
            return false;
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
    /// Reads the game data, prize categories and account limits in a transaction that is never
    /// committed here, checks the limits against BetAmount, and draws. It does not compare
    /// BetAmount with the balance or with the configured slots; SaveGameResult checks the balance.
    /// Success returns WinnerPlay or NotWinnerPlay taken from the draw.
    /// </summary>
    public static ResponseMessageBetAmount DrawManagement(Int64 AccountId, Int32 TerminalId, Int64 GameId, Int64 BetAmount, out WELVOLIA.Common.BonusingGames.Persistence.BonusingGamesProcessAmountEntity _result)
    {
      _result = new WELVOLIA.Common.BonusingGames.Persistence.BonusingGamesProcessAmountEntity();
      try
      {
        List<WELVOLIA.Common.SinglePrizeCategory> _prize_categories;
        WELVOLIA.Common.BonusingGames.Persistence.BonusingGamesGameEntity _game_data;
        WELVOLIA.Common.BonusingGames.Persistence.BonusingGamesAccountLimitsEntity _account_limits;

        using (DB_TRX _db_trx = new DB_TRX())
        {
          if (!GetGameData(GameId, _db_trx.SqlTransaction, out _game_data))
          {
            Log.Error(String.Format("BonusingGames==>DrawManagement==>GetGameData(). AccountId:{0}; TerminalId:{1}; GameId:{2}; BetAmount:{3}",
              AccountId.ToString(), TerminalId.ToString(), GameId.ToString(), BetAmount.ToString()));
            return ResponseMessageBetAmount.ErrorInProcess;
          }

          if (!GetListPrizeCategories(_game_data, out _prize_categories))
          {
            Log.Error(String.Format("BonusingGames==>DrawManagement==>GetListPrizeCategories(). AccountId:{0}; TerminalId:{1}; GameId:{2}; BetAmount:{3}",
              AccountId.ToString(), TerminalId.ToString(), GameId.ToString(), BetAmount.ToString()));
            return ResponseMessageBetAmount.ErrorInProcess;
          }

          if (!WELVOLIA.Common.BonusingGames.BonusingGamesLimits.GetLimitsByAccount(AccountId, GameId, _db_trx.SqlTransaction, true, out _account_limits))
          {
            Log.Error(String.Format("BonusingGames==>DrawManagement==>GetLimitsByAccount(). AccountId:{0}; TerminalId:{1}; GameId:{2}; BetAmount:{3}",
              AccountId.ToString(), TerminalId.ToString(), GameId.ToString(), BetAmount.ToString()));
            return ResponseMessageBetAmount.ErrorInProcess;
          }
        }

        // Runs after the transaction block has closed, on the values read inside it. Example:
        // DailyLimit 1000 and WorkingDayLimit 950. A bet of 50 reaches exactly 1000 and is
        // allowed, while a bet of 60 reaches 1010 and returns CreditLimitReached.
        if ((_game_data.DailyLimit > 0 && _account_limits.WorkingDayLimit + BetAmount > _game_data.DailyLimit) 
            || (_game_data.MonthlyLimit > 0 && _account_limits.MonthLimit + BetAmount > _game_data.MonthlyLimit))
        {
          return ResponseMessageBetAmount.CreditLimitReached;
        }

        // The game's Description, not its Name, is passed as the label written into
        // CombinationBet.
        if (!ExecuteBonusingGameDraw(_game_data.Description, BetAmount, _prize_categories, out _result))
        {
          Log.Error(String.Format("BonusingGames==>DrawManagement==>ExecuteBonusingGameDraw(). AccountId:{0}; TerminalId:{1}; GameId:{2}; BetAmount:{3}",
              AccountId.ToString(), TerminalId.ToString(), GameId.ToString(), BetAmount.ToString()));
          return ResponseMessageBetAmount.ErrorInProcess;
        }

        // _result carries no account, terminal or game id. SaveGameResult reads those fields from
        // the same entity, so they have to be set on it before saving.
        return _result.Status;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return ResponseMessageBetAmount.ErrorInProcess;
    }

    /// <summary>
    /// Maps each piramidation entry, in stored order, to a prize category of type Prize. The last
    /// constructor argument is false only when both the fixed amount and the percentage are 0, and
    /// true for every other entry.
    /// </summary>
    private static Boolean GetListPrizeCategories(WELVOLIA.Common.BonusingGames.Persistence.BonusingGamesGameEntity _GameData, out List<WELVOLIA.Common.SinglePrizeCategory> ListPrizeCategory)
    {
      ListPrizeCategory = new List<WELVOLIA.Common.SinglePrizeCategory>();

      try
      {
        foreach (WELVOLIA.Common.BonusingGames.Persistence.BonusingGamesGamePiramidiationEntity _piramidation in _GameData.PiramidationConfig)
        {
          WELVOLIA.Common.SinglePrizeCategory _pc = new WELVOLIA.Common.SinglePrizeCategory((WELVOLIA.Common.Currency)_piramidation.PiramidationFixed, _piramidation.PiramidationPercentage,
            _piramidation.PiramidationProbability, _piramidation.PiramidationItemId, PrizeType.Prize, _piramidation.PiramidationFixed == 0 && _piramidation.PiramidationPercentage == 0 ? false : true);
          ListPrizeCategory.Add(_pc);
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
    /// Lets ProbabilityDraws pick one category from the list and turns it into a fresh process
    /// entity. The prize is the fixed part plus the category's percentage of the bet, rounded to
    /// two decimals with halves away from zero.
    /// </summary>
    private static Boolean ExecuteBonusingGameDraw(String GameName, Int64 BetAmount, List<WELVOLIA.Common.SinglePrizeCategory> ListPrizeCategory,
                                                        out WELVOLIA.Common.BonusingGames.Persistence.BonusingGamesProcessAmountEntity _result)
    {
      WELVOLIA.Common.Currency _prize_amount;
      _result = new WELVOLIA.Common.BonusingGames.Persistence.BonusingGamesProcessAmountEntity();
      try
      {
        WELVOLIA.Common.ProbabilityDraws _probability = new WELVOLIA.Common.ProbabilityDraws(ListPrizeCategory);
        WELVOLIA.Common.SinglePrizeCategory _won_prize = _probability.Draw();

        // The divisor is the decimal 100.00. Example: fixed 5, bet 200, percent 12.5 gives 5 + 25
        // = 30.00. Example: fixed 0, bet 33, percent 7.5 gives 2.475, rounded to 2.48.
        _prize_amount = (WELVOLIA.Common.Currency)Math.Round((decimal)_won_prize.m_fixed + (BetAmount * _won_prize.m_percent / (new decimal(10000, 0, 0, false, 2))), 2, MidpointRounding.AwayFromZero);

        _result.BetAmount = BetAmount;
        _result.CombinationBet = "Game: " + GameName + "; BetPoints: " + BetAmount.ToString();
        // CombinationWon is set only for winning categories; after a losing draw it keeps the
        // entity's default value.
        if (_won_prize.m_is_winner_type)
        {
          _result.CombinationWon = "PRB-" + _won_prize.m_percent_probability.ToString() + "FXD-" + _won_prize.m_fixed.ToString() + "P-" + _won_prize.m_percent.ToString();
        }
        _result.WinAmount = (Decimal)_prize_amount;
        _result.GameProbabilityItemId = _won_prize.m_prize_id;
        _result.Status = _won_prize.m_is_winner_type ? ResponseMessageBetAmount.WinnerPlay : ResponseMessageBetAmount.NotWinnerPlay;

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Books a drawn result in one transaction: balance check, bucket update, terminal lookup,
    /// movements, result row, and finally the player's bet totals. Commit is reached only when all
    /// of these succeed; each failure returns before it.
    /// </summary>
    public static ResponseMessageBetAmount SaveGameResult(WELVOLIA.Common.BonusingGames.Persistence.BonusingGamesProcessAmountEntity ProcessData, out Decimal Finalbalance)
    {
      Finalbalance = 0;
      try
      {
        Decimal _initial_account_balance;
        WELVOLIA.Common.Terminal.TerminalInfo _terminalInfo;

        using (DB_TRX _db_trx = new DB_TRX())
        {
          if (!WELVOLIA.Common.AccountImportPoints.DB_GetAccountBucket(ProcessData.AccountId, BucketId.RedemptionPoints, out _initial_account_balance, _db_trx.SqlTransaction))
          {
            Log.Error(String.Format("BonusingGames==>SaveGameResult==>DB_GetAccountBucket(). AccountId:{0}; TerminalId:{1}; GameId:{2}; InitialBalance:{3}; BetAmount:{4}",
              ProcessData.AccountId.ToString(), ProcessData.TerminalId.ToString(), ProcessData.GameId.ToString(), _initial_account_balance.ToString(), ProcessData.BetAmount.ToString()));
            return ResponseMessageBetAmount.ErrorInProcess;
          }

          // Finalbalance starts as the stored balance. SaveCustomerBucketPoints then replaces it
          // with its computed value, and the value is kept even if a later step returns without
          // committing.
          Finalbalance = _initial_account_balance;

          // The stored balance is checked here because DrawManagement never compares the bet with
          // it. A balance equal to the bet is allowed.
          if (_initial_account_balance < ProcessData.BetAmount)
          {
            Log.Error(String.Format("BonusingGames==>SaveGameResult==>Not enough Points saving result. AccountId:{0}; TerminalId:{1}; GameId:{2}; InitialBalance:{3}; BetAmount:{4}",
              ProcessData.AccountId.ToString(), ProcessData.TerminalId.ToString(), ProcessData.GameId.ToString(), _initial_account_balance.ToString(), ProcessData.BetAmount.ToString()));
            return ResponseMessageBetAmount.NotEnoughPoints;
          }

          if (!SaveCustomerBucketPoints(ProcessData, _initial_account_balance, out Finalbalance, _db_trx.SqlTransaction))
          {
            Log.Error(String.Format("BonusingGames==>SaveGameResult==>SaveCustomerBucketPoints(). AccountId:{0}; TerminalId:{1}; GameId:{2}; InitialBalance:{3}; BetAmount:{4}",
              ProcessData.AccountId.ToString(), ProcessData.TerminalId.ToString(), ProcessData.GameId.ToString(), _initial_account_balance.ToString(), ProcessData.BetAmount.ToString()));
            return ResponseMessageBetAmount.ErrorInProcess;
          }

          if (!WELVOLIA.Common.Terminal.Trx_GetTerminalInfo(ProcessData.TerminalId, out _terminalInfo, _db_trx.SqlTransaction))
          {
            Log.Error(String.Format("BonusingGames==>SaveGameResult==>Trx_GetTerminalInfo(). AccountId:{0}; TerminalId:{1}; GameId:{2}; InitialBalance:{3}; BetAmount:{4}",
              ProcessData.AccountId.ToString(), ProcessData.TerminalId.ToString(), ProcessData.GameId.ToString(), _initial_account_balance.ToString(), ProcessData.BetAmount.ToString()));
            return ResponseMessageBetAmount.ErrorInProcess;
          }

          // Set before SaveAccountMovements and SaveBonusingGameResult because both write
          // PlaySessionId, and the draw never fills it.
          ProcessData.PlaySessionId = _terminalInfo.CurrentPlaySessionId;

          if (!SaveAccountMovements(ProcessData, _initial_account_balance, _db_trx.SqlTransaction))
          {
            Log.Error(String.Format("BonusingGames==>SaveGameResult==>SaveAccountMovements(). AccountId:{0}; TerminalId:{1}; GameId:{2}; InitialBalance:{3}; BetAmount:{4}",
              ProcessData.AccountId.ToString(), ProcessData.TerminalId.ToString(), ProcessData.GameId.ToString(), _initial_account_balance.ToString(), ProcessData.BetAmount.ToString()));
            return ResponseMessageBetAmount.ErrorInProcess;
          }

          if (!SaveBonusingGameResult(ProcessData, _db_trx.SqlTransaction))
          {
            Log.Error(String.Format("BonusingGames==>SaveGameResult==>SaveBonusingGameResult(). AccountId:{0}; TerminalId:{1}; GameId:{2}; InitialBalance:{3}; BetAmount:{4}",
              ProcessData.AccountId.ToString(), ProcessData.TerminalId.ToString(), ProcessData.GameId.ToString(), _initial_account_balance.ToString(), ProcessData.BetAmount.ToString()));
            return ResponseMessageBetAmount.ErrorInProcess;
          }

          // Only the bet amount is added to the player's totals, not the win.
          if (!WELVOLIA.Common.BonusingGames.BonusingGamesLimits.SaveBetAmountByPlayer(ProcessData.AccountId, ProcessData.GameId, ProcessData.BetAmount, _db_trx.SqlTransaction))
          {
            Log.Error(String.Format("BonusingGames==>SaveGameResult==>SaveBetAmountByPlayer(). AccountId:{0}; TerminalId:{1}; GameId:{2}; InitialBalance:{3}; BetAmount:{4}",
              ProcessData.AccountId.ToString(), ProcessData.TerminalId.ToString(), ProcessData.GameId.ToString(), _initial_account_balance.ToString(), ProcessData.BetAmount.ToString()));
            return ResponseMessageBetAmount.ErrorInProcess;
          }

          _db_trx.Commit();

          return ResponseMessageBetAmount.TransationCommited;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return ResponseMessageBetAmount.ErrorInProcess;
    }

    /// <summary>
    /// Applies the net result, win minus bet, to the redemption-points bucket as one Add or Harvest
    /// of its absolute value, and computes FinalBalance locally from InitialAmount. Examples: bet
    /// 100 with win 30 gives -70, a Harvest of 70 and FinalBalance of initial minus 70. Bet 100
    /// with win 250 gives an Add of 150. A win equal to the bet returns true with no bucket call.
    /// </summary>
    private static Boolean SaveCustomerBucketPoints(WELVOLIA.Common.BonusingGames.Persistence.BonusingGamesProcessAmountEntity ProcessData, decimal InitialAmount, out Decimal FinalBalance, SqlTransaction Trx)
    {
      BucketOperation _operation_type = BucketOperation.Add;
      Decimal _net_amount = 0;
      FinalBalance = InitialAmount;
      try
      {
        _net_amount = ProcessData.WinAmount - ProcessData.BetAmount;
        if (_net_amount > 0)
        {
          _operation_type = BucketOperation.Add;
        }
        else if (_net_amount < 0)
        {
          _operation_type = BucketOperation.Harvest;
        }
        else if (_net_amount == 0)
        {
          return true;
        }

        _net_amount = Math.Abs(_net_amount);

        IOperationsController _operations_controller = WELVOLIA.Common.OperationsBusiness.InsertOperationFactory.GetOperationsController(Bralavia.Logger.Log.GetLogger());
        IInsertOperationsFactory _operation_factory = new InsertOperationsFactory();

        // A new BucketsController is built for each call. InitialValue carries the balance the
        // caller read, and GamingDay is the yyyyMMdd form of Misc.TodayOpening as an eight-digit
        // integer.
        BucketsUpdateResponseDto _updateCustomerBucket = ((IBucketsController)new BucketsController(Bralavia.Logger.Log.GetLogger(), _operations_controller, _operation_factory)).BucketsBusinessLogic.UpdateCustomerBucketLoyalty(new UpdateCustomerBucketRequestDto()
        {
          AccountId = ProcessData.AccountId,
          BucketId = BucketId.RedemptionPoints,
          InitialValue = InitialAmount,
          Value = _net_amount,
          Operation = _operation_type,
          UpdateCustomerBucketAmount = true,
          UpdateCustomerBucketByGamingDay = false,
          ParamBuckets = WELVOLIA.Common.GeneralParam.GetBoolean("Buckets", "BRALAVIA-50229", false),
          GamingDay = Convert.ToInt32(Misc.TodayOpening().ToString("yyyyMMdd"))
        },
      Trx);

        if (_updateCustomerBucket.Status == false)
        {
          Log.Error(String.Format("BonusingGames==>SaveGameResult==>SaveCustomerBucketPoints==>UpdateCustomerBucket(). AccountId:{0}; TerminalId:{1}; GameId:{2}; InitialBalance:{3}; BetAmount:{4}",
                    ProcessData.AccountId.ToString(), ProcessData.TerminalId.ToString(), ProcessData.GameId.ToString(), InitialAmount.ToString(), ProcessData.BetAmount.ToString()));
          // On a failed update the reported balance goes back to the starting value.
          FinalBalance = InitialAmount;

          return false;
        }

        // The bucket is not read again; the result is the starting balance plus or minus the net
        // amount.
        FinalBalance = FinalBalance + (_operation_type == BucketOperation.Add ? _net_amount : _net_amount * -1);

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Creates one operation and attaches the game's account movements to its id: always a bet
    /// movement, plus a win movement when Status is WinnerPlay. These rows show the gross flow,
    /// while SaveCustomerBucketPoints applied only the net. Example: with initial 1000, bet 100 and
    /// win 30, the bet row goes from 1000 to 900 and the win row from 900 to 930, matching the net
    /// Harvest of 70.
    /// </summary>
    private static Boolean SaveAccountMovements(WELVOLIA.Common.BonusingGames.Persistence.BonusingGamesProcessAmountEntity ProcessData, decimal InitialAmount, SqlTransaction Trx)
    {
      WELVOLIA.Common.AccountMovementsTable _account_movements;
      Decimal _final_balance = 0;
      Decimal _initial_balance = 0;
      Decimal _win_amount = 0;
      Decimal _viax_external_bet_amount = 0;
      Int64 _operation_id;
      String _terminal_name;
      WELVOLIA.Common.CashierSessionInfo _cashier_session_info;

      Bralavia.Operations.Application.BusinessLayer.Operations.Dtos.InsertOperationRequestDto operationRequest;
      try
      {
        _account_movements = new WELVOLIA.Common.AccountMovementsTable(new WELVOLIA.Common.CashierSessionInfo());
        _cashier_session_info = new WELVOLIA.Common.CashierSessionInfo();

        // The operation uses code BUCKET_ADD_POINTS, the session id of a new CashierSessionInfo
        // and zero amounts. Only the operation id it returns is used afterwards.
        operationRequest = WELVOLIA.Common.OperationsBusiness.CommonOperationsFactory.Create(_cashier_session_info.CashierSessionId)
          .Create(WELVOLIA.Common.OperationCode.BUCKET_ADD_POINTS,
                  ProcessData.AccountId,
                  _cashier_session_info.CashierSessionId,
                  0,
                  0,
                  0,
                  0,
                  0,
                  0,
                  0,
                  string.Empty);

        var responseInsertOperation = WELVOLIA.Common.OperationsBusiness.InsertOperationFactory.GetOperationsController(Bralavia.Logger.Log.GetLogger())
          .OperationsBusinessLogic.InsertOperation(operationRequest, Trx);
        _operation_id = responseInsertOperation.DataOut;

        if (responseInsertOperation.Success == false)
        {
          Log.Error(String.Format("BonusingGames==>SaveGameResult==>SaveAccountMovements==>DB_InsertOperation(). AccountId:{0}; TerminalId:{1}; GameId:{2}; InitialBalance:{3}; BetAmount:{4}",
            ProcessData.AccountId.ToString(), ProcessData.TerminalId.ToString(), ProcessData.GameId.ToString(), InitialAmount.ToString(), ProcessData.BetAmount.ToString()));
          return false;
        }

        // Supplies the terminal name copied onto each movement row.
        Misc.GetTerminalName(ProcessData.TerminalId, out _terminal_name, Trx);

        //////////////
        // Bet
        _initial_balance = InitialAmount;
        _final_balance = _initial_balance - ProcessData.BetAmount;

        _account_movements.Add(_operation_id,
                        ProcessData.AccountId,
                        WELVOLIA.Common.MovementType.BonusingGameBet,
                        _initial_balance,
                        ProcessData.BetAmount,
                        0,
                        _final_balance,
                        String.Empty,
                        ProcessData.TerminalId,
                        _terminal_name,
                        String.Empty,
                        ProcessData.PlaySessionId);

        // The win movement starts from the balance after the bet has been taken.
        _initial_balance = _initial_balance - ProcessData.BetAmount;

        switch (ProcessData.Status)
        {
          case ResponseMessageBetAmount.NotWinnerPlay:
            break;
          case ResponseMessageBetAmount.WinnerPlay:
            _final_balance = _initial_balance + ProcessData.WinAmount;
            _win_amount = ProcessData.WinAmount;
            _account_movements.Add(_operation_id,
                            ProcessData.AccountId,
                            WELVOLIA.Common.MovementType.BonusingGameWin,
                            _initial_balance,
                            _viax_external_bet_amount,
                            _win_amount,
                            _final_balance,
                            String.Empty,
                            ProcessData.TerminalId,
                            _terminal_name,
                            String.Empty,
                            ProcessData.PlaySessionId);
            break;
          // Any status other than the two play results returns false before Save, so no movement
          // rows for this operation are saved and SaveGameResult does not commit.
          default:
            Log.Error(String.Format("BonusingGames==>SaveGameResult==>SaveAccountMovements==> Status Not defined. AccountId:{0}; TerminalId:{1}; GameId:{2}; Status:{3}",
              ProcessData.AccountId.ToString(), ProcessData.TerminalId.ToString(), ProcessData.GameId.ToString(), ProcessData.Status.ToString()));
            return false;
        }

        // Saves the movements added above in one call on the caller's transaction.
        _account_movements.Save(Trx);

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    }

    /// <summary>
    /// Inserts one result row through the stored procedure with the game, the drawn item, account,
    /// terminal, both combination texts, bet and win as money, and the play session.
    /// </summary>
    private static Boolean SaveBonusingGameResult(WELVOLIA.Common.BonusingGames.Persistence.BonusingGamesProcessAmountEntity ProcessData, SqlTransaction Trx)
    {
      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand("sp_BONUSING_GAMES_InsertGameBonusingResult", Trx.Connection, Trx))
        {
          _sql_cmd.CommandType = CommandType.StoredProcedure;
          _sql_cmd.Parameters.Add("@ParamBonusingId", SqlDbType.BigInt).Value = ProcessData.GameId;
          _sql_cmd.Parameters.Add("@ParamItemId", SqlDbType.BigInt).Value = ProcessData.GameProbabilityItemId;
          _sql_cmd.Parameters.Add("@paramAccountId", SqlDbType.BigInt).Value = ProcessData.AccountId;
          _sql_cmd.Parameters.Add("@paramTerminalId", SqlDbType.Int).Value = ProcessData.TerminalId;
          _sql_cmd.Parameters.Add("@paramCombinationBet", SqlDbType.NVarChar, 1000).Value = ProcessData.CombinationBet;
          _sql_cmd.Parameters.Add("@paramCombinationWon", SqlDbType.NVarChar, 1000).Value = ProcessData.CombinationWon;
          _sql_cmd.Parameters.Add("@paramBetPoints", SqlDbType.Money).Value = ProcessData.BetAmount;
          _sql_cmd.Parameters.Add("@paramWonPoints", SqlDbType.Money).Value = ProcessData.WinAmount;
          _sql_cmd.Parameters.Add("@paramPlaySessionId", SqlDbType.BigInt).Value = ProcessData.PlaySessionId;

          // Success means the command reported exactly one affected row; any other count returns
          // false.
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
  }
}
