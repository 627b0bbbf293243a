/*
 * Builds a gift list voucher. It loads the "Voucher.Gift.List" template, adds the general data,
 * the account info lines and the account points text, then sets the available and future gift
 * lists as template parameters.
 */
using System;
using WELVOLIA.Common;
using System.Data.SqlClient;
using WELVOLIA.CommonA;

namespace WELVOLIA.Common
{
  public class VoucherGiftList : WELVOLIA.CommonA.Voucher
  {
    public VoucherGiftList
      ( String[] VoucherAccountInfo,
       Points Points,
       String AvailableGiftList, 
       String FutureGiftList,
       PrintMode Mode,
       SqlTransaction SQLTransaction) 
        : base(Mode, SQLTransaction)
    {
      LoadVoucher("Voucher.Gift.List");

      this.LoadVoucherGeneralData(true, false);

      this.AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherAccountInfo);
      this.AddString("VOUCHER_GIFT_LIST_ACCOUNT_POINTS", Points.ToString());
      // Both gift lists go to the template as given, through SetParameterValue rather than
      // AddString.
      this.SetParameterValue("@VOUCHER_GIFT_LIST_AVAILABLE_GIFTS", AvailableGiftList);
      this.SetParameterValue("@VOUCHER_GIFT_LIST_FUTURE_GIFTS", FutureGiftList);
    } // VoucherGiftList
  } // VoucherGiftList
} // WELVOLIA.Common
