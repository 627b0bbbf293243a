/*
 * Carries a player's gift request from a terminal and processes it. ProcessPlayerRequestGift logs
 * the player in from track data and PIN, checks that gift requests are within schedule, and
 * resolves the terminal by its external name. It then hands the request to
 * GiftRequest.ProcessRequestGift inside one database transaction. After extra checks for PromoBOX
 * terminals, it reads the resulting account balance, commits, converts the balance to the
 * terminal's currency, and returns it with any ticket and vouchers. Each failure sets a response
 * code and returns false.
 */
using System;
using System.Collections;
using WELVOLIA.Common;
using WELVOLIA.Common.TITO;

namespace WELVOLIA.Common.InTouch
{
  public class WCPPlayerRequest
  {
    public Int64 GiftId
    {
      get;
      set;
    }

    public String TrackData
    {
      get;
      set;
    }

    public String PlayerPin
    {
      get;
      set;
    }

    public Decimal GiftPrice
    {
      get;
      set;
    }

    public Int64 GiftNumUnits
    {
      get;
      set;
    }

    public Int64 AccountId
    {
      get;
      set;
    }

    public String TerminalName
    {
      get;
      set;
    }

    public Int64 DrawId
    {
      get;
      set;
    }

    public ArrayList VoucherList
    {
      get;
      set;
    }

    public Ticket Ticket
    {
      get;
      set;
    }

    /// <summary>
    /// Starts as an empty PromoBalance; ProcessPlayerRequestGift returns balances through its
    /// OutPromo parameter rather than this field.
    /// </summary>
    public MultiPromos.PromoBalance PromoBalance = new MultiPromos.PromoBalance();

    /// <summary>
    /// Set by the caller before processing; consulted only for PromoBOX terminals in TITO mode when
    /// printing is enabled for the gift's type.
    /// </summary>
    public Boolean TitoPrinterIsReady
    {
      get;
      set;
    }

    #region Constructor

    public WCPPlayerRequest()
    {
    }

    /// <summary>
    /// Copies the arguments into the matching properties; Ticket, TitoPrinterIsReady and
    /// PromoBalance keep their defaults.
    /// </summary>
    public WCPPlayerRequest(Int64 PlayPointGiftId,
                            String AccountTrackData,
                            String AccountPin,
                            Decimal GiftPrice,
                            Int64 GiftUnits,
                            Int64 AccountId,
                            String TerminalName,
                            Int64 DrawId,
                            ArrayList VoucherList)
    {
      this.GiftId = PlayPointGiftId;
      this.TrackData = AccountTrackData;
      this.PlayerPin = AccountPin;
      this.GiftPrice = GiftPrice;
      this.GiftNumUnits = GiftUnits;
      this.AccountId = AccountId;
      this.TerminalName = TerminalName;
      this.DrawId = DrawId;
      this.VoucherList = VoucherList;
    }

    #endregion Constructor

    #region "Public Functions"

    /// <summary>
    /// Works on the Player argument, not on this instance. The out values are set first so every
    /// early return leaves them defined: an empty voucher list, a null ticket and promo, and
    /// operation id 0.
    /// </summary>
    public Boolean ProcessPlayerRequestGift(WCPPlayerRequest Player
                                            , out ArrayList OutVoucherList
                                            , out Ticket OutTickets
                                            , out MultiPromos.PromoBalance OutPromo
                                            , out Int64 OperationId
                                            , out WCPPlayerRequestResponseCodes ResponseCode)
    {
      Int64 _gift_id;
      Int64 _account_id;
      string _account_pin;
      string _track_data;
      decimal _gift_price;
      int _gift_num_units;
      long _draw_id;

      OutVoucherList = new ArrayList();
      OutTickets = null;
      OutPromo = null;
      OperationId = 0;

      try
      {
        _gift_id = Player.GiftId;
        _track_data = Player.TrackData;
        _account_pin = Player.PlayerPin;
        // GiftPrice arrives in hundredths, so 250 becomes 2.50; GiftNumUnits must fit in an Int32
        // for the cast.
        _gift_price = Player.GiftPrice / 100;
        _gift_num_units = (Int32)Player.GiftNumUnits;
        _draw_id = Player.DrawId;

        // On login failure, the response code comes from the login call itself.
        if (!new WCPPlayerRequestLogin().WKT_PlayerLogin(_track_data, _account_pin, out _account_id, out ResponseCode))
        {
          return false;
        }

        if (!new WCPPlayerRequestFuncionalitySchedule().WKT_FunctionalitySchedule(PromoBOX.Functionality.SCHEDULE_GIFT_REQUEST))
        {
          ResponseCode = WCPPlayerRequestResponseCodes.WCP_RC_WKT_FUNCTIONALITY_OFF_SCHEDULE;

          return false;
        }

        using (DB_TRX _db_trx = new DB_TRX())
        {
          Int32 _terminal_id;
          String _terminal_name;
          TerminalTypes _terminal_type;
          MultiPromos.AccountBalance _final_balance;
          FlagBucketId _flag_bucket_id;
          Gift _gift;
          Gift.GIFT_MSG _gift_msg;
          Decimal _promo_amount;
          Decimal _promo_not_redeemable;
          ArrayList _voucher_list;
          Boolean _apply_chk_print;
          Boolean _apply_restricted_print;
          Ticket _ticket_obj;
          Terminal.TerminalInfo _terminal_info;

          // Terminal lookup, gift processing and the balance read share _db_trx, and any return
          // before Commit leaves that work uncommitted.
          if (!Terminal.Trx_GetTerminalInfoByExternalId(Player.TerminalName, out _terminal_info, _db_trx.SqlTransaction))
          {
            ResponseCode = WCPPlayerRequestResponseCodes.WCP_RC_WKT_ERROR;

            return false;
          }

          _terminal_id = _terminal_info.TerminalId;
          _terminal_name = _terminal_info.Name;
          _terminal_type = _terminal_info.TerminalType;
          _ticket_obj = null;

          if (!GiftRequest.ProcessRequestGift(_gift_id
                                              , _draw_id
                                              , _account_id
                                              , _gift_price
                                              , _gift_num_units
                                              , _terminal_id
                                              , _db_trx.SqlTransaction
                                              , out _promo_amount
                                              , out _promo_not_redeemable
                                              , out _voucher_list
                                              , out _gift_msg
                                              , _terminal_name
                                              , _terminal_type
                                              , out _ticket_obj
                                              , out OperationId))
          {
            // The gift message from ProcessRequestGift is turned into a response code by name.
            ResponseCode = GetResponseCode(_gift_msg);

            return false;
          }

          // A ticket produced by the gift gets address values 1 and 2 from
          // TITO.Utils.GetValueAddres for this terminal before it is returned.
          if (_ticket_obj != null)
          {
            _ticket_obj.Address1 = TITO.Utils.GetValueAddres(_terminal_info, 1);
            _ticket_obj.Address2 = TITO.Utils.GetValueAddres(_terminal_info, 2);
            OutTickets = _ticket_obj;
          }

          // Only PromoBOX
          if (_terminal_type == TerminalTypes.PROMOBOX)
          {
            OutVoucherList = _voucher_list;

            _gift = new Gift();
            // A failure loading the gift's data is also reported with the printer error code.
            if (!_gift.DB_GiftData(_gift_id, _account_id))
            {
              ResponseCode = WCPPlayerRequestResponseCodes.WCP_RC_WKT_TITO_PRINTER_ERROR;

              return false;
            }

            // In TITO mode, a redeemable or non-redeemable gift whose matching BralaviaKiosk print
            // parameter is on needs a ready printer; without one, the request fails with the
            // printer error code.
            if (WELVOLIA.Common.TITO.Utils.IsTitoMode())
            {
              _apply_chk_print = _gift.Type == GIFT_TYPE.REDEEMABLE_CREDIT && GeneralParam.GetBoolean("BralaviaKiosk", "Promotions.RE.PrintTITOTicket", false);
              _apply_restricted_print = _gift.Type == GIFT_TYPE.NOT_REDEEMABLE_CREDIT && GeneralParam.GetBoolean("BralaviaKiosk", "Promotions.NR.PrintTITOTicket", false);

              // Printer is not ready
              if ((_apply_chk_print || _apply_restricted_print) && !Player.TitoPrinterIsReady)
              {
                ResponseCode = WCPPlayerRequestResponseCodes.WCP_RC_WKT_TITO_PRINTER_ERROR;

                return false;
              }
            }
          }

          // The non-redeemable bucket is always included, and the redeemable one is added outside
          // TITO mode.
          _flag_bucket_id = FlagBucketId.NR;
          if (!WELVOLIA.Common.TITO.Utils.IsTitoMode())
          {
            _flag_bucket_id |= FlagBucketId.RE;
          }

          // Called with a zero balance and 0, so its out values supply the final balance and
          // replace _promo_amount from the gift step.
          if (!MultiPromos.Trx_UpdateAccountBalance(_account_id, MultiPromos.AccountBalance.Zero, 0, _flag_bucket_id, out _final_balance, out _promo_amount, _db_trx.SqlTransaction))
          {
            ResponseCode = WCPPlayerRequestResponseCodes.WCP_RC_WKT_ERROR;

            return false;
          }
          _db_trx.Commit();

          // WCP and WC2 requires 'Cash' amounts
          _final_balance = CurrencyExchange.GetExchange(_final_balance, CurrencyExchange.GetNationalCurrency(), _terminal_info.CurrencyCode, _db_trx.SqlTransaction);
          OutPromo = new MultiPromos.PromoBalance(_final_balance, _promo_amount);

          ResponseCode = WCPPlayerRequestResponseCodes.WCP_RC_WKT_OK;

          return true;
        }
      }
      catch (Exception ex)
      {
        // Any exception is logged and reported as WCP_RC_WKT_ERROR; out values assigned before the
        // exception, such as OperationId, are kept.
        Log.Exception(ex);

        ResponseCode = WCPPlayerRequestResponseCodes.WCP_RC_WKT_ERROR;
      }

      return false;
    }
    #endregion

    #region "Private Functions"

    /// <summary>
    /// Returns the Response code associated to executed Transaction
    /// </summary>
    static private WCPPlayerRequestResponseCodes GetResponseCode(Gift.GIFT_MSG _errmsg)
    {
      // Response code names are the gift message name with a WCP_RC_WKT_ prefix, for example a message X
      // maps to WCP_RC_WKT_X.
      String _code_message = "WCP_RC_WKT_";
      // If the built name is not a member of WCPPlayerRequestResponseCodes, Enum.Parse throws and
      // the generic WCP_RC_ERROR is returned.
      WCPPlayerRequestResponseCodes _response_code = WCPPlayerRequestResponseCodes.WCP_RC_ERROR;

      try
      {
        _code_message += _errmsg.ToString();
        _response_code = (WCPPlayerRequestResponseCodes)Enum.Parse(typeof(WCPPlayerRequestResponseCodes), _code_message);
      }
      catch (Exception exc)
      {
        Log.Exception(exc);
      }

      return _response_code;
    }

    #endregion "Private Functions"

  }
}
