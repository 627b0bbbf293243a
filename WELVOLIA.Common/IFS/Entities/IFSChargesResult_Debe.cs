/*
 * Builds one debit-side line of a charge entry for the financial export from a working day, a
 * payment method, an amount and an invoice reference. The constructor does all the work. It picks
 * the debit account by payment method, formats the amount into both the currency and base debit
 * fields, and sets fixed voucher values; every property it does not assign stays null. Payment
 * methods 2 and 3 also receive four analysis codes. IFSGroupData creates each of these next to an
 * IFSChargesResult_Haber built from the same arguments, so the two lines carry equal amounts.
 */
using System;
using System.Globalization;
using WELVOLIA.Common.IFS.Abstract;
using WELVOLIA.Common.IFS.Interfaces;

namespace WELVOLIA.Common.IFS.Entities
{
  public class IFSChargesResult_Debe : IFSResult, IIFSDataResult
  {
    public IFSChargesResult_Debe(DateTime workingDay, Int32 payment_method, Decimal price, String invoice_type, String invoice_number)
    {
      // A culture created with new CultureInfo is writable, so its separators can be changed here.
      // With comma decimals and no grouping, N2 turns 1234.5 into "1234,50" and -12.34 into
      // "-12,34".
      CultureInfo culture = new CultureInfo("es");
      culture.NumberFormat.NumberDecimalSeparator = ",";
      culture.NumberFormat.NumberGroupSeparator = "";

      string debit_cash_account_code = string.Empty;

      // Methods 0 and 1 read DebitCashAccount with "570110" passed as the default; every other
      // method, including 2 and 3, reads DebitFreeAccount with "627000".
      if (payment_method == 0 || payment_method == 1)
      {
        debit_cash_account_code = GeneralParam.GetString("ExportFinancialReceptionFiles", "DebitCashAccount", "570110");
      }
      else
      {
        debit_cash_account_code = GeneralParam.GetString("ExportFinancialReceptionFiles", "DebitFreeAccount", "627000");
      }
      
      Decimal iva = GeneralParam.GetDecimal("ExportFinancialReceptionFiles", "IVA", 21);
      // Both values are read for every payment method but are only copied into CODE_B and CODE_C
      // in the branch below.
      String budgetCode = GeneralParam.GetString("ExportFinancialReceptionFiles", "BudgetCode", String.Empty);
      String externalSiteIdentifier = GeneralParam.GetString("ExportFinancialReceptionFiles", "ExternalSiteIdentifier", "1");

      this.VOUCHER_NO = "1";
      this.ACCOUNTING_YEAR = workingDay.Year.ToString();
      this.ACCOUNT = debit_cash_account_code;
      this.CURRENCY_CODE = "EUR";
      this.CURRENCY_DEBIT_AMOUNT = price.ToString("N2", culture);
      this.DEBIT_AMOUNT = price.ToString("N2", culture);
      // Joins type and number with a slash, e.g. "RECEF" and "1001-1020" give "RECEF/1001-1020".
      this.TEXT = invoice_type + "/" + invoice_number;
      // No format provider is passed, so the "/" placeholder takes the current thread culture's
      // date separator, not one from the local culture object.
      this.TRANSACTION_DATE = workingDay.ToString("dd/MM/yyyy");
      this.LOAD_GROUP_ITEM = "1";
      this.VOUCHER_TYPE = "RIR";

      // Only methods 2 and 3 get these codes; for methods 0, 1 and any other value CODE_B to
      // CODE_E stay null.
      if (payment_method == 2 || payment_method == 3)
      {
        this.CODE_B = budgetCode;
        this.CODE_C = externalSiteIdentifier;
        this.CODE_D = "063";
        this.CODE_E = "320";
      }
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
