//------------------------------------------------------------------------------
// 
//   MODULE NAME: VoucherHandpayAuthorized
//   DESCRIPTION: Voucher Handpay Authorized
// 
//------------------------------------------------------------------------------
using System;
using System.Text;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  public partial class VoucherHandpayAuthorized : WELVOLIA.CommonA.Voucher
  {
    /// <summary>
    /// Carries the data for one handpay authorization voucher. The caller fills the fields, partly
    /// through Map, and the voucher constructor reads them once.
    /// </summary>
    public class VoucherHandpayAuthorizedInputParams
    { 
      #region Constants

      const Int32 INDEX_ACCOUNT_DENOM = 3;

      #endregion


      #region Public Properties
      public String TerminalName;
      public String TerminalProvider;
      public String TypeName;
      /// <summary>
      /// TotalRedeemed, Taxes and TotalToPay are printed as the gross, deductions and net amounts,
      /// and the constructor derives a rounding difference from all three.
      /// </summary>
      public Currency TotalRedeemed;
      public Currency Taxes;
      public Currency TotalToPay;
      public PrintMode Mode;
      public String BarCodeNumber;
      /// <summary>
      /// When true, BarCodeNumber goes to the barcode track-data key and the plain-text key is
      /// emptied; when false, the reverse.
      /// </summary>
      public Boolean PrintBarCodeNumber;

      /// <summary>
      /// TaxAmount is used only as a switch here: when it is zero, the printed tax base and the tax
      /// rows use a base of zero instead of TaxBaseAmount.
      /// </summary>
      public Currency TaxAmount;
      public Currency TaxBaseAmount;
      public Decimal TaxPct;
      public Int32 TerminalId;
      /// <summary>
      /// A value of exactly -1 prints as "---" in the played-amount block.
      /// </summary>
      public Currency SessionPlayedAmount;
      public String DenominacionStr;
      public String DenominacionValue;
      public Int64 Id;

      /// <summary>
      /// Recomputed on each read from TerminalId; it returns the formatted denomination with an
      /// empty currency symbol argument, or "---" when the lookup reports failure.
      /// </summary>
      public String AccountingDenomination
      {
        get
        {
          Decimal _accounting_denom;

          if (WELVOLIA.CommonA.Misc.GetTerminalAccountingDenomination(this.TerminalId, out _accounting_denom))
          {
            return Currency.Format(_accounting_denom, String.Empty).ToString();
          }

          return "---";
        }
      }

      public Int32 CountryId;

      /// <summary>
      /// Must be set before the voucher is built, because the constructor calls VoucherAccountInfo
      /// on it directly.
      /// </summary>
      public CardData CardData;

      public Bralavia.Constants.Legacy.ENUM_TAX_TYPE TaxType { get; set; }

      #endregion


      #region Constructor

      /// <summary>
      /// TaxType starts as NONE, so it has a defined value even when Map is never called.
      /// </summary>
      public VoucherHandpayAuthorizedInputParams()
      { 
        this.TaxType = Bralavia.Constants.Legacy.ENUM_TAX_TYPE.NONE;
      } 

      #endregion


      #region Public Methods

      /// <summary>
      /// Copies only terminal, type, tax and session fields from the handpay record; the amounts to
      /// pay, Mode, barcode, Id, CountryId and CardData must be set separately.
      /// </summary>
      public void Map(Handpays.HandpayAuthorizedInputParams Handpay)
      {

        TerminalName = Handpay.TerminalName;
        TerminalProvider = Handpay.TerminalProvider;
        TypeName = Handpay.TypeName;
        TaxBaseAmount = Handpay.TaxBaseAmount;
        TaxAmount = Handpay.TaxAmount;
        TaxPct = Handpay.TaxPct;
        TerminalId = Handpay.TerminalId;
        DenominacionStr = Handpay.DenominacionStr;
        DenominacionValue = Handpay.DenominacionValue;
        SessionPlayedAmount = Handpay.SessionPlayedAmount;
        this.TaxType = Handpay.TaxType;
      }

      #endregion
    } 

    #region Constructor

    /// <summary>
    /// Short overload that passes operation id 0.
    /// </summary>
    public VoucherHandpayAuthorized(VoucherHandpayAuthorizedInputParams InputParams, OperationCode OperationCode, SqlTransaction SQLTransaction)
      : this(0, InputParams, OperationCode, SQLTransaction)
    { }

    public VoucherHandpayAuthorized(Int64 OperationId, VoucherHandpayAuthorizedInputParams InputParams, OperationCode OperationCode, SqlTransaction SQLTransaction)
      : base(OperationId, InputParams.Mode, OperationCode, SQLTransaction)
    {

      LoadVoucher("VoucherAuthorization");

      // Footer
      LoadVoucherResources();
      // Footer text comes from the general parameter Cashier.Voucher /
      // Handpay.Authorization.Footer and is empty when that parameter is unset.
      LoadFooter(GeneralParam.GetString("Cashier.Voucher", "Handpay.Authorization.Footer", ""), "");
      LoadVoucherGeneralData(true, false);

      // Body
      AddMultipleLineString("VOUCHER_ACCOUNT_INFO", InputParams.CardData.VoucherAccountInfo());
      AddString("VOUCHER_AUTHORIZATION_HANDPAY_ID", InputParams.Id.ToString());
      AddString("VOUCHER_AUTHORITZATION_TERMINAL_NAME", InputParams.TerminalName);
      AddString("VOUCHER_AUTHORITZATION_PROVIDER_NAME", InputParams.TerminalProvider);
      AddString("VOUCHER_AUTHORITZATION_ACCOUNT_DENOM", InputParams.AccountingDenomination);
      AddString("VOUCHER_AUTHORITZATION_TYPE", InputParams.TypeName);
      AddCurrency("VOUCHER_AUTHORITZATION_INITIAL_AMOUNT_TO_TRANSFER", InputParams.TotalRedeemed);
      // Deductions are printed negated, so taxes of 25.00 appear as -25.00.
      AddCurrency("VOUCHER_AUTHORITZATION_DEDUCTIONS", -InputParams.Taxes);
      AddCurrency("VOUCHER_AUTHORITZATION_AMOUNT_TO_TRANSFER", InputParams.TotalToPay);

      // Rounding = TotalToPay - TotalRedeemed + Taxes. For example, redeemed 100.00, taxes 10.00
      // and pay 90.50 give 0.50. It is shown only in TITO mode when non-zero; otherwise both label
      // and value are blanked.
      Currency _rounding = (InputParams.TotalToPay - InputParams.TotalRedeemed + InputParams.Taxes);
      if (TITO.Utils.IsTitoMode() && _rounding != 0)
      {
        AddString("STR_VOUCHER_CARD_HANDPAY_ROUNDING", Resource.String("STR_UC_CARD_BALANCE_ROUNDING") + ":");
        AddCurrency("VOUCHER_CARD_HANDPAY_ROUNDING", _rounding);
      }
      else
      {
        AddString("STR_VOUCHER_CARD_HANDPAY_ROUNDING", "");
        AddString("VOUCHER_CARD_HANDPAY_ROUNDING", "");
      }

      // Print amount to transfer num & letters
      if (GeneralParam.GetBoolean("Cashier.Voucher", "Handpay.TotalInLetters", false))
      {
        // The amount is written in words only when Handpay.TotalInLetters is enabled; otherwise
        // the key is filled with an empty string.
        AddCurrencyInLetters("VOUCHER_AMOUNT_TO_TRANSFER_STRING", InputParams.TotalToPay);
      }
      else
      {
        AddString("VOUCHER_AMOUNT_TO_TRANSFER_STRING", "");
      }


      // The signature area is chosen from the runtime type, so a derived class would get the
      // setting for its own type.
      SetSignatureRoomByVoucherType(this.GetType());

      // Print played amount
      if (GeneralParam.GetBoolean("Cashier.Voucher", "Handpay.PrintPlayedAmount", false))
      {
        // When Handpay.PrintPlayedAmount is on, a whole HTML block is injected as the parameter
        // value, holding a title and a two-column row with the session played amount.
        SetParameterValue("@VOUCHER_CARD_HANDPAY_PRINT_PLAYED_AMOUNT",
          "<hr noshade size=\"4\"><center><b>" +
          Resource.String("STR_VOUCHER_CARD_HANDPAY_PRINT_PLAYED_AMOUNT_TITLE") +
          "</b></center><table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" width=\"100%\"><tr><td align=\"left\"  width=\"50%\">"
         + Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_TOTAL_PLAYED_AMOUNT") + ":" + "</td><td align=\"right\" width=\"50%\">"
         + ((Decimal)InputParams.SessionPlayedAmount == -1 ? "---" : InputParams.SessionPlayedAmount.ToString()) + "</td></tr></table><hr noshade size=\"4\">");
      }
      else
      {
        SetParameterValue("@VOUCHER_CARD_HANDPAY_PRINT_PLAYED_AMOUNT", "");
      }

      //print barcode data
      if (InputParams.PrintBarCodeNumber)
      {
        //deshabilitar bralavia.output_operation_voucher.number_num
        AddString("VOUCHER_HANDPAY_REQUEST_TRACKDATA_NO_BARCODE", string.Empty);
        //habilitar bralavia.output_operation_voucher.number_num
        AddString("VOUCHER_HANDPAY_REQUEST_TRACKDATA", InputParams.BarCodeNumber);
      }
      else
      {
        //habilitar bralavia.output_operation_voucher.number_num
        AddString("VOUCHER_HANDPAY_REQUEST_TRACKDATA_NO_BARCODE", InputParams.BarCodeNumber);
        //deshabilitar bralavia.output_operation_voucher.number_num
        AddString("VOUCHER_HANDPAY_REQUEST_TRACKDATA", string.Empty);
      }

      //TITA
      if (!TITO.Utils.IsTitoMode())
      {
        // TABLE_WITHHOLDING won't be printed if we are not in TITO mode
        SetParameterValue("@TABLE_WITHHOLDING", string.Empty);
      }
      else
      {
        // In TITO mode a withholding table is built as HTML. It holds its own placeholders
        // (@VOUCHER_TAX_DETAIL, @VOUCHER_BASE_TAX_NAME, @VOUCHER_BASE_TAX and @TAXES), which get
        // values after the table itself is set.
        StringBuilder _table_body;
        String _withholding;

        _table_body = new StringBuilder();
        _table_body.AppendLine("<tr>");
        _table_body.AppendLine("	<td>");
        _table_body.AppendLine("		<hr noshade size='4' />");
        _table_body.AppendLine("	</td>");
        _table_body.AppendLine("</tr>");
        _table_body.AppendLine("<tr>");
        _table_body.AppendLine("	<td>");
        _table_body.AppendLine("		<table width='100%' border='0' cellpadding='0' cellspacing='0'>");
        _table_body.AppendLine("			<tr>");
        _table_body.AppendLine("				<td colspan='3'>");
        _table_body.AppendLine("					@VOUCHER_TAX_DETAIL:");
        _table_body.AppendLine("				</td>");
        _table_body.AppendLine("			</tr>");
        _table_body.AppendLine("			<tr>");
        _table_body.AppendLine("				<td width='5%'>");
        _table_body.AppendLine("				</td>");
        _table_body.AppendLine("				<td>");
        _table_body.AppendLine("					@VOUCHER_BASE_TAX_NAME:");
        _table_body.AppendLine("				</td>");
        _table_body.AppendLine("				<td width='40%' align='right'>");
        _table_body.AppendLine("					@VOUCHER_BASE_TAX");
        _table_body.AppendLine("				</td>");
        _table_body.AppendLine("			</tr>");
        _table_body.AppendLine("			@TAXES");
        _table_body.AppendLine("		</table>");
        _table_body.AppendLine("	</td>");
        _table_body.AppendLine("</tr>");
        _table_body.AppendLine("<tr>");
        _table_body.AppendLine("	<td>");
        _table_body.AppendLine("		<hr noshade size='4' />");
        _table_body.AppendLine("	</td>");
        _table_body.AppendLine("</tr>");

        SetParameterValue("@TABLE_WITHHOLDING", _table_body.ToString());

        _withholding = Resource.String("STR_VOUCHER_HANDPAY_WITHHOLDING");

        // The detail title formats STR_HANDPAY_TAX_DETAIL with the withholding resource text as
        // its argument.
        AddString("VOUCHER_TAX_DETAIL", Resource.String("STR_HANDPAY_TAX_DETAIL", _withholding.ToString()));
        // Show title "Base" in the voucher.
        AddString("VOUCHER_BASE_TAX_NAME", Resource.String("STR_BASE"));

        // The tax rows HTML is built from the tax base (zero when TaxAmount is zero), the
        // operation code, tax type and country, with fixed boolean flags.
        SetParameterValue("@TAXES", DevolutionPrizeParts.GetTaxesHtml(InputParams.TaxAmount != 0 ? InputParams.TaxBaseAmount : 0, true, true, false, true, OperationCode, InputParams.TaxType, InputParams.CountryId));
        // Show the tax base amount in the voucher.
        AddCurrency("VOUCHER_BASE_TAX", InputParams.TaxAmount != 0 ? InputParams.TaxBaseAmount : 0);
      }
    } // VoucherHandpayAuthorized

    #endregion

    #region Private Methods

    //------------------------------------------------------------------------------
    // PURPOSE : Load handpay authorization voucher resources.
    //
    private void LoadVoucherResources()
    {
      AddString("STR_VOUCHER_SITE_ID", Resource.String("STR_VOUCHER_SITE_ID") + ":");
      AddString("STR_VOUCHER_TERMINAL_USERNAME", Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ":");
      AddString("STR_VOUCHER_AUTHORIZED_BY", Resource.String("STR_VOUCHER_AUTHORIZED_BY") + ":");
      AddString("STR_VOUCHER_TERMINAL_ID", Resource.String("STR_VOUCHER_TERMINAL_ID") + ":");
      AddString("STR_VOUCHER_VOUCHER_ID", Resource.String("STR_VOUCHER_VOUCHER_ID") + ":");

      AddString("STR_VOUCHER_TITLE", Resource.String("STR_VOUCHER_AUTHORIZATION_001"));
      AddString("STR_VOUCHER_CARD_HANDPAY_ID", Resource.String("STR_VOUCHER_CARD_HANDPAY_016") + ":");
      AddString("STR_VOUCHER_CARD_HANDPAY_TERMINAL_NAME", Resource.String("STR_VOUCHER_CARD_HANDPAY_008") + ":");
      // The provider label is taken from the terminal report column name rather than from a
      // voucher resource.
      AddString("STR_VOUCHER_CARD_HANDPAY_PROVIDER_NAME", TerminalReport.GetReportColumnName(ReportColumn.Provider) + ":");
      AddString("STR_VOUCHER_CARD_HANDPAY_ACCOUNT_DENOM", Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_DENOMINATION") + ":");
      AddString("STR_VOUCHER_CARD_HANDPAY_TYPE", Resource.String("STR_VOUCHER_CARD_HANDPAY_010") + ":");
      AddString("STR_VOUCHER_CARD_HANDPAY_AMOUNT_TO_TRANSFER", Resource.String("STR_VOUCHER_CARD_HANDPAY_005") + ":");

      // In TITO mode outside the WASS system mode, the balance labels are blanked and the
      // gross-amount and withholding labels are shown; in any other case the balance labels are
      // shown and those two are blanked.
      if (TITO.Utils.IsTitoMode() && Misc.SystemMode() != SYSTEM_MODE.WASS)
      {
        AddString("STR_VOUCHER_CARD_HANDPAY_INITIAL_BALANCE_AMOUNT", "");
        AddString("STR_VOUCHER_CARD_HANDPAY_FINAL_BALANCE_AMOUNT", "");

        AddString("STR_VOUCHER_CARD_HANDPAY_INITIAL_AMOUNT_TO_TRANSFER", Resource.String("STR_VOUCHER_CARD_HANDPAY_001") + ":");
        AddString("STR_VOUCHER_CARD_HANDPAY_DEDUCTIONS", Resource.String("STR_VOUCHER_HANDPAY_WITHHOLDING") + ":");
      }
      else
      {
        AddString("STR_VOUCHER_CARD_HANDPAY_INITIAL_BALANCE_AMOUNT", Resource.String("STR_VOUCHER_CARD_HANDPAY_004") + ":");
        AddString("STR_VOUCHER_CARD_HANDPAY_FINAL_BALANCE_AMOUNT", Resource.String("STR_VOUCHER_CARD_HANDPAY_006") + ":");

        AddString("STR_VOUCHER_CARD_HANDPAY_INITIAL_AMOUNT_TO_TRANSFER", "");
        AddString("STR_VOUCHER_CARD_HANDPAY_DEDUCTIONS", "");
      }

      AddString("STR_VOUCHER_FINAL_TITLE", Resource.String("STR_VOUCHER_CARD_HANDPAY_007"));
    } // LoadVoucherResources

    #endregion 
  }
}
