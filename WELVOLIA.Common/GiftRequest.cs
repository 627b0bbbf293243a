/*
 * Redeems a gift or draw entry for a player account from a non-cashier terminal inside the
 * caller's SQL transaction, and works out how many credits an account may still buy through gifts
 * today. ProcessRequestGift loads the account and applies the email and points-status gates. It
 * loads the gift or draw, may switch to a whole-balance points conversion, and checks the balance
 * and request limits. It then picks a system cashier session by terminal type and hands everything
 * to GiftInstance.CommonRequest. Failures return false with a GIFT_MSG, which stays UNKNOWN on
 * paths that set none. MaxBuyableCredits reads the configured limits and sums today's redeemed
 * credits per gift type.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Windows.Forms;
using Bralavia.Constants.Legacy;
using Bralavia.Enums;
using Bralavia.Logger;
using WELVOLIA.CommonA;

namespace WELVOLIA.Common
{
  public static class GiftRequest
  {
    /// <summary>
    /// Returns true only when CommonRequest succeeds. The out values then hold the points left, the
    /// balance including non-redeemable credits, the vouchers, any TITO ticket and the operation
    /// id. The method does not commit or roll back SqlTrx. Every out value is set first, so early
    /// returns leave defined defaults.
    /// </summary>
    public static Boolean ProcessRequestGift( Int64 GiftId
                                            , Int64 DrawId
                                            , Int64 AccountId
                                            , Decimal GiftPoints
                                            , Int32 GiftNumUnits
                                            , Int32 TerminalId
                                            , SqlTransaction SqlTrx
                                            , out Decimal PlayerPoints
                                            , out Decimal PlayerBalance
                                            , out ArrayList VoucherList
                                            , out Gift.GIFT_MSG ErrMsg
                                            , String TerminalName
                                            , TerminalTypes TerminalType
                                            , out WELVOLIA.CommonA.Ticket TicketTito 
                                            , out Int64 OperationId)
    {
      CardData Card;
      GiftInstance.GIFT_INSTANCE_MSG GiInstance_msg;
      Gift.GIFT_MSG GiftMsg;
      GiftRequest.GIFT_REQUEST_INFO GiftRequestInfo;
      CashierSessionInfo CashierSessionInformation;
      String Title;
      String Message;
      AccountMovementsTable CardMvTable;
      CashierMovementsTable CashierMvTable;
      MessageBoxButtons Buttons;
      MessageBoxIcon Icon;
      Gift Gift;
      Gift Convert;
      Decimal GiftCost;

      PlayerPoints = 0;
      PlayerBalance = 0;
      VoucherList = new ArrayList();
      TicketTito = null;
      GiftCost = 0;
      ErrMsg = Gift.GIFT_MSG.UNKNOWN;
      OperationId = 0;

      try
      {
        Card = new CardData();

        CardData.DB_CardGetAllData(AccountId, Card);

        // The email check applies only when the blocking feature is on.
        if (WELVOLIA.CommonA.Misc.IsEmailValidationBlockPromotionsEnabled() && !WELVOLIA.CommonA.Misc.IsEmailValidated(Card.PlayerTracking.HolderEmailValidationStatus))
        {
          ErrMsg = Gift.GIFT_MSG.BLOQUED_BY_EMAIL_VALIDATION;
          return false;
        }

        if (Card.PointsStatus != ACCOUNT_POINTS_STATUS.ALLOWED)
        {
          ErrMsg = Gift.GIFT_MSG.PLAYER_NOT_ALLOWED_TO_REDEEM_POINTS;
          return false;
        }

        Gift = new Gift();
        Convert = null;
        // DrawId 0 means an ordinary gift, loaded by GiftId; any other value means a draw, whose
        // data is loaded below.
        if (DrawId == 0)
        {
          if (!Gift.DB_GiftData(GiftId, Card.AccountId))
          {
            // ErrMsg stays UNKNOWN here.
            return false;
          }

          // Total points redemption applies when the gift allows it and has a points-to-credit id,
          // and the player asks for more than the gift's price but no more than their truncated
          // points. For example, a gift priced at 100 points with a request of 1234 and 1234
          // truncated points qualifies.
          if (Gift.TotalPointsReedemptionEnabled == 1 &&
              Gift.PointsToCreditId > 0 &&
              GiftPoints > 0 &&
              (Decimal)Card.PlayerTracking.TruncatedPoints >= GiftPoints &&
              GiftPoints > Gift.Points)
          {
            DataSet _dts_gifts = PlayerGiftBusinessLogic.InitGifts();

            WCP_ResponseCodes _response_code = WELVOLIA.CommonA.PlayerGiftBusinessLogic.GetPlayerGifts(Card.AccountId
                                                                                     , _dts_gifts
                                                                                     , false
                                                                                     , true);
            if (_response_code == WCP_ResponseCodes.WCP_RC_WKT_ERROR)
            {
              Log.Error("ProcessRequestGift()==>PlayerGiftBusinessLogic.GetPlayerGifts. GiftId:" + GiftId.ToString() + "; " +
                                          "AccountId:" + Card.AccountId.ToString() + ")");

              return false;
            }

            // The catalog row must have exactly the player's truncated points and the same
            // points-to-credit id, e.g. GI_POINTS = 1234 AND GI_POINTS_TO_CREDITS_ID = 7. Its
            // non-redeemable amount and name become the conversion.
            DataRow[] _du_rows = _dts_gifts.Tables[0].Select("GI_POINTS = " + ((Int64)Card.PlayerTracking.TruncatedPoints).ToString() + " " +
                                                          "AND GI_POINTS_TO_CREDITS_ID = " + Gift.PointsToCreditId.ToString());

            if (_du_rows.Length == 0)
            {
              Log.Error("ProcessRequestGift()==> No Data in _dts_gifts.Tables[0].Select. GiftId:" + GiftId.ToString() + "; " +
                                          "AccountId:" + Card.AccountId.ToString() + ")");

              return false;
            }

            // The gift's price becomes the requested points, so the equality check below passes.
            // Convert keeps the matched row's name and NRC for use after the checks.
            Gift.Points = GiftPoints;
            Gift.ConversionNrcForTotalPointsReedemption = (Decimal)_du_rows[0]["GI_NON_REDEEMABLE"];
            GiftPoints = Gift.Points;
            Convert = new Gift();
            Convert.GiftName = (String)_du_rows[0]["GI_NAME"];
            Convert.ConversionNRC = Gift.ConversionNrcForTotalPointsReedemption;
          }
        }

        if (DrawId != 0)
        {
          Gift.DB_DrawData(DrawId);
          Gift.External_Identifier = DrawId;
          Gift.Type = GIFT_TYPE.GIFT_TYPE_DRAW;
          Gift.Points = GiftPoints;
        }
        else
        {
          // For gifts the request must equal the price exactly; amounts both higher and lower give
          // NOT_ENOUGH_POINTS.
          if (Gift.Points != GiftPoints)
          {
            ErrMsg = Gift.GIFT_MSG.NOT_ENOUGH_POINTS;

            return false;
          }
        }

        GiftInstance _gift_instance = new GiftInstance(Gift, Card);

        _gift_instance.IsCashier = false;

        _gift_instance.DB_GetNumOfAvailableGifts();

        // Total cost is points per unit times units, e.g. 500 points × 3 units = 1500, which is
        // checked against the balance.
        GiftCost = GiftPoints * GiftNumUnits;

        if (!_gift_instance.GiftBalance(GiftCost))
        {
          ErrMsg = Gift.GIFT_MSG.NOT_ENOUGH_POINTS;

          return false;
        }

        // ErrMsg is set from the gift-level message even when the instance-level check is the one
        // that failed.
        if (!_gift_instance.CheckGiftRequest(false, out GiInstance_msg, out GiftMsg, out GiftRequestInfo))
        {
          if (GiInstance_msg != GiftInstance.GIFT_INSTANCE_MSG.OK)
          {
            _gift_instance.GetMessage(GiInstance_msg, out Message, out Title, out Icon);
          }
          else if (GiftMsg != Gift.GIFT_MSG.OK)
          {
            Gift.GetMessage(GiftMsg, Card, out Message, out Buttons);
          }

          ErrMsg = GiftMsg;

          return false;
        }

        // Applied only after the checks pass, so the name and NRC of the matched catalog row are
        // what CommonRequest receives.
        if (Convert != null && Gift.ConversionNrcForTotalPointsReedemption > 0)
        {
          _gift_instance.m_gift.Points = GiftPoints;
          _gift_instance.m_gift.GiftName = Convert.GiftName;
          _gift_instance.m_gift.ConversionNRC = Convert.ConversionNRC;
        }

        // Each supported terminal type runs under a system cashier session for a fixed user type;
        // SAS hosts use SYS_SYSTEM when the note acceptor is enabled and SYS_TITA otherwise. Any
        // other type fails with ErrMsg UNKNOWN.
        switch (TerminalType)
        {
          case TerminalTypes.PROMOBOX:
            {
              GU_USER_TYPE _user_type;
              _user_type = WELVOLIA.CommonA.Misc.GetUserTypePromobox();
              CashierSessionInformation = Cashier.GetSystemCashierSessionInfo(_user_type, SqlTrx, TerminalName);
            }
            break;

          case TerminalTypes.T3GS:
            CashierSessionInformation = Cashier.GetSystemCashierSessionInfo(GU_USER_TYPE.SYS_T3GS_SERVER, SqlTrx, TerminalName);
            break;

          case TerminalTypes.SAS_HOST:
            CashierSessionInformation = Cashier.GetSystemCashierSessionInfo(WELVOLIA.CommonA.Misc.IsNoteAcceptorEnabled() ? GU_USER_TYPE.SYS_SYSTEM : GU_USER_TYPE.SYS_TITA, SqlTrx, TerminalName);
            break;

          default:
            Log.Message("ProcessRequestGift: Invalid TerminalType (" + TerminalType + ")");

            return false;
        }

        // Both movement tables are bound to that session and terminal and are passed to
        // CommonRequest, which works inside SqlTrx.
        CardMvTable = new AccountMovementsTable(CashierSessionInformation, TerminalId, TerminalName);
        CashierMvTable = new CashierMovementsTable(CashierSessionInformation, TerminalName);

        if (!_gift_instance.CommonRequest(CashierSessionInformation.CashierSessionId, CardMvTable, CashierMvTable, TerminalType, SqlTrx, out VoucherList, out GiInstance_msg, out TicketTito, out OperationId))
        {
          _gift_instance.GetMessage(GiInstance_msg, out Message, out Title, out Icon);

          // Only the out-of-gaming-day recharge message has its own GIFT_MSG; any other failure
          // maps to UNKNOWN.
          ErrMsg = ProcessGiftInstanceMsg(GiInstance_msg);

          Log.Message("ProcessRequestGift: " + GiInstance_msg + Message);

          return false;
        }

        // Points left are the card's current points minus the points spent, e.g. 2000 current and
        // 1500 spent give 500.
        PlayerPoints = _gift_instance.RelatedCard.PlayerTracking.CurrentPoints - _gift_instance.SpentPoints;
        PlayerBalance = (Decimal)_gift_instance.RelatedCard.CurrentBalance + _gift_instance.NotRedeemableCredits;
      }
      #region Exceptions
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }
      #endregion

      return true;
    }

    /// <summary>
    /// Returns true with the redeemable and non-redeemable credit amounts the account can still buy
    /// today, where Decimal.MaxValue means no limit. On any exception both are 0 and it returns
    /// false.
    /// </summary>
    public static Boolean MaxBuyableCredits(CardData Card
                                          , out Currency MaxRedeemable
                                          , out Currency MaxNotRedeemable
                                          , SqlTransaction Trx)
    {
      Currency _bought_redeemable_credits;
      Currency _bought_non_redeemable_credits;

      MaxRedeemable = (Currency)Decimal.MaxValue;
      MaxNotRedeemable = (Currency)Decimal.MaxValue;

      Decimal _max_non_redeemable;
      Decimal _max_redeemable;
      Decimal _max_non_redeemable_per_day;

      Decimal _max_buyable_nr_allowed_depending_per_day = Decimal.MaxValue;
      Decimal _max_buyable_nr_allowed_depending_on_card_balance = Decimal.MaxValue;

      try
      {
        // A missing or unparsable setting counts as 0, which turns that limit off.
        if (!Decimal.TryParse(GeneralParam.Value("Gifts.NotRedeemableCredits", "BalanceLimit"), out _max_non_redeemable))
        {
          _max_non_redeemable = 0;
        }
        if (!Decimal.TryParse(GeneralParam.Value("Gifts.NotRedeemableCredits", "DailyLimit"), out _max_non_redeemable_per_day))
        {
          _max_non_redeemable_per_day = 0;
        }
        if (!Decimal.TryParse(GeneralParam.Value("Gifts.RedeemableCredits", "DailyLimit"), out _max_redeemable))
        {
          _max_redeemable = 0;
        }

        _bought_redeemable_credits = 0;
        _bought_non_redeemable_credits = 0;

        // With all three limits off, the query is skipped and Trx is not used, so both results
        // stay unlimited.
        if (_max_non_redeemable > 0 || _max_non_redeemable_per_day > 0 || _max_redeemable > 0)
        {
          DateTime _opening_time;

          // Today runs from the opening time to the same time one day later.
          _opening_time = WELVOLIA.CommonA.Misc.TodayOpening();

          StringBuilder _sb = new StringBuilder();

          _sb.Length = 0;

          _sb.AppendLine("  SELECT   GIN_GIFT_TYPE                                               ");
          // Per gift type, each instance's redeemed credits are its spent points scaled by its
          // conversion per point.
          _sb.AppendLine("     \t\t,  SUM (GIN_SPENT_POINTS * GIN_CONVERSION_TO_NRC / GIN_POINTS) ");

          _sb.AppendLine("    FROM   GIFT_INSTANCES                                              ");

          _sb.AppendLine("   WHERE   GIN_ACCOUNT_ID\t    =     @pAccountId                        ");
          _sb.AppendLine("     AND   GIN_REQUESTED\t   >=     @pStartTime                        ");
          _sb.AppendLine("     AND   GIN_REQUESTED\t    <     @pEndTime                          ");
          _sb.AppendLine("     AND ( GIN_GIFT_TYPE\t    =     @pGiftTypeNRC                      ");
          _sb.AppendLine("      OR   GIN_GIFT_TYPE\t    =     @pGiftTypeRC   )                   ");

          _sb.AppendLine("  GROUP BY GIN_GIFT_TYPE\t  \t                                         ");

          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
          {
            _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = Card.AccountId;
            _sql_cmd.Parameters.Add("@pStartTime", SqlDbType.DateTime).Value = _opening_time;
            _sql_cmd.Parameters.Add("@pEndTime", SqlDbType.DateTime).Value = _opening_time.AddDays(1);
            _sql_cmd.Parameters.Add("@pGiftTypeNRC", SqlDbType.Int).Value = GIFT_TYPE.GIFT_TYPE_NRC;
            _sql_cmd.Parameters.Add("@pGiftTypeRC", SqlDbType.Int).Value = GIFT_TYPE.GIFT_TYPE_RC;

            using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
            {
              while (_sql_reader.Read())
              {
                // The WHERE clause allows only the two types, so any row that is not RC is the
                // non-redeemable total. A type with no instances today returns no row, and its
                // total stays 0.
                if (_sql_reader.GetInt32(0) == (Int32)GIFT_TYPE.GIFT_TYPE_RC)
                {
                  _bought_redeemable_credits = _sql_reader.GetDecimal(1);
                }
                else
                {
                  _bought_non_redeemable_credits = _sql_reader.GetDecimal(1);
                }
              }
            }
          }

          if (_max_redeemable > 0)
          {
            MaxRedeemable = (Currency)Math.Max((Decimal)0, _max_redeemable - (Decimal)_bought_redeemable_credits);
          }

          if (_max_non_redeemable_per_day > 0)
          {
            _max_buyable_nr_allowed_depending_per_day = Math.Max((Decimal)0, _max_non_redeemable_per_day - (Decimal)_bought_non_redeemable_credits);
          }

          if (_max_non_redeemable > 0)
          {
            // The balance cap counts the non-redeemable credits already on the card.
            _max_buyable_nr_allowed_depending_on_card_balance = Math.Max((Decimal)0, _max_non_redeemable - Card.AccountBalance.TotalNotRedeemable);
          }
        }

        // Non-redeemable room is the smaller of the daily and balance limits. A daily limit of 100
        // with 30 bought leaves 70, and a balance limit of 200 with 180 held leaves 20, so the
        // result is 20.
        MaxNotRedeemable = (Currency)Math.Min(_max_buyable_nr_allowed_depending_per_day, _max_buyable_nr_allowed_depending_on_card_balance);

        return true;
      }
      #region Exceptions
      catch
      {
        MaxRedeemable = 0;
        MaxNotRedeemable = 0;
      }
      #endregion

      return false;
    }

    /// <summary>
    /// Maps a gift instance failure to the message returned to the caller.
    /// </summary>
    private static Gift.GIFT_MSG ProcessGiftInstanceMsg(GiftInstance.GIFT_INSTANCE_MSG msgInstance)
    {
      Gift.GIFT_MSG _GiftMsg = Gift.GIFT_MSG.UNKNOWN;

      if (msgInstance == GiftInstance.GIFT_INSTANCE_MSG.RECHARGE_OUT_GAMING_DAY)
      {
        _GiftMsg = Gift.GIFT_MSG.RECHARGE_OUT_GAMING_DAY;
      }

      return _GiftMsg;
    }

    /// <summary>
    /// Request details that CheckGiftRequest returns: stock, requested units, and which account or
    /// global limits, per working day or per month, have been reached.
    /// </summary>
    public struct GIFT_REQUEST_INFO
    {
      public Int64 Stock;
      public Int64 RequestedUnits;
      public Boolean AccountLimitWorkingdayReached;
      public Boolean AccountLimitMontlylReached;
      public Boolean GlobalLimitWorkingdayReached;
      public Boolean GlobalLimitMonthlyReached;
    }
  }
}
