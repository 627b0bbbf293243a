/*
 * Builds the printed voucher for a cash deposit made through a mobile-bank card. The constructor
 * loads the "VoucherMBCardDepositCash" template, adds header and deposit labels, adds general
 * data, then adds card data. The card section follows
 * MobileBankConfig.IsMobileBankLinkedToADevice. When device-linked, it looks up the user by
 * MbCardData.UserId in the caller's transaction and prints the login and full name. Otherwise it
 * prints the card ID and holder name. Fields that do not apply to the active mode are set empty.
 */
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  public class VoucherMBCardDepositCash : Voucher
  {
    /// <summary>
    /// The caller chooses the cashier voucher type, so one template can serve more than one deposit
    /// movement.
    /// </summary>
    public VoucherMBCardDepositCash(PrintMode Mode, CashierVoucherType VoucherType, MBCardData MbCardData, SqlTransaction SQLTransaction)
      : base(Mode, VoucherType, SQLTransaction)
    {
      this.LoadVoucher("VoucherMBCardDepositCash");

      this.LoadVoucherResources();

      // Load General Data
      this.LoadVoucherGeneralData(true);

      this.LoadResourcesForMBCardData(MbCardData, SQLTransaction);
    }

    /// <summary>
    /// Loads specific voucher resources
    /// </summary>
    private void LoadVoucherResources()
    {
      string _txt = "";

      _txt = Resource.String("STR_VOUCHER_SITE_ID") + ":";
      this.AddString("STR_VOUCHER_SITE_ID", _txt);

      _txt = Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ":";
      this.AddString("STR_VOUCHER_TERMINAL_USERNAME", _txt);

      _txt = Resource.String("STR_VOUCHER_AUTHORIZED_BY") + ":";
      this.AddString("STR_VOUCHER_AUTHORIZED_BY", _txt);

      _txt = Resource.String("STR_VOUCHER_TERMINAL_ID") + ":";
      this.AddString("STR_VOUCHER_TERMINAL_ID", _txt);

      _txt = Resource.String("STR_VOUCHER_VOUCHER_ID") + ":";
      this.AddString("STR_VOUCHER_VOUCHER_ID", _txt);

      _txt = Resource.String("STR_VOUCHER_CARD_CARD_ID") + ":";
      this.AddString("STR_VOUCHER_CARD_CARD_ID", _txt);

      _txt = Resource.String("STR_VOUCHER_CARD_ACCOUNT_ID") + ":";
      this.AddString("STR_VOUCHER_CARD_ACCOUNT_ID", _txt);

      _txt = Resource.String("STR_VOUCHER_CARD_MB_ID") + ":";
      this.AddString("STR_VOUCHER_CARD_MB_ID", _txt);

      // The excess label borrows its text from the cash-desk-close collection-difference resource
      // rather than a deposit-specific one.
      _txt = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_DIFF_EXTRA") + ":";
      this.AddString("STR_VOUCHER_MBCARD_CASH_DEPOSIT_EXCESS", _txt);

      _txt = Resource.String("STR_VOUCHER_MBCARD_CASH_DEPOSIT_INITIAL") + ":";
      this.AddString("STR_VOUCHER_MBCARD_CASH_DEPOSIT_INITIAL", _txt);

      _txt = Resource.String("STR_VOUCHER_MBCARD_CASH_DEPOSIT_FINAL") + ":";
      this.AddString("STR_VOUCHER_MBCARD_CASH_DEPOSIT_FINAL", _txt);
    }

    /// <summary>
    /// Adds mbcard resources
    /// </summary>
    /// <param name="MbCardData"></param>
    private void LoadResourcesForMBCardData(MBCardData MbCardData, SqlTransaction SQLTransaction)
    {
      string _txt;
      MobileBankUserType _mb_user_type;

      // The mode is read from configuration for each voucher, so a configuration change takes
      // effect on the next voucher built.
      if (MobileBankConfig.IsMobileBankLinkedToADevice)
      {
        _mb_user_type = MobileBankUserType.UserDevice;
      }
      else
      {
        _mb_user_type = MobileBankUserType.MobileBankCard;
      }

      _txt = Resource.String("STR_VOUCHER_CARD_CARD_ID") + ":";
      this.AddString("STR_VOUCHER_CARD_CARD_ID", _txt);
      this.AddString("VOUCHER_CARD_CARD_ID", WELVOLIA.Common.MobileBank.GetCardTrackDataForVoucher(MbCardData));

      if (_mb_user_type == MobileBankUserType.UserDevice)
      {
        UserLogin.UserInfo _ui = new UserLogin.UserInfo();

        // The lookup runs in the caller's transaction. If no user matches, both the label and
        // value for the login and full name are set to empty.
        if (UserLogin.GetUserIfExistInDb(MbCardData.UserId, _ui, SQLTransaction))
        {
          _txt = Resource.String("STR_SESSION_USER") + ":";
          this.AddString("STR_VOUCHER_CARD_USERNAME", _txt);
          this.AddString("VOUCHER_CARD_USERNAME", _ui.user_name);

          _txt = Resource.String("STR_FRM_CHANGE_PIN_HOLDER") + ":";
          this.AddString("STR_VOUCHER_CARD_FULLNAME", _txt);
          this.AddString("VOUCHER_CARD_FULLNAME", _ui.full_name);
        }
        else
        {
          this.AddString("STR_VOUCHER_CARD_USERNAME", string.Empty);
          this.AddString("VOUCHER_CARD_USERNAME<br>", string.Empty);
          this.AddString("STR_VOUCHER_CARD_FULLNAME", string.Empty);
          this.AddString("VOUCHER_CARD_FULLNAME<br>", string.Empty);
        }

        // Device mode clears the card ID and holder name fields shown in card mode.
        this.AddString("STR_VOUCHER_CARD_MB_ID", string.Empty);
        this.AddString("VOUCHER_CARD_ACCOUNT_ID<br>", string.Empty);
        this.AddString("VOUCHER_MBCARD_HOLDER_NAME", string.Empty);
      }
      else
      {
        _txt = Resource.String("STR_VOUCHER_CARD_MB_ID") + ":";
        this.AddString("STR_VOUCHER_CARD_MB_ID", _txt);
        // CardId is printed as its ToString text, and the holder name is taken as given from
        // MbCardData.
        this.AddString("VOUCHER_CARD_ACCOUNT_ID", MbCardData.CardId.ToString());
        this.AddString("STR_VOUCHER_CARD_USERNAME", string.Empty);
        this.AddString("VOUCHER_CARD_USERNAME<br>", string.Empty);
        this.AddString("STR_VOUCHER_CARD_FULLNAME", string.Empty);
        this.AddString("VOUCHER_CARD_FULLNAME<br>", string.Empty);
        this.AddString("VOUCHER_MBCARD_HOLDER_NAME", MbCardData.HolderName);
      }
    } // LoadResourcesForMBCardData
  } // VoucherMBCardDepositCash
} // WELVOLIA.Common
