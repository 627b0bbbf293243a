/*
 * Builds the printed voucher for an authorized handpay by filling a named template with labels,
 * terminal data and amounts. Callers fill a VoucherHandpayAuthorizedInputParams object and pass it
 * to the constructor. The constructor loads the template, then the labels, footer and general
 * data, then the handpay values. TITO mode is checked in several places and decides three things:
 * the rounding row, the withholding-tax table, and which balance or deduction labels appear.
 * General parameters under "Cashier.Voucher" turn on the amount in letters and the session
 * played-amount block.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using WELVOLIA.Common;
using WELVOLIA.Common.TITO;
using System.Data;

namespace WELVOLIA.Common
{
  // Support for Handpay authorization voucher.
  public class VoucherHandpayAuthorized : Voucher
  {
    #region Private and Public Functions
    /// <summary>
    /// Plain data holder that the caller fills before building the voucher. Only some of its fields
    /// are read by the constructor below; AccountingDenomination and TaxType are the only members
    /// with logic.
    /// </summary>
    public class VoucherHandpayAuthorizedInputParams
    {
      private const int INDEX_ACCOUNT_DENOM = 3;
      public string TerminalName;
      public string TerminalProvider;
      public string TypeName;
      public Currency TotalRedeemed;
      public Currency Taxes;
      public Currency TotalToPay;
      public PrintMode Mode;
      public String HandpayNumber;
      public Currency TaxAmount;
      public Currency TaxBaseAmount;
      public Decimal TaxPct;
      public Int32 TerminalId;
      public Currency SessionPlayedAmount;
      public String DenominacionStr;
      public String DenominacionValue;
      public Int64 Id;

      /// <summary>
      /// Looks up the terminal's accounting denomination on every read, using TerminalId. If the
      /// lookup succeeds, it formats the value with an empty currency code. If the lookup fails, it
      /// returns "---", so the voucher still gets a printable value.
      /// </summary>
      public String AccountingDenomination
      {
        get
        {
          Decimal _accounting_denom;

          if (Misc.GetTerminalAccountingDenomination(this.TerminalId, out _accounting_denom))
          {
            return Currency.Format(_accounting_denom, string.Empty).ToString();
          }
          else
          {
            return "---";
          }
        }
      }
      public CashDeskDrawBusinessLogic.ENUM_TAX_TYPE TaxType { get; set; }

      /// <summary>
      /// Starts TaxType at TAX_DEFAULT so callers that never set it still pass a valid tax type to
      /// GetTaxesHtml.
      /// </summary>
      public VoucherHandpayAuthorizedInputParams()
      {
        TaxType = CashDeskDrawBusinessLogic.ENUM_TAX_TYPE.TAX_DEFAULT;
      } //VoucherHandpayAuthorizedInputParams
    }

    /// <summary>
    /// Fills the template in order: template, labels, footer, general data, handpay fields,
    /// rounding, amount in letters, signature area, played amount, track data, then the withholding
    /// table. The general parameters and TITO mode are read at construction time, so the voucher
    /// reflects the settings in force when it is built.
    /// </summary>
    public VoucherHandpayAuthorized(VoucherHandpayAuthorizedInputParams InputParams, OperationCode OperationCode, SqlTransaction SQLTransaction)
                           : base(InputParams.Mode, OperationCode, SQLTransaction)
    {
      // The template has to be loaded first, because every later AddString and SetParameterValue
      // call fills parameters in it.
      this.LoadVoucher("VoucherAuthorization");

      // Load Voucher Resources
      LoadVoucherResources();

      // Load Footer information
      LoadFooter(GeneralParam.GetString("Cashier.Voucher", "Handpay.Authorization.Footer", ""), "");

      // Load General Data
      LoadVoucherGeneralData(true);

      // Load Handpay information
      AddString("VOUCHER_AUTHORIZATION_HANDPAY_ID", InputParams.Id.ToString());
      AddString("VOUCHER_AUTHORITZATION_TERMINAL_NAME", InputParams.TerminalName);
      AddString("VOUCHER_AUTHORITZATION_PROVIDER_NAME", InputParams.TerminalProvider);
      AddString("VOUCHER_AUTHORITZATION_ACCOUNT_DENOM", InputParams.AccountingDenomination);
      AddString("VOUCHER_AUTHORITZATION_TYPE", InputParams.TypeName);
      AddCurrency("VOUCHER_AUTHORITZATION_INITIAL_AMOUNT_TO_TRANSFER", InputParams.TotalRedeemed);
      // Taxes are printed negated, so a tax of 10.00 appears as -10.00 under the deductions label.
      AddCurrency("VOUCHER_AUTHORITZATION_DEDUCTIONS", -InputParams.Taxes);
      AddCurrency("VOUCHER_AUTHORITZATION_AMOUNT_TO_TRANSFER", InputParams.TotalToPay);

      // Round the handpay amount, if necessary
      Currency _rounding = InputParams.TotalToPay - InputParams.TotalRedeemed + InputParams.Taxes;
      // The rounding is whatever remains after subtracting the taxes from the redeemed amount.
      // With 100.00 redeemed, 10.00 taxes and 90.05 to pay, the rounding is 0.05 and the row is
      // shown. The row appears only in TITO mode with a non-zero difference; otherwise the label
      // and value are both set empty.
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

      // Show the handpay amount in letters
      if (GeneralParam.GetBoolean("Cashier.Voucher", "Handpay.TotalInLetters", false))
      {
        // Spells out TotalToPay in words when Handpay.TotalInLetters is on; otherwise the
        // parameter is set to empty text.
        AddCurrencyInLetters("VOUCHER_AMOUNT_TO_TRANSFER_STRING", InputParams.TotalToPay);
      }
      else
      {
        AddString("VOUCHER_AMOUNT_TO_TRANSFER_STRING", "");
      }

      // Passes the runtime type, so the signature area is chosen for this voucher class, or for a
      // subclass if one builds the voucher.
      this.SetSignatureRoomByVoucherType(this.GetType());

      // If the flag "Handpay.PrintPlayedAmount" is enabled, this version of the ticket shows the handpay session played amount.
      if (GeneralParam.GetBoolean("Cashier.Voucher", "Handpay.PrintPlayedAmount", false))
      {
        // Builds the played-amount block as inline HTML between two rules. A SessionPlayedAmount
        // of -1 prints "---" in place of an amount. When the flag is off, the parameter is set to
        // empty text.
        SetParameterValue
          (
            "@VOUCHER_CARD_HANDPAY_PRINT_PLAYED_AMOUNT",
            "<hr noshade size=\"4\">"
            + "<center><b>" + Resource.String("STR_VOUCHER_CARD_HANDPAY_PRINT_PLAYED_AMOUNT_TITLE") + "</b></center>"
            + "<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" width=\"100%\">"
            + "<tr><td align=\"left\"  width=\"50%\">" + Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_TOTAL_PLAYED_AMOUNT") + ":</td>"
            + "<td align=\"right\" width=\"50%\">"
            + ((InputParams.SessionPlayedAmount == -1) ? "---" : InputParams.SessionPlayedAmount.ToString())
            + "</td></tr></table>"
            + "<hr noshade size=\"4\">"

          );
      }
      else
      {
        SetParameterValue("@VOUCHER_CARD_HANDPAY_PRINT_PLAYED_AMOUNT", "");
      }

      AddString("VOUCHER_HANDPAY_REQUEST_TRACKDATA", InputParams.HandpayNumber);

      // Added winning tax.
      if (WELVOLIA.Common.TITO.Utils.IsTitoMode())
      {
        // Holds TaxPct formatted with P2, which multiplies by 100: 0.15 becomes 15.00 with the
        // current culture's percent sign.
        string _percentage;
        // The withholding table skeleton carries its own placeholders: @VOUCHER_TAX_DETAIL,
        // @VOUCHER_BASE_TAX_NAME, @VOUCHER_BASE_TAX and @TAXES. The calls after it supply those
        // values.
        var _table_row_skeleton = new StringBuilder();
        _table_row_skeleton.AppendLine("<tr>");
        _table_row_skeleton.AppendLine("	<td>");
        _table_row_skeleton.AppendLine("		<hr noshade size='4' />");
        _table_row_skeleton.AppendLine("	</td>");
        _table_row_skeleton.AppendLine("</tr>");
        _table_row_skeleton.AppendLine("<tr>");
        _table_row_skeleton.AppendLine("	<td>");
        _table_row_skeleton.AppendLine("		<table width='100%' border='0' cellpadding='0' cellspacing='0'>");
        _table_row_skeleton.AppendLine("			<tr>");
        _table_row_skeleton.AppendLine("				<td colspan='3'>");
        _table_row_skeleton.AppendLine("					@VOUCHER_TAX_DETAIL:");
        _table_row_skeleton.AppendLine("				</td>");
        _table_row_skeleton.AppendLine("			</tr>");
        _table_row_skeleton.AppendLine("			<tr>");
        _table_row_skeleton.AppendLine("				<td width='5%'>");
        _table_row_skeleton.AppendLine("				</td>");
        _table_row_skeleton.AppendLine("				<td>");
        _table_row_skeleton.AppendLine("					@VOUCHER_BASE_TAX_NAME:");
        _table_row_skeleton.AppendLine("				</td>");
        _table_row_skeleton.AppendLine("				<td width='40%' align='right'>");
        _table_row_skeleton.AppendLine("					@VOUCHER_BASE_TAX");
        _table_row_skeleton.AppendLine("				</td>");
        _table_row_skeleton.AppendLine("			</tr>");
        _table_row_skeleton.AppendLine("			@TAXES");
        _table_row_skeleton.AppendLine("		</table>");
        _table_row_skeleton.AppendLine("	</td>");
        _table_row_skeleton.AppendLine("</tr>");
        _table_row_skeleton.AppendLine("<tr>");
        _table_row_skeleton.AppendLine("	<td>");
        _table_row_skeleton.AppendLine("		<hr noshade size='4' />");
        _table_row_skeleton.AppendLine("	</td>");
        _table_row_skeleton.AppendLine("</tr>");
        SetParameterValue("@TABLE_WITHHOLDING", _table_row_skeleton.ToString());

        // Added field for winning tax.
        _percentage = String.Format("{0:P2}", InputParams.TaxPct);

        // The percentage inserted here is TaxPct formatted as a percentage.
        AddString("VOUCHER_TAX_DETAIL", Resource.String("STR_HANDPAY_TAX_DETAIL", new Object[] { _percentage.ToString() }));
        AddString("VOUCHER_BASE_TAX_NAME", Resource.String("STR_BASE"));

        // The tax rows are generated from the taxable base. When TaxAmount is zero, the base is
        // forced to zero, so no taxable base is printed for a handpay without tax.
        SetParameterValue("@TAXES", DevolutionPrizeParts.GetTaxesHtml((InputParams.TaxAmount != 0) ? InputParams.TaxBaseAmount : new Currency(0), true, true, false, true, OperationCode,
                                                                      InputParams.TaxType));

        // Uses the same zero-when-no-tax rule as the @TAXES rows, so the base line and the tax
        // rows agree.
        AddCurrency("VOUCHER_BASE_TAX", (InputParams.TaxAmount != 0) ? InputParams.TaxBaseAmount : new Currency(0));
      }
      else
      {
        // Outside TITO mode the whole withholding block collapses to empty text.
        SetParameterValue("@TABLE_WITHHOLDING", String.Empty);
      }
    } // VoucherHandpayAuthorized

    #endregion

    #region Private Functions

    /// <summary>
    /// Load Voucher Resources dictionary
    /// </summary>
    private void LoadVoucherResources()
    {
      // VoucherHeader
      AddString("STR_VOUCHER_SITE_ID", Resource.String("STR_VOUCHER_SITE_ID") + ":");
      AddString("STR_VOUCHER_TERMINAL_USERNAME", Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ":");
      AddString("STR_VOUCHER_AUTHORIZED_BY", Resource.String("STR_VOUCHER_AUTHORIZED_BY") + ":");
      AddString("STR_VOUCHER_TERMINAL_ID", Resource.String("STR_VOUCHER_TERMINAL_ID") + ":");
      AddString("STR_VOUCHER_VOUCHER_ID", Resource.String("STR_VOUCHER_VOUCHER_ID") + ":");
      AddString("STR_VOUCHER_TITLE", Resource.String("STR_VOUCHER_AUTHORIZATION_001"));

      // Handpay information
      AddString("STR_VOUCHER_CARD_HANDPAY_ID", Resource.String("STR_VOUCHER_CARD_HANDPAY_016") + ":");
      AddString("STR_VOUCHER_CARD_HANDPAY_TERMINAL_NAME", Resource.String("STR_VOUCHER_CARD_HANDPAY_008") + ":");
      AddString("STR_VOUCHER_CARD_HANDPAY_PROVIDER_NAME", TerminalReport.GetReportColumnName(ReportColumn.Provider) + ":");
      AddString("STR_VOUCHER_CARD_HANDPAY_ACCOUNT_DENOM", Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_DENOMINATION") + ":");
      AddString("STR_VOUCHER_CARD_HANDPAY_TYPE", Resource.String("STR_VOUCHER_CARD_HANDPAY_010") + ":");
      AddString("STR_VOUCHER_CARD_HANDPAY_AMOUNT_TO_TRANSFER", Resource.String("STR_VOUCHER_CARD_HANDPAY_005") + ":");
      // TITO mode shows the initial amount and withholding labels and blanks the balance labels.
      // Other modes do the reverse. This matches the constructor, which fills the rounding and tax
      // sections only in TITO mode.
      if (TITO.Utils.IsTitoMode())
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
    }
    #endregion
  }
}
