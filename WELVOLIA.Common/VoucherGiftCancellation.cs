/*
 * Builds a gift cancellation voucher showing points before, after and returned, plus the gift
 * description. The shorter constructor forwards with operation id 0. The full constructor first
 * loads the template, sets the title and blanks the track data. For promotional gifts it also
 * blanks the points labels and values. It then adds the shared labels from LoadVoucherResources
 * and the general data, followed by the account lines, points, units, gift name and gift number.
 */
using System;
using System.Data.SqlClient;
using WELVOLIA.Common;
using WELVOLIA.CommonA;

namespace WELVOLIA.Common
{
  public class VoucherGiftCancellation: WELVOLIA.CommonA.Voucher
  {

    public VoucherGiftCancellation
      ( String[] VoucherAccountInfo,
        Points InitialPoints,
        Points SpentPoints,
        GIFT_TYPE GiftType,
        String GiftNumber,
        String GiftName,
        Currency NotRedeemableCredits,
        Decimal GiftUnits,
        Boolean IsGiftPromo,
        PrintMode Mode,
        SqlTransaction SQLTransaction)
        : this 
       ( 0,
         VoucherAccountInfo, 
         InitialPoints,
         SpentPoints,
         GiftType,
         GiftNumber,
         GiftName,
         NotRedeemableCredits,
         GiftUnits,
         IsGiftPromo,
         Mode,
         SQLTransaction
       )
    { }

    public VoucherGiftCancellation
      (Int64 OperationId,
        String[] VoucherAccountInfo,
        Points InitialPoints,
        Points SpentPoints,
        GIFT_TYPE GiftType,
        String GiftNumber,
        String GiftName,
        Currency NotRedeemableCredits,
        Decimal GiftUnits,
        Boolean IsGiftPromo,
        PrintMode Mode,
        SqlTransaction SQLTransaction)
      : base(OperationId, Mode, SQLTransaction)
    {
      // Six empty resource arguments; only index 0 is filled, with the credits amount, for the
      // not-redeemable and TITO ticket gift types.
      String[] _value_resource = new String[] { "", "", "", "", "", "" };

      LoadVoucher("VoucherGiftCancellation");
      this.AddString("STR_VOUCHER_TITLE", Resource.String("STR_VOUCHER_GIFT_CANCELLATION_001"));
      this.AddString("STR_VOUCHER_GIFT_REQUEST_TRACKDATA", "");
      this.AddString("VOUCHER_GIFT_REQUEST_TRACKDATA", "");
      // For promotional gifts the points labels and values are set to empty strings before the
      // labels and amounts below are added.
      if (IsGiftPromo)
      {
        this.AddString("STR_VOUCHER_GIFT_REQUEST_INITIAL_POINTS", "");
        this.AddString("STR_VOUCHER_GIFT_REQUEST_SPENT_POINTS", "");
        this.AddString("STR_VOUCHER_GIFT_REQUEST_FINAL_POINTS", "");
        this.AddString("VOUCHER_GIFT_REQUEST_INITIAL_POINTS", "");
        this.AddString("VOUCHER_GIFT_REQUEST_SPENT_POINTS", "");
        this.AddString("VOUCHER_GIFT_REQUEST_FINAL_POINTS", "");
      }

      LoadVoucherResources();

      this.LoadVoucherGeneralData(true, false);

      this.AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherAccountInfo);
      this.AddString("VOUCHER_GIFT_REQUEST_INITIAL_POINTS", InitialPoints.ToString("#,##0") + " " + Resource.String("STR_FRM_GIFT_REQUEST_008"));
      this.AddString("VOUCHER_GIFT_REQUEST_SPENT_POINTS", SpentPoints.ToString("#,##0") + " " + Resource.String("STR_FRM_GIFT_REQUEST_008"));
      this.AddString("VOUCHER_GIFT_REQUEST_NUMBER_ITEMS", GiftUnits.ToString() + " " + Resource.String("STR_FRM_GIFT_REQUEST_017"));
      // It's possible finalize with negative number and it's not correct.
      // This situation occurs when a gift is cancelled if it's requested with a lost balance.
      if (((Decimal)InitialPoints + (Decimal)SpentPoints) < 0)
      {
        this.AddString("VOUCHER_GIFT_REQUEST_FINAL_POINTS", 0 + " " + Resource.String("STR_FRM_GIFT_REQUEST_008"));
      }
      else
      {
        this.AddString("VOUCHER_GIFT_REQUEST_FINAL_POINTS", ((Points)((Decimal)InitialPoints + (Decimal)SpentPoints)).ToString("#,##0") + " " + Resource.String("STR_FRM_GIFT_REQUEST_008"));
      }
      // The gift name line depends on the gift type; object gifts use two lines, the name and then
      // the units, and any unlisted type gets an empty name.
      switch (GiftType)
      {
        case GIFT_TYPE.GIFT_MONEY:
          this.AddString("VOUCHER_GIFT_REQUEST_GIFT_NAME", GiftName);
          break;
        case GIFT_TYPE.NOT_REDEEMABLE:
          _value_resource[0] = NotRedeemableCredits.ToString();
          this.AddString("VOUCHER_GIFT_REQUEST_GIFT_NAME", Resource.String("STR_VOUCHER_GIFT_REQUEST_003", _value_resource));
          break;
        case GIFT_TYPE.TITO_TICKETS:
          _value_resource[0] = NotRedeemableCredits.ToString();
          this.AddString("VOUCHER_GIFT_REQUEST_GIFT_NAME", Resource.String("STR_VOUCHER_GIFT_REQUEST_011", _value_resource));
          break;
        case GIFT_TYPE.OBJECT:
          this.AddMultipleLineString("VOUCHER_GIFT_REQUEST_GIFT_NAME", GiftName + "\n" + GiftUnits.ToString() + " " + Resource.String("STR_VOUCHER_GIFT_REQUEST_010"));
          break;
        case GIFT_TYPE.SINGLE_REDEEMABLE:
          this.AddString("VOUCHER_GIFT_REQUEST_GIFT_NAME", GiftName);
          break;
        default:
          this.AddString("VOUCHER_GIFT_REQUEST_GIFT_NAME", "");
          break;
      }
      // The track data value, blanked at the start of the constructor, is set here to the gift
      // number.
      this.AddString("VOUCHER_GIFT_REQUEST_TRACKDATA", GiftNumber);
    }

    /// <summary>
    /// Adds the label texts shared by the voucher, most of them followed by a colon.
    /// </summary>
    private void LoadVoucherResources()
    {
      this.AddString("STR_VOUCHER_SITE_ID", Resource.String("STR_VOUCHER_SITE_ID") + ":");
      this.AddString("STR_VOUCHER_TERMINAL_USERNAME", Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ":");
      this.AddString("STR_VOUCHER_AUTHORIZED_BY", Resource.String("STR_VOUCHER_AUTHORIZED_BY") + ":");
      this.AddString("STR_VOUCHER_TERMINAL_ID", Resource.String("STR_VOUCHER_TERMINAL_ID") + ":");
      this.AddString("STR_VOUCHER_VOUCHER_ID", Resource.String("STR_VOUCHER_VOUCHER_ID") + ":");
      this.AddString("STR_VOUCHER_TITLE", Resource.String("STR_VOUCHER_GIFT_REQUEST_001"));
      this.AddString("STR_VOUCHER_GIFT_REQUEST_INITIAL_POINTS", Resource.String("STR_VOUCHER_GIFT_REQUEST_004") + ":");
      this.AddString("STR_VOUCHER_GIFT_REQUEST_SPENT_POINTS", Resource.String("STR_VOUCHER_GIFT_REQUEST_005") + ":");
      this.AddString("STR_VOUCHER_GIFT_REQUEST_FINAL_POINTS", Resource.String("STR_VOUCHER_GIFT_REQUEST_006") + ":");
      this.AddString("STR_VOUCHER_GIFT_REQUEST_NUMBER_ITEMS", Resource.String("STR_VOUCHER_GIFT_REQUEST_012") + ":");

      this.AddString("STR_VOUCHER_FINAL_TITLE", Resource.String("STR_VOUCHER_GIFT_REQUEST_007"));
      this.AddString("STR_VOUCHER_GIFT_REQUEST_TRACKDATA", Resource.String("STR_VOUCHER_GIFT_REQUEST_002"));
      this.AddString("STR_VOUCHER_GIFT_REQUEST_EXPIRATION", Resource.String("STR_VOUCHER_GIFT_REQUEST_008") + ":");
    }
  }
}
