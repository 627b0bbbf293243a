using System;
using System.Data.SqlClient;
using WELVOLIA.Common.CreditLines;


namespace WELVOLIA.Common
{
  /// <summary>
  /// Slip for credit issued on a credit line, showing issued, spent, available and limit amounts.
  /// </summary>
  public class VoucherGetMarker : WELVOLIA.CommonA.Voucher
  {
    public VoucherGetMarker(String[] VoucherAccountInfo
                          , Currency CreditGiven
                          , CreditLine CreditLineDetails
                          , TYPE_SPLITS SplitInformation
                          , Int64 OperationId
                          , PrintMode Mode
                          , SqlTransaction SQLTransaction)
      : base(OperationId, Mode, OperationCode.CREDIT_GET_MARKER, SQLTransaction)
    {
      Currency AvailableAmount = 0;


      // Load HTML file for Voucher
      this.LoadVoucher("Voucher.GetMarker");

      // Load Common Data
      this.LoadVoucherGeneralData(true, false);


      // Insert Account Information
      this.AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherAccountInfo);

      // Name of credit line operation
      this.AddString("VOUCHER_SPLIT_NAME", Resource.String("STR_VOUCHER_CREDIT_LINE_TITLE"));
      
      // Insert label issued credit
      this.AddString("LBL_VOUCHER_CREDIT_ISSUED", Resource.String("STR_VOUCHER_CREDIT_LINE_CREDIT") + ":");
      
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

    
      // Insert issued credit
      this.AddCurrency("VOUCHER_CREDIT_ISSUED", CreditGiven);
      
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
