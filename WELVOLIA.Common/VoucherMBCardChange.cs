//------------------------------------------------------------------------------
// 
//   MODULE NAME: VoucherMBCardChange
//   DESCRIPTION: Voucher Mobile Bank
// 
//------------------------------------------------------------------------------
using System;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Prints a mobile bank card balance-change voucher. It uses the "VoucherMBCardChangeLimit"
  /// template and the fixed voucher type MobileBankCardChangeBalance.
  /// </summary>
  public class VoucherMBCardChange : WELVOLIA.CommonA.Voucher
  {
    #region Constructor

    /// <summary>
    /// This class has no operation id overload; the base constructor gets the mode, the fixed
    /// voucher type and the transaction.
    /// </summary>
    public VoucherMBCardChange(PrintMode Mode
                             , MBCardData MbCardData
                             , SqlTransaction SQLTransaction)
      : base(Mode, CashierVoucherType.MobileBankCardChangeBalance, SQLTransaction)
    {

      // The steps run in order: template, static labels, general data, then the card-specific
      // values that need the transaction.
      LoadVoucher("VoucherMBCardChangeLimit");

      // Load Resources
      LoadVoucherResources();

      LoadVoucherGeneralData(true, false);  // function to load generald data

      this.LoadResourcesForMBCardData(MbCardData, SQLTransaction);
    } // VoucherMBCardChange

    #endregion

    #region Private Methods

    /// <summary>
    /// Adds the title without a colon and every field label with a trailing colon, each text taken
    /// from the resource of the same key.
    /// </summary>
    private void LoadVoucherResources()
    {
      String _aux;
      
      _aux = Resource.String("STR_VOUCHER_MBCARD_CHANGE_TITLE");
      this.AddString("STR_VOUCHER_MBCARD_CHANGE_TITLE", _aux);

      // Site Id, Username and TerminalId
      _aux = Resource.String("STR_VOUCHER_SITE_ID") + ":";
      this.AddString("STR_VOUCHER_SITE_ID", _aux);

      _aux = Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ":";
      this.AddString("STR_VOUCHER_TERMINAL_USERNAME", _aux);

      _aux = Resource.String("STR_VOUCHER_AUTHORIZED_BY") + ":";
      this.AddString("STR_VOUCHER_AUTHORIZED_BY", _aux);

      _aux = Resource.String("STR_VOUCHER_TERMINAL_ID") + ":";
      this.AddString("STR_VOUCHER_TERMINAL_ID", _aux);

      _aux = Resource.String("STR_VOUCHER_VOUCHER_ID") + ":";
      this.AddString("STR_VOUCHER_VOUCHER_ID", _aux);

      // MBCard.
      _aux = Resource.String("STR_VOUCHER_CARD_CARD_ID") + ":";
      this.AddString("STR_VOUCHER_CARD_CARD_ID", _aux);

      _aux = Resource.String("STR_VOUCHER_CARD_ACCOUNT_ID") + ":";
      this.AddString("STR_VOUCHER_CARD_ACCOUNT_ID", _aux);

      _aux = Resource.String("STR_VOUCHER_CARD_MB_ID") + ":";
      this.AddString("STR_VOUCHER_CARD_MB_ID", _aux);

      _aux = Resource.String("STR_VOUCHER_MBCARD_CHANGE_INITIAL") + ":";
      this.AddString("STR_VOUCHER_MBCARD_CHANGE_INITIAL", _aux);

      _aux = Resource.String("STR_VOUCHER_MBCARD_CHANGE_FINAL") + ":";
      this.AddString("STR_VOUCHER_MBCARD_CHANGE_FINAL", _aux);
    } // LoadVoucherResources

    /// <summary>
    /// Fills the card fields in one of two ways. When the mobile bank is linked to a device, the
    /// card is treated as anonymous and shows the login user's name and full name. Otherwise it
    /// shows the card id and the holder name.
    /// </summary>
    private void LoadResourcesForMBCardData(MBCardData MbCardData, SqlTransaction SQLTransaction)
    {
      String _aux;
      MobileBankUserType _mb_type;

      // The user type is derived only from the device-link setting, not from the card data.
      _mb_type = MobileBankConfig.IsMobileBankLinkedToADevice ? MobileBankUserType.ANONYMOUS : MobileBankUserType.PERSONAL;

      // MBCard
      _aux = Resource.String("STR_VOUCHER_CARD_CARD_ID") + ":";
      this.AddString("STR_VOUCHER_CARD_CARD_ID", _aux);
      // The card track data is formatted by the MobileBank helper before it is printed.
      this.AddString("VOUCHER_CARD_CARD_ID", MobileBank.GetCardTrackDataForVoucher(MbCardData)); 

      if (_mb_type == MobileBankUserType.ANONYMOUS)
      {
        UserLogin.UserInfo _user_info;
        _user_info = new UserLogin.UserInfo();

        // The user lookup runs inside the caller's transaction; if the user is not found, the user
        // name and full name labels are left empty.
        if (UserLogin.GetUserIfExistInDb(MbCardData.UserId, _user_info, SQLTransaction))
        {
          _aux = Resource.String("STR_SESSION_USER") + ":";
          this.AddString("STR_VOUCHER_CARD_USERNAME", _aux);
          this.AddString("VOUCHER_CARD_USERNAME", _user_info.user_name);

          _aux = Resource.String("STR_FRM_CHANGE_PIN_HOLDER") + ":";
          this.AddString("STR_VOUCHER_CARD_FULLNAME", _aux);
          this.AddString("VOUCHER_CARD_FULLNAME", _user_info.full_name);
        }
        else
        {
          this.AddString("STR_VOUCHER_CARD_USERNAME", String.Empty);
          this.AddString("VOUCHER_CARD_USERNAME<br>", String.Empty);
          this.AddString("STR_VOUCHER_CARD_FULLNAME", String.Empty);
          this.AddString("VOUCHER_CARD_FULLNAME<br>", String.Empty);
        }

        // The anonymous layout hides the mobile bank id label and the holder name.
        this.AddString("STR_VOUCHER_CARD_MB_ID", String.Empty);
        this.AddString("VOUCHER_CARD_ACCOUNT_ID<br>", String.Empty);
        this.AddString("VOUCHER_MBCARD_HOLDER_NAME", String.Empty);
      }
      else
      {
        _aux = Resource.String("STR_VOUCHER_CARD_MB_ID") + ":";
        this.AddString("STR_VOUCHER_CARD_MB_ID", _aux);
        // The personal layout prints CardId as the account id value.
        this.AddString("VOUCHER_CARD_ACCOUNT_ID", MbCardData.CardId.ToString());
        this.AddString("STR_VOUCHER_CARD_USERNAME", String.Empty);
        this.AddString("VOUCHER_CARD_USERNAME<br>", String.Empty);
        this.AddString("STR_VOUCHER_CARD_FULLNAME", String.Empty);
        this.AddString("VOUCHER_CARD_FULLNAME<br>", String.Empty);
        this.AddString("VOUCHER_MBCARD_HOLDER_NAME", MbCardData.HolderName);
      }
    } // LoadResourcesForMBCardData
    #endregion
  }
}
