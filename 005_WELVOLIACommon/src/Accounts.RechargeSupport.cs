/*
 * Writes promotion rows and promo-game terminal draws for account recharges, records bank
 * transactions, computes cash-in taxes, custody and card deposits, and loads promotional credit
 * through a full recharge. AddTerminalDraws runs the draw path in order: an optional welcome draw,
 * then a bulk insert of promotions without a promo game, then one insert per promo-game row with
 * flag spending and a terminal draw. Both insert paths copy the generated unique ids back into the
 * caller's Promotions table, matched on the promotion id. ProcessRecharge inserts an operation,
 * builds the promotion row, calls DB_Recharge and then saves account and cashier movements. Most
 * database work runs in the caller's SqlTransaction, while CheckAddNotRedeemable opens its own
 * DB_TRX.
 */
namespace WELVOLIA.Common
{
  using System;
  using System.Collections;
  using System.Data;
  using System.Data.SqlClient;
  using System.Linq;
  using System.Text;
  using System.Web.Security;
  using WELVOLIA.Common.Junkets;
  using WELVOLIA.Common.TerminalDraw.Persistence;
  using WELVOLIA.Common.TerminalDraw;
  using WELVOLIA.Common.TerminalDraw.Repositories;
  using WELVOLIA.Common.TITO;

  /// <summary>
  /// Handles methods related to Accounts database operations
  /// </summary>
  public partial class Accounts
  {
    #region Public

    #region PromoGames relate methods
    /// <summary>
    /// Reports whether the promo-game rows resolve to a play-point draw, and gives false when promo
    /// games are disabled. The value comes from GetPlayDrawBetAmount, so it reflects the last
    /// promo-game row read. A failed read is only logged, and whatever that read left in the flag
    /// is still returned.
    /// </summary>
    private static Boolean ContainsPlayPointsPromotions(DataTable Promotions)
    {
      if (!Misc.IsPromoGamesEnabled())
      {
        return false;
      }

      Boolean _is_play_point;
      Decimal _play_draw_bet_amount;
      if (!GetPlayDrawBetAmount(Promotions, out _play_draw_bet_amount, out _is_play_point))
      {
        Log.Error(String.Format("Error on GetPlayDrawBetAmount(): Getting PlayDraw Bet amount"));
      }

      return _is_play_point;
    }

    /// <summary>
    /// Retrieves a new data table form a given table with only the non promo games promotions
    /// </summary>
    /// <param name="Promotions"></param>
    /// <returns></returns>
    private static DataTable GetPromotionsWithoutPromoGame(DataTable Promotions)
    {
      // Matching rows are copied into a fresh table with the account-promotion layout, so the
      // caller's table is left unchanged. Promo game ids of 0 or 1 count as no promo game. The
      // promo-game paths use the complementary filter > 1, so a row with a non-null id falls on
      // exactly one side.
      var _promotions = AccountPromotion.CreateAccountPromotionTable();
      var _filter = string.Format("PM_PROMOGAME_ID <= {0}", 1L);

      foreach (DataRow _row in Promotions.Select(_filter))
      {
        _promotions.ImportRow(_row);
      }

      return _promotions;

    } // GetPromotionsWithoutPromoGame

    /// <summary>
    /// Tries to Add a new terminal draw recharge.
    /// </summary>
    /// <param name="OperationId"></param>
    /// <param name="AccountId"></param>
    /// <param name="UniqueId"></param>
    /// <param name="SplitA"></param>
    /// <param name="SplitB"></param>
    /// <param name="BetAmount"></param>
    /// <param name="PromoGameId"></param>
    /// <param name="IsPlayPoint"></param>
    /// <param name="Row"></param>
    /// <param name="ErrorCode"></param>
    /// <param name="ErrorMessage"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    private static bool AddPromoGameTerminalDraw(long OperationId, long AccountId, long UniqueId, Currency SplitA, Currency SplitB, Currency BetAmount,
                                                 long PromoGameId, Boolean IsPlayPoint, DataRow Row, out RECHARGE_ERROR_CODE ErrorCode,
                                                 out String ErrorMessage, SqlTransaction SqlTrx)
    {
      var _price = (Decimal)BetAmount;

      // Defaults are set before the try so both out values are assigned on every return. After an
      // exception the caller sees ERROR_GENERIC and an empty message, while a failed draw call
      // passes through its own code and message.
      ErrorCode = RECHARGE_ERROR_CODE.ERROR_GENERIC;
      ErrorMessage = String.Empty;

      try
      {
        var _promo_game = new PromoGame(PromoGameId);

        // A play-point promotion overrides the game type loaded for PromoGameId, so the draw is
        // generated as PlayPoint whatever type the stored game has.
        if (IsPlayPoint)
        {
          _promo_game.Type = PromoGame.GameType.PlayPoint;
        }

        // UniqueId is the id InsertAccountPromotions_WithPromoGame got from inserting this single
        // promotion row, and it is handed to the draw together with the bet price and the splits.
        if (!TerminalDraw.TerminalDraw.GenerateTerminalDrawRecharge(OperationId, AccountId, SplitA, SplitB, _price, PromoGameId, _promo_game.Type, UniqueId, out ErrorCode, out ErrorMessage, SqlTrx))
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
    /// Tries to insert all promotions devoid of PromoGame.
    /// </summary>
    /// <param name="Promotions"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    private static bool InsertAccountPromotions_WithoutPromoGame(DataTable Promotions, SqlTransaction SqlTrx)
    {
      Int64 _unique_id;
      DataTable _promotions;

      try
      {
        // The filtered copy, not Promotions itself, is inserted. The second flag is false here,
        // while the promo-game path passes true.
        _promotions = GetPromotionsWithoutPromoGame(Promotions);

        if (!AccountPromotion.InsertAccountPromotions(_promotions,
                                                      false,
                                                      false,
                                                      out _unique_id,
                                                      SqlTrx))
        {
          return false;
        }

        // Copies the ACP_UNIQUE_ID values held by the filtered copy after insertion back into the
        // caller's table, matched on ACP_PROMO_ID, so later steps reading Promotions see them.
        SetAccountPromotionsUniqueId(Promotions, _promotions);
        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Gets the Bet Amount and IsPlayPoint for Terminal Draw using promotions.
    /// </summary>
    /// <param name="Promotions"></param>
    /// <param name="BetAmount"></param>
    /// <param name="IsPlayPoint"></param>
    /// <returns></returns>
    private static bool GetPlayDrawBetAmount(DataTable Promotions, out Decimal BetAmount, out Boolean IsPlayPoint)
    {
      Promotion.PROMOTION_TYPE _play;
      PromoGame _promo_game;

      // Both outputs are reset first, so a table with no promo-game rows yields a bet of 0, false
      // for play point and a true return.
      BetAmount = 0;
      IsPlayPoint = false;

      try
      {
        var _filter = string.Format("PM_PROMOGAME_ID > {0}", 1L);

        foreach (DataRow _row in Promotions.Select(_filter))
        {
          _promo_game = new PromoGame((Int64)_row[(Int32)AccountPromotion.SQL_COLUMNS.INDEX.PROMOGAME_ID]);
          // A null promotion type maps to -1, which is then passed to IsPlayPointDraw like any
          // other value.
          _play = (_row[(Int32)AccountPromotion.SQL_COLUMNS.INDEX.PROMO_TYPE] != DBNull.Value ? (Promotion.PROMOTION_TYPE)_row[(Int32)AccountPromotion.SQL_COLUMNS.INDEX.PROMO_TYPE] : (Promotion.PROMOTION_TYPE)(-1));

          // IsPlayPoint is overwritten on every row, so with several rows it reflects only the
          // last one, while BetAmount sums over all rows.
          IsPlayPoint = IsPlayPointDraw(_play);

          // Play-point rows add their NUM_TICKETS value (0 when null), and other rows add the
          // promo game's Price. Example: a play-point row with 5 tickets followed by a row whose
          // game price is 20 gives BetAmount 25 and IsPlayPoint false.
          if (IsPlayPoint)
          {
            BetAmount += (_row[(Int32)AccountPromotion.SQL_COLUMNS.INDEX.NUM_TICKETS] != DBNull.Value ? (Decimal)_row[(Int32)AccountPromotion.SQL_COLUMNS.INDEX.NUM_TICKETS] : 0);
          }
          else
          {
            BetAmount += _promo_game.Price;
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        // An exception, such as a failed cast of a boxed id that is not Int64 or a ticket count
        // that is not Decimal, is logged and turns into false, with the partial sum left in
        // BetAmount.
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Tries to insert all promotions containing a promo game.
    /// </summary>
    /// <param name="AccountId"></param>
    /// <param name="PromoGameId"></param>
    /// <param name="Promotions"></param>
    /// <param name="ErrorCode"></param>
    /// <param name="ErrorMessage"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    private static bool InsertAccountPromotions_WithPromoGame(long OperationId, Int64 AccountId, Currency SplitA, Currency SplitB, DataTable Promotions, 
                                                              out RECHARGE_ERROR_CODE ErrorCode, out String ErrorMessage, SqlTransaction SqlTrx)
    {
      Int64 _promo_game_id;
      Int64 _unique_id;
      DataTable _promotion;
      String _filter;
      Decimal _bet_amount;
      Boolean _is_play_point;

      Boolean _create_terminal_draw;

      ErrorCode = RECHARGE_ERROR_CODE.ERROR_GENERIC;
      ErrorMessage = string.Empty;

      try
      {
        // With promo games disabled, or with no row that AccountPromotion accepts as a promo-game
        // promotion, success is returned with ErrorCode still ERROR_GENERIC. The return value, not
        // ErrorCode, signals the outcome.
        if (!Misc.IsPromoGamesEnabled())
        {
          return true;
        }

        if (!ContainsPromoGamePromotion(Promotions))
        {
          return true;
        }

        _filter = string.Format("PM_PROMOGAME_ID > {0}", 1L);
        // Each promo-game row is handled on its own. It is copied into a one-row table, so
        // GetPlayDrawBetAmount returns just that row's bet and type and the insert yields just
        // that row's unique id.
        foreach (DataRow _row in Promotions.Select(_filter))
        {
          _promotion = AccountPromotion.CreateAccountPromotionTable();
          _promotion.ImportRow(_row);

          if (!GetPlayDrawBetAmount(_promotion, out _bet_amount, out _is_play_point))
          {
            return false;
          }

          // The third flag is true on this path, unlike the bulk insert of promotions without a
          // promo game. A failure from here on returns false and leaves the inserts and flag
          // spends of earlier rows inside SqlTrx for the caller to commit or roll back.
          if (!AccountPromotion.InsertAccountPromotions(_promotion,
                                                       false,
                                                       true,
                                                       out _unique_id,
                                                       SqlTrx))
          {
            return false;
          }                   

          // Required flags are checked and spent right after the row is inserted and before any
          // draw is created. A row whose flags are not satisfied stops the whole loop with false.
          if (!CheckAndSpendRequiredPromotionFlags(AccountId, (Int64)_promotion.Rows[0]["acp_promo_id"], SqlTrx))
          {
            return false;
          }

          // Because matching is on ACP_PROMO_ID, every row in Promotions that shares this
          // promotion id receives the new unique id.
          SetAccountPromotionsUniqueId(Promotions, _promotion);

          _promo_game_id = (Int64)_row[(Int32)AccountPromotion.SQL_COLUMNS.INDEX.PROMOGAME_ID];

          // A draw is created by default. It is suppressed only for a PlayCash game when play cash
          // is not run automatically and IsPlayCashManual reports this promotion as manual.
          _create_terminal_draw = true;

          if (!Promotion.ExecutePlayCashAutomatically())
          {
            // creating terminal draws only if play_cash is automatic
            if (new PromoGame(_promo_game_id).Type == PromoGame.GameType.PlayCash)
            {
              _create_terminal_draw = !Promotion.IsPlayCashManual(_promotion.Rows[0]["acp_promo_id"].ToString(), SqlTrx);
            }
          }

          // On a failed draw the out ErrorCode and ErrorMessage hold what AddPromoGameTerminalDraw
          // reported, and the log line names the account.
          if (_create_terminal_draw)
          {
            if (!AddPromoGameTerminalDraw(OperationId, AccountId, _unique_id, SplitA, SplitB, _bet_amount, _promo_game_id,_is_play_point, _row, out ErrorCode, out ErrorMessage, SqlTrx))
            {
              Log.Message(string.Format("Error on AddTerminalDraws(): Error adding PromoGame Terminal Draw. AccountId {0}", AccountId));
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
    }
    
    /// <summary>
    /// Checks if a promotion acp_promo_id contains the needed flags and spents them
    /// </summary>
    /// <param name="AccountId"></param>
    /// <param name="PromotionId"></param>
    /// <returns></returns>
    private static Boolean CheckAndSpendRequiredPromotionFlags(Int64 AccountId, Int64 PromotionId, SqlTransaction SqlTrx)
    {
      DataTable _promotionFlags;
      DataTable _requiredFlags;
      DataTable _activeFlags;

      // When spending required flags is not allowed, the promotion is accepted without any flag
      // check.
      if (!Promotion.SpentRequiredFlagsAllowed())
      {
        return true;
      }

      if (!Promotion.ReadPromotionFlags(PromotionId, SqlTrx, out _promotionFlags, out _requiredFlags))
      {
        return false;
      }

      // A promotion with no required flags passes and nothing is spent. A promotion with required
      // flags fails at once when the account has no active flags.
      if (_requiredFlags.Rows.Count == 0)
      {
        return true;
      }

      if (!Promotion.GetActiveFlags(AccountId, SqlTrx, out _activeFlags))
      {
        return false;
      }

      if (_activeFlags.Rows.Count == 0)
      {
        return false;
      }

      Boolean _has_flag;
      // The first pass only verifies that every required flag matches an active flag whose count
      // is at least PF_FLAG_COUNT. _has_flag starts true and is cleared on a match, so true after
      // the inner loop means the flag is absent. Example: required flag 7 with count 2 against
      // active flag 7 with count 1 returns false, and against count 3 it passes.
      foreach (DataRow _req in _requiredFlags.Rows)
      {
        _has_flag = true;

        foreach (DataRow _flag in _activeFlags.Rows)
        {
          if ((Int64)_req["PF_FLAG_ID"] == (Int64)_flag["AF_FLAG_ID"])
          {
            _has_flag = false;
            if ((Int32)_req["PF_FLAG_COUNT"] > (Int32)_flag["AF_COUNT"])
            {
              return false;
            }
          }
        }
        if (_has_flag)
        {
          return false;
        }
      }

      // Spending starts only after every required flag passed the first loop, so a shortage spends
      // nothing. A false from SpendFlags can still return after earlier flags were spent within
      // SqlTrx.
      foreach (DataRow _req in _requiredFlags.Rows)
      {
        if (!JunketsBusinessLogic.SpendFlags(AccountId, (Int64)_req["PF_FLAG_ID"], (Int32)_req["PF_FLAG_COUNT"], SqlTrx))
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Checks if a given DataTable contains a PromoGame promotion.
    /// </summary>
    /// <param name="Promotions"></param>
    /// <returns></returns>
    private static Boolean ContainsPromoGamePromotion(DataTable Promotions)
    {
      // Stops at the first row that AccountPromotion.ContainsPromoGamePromotion accepts, and an
      // empty table gives false.
      foreach (var _row in Promotions.Rows)
      {
        if (AccountPromotion.ContainsPromoGamePromotion((DataRow)_row))
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Adds the Terminal Draws (normally called inside a recharge)
    /// </summary>
    /// <param name="OperationId"></param>
    /// <param name="AccountId"></param>
    /// <param name="SplitA"></param>
    /// <param name="SplitB"></param>
    /// <param name="BetAmount"></param>
    /// <param name="Promotions"></param>
    /// <param name="InsertWelcomeDraw"></param>
    /// <param name="OutputParameters"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    private static Boolean AddTerminalDraws(long OperationId, Int64 AccountId, Currency SplitA, Currency SplitB, Decimal BetAmount, DataTable Promotions,
                                            Boolean InsertWelcomeDraw, RechargeOutputParameters OutputParameters, SqlTransaction SqlTrx)
    {
      // Order matters: the optional welcome draw comes first, then promotions without a promo
      // game, then the promo-game rows, whose draws use the unique ids from their own inserts.
      // Error details are written straight into OutputParameters, and the middle step sets none,
      // so its failure leaves them as earlier steps left them.
      if (InsertWelcomeDraw)
      {
        if (!TerminalDraw.TerminalDraw.GenerateTerminalDrawRecharge(OperationId, AccountId, SplitA, SplitB, out OutputParameters.ErrorCode, out OutputParameters.ErrorMessage, SqlTrx))
        {
          return false;
        }
      }
    
      if (!InsertAccountPromotions_WithoutPromoGame(Promotions, SqlTrx))
      {
        Log.Message(String.Format("Error on AddTerminalDraws().InsertAccountPromotions_WithoutPromogame(). AccountId {0}.", AccountId));

        return false;
      }
      if (!InsertAccountPromotions_WithPromoGame(OperationId, AccountId, SplitA, SplitB, Promotions, out OutputParameters.ErrorCode, out OutputParameters.ErrorMessage, SqlTrx))
      {
        Log.Message(String.Format("Error on AddTerminalDraws().InsertAccountPromotions_WithPromogames(). AccountId {0}.", AccountId));

        return false;
      }

      return true;
    }
    
    /// <summary>
    /// Helper method that replaces the expected columns from the 'Promotions' variable, with the already inserted related unique ids. 
    /// </summary>
    /// <param name="Promotions"></param>
    /// <param name="PromotionsWithoutPromoGames"></param>
    private static void SetAccountPromotionsUniqueId(DataTable Promotions, DataTable PromotionsWithoutPromoGames)
    {
      // Column positions come from the SQL_COLUMNS index enum, so both tables need the
      // account-promotion layout built by CreateAccountPromotionTable.
      var _col_acpi = (Int32)AccountPromotion.SQL_COLUMNS.INDEX.ACP_UNIQUE_ID;
      var _col_acpp = (Int32)AccountPromotion.SQL_COLUMNS.INDEX.ACP_PROMO_ID;

      // Every row of Promotions is compared with every row of the second table, and when several
      // source rows share a promotion id the last one visited wins. Example: Promotions rows with
      // promo ids 10 and 11 and one source row (promo 10, unique id 500) set only the first row's
      // unique id to 500.
      foreach (DataRow _row in Promotions.Rows)
      {
        foreach (DataRow _not_promo_game_row in PromotionsWithoutPromoGames.Rows)
        {
          if ((Int64)_row[_col_acpp] == (Int64)_not_promo_game_row[_col_acpp])
          {
            _row[_col_acpi] = _not_promo_game_row[_col_acpi];
          }
        }
      }
    }
    #endregion PromoGames relate methods

    /// <summary>
    /// Function to deduct the value of a concept of subtraction for the amount of money has been won
    /// </summary>
    /// <returns></returns>
    public static Decimal SubtractParticipationInDraw(Result result, CashDeskDrawBusinessLogic.ENUM_DRAW_CONFIGURATION draw)
    {
      Decimal _result_value;

      _result_value = 0;

      // Returns the participation amount only for a non-null result under a cash-prize draw
      // configuration, and 0 in any other case.
      if (result != null && CashDeskDrawBusinessLogic.IsCashPrizeCashDeskDraw(draw))
      {
        _result_value = result.m_participation_amount;
      }

      return _result_value;
    }

    /// <summary>
    /// Gets the Account Promotion unique id for the given filtered row (first only).
    /// Use the builded select filter method present on this class.
    /// </summary>
    /// <param name="Promotions"></param>
    /// <param name="Filter"></param>
    /// <returns></returns>
    private static Int64 GetAccountPromotionId(DataTable Promotions, String Filter)
    {
      DataRow[] _rows;

      // Only the first selected row is used, and 0 is returned when the filter matches nothing.
      _rows = Promotions.Select(Filter);

      if (_rows.Length > 0)
      {
        return (Int64)_rows[0]["ACP_UNIQUE_ID"];
      }

      return 0;
    } // GetAccountPromotionId

    //------------------------------------------------------------------------------ 
    // PURPOSE: Insert a bank transaction
    //
    //  PARAMS:
    //      - INPUT: 
    //             - OperationId
    //             - ExchangeResult
    //             - ExternalTrackData
    //             - Trx
    //      - OUTPUT : 
    //
    // RETURNS :
    //     - TRUE: OK
    //     - FALSE: Error                                           
    //
    public static Boolean DB_InsertBankTransaction(Int64 OperationId,
                                                   CurrencyExchangeResult ExchangeResult,
                                                   String ExternalTrackData,
                                                   SqlTransaction Trx)
    {
      CashierSessionInfo _session_info;
      StringBuilder _sb;
      BankTransactionData _bank_trans_data;
      String _account_track_data;
      Int32 _dummy;

      try
      {
        // Card
        _bank_trans_data = ExchangeResult.BankTransactionData;

        // When the external track data cannot be converted to the internal form, the raw value is
        // stored instead.
        if (!CardNumber.TrackDataToInternal(ExternalTrackData, out _account_track_data, out _dummy))
        {
          _account_track_data = ExternalTrackData;
        }

        // Cashier Session
        _session_info = CommonCashierInformation.CashierSessionInfo();

        //Operation:
        //BankTransactions
        _sb = new StringBuilder();
        // The column list and the @p parameter list follow the same order, and each @p name used
        // here must get a parameter below or SQL Server rejects the insert.
        _sb.AppendLine("INSERT INTO BANK_TRANSACTIONS ( ");
        _sb.AppendLine("                 BT_OPERATION_ID             ");
        _sb.AppendLine("             ,   BT_TYPE                     ");
        _sb.AppendLine("             ,   BT_DOCUMENT_NUMBER          ");
        _sb.AppendLine("             ,   BT_BANK_NAME                ");
        _sb.AppendLine("             ,   BT_HOLDER_NAME              ");
        _sb.AppendLine("             ,   BT_BANK_COUNTRY             ");
        _sb.AppendLine("             ,   BT_CARD_EXPIRATION_DATE     ");
        _sb.AppendLine("             ,   BT_CARD_TRACK_DATA          ");
        _sb.AppendLine("             ,   BT_AMOUNT                   ");
        _sb.AppendLine("             ,   BT_ISO_CODE                 ");
        _sb.AppendLine("             ,   BT_USER_ID                  ");
        _sb.AppendLine("             ,   BT_CASHIER_ID               "); //TerminalId
        _sb.AppendLine("             ,   BT_USER_NAME                "); //AuthorizedByUserName
        _sb.AppendLine("             ,   BT_CASHIER_NAME             "); //TerminalName
        _sb.AppendLine("             ,   BT_TRANSACTION_TYPE         ");
        _sb.AppendLine("             ,   BT_EDITED                   "); // CardEdited
        _sb.AppendLine("             ,   BT_CHECK_ROUTING_NUMBER     ");
        _sb.AppendLine("             ,   BT_CHECK_ACCOUNT_NUMBER     ");
        _sb.AppendLine("             ,   BT_CHECK_DATE               ");
        _sb.AppendLine("             ,   BT_COMMENTS                 ");
        _sb.AppendLine("             ,   BT_ACCOUNT_TRACK_DATA       ");
        _sb.AppendLine("             ,   BT_ACCOUNT_HOLDER_NAME      ");
        _sb.AppendLine("                 )                           ");  
        _sb.AppendLine("    VALUES  (  ");
        _sb.AppendLine("                 @pOperationId               ");
        _sb.AppendLine("             ,   @pType                      ");
        _sb.AppendLine("             ,   @pDocumentNumber            ");
        _sb.AppendLine("             ,   @pBankName                  ");
        _sb.AppendLine("             ,   @pHolderName                ");
        _sb.AppendLine("             ,   @pBankCountry               ");
        _sb.AppendLine("             ,   @pCardExpirationDate        ");
        _sb.AppendLine("             ,   @pCardTrackData             ");
        _sb.AppendLine("             ,   @pAmount                    ");
        _sb.AppendLine("             ,   @pIsoCode                   ");
        _sb.AppendLine("             ,   @pUserId                    ");
        _sb.AppendLine("             ,   @pCashierId                 "); //TerminalId
        _sb.AppendLine("             ,   @pUserName                  "); //AuthorizedByUserName
        _sb.AppendLine("             ,   @pCashierName               "); //TerminalName
        _sb.AppendLine("             ,   @pTransactionType           ");
        _sb.AppendLine("             ,   @pEdited                    "); // CardEdited
        _sb.AppendLine("             ,   @pCheckRoutingNumber        ");
        _sb.AppendLine("             ,   @pCheckAccountNumber        ");
        _sb.AppendLine("             ,   @pCheckDate                 ");
        _sb.AppendLine("             ,   @pComments                  ");
        _sb.AppendLine("             ,   @pAccountTrackdata          ");
        _sb.AppendLine("             ,   @pAccountHolderName         ");
        _sb.AppendLine("                 )                           "); 

        // The command runs on Trx's connection inside Trx, so the row becomes permanent only if
        // the caller commits.
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          //BankTransactions
          _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
          _cmd.Parameters.Add("@pType", SqlDbType.Int).Value = (Int32)_bank_trans_data.Type;
          _cmd.Parameters.Add("@pDocumentNumber", SqlDbType.NVarChar).Value = _bank_trans_data.DocumentNumber;
          
          // Bank, credit and debit card payments record the gross amount plus the card price, and
          // other subtypes record the gross amount alone. Example: gross 100 with card price 5
          // stores 105 for a credit card and 100 for any other subtype.
          if (_bank_trans_data.Type == CurrencyExchangeSubType.BANK_CARD ||
              _bank_trans_data.Type == CurrencyExchangeSubType.CREDIT_CARD ||
              _bank_trans_data.Type == CurrencyExchangeSubType.DEBIT_CARD)
          {
            _cmd.Parameters.Add("@pAmount", SqlDbType.Money).Value = ExchangeResult.GrossAmount + ExchangeResult.CardPrice;
          }
          else
          {
            _cmd.Parameters.Add("@pAmount", SqlDbType.Money).Value = ExchangeResult.GrossAmount;
          }

          _cmd.Parameters.Add("@pIsoCode", SqlDbType.NVarChar).Value = ExchangeResult.InCurrencyCode;
          _cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = _session_info.AuthorizedByUserId;
          _cmd.Parameters.Add("@pCashierId", SqlDbType.Int).Value = _session_info.TerminalId;
          _cmd.Parameters.Add("@pUserName", SqlDbType.NVarChar).Value = _session_info.AuthorizedByUserName;
          _cmd.Parameters.Add("@pCashierName", SqlDbType.NVarChar).Value = _session_info.TerminalName;
          _cmd.Parameters.Add("@pEdited", SqlDbType.Bit).Value = _bank_trans_data.CardEdited;
          _cmd.Parameters.Add("@pTransactionType", SqlDbType.Int).Value = _bank_trans_data.TransactionType;

          // Optional text fields are sent as DBNull when null or empty, so NULL is stored instead
          // of an empty string. Bank country, the edited flag and the transaction type are added
          // unconditionally as given.
          if (!String.IsNullOrEmpty(_account_track_data))
          {
            _cmd.Parameters.Add("@pAccountTrackdata", SqlDbType.NVarChar).Value = _account_track_data;
          }
          else
          {
            _cmd.Parameters.Add("@pAccountTrackdata", SqlDbType.NVarChar).Value = DBNull.Value;
          }
          
          if (!String.IsNullOrEmpty(ExchangeResult.BankTransactionData.AccountHolderName))
          {
            _cmd.Parameters.Add("@pAccountHolderName", SqlDbType.NVarChar).Value = ExchangeResult.BankTransactionData.AccountHolderName;
          }
          else
          {
            _cmd.Parameters.Add("@pAccountHolderName", SqlDbType.NVarChar).Value = DBNull.Value;
          }

          if (!String.IsNullOrEmpty(_bank_trans_data.BankName))
          {
            _cmd.Parameters.Add("@pBankName", SqlDbType.NVarChar).Value = _bank_trans_data.BankName;
          }
          else
          {
            _cmd.Parameters.Add("@pBankName", SqlDbType.NVarChar).Value = DBNull.Value;
          }

          if (!String.IsNullOrEmpty(_bank_trans_data.HolderName))
          {
            _cmd.Parameters.Add("@pHolderName", SqlDbType.NVarChar).Value = _bank_trans_data.HolderName;
          }
          else
          {
            _cmd.Parameters.Add("@pHolderName", SqlDbType.NVarChar).Value = DBNull.Value;
          }
          
          _cmd.Parameters.Add("@pBankCountry", SqlDbType.Int).Value = _bank_trans_data.BankCountry;
          
          if (!String.IsNullOrEmpty(_bank_trans_data.ExpirationDate))
          {
            _cmd.Parameters.Add("@pCardExpirationDate", SqlDbType.NVarChar).Value = _bank_trans_data.ExpirationDate;
          }
          else
          {
            _cmd.Parameters.Add("@pCardExpirationDate", SqlDbType.NVarChar).Value = DBNull.Value;
          }

          if (!String.IsNullOrEmpty(_bank_trans_data.TrackData))
          {
            _cmd.Parameters.Add("@pCardTrackData", SqlDbType.VarChar).Value = _bank_trans_data.TrackData;
          }
          else
          {
            _cmd.Parameters.Add("@pCardTrackData", SqlDbType.VarChar).Value = DBNull.Value;
          }
          
          if (!String.IsNullOrEmpty(_bank_trans_data.RoutingNumber))
          {
            _cmd.Parameters.Add("@pCheckRoutingNumber", SqlDbType.NVarChar).Value = _bank_trans_data.RoutingNumber;
          }
          else
          {
            _cmd.Parameters.Add("@pCheckRoutingNumber", SqlDbType.NVarChar).Value = DBNull.Value;
          }
          
          if (!String.IsNullOrEmpty(_bank_trans_data.AccountNumber))
          {
            _cmd.Parameters.Add("@pCheckAccountNumber", SqlDbType.NVarChar).Value = _bank_trans_data.AccountNumber;
          }
          else
          {
            _cmd.Parameters.Add("@pCheckAccountNumber", SqlDbType.NVarChar).Value = DBNull.Value;
          }
          // DateTime.MinValue stands for no check date and is stored as NULL.
          if (_bank_trans_data.CheckDate > DateTime.MinValue)
          {
            _cmd.Parameters.Add("@pCheckDate", SqlDbType.DateTime).Value = _bank_trans_data.CheckDate;
          }
          else
          {
            _cmd.Parameters.Add("@pCheckDate", SqlDbType.DateTime).Value = DBNull.Value;
          }
          if (!String.IsNullOrEmpty(_bank_trans_data.Comments))
          {
            _cmd.Parameters.Add("@pComments", SqlDbType.NVarChar).Value = _bank_trans_data.Comments;
          }
          else
          {
            _cmd.Parameters.Add("@pComments", SqlDbType.NVarChar).Value = DBNull.Value;
          }

          // Exactly one affected row counts as success, and any other count returns false.
          // Exceptions are logged and also give false.
          if (_cmd.ExecuteNonQuery() != 1)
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
    } // DB_InsertBankTransaction

    /// <summary>
    /// The cash-in tax is amount × base percent × tax percent / 10000. Both percents are read from
    /// the Cashier params, negative values are clamped to 0, and the result is rounded to 2
    /// decimals away from zero. Example: 1000 with base 50 and tax 10 gives 1000 × 50 × 10 / 10000
    /// = 50.00.
    /// </summary>
    public static Currency CalculateCashInTax(Currency cashIn)
    {

      Decimal cashInTaxBase;
      Decimal cashInTaxPct;
      
      cashInTaxBase = Math.Max(0, GeneralParam.GetDecimal("Cashier", "CashInTax.BasePct"));
      cashInTaxPct = Math.Max(0, GeneralParam.GetDecimal("Cashier", "CashInTax.Pct"));

      return (Currency)Math.Round(((Decimal)cashIn
                  * (Currency)cashInTaxBase
                  * (Currency)cashInTaxPct) / 10000, 2, MidpointRounding.AwayFromZero);
    }
   
    /// <summary>
    /// Uses the same formula as CalculateCashInTax, but with the GamingTables percents. Example:
    /// 250 with base 100 and tax 2 gives 250 × 100 × 2 / 10000 = 5.00.
    /// </summary>
    public static Currency CalculateCashInTaxGamingTables(Currency CashIn)
    {
      Decimal _gaming_tables_tax_base_pct;
      Decimal _gaming_tables_tax_pct;

      _gaming_tables_tax_base_pct = Math.Max(0, GeneralParam.GetDecimal("GamingTables", "CashInTax.BasePct"));
      _gaming_tables_tax_pct = Math.Max(0, GeneralParam.GetDecimal("GamingTables", "CashInTax.Pct"));

      return (Currency)Math.Round(((Decimal)CashIn
                  * (Currency)_gaming_tables_tax_base_pct
                  * (Currency)_gaming_tables_tax_pct) / 10000, 2, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Custody is cashIn × percent / 100, rounded to 2 decimals away from zero. The gaming-table
    /// percent is used when applyGamingTableTaxCustody is set and the general one otherwise, and a
    /// negative percent counts as 0. Example: 200 at 5 percent gives 10.00.
    /// </summary>
    public static Currency CalculateTaxCustody(Currency cashIn, Boolean applyGamingTableTaxCustody)
    {
      Decimal _tax_custody_pct;

      if (applyGamingTableTaxCustody)
      {
        _tax_custody_pct = Math.Max(0, Misc.GamingTablesTaxCustodyPct());
      }
      else
      {
        _tax_custody_pct = Math.Max(0, Misc.TaxCustodyPct());
      }
      return (Currency)Math.Round(((Decimal)cashIn * (Currency)_tax_custody_pct) / 100, 2, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Splits a tax-inclusive gross into base and tax using the Cashier Split.B.Tax.Pct param. With
    /// a percent of 0 or less both outputs stay 0; base is not set to gross.
    /// </summary>
    public static void CalculateSplit2Tax(Currency gross, out Currency baseTax, out Currency tax)
    {
      Decimal _pct;

      baseTax = 0;
      tax = 0;

      _pct = GeneralParam.GetDecimal("Cashier", "Split.B.Tax.Pct", 0);
      if (_pct > 0)
      {
       // Base is first estimated as gross / (1 + pct/100), tax is taken from that rounded base,
       // and base is then recomputed as gross minus tax, so base + tax equals gross exactly.
       // Example: gross 100 at 16 percent gives 86.2068… → 86.21, tax 13.7936 → 13.79, and base
       // 100 − 13.79 = 86.21.
       baseTax = Math.Round((Decimal)gross / (1 + _pct / 100), 2, MidpointRounding.AwayFromZero);
       tax = Math.Round(((Decimal)baseTax * (Currency)_pct) / 100, 2, MidpointRounding.AwayFromZero);
       baseTax = (Decimal)gross - (Decimal)tax;
      }
      
    } // CalculateSplit2Tax

    //------------------------------------------------------------------------------
    //Purpose : Calculate amount applying taxes. 
    //Params :
    //         - Input:
    //              - CardPrice
    //              - CashInSplit2
    //         - Output:
    //              - TotalBase,
    //              - TotalTax
    //Returns :
    //          
    //Notes :        
    public static void CalculateSplit2Tax(Currency cardPrice, Currency cashInSplit2, out Currency totalBaseTax, out Currency totalTax)
    {
      // The single-amount split is applied to the card price and to the split-2 cash-in separately
      // and the results are added, so each part is rounded on its own. Example at 16 percent: 116
      // and 58 give bases 100 and 50 and taxes 16 and 8, for totals of 150 and 24.
      totalBaseTax = 0;
      totalTax = 0;
      Currency theBase;
      Currency tax;

      CalculateSplit2Tax(cardPrice, out theBase, out tax);

      totalBaseTax = totalBaseTax + theBase;
      totalTax = totalTax + tax;

      CalculateSplit2Tax(cashInSplit2, out theBase, out tax);

      totalBaseTax = totalBaseTax + theBase;
      totalTax = totalTax + tax;
    } //CalculateSplit2Tax

    //------------------------------------------------------------------------------
    // PURPOSE: Calculate the card deposit to pay when the card hasn't been paid
    //
    //  PARAMS:
    //      - INPUT: 
    //          - CardData
    //      - OUTPUT : 
    //          
    //
    // RETURNS :
    //
    //   NOTES:
    public static Currency CardDepositToPay(CardData cardData)
    {
      CardSettings _settings;
      Currency _card_to_pay;

      _settings = new CardSettings();
      _card_to_pay = 0;

      // A paid card owes nothing, and price settings are loaded only for unpaid cards. An empty
      // holder name means an anonymous card, which owes the anonymous price unless it is virtual,
      // in which case it owes 0. A card with a holder name owes the C2Go personal price or the
      // regular personal price.
      if (!cardData.CardPaid)
      {
        CardData.DB_CardPriceSettings(ref _settings);
        if (cardData.PlayerTracking.HolderName == "")
        {
          if (!cardData.IsVirtualCard)
          {
            _card_to_pay = _settings.AnonymCardPrice;
          }
        }
        else
        {
          _card_to_pay = cardData.IsCardC2Go ? _settings.C2GoPersonalCardPrice : _settings.PersonalCardPrice;
        }
      }

      return _card_to_pay;

    } // CardDepositToPay

    //------------------------------------------------------------------------------
    // PURPOSE: Check if is possible to add a promotion of type non redeemable
    //
    //  PARAMS:
    //      - INPUT: 
    //             - AccountId
    //      - OUTPUT : 
    //             - GiftMsg
    //
    // RETURNS :
    //     - TRUE: OK
    //     - FALSE: Error                                           
    //
    public static Boolean CheckAddNotRedeemable(Int64 accountId, out Gift.GIFT_MSG giftMsg)
    {
      int _tmp;
      decimal _balance_total_nr;
      decimal _balance_manual_nr;
      decimal _balance_promo_nr;
      int _psa_not_redeemable_limit = 0;
      Boolean _limit_total_not_redeemable;
      Boolean _limit_manual_not_redeemable;

      giftMsg = Gift.GIFT_MSG.UNKNOWN;

      // Unparsable values fall back differently: the total-balance rule defaults to off (0) and
      // the manual-balance rule defaults to on (1). Only the value 1 enables a rule.
      if (!int.TryParse(GeneralParam.Value("ManualPromotions", "OnlyWhenTotalNotRedeemableBalanceIsZero"), out _tmp))
      {
        _tmp = 0;
      }
      _limit_total_not_redeemable = (_tmp == 1);

      if (!int.TryParse(GeneralParam.Value("ManualPromotions", "OnlyWhenManuallyAddedNotRedeemableBalanceIsZero"), out _tmp))
      {
        _tmp = 1;
      }
      _limit_manual_not_redeemable = (_tmp == 1);

      // With both rules off the account is accepted without any database read. giftMsg stays
      // UNKNOWN on every successful return.
      if (_limit_total_not_redeemable || _limit_manual_not_redeemable)
      {
        // Search account non-redeemable balance
        _balance_total_nr = 0;
        _balance_manual_nr = 0;
        _balance_promo_nr = 0;

        // The balances are read in a DB_TRX of this method's own, not in a caller's transaction.
        using (DB_TRX _db_trx = new DB_TRX())
        {
          if (!CardData.NotRedeemableParts(accountId, out _balance_total_nr, out _balance_promo_nr, out _balance_manual_nr, _db_trx.SqlTransaction))
          {
            giftMsg = Gift.GIFT_MSG.CARD_ERROR;
            return false;
          }
        }

        // Determine non-redeemable limit of promotion type Add manual NR limit
        _psa_not_redeemable_limit = Promotion.PromotionNonRedeemLimit();

        // A nonzero promotion limit replaces both rules, and only the total non-redeemable balance
        // is compared with it. Example: with limit 100, a total of 150 is rejected and a total of
        // 100 passes. With no limit, the total rule needs a zero total, and the manual rule needs
        // zero manual and zero promotional parts.
        if (_psa_not_redeemable_limit != 0)
        {
          // Check if limit on Non-Redeemable
          if (_psa_not_redeemable_limit < _balance_total_nr)
          {
            // Player has more non redeemable than the limit
            giftMsg = Gift.GIFT_MSG.CARD_HAS_NON_REDEEMABLE;
            return false;
          }
        }
        else
        {
          if (_limit_total_not_redeemable && _balance_total_nr != 0)
          {
            // Player hasn't zero non-redeemable
            giftMsg = Gift.GIFT_MSG.CARD_HAS_NON_REDEEMABLE;
            return false;
          }

          if (_limit_manual_not_redeemable)
          {
            if (_balance_manual_nr != 0 || _balance_promo_nr != 0)
            {
              // Player hasn't zero NR manual or promotional
              giftMsg = Gift.GIFT_MSG.CARD_HAS_NON_REDEEMABLE;
              return false;
            }
          }
        } // if
      } // if

      return true;
    } // CheckAddNotRedeemable

    /// <summary>
    /// Loads amountToAdd onto the account as promotional credit through a full recharge inside Trx.
    /// VoucherList and OperationId get the recharge results only on success; on earlier failures
    /// they remain an empty list and 0.
    /// </summary>
    public static Boolean ProcessRecharge(CashierSessionInfo sessionInfo, Int64 accountId, Currency amountToAdd, Boolean externalLoyaltyProgram, Promotion.PROMOTION_TYPE PromotionType, String ElpDetails, Misc.RechargeTerminalType TerminalType, SqlTransaction Trx, out ArrayList VoucherList, out Int64 OperationId, out Boolean PromoAsCashIn, out DataTable DtAccountPromotion)
    {
      RechargeInputParameters _input_params;
      Currency _redeemable;
      Boolean _is_tito;
      Boolean _is_gift_as_cashin;
      OperationCode _op_code;
      CardData _card_data;
      Int64 _operation_id;
      String _error_str;
      AccountPromotion _accountPromotion;
      RechargeOutputParameters _output_params;

      _input_params = new RechargeInputParameters();
      _redeemable = 0;
      _is_tito = TITO.Utils.IsTitoMode();
      _is_gift_as_cashin = false;
      PromoAsCashIn = false;

      DtAccountPromotion = AccountPromotion.CreateAccountPromotionTable();

      Currency _won_lock = 0;
      Currency _bonus_amount = 0;

      _bonus_amount = amountToAdd;

      // An EXTERNAL_REDEEM gift goes into the operation as won lock with no bonus amount. Every
      // other type records the full amount as bonus.
      if (PromotionType == Promotion.PROMOTION_TYPE.EXTERNAL_REDEEM)
      {
        // WonLock only when gift is REDEEMABLE                  
        _won_lock = amountToAdd;
        _bonus_amount = 0;
        // When redeemable gifts count as cash-in, the recharge runs with NoMoney and the amount
        // passed as redeemable, and vouchers are generated only outside TITO mode. PromoAsCashIn
        // is set here, before any later step can fail.
        _is_gift_as_cashin = GeneralParam.GetBoolean("Gifts.RedeemableCredits", "AsCashIn", false);
        if (_is_gift_as_cashin)
        {
          _input_params.GenerateVouchers = !_is_tito;
          _input_params.NoMoney = true;
          _redeemable = amountToAdd;
          PromoAsCashIn = true;
        }
      }

      VoucherList = new ArrayList();
      OperationId = 0;

      // Get Card Data
      _card_data = new CardData();
      if (!CardData.DB_CardGetAllData(accountId, _card_data, Trx))
      {
        return false;
      }

      AccountMovementsTable _account_movements;
      CashierMovementsTable _cashier_movements;

      _account_movements = new AccountMovementsTable(sessionInfo);
      _cashier_movements = new CashierMovementsTable(sessionInfo);

      // Insert the promotion has made
      if (_input_params.NoMoney)
      {
        _op_code = OperationCode.GIFT_REDEEMABLE_AS_CASHIN;
        _accountPromotion = new AccountPromotion();
        _accountPromotion.Id = 0;
      }
      else
      {
        // Other cases read the promotion configured for PromotionType. The NoMoney case instead
        // uses an empty AccountPromotion with id 0.
        _op_code = OperationCode.PROMOTION;
        if (!Promotion.ReadPromotionData(Trx, PromotionType, out _accountPromotion))
        {
          return false;
        }
      }

      // The operation row takes the code, promotion id, won lock and bonus chosen above. Its new
      // id is passed on to the promotion row and to the recharge.
      if (!Operations.DB_InsertOperation(_op_code
                                         , _card_data.AccountId
                                         , sessionInfo.CashierSessionId
                                         , 0
                                         , _accountPromotion.Id
                                         , _won_lock
                                         , _bonus_amount
                                         , 0
                                         , 0
                                         , String.Empty
                                         , out _operation_id
                                         , out _error_str
                                         , Trx
                                        ))
      {
        return false;
      }

      // Additional information
      if (!_input_params.NoMoney)
      {
        // A promotion row for this operation is added to DtAccountPromotion only when real
        // promotion credit is given, and the caller receives that table through the out parameter.
        if (!AccountPromotion.AddPromotionToAccount(_operation_id, _card_data.AccountId, _card_data.PlayerTracking.CardLevel,
                                                     0, 0, true, amountToAdd, _accountPromotion, DtAccountPromotion))
        {
          return false;
        }

        // External loyalty details go into row 0, because the table was empty before the call
        // above added its row.
        if (externalLoyaltyProgram)
        {
          DtAccountPromotion.Rows[0]["ACP_DETAILS"] = ElpDetails;
        }
      }

      _input_params.AccountLevel = _card_data.PlayerTracking.CardLevel;
      _input_params.AccountId = _card_data.AccountId;
      // The card is marked as paid with price 0, so no card price enters the recharge input.
      _input_params.CardPaid = true;
      _input_params.CardPrice = 0;
      _input_params.ExternalTrackData = _card_data.TrackData;
      _input_params.VoucherAccountInfo = _card_data.VoucherAccountInfo();

      // Generate the Recharge
      if (!DB_Recharge(_operation_id, _input_params, _redeemable, DtAccountPromotion, _account_movements, _cashier_movements, TerminalType, Trx, out _output_params))
      {
        // The movement tables passed to DB_Recharge are saved afterwards, account movements before
        // cashier movements. A failure at any step returns false and leaves Trx to the caller.
        return false;
      }

      // Save in DB
      if (!_account_movements.Save(Trx))
      {
        return false;
      }

      if (!_cashier_movements.Save(Trx))
      {
        return false;
      }

      VoucherList = _output_params.VoucherList;
      OperationId = _operation_id;

      return true;

    } // ProcessRecharge

    /// <summary>
    /// Convenience overload for callers that need neither PromoAsCashIn nor the account promotion
    /// table; both are discarded.
    /// </summary>
    public static Boolean ProcessRecharge(CashierSessionInfo SessionInfo, Int64 AccountId, Currency AmountToAdd, Boolean ExternalLoyaltyProgram,
                                          Promotion.PROMOTION_TYPE PromotionType, String ElpDetails, Misc.RechargeTerminalType TerminalType, SqlTransaction Trx,
                                          out ArrayList VoucherList, out Int64 OperationId)
    {
      Boolean _promo_as_cash_in;
      DataTable _dt_account_promotion;

      return ProcessRecharge(SessionInfo, AccountId, AmountToAdd, ExternalLoyaltyProgram, PromotionType, ElpDetails, TerminalType, Trx,
                             out VoucherList, out OperationId,
                             out _promo_as_cash_in, out _dt_account_promotion);
    }
    
    /// <summary>
    /// Determine Recharge Operation to perform. 
    /// </summary>
    /// <returns></returns>
    public static OperationCode EvalOperationCode(Int64 promotion_id, SqlTransaction SqlTrx)
    {
      // Taxed promotion operations are on unless this param is false. When on, only a redeemable
      // promotion with apply_tax gives PROMOTION_WITH_TAXES, and everything else gives PROMOTION.
      if (GeneralParam.GetBoolean("Cashier", "Promotions.RE.Tax.Enabled", true))
      {
        Promotion.TYPE_PROMOTION_DATA _promotion;
        _promotion = new Promotion.TYPE_PROMOTION_DATA();
        Promotion.ReadPromotionData(SqlTrx, promotion_id, _promotion);
        if (_promotion.credit_type == ACCOUNT_PROMO_CREDIT_TYPE.REDEEMABLE && _promotion.apply_tax)
        {
          return OperationCode.PROMOTION_WITH_TAXES;
        }
      }

      return OperationCode.PROMOTION;
    }

    #endregion Public

    #region CashDesk Draws
    /// <summary>
    /// Called after a cashdesk draw is finished.
    /// </summary>
    /// <param name="TerminalId"></param>
    /// <param name="AccountId"></param>
    /// <param name="DbTrx"></param>
    /// <param name="Draw"></param>
    /// <param name="WebGameTablet"></param>
    public static Boolean Common_CashdekDrawFinished(int TerminalId, Int64 AccountId, DB_TRX DbTrx, out Result Draw, string WebGameTablet = "No")
    {
      TerminalDrawPrizePlanGames _terminal_draw_prize_plan_games;
      TerminalDrawAccountEntity _terminalDrawAccountEntity;

      _terminalDrawAccountEntity = new TerminalDrawAccountEntity();
      _terminalDrawAccountEntity.AccountId = AccountId;
      _terminalDrawAccountEntity.TerminalId = TerminalId;

      CashDeskDrawBusinessLogic.ENUM_DRAW_CONFIGURATION _draw_configuration;
      // The draw configuration and the cashier draw game are read here and passed in, the game
      // through the same transaction that processes the draw. Draw is assigned by
      // TerminalDrawProcessDraw, and WebGameTablet is forwarded unchanged with a default of "No".
      _draw_configuration = CashDeskDraw.GetDrawConfiguration();

      if (!WELVOLIA.Common.TerminalDraw.TerminalDraw.TerminalDrawProcessDraw(TerminalId,
                                                                        _terminalDrawAccountEntity,
                                                                        Cashier.GetCashierDrawGame(DbTrx.SqlTransaction),
                                                                        out _terminal_draw_prize_plan_games,
                                                                        DbTrx.SqlTransaction,
                                                                        _draw_configuration,
                                                                        out Draw,
                                                                        WebGameTablet))
      {
        // A failure is logged with the terminal id and reported as false. The caller owns DbTrx
        // and decides whether to commit it.
        Log.Error(String.Format("Common_CashdekDrawFinished. Error closing cahsdesk draw.  Terminal: {0}.", TerminalId));

        return false;
      }

      return true;
    }
    #endregion CashDesk Draws
  }
}
