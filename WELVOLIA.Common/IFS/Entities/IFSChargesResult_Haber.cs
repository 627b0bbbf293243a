/*
 * Builds the credit-side line that mirrors an IFSChargesResult_Debe for the same working day,
 * amount and invoice reference. Unlike the debit line, it posts to the single CreditAccount
 * whatever the payment method, fills only the credit amount fields and never sets the analysis
 * codes. All assignments happen in the constructor, and unassigned properties stay null. Because
 * IFSGroupData passes both sides the same price, the pair carries equal debit and credit amounts.
 */
using System;
using System.Globalization;
using WELVOLIA.Common.IFS.Abstract;
using WELVOLIA.Common.IFS.Interfaces;

namespace WELVOLIA.Common.IFS.Entities
{
  public class IFSChargesResult_Haber : IFSResult, IIFSDataResult
  {
    public IFSChargesResult_Haber(DateTime workingDay, Int32 payment_method, Decimal price, String invoice_type, String invoice_number)
    {
      // Each instance builds its own culture with a comma decimal separator and no group
      // separator, so N2 renders 2500 as "2500,00" rather than a grouped form.
      CultureInfo culture = new CultureInfo("es");
      culture.NumberFormat.NumberDecimalSeparator = ",";
      culture.NumberFormat.NumberGroupSeparator = "";

      // One account serves all payment methods, read with "570109" passed as the default; the
      // debit side chooses between two accounts instead.
      String credit_account_code = GeneralParam.GetString("ExportFinancialReceptionFiles", "CreditAccount", "570109");
      Decimal iva = GeneralParam.GetDecimal("ExportFinancialReceptionFiles", "IVA", 21);

      this.VOUCHER_NO = "1";
      this.ACCOUNTING_YEAR = workingDay.Year.ToString();
      this.ACCOUNT = credit_account_code;
      this.CURRENCY_CODE = "EUR";
      // Negative prices from cancellations keep their sign, so -12.34 becomes "-12,34" in both
      // credit fields.
      this.CURRENCY_CREDIT_AMOUNT = price.ToString("N2", culture);
      this.CREDIT_AMOUNT = price.ToString("N2", culture);
      // Same text as the debit line built from identical arguments, which keeps the pair matched
      // by reference.
      this.TEXT = invoice_type + "/" + invoice_number;
      // Day, month and year are zero-padded; the separator comes from the current thread culture
      // because no provider is given.
      this.TRANSACTION_DATE = workingDay.ToString("dd/MM/yyyy");
      this.LOAD_GROUP_ITEM = "1";
      // Voucher number, load group item and voucher type are fixed values shared with the debit
      // line.
      this.VOUCHER_TYPE = "RIR";
    }

    public string VOUCHER_NO
    {
      get;
      set;
    }

    public string ACCOUNTING_YEAR
    {
      get;
      set;
    }

    public string ACCOUNT
    {
      get;
      set;
    }

    public string CODE_B
    {
      get;
      set;
    }

    public string CODE_C
    {
      get;
      set;
    }

    public string CODE_D
    {
      get;
      set;
    }

    public string CODE_E
    {
      get;
      set;
    }

    public string CODE_F
    {
      get;
      set;
    }

    public string CODE_G
    {
      get;
      set;
    }

    public string CODE_H
    {
      get;
      set;
    }

    public string CODE_I
    {
      get;
      set;
    }

    public string CODE_J
    {
      get;
      set;
    }

    public string CURRENCY_CODE
    {
      get;
      set;
    }

    public string CURRENCY_DEBIT_AMOUNT
    {
      get;
      set;
    }

    public string CURRENCY_CREDIT_AMOUNT
    {
      get;
      set;
    }

    public string CURRENCY_AMOUNT
    {
      get;
      set;
    }

    public string DEBIT_AMOUNT
    {
      get;
      set;
    }

    public string CREDIT_AMOUNT
    {
      get;
      set;
    }

    public string AMOUNT
    {
      get;
      set;
    }

    public string QUANTITY
    {
      get;
      set;
    }

    public string PROCESS_CODE
    {
      get;
      set;
    }

    public string DELIVERY_TYPE_ID
    {
      get;
      set;
    }

    public string TAX_CODE
    {
      get;
      set;
    }

    public string PROJECT_ACTIVITY_SEQ_NO
    {
      get;
      set;
    }

    public string TEXT
    {
      get;
      set;
    }

    public string PARTY_TYPE_ID
    {
      get;
      set;
    }

    public string REFERENCE_NUMBER
    {
      get;
      set;
    }

    public string REFERENCE_SERIE
    {
      get;
      set;
    }

    public string TRANS_CODE
    {
      get;
      set;
    }

    public string THIRD_CURRENCY_DEBIT_AMOUNT
    {
      get;
      set;
    }

    public string THIRD_CURRENCY_CREDIT_AMOUNT
    {
      get;
      set;
    }

    public string TRANSACTION_DATE
    {
      get;
      set;
    }

    public string LOAD_GROUP_ITEM
    {
      get;
      set;
    }

    public string TAX_DIRECTION
    {
      get;
      set;
    }

    public string TAX_AMOUNT
    {
      get;
      set;
    }

    public string CURRENCY_TAX_AMOUNT
    {
      get;
      set;
    }

    public string VOUCHER_TYPE
    {
      get;
      set;
    }

    public string EVENT_DATE
    {
      get;
      set;
    }

    public string RETROACTIVE_DATE
    {
      get;
      set;
    }

    public string TRANSACTION_REASON
    {
      get;
      set;
    }

    public string THIRD_CURRENCY_AMOUNT
    {
      get;
      set;
    }

    public string THIRD_CURRENCY_TAX_AMOUNT
    {
      get;
      set;
    }

    public string CURRENCY_RATE_TYPE
    {
      get;
      set;
    }

    public string PARALLEL_CURR_RATE_TYPE
    {
      get;
      set;
    }
  }
}
