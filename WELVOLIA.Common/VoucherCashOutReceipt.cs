/*
 * Builds a cash-out receipt voucher entirely in the constructor. It passes OperationId and
 * OperationCode.CASHOUT_DEVOLUTION to the base voucher, loads the Voucher.CashOutReceipt voucher,
 * then adds colon-terminated labels and the values carried by eCashOutReceiptData. Unlike the C2GO
 * vouchers, it makes no LoadVoucherGeneralData call.
 */
using System;
using System.Data.SqlClient;
using static WELVOLIA.Common.Cashier;
using WELVOLIA.Common.AutoPrint.Entities;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Voucher for Cashouts Receipt
  /// </summary>
  public class VoucherCashOutReceipt : WELVOLIA.CommonA.Voucher
  {
    public VoucherCashOutReceipt(eCashOutReceiptData CashOutReceipt, Int64 OperationId, PrintMode Mode, SqlTransaction SQLTransaction)
      : base(OperationId, Mode, OperationCode.CASHOUT_DEVOLUTION, SQLTransaction)
    {
      LoadVoucher("Voucher.CashOutReceipt");

      // Resources
      AddString("LBL_VOUCHER_RECEIPT_NUMBER", Resource.String("STR_CASHOUT_VOUCHER_RECEIPT_NUMBER") + ":");
      AddString("LBL_VOUCHER_TRANSACTION_NUMBER", Resource.String("STR_CASHOUT_VOUCHER_TRANSACTION_NUMBER") + ":");
      // The provider label takes its text from the terminal report's Provider column name instead
      // of a voucher resource, so both show the same wording.
      AddString("LBL_VOUCHER_PROVIDER", TerminalReport.GetReportColumnName(ReportColumn.Provider) + ":");
      AddString("LBL_VOUCHER_EGM", Resource.String("STR_CASHOUT_VOUCHER_EGM") + ":");
      AddString("LBL_VOUCHER_RECEIPT_VALUE", Resource.String("STR_CASHOUT_VOUCHER_RECEIPT_VALUE") + ":");
      AddString("LBL_VOUCHER_PLAYER_NAME", Resource.String("STR_CASHOUT_VOUCHER_PLAYER_NAME") + ":");
      AddString("LBL_VOUCHER_WORKSTATION", Resource.String("STR_CASHOUT_VOUCHER_WORKSTATION") + ":");
      AddString("LBL_VOUCHER_DATE", Resource.String("STR_CASHOUT_VOUCHER_DATE") + ":");
      AddString("LBL_VOUCHER_TIME", Resource.String("STR_CASHOUT_VOUCHER_TIME") + ":");

      // VOUCHER_CASHIER_INFO is set to the empty string, which leaves that tag blank on the
      // receipt.
      AddString("VOUCHER_CASHIER_INFO", String.Empty);

      // Values
      AddString("VOUCHER_HEADER", CashOutReceipt.Header);
      // Header, title, date, time and footer texts arrive already formatted in CashOutReceipt and
      // are passed on without further formatting here.
      AddString("VOUCHER_TITLE", CashOutReceipt.Title);
      AddString("VOUCHER_DATE", CashOutReceipt.Date);
      AddString("VOUCHER_TIME", CashOutReceipt.Time);
      AddString("VOUCHER_COMPANY_NAME", CashOutReceipt.CompanyName);
      AddString("VOUCHER_SITE_NAME", CashOutReceipt.SiteName);
      AddString("VOUCHER_CASHOUT_RECEIPT", CashOutReceipt.CashOutReceipt);
      // The receipt number, transaction number and EGM are converted with ToString, while the
      // receipt value uses its ToString(true) overload.
      AddString("VOUCHER_RECEIPT_NUMBER", CashOutReceipt.ReceiptNumber.ToString());
      AddString("VOUCHER_TRANSACTION_NUMBER", CashOutReceipt.TransactionNumber.ToString());
      AddString("VOUCHER_PROVIDER", CashOutReceipt.Provider);
      AddString("VOUCHER_EGM", CashOutReceipt.EGM.ToString());
      AddString("VOUCHER_RECEIPT_VALUE", CashOutReceipt.ReceiptValue.ToString(true));
      AddString("VOUCHER_PLAYER_NAME", CashOutReceipt.PlayerName);
      AddString("VOUCHER_WORKSTATION", CashOutReceipt.WorkStation);
      AddString("VOUCHER_FOOTER", CashOutReceipt.Footer);
    }
  }
}
