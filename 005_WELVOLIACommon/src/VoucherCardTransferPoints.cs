/*
 * Builds the voucher for transferring points between cards. The constructor hands the print mode
 * and transaction to the base, loads the "VoucherCardTransferPoints" template, fills its labels,
 * then loads general data, in that order. LoadVoucherResources only reads label texts from
 * Resource and adds each one under the same key it was read from. No amounts or account values are
 * set in this class.
 */
namespace WELVOLIA.Common
{
  using System.Data.SqlClient;

  public class VoucherCardTransferPoints : Voucher
  {
    //------------------------------------------------------------------------------
    // PURPOSE: Constructor
    //    - PrintMode, SQLTransaction
    //
    //  PARAMS:
    //      - INPUT:
    //          - PrintMode
    //          - SqlTransaction
    //      - OUTPUT:
    //          - None
    // RETURNS: None
    //
    // NOTES:
    public VoucherCardTransferPoints(PrintMode Mode, SqlTransaction SQLTransaction)
      : base(Mode, SQLTransaction)
    {
      // The template name chosen here fixes which layout the labels below are placed into.
      LoadVoucher("VoucherCardTransferPoints");
      LoadVoucherResources();
      LoadVoucherGeneralData(true);
    } // VoucherCardTransferPoints

    //------------------------------------------------------------------------------
    // PURPOSE: Loads all resources included in the voucher
    //
    //  PARAMS:
    //      - None
    //
    // RETURNS: None
    //
    private void LoadVoucherResources()
    {
      string _resource;
      _resource = "";

      // The title keeps its resource name as the key and is added without a colon.
      _resource = Resource.String("STR_VOUCHER_CARD_TRANSFER_POINTS_TITLE");
      AddString("STR_VOUCHER_CARD_TRANSFER_POINTS_TITLE", _resource);

      _resource = Resource.String("STR_VOUCHER_SITE_ID") + ":";
      AddString("STR_VOUCHER_SITE_ID", _resource);

      _resource = Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ":";
      AddString("STR_VOUCHER_TERMINAL_USERNAME", _resource);

      _resource = Resource.String("STR_VOUCHER_AUTHORIZED_BY") + ":";
      AddString("STR_VOUCHER_AUTHORIZED_BY", _resource);

      _resource = Resource.String("STR_VOUCHER_TERMINAL_ID") + ":";
      AddString("STR_VOUCHER_TERMINAL_ID", _resource);

      _resource = Resource.String("STR_VOUCHER_VOUCHER_ID") + ":";
      AddString("STR_VOUCHER_VOUCHER_ID", _resource);

      // The origin and destination headings mark the two card sections. Unlike the field labels,
      // they get no colon.
      _resource = Resource.String("STR_VOUCHER_TRANSFER_POINTS_ORIGIN");
      AddString("STR_VOUCHER_TRANSFER_POINTS_ORIGIN", _resource);

      _resource = Resource.String("STR_VOUCHER_TRANSFER_POINTS_DESTINY");
      AddString("STR_VOUCHER_TRANSFER_POINTS_DESTINY", _resource);

      // The card, account and MB id labels end in a colon.
      _resource = Resource.String("STR_VOUCHER_CARD_CARD_ID") + ":";
      AddString("STR_VOUCHER_CARD_CARD_ID", _resource);

      _resource = Resource.String("STR_VOUCHER_CARD_ACCOUNT_ID") + ":";
      AddString("STR_VOUCHER_CARD_ACCOUNT_ID", _resource);

      _resource = Resource.String("STR_VOUCHER_CARD_MB_ID") + ":";
      AddString("STR_VOUCHER_CARD_MB_ID", _resource);

      // The initial balance, points-to-add, transferred and final balance labels are added in the
      // order they are listed, each with a colon.
      _resource = Resource.String("STR_VOUCHER_CARD_TRANSFER_POINTS_BALANCE_INITIAL") + ":";
      AddString("STR_VOUCHER_CARD_TRANSFER_POINTS_BALANCE_INITIAL", _resource);

      _resource = Resource.String("STR_VOUCHER_CARD_TRANSFER_POINTS_TO_ADD") + ":";
      AddString("STR_VOUCHER_CARD_TRANSFER_POINTS_TO_ADD", _resource);

      _resource = Resource.String("STR_VOUCHER_CARD_TRANSFER_POINTS_TRANSFERED") + ":";
      AddString("STR_VOUCHER_CARD_TRANSFER_POINTS_TRANSFERED", _resource);

      _resource = Resource.String("STR_VOUCHER_CARD_TRANSFER_POINTS_BALANCE_FINAL") + ":";
      AddString("STR_VOUCHER_CARD_TRANSFER_POINTS_BALANCE_FINAL", _resource);

      // The total-amount label is the last label and is added without a colon.
      _resource = Resource.String("STR_VOUCHER_CARD_TRANSFER_POINTS_TOTAL_AMOUNT");
      AddString("STR_VOUCHER_CARD_TRANSFER_POINTS_TOTAL_AMOUNT", _resource);
    } // LoadVoucherResources

  } // VoucherCardTransferPoints
}
