/*
 * Fills the company A cash-out prize voucher template from the split's A and B redeem figures, the
 * account, the balance before cash-out and several flags. The constructor loads the template,
 * header and footer, then writes each placeholder in turn. Optional rows are handled in two ways.
 * Where a row applies, SetParameterValue injects an HTML fragment whose own placeholders the
 * following calls fill. Where it does not, the placeholder is set to an empty string so the row
 * disappears. Deductions and taxes are shown as negative amounts. The last step picks the
 * signature area by the voucher's runtime type.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common;

namespace WELVOLIA.Common
{
  [Serializable]
  public class VoucherCashOutPrize : Voucher
  {
    public VoucherCashOutPrize(string[] VoucherAccountInfo,
                               Int64 AccountId,
                               Currency BalanceBeforeCashOut,
                               TYPE_SPLITS SplitInformation,
                               TYPE_CASH_REDEEM CompanyA, TYPE_CASH_REDEEM CompanyB,
                               PrintMode Mode,
                               String BarCodeExternal,
                               Currency CashPayment,
                               Currency CheckPayment,
                               OperationCode OperationCode, SqlTransaction SQLTransaction,
                               Boolean IsChipsPurchaseWithCashOut,
                               Boolean IsApplyTaxes,
                               Boolean IsTicketPayment)
      : base(Mode, OperationCode, SQLTransaction)
    {
      Currency _tax1;
      Currency _tax2;
      Currency _tax3;
      String _str_value;

      _tax1 = 0;
      _tax2 = 0;
      _tax3 = 0;
      _str_value = String.Empty;

      // Template, header and footer all come from company A of the split, so company B figures
      // show up only as terms in sums below.
      LoadVoucher("Voucher.A.CashOutPrize");
      LoadHeader(SplitInformation.company_a.header);
      LoadFooter(SplitInformation.company_a.footer, SplitInformation.company_a.footer_dev);

      AddString("VOUCHER_SPLIT_NAME", SplitInformation.company_a.cash_out_voucher_title);

      VoucherSequenceId = SequenceId.PR;

      this.SetValue("CV_TYPE", (int)MsgEventType.MsgCashOut);
      this.SetValue("CV_ACCOUNT_ID", AccountId);

      this.LoadVoucherGeneralData(true);
      // This overwrites the caller's array in place, blanking its last line before it is printed.
      // The array must hold at least one element.
      VoucherAccountInfo.SetValue(String.Empty, VoucherAccountInfo.Length - 1);
      this.AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherAccountInfo);

      Currency _tax_custody_post_tax;
      if (IsApplyTaxes)
      {
        // Deductions are the negated sum of both A taxes and B's service charge; for example tax1
        // 10, tax2 5 and charge 2 give -17. Without taxes applied they are 0.
        _tax_custody_post_tax = -(CompanyA.tax1 + CompanyA.tax2 + CompanyB.service_charge);
      }
      else
      {
        _tax_custody_post_tax = 0;
      }

      Currency _total_devolution = (CompanyA.TotalDevolution + CompanyB.TotalDevolution);

      // Each tax is negated only when it is positive, otherwise it stays at the 0 set above; a
      // tax1 of 12.50 shows as -12.50.
      if (CompanyA.tax1 > 0)
      {
        _tax1 = CompanyA.tax1 * -1;
      }
      if (CompanyA.tax2 > 0)
      {
        _tax2 = CompanyA.tax2 * -1;
      }

      if (CompanyA.tax3 > 0)
      {
        _tax3 = CompanyA.tax3 * -1;
      }

      this.AddCurrency("VOUCHER_TOTAL_CASH_IN", CompanyA.total_cash_in);

      //Importe no redimible 
      if (OperationCode != OperationCode.PRIZE_PAYOUT_AND_RECHARGE)
      {
        // Prize payout with recharge always shows 0 here instead of the lost non-redeemable
        // promotion.
        AddCurrency("VOUCHER_CARD_CASH_OUT_NO_REDEEM", CompanyA.lost_balance.Balance.PromoNotRedeemable);
      }
      else
      {
        AddCurrency("VOUCHER_CARD_CASH_OUT_NO_REDEEM", 0);
      }

      // With the waiver on, the devolution line shows the negative deductions and no custody row
      // is built. With it off, it shows A's devolution, and a custody row appears only for the
      // custody type and chip-purchase combinations tested below.
      if (Tax.EnableTitoTaxWaiver(true))
      {
        AddCurrency("VOUCHER_CARD_CASH_OUT_DEVOLUTION", _tax_custody_post_tax);
      }
      else
      {
        AddCurrency("VOUCHER_CARD_CASH_OUT_DEVOLUTION", CompanyA.TotalDevolution);

        // Custody appears for TAX_PAYMENT always, for CHIPS_PROVISION only with a chip purchase,
        // and for OPERATION_VOUCHER only without one.
        if (TaxCustody.IsEnabled() && (TaxCustody.Type() == TaxCustody.TaxCustodyType.TAX_PAYMENT || (TaxCustody.Type() == TaxCustody.TaxCustodyType.CHIPS_PROVISION && IsChipsPurchaseWithCashOut) || (TaxCustody.Type() == TaxCustody.TaxCustodyType.OPERATION_VOUCHER && !IsChipsPurchaseWithCashOut)))
        {
          this.SetParameterValue("@VOUCHER_CARD_ADD_CUSTODY", "<tr><td align=\"left\"  width=\"50%\" style=\"height: 16px\">@VOUCHER_CARD_ADD_CUSTODY_NAME:</td><td align=\"right\" width=\"50%\" style=\"height: 16px\">@VOUCHER_CARD_ADD_CUSTODY_DEV</td></tr>");
          this.AddString("VOUCHER_CARD_ADD_CUSTODY_NAME", Misc.TaxCustodyRefundName());
          this.AddCurrency("VOUCHER_CARD_ADD_CUSTODY_DEV", CompanyA.DevolutionCustody);
        }
        else
        {
          this.SetParameterValue("@VOUCHER_CARD_ADD_CUSTODY", "");
        }
      }

      // Outside TITO mode the prize line is filled; in TITO mode it is not set here.
      if (!TITO.Utils.IsTitoMode())
      {
        AddCurrency("VOUCHER_CARD_CASH_OUT_PRIZE", CompanyA.prize);
      }

      // A tax label is shown whenever its percentage is non-zero, but its value below also
      // requires IsApplyTaxes, so a label can appear without an amount.
      this.AddStringIf("VOUCHER_CARD_CASH_OUT_TAX1_NAME", CompanyA.tax1_name + ":", CompanyA.tax1_pct != 0);
      this.AddStringIf("VOUCHER_CARD_CASH_OUT_TAX2_NAME", CompanyA.tax2_name + ":", CompanyA.tax2_pct != 0);

      // Third TAX
      this.AddStringIf("VOUCHER_CARD_CASH_OUT_TAX3_NAME", CompanyA.tax3_name + ":", CompanyA.tax3_pct != 0);

      this.AddCurrencyIf("VOUCHER_CARD_CASH_OUT_TAX1_VALUE", _tax1, CompanyA.tax1_pct != 0 && IsApplyTaxes);
      this.AddCurrencyIf("VOUCHER_CARD_CASH_OUT_TAX2_VALUE", _tax2, CompanyA.tax2_pct != 0 && IsApplyTaxes);
      this.AddCurrencyIf("VOUCHER_CARD_CASH_OUT_TAX3_VALUE", _tax3, CompanyA.tax3_pct != 0 && IsApplyTaxes);

      // HANDLE THE CARD DEPOSIT DEVOLUTION.
      if ((CompanyA.card_deposit != 0) && (!Misc.IsCardPlayerToCompanyB()))
      {
        this.SetParameterValue("@VOUCHER_CARD_ADD_CARD", "<tr><td align=\"left\"  width=\"50%\" style=\"height: 16px\">@VOUCHER_CARD_ADD_CARD_NAME:</td><td align=\"right\" width=\"50%\" style=\"height: 16px\">@VOUCHER_CARD_ADD_CARD_DEPOSIT</td></tr>");

        this.AddString("VOUCHER_CARD_ADD_CARD_NAME", Misc.GetCardPlayerConceptName());
        this.AddCurrency("VOUCHER_CARD_ADD_CARD_DEPOSIT", CompanyA.card_deposit);
      }

      else
      {
        this.SetParameterValue("@VOUCHER_CARD_ADD_CARD", "");
      }

      // The two modes differ in what is subtracted. With TotalPaid 100, devolution 10, B's service
      // charge 3 and custody 2, the first mode gives 85 and the second gives 90. Both pass the
      // split's text for writing the total in words.
      if (Misc.IsVoucherModeMelnolorNewSeries())
      {
        this.AddCurrency("VOUCHER_CARD_CASH_OUT_TOTAL_AMOUNT", CompanyA.TotalPaid - (CompanyA.TotalDevolution + CompanyB.ServiceChargeOnPrize + CompanyA.DevolutionCustody), SplitInformation.company_a.total_in_letters);
      }
      else
      {
        this.AddCurrency("VOUCHER_CARD_CASH_OUT_TOTAL_AMOUNT", CompanyA.TotalPaid - CompanyA.TotalDevolution, SplitInformation.company_a.total_in_letters);
      }

      //Redondeo del premio + impuestos si procede
      StringBuilder _sb_rounding;
      if (CompanyA.RoundingEnabled)
      {
        _sb_rounding = new StringBuilder();
        _sb_rounding.AppendLine("<tr>");
        _sb_rounding.AppendLine("<td align=\"left\"  width=\"70%\">@ROUNDING_NAME</td>");
        _sb_rounding.AppendLine("<td align=\"right\" width=\"30%\">@ROUNDING_VALUE</td>");
        _sb_rounding.AppendLine("</tr>");

        this.SetParameterValue("@VOUCHER_CARD_CASH_OUT_ROUNDING", _sb_rounding.ToString());

        this.AddString("ROUNDING_NAME", Resource.String("STR_UC_CARD_BALANCE_ROUNDING") + ":");
        this.AddCurrency("ROUNDING_VALUE", CompanyA.TotalRounding);
      }
      else
      {
        this.SetParameterValue("@VOUCHER_CARD_CASH_OUT_ROUNDING", "");
      }

      StringBuilder _line_points;
      _line_points = new StringBuilder();
      // The points block is built only for positive lost points. It is a blank row, a label and
      // points row, and another blank row. For zero or negative points the empty builder clears
      // the placeholder at the next SetParameterValue.
      if (CompanyA.lost_balance.Points > 0)
      {
        _line_points.AppendLine("<tr>");
        _line_points.AppendLine("  <td align=\"left\"  width=\"50%\" style=\"height: 16px\"></td>");
        _line_points.AppendLine("  <td align=\"right\" width=\"50%\" style=\"height: 16px\"></td>");
        _line_points.AppendLine("</tr>");
        _line_points.AppendLine("<tr>");
        _line_points.AppendLine("  <td align=\"left\"  width=\"50%\" style=\"height: 16px\">#LABEL_POINTS_CANCELED#</td>");
        _line_points.AppendLine("  <td align=\"right\" width=\"50%\" style=\"height: 16px\">#POINTS#</td>");
        _line_points.AppendLine("</tr>");
        _line_points.AppendLine("<tr>");
        _line_points.AppendLine("  <td align=\"left\"  width=\"50%\" style=\"height: 16px\"></td>");
        _line_points.AppendLine("  <td align=\"right\" width=\"50%\" style=\"height: 16px\"></td>");
        _line_points.AppendLine("</tr>");

        String _texto_recarga;
        _texto_recarga = Resource.String("STR_VOUCHER_CARD_ADD_POINTS_CANCELED");

        _line_points = _line_points.Replace("#LABEL_POINTS_CANCELED#", _texto_recarga);
        _line_points = _line_points.Replace("#POINTS#", ((Points)CompanyA.lost_balance.Points).ToString());
      }

      this.SetParameterValue("@VOUCHER_CARD_CASH_OUT_POINTS_CANCELED", _line_points.ToString());

      Currency _previous_balance;
      Currency _final_balance;
      // Lost promotional balance is excluded before showing the previous balance. A balance of 200
      // with 30 redeemable and 20 non-redeemable promo lost gives 150, and redeeming 120 leaves a
      // final balance of 30.
      _previous_balance = BalanceBeforeCashOut - CompanyA.lost_balance.Balance.PromoRedeemable - CompanyA.lost_balance.Balance.PromoNotRedeemable;
      _final_balance = _previous_balance - CompanyA.TotalRedeemed;

      // The "000000" format pads to six digits, so 42 becomes 000042. Longer ids keep all their
      // digits.
      this.AddString("VOUCHER_CARD_ACCOUNT_ID", AccountId.ToString("000000"));

      this.AddCurrency("VOUCHER_CARD_CASH_OUT_PREVIOUS_BALANCE", _previous_balance);
      this.AddCurrency("VOUCHER_CARD_CASH_OUT_TOTAL_CASH_OUT", CompanyA.TotalRedeemed);
      this.AddCurrency("VOUCHER_CARD_CASH_OUT_TAXES_VALUE", CompanyA.TotalTaxes);


      // Only a ticket payment without taxes shows the bare prize. Every other case shows the
      // after-tax redeemed amount.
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

      this.AddCurrency("VOUCHER_CARD_CASH_OUT_FINAL_BALANCE", _final_balance);
      this.AddCurrency("VOUCHER_TOTAL_BEFORE_CASH_OUT", BalanceBeforeCashOut);
      // The promotion figure is the lost total balance negated, plus B's devolution.
      this.AddCurrency("VOUCHER_PROMOTION", -(CompanyA.lost_balance.Balance.TotalBalance) + CompanyB.TotalDevolution);
      this.AddCurrency("VOUCHER_DEDUCTIONS", _tax_custody_post_tax);
      this.AddCurrency("ROUNDING_VALUE", CompanyA.TotalRounding);

      this.AddCurrency("VOUCHER_TOTAL_DEVOLUTION", _total_devolution);

      // The same ticket-without-taxes case shows the prize here. Otherwise A and B paid amounts
      // are summed.
      if (IsTicketPayment)
      {
        if (IsApplyTaxes)
        {
          this.AddCurrency("VOUCHER_CARD_CASH_OUT_TOTAL_PAID_AB", (CompanyA.TotalPaid + CompanyB.TotalPaid), SplitInformation.company_a.total_in_letters);
        }
        else
        {
          this.AddCurrency("VOUCHER_CARD_CASH_OUT_TOTAL_PAID_AB", CompanyA.prize, SplitInformation.company_a.total_in_letters);
        }
      }
      else
      {
        this.AddCurrency("VOUCHER_CARD_CASH_OUT_TOTAL_PAID_AB", (CompanyA.TotalPaid + CompanyB.TotalPaid), SplitInformation.company_a.total_in_letters);
      }

      // These values go through SetValue like CV_TYPE and CV_ACCOUNT_ID above, not through the Add
      // methods that fill displayed placeholders.
      this.SetValue("CV_M01_BASE", CompanyA.prize);
      this.SetValue("CV_M01_TAX1", CompanyA.tax1);
      this.SetValue("CV_M01_TAX2", CompanyA.tax2);
      this.SetValue("CV_M01_DEV", CompanyA.TotalDevolution);
      this.SetValue("CV_M01_FINAL", _final_balance);

      // Amounts paid by check
      StringBuilder _sb_amounts;
      _sb_amounts = new StringBuilder();

      // Both check-payment placeholders are cleared unless some amount is paid by check. In that
      // case _str_value keeps the String.Empty it was given at the start.
      if (CheckPayment > 0)
      {
        _sb_amounts.AppendLine("<br />");
        _sb_amounts.AppendLine("<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" width=\"100%\">");
        _sb_amounts.AppendLine("  <tr>");
        _sb_amounts.AppendLine("    <td align=\"left\" width=\"50%\">#PAYMENT_ORDER_CASH_NAME#</td>");
        _sb_amounts.AppendLine("    <td align=\"right\" width=\"50%\">#PAYMENT_ORDER_CASH#</td>");
        _sb_amounts.AppendLine("  </tr>");
        _sb_amounts.AppendLine("  <tr>");
        _sb_amounts.AppendLine("    <td align=\"left\" width=\"50%\">#PAYMENT_ORDER_CHECK_NAME#</td>");
        _sb_amounts.AppendLine("    <td align=\"right\" width=\"50%\">#PAYMENT_ORDER_CHECK#</td>");
        _sb_amounts.AppendLine("  </tr>");

        //Barcode
        _sb_amounts.AppendLine("  <tr>");
        _sb_amounts.AppendLine("    <td colspan=\"2\" align=\"center\">");
        _sb_amounts.AppendLine("      <br />");
        _sb_amounts.AppendLine("      <div id='inputdata'/>");
        _sb_amounts.AppendLine("     </td>");
        _sb_amounts.AppendLine("  </tr>");

        _sb_amounts.AppendLine("</table>");

        _sb_amounts = _sb_amounts.Replace("#PAYMENT_ORDER_CASH_NAME#", Resource.String("STR_VOUCHER_PAY_CHECK_CASH"));
        _sb_amounts = _sb_amounts.Replace("#PAYMENT_ORDER_CASH#", CashPayment.ToString());

        _sb_amounts = _sb_amounts.Replace("#PAYMENT_ORDER_CHECK_NAME#", Resource.String("STR_VOUCHER_PAY_CHECK_CHECK"));
        _sb_amounts = _sb_amounts.Replace("#PAYMENT_ORDER_CHECK#", CheckPayment.ToString());

        // The script draws BarCodeExternal in 'int25' format into the inputdata div created in the
        // table above, so the two fragments only work together.
        _str_value = "<script type='text/javascript'>$('#inputdata').barcode('#PAYMENT_BARCODE_ORDER_ID#', 'int25');</script>";
        _str_value = _str_value.Replace("#PAYMENT_BARCODE_ORDER_ID#", BarCodeExternal);

      }
      this.SetParameterValue("@VOUCHER_BARCODE_PAYMENT_CHECK", _str_value);
      this.SetParameterValue("@VOUCHER_AMOUNTS_PAYMENT_CHECK", _sb_amounts.ToString());


      // Withholding and validation sections are always cleared on this voucher.
      this.SetParameterValue("@TABLE_WITHHOLDING", string.Empty);
      this.SetParameterValue("@VALIDATION_NUMBERS", string.Empty);
      // The service charge label comes from the Cashier.ServiceCharge Text general parameter,
      // defaulting to empty. Its amount is shown negated like the other deductions.
      this.SetParameterValue("@STR_VOUCHER_CARD_ADD_SERVICE_CHARGE_ON_PRIZE", GeneralParam.GetString("Cashier.ServiceCharge", "Text", string.Empty));
      this.AddCurrency("VOUCHER_CARD_ADD_SERVICE_CHARGE_ON_PRIZE", CompanyB.ServiceChargeOnPrize * -1);


      SetSignatureRoomByVoucherType(this.GetType());
    }

  }
}
