/*
 * Carries a player's gift or draw request from a kiosk and processes it. The player is logged in
 * from track data and PIN, the gift-request schedule is checked, the gift is redeemed in one
 * database transaction, and the account's playable balance is read back after that transaction
 * commits. Input is the WCPPlayerRequestGift passed as Player, filled through its constructors or
 * properties, and results return through out parameters. The shorter ProcessPlayerRequestGift
 * overload wraps the full one and logs failures, while GetResponseCode turns the gift module's
 * failure message into a WKT_ response code by name.
 */
using System;
using System.Collections;
using Bralavia.Constants.Enums;
using Bralavia.Database;
using WELVOLIA.Common.Enums;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Request object whose properties are read by ProcessPlayerRequestGift when it is passed as
  /// Player.
  /// </summary>
  public class WCPPlayerRequestGift
  {
    public long GiftId { get; set; }
    /// <summary>
    /// Used together with PlayerPin and CheckPin for the player login that starts each request.
    /// </summary>
    public string TrackData { get; set; }
    public string PlayerPin { get; set; }
    /// <summary>
    /// Passed to the player login as its PIN check flag; the constructor without it leaves it
    /// false.
    /// </summary>
    public bool CheckPin { get; set; }
    public decimal GiftPrice { get; set; }
    public long GiftNumUnits { get; set; }
    public long AccountId { get; set; }
    /// <summary>
    /// External terminal id; it is looked up to find the terminal, whose own id, name and type are
    /// then used.
    /// </summary>
    public string TerminalName { get; set; }
    public long DrawId { get; set; }
    public ArrayList VoucherList { get; set; }
    public Ticket Ticket { get; set; }
    /// <summary>
    /// Checked only for PROMOBOX terminals in TITO mode when the gift's type is configured to print
    /// a TITO ticket.
    /// </summary>
    public bool TitoPrinterIsReady { get; set; }

    public MultiPromos.PromoBalance PromoBalance = new MultiPromos.PromoBalance();

    #region Constructor

    public WCPPlayerRequestGift()
    {

    }

    /// <summary>
    /// Same as the next constructor except that CheckPin stays at its default false.
    /// </summary>
    public WCPPlayerRequestGift(long PlayPointGiftId, string AccountTrackData, string AccountPin, decimal GiftPrice, long GiftUnits, long AccountId, string TerminalName, long DrawId, ArrayList VoucherList)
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
    
    public WCPPlayerRequestGift(long PlayPointGiftId, string AccountTrackData, string AccountPin, bool CheckPin, decimal GiftPrice, long GiftUnits, long AccountId, string TerminalName, long DrawId, ArrayList VoucherList)
    {
      this.GiftId = PlayPointGiftId;
      this.TrackData = AccountTrackData;
      this.PlayerPin = AccountPin;
      this.CheckPin = CheckPin;
      this.GiftPrice = GiftPrice;
      this.GiftNumUnits = GiftUnits;
      this.AccountId = AccountId;
      this.TerminalName = TerminalName;
      this.DrawId = DrawId;
      this.VoucherList = VoucherList;
      
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// This method calls the ProcessPlayerRequestGift passing as parameter the object instance 
    /// and also passing all the output parameters required
    /// </summary>
    /// <param name="Player">Object reference</param>
    /// <param name="OutVoucherList">Returned list of voucher</param>
    /// <param name="OutPromo">Returned promo balance</param>
    /// <param name="OperationId">Operation Id</param>
    /// <param name="ResponseCode">Response code of the end of the method - WCP_ResponseCodes</param>
    /// <returns>True or False if everything was ok</returns>
    public Boolean ProcessPlayerRequestGift(WCPPlayerRequestGift Player, out ArrayList OutVoucherList, out WELVOLIA.CommonA.Ticket OutTickets, out MultiPromos.PromoBalance OutPromo, out Int64 OperationId, out WELVOLIA.Common.WCP_ResponseCodes ResponseCode)
    {
      String _response_message = String.Empty;

      Boolean _result;

      // Delegates to the full overload with the same object; only its response message is kept
      // here, and it is logged with the numeric code when the result is false.
      _result = ProcessPlayerRequestGift(Player,
                                         out OutVoucherList,
                                         out OutTickets,
                                         out OutPromo,
                                         out OperationId,
                                         out ResponseCode,
                                         out _response_message);

      if (!_result)
      {
        Bralavia.Logger.Log.Message(string.Format("Error on ProcessGiftPlayerRequest().ProcessPlayerRequestGift() - Error CODE: {0}, Message: {1}", (Int32)ResponseCode, _response_message));
      }

      return _result;
    }

    /// <summary>
    /// This method will processes a gift request
    /// </summary>
    /// <param name="Player">Object Reference</param>
    /// <param name="OutVoucherList">Returning VoucherList</param>
    /// <param name="OutPromo">Object of type MultiPromos.PromoBalance</param>
    /// <param name="OperationId">Operation ID</param>
    /// <param name="ResponseCode">Returns the response code - WCP_ResponseCodes</param>
    /// <param name="ResponseMessage">Returns the response string message</param>
    public Boolean ProcessPlayerRequestGift(WCPPlayerRequestGift Player, out ArrayList OutVoucherList, out WELVOLIA.CommonA.Ticket OutTickets, out MultiPromos.PromoBalance OutPromo, out Int64 OperationId, out WELVOLIA.Common.WCP_ResponseCodes ResponseCode, out String ResponseMessage)
    {
      long _gift_id;
      long _draw_id;
      long _account_id;
      string _player_pin;
      bool _check_pin;
      decimal _gift_price;
      int _gift_units;

      String _wcp_response_mesage;

      decimal _voucher_played_reedem;
      decimal _voucher_played_non_reedem;
      ArrayList _voucher_list;
      String _terminal_name;
      Int32 _terminal_id;
      Terminal.TerminalInfo _terminal_info;
      CashierSessionInfo _cashier_session_info;
      Gift.GIFT_MSG _gift_message;
      WELVOLIA.CommonA.Ticket _gift_request_ticket;

      // Values returned when the request fails before the gift is processed: an empty voucher
      // list, no ticket, no promo balance and operation id 0.
      OutVoucherList = new ArrayList();
      OutTickets = null;
      OutPromo = null;
      OperationId = 0;

      try
      {
        // Mandatory
        _gift_id = Player.GiftId;
        string _trackData = Player.TrackData;
        _player_pin = Player.PlayerPin;
        _check_pin = Player.CheckPin;
        // The price arrives in hundredths; e.g. 1500 becomes 15.00 before it is passed to
        // ProcessRequestGift.
        _gift_price = Player.GiftPrice / 100;
        _gift_units = (int)Player.GiftNumUnits;

        // Optional
        _draw_id = Player.DrawId;

        // Resolves the account from track data and PIN with AccountInfo as the source process; on
        // failure ResponseCode is the login's code and its message is wrapped. From here on
        // _account_id is the logged-in account.
        if (!WCPPlayerRequestLogin.WKT_PlayerLogin(_trackData, _player_pin, _check_pin, RequestPin.SourceProcess.AccountInfo, out _account_id, out ResponseCode, out _wcp_response_mesage ))
        {
          ResponseMessage = String.Format("Error validating account. {0}", _wcp_response_mesage);

          return false;
        }

        // Checked after the login, so a request outside the schedule still goes through the login
        // first.
        if (!new WCPPlayerRequestFuncionalitySchedule().WKT_FunctionalitySchedule(PromoBOX.Functionality.SCHEDULE_GIFT_REQUEST))
        {
          ResponseCode = WCP_ResponseCodes.WCP_RC_YOU_CANNOT_PERFORM_THIS_OPERATION;
          ResponseMessage = "Not in schedule time";

          return false;
        }

        using (DB_TRX _db_trx = new DB_TRX())
        {
          _terminal_name = Player.TerminalName;

          // The lookup runs in the transaction; the external name is then replaced by the
          // terminal's own name for the gift and the ticket.
          if (!Terminal.Trx_GetTerminalInfoByExternalId(_terminal_name, out _terminal_info, _db_trx.SqlTransaction))
          {
            ResponseCode = WCP_ResponseCodes.WCP_RC_ERROR;
            ResponseMessage = String.Format("Error on get terminal info by external id. TerminalExternalId={0}", _terminal_name);

            return false;
          }
          _terminal_id = _terminal_info.TerminalId;
          _terminal_name = _terminal_info.Name;

          _gift_request_ticket = null;

          // Redeems the gift in the same transaction; every failure from here returns before the
          // Commit below is reached.
          if (!GiftRequest.ProcessRequestGift(_gift_id,
                                              _draw_id,
                                              _account_id,
                                              _gift_price,
                                              _gift_units,
                                              _terminal_id,
                                              _db_trx.SqlTransaction,
                                              out _voucher_played_reedem,
                                              out _voucher_played_non_reedem,
                                              out _voucher_list,
                                              out _gift_message,
                                              _terminal_name,
                                              _terminal_info.TerminalType,
                                              out _gift_request_ticket,
                                              out OperationId))
          {
            // Example: NOT_ENOUGH_STOCK maps to WKT_NOT_ENOUGH_STOCK; the switch only adds the
            // reason text, and a message without a case keeps just the prefix.
            ResponseCode = GetResponseCode(_gift_message);
            ResponseMessage = "Error Requesting Gift: ";
            switch (_gift_message)
            {
              case Gift.GIFT_MSG.UNKNOWN:
                ResponseMessage += "Unknown Error.";
                break;
              case Gift.GIFT_MSG.CARD_ERROR:
                ResponseMessage += "Card Error.";
                break;
              case Gift.GIFT_MSG.NOT_ENOUGH_POINTS:
                ResponseMessage += "Not enough points to redeem gift or bad GiftPrice on request.";
                break;
              case Gift.GIFT_MSG.NOT_AVAILABLE:
                ResponseMessage += "Gift not available.";
                break;
              case Gift.GIFT_MSG.NOT_ENOUGH_STOCK:
                ResponseMessage += "Not enough stock.";
                break;
              case Gift.GIFT_MSG.CARD_HAS_NON_REDEEMABLE:
                ResponseMessage += " The account has already non-redeemable credit.";
                break;
              case Gift.GIFT_MSG.PLAYER_NOT_ALLOWED_TO_REDEEM_POINTS:
                ResponseMessage += "Account doesnt allow to reddem points.";
                break;
              case Gift.GIFT_MSG.GIFT_REDEEM_LIMIT_EXCEEDED:
                ResponseMessage += "reedem limit has exceeded.";
                break;
              case Gift.GIFT_MSG.NOT_ENOUGH_STOCK_FOR_ENTIRE_REQUEST:
                ResponseMessage += "Requested units exceed stock.";
                break;
              case Gift.GIFT_MSG.BLOQUED_BY_EMAIL_VALIDATION:
                ResponseMessage += String.Format("Account {0} bloqued by email validation.", _account_id);
                break;
              case Gift.GIFT_MSG.RECHARGE_OUT_GAMING_DAY:
                ResponseMessage += "Recharge: out of gaming day.";
                break;
            }

            return false;
          }

          // Only when the gift produced a ticket are its two address lines filled from the
          // terminal and the system cashier session, and the ticket returned.
          if (_gift_request_ticket != null)
          {
            _cashier_session_info = Cashier.GetSystemCashierSessionInfo(WELVOLIA.CommonA.Misc.GetUserTypePromobox(), _db_trx.SqlTransaction, TerminalName);

            _gift_request_ticket.Address1 = WELVOLIA.CommonA.TITO.Utils.GetValueAddres(_terminal_info, _cashier_session_info.CashierSessionId, 1);
            _gift_request_ticket.Address2 = WELVOLIA.CommonA.TITO.Utils.GetValueAddres(_terminal_info, _cashier_session_info.CashierSessionId, 2);

            OutTickets = _gift_request_ticket;
          }

          // The voucher list and the gift checks apply only to PROMOBOX terminals; for others
          // OutVoucherList stays the empty list.
          if (_terminal_info.TerminalType == TerminalTypes.PROMOBOX)
          {
            OutVoucherList = _voucher_list;

            Gift _gift = new Gift();

            // A positive gift id takes precedence; draw data is loaded only without one, and with
            // neither id no data is loaded into _gift.
            if (_gift_id > 0)
            {
              if (!_gift.DB_GiftData(_gift_id, _account_id))
              {
                ResponseCode = WCP_ResponseCodes.WCP_RC_TITO_PRINTER_ERROR;
                ResponseMessage = "WKT Tito Printer Error";

                return false;
              }

            }
            else if (_draw_id > 0)
            {
              if (!_gift.DB_DrawData(_draw_id))
              {
                ResponseCode = WCP_ResponseCodes.WCP_RC_ERROR;
                ResponseMessage = "WKT Error";

                return false;
              }
            }

            if (WELVOLIA.Common.TITO.Utils.IsTitoMode())
            {
              // Both parameters default to false when absent, which leaves out the printer check.
              bool _tito_gift_request = (_gift.Type == GIFT_TYPE.REDEEMABLE_TITO && GeneralParam.GetBoolean("BralaviaKiosk", "Promotions.RE.PrintTITOTicket", false));
              bool _tito_non_redeemable_gift_request = (_gift.Type == GIFT_TYPE.NON_REDEEMABLE && GeneralParam.GetBoolean("BralaviaKiosk", "Promotions.NR.PrintTITOTicket", false));

              // This runs after ProcessRequestGift but before Commit, so a printer that is not
              // ready returns before the redemption is committed here.
              if ((_tito_gift_request || _tito_non_redeemable_gift_request) && !Player.TitoPrinterIsReady)
              {
                ResponseCode = WCP_ResponseCodes.WCP_RC_TITO_PRINTER_ERROR;
                ResponseMessage = "TitoPrinter is not ready.";

                return false;
              }
            }
          }

          // Reached only when every check above passed.
          _db_trx.Commit();
        }

        // The balance is read only after the redemption was committed.
        using (DB_TRX _db_trx = new DB_TRX())
        {
          MultiPromos.PromoBalance _promoBalance = default(MultiPromos.PromoBalance);

          if (!WELVOLIA.CommonA.MultiPromos.ReadPlayableBalance(_account_id,_terminal_info, out _promoBalance))
          {
            ResponseCode = WCP_ResponseCodes.WCP_RC_ERROR;
            ResponseMessage = "Error when getting account PlayableBalance.";

            return false;
          }

          _db_trx.Commit();

          OutPromo = _promoBalance;
          ResponseCode = WCP_ResponseCodes.WCP_RC_OK;
          ResponseMessage = "Data was retrieved successfully.";
        }

        return true;
      }
      catch (Exception _ex)
      {
        // Any exception ends in WCP_RC_ERROR and false; out values already set by earlier steps,
        // such as OperationId, are kept.
        Bralavia.Logger.Log.Exception(_ex);

        ResponseCode = WCP_ResponseCodes.WCP_RC_ERROR;
        ResponseMessage = String.Format("Unhandled error: {0} - {1}", _ex.Message, _ex.StackTrace);
      }

      return false;
    }

    #endregion Public Methods

    #region Private Methods

    /// <summary>
    /// Maps a gift message to the response code with the same name and a "WKT_" prefix
    /// </summary>
    /// <param name="GiftMessage">Gift message</param>
    /// <returns>Response code</returns>
    private static WCP_ResponseCodes GetResponseCode(Gift.GIFT_MSG GiftMessage)
    {
      String _code_name;
      WCP_ResponseCodes _response_code;

      _code_name = "WKT_";
      _response_code = WCP_ResponseCodes.WKT_UNKNOWN;

      try
      {
        // Example: GIFT_MSG.CARD_ERROR becomes "WKT_CARD_ERROR"; a name with no matching
        // WCP_ResponseCodes member makes Enum.Parse throw, which is logged and leaves WKT_UNKNOWN.
        _code_name += GiftMessage.ToString();
        _response_code = (WCP_ResponseCodes)Enum.Parse(typeof(WCP_ResponseCodes), _code_name);
      }
      catch (Exception _ex)
      {
        Bralavia.Logger.Log.Exception(_ex);
      }

      return _response_code;
    }

    #endregion Private Methods
  }
}
