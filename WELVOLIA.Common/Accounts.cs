/*
 * Helpers of the Accounts class used while recharging an account and at the cashier. A promotions
 * DataTable is split into rows whose promo game id is above 1 and the rest. Both groups are
 * inserted as account promotions inside the caller's SqlTransaction, the resulting unique ids are
 * copied back into the caller's table, and promo-game rows get terminal draws. AddTerminalDraws
 * drives that path in order: an optional welcome draw, then promotions without a promo game, then
 * each promo-game promotion with its flag check and draw. The rest records a bank transaction row,
 * computes cash-in, custody and split-B taxes from general parameters, prices an unpaid card, and
 * decides whether non-redeemable credit may be added. Database steps report failure by returning
 * false, and several of them log a caught exception.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using Bralavia.Logger;
using WELVOLIA.CommonA;
using PROMOTION_TYPE = Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE;

namespace WELVOLIA.Common
{

  public partial class Accounts
  {
    /// <summary>
    /// Returns whether any promo-game row resolves to a PlayPoint draw, as decided by
    /// GetPlayDrawBetAmount. The bet amount it computes is discarded. With promo games disabled the
    /// answer is false and the table is not read.
    /// </summary>
    private static bool ContainsPlayPointsPromotions(DataTable Promotions)
    {
      if (!Misc.IsPromoGamesEnabled())
      {
        return false;
      }

      Decimal BetAmount;
      Boolean IsPlayPoint;
      // A failure is only logged. IsPlayPoint then holds whatever was accumulated for the rows
      // read before the exception, so the method can still return true.
      if (!GetPlayDrawBetAmount(Promotions, out BetAmount, out IsPlayPoint))
      {
        Log.Error("Error on GetPlayDrawBetAmount(): Getting PlayDraw Bet amount");
      }

      return IsPlayPoint;
    } // ContainsPlayPointsPromotions

    /// <summary>
    /// True as soon as one row with a promo game id above 1 has promotion type Custom and its
    /// PromoGame loads with type PlayCash. False when promo games are disabled or no row matches.
    /// </summary>
    private static Boolean ContainsPlayCashPromotionWithMinimumRecharge0(DataTable Promotions)
    {
      PromoGame PromoGame;
      PROMOTION_TYPE PromoType;
      String Filter;
      if (!Misc.IsPromoGamesEnabled())
      {
        return false;
      }

      // Formats to the filter text "PM_PROMOGAME_ID > 1". Every promo-game split in this class
      // uses the same threshold, and GetPromotionsWithoutPromoGame takes the complement with <=.
      Filter = String.Format("PM_PROMOGAME_ID > {0}", 1L);

      foreach (DataRow Row in Promotions.Select(Filter))
      {
        // Column 24 is read as the promo game id and column 7 as the promotion type. A null type
        // becomes Undefined, so that row cannot pass the Custom test below.
        PromoGame = new PromoGame((Int64) Row[24]);
        PromoType = PROMOTION_TYPE.Undefined;
        if (Row[7] != DBNull.Value)
        {
          PromoType = (PROMOTION_TYPE) Row[7];
        }

        if (PromoType == PROMOTION_TYPE.Custom && PromoGame.Type == PromoGame.GameType.PlayCash) return true;
      }

      return false;
    }

    /// <summary>
    /// Copies each row whose promo game id is 1 or less into a new table built by
    /// AccountPromotion.CreateAccountPromotionTable, so it has the account-promotion layout.
    /// ImportRow copies values and row state, and the source rows stay in the caller's table.
    /// </summary>
    private static DataTable GetPromotionsWithoutPromoGame(DataTable Promotions)
    {
      DataTable PromotionsWithoutPromogames;
      String Filter;

      PromotionsWithoutPromogames = AccountPromotion.CreateAccountPromotionTable();
      Filter = String.Format("PM_PROMOGAME_ID <= {0}", 1L);
      foreach (DataRow Promo in Promotions.Select(Filter))
      {
        PromotionsWithoutPromogames.ImportRow(Promo);
      }

      return PromotionsWithoutPromogames;
    }

    /// <summary>
    /// Creates the terminal draw for one promo-game promotion by passing the recharge splits, bet
    /// amount and game type to TerminalDraw.GenerateTerminalDrawRecharge inside the caller's
    /// transaction. UniqueId is the account-promotion id returned by the insert. ErrorCode starts
    /// as RECHARGE_CANCELLED, so an exception leaves that code and an empty message.
    /// </summary>
    private static Boolean AddPromoGameTerminalDraw(Int64 OperationId,
                                                      Int64 AccountId,
                                                      Int64 UniqueId,
                                                      Currency SplitA,
                                                      Currency SplitB,
                                                      Currency BetAmount,
                                                      Int64 PromoGameId,
                                                      Boolean IsPlayPoint,
                                                      DataRow Row,
                                                      out RECHARGE_ERROR_CODE ErrorCode,
                                                      out String ErrorMessage,
                                                      SqlTransaction SqlTrx)
    {
      ErrorCode = RECHARGE_ERROR_CODE.RECHARGE_CANCELLED;
      ErrorMessage = String.Empty;
      try
      {
        PromoGame PromoGame = new PromoGame(PromoGameId);

        // When the caller found a PlayPoint row, the game's loaded type is replaced by PlayPoint.
        // That type is what the draw generation receives.
        if (IsPlayPoint)
        {
          PromoGame.Type = PromoGame.GameType.PlayPoint;
        }

        if (!WELVOLIA.CommonA.TerminalDraw.TerminalDraw.GenerateTerminalDrawRecharge(OperationId,
                                                     AccountId,
                                                     SplitA,
                                                     SplitB,
                                                     BetAmount,
                                                     PromoGameId,
                                                     PromoGame.Type,
                                                     UniqueId,
                                                     out ErrorCode,
                                                     out ErrorMessage,
                                                     SqlTrx))
        {
          return false;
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
    /// Insert AcountPromotion Register
    /// </summary>
    private static Boolean InsertAccountPromotions_WithoutPromoGame(DataTable Promotions, 
                                                                    Int32 NumTokens,
                                                                    SqlTransaction SqlTrx)
    {
      // Inserts all non-promo-game promotions in a single InsertAccountPromotions call within
      // SqlTrx. It then copies column 0 of the copied rows back into the caller's table by
      // matching column 3, so the write-back has to follow the insert.
      try
      {
        Int64 AcPromoId;
        DataTable PromotionsWithoutPromogames = GetPromotionsWithoutPromoGame(Promotions);

        // The second and third flags are false here, while the promo-game path passes true as the
        // third. The returned AcPromoId is not used on this path.
        if (!AccountPromotion.InsertAccountPromotions(PromotionsWithoutPromogames,
                                                      false,
                                                      false,
                                                      out AcPromoId,
                                                      SqlTrx,
                                                      NumTokens,
                                                      false)) 
        {
          return false;
        }

        //Set AcPromoUniqueId in Adjusted Promotions table.
        SetAccountPromotionsUniqueId(Promotions, PromotionsWithoutPromogames);

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Get Bet Amount for Promotions
    /// </summary>
    private static Boolean GetPlayDrawBetAmount(DataTable Promotions, out Decimal BetAmount, out Boolean IsPlayPoint)
    {
      PromoGame PromoGame;
      Decimal PromoGameBetAmount;
      String Filter;
      PROMOTION_TYPE PromoType;

      // Both outputs are reset first, so an exception part-way returns false with the sums of the
      // rows already read.
      BetAmount = 0;
      IsPlayPoint = false;

      try
      {
        // Only rows with a promo game id above 1 contribute. A table with none returns true with
        // BetAmount 0 and IsPlayPoint false.
        Filter = String.Format("PM_PROMOGAME_ID > {0}", 1L);
                
        foreach (DataRow Row in Promotions.Select(Filter))
        {
          PromoGame = new PromoGame((Int64)Row[24]);
          PromoType = Row[7] != DBNull.Value ? (PROMOTION_TYPE)Row[7] : PROMOTION_TYPE.Undefined;

          // The PlayPoint decision comes from the promotion type through IsPlayPointDraw, not from
          // the stored game type.
          Boolean RowIsPlayPoint = IsPlayPointDraw(PromoType);
          IsPlayPoint |= RowIsPlayPoint;

          // IsPlayPoint is true when any row selects a PlayPoint draw, while BetAmount is the sum
          // over all rows.
          if (RowIsPlayPoint)
          {
            // Example: a PlayPoint row whose column 18 holds 5 and a non-PlayPoint row whose game
            // price is 10 give BetAmount 15 and IsPlayPoint true. A null column 18 adds 0. With
            // the one-row table from InsertAccountPromotions_WithPromoGame the sum is just that
            // row's amount.
            PromoGameBetAmount = Row[18] != DBNull.Value ? (Decimal)Row[18] : 0;
          }
          else
          {
            PromoGameBetAmount = PromoGame.Price;
          }

          BetAmount += PromoGameBetAmount;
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
    /// Insert AcountPromotion Register
    /// </summary>
    private static Boolean InsertAccountPromotions_WithPromoGame(Int64 OperationId, Int64 AccountId, Currency SplitA, Currency SplitB, DataTable Promotions, out RECHARGE_ERROR_CODE ErrorCode, out String ErrorMessage, Int32 NumTokens, SqlTransaction SqlTrx)
    {
      DataTable PromotionsWithPromogames;
      Decimal BetAmount;
      Int64 PromoGameId;
      Boolean IsPlayPoint;
      String Filter;
      int PromoGameCount;
      Int64 AcPromoId;
      Boolean IsCashInSession;

      // ErrorCode defaults to RECHARGE_CANCELLED with an empty message. Only
      // AddPromoGameTerminalDraw replaces them, so a failure in the insert or flag steps before
      // any draw is generated reports that default.
      ErrorCode = RECHARGE_ERROR_CODE.RECHARGE_CANCELLED;
      ErrorMessage = String.Empty;
      IsCashInSession = true;

      try
      {
        PromoGameCount = 0;

        // Disabled promo games, or a table without promo-game rows, count as success with nothing
        // inserted, so AddTerminalDraws can continue.
        if (!Misc.IsPromoGamesEnabled())
        {
          return true;
        }

        if (!ContainsPromoGamePromotion(Promotions))
        {
          return true;
        }

        Filter = String.Format("PM_PROMOGAME_ID > {0}", 1L);
        // Each promo-game row is processed on its own. A one-row table is built so the bet amount,
        // insert and flag check apply to that promotion alone. The first failing step returns
        // false at once, leaving earlier rows' work inside SqlTrx for the caller's transaction.
        foreach (DataRow Row in Promotions.Select(Filter))
        {
          // Reset per row so that the manual-PlayCash result of one row does not suppress the draw
          // of the next.
          IsCashInSession = true;
          PromotionsWithPromogames = AccountPromotion.CreateAccountPromotionTable();
          PromotionsWithPromogames.ImportRow(Row);

          if (!GetPlayDrawBetAmount(PromotionsWithPromogames, out BetAmount, out IsPlayPoint))
          {
            return false;
          }

          // The flag check that follows reads acp_promo_id and pm_spent_flags from the imported
          // row, so the one-row table must carry those columns with non-null values of those
          // types.
          if (!AccountPromotion.InsertAccountPromotions(PromotionsWithPromogames,
                                                        false,
                                                        true,
                                                        out AcPromoId,
                                                        SqlTrx,
                                                        NumTokens,
                                                        false))
          {
            return false;
          }

          //Required promotion flags have to be spent at promotion to PlayCash.
          if (!CheckAndSpendRequiredPromotionFlags(AccountId,
                                                   (Int64)PromotionsWithPromogames.Rows[0]["acp_promo_id"],
                                                   (Boolean)PromotionsWithPromogames.Rows[0]["pm_spent_flags"],
                                                   SqlTrx))
          {
            return false;
          }

          //Set AcPromoUniqueId in Adjusted Promotions table.
          SetAccountPromotionsUniqueId(Promotions, PromotionsWithPromogames);

          // Column 24 holds the promo game id used for the type check below and for the draw.
          PromoGameId = (Int64)Row[24];

          //If PlayCash is set to manual, we must not add terminal draw on promotion insertion.
          if (!Promotion.ExecutePlayCashAutomatically() && new PromoGame(PromoGameId).Type == PromoGame.GameType.PlayCash)
          {
            // The manual setting matters only when PlayCash is not executed automatically and the
            // game is PlayCash. In that case a manual promotion gets no terminal draw now; every
            // other case gets one.
            IsCashInSession = !Promotion.IsPlayCashManual(PromotionsWithPromogames.Rows[0]["acp_promo_id"].ToString(), SqlTrx);
          }

          if (IsCashInSession)
          {
            if (!AddPromoGameTerminalDraw(OperationId,
                                        AccountId,
                                        AcPromoId,
                                        SplitA,
                                        SplitB,
                                        BetAmount,
                                        PromoGameId,
                                        IsPlayPoint,
                                        Row,
                                        out ErrorCode,
                                        out ErrorMessage,
                                        SqlTrx))
            {
              Log.Message(String.Format("Error on AddTerminalDraws(): Error adding PromoGame Terminal Draw. AccountId {0}", AccountId));
              return false;
            }
          }

          PromoGameCount++;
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
    /// Check & Spend Required Promotion Flags
    /// </summary>
    private static Boolean CheckAndSpendRequiredPromotionFlags(Int64 AccountId, Int64 PromotionId, Boolean SpentFlag, SqlTransaction SqlTrx)
    {
      // Verifies that the account holds every flag the promotion's grant list requires, in at
      // least the required count, and then spends them when SpentFlag is true. Example: a required
      // flag with count 3 against an account holding that flag with count 2 returns false. With
      // count 3 it passes and, if SpentFlag is set, 3 are spent through
      // JunketsBusinessLogic.SpendFlags.
      DataTable Flags, GrantFlags, FlagsActive;
      bool Found = false;

      // When spending required flags is not allowed, the whole check is skipped and the promotion
      // proceeds.
      if (!Promotion.SpentRequiredFlagsAllowed())
      {
        return true;
      }

      if (!Promotion.ReadPromotionFlags(PromotionId, SqlTrx, out Flags, out GrantFlags))
      {
        return false;
      }

      // No grant flag with a count above zero means nothing is required.
      if (GrantFlags.Select("PF_FLAG_COUNT > 0").Length == 0)
      {
        return true;
      }

      // Get user flags
      if (!Promotion.GetActiveFlags(AccountId, SqlTrx, out FlagsActive))
      {
        return false;
      }

      // At least one flag is required at this point, so an account with no active flags fails.
      if (FlagsActive.Rows.Count == 0)
      {
        return false;
      }

      // Check user flags
      foreach (DataRow Flag in GrantFlags.Rows)
      {
        if (Flag["PF_FLAG_COUNT"] == DBNull.Value)
        {
          continue;
        }

        // Found marks a required flag not yet seen among the user's flags, and a matching id
        // clears it. A required count of 0 still needs the flag to be present. Grant rows with a
        // null count are skipped.
        Found = true; // Flag Required

        foreach (DataRow UserFlag in FlagsActive.Rows)
        {
          if ((Int64)Flag["PF_FLAG_ID"] == (Int64)UserFlag["AF_FLAG_ID"])
          {
            Found = false; // User Flag Match

            if ((Int32)Flag["PF_FLAG_COUNT"] > (Int32)UserFlag["AF_COUNT"])
            {
              return false; // Not enough flags
            }
          }
        }

        if (Found)
        {
          return false;
        }
      }

      // Spending starts only after every requirement passed, so a failed check spends nothing.
      // When SpentFlag is false the loop does nothing. Otherwise each grant row is spent, with a
      // null id or count passed as 0.
      foreach (DataRow Flag in GrantFlags.Rows)
      {
        if (!SpentFlag)
        {
          // Avoid spent flags   
          continue;
        }

        if (!Junkets.JunketsBusinessLogic.SpendFlags(AccountId, Flag["PF_FLAG_ID"] != DBNull.Value ? (Int64)Flag["PF_FLAG_ID"] : 0, Flag["PF_FLAG_COUNT"] != DBNull.Value ? (Int32)Flag["PF_FLAG_COUNT"] : 0, SqlTrx))
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Check if Promotions contains PromoGame
    /// </summary>
    private static Boolean ContainsPromoGamePromotion(DataTable Promotions)
    {
      // True when AccountPromotion.ContainsPromoGamePromotion accepts any row; false for an empty
      // table.
      foreach (DataRow Row in Promotions.Rows)
      {
        if (AccountPromotion.ContainsPromoGamePromotion(Row))
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Runs the recharge promotion steps in order inside SqlTrx: the optional welcome draw, then
    /// non-promo-game promotions, then promo-game promotions with their draws. Errors are written
    /// into OutputParameters.ErrorCode and ErrorMessage through out arguments, so OutputParameters
    /// must not be null.
    /// </summary>
    private static Boolean AddTerminalDraws(Int64 OperationId, Int64 AccountId, Currency SplitA, Currency SplitB, Decimal BetAmount, DataTable Promotions, Boolean InsertWelcomeDraw, RechargeOutputParameters OutputParameters, int NumTokens, SqlTransaction SqlTrx)
    {
      if (InsertWelcomeDraw)
      {
        if (!WELVOLIA.CommonA.TerminalDraw.TerminalDraw.GenerateTerminalDrawRecharge(OperationId, AccountId, SplitA, SplitB, out OutputParameters.ErrorCode, out OutputParameters.ErrorMessage, SqlTrx))
        {
          return false;
        }
      }

      // PromoGames must be inserted after.
      if (!InsertAccountPromotions_WithoutPromoGame(Promotions, NumTokens, SqlTrx))
      {
        Log.Message(String.Format("Error on AddTerminalDraws().InsertAccountPromotions_WithoutPromogame(). AccountId {0}.", AccountId));
        return false;
      }

      // The promo-game step resets ErrorCode and ErrorMessage to RECHARGE_CANCELLED and empty,
      // overwriting anything the welcome draw left there.
      if (!InsertAccountPromotions_WithPromoGame(OperationId, AccountId, SplitA, SplitB, Promotions, out OutputParameters.ErrorCode, out OutputParameters.ErrorMessage, NumTokens, SqlTrx))
      {
        Log.Message(String.Format("Error on AddTerminalDraws().InsertAccountPromotions_WithPromogames(). AccountId {0}.", AccountId));
        return false;
      }

      return true;
    }

    /// <summary>
    /// For each caller row, finds rows in the second table with an equal Int64 in column 3 and
    /// copies their column 0 into the caller row. With several matches the last one wins, and
    /// caller rows without a match keep their column 0. Both the non-promo-game copy and the
    /// one-row promo-game tables are passed here, so the caller's table ends up carrying the ids
    /// assigned on insert.
    /// </summary>
    private static void SetAccountPromotionsUniqueId(DataTable Promotions, DataTable PromotionsWithoutPromoGames)
    {
      foreach (DataRow Promo in Promotions.Rows)
      {
        foreach (DataRow PromoWithoutPromoGames in PromotionsWithoutPromoGames.Rows)
        {
          if ((Int64)Promo[3] == (Int64)PromoWithoutPromoGames[3])
          {
            Promo[0] = PromoWithoutPromoGames[0];
          }
        }
      }
    }

    /// <summary>
    /// Returns the participation amount of result only when result is not null and the draw
    /// configuration is a cash-prize cash desk draw; otherwise it returns 0.
    /// </summary>
    public static Decimal SubtractParticipationInDraw(Result result, ENUM_DRAW_CONFIGURATION draw)
    {
      decimal amount = 0;
      if (result != null && CashDeskDrawBusinessLogic.IsCashPrizeCashDeskDraw(draw))
      {
        amount = result.m_participation_amount;
      }
      return amount;
    }

    /// <summary>
    /// GetAccountPromotionId
    /// </summary>
    private static Int64 GetAccountPromotionId(DataTable Promotions, String Filter)
    {
      // Filter is a DataTable.Select expression. The first matching row's ACP_UNIQUE_ID is
      // returned, or 0 when nothing matches. The cast expects a non-null Int64 in that column.
      DataRow[] Row;

      Row = Promotions.Select(Filter);
      return Row.Length > 0 ? (Int64)Row[0]["ACP_UNIQUE_ID"] : 0;
    } //GetAccountPromotionId

    /// <summary>
    /// Add data of bank transaction to BANK_TRANSACTIONS table
    /// </summary>
    /// <param name="OperationId">OperationId the operation hat imply the exchange operation.</param>
    /// <param name="Trx">SQL transaction</param>
    public static Boolean DB_InsertBankTransaction(Int64 OperationId,
                                                   CurrencyExchangeResult ExchangeResult,
                                                   string ExternalTrackData,
                                                   SqlTransaction Trx)
    {
      // Writes one BANK_TRANSACTIONS row in the caller's transaction from the exchange result's
      // bank data and the current cashier session. It returns true only when exactly one row is
      // affected; any exception is logged and gives false.
      CashierSessionInfo _session_info;
      String _sql_str;
      String _trackdata;
      Int32 _track_number;
      BankTransactionData _bt_data;

      try
      {
        _session_info = CommonCashierInformation.CashierSessionInfo();
        _bt_data = ExchangeResult.BankTransactionData;

        // The external track data is converted to the internal form when possible; otherwise it is
        // stored as given. An empty or null result is stored as NULL below.
        if (!CardNumber.TrackDataToInternal(ExternalTrackData, out _trackdata, out _track_number))
        {
          _trackdata = ExternalTrackData;
        }

        // The statement lists 26 columns and 26 named parameters, and each parameter below is
        // added exactly once. SqlClient binds by name, so the order of the Parameters.Add calls
        // does not matter, but a column added to this text needs its parameter too.
        _sql_str = "";
        _sql_str += "INSERT INTO   BANK_TRANSACTIONS ( ";
        _sql_str += "                 BT_OPERATION_ID             ";
        _sql_str += "             ,   BT_TYPE                     ";
        _sql_str += "             ,   BT_DOCUMENT_NUMBER          ";
        _sql_str += "             ,   BT_BANK_NAME                ";
        _sql_str += "             ,   BT_HOLDER_NAME              ";
        _sql_str += "             ,   BT_BANK_COUNTRY             ";
        _sql_str += "             ,   BT_CARD_EXPIRATION_DATE     ";
        _sql_str += "             ,   BT_CARD_TRACK_DATA          ";
        _sql_str += "             ,   BT_AMOUNT                   ";
        _sql_str += "             ,   BT_ISO_CODE                 ";
        _sql_str += "             ,   BT_USER_ID                  ";
        _sql_str += "             ,   BT_CASHIER_ID               ";
        _sql_str += "             ,   BT_USER_NAME                ";
        _sql_str += "             ,   BT_CASHIER_NAME             ";
        _sql_str += "             ,   BT_TRANSACTION_TYPE         ";
        _sql_str += "             ,   BT_EDITED                   ";
        _sql_str += "             ,   BT_CHECK_ROUTING_NUMBER     ";
        _sql_str += "             ,   BT_CHECK_ACCOUNT_NUMBER     ";
        _sql_str += "             ,   BT_CHECK_DATE               ";
        _sql_str += "             ,   BT_COMMENTS                 ";
        _sql_str += "             ,   BT_ACCOUNT_TRACK_DATA       ";
        _sql_str += "             ,   BT_ACCOUNT_HOLDER_NAME      ";
        _sql_str += "             ,   BT_BANKTRANSFER_CONCEPT     ";
        _sql_str += "             ,   BT_BANKTRANSFER_PAYER       ";
        _sql_str += "             ,   BT_BANKTRANSFER_REFERENCE   ";
        _sql_str += "             ,   BT_BANKTRANSFER_VALUE_DATE  ";
        _sql_str += "                 )                           ";
        _sql_str += "    VALUES  (  ";
        _sql_str += "                 @pOperationId               ";
        _sql_str += "             ,   @pType                      ";
        _sql_str += "             ,   @pDocumentNumber            ";
        _sql_str += "             ,   @pBankName                  ";
        _sql_str += "             ,   @pHolderName                ";
        _sql_str += "             ,   @pBankCountry               ";
        _sql_str += "             ,   @pCardExpirationDate        ";
        _sql_str += "             ,   @pCardTrackData             ";
        _sql_str += "             ,   @pAmount                    ";
        _sql_str += "             ,   @pIsoCode                   ";
        _sql_str += "             ,   @pUserId                    ";
        _sql_str += "             ,   @pCashierId                 ";
        _sql_str += "             ,   @pUserName                  ";
        _sql_str += "             ,   @pCashierName               ";
        _sql_str += "             ,   @pTransactionType           ";
        _sql_str += "             ,   @pEdited                    ";
        _sql_str += "             ,   @pCheckRoutingNumber        ";
        _sql_str += "             ,   @pCheckAccountNumber        ";
        _sql_str += "             ,   @pCheckDate                 ";
        _sql_str += "             ,   @pComments                  ";
        _sql_str += "             ,   @pAccountTrackdata          ";
        _sql_str += "             ,   @pAccountHolderName         ";
        _sql_str += "             ,   @pBankTransferConcept       ";
        _sql_str += "             ,   @pBankTransferPayer         ";
        _sql_str += "             ,   @pBankTransferReference     ";
        _sql_str += "             ,   @pBankTransferValueDate     ";
        _sql_str += "                 )                           ";

        using (SqlCommand _sql_command = new SqlCommand(_sql_str, Trx.Connection, Trx))
        {
          _sql_command.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
          _sql_command.Parameters.Add("@pType", SqlDbType.Int).Value = (Int32)_bt_data.Type;
          // A null document number is stored as an empty string, unlike the optional text fields
          // below, which become NULL.
          _sql_command.Parameters.Add("@pDocumentNumber", SqlDbType.NVarChar).Value = _bt_data.DocumentNumber == null ? "" : _bt_data.DocumentNumber;

          // For cheque, bank card and limit-check subtypes the stored amount includes the card
          // price. Example: gross 500 with card price 20 stores 520; any other subtype stores 500.
          if (_bt_data.Type == CurrencyExchangeSubType.CHEQUE
            || _bt_data.Type == CurrencyExchangeSubType.BANKCARD
            || _bt_data.Type == CurrencyExchangeSubType.LIMIT_CHECK)
          {
            _sql_command.Parameters.Add("@pAmount", SqlDbType.Money).Value = (ExchangeResult.GrossAmount + ExchangeResult.CardPrice);
          }
          else
          {
            _sql_command.Parameters.Add("@pAmount", SqlDbType.Money).Value = ExchangeResult.GrossAmount;
          }

          _sql_command.Parameters.Add("@pIsoCode", SqlDbType.NVarChar).Value = ExchangeResult.InCurrencyCode;
          _sql_command.Parameters.Add("@pUserId", SqlDbType.Int).Value = _session_info.AuthorizedByUserId;
          _sql_command.Parameters.Add("@pCashierId", SqlDbType.Int).Value = _session_info.TerminalId;
          _sql_command.Parameters.Add("@pUserName", SqlDbType.NVarChar).Value = _session_info.AuthorizedByUserName;
          _sql_command.Parameters.Add("@pCashierName", SqlDbType.NVarChar).Value = _session_info.TerminalName;
          _sql_command.Parameters.Add("@pEdited", SqlDbType.Bit).Value = _bt_data.CardEdited;
          _sql_command.Parameters.Add("@pTransactionType", SqlDbType.Int).Value = _bt_data.TransactionType;

          // Optional text fields follow one rule: a null or empty string is sent as DBNull, so the
          // column holds NULL.
          if (!String.IsNullOrEmpty(_trackdata))
          {
            _sql_command.Parameters.Add("@pAccountTrackdata", SqlDbType.NVarChar).Value = _trackdata;
          }
          else
          {
            _sql_command.Parameters.Add("@pAccountTrackdata", SqlDbType.NVarChar).Value = DBNull.Value;
          }

          if (!String.IsNullOrEmpty(ExchangeResult.BankTransactionData.AccountHolderName))
          {
            _sql_command.Parameters.Add("@pAccountHolderName", SqlDbType.NVarChar).Value = ExchangeResult.BankTransactionData.AccountHolderName;
          }
          else
          {
            _sql_command.Parameters.Add("@pAccountHolderName", SqlDbType.NVarChar).Value = DBNull.Value;
          }

          // The other necessary params
          if (!String.IsNullOrEmpty(_bt_data.BankName))
          {
            _sql_command.Parameters.Add("@pBankName", SqlDbType.NVarChar).Value = _bt_data.BankName;
          }
          else
          {
            _sql_command.Parameters.Add("@pBankName", SqlDbType.NVarChar).Value = DBNull.Value;
          }

          if (!String.IsNullOrEmpty(_bt_data.HolderName))
          {
            _sql_command.Parameters.Add("@pHolderName", SqlDbType.NVarChar).Value = _bt_data.HolderName;
          }
          else
          {
            _sql_command.Parameters.Add("@pHolderName", SqlDbType.NVarChar).Value = DBNull.Value;
          }

          // Bank country is sent as given, with no NULL mapping.
          _sql_command.Parameters.Add("@pBankCountry", SqlDbType.Int).Value = _bt_data.BankCountry;

          if (!String.IsNullOrEmpty(_bt_data.ExpirationDate))
          {
            _sql_command.Parameters.Add("@pCardExpirationDate", SqlDbType.NVarChar).Value = _bt_data.ExpirationDate;
          }
          else
          {
            _sql_command.Parameters.Add("@pCardExpirationDate", SqlDbType.NVarChar).Value = DBNull.Value;
          }

          if (!String.IsNullOrEmpty(_bt_data.TrackData))
          {
            _sql_command.Parameters.Add("@pCardTrackData", SqlDbType.VarChar).Value = _bt_data.TrackData;
          }
          else
          {
            _sql_command.Parameters.Add("@pCardTrackData", SqlDbType.VarChar).Value = DBNull.Value;
          }

          if (!String.IsNullOrEmpty(_bt_data.RoutingNumber))
          {
            _sql_command.Parameters.Add("@pCheckRoutingNumber", SqlDbType.NVarChar).Value = _bt_data.RoutingNumber;
          }
          else
          {
            _sql_command.Parameters.Add("@pCheckRoutingNumber", SqlDbType.NVarChar).Value = DBNull.Value;
          }

          if (!String.IsNullOrEmpty(_bt_data.AccountNumber))
          {
            _sql_command.Parameters.Add("@pCheckAccountNumber", SqlDbType.NVarChar).Value = _bt_data.AccountNumber;
          }
          else
          {
            _sql_command.Parameters.Add("@pCheckAccountNumber", SqlDbType.NVarChar).Value = DBNull.Value;
          }

          // DateTime.MinValue means no date was set. Such dates are stored as NULL, as is the bank
          // transfer value date below.
          if (_bt_data.CheckDate > DateTime.MinValue)
          {
            _sql_command.Parameters.Add("@pCheckDate", SqlDbType.DateTime).Value = _bt_data.CheckDate;
          }
          else
          {
            _sql_command.Parameters.Add("@pCheckDate", SqlDbType.DateTime).Value = DBNull.Value;
          }

          if (!String.IsNullOrEmpty(_bt_data.Comments))
          {
            _sql_command.Parameters.Add("@pComments", SqlDbType.NVarChar).Value = _bt_data.Comments;
          }
          else
          {
            _sql_command.Parameters.Add("@pComments", SqlDbType.NVarChar).Value = DBNull.Value;
          }

          if (!String.IsNullOrEmpty(_bt_data.BankTransferConcept))
          {
            _sql_command.Parameters.Add("@pBankTransferConcept", SqlDbType.NVarChar).Value = _bt_data.BankTransferConcept;
          }
          else
          {
            _sql_command.Parameters.Add("@pBankTransferConcept", SqlDbType.NVarChar).Value = DBNull.Value;
          }
          if (!String.IsNullOrEmpty(_bt_data.BankTransferPayer))
          {
            _sql_command.Parameters.Add("@pBankTransferPayer", SqlDbType.NVarChar).Value = _bt_data.BankTransferPayer;
          }
          else
          {
            _sql_command.Parameters.Add("@pBankTransferPayer", SqlDbType.NVarChar).Value = DBNull.Value;
          }
          if (!String.IsNullOrEmpty(_bt_data.BankTransferReference))
          {
            _sql_command.Parameters.Add("@pBankTransferReference", SqlDbType.NVarChar).Value = _bt_data.BankTransferReference;
          }
          else
          {
            _sql_command.Parameters.Add("@pBankTransferReference", SqlDbType.NVarChar).Value = DBNull.Value;
          }
          if (_bt_data.BankTransferValueDate > DateTime.MinValue)
          {
            _sql_command.Parameters.Add("@pBankTransferValueDate", SqlDbType.DateTime).Value = _bt_data.BankTransferValueDate;
          }
          else
          {
            _sql_command.Parameters.Add("@pBankTransferValueDate", SqlDbType.DateTime).Value = DBNull.Value;
          }

          // Any affected-row count other than 1 gives false without an exception.
          if (_sql_command.ExecuteNonQuery() != 1)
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
    /// Tax = cashIn × base% × rate% / 10000, rounded to 2 decimals with midpoints away from zero;
    /// negative parameters are clamped to 0. Example: cashIn 1000 with BasePct 50 and Pct 10 gives
    /// 1000 × 50 × 10 / 10000 = 50.00.
    /// </summary>
    public static Currency CalculateCashInTax(Currency cashIn)
    {
      Decimal _val1;
      Decimal _val2;

      _val1 = Math.Max(0, GeneralParam.GetDecimal("Cashier", "CashInTax.BasePct"));
      _val2 = Math.Max(0, GeneralParam.GetDecimal("Cashier", "CashInTax.Pct"));

      return Math.Round(cashIn * _val1 * _val2 / 10000, 2, MidpointRounding.AwayFromZero);
    }
    /// <summary>
    /// Same formula as CalculateCashInTax, but the two percentages are read from the GamingTables
    /// parameter group.
    /// </summary>
    public static Currency CalculateCashInTaxGamingTables(Currency CashIn)
    {
      Decimal _val1;
      Decimal _val2;

      _val1 = Math.Max(0, GeneralParam.GetDecimal("GamingTables", "CashInTax.BasePct"));
      _val2 = Math.Max(0, GeneralParam.GetDecimal("GamingTables", "CashInTax.Pct"));

      return Math.Round(CashIn * _val1 * _val2 / 10000, 2, MidpointRounding.AwayFromZero);
    } // CalculateCashInTaxGamingTables

    /// <summary>
    /// Custody = cashIn × pct / 100, using the gaming-table or the general percentage, with
    /// negatives clamped to 0. Example: 200 at 5 gives 10.00.
    /// </summary>
    public static Currency CalculateTaxCustody(Currency cashIn, Boolean applyGamingTableTaxCustody)
    {
      Decimal _val1;
      if (applyGamingTableTaxCustody)
      {
        _val1 = Math.Max(0, Misc.GamingTablesTaxCustodyPct());
      }
      else
      {
        _val1 = Math.Max(0, Misc.TaxCustodyPct());
      }
      return Math.Round(cashIn * _val1 / 100, 2, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Splits a gross amount that already includes tax at Split.B.Tax.Pct. Tax is computed from a
    /// rounded estimate of the base, and the base is then set to gross minus tax, so base plus tax
    /// equals gross exactly. Example: gross 100 at 16: 100 / 1.16 = 86.2069 → 86.21; tax 86.21 ×
    /// 0.16 = 13.7936 → 13.79; base 100 − 13.79 = 86.21. With a percentage of 0 or less, both
    /// outputs stay 0, not gross.
    /// </summary>
    public static void CalculateSplit2Tax(Currency gross, out Currency baseTax, out Currency tax)
    {
      Decimal _tax_pct;

      baseTax = 0;
      tax = 0;

      _tax_pct = GeneralParam.GetDecimal("Cashier", "Split.B.Tax.Pct", 0);
      if (_tax_pct > 0)
      {
        baseTax = Math.Round((Decimal)gross / (1 + _tax_pct / 100), 2, MidpointRounding.AwayFromZero);
        tax = Math.Round(baseTax * _tax_pct / 100, 2, MidpointRounding.AwayFromZero);

        baseTax = (Decimal)gross - (Decimal)tax;
      }
    }

    /// <summary>
    /// Applies the single-amount split to the card price and to the split-2 cash-in separately and
    /// adds the parts. Each part is rounded on its own, so totals can differ by a cent from
    /// splitting their sum.
    /// </summary>
    public static void CalculateSplit2Tax(Currency cardPrice, Currency cashInSplit2, out Currency totalBaseTax, out Currency totalTax)
    {
      Currency _aux_base_tax;
      Currency _aux_tax;

      totalBaseTax = 0;
      totalTax = 0;

      CalculateSplit2Tax(cardPrice, out _aux_base_tax, out _aux_tax);
      totalBaseTax += _aux_base_tax;
      totalTax += _aux_tax;

      CalculateSplit2Tax(cashInSplit2, out _aux_base_tax, out _aux_tax);
      totalBaseTax += _aux_base_tax;
      totalTax += _aux_tax;


    }

    /// <summary>
    /// Returns 0 for a card already paid. Otherwise prices are read for the card level, or for
    /// level -1 when the card is virtual. A non-virtual card whose holder name equals "" pays the
    /// anonymous price. Any other card with level above 0 pays the C2Go or personal price, and the
    /// rest pay 0. A null holder name does not equal "" and takes the second branch.
    /// </summary>
    public static Currency CardDepositToPay(CardData cardData)
    {
      CardSettings _card_settings;
      Currency _cardPrice;

      _card_settings = new CardSettings();
      _cardPrice = 0;

      if (!cardData.CardPaid)
      {
        CardData.DB_CardPriceSettings(cardData.IsVirtualCard ? -1 : cardData.PlayerTracking.CardLevel, ref _card_settings);

        if (cardData.PlayerTracking.HolderName == "" && !cardData.IsVirtualCard)
        {
          _cardPrice = _card_settings.AnonymCardPrice;
        }
        else
        {
          if (cardData.PlayerTracking.CardLevel > 0)
          {
            _cardPrice = cardData.IsCardC2Go
                                      ? _card_settings.C2GoPersonalCardPrice
                                      : _card_settings.PersonalCardPrice;
          }

        }
      }

      return _cardPrice;
    }

    /// <summary>
    /// Decides whether non-redeemable credit may be added to the account, setting giftMsg to the
    /// reason when it may not. Two ManualPromotions parameters turn the checks on when they parse
    /// to 1; an unparseable first parameter counts as off and an unparseable second as on. With
    /// both off it returns true without reading balances. On success giftMsg stays UNKNOWN.
    /// </summary>
    public static bool CheckAddNotRedeemable(Int64 accountId, out Gift.GIFT_MSG giftMsg)
    {
      Int32 _notredeemable_param;
      bool _is_allowed_notredeemable;
      bool _is_allowed_addbnotredeemable;
      Int32 _notRedeemable_limit;

      _notRedeemable_limit = 0;
      giftMsg = Gift.GIFT_MSG.UNKNOWN;

      if (!Int32.TryParse(GeneralParam.Value("ManualPromotions", "OnlyWhenTotalNotRedeemableBalanceIsZero"),
                          out _notredeemable_param))
      {
        _notredeemable_param = 0;
      }
      _is_allowed_notredeemable = (_notredeemable_param == 1);

      if (!Int32.TryParse(GeneralParam.Value("ManualPromotions", "OnlyWhenManuallyAddedNotRedeemableBalanceIsZero"),
                          out _notredeemable_param))
      {
        _notredeemable_param = 1;
      }
      _is_allowed_addbnotredeemable = (_notredeemable_param == 1);

      if (_is_allowed_notredeemable || _is_allowed_addbnotredeemable)
      {
        Decimal actual_notredeemable;
        Decimal actual_addnotredeemable;
        Decimal actual_wonlocknotredeemable;

        actual_notredeemable = 0;
        actual_addnotredeemable = 0;
        actual_wonlocknotredeemable = 0;

        // The balances are read in a DB_TRX opened here rather than in a caller's transaction. A
        // failed read returns false with CARD_ERROR.
        using (DB_TRX _trx = new DB_TRX())
        {
          if (!CardData.NotRedeemableParts(accountId, out actual_notredeemable, out actual_wonlocknotredeemable, out actual_addnotredeemable, _trx.SqlTransaction))
          {
            giftMsg = Gift.GIFT_MSG.CARD_ERROR;

            return false;
          }
        }

        // A non-zero limit replaces both parameter checks: the account is refused only when the
        // total non-redeemable balance exceeds it. Example: limit 100 rejects a balance of 150 and
        // accepts 100.
        _notRedeemable_limit = Promotion.PromotionNonRedeemLimit();
        if (_notRedeemable_limit != 0)
        {
          if (_notRedeemable_limit < actual_notredeemable)
          {
            giftMsg = Gift.GIFT_MSG.CARD_HAS_NON_REDEEMABLE;

            return false;
          }
        }
        else
        {
          // With no limit, the first parameter requires a zero total non-redeemable balance, and
          // the second requires both the manually added and the won-locked parts to be zero.
          if (_is_allowed_notredeemable
           && actual_notredeemable != 0)
          {
            giftMsg = Gift.GIFT_MSG.CARD_HAS_NON_REDEEMABLE;

            return false;
          }

          if (_is_allowed_addbnotredeemable)
          {
            if (actual_addnotredeemable != 0 || actual_wonlocknotredeemable != 0)
            {
              giftMsg = Gift.GIFT_MSG.CARD_HAS_NON_REDEEMABLE;

              return false;
            }
          }
        }
      }

      return true;
    }
  }
}
