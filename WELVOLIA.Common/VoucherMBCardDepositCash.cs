//------------------------------------------------------------------------------
// 
//   MODULE NAME: VoucherMBCardDepositCash
//   DESCRIPTION: Voucher Mobile Bank
// 
//------------------------------------------------------------------------------
using System;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Prints a voucher for a cash deposit on a mobile bank card, using the
  /// "VoucherMBCardDepositCash" template with a voucher type supplied by the caller.
  /// </summary>
  public class VoucherMBCardDepositCash : WELVOLIA.CommonA.Voucher
  {
    #region Constructor

    /// <summary>
    /// VoucherMBCardDepositCash 
    /// </summary>
    /// <param name="Mode">Print mode, may operation pending or operation completed</param>
    public VoucherMBCardDepositCash(PrintMode Mode, CashierVoucherType VoucherType, MBCardData MbCardData, SqlTransaction SQLTransaction)
      : this(0, Mode, VoucherType, MbCardData, SQLTransaction)
    { 
    }

    /// <summary>
    /// Full constructor; the short overload reaches it with operation id 0.
    /// </summary>
    public VoucherMBCardDepositCash(Int64 OperationId, PrintMode Mode, CashierVoucherType VoucherType, MBCardData MbCardData, SqlTransaction SQLTransaction)
      : base(OperationId, Mode, VoucherType, SQLTransaction)
    {
      // The template is loaded first so that the label and data keys added afterwards have a
      // voucher to fill.
      LoadVoucher("VoucherMBCardDepositCash");

      // Load Resources            
      LoadVoucherResources();

      // General data is loaded between the static labels and the card values, matching the order
      // of the other vouchers here.
      LoadVoucherGeneralData(true, false);  // function to load generald data

      this.LoadResourcesForMBCardData(MbCardData, SQLTransaction);
    } // VoucherMBCardDepositCash
    #endregion

    #region Private Methods

    /// <summary>
    /// Adds the header, card, excess and balance labels, each with a trailing colon.
    /// </summary>
    private void LoadVoucherResources()
    {
      String _aux;
      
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

      // MBCard
      _aux = Resource.String("STR_VOUCHER_CARD_CARD_ID") + ":";
      this.AddString("STR_VOUCHER_CARD_CARD_ID", _aux);

      _aux = Resource.String("STR_VOUCHER_CARD_ACCOUNT_ID") + ":";
      this.AddString("STR_VOUCHER_CARD_ACCOUNT_ID", _aux);

      _aux = Resource.String("STR_VOUCHER_CARD_MB_ID") + ":";
      this.AddString("STR_VOUCHER_CARD_MB_ID", _aux);

      // Excess / Lack
      _aux = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_DIFF_EXTRA") + ":";
      // The excess label reuses the cash-desk-close collection-difference resource text.
      this.AddString("STR_VOUCHER_MBCARD_CASH_DEPOSIT_EXCESS", _aux);

      // Initial & Final Balance.
      _aux = Resource.String("STR_VOUCHER_MBCARD_CASH_DEPOSIT_INITIAL") + ":";
      this.AddString("STR_VOUCHER_MBCARD_CASH_DEPOSIT_INITIAL", _aux);

      _aux = Resource.String("STR_VOUCHER_MBCARD_CASH_DEPOSIT_FINAL") + ":";
      this.AddString("STR_VOUCHER_MBCARD_CASH_DEPOSIT_FINAL", _aux);

    } // LoadVoucherResources

    /// <summary>
    /// Follows the same two layouts as VoucherMBCardChange: anonymous when the mobile bank is
    /// linked to a device (user name and full name from the database), and personal otherwise (card
    /// id and holder name).
    /// </summary>
    private void LoadResourcesForMBCardData(MBCardData MbCardData, SqlTransaction SQLTransaction)
    {
      String _aux;
      MobileBankUserType _mb_type;

      // A device-linked mobile bank means the anonymous layout; otherwise the personal layout is
      // used.
      _mb_type = MobileBankConfig.IsMobileBankLinkedToADevice ? MobileBankUserType.ANONYMOUS : MobileBankUserType.PERSONAL;

      // MBCard
      _aux = Resource.String("STR_VOUCHER_CARD_CARD_ID") + ":";
      this.AddString("STR_VOUCHER_CARD_CARD_ID", _aux);
      // The track data printed on the voucher comes from the MobileBank helper, not directly from
      // the card data.
      this.AddString("VOUCHER_CARD_CARD_ID", MobileBank.GetCardTrackDataForVoucher(MbCardData));

      if (_mb_type == MobileBankUserType.ANONYMOUS)
      {
        UserLogin.UserInfo _user_info;
        _user_info = new UserLogin.UserInfo();

        // The lookup uses the caller's transaction; when no user is found, both user labels are
        // printed empty.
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

        // In the anonymous layout, the mobile bank id label and the holder name are blanked.
        this.AddString("STR_VOUCHER_CARD_MB_ID", String.Empty);
        this.AddString("VOUCHER_CARD_ACCOUNT_ID<br>", String.Empty);
        this.AddString("VOUCHER_MBCARD_HOLDER_NAME", String.Empty);
      }
      else
      {
        _aux = Resource.String("STR_VOUCHER_CARD_MB_ID") + ":";
        this.AddString("STR_VOUCHER_CARD_MB_ID", _aux);
        // In the personal layout, CardId is printed as the account id and HolderName as the
        // holder.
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
