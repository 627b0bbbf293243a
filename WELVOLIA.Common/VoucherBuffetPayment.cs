/*
 * Builds the buffet payment voucher. It selects the buffet template, tags it with its sequence and
 * type, and fills account lines, a title, an amount label and the buffet amount. The title and
 * label come from general parameters in the "Cashier" group, falling back to a resource string
 * when the parameter is empty.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;


namespace WELVOLIA.Common
{
  public class VoucherBuffetPayment : CommonA.Voucher
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="VoucherBuffetPayment"/> class.
    /// </summary>
    /// <param name="VoucherAccountInfo">The voucher account information.</param>
    /// <param name="BuffetAmount">The buffet amount.</param>
    /// <param name="OperationId">The operation identifier.</param>
    /// <param name="Mode">The mode.</param>
    /// <param name="SQLTransaction">The SQL transaction.</param>
    public VoucherBuffetPayment(String[] VoucherAccountInfo
                                  , Currency BuffetAmount
                                  , Int64 OperationId, PrintMode Mode
                                  , SqlTransaction SQLTransaction)
      : base(OperationId, Mode, OperationCode.BUFFET_PAYMENT, SQLTransaction)
    {

      LoadVoucher("Voucher.BuffetPayment");

      VoucherSequenceId = CommonA.CASHIER_VOUCHER.SEQUENCE.BUFET_PAY_VOUCHER_REPORT;

      SetValue("CV_TYPE", (Int32)CashierVoucherType.CashDeskOverView);

      LoadVoucherGeneralData(true, false);

      AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherAccountInfo);

      String title = GeneralParam.GetString("Cashier", "Buffet.Voucher.Title");
      // A null or empty parameter falls back to STR_VOUCHER_BUFFET_PAY.
      if (String.IsNullOrEmpty(title))
      {
        title = Resource.String("STR_VOUCHER_BUFFET_PAY");
      }
      AddString("STR_VOUCHER_BUFFET_PAYMENT_TITLE", title);
      // The same title also fills the split name slot.
      AddString("VOUCHER_SPLIT_NAME", title);

      String description = GeneralParam.GetString("Cashier", "Buffet.Voucher.Description");
      if (String.IsNullOrEmpty(description))
      {
        description = Resource.String("STR_VOUCHER_BUFFET_PAY");
      }
      // The description shares the title's fallback resource and gets a trailing colon, e.g.
      // "Buffet" becomes "Buffet:".
      AddString("LBL_VOUCHER_BUFFET_AMOUNT", description + ":");

      AddCurrency("VOUCHER_BUFFET_AMOUNT", BuffetAmount);
    }
  }
}
