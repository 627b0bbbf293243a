//-------------------------------------------------------------------
//
// MODULE NAME:   VoucherGiftRequest.cs
// DESCRIPTION:   Voucher Gift Request
//
//-------------------------------------------------------------------
using System;
using System.Data.SqlClient;


namespace WELVOLIA.Common
{
  public class VoucherGiftRequest : WELVOLIA.CommonA.Voucher
  {

    public VoucherGiftRequest(String[] VoucherAccountInfo,
                               Points InitialPoints,
                               Points SpentPoints,
                               GIFT_TYPE GiftType,
                               String GiftNumber,
                               String GiftName,
                               Currency NotRedeemableCredits,
                               Decimal GiftUnits,
                               DateTime ExpirationDateTime,
                               Boolean IsGiftPromo,
                               PrintMode Mode,
                               SqlTransaction SQLTransaction)
      : this(0, VoucherAccountInfo, InitialPoints, SpentPoints, GiftType, GiftNumber, GiftName,
                                   NotRedeemableCredits, GiftUnits, ExpirationDateTime, IsGiftPromo, Mode, SQLTransaction)
    { }

    /// <summary>
    /// GIFT_DELIVERY constructor
    /// </summary>
    public VoucherGiftRequest(Int64 OperationId
                               , String[] VoucherAccountInfo
                               , Points InitialPoints
                               , Points SpentPoints
                               , GIFT_TYPE GiftType
                               , String GiftNumber
                               , String GiftName
                               , Currency NotRedeemableCredits
                               , Decimal GiftUnits
                               , DateTime ExpirationDateTime
                               , Boolean IsGiftPromo
                               , PrintMode Mode
                               , SqlTransaction SQLTransaction)

      : base(OperationId, Mode, SQLTransaction)
    {
      String[] _params;

      _params = new String[] { "", "", "", "", "", "" };

      // The template is loaded before any AddString call, so the placeholders written below have a
      // voucher to go into.
      LoadVoucher("VoucherGiftRequest");

      // Credit, concept and number gifts take the title from the gift-delivery resource, and their
      // expiration and track-data label and value keys are added as empty strings; POINTS, OBJECT
      // and any other type skip this block.
      switch (GiftType)
      {
        case GIFT_TYPE.NOT_REDEEMABLE:
        case GIFT_TYPE.CONCEPT:
        case GIFT_TYPE.NUMBERS:
          {
            AddString("STR_VOUCHER_TITLE", Resource.String("STR_VOUCHER_GIFT_DELIVERY_001"));
            AddString("STR_VOUCHER_GIFT_REQUEST_EXPIRATION", "");
            AddString("VOUCHER_GIFT_REQUEST_EXPIRATION", "");
            AddString("STR_VOUCHER_GIFT_REQUEST_TRACKDATA", "");
            AddString("VOUCHER_GIFT_REQUEST_TRACKDATA", "");
          }
          break;
      }

      // Points gifts flagged as promo get their initial, spent and final point label and value
      // keys added as empty strings.
      if (GiftType == GIFT_TYPE.POINTS && IsGiftPromo)
      {
        AddString("STR_VOUCHER_GIFT_REQUEST_INITIAL_POINTS", "");
        AddString("VOUCHER_GIFT_REQUEST_INITIAL_POINTS", "");
        AddString("STR_VOUCHER_GIFT_REQUEST_SPENT_POINTS", "");
        AddString("VOUCHER_GIFT_REQUEST_SPENT_POINTS", "");
        AddString("STR_VOUCHER_GIFT_REQUEST_FINAL_POINTS", "");
        AddString("VOUCHER_GIFT_REQUEST_FINAL_POINTS", "");
      }

      if (GiftType == GIFT_TYPE.POINTS && IsGiftPromo)
      {
        AddString("STR_VOUCHER_GIFT_REQUEST_INITIAL_POINTS", "");
        AddString("VOUCHER_GIFT_REQUEST_INITIAL_POINTS", "");
        AddString("STR_VOUCHER_GIFT_REQUEST_SPENT_POINTS", "");
        AddString("VOUCHER_GIFT_REQUEST_SPENT_POINTS", "");
        AddString("STR_VOUCHER_GIFT_REQUEST_FINAL_POINTS", "");
        AddString("VOUCHER_GIFT_REQUEST_FINAL_POINTS", "");
      }

      // Code
      LoadVoucherResources();

      // The static labels are added first and the general voucher data next, the same order every
      // voucher constructor in this document follows before writing its body values.
      LoadVoucherGeneralData(true, false);

      // Body
      AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherAccountInfo);
      // Points are formatted with digit grouping and no decimals, so 12345 prints as "12,345"
      // under a comma-grouping culture, followed by the points unit text.
      AddString("VOUCHER_GIFT_REQUEST_INITIAL_POINTS", InitialPoints.ToString("#,##0") + " " + Resource.String("STR_FRM_GIFT_REQUEST_008"));
      AddString("VOUCHER_GIFT_REQUEST_SPENT_POINTS", SpentPoints.ToString("#,##0") + " " + Resource.String("STR_FRM_GIFT_REQUEST_008"));
      // GiftUnits is a Decimal concatenated with its default formatting, so 3 prints as "3" while
      // 3.50m prints as "3.50".
      AddString("VOUCHER_GIFT_REQUEST_NUMBER_ITEMS", GiftUnits + " " + Resource.String("STR_FRM_GIFT_REQUEST_017"));
      // The final balance is initial minus spent, cast to Points so the same "#,##0" format
      // applies; for example, 1500 initial and 400 spent print as "1,100".
      AddString("VOUCHER_GIFT_REQUEST_FINAL_POINTS", ((Points)(InitialPoints - SpentPoints)).ToString("#,##0") + " " + Resource.String("STR_FRM_GIFT_REQUEST_008"));

      // Gift name
      switch (GiftType)
      {
        // Points and object gifts show GiftName exactly as passed.
        case GIFT_TYPE.POINTS:
          AddString("VOUCHER_GIFT_REQUEST_GIFT_NAME", GiftName);
          break;

        case GIFT_TYPE.NOT_REDEEMABLE:

          // The credits amount fills the first argument of the resource format string.
          _params[0] = NotRedeemableCredits.ToString();
          AddString("VOUCHER_GIFT_REQUEST_GIFT_NAME", Resource.String("STR_VOUCHER_GIFT_REQUEST_003", _params));
          break;

        case GIFT_TYPE.CONCEPT:

          // Concept gifts format the same credits value, but with a different resource text.
          _params[0] = NotRedeemableCredits.ToString();
          AddString("VOUCHER_GIFT_REQUEST_GIFT_NAME", Resource.String("STR_VOUCHER_GIFT_REQUEST_011", _params));
          break;

        case GIFT_TYPE.NUMBERS:
          // Number gifts print two lines: the gift name, then the unit count followed by its
          // resource suffix.
          AddMultipleLineString("VOUCHER_GIFT_REQUEST_GIFT_NAME", GiftName + "\n" + GiftUnits + " " + Resource.String("STR_VOUCHER_GIFT_REQUEST_010"));
          break;

        case GIFT_TYPE.OBJECT:
          AddString("VOUCHER_GIFT_REQUEST_GIFT_NAME", GiftName);
          break;

        // Any other gift type still fills the name key, with an empty string.
        default:
          AddString("VOUCHER_GIFT_REQUEST_GIFT_NAME", "");
          break;
      }

      // Data
      AddString("VOUCHER_GIFT_REQUEST_TRACKDATA", GiftNumber);
      // Expiration goes through AddDateTime, so its printed format is decided by the base voucher.
      AddDateTime("VOUCHER_GIFT_REQUEST_EXPIRATION", ExpirationDateTime);

    } // VoucherGiftRequest

    /// <summary>
    /// Adds the fixed labels; field labels get a trailing colon, while the title, final title and
    /// track-data label are added without one.
    /// </summary>
    private void LoadVoucherResources()
    {
      AddString("STR_VOUCHER_SITE_ID", Resource.String("STR_VOUCHER_SITE_ID") + ":");
      AddString("STR_VOUCHER_TERMINAL_USERNAME", Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ":");
      AddString("STR_VOUCHER_AUTHORIZED_BY", Resource.String("STR_VOUCHER_AUTHORIZED_BY") + ":");
      AddString("STR_VOUCHER_TERMINAL_ID", Resource.String("STR_VOUCHER_TERMINAL_ID") + ":");
      AddString("STR_VOUCHER_VOUCHER_ID", Resource.String("STR_VOUCHER_VOUCHER_ID") + ":");

      AddString("STR_VOUCHER_TITLE", Resource.String("STR_VOUCHER_GIFT_REQUEST_001"));
      AddString("STR_VOUCHER_GIFT_REQUEST_INITIAL_POINTS", Resource.String("STR_VOUCHER_GIFT_REQUEST_004") + ":");
      AddString("STR_VOUCHER_GIFT_REQUEST_SPENT_POINTS", Resource.String("STR_VOUCHER_GIFT_REQUEST_005") + ":");
      AddString("STR_VOUCHER_GIFT_REQUEST_NUMBER_ITEMS", Resource.String("STR_VOUCHER_GIFT_REQUEST_012") + ":");
      AddString("STR_VOUCHER_GIFT_REQUEST_FINAL_POINTS", Resource.String("STR_VOUCHER_GIFT_REQUEST_006") + ":");
      AddString("STR_VOUCHER_FINAL_TITLE", Resource.String("STR_VOUCHER_GIFT_REQUEST_007"));
    
      AddString("STR_VOUCHER_GIFT_REQUEST_TRACKDATA", Resource.String("STR_VOUCHER_GIFT_REQUEST_002"));
      AddString("STR_VOUCHER_GIFT_REQUEST_EXPIRATION", Resource.String("STR_VOUCHER_GIFT_REQUEST_008") + ":");
    } // LoadVoucherResources

  } // VoucherGiftRequest 
} // namespace WELVOLIA.Common
