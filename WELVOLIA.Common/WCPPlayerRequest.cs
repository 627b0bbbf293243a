/*
 * Handles a player's gift request from a terminal. It carries the request data, and
 * ProcessPlayerRequestGift logs the player in, checks the gift functionality schedule, resolves
 * the terminal, redeems the gift and returns the account's refreshed balance. The terminal lookup
 * and the redemption share one transaction, which is committed before a second transaction reads
 * the balance. Each failure returns false with a response code, and any exception is logged and
 * reported as WCP_RC_REQUEST_ERROR_LOGIN. Gift error messages map to response codes by name.
 */
namespace WELVOLIA.Common
{
  using static PromoBOX;
  using System;
  using System.Collections;
  using WELVOLIA.Common;
using Bralavia.Database;
using Bralavia.Enums;
using Bralavia.Logger;
using Bralavia.Utilities;

  public class WCPPlayerRequest
  {
    public Int64 GiftId { get; set; }
    public String TrackData { get; set; }
    public String PlayerPin { get; set; }
    public decimal GiftPrice { get; set; }
    public Int64 GiftNumUnits { get; set; }
    public Int64 AccountId { get; set; }
    public String TerminalName { get; set; }
    public Int64 DrawId { get; set; }
    /// <summary>
    /// Initialised inline, unlike the other members, so it is not null after construction.
    /// </summary>
    public MultiPromos.PromoBalance PromoBalance = new MultiPromos.PromoBalance();
    public ArrayList VoucherList { get; set; }
    public Ticket Ticket { get; set; }
    public Boolean TitoPrinterIsReady { get; set; }

    public WCPPlayerRequest()
    {
    }

    public WCPPlayerRequest(Int64 PlayPointGiftId,
                            String AccountTrackData, 
                            String AccountPin, 
                            decimal GiftPrice, 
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


    /// <summary>
    /// The request is read from Player, not from this instance. The outputs are preset so that
    /// early returns before redemption leave an empty list, a null ticket and promo, and operation
    /// id 0.
    /// </summary>
    public Boolean ProcessPlayerRequestGift(WCPPlayerRequest Player, out ArrayList OutVoucherList,
        out Ticket OutTickets, out MultiPromos.PromoBalance OutPromo, out Int64 OperationId,
        out WCP_ResponseCodes ResponseCode)
    {
      WCPPlayerRequestLogin _login_request;
      WCPPlayerRequestFuncionalitySchedule _wcp_functionality;
      Int64 _gift_id;
      Int64 _account_id;
      String _track_data;
      String _player_pin;
      Decimal _price;
      Int32 _units;
      Int32 _terminal_id;
      Int64 _draw_id;
      String _terminal_name;
      WELVOLIA.CommonA.Ticket _ticket_othe;
      Terminal.TerminalInfo _terminal_info;
      TerminalTypes _terminal_type;
      Gift.GIFT_MSG _error_code;
      FlagBucketId _flags_bucket;
      Decimal _points;
      Decimal _points_spent;
      ArrayList _voucher_list;

      OutVoucherList = new ArrayList();

      OutTickets = null;
      OutPromo = null;
      OperationId = 0;
      try
      {
        _gift_id = Player.GiftId;
        _track_data = Player.TrackData;
        _player_pin = Player.PlayerPin;
        // GiftPrice is divided by 100 before use, so 1250 becomes 12.50.
        _price = Player.GiftPrice / 100;
        _units = (Int32)Player.GiftNumUnits;
        _draw_id = Player.DrawId;

        _login_request = new WCPPlayerRequestLogin();

        //Login
        if (!_login_request.WKT_PlayerLogin(_track_data, _player_pin, out _account_id, out ResponseCode))
        {
          // Login sets ResponseCode and supplies the account id used from here on;
          // Player.AccountId is not read.
          return false;
        }

        //VALIDATE SCHEDULE GIFT
        _wcp_functionality = new WCPPlayerRequestFuncionalitySchedule();

        if (!_wcp_functionality.WKT_FunctionalitySchedule(Functionality.SCHEDULE_GIFT_REQUEST))
        {
          // The gift request functionality is disabled by the schedule, so the request fails
          // before any database work.
          ResponseCode = WCP_ResponseCodes.WCP_RC_FUNCTIONALITY_DISABLED;
          return false;
        }

        using (DB_TRX _db_trx_get_terminal_info = new DB_TRX())
        {
          // The terminal is found by the request's TerminalName used as an external id; its id,
          // name and type feed the redemption.
          if (Terminal.Trx_GetTerminalInfoByExternalId(Player.TerminalName, out _terminal_info, _db_trx_get_terminal_info.SqlTransaction))
          {
            _terminal_id = _terminal_info.TerminalId;
            _terminal_name = _terminal_info.Name;
            _terminal_type = _terminal_info.TerminalType;
          }
          else
          {
            ResponseCode = WCP_ResponseCodes.WCP_RC_REQUEST_ERROR_LOGIN; //Not possible to redeem
            return false;
          }
          _ticket_othe = null;

          // Redemption runs in the lookup's transaction; on failure the gift message is translated
          // by GetResponseCode, and the method returns before Commit.
          if (!GiftRequest.ProcessRequestGift(_gift_id, _draw_id, _account_id, _price, _units,
                                        _terminal_id, _db_trx_get_terminal_info.SqlTransaction,
                                        out _points, out _points_spent, out _voucher_list,
                                        out _error_code, _terminal_name, _terminal_type, out _ticket_othe, out OperationId))
          {
            ResponseCode = GetResponseCode(_error_code);
            return false;
          }
          // A ticket from redemption gets the terminal's first two address lines before it is
          // handed back.
          if (_ticket_othe != null)
          {
            _ticket_othe.Address1 = WELVOLIA.Common.TITO.Utils.GetValueAddres(_terminal_info, 1);
            _ticket_othe.Address2 = WELVOLIA.Common.TITO.Utils.GetValueAddres(_terminal_info, 2);
            OutTickets = _ticket_othe;
          }
          // Only PROMOBOX terminals receive the voucher list and the printer check.
          if (_terminal_type == TerminalTypes.PROMOBOX)
          {
            Gift _gift;
            Boolean _utils_titoAndPrintTotal;

            OutVoucherList = _voucher_list;

            _gift = new Gift();

            if (!_gift.DB_GiftData(_gift_id, _account_id))
            {
              ResponseCode = WCP_ResponseCodes.WCP_RC_GIFT_PROCESS_ERROR;
              return false;
            }

            if (TITO.Utils.IsTitoMode())
            {
              // In TITO mode, a non-redeemable or redeemable gift whose print-ticket setting is on
              // (default off) requires a ready printer. Without one, the method returns before
              // Commit is reached.
              _utils_titoAndPrintTotal = (_gift.Type == GIFT_TYPE.NON_REDEEMABLE && GeneralParam.GetBoolean("BralaviaKiosk", "Promotions.NR.PrintTITOTicket", false));
              _utils_titoAndPrintTotal = _utils_titoAndPrintTotal || (_gift.Type == GIFT_TYPE.REDEEMABLE && GeneralParam.GetBoolean("BralaviaKiosk", "Promotions.RE.PrintTITOTicket", false));

              if (_utils_titoAndPrintTotal && !Player.TitoPrinterIsReady)
              {
                ResponseCode = WCP_ResponseCodes.WCP_RC_GIFT_PROCESS_ERROR;
                return false;
              }
            }
          }
          // NR is always refreshed; RE is added only outside TITO mode.
          _flags_bucket = FlagBucketId.NR;
          if (!TITO.Utils.IsTitoMode())
          {
            _flags_bucket |= FlagBucketId.RE;
          }

          _db_trx_get_terminal_info.Commit();
        }

        MultiPromos.AccountBalance _new_balance_db;
        using (DB_TRX _db_trx_update_balace = new DB_TRX())
        {
          // Called with AccountBalance.Zero and 0 points; its outputs supply the balance and
          // points returned to the caller.
          if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance(_account_id, MultiPromos.AccountBalance.Zero, 0, _flags_bucket, 
                                                    out _new_balance_db, out _points, _db_trx_update_balace.SqlTransaction))
          {
            ResponseCode = WCP_ResponseCodes.WCP_RC_REQUEST_ERROR_LOGIN; //Not possible to redeem
            return false;
          }

          _db_trx_update_balace.Commit();

          // Converts the balance from the national currency to the terminal's currency, passing
          // the transaction object that has already been committed.
          _new_balance_db = WELVOLIA.CommonA.CurrencyExchange.GetExchange(_new_balance_db, CurrencyExchange.GetNationalCurrency(), _terminal_info.CurrencyCode,
                                                         _db_trx_update_balace.SqlTransaction);
          OutPromo = new MultiPromos.PromoBalance(_new_balance_db, _points);

          ResponseCode = WCP_ResponseCodes.WCP_RC_OK;
        }

        return true;
      }
      catch (Exception _ex1)
      {
        // Any exception, including one from the calls above, is logged and reported as
        // WCP_RC_REQUEST_ERROR_LOGIN.
        Log.Exception(_ex1);
        ResponseCode = WCP_ResponseCodes.WCP_RC_REQUEST_ERROR_LOGIN; //Not possible to redeem
        return false;
      }
    }

    /// <summary>
    /// This method return WCP Response Error Code translated from Error Code
    /// </summary>
    /// <param name="_errmsg">Gift Error Message</param>
    private static WCP_ResponseCodes GetResponseCode(Gift.GIFT_MSG _errmsg)
    {
      // The enum name is "WKT_" plus the gift message name, so message X maps to WKT_X. If no such
      // member exists, Parse throws, the exception is logged and WCP_RC_ERROR is returned.
      String _wkt_msg = ("WKT_" + _errmsg.ToString());

      WCP_ResponseCodes _result = WCP_ResponseCodes.WCP_RC_ERROR;

      try
      {
        _result = (WCP_ResponseCodes)Enum.Parse(typeof(WCP_ResponseCodes), _wkt_msg);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _result;
    }    // GetResponseCode
  }
}
