//------------------------------------------------------------------------------
// 
//   MODULE NAME: VoucherTitoHandpayCancellation.cs
// 
//   DESCRIPTION: Creates a voucher object for TITO Handpay Cancellation operations.
// 
//-------------------------------------------------------------

using System;
using System.Data.SqlClient;
using WELVOLIA.Common;


namespace WELVOLIA.Common
{
  /// <summary>
  /// Voucher for cancelling a TITO handpay. The constructor loads the
  /// "VoucherTITOHandpayCancelation" template, fills its label slots from resources and the general
  /// site data, then writes the terminal, the handpay type and three amounts into named value
  /// slots.
  /// </summary>
  public class VoucherTitoHandpayCancellation : WELVOLIA.CommonA.Voucher
  {
    /// <summary>
    /// Carries the values the constructor prints. Each field is read once, in the constructor
    /// below.
    /// </summary>
    public class VoucherTitoHandpayCancellationInputParams
    {
      public String[] VoucherAccountInfo;
      public String TerminalName;
      public String TerminalProvider;      
      /// <summary>
      /// Type and Level are not printed on their own; Handpays.HandpayTypeString combines them into
      /// the single text that goes into VOUCHER_TYPE.
      /// </summary>
      public HANDPAY_TYPE Type;
      public Int32 Level;
      public Currency PayAmount;
      public Currency TotalAmount;  //Field for save Voided payment amount can be nett from was deducted in cash floor(venue to record with the same currency as cancelled)
      public Currency Deductions;      
    }
    public VoucherTitoHandpayCancellation(VoucherTitoHandpayCancellationInputParams InputParams, PrintMode Mode, SqlTransaction SQLTransaction) :

      base(Mode, SQLTransaction)
    {
      // The template is loaded before anything else, and every later AddString,
      // AddMultipleLineString and AddCurrency call names a slot in it.
      this.LoadVoucher("VoucherTITOHandpayCancelation");
      this.LoadVoucherResources();
      // Labels go into STR_ slots and data goes into VOUCHER_ slots, so the two sets of names
      // never collide.
      this.LoadVoucherGeneralData(true, false);

      // Account info is an array and is written as several lines under one slot.
      this.AddMultipleLineString("VOUCHER_ACCOUNT_INFO", InputParams.VoucherAccountInfo);
      this.AddString("VOUCHER_TERMINAL_NAME", InputParams.TerminalName);
      this.AddString("VOUCHER_PROVIDER_NAME", InputParams.TerminalProvider);
      this.AddString("VOUCHER_TYPE", Handpays.HandpayTypeString(InputParams.Type, InputParams.Level));

      // The three amounts go straight into their slots: PayAmount to voiding, Deductions to
      // withholding, TotalAmount to voided payment. No sum or difference is worked out here.
      this.AddCurrency("VOUCHER_VOIDING", InputParams.PayAmount);
      this.AddCurrency("VOUCHER_WITHHOLDING", InputParams.Deductions);

      this.AddCurrency("VOUCHER_VOIDED_PAYMENT", InputParams.TotalAmount);
    } // VoucherTitoHandpayCancellation

    /// <summary>
    /// Fills each STR_ label slot with localized text. Most labels get a trailing colon so the line
    /// reads "label: value"; the two titles are written without one.
    /// </summary>
    private void LoadVoucherResources()
    {
      AddString("STR_VOUCHER_SITE_ID", Resource.String("STR_VOUCHER_SITE_ID") + ":");
      AddString("STR_VOUCHER_TERMINAL_USERNAME", Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ":");
      AddString("STR_VOUCHER_AUTHORIZED_BY", Resource.String("STR_VOUCHER_AUTHORIZED_BY") + ":");
      AddString("STR_VOUCHER_TERMINAL_ID", Resource.String("STR_VOUCHER_TERMINAL_ID") + ":");
      AddString("STR_VOUCHER_VOUCHER_ID", Resource.String("STR_VOUCHER_VOUCHER_ID") + ":");
      // The type label is read from a handpay card resource key that differs from the slot name.
      AddString("STR_VOUCHER_TYPE", Resource.String("STR_VOUCHER_CARD_HANDPAY_010") + ":");

      AddString("STR_VOUCHER_WITHHOLDING", Resource.String("STR_DEDUCTIONS") + ":");
      AddString("STR_VOUCHER_TITLE", Resource.String("STR_VOUCHER_CARD_HANDPAY_013"));
      AddString("STR_VOUCHER_TERMINAL_NAME", Resource.String("STR_VOUCHER_CARD_HANDPAY_008") + ":");
      // The provider label reuses the terminal report's heading for the provider column rather
      // than a resource string.
      AddString("STR_VOUCHER_PROVIDER_NAME", TerminalReport.GetReportColumnName(ReportColumn.Provider) + ":");
      AddString("STR_VOUCHER_VOIDING", Resource.String("STR_VOUCHER_HANDPAY_CANCELATION_01") + ":");
      AddString("STR_VOUCHER_VOIDED_PAYMENT", Resource.String("STR_VOUCHER_HANDPAY_CANCELATION_02") + ":");
      AddString("STR_VOUCHER_CARD_HANDPAY_AMOUNT_TO_TRANSFER", Resource.String("STR_VOUCHER_CARD_HANDPAY_014") + ":"); //This is no used, It added like backup for small changes in voucher without changes in code.
      AddString("STR_VOUCHER_FINAL_TITLE", Resource.String("STR_VOUCHER_CARD_HANDPAY_007"));
    }
  }
}
