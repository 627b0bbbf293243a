/*
 * Builds the printed voucher for a change to a mobile-bank card's sales limit. The constructor
 * loads the "VoucherMBCardChangeLimit" template, adds the header and limit labels, adds general
 * data, then adds card data. The card section depends on
 * MobileBankConfig.IsMobileBankLinkedToADevice. In device mode it shows the linked user's login
 * and full name, looked up in the caller's transaction. In card mode it shows the card ID and the
 * holder name. Fields that do not apply to the active mode are set empty.
 */
using System;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  public class VoucherMBCardChange : Voucher
  {
    /// <summary>
    /// The voucher type is fixed to MBSalesLimitChange, unlike the deposit voucher, which takes its
    /// type from the caller.
    /// </summary>
    public VoucherMBCardChange(PrintMode Mode, MBCardData MbCardData, SqlTransaction SQLTransaction)
      : base(Mode, CashierVoucherType.MBSalesLimitChange, SQLTransaction)
    {
      this.LoadVoucher("VoucherMBCardChangeLimit");

      this.LoadVoucherResources();

      // Load General Data
      LoadVoucherGeneralData(true);

      // Runs last and takes the caller's transaction, so the user lookup reads within the same
      // transaction as the operation being printed.
      this.LoadResourcesForMBCardData(MbCardData, SQLTransaction);
    }

    /// <summary>
    /// Loads specific voucher resources
    /// </summary>
    private void LoadVoucherResources()
    {
      string _txt;

      _txt = Resource.String("STR_VOUCHER_MBCARD_CHANGE_TITLE");
      this.AddString("STR_VOUCHER_MBCARD_CHANGE_TITLE", _txt);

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

      _txt = Resource.String("STR_VOUCHER_MBCARD_CHANGE_INITIAL") + ":";
      this.AddString("STR_VOUCHER_MBCARD_CHANGE_INITIAL", _txt);

      _txt = Resource.String("STR_VOUCHER_MBCARD_CHANGE_FINAL") + ":";
      this.AddString("STR_VOUCHER_MBCARD_CHANGE_FINAL", _txt);
    }

    /// <summary>
    /// Adds mbcard resources
    /// </summary>
    /// <param name="MbCardData"></param>
    private void LoadResourcesForMBCardData(MBCardData MbCardData, SqlTransaction SQLTransaction)
    {
      String _txt;
      MobileBankUserType _mb_user_type;

      // Decided once per voucher from configuration: device-linked mobile banks identify a user,
      // otherwise a physical card identifies the holder.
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
      // The card track data is printed in both modes; only the fields below it differ.
      this.AddString("VOUCHER_CARD_CARD_ID", WELVOLIA.Common.MobileBank.GetCardTrackDataForVoucher(MbCardData));

      if (_mb_user_type == MobileBankUserType.UserDevice)
      {
        UserLogin.UserInfo _ui = new UserLogin.UserInfo();

        // If no user with MbCardData.UserId is found, the user name and full name labels and
        // values are set to empty, so the voucher prints without those lines rather than failing.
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
          this.AddString("STR_VOUCHER_CARD_USERNAME", String.Empty);
          this.AddString("VOUCHER_CARD_USERNAME<br>", String.Empty);
          this.AddString("STR_VOUCHER_CARD_FULLNAME", String.Empty);
          this.AddString("VOUCHER_CARD_FULLNAME<br>", String.Empty);
        }

        // In device mode the card ID and holder name fields are set empty, because the user fields
        // above replace them.
        this.AddString("STR_VOUCHER_CARD_MB_ID", String.Empty);
        this.AddString("VOUCHER_CARD_ACCOUNT_ID<br>", String.Empty);
        this.AddString("VOUCHER_MBCARD_HOLDER_NAME", String.Empty);
      }
      else
      {
        _txt = Resource.String("STR_VOUCHER_CARD_MB_ID") + ":";
        this.AddString("STR_VOUCHER_CARD_MB_ID", _txt);
        // In card mode the card ID and holder name are shown, and the user name and full name
        // fields are set empty.
        this.AddString("VOUCHER_CARD_ACCOUNT_ID", MbCardData.CardId.ToString());
        this.AddString("STR_VOUCHER_CARD_USERNAME", String.Empty);
        this.AddString("VOUCHER_CARD_USERNAME<br>", String.Empty);
        this.AddString("STR_VOUCHER_CARD_FULLNAME", String.Empty);
        this.AddString("VOUCHER_CARD_FULLNAME<br>", String.Empty);
        this.AddString("VOUCHER_MBCARD_HOLDER_NAME", MbCardData.HolderName);
      }
    } // LoadResourcesForMBCardData
  } // VoucherMBCardChange
} // WELVOLIA.Common
