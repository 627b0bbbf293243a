/*
 * Builds the account lines printed on vouchers and runs account updates for the cashier. Voucher
 * lines cover the holder name, an optional identity document, the zero-padded account ID with tier
 * name, the card ID and a draw-ticket document. The class also turns contact preferences into
 * localized text, reads card price settings and works out how much of an anonymous card's deposit
 * can be redeemed. The DB_ methods run inside the caller's SqlTransaction and never commit it; on
 * any failure they log and return false. DB_UpdatePinCard reuses VoucherAccountInfo to build the
 * account block of the random-PIN voucher.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Security.Cryptography;
using System.Text;
using Bralavia.Accounts.Application.Controllers.Interfaces;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;
using Bralavia.Logger;
using Bralavia.LoyaltyProgram.Application.BusinessLayer.Dtos;
using Bralavia.LoyaltyProgram.Application.Controllers.Interfaces;
using Bralavia.Operations.Application.BusinessLayer.Operations.Dtos;
using Bralavia.Operations.Application.Controllers.Interfaces;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using WELVOLIA.Common.CustomerCardPrice;
using WELVOLIA.Common.OperationsBusiness;
using WELVOLIA.Common.VoucherBusinessLogic.Factories;
using WELVOLIA.CommonA;

namespace WELVOLIA.Common
{

  public partial class CardData : ICloneable
  {
    #region Public Methods

    // PURPOSE: Fill the content of an array of string with the voucher content
    //          relative to the account information.
    //
    //  PARAMS:
    //     - INPUT:
    //       - IncludeCardDocument
    //       - DrawTicket
    //       - IncludeFirstDocumentTypeWhenNull
    //       - DefaultDocumentType
    //     - OUTPUT:
    //
    // RETURNS:
    //      - String array:
    //          - [0]: Holder name
    //          - [1]: Account ID
    //          - [2]: Card ID
    public String[] VoucherAccountInfo(Boolean IncludeCardDocument = false, DrawTicketDto DrawTicket = null, Boolean IncludeFirstDocumentTypeWhenNull = false, Int32 DefaultDocumentType = -1)
    {
      String[] _data;
      String _category;
      String _holder_name;
      String _holder_document;
      int _idx;
      int _num_rows;
      Boolean _is_cashier_offline;
      IList<TierLevelDto> _tiers_level = null;
      ILoyaltyProgramLevelsController _loyalty_programs_level_controller;
      IIdentificationTypesController _identification_type_controller;

      // The offline check decides whether the tier list is loaded. When offline, _tiers_level
      // stays null, and the category suffix below is skipped, so the list is only indexed when it
      // was actually read.
      _is_cashier_offline = Cashier.IsCashierOffline();
      _loyalty_programs_level_controller = new Bralavia.LoyaltyProgram.Application.Controllers.LoyaltyProgramLevelsController(Log.GetLogger());
      _identification_type_controller = new Bralavia.Accounts.Application.Controllers.IdentificationTypesController(Log.GetLogger());

      // The document type names below are resolved through this DB_TRX's SqlTransaction, which is
      // disposed when the block ends.
      using (DB_TRX _sql_trx = new DB_TRX())
      {
        if (!_is_cashier_offline)
        {
          _tiers_level = _loyalty_programs_level_controller.LoyaltyProgramLevelsBusinessLogic.GetInitialTierLevelList();
        }

        _category = "";
        _holder_name = "";
        _holder_document = "";
        // The array is sized before it is filled. The base size is 4 (holder name, account ID,
        // card ID and a draw document slot), plus one when IncludeCardDocument is set. A document
        // added through DefaultDocumentType also grows the array by one, and any slot
        // left unused stays null.
        _num_rows = 4;

        if (PlayerTracking.HolderName != "")
        {
          _holder_name = PlayerTracking.HolderName;

          if (!_is_cashier_offline)
          {
            // CardLevel is used directly as a position in the initial tier list. For example,
            // CardLevel 2 takes the third entry, giving " - <tier name>" appended after the
            // account ID.
            _category = " - " + _tiers_level[PlayerTracking.CardLevel].Name;
          }

          // Get HolderDocumentInfo if any document has been added to the holder
          if (IncludeCardDocument)
          {
            _holder_document = _identification_type_controller.IdentificationTypesBusinessLogic.DocIdTypeString(_sql_trx.SqlTransaction, PlayerTracking.HolderIdType) + ": " + PlayerTracking.HolderId;
            _num_rows++;
          }

          // -1 means no default document lookup. The loop remembers the first key in the
          // dictionary's enumeration order and any document whose type equals DefaultDocumentType;
          // a match replaces a document set just above. Example: documents {3:"A1", 5:"B2"} with
          // DefaultDocumentType 5 gives "<name of 5>: B2". With 7 and
          // IncludeFirstDocumentTypeWhenNull set, it falls back to "<name of 3>: A1".
          if (DefaultDocumentType != -1)
          {
            Dictionary<Int32, String> _rc_all_holder_documents = PlayerTracking.GetAllHolderDocuments();
            Boolean _is_holder_doc_defined = false;
            Int32 _key_first_doc = -1;

            _key_first_doc = -1;
            foreach (Int32 _doc_idx in _rc_all_holder_documents.Keys)
            {
              if (_key_first_doc == -1)
              {
                _key_first_doc = _doc_idx;
              }
              if (DefaultDocumentType == _doc_idx)
              {
                _holder_document = _identification_type_controller.IdentificationTypesBusinessLogic.DocIdTypeString(_sql_trx.SqlTransaction, _doc_idx) + ": " + _rc_all_holder_documents[_doc_idx];
                _is_holder_doc_defined = true;
              }
            }

            // Both operands are plain booleans with no side effects, so the non-short-circuit &
            // gives the same result as &&.
            if (!_is_holder_doc_defined & IncludeFirstDocumentTypeWhenNull)
            {
              // _key_first_doc is still -1 only when the holder has no documents, and then no
              // fallback text is built.
              if (_key_first_doc != -1)
              {
                _holder_document = _identification_type_controller.IdentificationTypesBusinessLogic.DocIdTypeString(_sql_trx.SqlTransaction, _key_first_doc) + ": " + _rc_all_holder_documents[_key_first_doc];
              }
            }
          }
        }
        else
        {
          // Anonymous accounts get a configured description as the name, with no tier category and
          // no document.
          _holder_name = GeneralParam.GetString("Cashier.Voucher", "AnonymousAccount.Description");
        }

        if (!IncludeCardDocument && !String.IsNullOrEmpty(_holder_document))
        {
          _num_rows++;
        }

        _data = new String[_num_rows];

        _idx = 0;
        // Slot 0 always holds the labelled holder name with a trailing newline.
        _data[_idx] = Resource.String("STR_VOUCHER_CARD_DRAW_HOLDER_NAME") + ": " + _holder_name + "\n";
        _idx++;

        // The document, when present, sits right after the name and pushes the account and card
        // lines down by one.
        if (!String.IsNullOrEmpty(_holder_document))
        {
          _data[_idx] = _holder_document;
          _idx++;
        }

        // Virtual cards still fill the account and card positions with empty strings, so the draw
        // slot keeps the same index for every card type.
        if (IsVirtualCard)
        {
          _data[_idx] = "";
          _idx++;
          _data[_idx] = "";
          _idx++;
        }
        else
        {
          // The "000000" format pads to six digits. Account 42 prints as "000042", and longer IDs
          // print in full.
          _data[_idx] = Resource.String("STR_VOUCHER_CARD_ACCOUNT_ID") + ": " + AccountId.ToString("000000") + _category + "\n";
          _idx++;
          if (IsCardC2Go)
          {
            // The C2Go and regular card labels differ only in the resource key; both show
            // VisibleTrackdata(), which depends on the current TrackData.
            _data[_idx] = Resource.String("STR_VOUCHER_C2GO_CARD_CARD_ID") + ": " + VisibleTrackdata() + "\n";
          }
          else
          {
            _data[_idx] = Resource.String("STR_VOUCHER_CARD_CARD_ID") + ": " + VisibleTrackdata() + "\n";
          }
          _idx++;
        }

        // The index advances even when TypeDocument is empty, so that slot stays null. Without a
        // draw ticket, the base fourth slot stays null.
        if (DrawTicket != null)
        {
          if (!String.IsNullOrEmpty(DrawTicket.TypeDocument))
          {
            // GetDocumentInfo returns "" when it finds no usable document, so this slot can also
            // be an empty string.
            _data[_idx] = GetDocumentInfo(AccountId, DrawTicket.TypeDocument, DrawTicket.FirstDocument);
          }

          _idx++;
        }
      }

      return _data;
    } // VoucherAccountInfo

    // PURPOSE: Transform a CONTACT_METHODS enumerate value into a String
    //
    //  PARAMS:
    //     - INPUT:
    //       - Value
    //
    //     - OUTPUT:
    //
    // RETURNS:
    //      - String
    public static String PreferredContactString(CONTACT_METHODS Value)
    {
      // Maps each known contact method to a localized label, and any other value to String.Empty.
      // CM_CALL shares its resource key with the PHONE entry in GetAuthorizedMethodContactsString.
      switch (Value)
      {
        case CONTACT_METHODS.CM_EMAIL:
          return Resource.String("STR_FRM_ACCOUNT_USER_EMAIL");
        case CONTACT_METHODS.CM_MAILING_ADDRESS:
          return Resource.String("STR_FRM_ACCOUNT_USER_MAILINGADDRESS");
        case CONTACT_METHODS.CM_SMS_TEXT:
          return Resource.String("STR_FRM_ACCOUNT_USER_SMSTEXT");
        case CONTACT_METHODS.CM_CALL:
          return Resource.String("STR_PREFERRED_METHOD_CONTACT_CALL");

        case CONTACT_METHODS.CM_NONE:
          return Resource.String("STR_UC_CARD_SESSION_LAST_ACTIVITY_NONE");

        default:
          return String.Empty;
      }
    }

    // PURPOSE: Transform the authorized PREFERRED_METHOD_CONTACT flags into a comma separated String
    //
    //  PARAMS:
    //     - INPUT:
    //       - Value
    //
    //     - OUTPUT:
    //
    // RETURNS:
    //      - String
    public static string GetAuthorizedMethodContactsString(int Value)
    {

      String _authorized;
      List<String> _actived = new List<String>();

      _authorized = String.Empty;

      // Each flag is tested through IsMethodContactActived in a fixed order: email, SMS, phone,
      // mailing. Example: a value with EMAIL and MAILING set gives "<email label>,<mailing
      // label>", joined with no space.
      if (IsMethodContactActived(Value, PREFERRED_METHOD_CONTACT.EMAIL))
      {
        _actived.Add(Resource.String("STR_FRM_PLAYER_EDIT_EMAIL"));
      }

      if (IsMethodContactActived(Value, PREFERRED_METHOD_CONTACT.SMS))
      {
        _actived.Add(Resource.String("STR_PREFERRED_METHOD_CONTACT_SMS"));
      }

      if (IsMethodContactActived(Value, PREFERRED_METHOD_CONTACT.PHONE))
      {
        _actived.Add(Resource.String("STR_PREFERRED_METHOD_CONTACT_CALL"));
      }

      if (IsMethodContactActived(Value, PREFERRED_METHOD_CONTACT.MAILING))
      {
        _actived.Add(Resource.String("STR_PREFERRED_METHOD_CONTACT_MAILING"));
      }

      // With no active flags, the result stays String.Empty instead of a joined empty list.
      if (_actived.Count > 0)
      {
        _authorized = String.Join(",", _actived.ToArray());
      }

      return _authorized;
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Get string of Document Information according paramenters
    /// </summary>
    /// <param name="account_Id"></param>
    /// <param name="typeDocument"></param>
    /// <param name="firstDocument"></param>
    /// <returns></returns>
    private String GetDocumentInfo(Int64 account_Id, String typeDocument, Boolean firstDocument)
    {
      // {1} becomes "(type name)" or stays empty, so a line reads like "Doc.: X123 (<type name>)",
      // or "Doc.: X123 " when there is no name.
      String strFormat = "Doc.: {0} {1}";
      String Document = "";
      int _num_document_id = 0;
      String _description = "";
      Dictionary<Int32, String> HolderDocuments = new Dictionary<int, String>();

      Bralavia.Accounts.Application.Controllers.Interfaces.IIdentificationTypesController _identification_type_controller =
        new Bralavia.Accounts.Application.Controllers.IdentificationTypesController(Log.GetLogger());

      // A non-numeric or non-positive document type returns "" before any holder documents are
      // read or the database is touched.
      if (!Int32.TryParse(typeDocument, out _num_document_id))
      {
        return "";
      }

      if (_num_document_id <= 0)
      {
        return "";
      }

      // The document for the requested type comes from the holder's documents. A missing key
      // leaves Document as "", which is the same as a blank value for the tests below.
      HolderDocuments = this.PlayerTracking.GetAllHolderDocuments();

      if (HolderDocuments.ContainsKey(Convert.ToInt32(_num_document_id)))
      {
        Document = HolderDocuments[Convert.ToInt32(_num_document_id)];
      }

      // If the requested type has no value and firstDocument is set, the first non-blank document
      // in enumeration order is used, along with its type name. The break leaves the loop after
      // that first hit, and the using disposes the transaction on the way out. If firstDocument is
      // false, the description stays empty.
      if (Document.Trim().Length == 0 && firstDocument)
      {
        foreach (var _document in HolderDocuments)
        {
          if (_document.Value.Trim().Length > 0)
          {
            Document = _document.Value;

            using (DB_TRX sql_trx = new DB_TRX())
            {
              _description = _identification_type_controller.IdentificationTypesBusinessLogic.GetIdentificationName(sql_trx.SqlTransaction, _document.Key);
              break;
            }
          }
        }
      }
      else if (firstDocument)
      {
        // A document of the requested type exists, so its own type name is looked up for the
        // bracketed suffix.
        using (DB_TRX sql_trx = new DB_TRX())
        {
          _description = _identification_type_controller.IdentificationTypesBusinessLogic.GetIdentificationName(sql_trx.SqlTransaction, (long)_num_document_id);
        }
      }

      // Covers a blank requested document with firstDocument off, and a holder whose documents are
      // all blank.
      if (Document.Trim() == "")
      {
        return "";
      }

      // An empty description stays empty; any other description is wrapped in brackets.
      return string.Format(strFormat, Document, _description.Trim() == "" ? _description : "(" + _description + ")");
    }




    #endregion

    #region DB_FUNCTIONS

    // PURPOSE: Fill the content of an array of string with the voucher content
    //          relative to the account information.
    //
    //  PARAMS:
    //     - INPUT:
    //       - TrackDataForShow
    //       - IncludedFirstDocumentTypeWhenNull
    //       - DefaultDocumentType
    //
    //     - OUTPUT:
    //
    // RETURNS:
    //      - String array:
    //          - [0]: Holder name
    //          - [1]: Account ID
    //          - [2]: Card ID
    public String[] VoucherAccountInfo(String TrackDataForShow, Boolean IncludedFirstDocumentTypeWhenNull = false, Int32 DefaultDocumentType = -1)
    {
      // TrackData is swapped in only while the voucher lines are built, so the card line's
      // VisibleTrackdata() shows TrackDataForShow, and then the previous value is put back. This
      // overload never adds the card document or a draw ticket.
      String _old_track = this.TrackData;
      this.TrackData = TrackDataForShow;
      String[] _data = VoucherAccountInfo(false, null, IncludedFirstDocumentTypeWhenNull, DefaultDocumentType);
      this.TrackData = _old_track;
      return _data;
    }

    // PURPOSE: Return the Deposit amount to redeem and whether it is a deposit, depending
    //          on the anonymous card refundable setting
    //
    //  PARAMS:
    //     - INPUT:
    //          - CardData
    //
    //     - OUTPUT:
    //          - IsDeposit
    //
    // RETURNS:
    //     - CardAmount
    public static Currency CardDepositToRedeem(CardData CardData, out Boolean IsDeposit)
    {
      // Only a paid, anonymous (empty holder name), non-virtual card can return a deposit. Every
      // other card returns 0 with IsDeposit false.
      Currency _card_amount;
      CardSettings _card_settings = new CardSettings();

      _card_amount = 0;
      IsDeposit = false;

      if (CardData.CardPaid && CardData.PlayerTracking.HolderName == "" && !CardData.IsVirtualCard)
      {
        // Although CardLevel is passed, AnonymCardRefundable is always read from level 0 by
        // DB_CardPriceSettings. The level only affects the personalized prices, which this method
        // does not use.
        DB_CardPriceSettings(CardData.PlayerTracking.CardLevel, ref _card_settings);

        // 0 marks a deposit with nothing to return, 1 returns the full Deposit, and 2 or any other
        // value returns 0 with IsDeposit false.
        switch (_card_settings.AnonymCardRefundable)
        {
          case 0:
            _card_amount = 0;
            IsDeposit = true;
            break;

          case 1:
            _card_amount = CardData.Deposit;
            IsDeposit = true;
            break;

          case 2:
            _card_amount = 0;
            IsDeposit = false;
            break;

          default:
            _card_amount = new Currency(0);
            IsDeposit = false;
            break;
        }
      }

      return _card_amount;
    } // CardDepositToRedeem

    // PURPOSE: Get the configured prices for anonymous / personalized cards
    //
    //  PARAMS:
    //     - INPUT:
    //          - LevelId
    //
    //     - INPUT/OUTPUT:
    //          - CardSetting
    // RETURNS:
    //     - true
    public static Boolean DB_CardPriceSettings(Int32 LevelId, ref CardSettings CardSetting)
    {
      // Anonymous price and refundability always come from level 0, and the personalized and C2Go
      // prices from LevelId. Both price objects are disposed after reading, and the method returns
      // true on every path that does not throw.
      using (ICustomerCardPriceLevel _customer_card_price_anonymous = new CustomerCardPriceLevel(0))
      {
        CardSetting.AnonymCardPrice = _customer_card_price_anonymous.AnonymousCardPrice;
        CardSetting.AnonymCardRefundable = (Int32)_customer_card_price_anonymous.CardRefundable;
      }

      using (ICustomerCardPriceLevel _customer_card_price_personalized = new CustomerCardPriceLevel(LevelId))
      {
        CardSetting.PersonalCardPrice = _customer_card_price_personalized.PersonalCardPrice;
        CardSetting.PersonalCardReplacementPrice = _customer_card_price_personalized.CardReplacementPrice;
        CardSetting.PersonalCardReplacementPriceInPoints = _customer_card_price_personalized.CardReplacementPriceInPoints;
        CardSetting.PersonalCardReplacementChargeAfterTimes = _customer_card_price_personalized.CardReplacementChargeAfterTimes;
        CardSetting.C2GoPersonalCardPrice = _customer_card_price_personalized.C2GOCardPrice;
        CardSetting.C2GoReplacementPersonalCardPrice = _customer_card_price_personalized.C2GOCardReplacementPrice;
      }

      return true;
    }

    // PURPOSE: Update the constancy signing status
    //
    //  PARAMS:
    //     - INPUT:
    //          - Card
    //          - SqlTrx
    //
    //     - OUTPUT:
    //
    // RETURNS:
    //     - true
    //     - false
    public static Boolean DB_UpdateConstancySigned(CardData Card, SqlTransaction SqlTrx)
    {

      StringBuilder _sb;
      Int32 _rows_updated = 0;

      _sb = new StringBuilder();

      try
      {
        // Exactly one account row must change. An unknown AccountId gives 0 rows, which is logged
        // and returns false, leaving the rollback decision to the caller.
        _sb.AppendLine(" UPDATE   ACCOUNTS                     ");
        _sb.AppendLine("    SET   AC_CONSTANCY_SIGNED = @pConstancySigned       ");
        _sb.AppendLine("  WHERE   AC_ACCOUNT_ID  = @pAccountId ");

        using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          // DateTime.MinValue stands for "not signed" and is stored as NULL rather than as a date.
          if (Card.PlayerTracking.ConstancySigned != DateTime.MinValue)
          {
            _sql_command.Parameters.Add("@pConstancySigned", SqlDbType.DateTime).Value = Card.PlayerTracking.ConstancySigned;
          }
          else
          {
            _sql_command.Parameters.Add("@pConstancySigned", SqlDbType.DateTime).Value = DBNull.Value;
          }

          _sql_command.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = Card.AccountId;

          _rows_updated = _sql_command.ExecuteNonQuery();
        }

        if (_rows_updated != 1)
        {
          Log.Error("DB_UpdateConstancySigned. Card not updated. Card: " + Card.AccountId);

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

    // PURPOSE: Update the constancy printed status
    //
    //  PARAMS:
    //     - INPUT:
    //          - Card
    //          - SqlTrx
    //
    //     - OUTPUT:
    //
    // RETURNS:
    //     - true
    //     - false
    public static Boolean DB_UpdateConstancyPrinted(CardData Card, SqlTransaction SqlTrx)
    {

      StringBuilder _sb;
      Int32 _rows_updated = 0;

      _sb = new StringBuilder();

      try
      {
        _sb.AppendLine(" UPDATE   ACCOUNTS                     ");
        _sb.AppendLine("    SET   AC_CONSTANCY_PRINTED = @pConstancyPrinted       ");
        _sb.AppendLine("  WHERE   AC_ACCOUNT_ID  = @pAccountId ");

        using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {

          // The printed timestamp is written exactly as held in PlayerTracking, with no mapping to
          // NULL.
          _sql_command.Parameters.Add("@pConstancyPrinted", SqlDbType.DateTime).Value = Card.PlayerTracking.ConstancyPrinted;

          _sql_command.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = Card.AccountId;

          // As with the signed date, anything other than one updated row, and any exception,
          // returns false without touching the caller's transaction.
          _rows_updated = _sql_command.ExecuteNonQuery();
        }

        if (_rows_updated != 1)
        {
          Log.Error("DB_UpdateConstancyPrinted. Card not updated. Card: " + Card.AccountId);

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

    // PURPOSE: Update the PIN on a card
    //
    //  PARAMS:
    //     - INPUT:
    //          - Card
    //          - CashierInfo
    //          - Pin
    //          - OldPin
    //          - RandomPIN --> indicate if we must assign one random PIN
    //          - SqlTrx
    //
    //     - OUTPUT:
    //          - VoucherList
    //          - OperationId
    //
    // RETURNS:
    //     - True:
    //     - False:
    public static Boolean DB_UpdatePinCard(CardData Card
                                          , CashierSessionInfo CashierInfo
                                          , String Pin
                                          , String OldPin
                                          , Boolean RandomPIN
                                          , out ArrayList VoucherList
                                          , out Int64 OperationId
                                          , SqlTransaction SqlTrx)
    {
      AccountMovementsTable _card_movs;
      StringBuilder _sb;
      Int32 _rows_updated;
      CardData _data = Card;
      _rows_updated = 0;
      OperationId = 0;
      VoucherList = null;
      _sb = new StringBuilder();

      Boolean _is_multisite_center_or_member;
      // When this flag is true, no operation row is inserted, and OperationId stays 0 for the
      // movement and the voucher below.
      _is_multisite_center_or_member = GeneralParam.GetBoolean("MultiSite", "IsCenter");

      String _new_pin;
      if (RandomPIN)
      {
        // Four bytes from a cryptographic generator become a UInt32, and % 10000 brings it into
        // 0–9999. Prefixing "0000" and keeping the last four characters zero-pads it. Example: 57
        // becomes "000057", then "0057"; 9876 becomes "00009876", then "9876".
        using (RandomNumberGenerator _rng = RandomNumberGenerator.Create())
        {
          Byte[] _random_bytes = new Byte[4];

          _rng.GetBytes(_random_bytes);
          _new_pin = "0000" + String.Format("{0}", BitConverter.ToUInt32(_random_bytes, 0) % 10000);
        }
        _new_pin = _new_pin.Substring(_new_pin.Length - 4);
      }
      else
      {
        _new_pin = Pin;
      }

      try
      {
        _sb.AppendLine(" UPDATE   ACCOUNTS                     ");
        _sb.AppendLine("    SET   AC_PIN         = @pPin       ");
        _sb.AppendLine("  WHERE   AC_ACCOUNT_ID  = @pAccountId ");
        // The PIN changes only if the stored one matches OldPin. With no OldPin, it changes only
        // on accounts whose PIN is NULL. A wrong old PIN therefore updates 0 rows and returns
        // false below.
        if (!String.IsNullOrEmpty(OldPin))
        {
          _sb.AppendLine(" AND   AC_PIN         = @pOldPin");
        }
        else
        {
          _sb.AppendLine(" AND   AC_PIN         IS NULL");
        }

        using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_command.Parameters.Add("@pPin", SqlDbType.NVarChar, 12).Value = _new_pin;
          _sql_command.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = Card.AccountId;

          if (!String.IsNullOrEmpty(OldPin))
          {
            _sql_command.Parameters.Add("@pOldPin", SqlDbType.NVarChar, 12).Value = OldPin;
          }

          _rows_updated = _sql_command.ExecuteNonQuery();
        }

        if (_rows_updated != 1)
        {
          Log.Error("DB_UpdatePinCard. Card not updated. Card: " + Card.AccountId);

          return false;
        }

        if (!_is_multisite_center_or_member)
        {
          // The operation code tells a random PIN apart from a chosen one. OperationId is taken
          // from the response before Success is checked.
          InsertOperationRequestDto _dto = CommonOperationsFactory.Create(CashierInfo.CashierSessionId).Create(RandomPIN ? OperationCode.PIN_CHANGE_RANDOM : OperationCode.PIN_CHANGE, Card.AccountId, CashierInfo.CashierSessionId);
          ResponseDto<Int64> _response = operationsController.OperationsBusinessLogic.InsertOperation(_dto, SqlTrx);

          OperationId = _response.DataOut;

          if (!_response.Success)
          {
            Log.Error("DB_UpdatePinCard. Card not updated(Operations.DB_InsertOperation).  Card: " + Card.AccountId);

            return false;
          }
        }

        _card_movs = new AccountMovementsTable(CashierInfo);

        // The movement leaves the balance unchanged: the current balance is both the initial and
        // final value, with zero added and subtracted. Random PINs are logged as AccountPinChanged
        // and chosen PINs as AccountPinAssigned. Save writes the movement through the same SqlTrx.
        if (!_card_movs.Add(OperationId,
                            Card.AccountId,
                            RandomPIN ? MovementType.AccountPinChanged : MovementType.AccountPinAssigned,
                            (Decimal)Card.CurrentBalance,
                            0,
                            0,
                            (Decimal)Card.CurrentBalance))
        {
          Log.Error("DB_UpdatePinCard. Card not updated(_account_movement.Add). Card: " + Card.AccountId);

          return false;
        }

        if (!_card_movs.Save(SqlTrx))
        {
          Log.Error("DB_UpdatePinCard. Card not updated(_account_movement.Save). Card: " + Card.AccountId);

          return false;
        }

        // Indicate if we must assign one random PIN
        //    - Not random PIN: No voucher
        //    - Random PIN : Voucher
        if (RandomPIN)
        {
          // Load the split parameters
          _ = (new Bralavia.Taxes.Application.Controllers.SplitController(Log.GetLogger())).SplitBusinessLogic.ReadSplitParameters().DataOut;
          // Only random PINs produce a voucher, because the holder must be told the generated
          // value. It carries the card's default VoucherAccountInfo lines and the new PIN. An
          // empty voucher list counts as a failure.
          VoucherGeneratePINDto _voucher_generate_pin = new VoucherBuilderGeneratePinFactory().Create(OperationId,
                                                                                                PrintMode.Print,
                                                                                                _data.VoucherAccountInfo(),
                                                                                                Card.AccountId,
                                                                                                _new_pin,
                                                                                                SqlTrx);

          VoucherList = VoucherBuilder.GeneratePIN(_voucher_generate_pin, SqlTrx);

          if (VoucherList.Count == 0)
          {
            Log.Error("DB_UpdatePinCard. Card not updated(VoucherBuilder.GeneratePIN). Card: " + Card.AccountId);

            return false;
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        // Any exception, including one from the voucher builder, is logged and turns into a false
        // return. VoucherList and OperationId may already hold partial values.
        Log.Exception(_ex);
      }

      return false;
    } // DB_UpdatePinCard

    // PURPOSE: Create a new card with the specified track data. The physical
    //          identification of the card is internally generated.
    //
    //  PARAMS:
    //     - INPUT:
    //          - TrackData
    //          - IsCardC2Go
    //          - CardData
    //          - CashierSessionInfo
    //          - Documents
    //          - Photo
    //          - SubmittedValues
    //          - SubmittedScannedDocuments
    //          - SqlTrx
    //          - C2GoTrackData
    //          - InternalCardId
    //
    //     - OUTPUT:
    //          - AccountId
    //          - OperationId
    // RETURNS:
    //     - True:
    //     - False:
    public static Boolean DB_CreateCard(String TrackData
                                        , out Int64 AccountId
                                        , out Int64 OperationId
                                        , Boolean IsCardC2Go
                                        , CardData CardData
                                        , CashierSessionInfo CashierSessionInfo
                                        , Dictionary<Int32, String> Documents
                                        , Image Photo
                                        , Dictionary<String, String> SubmittedValues
                                        , List<DocumentScanning> SubmittedScannedDocuments
                                        , SqlTransaction SqlTrx
                                        , String C2GoTrackData
                                        , String InternalCardId)
    {
      StringBuilder _sb;
      SqlCommand _sql_command;

      SqlParameter _sql_param;

      AccountId = 0;
      OperationId = 0;

      try
      {
        _sb = new StringBuilder();
        // One batch creates the account: CreateAccount returns the new ID into @pAccountId, then
        // the UPDATE sets the track data, unblocks the account and zeroes its balance. For
        // recycled track data, the stored value is @p1 followed by the account ID as text, for
        // example @p1 plus "1234" for account 1234.
        _sb.AppendLine("EXECUTE CreateAccount @pAccountId OUTPUT  ");
        _sb.AppendLine("UPDATE  ACCOUNTS ");
        if (TrackData.Contains(RECYCLED_FLAG_TRACK_DATA))
        {
          _sb.AppendLine("   SET   AC_TRACK_DATA = @p1 + CONVERT(VARCHAR(19), @pAccountId)");
        }
        else
        {
          _sb.AppendLine("   SET   AC_TRACK_DATA = @p1              ");
        }
        _sb.AppendLine("       , AC_BLOCKED = 0                   ");
        _sb.AppendLine("       , AC_BALANCE = 0                   ");
        _sb.AppendLine(" WHERE   AC_ACCOUNT_ID = @pAccountId      ");

        if (IsCardC2Go)
        {
          // C2Go cards also link the external track data to the new account as a C2Go card type
          // without communication.
          _sb.AppendLine("EXECUTE LinkCard @pExternalTrackData, @pLinkedType, @pAccountId");
        }

        _sql_command = new SqlCommand(_sb.ToString());
        _sql_command.Connection = SqlTrx.Connection;
        _sql_command.Transaction = SqlTrx;

        // @p1 is TrackData for C2Go cards but InternalCardId for every other card, even though the
        // recycled-flag test above looks at TrackData.
        if (IsCardC2Go)
        {
          _sql_command.Parameters.Add("@p1", SqlDbType.NVarChar, 50, "AC_TRACK_DATA").Value = TrackData;
          _sql_command.Parameters.Add("@pExternalTrackData", SqlDbType.NVarChar).Value = C2GoTrackData;
          _sql_command.Parameters.Add("@pLinkedType", SqlDbType.Int).Value = WCP_CardTypes.CARD_TYPE_WIN_C2GO_WITHOUT_COMMUNICATION;
        }
        else
        {
          _sql_command.Parameters.Add("@p1", SqlDbType.NVarChar, 50, "AC_TRACK_DATA").Value = InternalCardId;
        }

        _sql_param = _sql_command.Parameters.Add("@pAccountId", SqlDbType.BigInt);
        _sql_param.Direction = ParameterDirection.Output;

        // ExecuteNonQuery counts the rows affected across the whole batch; at least one, from the
        // UPDATE, is expected. Otherwise AccountId stays 0.
        if (!(_sql_command.ExecuteNonQuery() >= 1))
        {
          Log.Error("DB_CreateCard. Card could not be inserted.");
        }
        else
        {
          AccountId = (Int64)_sql_param.Value;
        }

        // If card id was not stored in DB, add it to TrackData
        if (AccountId == 0)
        {
          TrackData += (Int64)_sql_param.Value;
        }

        // The ACCOUNT_CREATED operation is recorded in SqlTrx for whatever AccountId was obtained,
        // and its ID is returned through OperationId.
        InsertOperationRequestDto _dto = CommonOperationsFactory.Create(0).Create(OperationCode.ACCOUNT_CREATED, AccountId);
        ResponseDto<Int64> _response = operationsController.OperationsBusinessLogic.InsertOperation(_dto, SqlTrx);

        OperationId = _response.DataOut;

        Boolean _is_multisite_center_or_member;
        _is_multisite_center_or_member = GeneralParam.GetBoolean("MultiSite", "IsCenter");

        // save card detail info to AccountMovements table
        if (!_is_multisite_center_or_member)
        {
          AccountMovementsTable _card_movs;

          _card_movs = new AccountMovementsTable(CashierSessionInfo);

          // Outside center mode, the creation details (documents, photo, submitted values and
          // scans) are recorded as account movements under the new operation.
          RegisterCreateAccountMovement(CardData, _card_movs, OperationId, AccountId, Documents, Photo, SubmittedValues, SubmittedScannedDocuments, SqlTrx);
        }

        return true;
      }
      catch (Exception _ex)
      {
        // An exception logs and returns false, though AccountId and OperationId may already be set
        // by then.
        Log.Exception(_ex);
      }

      return false;
    } // DB_CreateCard

    #endregion
  }
}
