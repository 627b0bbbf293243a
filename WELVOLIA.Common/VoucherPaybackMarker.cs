using System;
using System.Data.SqlClient;
using WELVOLIA.Common.CreditLines;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Slip for a credit line payback. It uses the same operation code as the issue slip.
  /// </summary>
  public class VoucherPaybackMarker : WELVOLIA.CommonA.Voucher
  {
    public VoucherPaybackMarker(String[] VoucherAccountInfo
                              , Currency AmountPaid
                              , CreditLine CreditLineDetails
                              , TYPE_SPLITS SplitInformation
                              , Int64 OperationId
                              , PrintMode Mode
                              , SqlTransaction SQLTransaction)
      : base(OperationId, Mode, OperationCode.CREDIT_GET_MARKER, SQLTransaction)
    {
      Currency AvailableAmount = 0;


      // Load HTML file for Voucher
      this.LoadVoucher("Voucher.PaybackMarker");

      // Load Common Data
      this.LoadVoucherGeneralData(true, false);


      // Insert Account Information
      this.AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherAccountInfo);

      // Name of credit line operation
      this.AddString("VOUCHER_SPLIT_NAME", Resource.String("STR_VOUCHER_CREDIT_LINE_PAYBACK_TITLE"));

      // Insert label credit paid back
      this.AddString("LBL_VOUCHER_CREDIT_PAIDBACK", Resource.String("STR_VOUCHER_CREDIT_LINE_PAYBACK") + ":");

      // Insert label spent
      this.AddString("LBL_VOUCHER_SPENT", Resource.String("STR_VOUCHER_CREDIT_LINE_CREDIT_TOTAL") + ":");

      // Insert label credit available
      this.AddString("LBL_VOUCHER_CREDIT_AVAILABLE", Resource.String("STR_VOUCHER_CREDIT_LINE_CREDIT_AVAILABLE") + ":");

      // Insert label total credit limit
      this.AddString("LBL_VOUCHER_TOTAL_CREDIT_LIMIT", Resource.String("STR_VOUCHER_CREDIT_LINE_CREDIT_LIMIT_TOTAL") + ":");

      // Operation credits available
      AvailableAmount = CreditLineDetails.AvailableAmountNoTTO;
      // A negative available amount is shown as zero so the slip never prints negative
      // availability.
      if (AvailableAmount < 0)
      {
        AvailableAmount = 0;
      }

      // Insert credit paid back
      this.AddCurrency("VOUCHER_CREDIT_PAIDBACK", AmountPaid);

      // Insert spent
      this.AddCurrency("VOUCHER_SPENT", CreditLineDetails.SpentAmount);

      // Insert credit available
      this.AddCurrency("VOUCHER_CREDIT_AVAILABLE", AvailableAmount);

      // Insert total credit limit
      this.AddCurrency("VOUCHER_TOTAL_CREDIT_LIMIT", CreditLineDetails.LimitAmount);
            SetSignatureRoomByVoucherType(this.GetType());
        }
  }
}
