/*
 * Redeems loyalty points for a gift or draw numbers on an account, and computes how many
 * redeemable and not-redeemable credits the account may still buy today. ProcessRequestGift loads
 * the card and rejects blocked players and mismatched prices. It then builds and checks a
 * GiftInstance, picks a system cashier user by terminal type, and records the request through
 * CommonRequest on the caller's transaction. MaxBuyableCredits reads limits from general
 * parameters and subtracts today's gift spending queried from GIFT_INSTANCES.
 */
using System;
using System.Data.SqlClient;
using System.Text;
using System.Collections;
using WELVOLIA.Common;

namespace WELVOLIA.Common
{
  public static class GiftRequest
  {
    /// <summary>
    /// Each ProcessRequestGift call replaces this shared instance, and the point and balance
    /// outputs are read from it after CommonRequest.
    /// </summary>
    private static GiftInstance m_gift_instance;

    public static Boolean ProcessRequestGift(Int64 GiftId, Int64 DrawId, Int64 AccountId, Decimal GiftPoints, Int32 GiftNumUnits, Int32 TerminalId,
                                             SqlTransaction SqlTrx, out Decimal PlayerPoints, out Decimal PlayerBalance, 
                                             out ArrayList VoucherList, out Gift.GIFT_MSG ErrMsg, String TerminalName, TerminalTypes TerminalType,
                                             out Ticket TicketTito, out Int64 OperationId)
    {
      CardData Card;
      Gift Gift;

      // Outputs get defaults first, so an early return leaves zero points, an empty voucher list,
      // no ticket and UNKNOWN unless a check sets a specific code.
      PlayerPoints = 0;
      PlayerBalance = 0;
      VoucherList = new ArrayList();
      TicketTito = null;
      ErrMsg = Gift.GIFT_MSG.UNKNOWN;
      OperationId = 0;

      try
      {
        // CardData
        Card = new CardData();
        CardData.DB_CardGetAllData(AccountId, Card);

        // Check Email Validation
        if (Misc.IsEmailValidationBlockPromotionsEnabled())
        {
          if (!Misc.IsEmailValidated(Card.PlayerTracking.HolderEmailValidationStatus))
          {
            ErrMsg = Gift.GIFT_MSG.BLOQUED_BY_EMAIL_VALIDATION;
            return false;
          }
        }

        // Player is not allowed to redeem points.
        if (Card.PointsStatus != ACCOUNT_POINTS_STATUS.IS_ALLOWED_TO_REDEEM)
        {
          ErrMsg = Gift.GIFT_MSG.PLAYER_NOT_ALLOWED_TO_REDEEM_POINTS;
          return false;
        }

        // Gift
        Gift = new Gift();

        // Gift data is loaded only for non-draw requests; a failed load returns false with ErrMsg
        // still UNKNOWN.
        if (DrawId == 0 && !Gift.DB_GiftData(GiftId, Card.AccountId))
        {
          return false;
        }

        // A draw takes its point cost from the caller, so the price comparison below applies only
        // to ordinary gifts.
        if (DrawId != 0)
        {
          // Assign the relevant info of the draw
          Gift.DB_DrawData(DrawId);
          Gift.DrawId = DrawId;
          Gift.Type = GIFT_TYPE.DRAW_NUMBERS;
          Gift.Points = GiftPoints;
        }
        else
        {
          // If the points are different from the database. Cancel the redeem
          if (Gift.Points != GiftPoints)
          {
            // Any difference from the stored price, higher or lower, ends here.
            ErrMsg = Gift.GIFT_MSG.NOT_ENOUGH_POINTS;
            return false;
          }
        }

        // GiftInstance
        m_gift_instance = new GiftInstance(Gift, Card);
        m_gift_instance.IsCashier = false;
        
        // Get gift numbers length available
        m_gift_instance.DB_GetNumOfAvailableGifts();
        
        Decimal TotalGiftPoints;
        // Unit price times units, e.g. 150 points × 3 units = 450 points checked against the
        // balance.
        TotalGiftPoints = GiftPoints * GiftNumUnits;

        // Check if the player have enough money
        m_gift_instance.GiftBalance(TotalGiftPoints);

        // Check if player meet all conditions
        GiftInstance.GIFT_INSTANCE_MSG ErrCheckMsg;
        Gift.GIFT_MSG ErrGiftMsg;

        if (!m_gift_instance.CheckGiftRequest(false, out ErrCheckMsg, out ErrGiftMsg))
        {
          String MsgTitle;
          String MsgText;
          System.Windows.Forms.MessageBoxIcon MsgIcon;

          if (ErrCheckMsg != GiftInstance.GIFT_INSTANCE_MSG.OK)
          {
            // Request of the gift is not possible due to card's location or current balance.
            m_gift_instance.GetMessage(ErrCheckMsg, out MsgTitle, out MsgText, out MsgIcon);
          }
          else if (ErrGiftMsg != Gift.GIFT_MSG.OK)
          {
            // Request of the gift is not possible due to no gifts available, database problems
            // or limited time expired.
            Gift.GetMessage(ErrGiftMsg, Card, out MsgText);
          }

          // ErrMsg takes the gift-level code; the instance-level code only selects message text.
          ErrMsg = ErrGiftMsg;

          return false;
        }

        // Completes the request checking all possible inputs and returns cashier movement to carry out
        CashierSessionInfo _cashier_session_info;
        GU_USER_TYPE _user_type;

        // The terminal type decides which system user the movements are booked under. PROMOBOX and
        // WIN_UP share one type, SAS_HOST depends on whether the note acceptor is enabled, and any
        // other type is logged and rejected.
        switch (TerminalType) 
        {
          case TerminalTypes.PROMOBOX:
            _user_type = Misc.GetUserTypePromobox();
            break;
          case TerminalTypes.SAS_HOST:
            _user_type = Misc.IsNoteAcceptorEnabled() ? GU_USER_TYPE.SYS_ACCEPTOR : GU_USER_TYPE.SYS_TITA;
            break;
          case TerminalTypes.WIN_UP:
            _user_type = Misc.GetUserTypePromobox();
            break;

          default:
            Log.Message(String.Format("ProcessRequestGift: Invalid TerminalType ({0})", TerminalType));
            return false;
        }

        // This cashier session feeds both movement tables. The account table records TerminalId
        // only for the acceptor user and 0 otherwise.
        _cashier_session_info = Cashier.GetSystemCashierSessionInfo(_user_type, SqlTrx, TerminalName);


        // Identifies in movement that card acceptor must receive a cashier limit.
        AccountMovementsTable _account_movements = new AccountMovementsTable(_cashier_session_info, _user_type == GU_USER_TYPE.SYS_ACCEPTOR ? TerminalId : 0, TerminalName);
        CashierMovementsTable _cashier_movements = new CashierMovementsTable(_cashier_session_info, TerminalName);

        GiftInstance.GIFT_INSTANCE_MSG _err_request_msg;
         
        // The movements and the request are written through SqlTrx, and this method never commits
        // it.
        if (!m_gift_instance.CommonRequest(_cashier_session_info.CashierSessionId,
                                           _account_movements, _cashier_movements, TerminalType,
                                           SqlTrx, out VoucherList, out _err_request_msg, out TicketTito, out OperationId))
        {
          String _title;
          String _msg;
          System.Windows.Forms.MessageBoxIcon _icon;

          m_gift_instance.GetMessage(_err_request_msg, out _title, out _msg, out _icon);

          return false;
        }

        // Remaining points are the card's current points minus the points this request spent.
        PlayerPoints = m_gift_instance.RelatedCard.PlayerTracking.CurrentPoints - m_gift_instance.SpentPoints;
        PlayerBalance = m_gift_instance.RelatedCard.CurrentBalance + (Currency)m_gift_instance.NotRedeemableCredits;

        // All is OK!
      }
      catch (Exception _ex)
      {
        // Any exception is logged and returns false; outputs assigned before it keep their values.
        Log.Exception(_ex);

        return false;
      }

      return true;
    } // ProcessRequestGift

    /// <summary>
    /// Decimal.MaxValue in an output means no limit applies; on any failure both outputs are 0 and
    /// the result is false.
    /// </summary>
    public static Boolean MaxBuyableCredits(CardData Card, out Currency MaxRedeemable, out Currency MaxNotRedeemable, SqlTransaction Trx)
    {
      MaxRedeemable = Decimal.MaxValue;
      MaxNotRedeemable = Decimal.MaxValue;
      try
      {
        Decimal _balance_limit;
        Decimal _daily_nr_limit;
        Decimal _daily_r_limit;
        Currency _spent_nr = 0;
        Currency _spent_r = 0;
        DateTime _opening;
        Decimal _max_redeemable;
        Decimal _max_not_redeemable;
        Decimal _max_balance_not_redeemable;

        _max_not_redeemable = Decimal.MaxValue;
        _max_redeemable = Decimal.MaxValue;
        _max_balance_not_redeemable = Decimal.MaxValue;

        // A missing or unparsable parameter becomes 0, which disables that limit.
        if (!Decimal.TryParse(GeneralParam.Value("Gifts.NotRedeemableCredits", "BalanceLimit"), out _balance_limit))
        {
          _balance_limit = 0;
        }

        if (!Decimal.TryParse(GeneralParam.Value("Gifts.NotRedeemableCredits", "DailyLimit"), out _daily_nr_limit))
        {
          _daily_nr_limit = 0;
        }

        if (!Decimal.TryParse(GeneralParam.Value("Gifts.RedeemableCredits", "DailyLimit"), out _daily_r_limit))
        {
          _daily_r_limit = 0;
        }
        // The database is queried only when at least one limit is active.
        if (_balance_limit > 0 || _daily_nr_limit > 0 || _daily_r_limit > 0)
        {
          _opening = Misc.TodayOpening();
          StringBuilder _sb = new StringBuilder();
          _sb.Length = 0;
          _sb.AppendLine("  SELECT   GIN_GIFT_TYPE                                               ");
          // Converts spent points to credits for each instance, e.g. 200 of 400 points on a
          // 50-credit gift counts as 25.
          _sb.AppendLine("     		,  SUM (GIN_SPENT_POINTS * GIN_CONVERSION_TO_NRC / GIN_POINTS) ");
          _sb.AppendLine("    FROM   GIFT_INSTANCES                                              ");
          _sb.AppendLine("   WHERE   GIN_ACCOUNT_ID	    =     @pAccountId                        ");
          _sb.AppendLine("     AND   GIN_REQUESTED	   >=     @pStartTime                        ");
          _sb.AppendLine("     AND   GIN_REQUESTED	    <     @pEndTime                          ");
          _sb.AppendLine("     AND ( GIN_GIFT_TYPE	    =     @pGiftTypeNRC                      ");
          _sb.AppendLine("      OR   GIN_GIFT_TYPE	    =     @pGiftTypeRC   )                   ");
          _sb.AppendLine("  GROUP BY GIN_GIFT_TYPE	  	                                         ");
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
          {
            _cmd.Parameters.Add("@pAccountId", System.Data.SqlDbType.BigInt).Value = Card.AccountId;
            _cmd.Parameters.Add("@pStartTime", System.Data.SqlDbType.DateTime).Value = _opening;
            // Today's window runs from the opening time to the same time the next day, excluding
            // the end.
            _cmd.Parameters.Add("@pEndTime", System.Data.SqlDbType.DateTime).Value = _opening.AddDays(1);
            _cmd.Parameters.Add("@pGiftTypeNRC", System.Data.SqlDbType.Int).Value = GIFT_TYPE.NOT_REDEEMABLE_CREDIT;
            _cmd.Parameters.Add("@pGiftTypeRC", System.Data.SqlDbType.Int).Value = GIFT_TYPE.REDEEMABLE_CREDIT;
            using (SqlDataReader _reader = _cmd.ExecuteReader())
            {
              while (_reader.Read())
              {
                // The query returns only the two credit types, so the else branch receives the
                // not-redeemable sum.
                if (_reader.GetInt32(0) == (Int32)GIFT_TYPE.REDEEMABLE_CREDIT)
                {
                  _spent_r = _reader.GetDecimal(1);
                }
                else
                {
                  _spent_nr = _reader.GetDecimal(1);
                }
              }
            }
          }
          
          if (_daily_r_limit > 0)
          {
            // Never negative: a limit of 100 with 130 already spent gives 0.
            _max_redeemable = Math.Max(0, _daily_r_limit - _spent_r);
            MaxRedeemable = _max_redeemable;
          }

          if (_daily_nr_limit > 0)
          {
            _max_not_redeemable = Math.Max(0, _daily_nr_limit - _spent_nr);
          }

          if (_balance_limit > 0)
          {
            // Room left under the not-redeemable balance cap, based on the card's current
            // not-redeemable balance.
            _max_balance_not_redeemable = Math.Max(0, _balance_limit - Card.AccountBalance.TotalNotRedeemable);
          }
        }
        
        // The stricter of the two not-redeemable caps wins, e.g. a daily remainder of 70 and
        // balance room of 50 give 50. With neither cap active the value stays Decimal.MaxValue.
        MaxNotRedeemable = Math.Min(_max_not_redeemable, _max_balance_not_redeemable);
        return true;
      }
      catch
      {
        MaxRedeemable = 0;
        MaxNotRedeemable = 0;
      }
      return false;
    }



  } // class GiftRequest

} // namespace WELVOLIA.Common
