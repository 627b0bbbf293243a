/*
 * Builds the gift delivery voucher from a template. The shorter constructor passes an operation id
 * of 0 to the full one, which does all the work. The full constructor loads the template first,
 * then fills it in this order: the resource labels, the general data, the account lines and the
 * gift number, name and unit count. Each value is added under a placeholder key.
 */
using System;
using WELVOLIA.Common;
using System.Data.SqlClient;
using WELVOLIA.CommonA;

namespace WELVOLIA.Common
{
  public class VoucherGiftDelivery : WELVOLIA.CommonA.Voucher
  {
    public VoucherGiftDelivery
      ( String[] VoucherAccountInfo,
        String GiftNumber,
        String GiftName,
        String GiftNumUnits,
        PrintMode Mode,
        SqlTransaction SQLTransaction)
      : this ( 0,
               VoucherAccountInfo, 
               GiftNumber,
               GiftName,
               GiftNumUnits,
               Mode,
               SQLTransaction)
      { }

    public VoucherGiftDelivery
      (Int64 OperationId,
        String[] VoucherAccountInfo,
        String GiftNumber,
        String GiftName,
        String GiftNumUnits,
        PrintMode Mode,
        SqlTransaction SQLTransaction)
      : base(OperationId, Mode, SQLTransaction)
    {
      // Loading the template comes first, because every key added after it fills a placeholder in
      // this template.
      LoadVoucher("VoucherGiftDelivery");

      // The labels are loaded before the general data and the account lines, just as in the
      // cancellation voucher.
      LoadVoucherResources();

      this.LoadVoucherGeneralData(true, false);

      this.AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherAccountInfo);

      this.AddString("VOUCHER_GIFT_DELIVERY_NUMBER", GiftNumber);
      this.AddString("VOUCHER_GIFT_DELIVERY_GIFT_NAME", GiftName);
      // The unit count is printed exactly as given, without any formatting.
      this.AddString("VOUCHER_GIFT_REQUEST_NUMBER_ITEMS", GiftNumUnits);
    }

    /// <summary>
    /// Every label is its resource text followed by a colon, except the title.
    /// </summary>
    private void LoadVoucherResources()
    {
      this.AddString("STR_VOUCHER_SITE_ID", Resource.String("STR_VOUCHER_SITE_ID") + ":");
      this.AddString("STR_VOUCHER_TERMINAL_USERNAME", Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ":");
      this.AddString("STR_VOUCHER_AUTHORIZED_BY", Resource.String("STR_VOUCHER_AUTHORIZED_BY") + ":");
      this.AddString("STR_VOUCHER_TERMINAL_ID", Resource.String("STR_VOUCHER_TERMINAL_ID") + ":");
      this.AddString("STR_VOUCHER_VOUCHER_ID", Resource.String("STR_VOUCHER_VOUCHER_ID") + ":");

      this.AddString("STR_VOUCHER_TITLE", Resource.String("STR_VOUCHER_GIFT_DELIVERY_001"));
      this.AddString("STR_VOUCHER_GIFT_DELIVERY_NUMBER", Resource.String("STR_VOUCHER_GIFT_DELIVERY_002") + ":");
      this.AddString("STR_VOUCHER_GIFT_DELIVERY_REQUEST_DATE", Resource.String("STR_VOUCHER_GIFT_DELIVERY_004") + ":");
      this.AddString("STR_VOUCHER_GIFT_DELIVERY_GIFT_NAME", Resource.String("STR_VOUCHER_GIFT_DELIVERY_003") + ":");
      // The item-count label reuses the gift request key and resource, matching the value key that
      // the constructor sets.
      this.AddString("STR_VOUCHER_GIFT_REQUEST_NUMBER_ITEMS", Resource.String("STR_VOUCHER_GIFT_REQUEST_012") + ":");
    }
  }
}
