/*
 * Builds the voucher printed for a points transfer between cards. The constructor loads the
 * "VoucherCardTransferPoints" template, adds each localized label under a key equal to its
 * resource name, and then the general voucher data. Most labels get a trailing ":". The title, the
 * origin and destination headings, and the total amount label are added as they are.
 */
using System;
using Bralavia.Constants.Legacy;
using WELVOLIA.CommonA;

namespace WELVOLIA.Common
{
  public class VoucherCardTransferPoints : WELVOLIA.CommonA.Voucher
  {
    /// <summary>
    /// Uses the base constructor without an operation id or voucher type.
    /// </summary>
    public VoucherCardTransferPoints(PrintMode Mode, 
                                     System.Data.SqlClient.SqlTransaction SQLTransaction) : base (Mode,
                                                                                        SQLTransaction)
    {
      // Load specific resources of card transfer points
      LoadVoucher("VoucherCardTransferPoints");

      LoadVoucherResources();

      LoadVoucherGeneralData(true, false);
    }

    private void LoadVoucherResources()
    {
      String _str;

      _str = Resource.String("STR_VOUCHER_CARD_TRANSFER_POINTS_TITLE");
      this.AddString("STR_VOUCHER_CARD_TRANSFER_POINTS_TITLE", _str);

      _str = Resource.String("STR_VOUCHER_SITE_ID") + ":";
      this.AddString("STR_VOUCHER_SITE_ID", _str);

      _str = Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ":";
      this.AddString("STR_VOUCHER_TERMINAL_USERNAME", _str);

      _str = Resource.String("STR_VOUCHER_AUTHORIZED_BY") + ":";
      this.AddString("STR_VOUCHER_AUTHORIZED_BY", _str);

      _str = Resource.String("STR_VOUCHER_TERMINAL_ID") + ":";
      this.AddString("STR_VOUCHER_TERMINAL_ID", _str);

      _str = Resource.String("STR_VOUCHER_VOUCHER_ID") + ":";
      this.AddString("STR_VOUCHER_VOUCHER_ID", _str);

      // Origin and destination are section headings, so no colon is appended.
      _str = Resource.String("STR_VOUCHER_TRANSFER_POINTS_ORIGIN");
      this.AddString("STR_VOUCHER_TRANSFER_POINTS_ORIGIN", _str);

      _str = Resource.String("STR_VOUCHER_TRANSFER_POINTS_DESTINY");
      this.AddString("STR_VOUCHER_TRANSFER_POINTS_DESTINY", _str);
         
      _str = Resource.String("STR_VOUCHER_CARD_CARD_ID") + ":";
      this.AddString("STR_VOUCHER_CARD_CARD_ID", _str);

      _str = Resource.String("STR_VOUCHER_CARD_ACCOUNT_ID") + ":";
      this.AddString("STR_VOUCHER_CARD_ACCOUNT_ID", _str);

      _str = Resource.String("STR_VOUCHER_CARD_MB_ID") + ":";
      this.AddString("STR_VOUCHER_CARD_MB_ID", _str);

      _str = Resource.String("STR_VOUCHER_CARD_TRANSFER_POINTS_BALANCE_INITIAL") + ":";
      this.AddString("STR_VOUCHER_CARD_TRANSFER_POINTS_BALANCE_INITIAL", _str);

      _str = Resource.String("STR_VOUCHER_CARD_TRANSFER_POINTS_TO_ADD") + ":";
      this.AddString("STR_VOUCHER_CARD_TRANSFER_POINTS_TO_ADD", _str);

      _str = Resource.String("STR_VOUCHER_CARD_TRANSFER_POINTS_TRANSFERED") + ":";
      this.AddString("STR_VOUCHER_CARD_TRANSFER_POINTS_TRANSFERED", _str);

      _str = Resource.String("STR_VOUCHER_CARD_TRANSFER_POINTS_BALANCE_FINAL") + ":";
      this.AddString("STR_VOUCHER_CARD_TRANSFER_POINTS_BALANCE_FINAL", _str);

      // The total-amount label is the last one added, again without a colon.
      _str = Resource.String("STR_VOUCHER_CARD_TRANSFER_POINTS_TOTAL_AMOUNT");
      this.AddString("STR_VOUCHER_CARD_TRANSFER_POINTS_TOTAL_AMOUNT", _str);
     
    }
  }
}
