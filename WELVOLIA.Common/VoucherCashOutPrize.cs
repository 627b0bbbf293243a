/*
 * Builds the company A prize cash-out voucher. It loads the "Voucher.A.CashOutPrize" HTML
 * template, fills in the header, footer and account lines, then works out the tax, devolution,
 * balance, total and payment figures and writes them under named tokens. The constructor without
 * an operation id passes 0 to the full constructor. Each placeholder for an optional table row
 * (custody, card deposit, rounding, points cancelled, check payment) is always set. It gets either
 * an HTML row whose own tokens later calls fill, or an empty string so the template shows nothing.
 * The signature room is set last, from the runtime type.
 */
using System;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Class for managing cash out vouchers.
  /// </summary>
  public class VoucherCashOutPrize : WELVOLIA.CommonA.Voucher
  {
    /// <summary>
    /// Chains to the full constructor with OperationId 0 and passes every other argument through
    /// unchanged.
    /// </summary>
    public VoucherCashOutPrize(String[]                         VoucherAccountInfo,
                           Int64                               AccountId,
                           Currency                            BalanceBeforeCashOut,
                           TYPE_SPLITS                         SplitInformation,
                           TYPE_CASH_REDEEM                    CompanyA,
                           TYPE_CASH_REDEEM                    CompanyB,
                           PrintMode                           Mode,
                           String                              BarCodeExternal,
                           Currency                            CashPayment,
                           Currency                            CheckPayment,
                           String                              CheckCode,
                           OperationCode                       OperationCode,
                           SqlTransaction                      SQLTransaction,
                           Boolean                             IsChipsPurchaseWithCashOut,
                           Boolean                             IsApplyTaxes,
                           Boolean                             IsTicketPayment)

      : this(0, VoucherAccountInfo, AccountId, BalanceBeforeCashOut, SplitInformation, CompanyA, CompanyB, Mode, BarCodeExternal, CashPayment, CheckPayment, CheckCode, OperationCode, SQLTransaction, IsChipsPurchaseWithCashOut, IsApplyTaxes, IsTicketPayment)
    {
    }

    /// <summary>
    /// The base constructor receives only the operation id, print mode, operation code and
    /// transaction; all voucher content is produced in this body, in template order.
    /// </summary>
    public VoucherCashOutPrize(Int64                               OperationId,
                           String[]                            VoucherAccountInfo,
                           Int64                               AccountId,
                           Currency                            BalanceBeforeCashOut,
                           TYPE_SPLITS                         SplitInformation,
                           TYPE_CASH_REDEEM                    CompanyA,
                           TYPE_CASH_REDEEM                    CompanyB,
                           PrintMode                           Mode,
                           String                              BarCodeExternal,
                           Currency                            CashPayment,
                           Currency                            CheckPayment,
                           String                              CheckCode,
                           OperationCode                       OperationCode,
                           SqlTransaction                      SQLTransaction,
                           Boolean                             IsChipsPurchaseWithCashOut,
                           Boolean                             IsApplyTaxes,
                           Boolean                             IsTicketPayment)

      : base(OperationId, Mode, OperationCode, SQLTransaction)
    {
      // Negated copies of company A's taxes for printing; each stays 0 unless its tax is positive,
      // so a tax of 0 or less prints as 0.
      Currency   _Tax1         = 0;
      Currency   _Tax2         = 0;
      Currency   _Tax3         = 0;

      // Load HTML file for Cash-Out
      this.LoadVoucher("Voucher.A.CashOutPrize");



      // Load Header
      this.LoadHeader(SplitInformation.company_a.header);

      // Load Footer
      this.LoadFooter(SplitInformation.company_a.footer, SplitInformation.company_a.footer_dev);

      // Add Company A Name
      this.AddString("VOUCHER_SPLIT_NAME", SplitInformation.company_a.cash_out_voucher_title);

      // Definition Voucher Sequence
      VoucherSequenceId = SequenceId.Chips;


      // Add Voucher Type
      this.SetValue("CV_TYPE", (Int32)VoucherTypes.CashOutTicket);


      // Insert AccountId
      this.SetValue("CV_ACCOUNT_ID", AccountId);

      // Load Common Data
      this.LoadVoucherGeneralData(true, false);

      // Insert Account Information
      VoucherAccountInfo.SetValue(String.Empty, VoucherAccountInfo.Length - 1);
      // The line above blanks the last entry of the caller's own array in place, so the last
      // account line prints empty and the caller sees the change; the array needs at least one
      // element, since index Length - 1 is -1 for an empty array.
      this.AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherAccountInfo);

      // Total deductions as a negative amount, used for the waiver devolution line and
      // VOUCHER_DEDUCTIONS: with tax1 10, tax2 5 and company B service charge 2 it is -17; it is 0
      // whenever taxes are not applied.
      Currency _totalServiceCharge;
      if (IsApplyTaxes)
      {
        _totalServiceCharge = -(CompanyA.tax1 + CompanyA.tax2 + CompanyB.service_charge);
      }
      else
      {
        _totalServiceCharge = 0;
      }
      
      
      Currency _totalDevolution;      
      // Devolution of both companies, printed only as VOUCHER_TOTAL_DEVOLUTION; the devolution
      // line below uses company A's alone or the deductions.
      _totalDevolution = CompanyA.TotalDevolution + CompanyB.TotalDevolution;

      if (CompanyA.tax1 > 0)
      {
        _Tax1 = CompanyA.tax1 * (-1);
      }

      if (CompanyA.tax2 > 0)
      {
        _Tax2 = CompanyA.tax2 * (-1);
      }

      if (CompanyA.tax3 > 0)
      {
        _Tax3 = CompanyA.tax3 * (-1);
      }

      this.AddCurrency("VOUCHER_TOTAL_CASH_IN", CompanyA.total_cash_in);
      // For a CASH_OUT_CREDIT operation the non-redeemable promotion line prints 0 instead of the
      // non-redeemable promotion amount in company A's lost balance.
      if (OperationCode != OperationCode.CASH_OUT_CREDIT)
      {
        this.AddCurrency("VOUCHER_CARD_CASH_OUT_NO_REDEEM", CompanyA.lost_balance.Balance.PromoNotRedeemable);
      }
      else
      {
        this.AddCurrency("VOUCHER_CARD_CASH_OUT_NO_REDEEM", 0);
      }

      // With the waiver enabled, the devolution line shows the negated deductions and the custody
      // row is left out.
      if (Tax.EnableTitoTaxWaiver(true))
      { 
        this.AddCurrency("VOUCHER_CARD_CASH_OUT_DEVOLUTION", _totalServiceCharge);
        this.SetParameterValue("@VOUCHER_CARD_ADD_CUSTODY", "");
      }
      else
      {
        // Without the waiver, only company A's devolution is shown, and the custody row depends on
        // the custody type checked next.
        this.AddCurrency("VOUCHER_CARD_CASH_OUT_DEVOLUTION", CompanyA.TotalDevolution);

        // Third Tax - peru custody
        if (TaxCustody.IsEnabled() && (TaxCustody.Type() == TaxCustody.TYPE.CHIPS_SALE_REGISTER_TOTAL                          // Tax Custody Amount - Modality A
                                    || (TaxCustody.Type() == TaxCustody.TYPE.ONLY_REDEEM_TOTAL && IsChipsPurchaseWithCashOut)   // Tax Custody Amount - Modality B - Exchange Handpay
                                    || (TaxCustody.Type() == TaxCustody.TYPE.ONLY_PRIZE_COUPON_TOTAL && !IsChipsPurchaseWithCashOut))) // Tax Custody Amount - Modality B - Prize Coupon
        {
          // Added when custody is enabled and the type is register total, or redeem total with a
          // chips purchase, or prize coupon total without one; the row carries the custody name
          // and amount tokens that the next two calls fill.
          this.SetParameterValue("@VOUCHER_CARD_ADD_CUSTODY", "<tr><td align=\"left\"  width=\"50%\" style=\"height: 16px\">@VOUCHER_CARD_ADD_CUSTODY_NAME:</td>"
                                                         + "<td align=\"right\" width=\"50%\" style=\"height: 16px\">@VOUCHER_CARD_ADD_CUSTODY_DEV</td>"
                                                         + "</tr>");
          this.AddString("VOUCHER_CARD_ADD_CUSTODY_NAME", WELVOLIA.CommonA.Misc.TaxCustodyRefundName());
          this.AddCurrency("VOUCHER_CARD_ADD_CUSTODY_DEV", CompanyA.DevolutionCustody);
        }
        else
        {
          this.SetParameterValue("@VOUCHER_CARD_ADD_CUSTODY", "");
        }
      }

      //  Prize value
      if (!TITO.Utils.IsTitoMode())
      {
        // The prize line is filled only outside TITO mode.
        this.AddCurrency("VOUCHER_CARD_CASH_OUT_PRIZE", CompanyA.prize);
      }

      // A tax name prints only when its percentage is nonzero; the matching value lines below also
      // require IsApplyTaxes, so with taxes off the names can appear without amounts.
      this.AddStringIf("VOUCHER_CARD_CASH_OUT_TAX1_NAME", CompanyA.tax1_name + ":", CompanyA.tax1_pct != 0);
      this.AddStringIf("VOUCHER_CARD_CASH_OUT_TAX2_NAME", CompanyA.tax2_name + ":", CompanyA.tax2_pct != 0);
      this.AddStringIf("VOUCHER_CARD_CASH_OUT_TAX3_NAME", CompanyA.tax3_name + ":", CompanyA.tax3_pct != 0);
      this.AddCurrencyIf("VOUCHER_CARD_CASH_OUT_TAX1_VALUE", _Tax1, (CompanyA.tax1_pct != 0) && IsApplyTaxes);
      this.AddCurrencyIf("VOUCHER_CARD_CASH_OUT_TAX2_VALUE", _Tax2, (CompanyA.tax2_pct != 0) && IsApplyTaxes);
      this.AddCurrencyIf("VOUCHER_CARD_CASH_OUT_TAX3_VALUE", _Tax3, (CompanyA.tax3_pct != 0) && IsApplyTaxes);

      // The card deposit row appears only for a nonzero deposit when the card-player concept is
      // not assigned to company B; otherwise the placeholder is emptied.
      if (CompanyA.card_deposit != 0 && !WELVOLIA.CommonA.Misc.IsCardPlayerToCompanyB())
      {
        this.SetParameterValue("@VOUCHER_CARD_ADD_CARD", "<tr><td align=\"left\"  width=\"50%\" style=\"height: 16px\">@VOUCHER_CARD_ADD_CARD_NAME:</td>"
                                                       + "<td align=\"right\" width=\"50%\" style=\"height: 16px\">@VOUCHER_CARD_ADD_CARD_DEPOSIT</td>"
                                                       + "</tr>");

        this.AddString("VOUCHER_CARD_ADD_CARD_NAME", WELVOLIA.CommonA.Misc.GetCardPlayerConceptName());
        this.AddCurrency("VOUCHER_CARD_ADD_CARD_DEPOSIT", CompanyA.card_deposit);
      }
      else
      {
        this.SetParameterValue("@VOUCHER_CARD_ADD_CARD", "");
      }

      //  Total payment amount
      if (WELVOLIA.CommonA.Misc.IsVoucherModeWinpotNewSeries())
      {
        // Winpot new series also subtracts company B's prize service charge and the custody
        // devolution: TotalPaid 100, TotalDevolution 10, service charge 3 and custody 2 give 85,
        // where the other branch gives 100 - 10 = 90.
        this.AddCurrency("VOUCHER_CARD_CASH_OUT_TOTAL_AMOUNT", CompanyA.TotalPaid - (CompanyA.TotalDevolution + CompanyB.ServiceChargeOnPrize + CompanyA.DevolutionCustody), SplitInformation.company_a.total_in_letters);
      }
      else
      {
        this.AddCurrency("VOUCHER_CARD_CASH_OUT_TOTAL_AMOUNT", CompanyA.TotalPaid - CompanyA.TotalDevolution, SplitInformation.company_a.total_in_letters);
      }

      String _parameter;
      // With rounding on, a row holding the @ROUNDING_NAME and @ROUNDING_VALUE tokens is inserted
      // and filled; otherwise the placeholder is emptied.
      if (CompanyA.RoundingEnabled)
      {
        _parameter = "";
        _parameter += "<tr>";
        _parameter += "<td align=\"left\"  width=\"70%\">@ROUNDING_NAME</td>";
        _parameter += "<td align=\"right\" width=\"30%\">@ROUNDING_VALUE</td>";
        _parameter += "</tr>";

        this.SetParameterValue("@VOUCHER_CARD_CASH_OUT_ROUNDING", _parameter);
        this.AddString("ROUNDING_NAME", Resource.String("STR_UC_CARD_BALANCE_ROUNDING") + ":");
        this.AddCurrency("ROUNDING_VALUE", CompanyA.TotalRounding);
      }
      else
      {
        this.SetParameterValue("@VOUCHER_CARD_CASH_OUT_ROUNDING", "");
      }

      String _points_cancelling;
      String _label;
      String _template = "";

      // Only when points were lost is a label/points row built, with a blank spacer row before and
      // after it; with no lost points, _template keeps its initial empty string and the
      // placeholder prints nothing.
      if (CompanyA.lost_balance.Points > 0)
      {
        String _value;

        _template = "";

        _template += "<tr>";
        _template += "  <td align=\"left\"  width=\"50%\" style=\"height: 16px\"></td>";
        _template += "  <td align=\"right\" width=\"50%\" style=\"height: 16px\"></td>";
        _template += "</tr>";
        _template += "<tr>";
        _template += "  <td align=\"left\"  width=\"50%\" style=\"height: 16px\">#LABEL_POINTS_CANCELED#</td>";
        _template += "  <td align=\"right\" width=\"50%\" style=\"height: 16px\">#POINTS#</td>";
        _template += "</tr>";
        _template += "<tr>";
        _template += "  <td align=\"left\"  width=\"50%\" style=\"height: 16px\"></td>";
        _template += "  <td align=\"right\" width=\"50%\" style=\"height: 16px\"></td>";
        _template += "</tr>";

        _label = Resource.String("STR_VOUCHER_CARD_ADD_POINTS_CANCELED");
        // The lost points go through the Points type so that type's ToString sets their printed
        // form.
        _value = ((Points)CompanyA.lost_balance.Points).ToString();

        _template = _template.Replace("#LABEL_POINTS_CANCELED#", _label);
        _template = _template.Replace("#POINTS#", _value);
      }

      _points_cancelling = _template;

      this.SetParameterValue("@VOUCHER_CARD_CASH_OUT_POINTS_CANCELED", _points_cancelling);

      Currency _balancePrevious;
      Currency _balanceFinal;

      // Previous balance leaves out lost promotions: BalanceBeforeCashOut 500, redeemable promo 50
      // and non-redeemable promo 30 give 420, and with TotalRedeemed 400 the final balance is 20.
      _balancePrevious = BalanceBeforeCashOut - CompanyA.lost_balance.Balance.PromoRedeemable - CompanyA.lost_balance.Balance.PromoNotRedeemable;

      _balanceFinal = _balancePrevious - CompanyA.TotalRedeemed;

      // The account id is zero-padded to at least six digits, so 42 prints as 000042.
      this.AddString("VOUCHER_CARD_ACCOUNT_ID", AccountId.ToString("000000"));
      this.AddCurrency("VOUCHER_CARD_CASH_OUT_PREVIOUS_BALANCE", _balancePrevious);
      this.AddCurrency("VOUCHER_CARD_CASH_OUT_TOTAL_CASH_OUT", CompanyA.TotalRedeemed);
      this.AddCurrency("VOUCHER_CARD_CASH_OUT_TAXES_VALUE", CompanyA.TotalTaxes);
      // A ticket payment with taxes off pays the bare prize; every other case pays the redeem
      // after taxes.
      if (IsTicketPayment)
      {
        if (IsApplyTaxes)
        {
          this.AddCurrency("VOUCHER_CARD_CASH_OUT_AMOUNT_TO_PAY", CompanyA.TotalRedeemAfterTaxes);
        }
        else
        {
          this.AddCurrency("VOUCHER_CARD_CASH_OUT_AMOUNT_TO_PAY", CompanyA.prize);
        }
      }
      else
      {
        this.AddCurrency("VOUCHER_CARD_CASH_OUT_AMOUNT_TO_PAY", CompanyA.TotalRedeemAfterTaxes);
      }

      this.AddCurrency("VOUCHER_CARD_CASH_OUT_FINAL_BALANCE", _balanceFinal);
      this.AddCurrency("VOUCHER_TOTAL_BEFORE_CASH_OUT", BalanceBeforeCashOut);
      // Promotion line: the negated total of company A's lost balance plus company B's devolution.
      this.AddCurrency("VOUCHER_PROMOTION", - CompanyA.lost_balance.Balance.TotalBalance + CompanyB.TotalDevolution);
      this.AddCurrency("VOUCHER_DEDUCTIONS", _totalServiceCharge);
      // ROUNDING_VALUE is written again here even when rounding is off and no rounding row was
      // inserted.
      this.AddCurrency("ROUNDING_VALUE", CompanyA.TotalRounding);
      this.AddCurrency("VOUCHER_TOTAL_DEVOLUTION", _totalDevolution);

      // Same rule as the amount to pay: a ticket payment with taxes off totals only the prize;
      // otherwise both companies' paid amounts are added.
      if (IsTicketPayment)
      {
        if (IsApplyTaxes)
        {
          this.AddCurrency("VOUCHER_CARD_CASH_OUT_TOTAL_PAID_AB", CompanyA.TotalPaid + CompanyB.TotalPaid, SplitInformation.company_a.total_in_letters);
        }
        else
        {
          this.AddCurrency("VOUCHER_CARD_CASH_OUT_TOTAL_PAID_AB", CompanyA.prize, SplitInformation.company_a.total_in_letters);
        }
      }
      else
      {
        this.AddCurrency("VOUCHER_CARD_CASH_OUT_TOTAL_PAID_AB", CompanyA.TotalPaid + CompanyB.TotalPaid, SplitInformation.company_a.total_in_letters);
      }

      // CompanyA money values to VoucherValidations table
      this.SetValue("CV_M01_BASE", CompanyA.prize);
      // The taxes are stored as the raw positive amounts, not the negated values printed above.
      this.SetValue("CV_M01_TAX1", CompanyA.tax1);
      this.SetValue("CV_M01_TAX2", CompanyA.tax2);
      this.SetValue("CV_M01_DEV", CompanyA.TotalDevolution);
      this.SetValue("CV_M01_FINAL", _balanceFinal);

      String _html_form;
      String _html_script;
      _html_form   = "";
      _html_script = "";

      // The payment order table and its barcode script are built only for a positive check
      // payment; otherwise both stay empty and the two placeholders below are cleared.
      if (CheckPayment > 0)
      {
        _template = "";
        _template += "<br />";
        _template += "<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" width=\"100%\">";
        _template += "  <tr>";
        _template += "    <td align=\"left\" width=\"50%\">#PAYMENT_ORDER_CASH_NAME#</td>";
        _template += "    <td align=\"right\" width=\"50%\">#PAYMENT_ORDER_CASH#</td>";
        _template += "  </tr>";
        _template += "  <tr>";
        _template += "    <td align=\"left\" width=\"50%\">#PAYMENT_ORDER_CHECK_NAME#</td>";
        _template += "    <td align=\"right\" width=\"50%\">#PAYMENT_ORDER_CHECK#</td>";
        _template += "  </tr>";
        // The code row is added only for a non-empty code with the option enabled; the identical
        // test below fills its tokens, so the two conditions must stay the same.
        if (CheckCode != String.Empty && WELVOLIA.CommonA.Misc.IsPaymentOrderCheckCodeEnabled())
        {
          _template += "  <tr>";
          _template += "    <td align=\"left\" width=\"50%\">#PAYMENT_ORDER_CODE_NAME#</td>";
          _template += "    <td align=\"right\" width=\"50%\">#PAYMENT_ORDER_CODE#</td>";
          _template += "  </tr>";
        }
        _template += "  <tr>";
        _template += "    <td colspan=\"2\" align=\"center\">";
        _template += "      <br />";
        _template += "      <div id='inputdata'/>";
        _template += "     </td>";
        _template += "  </tr>";
        _template += "</table>";

        _template = _template.Replace("#PAYMENT_ORDER_CASH_NAME#", Resource.String("STR_VOUCHER_PAY_CHECK_CASH"));
        _template = _template.Replace("#PAYMENT_ORDER_CASH#", CashPayment.ToString());
        _template = _template.Replace("#PAYMENT_ORDER_CHECK_NAME#", Resource.String("STR_VOUCHER_PAY_CHECK_CHECK"));
        _template = _template.Replace("#PAYMENT_ORDER_CHECK#", CheckPayment.ToString());
        if (CheckCode != String.Empty && WELVOLIA.CommonA.Misc.IsPaymentOrderCheckCodeEnabled())
        {
          _template = _template.Replace("#PAYMENT_ORDER_CODE_NAME#", Resource.String("STR_VOUCHER_PAY_CODE_CHECK"));
          _template = _template.Replace("#PAYMENT_ORDER_CODE#", WELVOLIA.CommonA.Misc.AddChunkSeparator(CheckCode, 20, '\n'));
        }

        _html_form = _template;

        _template = "";
        // The script draws BarCodeExternal as an int25 barcode into the div with id inputdata from
        // the form above, so it only works when that form is on the page.
        _template = "<script type='text/javascript'>$('#inputdata').barcode('#PAYMENT_BARCODE_ORDER_ID#', 'int25');</script>";

        _template = _template.Replace("#PAYMENT_BARCODE_ORDER_ID#", BarCodeExternal);

        _html_script = _template;
      }
      this.SetParameterValue("@VOUCHER_BARCODE_PAYMENT_CHECK", _html_script);
      this.SetParameterValue("@VOUCHER_AMOUNTS_PAYMENT_CHECK", _html_form);

      // This voucher never prints a withholding table or validation numbers.
      this.SetParameterValue("@TABLE_WITHHOLDING", String.Empty);
      this.SetParameterValue("@VALIDATION_NUMBERS", String.Empty);
      // The label for the prize service charge comes from the Cashier.ServiceCharge / Text general
      // parameter, with an empty default; the amount is printed negated.
      this.SetParameterValue("@STR_VOUCHER_CARD_ADD_SERVICE_CHARGE_ON_PRIZE", GeneralParam.GetString("Cashier.ServiceCharge", "Text", String.Empty));
      this.AddCurrency("VOUCHER_CARD_ADD_SERVICE_CHARGE_ON_PRIZE", CompanyB.ServiceChargeOnPrize * -1);
            // Chosen from the runtime type, so a derived voucher gets its own signature room.
            SetSignatureRoomByVoucherType(this.GetType());
    }
  }
}
