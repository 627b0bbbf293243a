/*
 * Builds the posting ("P") row of one invoice: the net price is computed from the gross price and
 * the configured VAT rate, negated, and written with a comma decimal separator. Account, budget,
 * site, department and service codes come from general parameters with defaults, and unset
 * properties become empty columns in ToCSV.
 */
using System;
using System.Text;

using WELVOLIA.Common.IFS.Interfaces;
using WELVOLIA.Common.IFS.Abstract;

namespace WELVOLIA.Common.IFS.Entities
{
    public class IFSInvoicesResult_TypeP : IFSResult, IIFSDataResult
    {
        public IFSInvoicesResult_TypeP(DateTime workingDay, Int32 payment_method, Decimal price, String invoice_type, String invoice_number) : base()
        {
            // Same number format as the item row, so 1234.5 formats as "1234,50".
            System.Globalization.CultureInfo GeneralCulture = new System.Globalization.CultureInfo("es", true);
            GeneralCulture.NumberFormat.NumberDecimalSeparator = ",";
            GeneralCulture.NumberFormat.NumberGroupSeparator = "";

            // Each code falls back to the default shown when the parameter is not configured.
            var budgetCode = GeneralParam.GetString("ExportFinancialReceptionFiles", "BudgetCode", "");
            var codeC = GeneralParam.GetString("ExportFinancialReceptionFiles", "ExternalSiteIdentifier", "1");
            var dptCode = GeneralParam.GetString("ExportFinancialReceptionFiles", "DptCode", "063");
            var serviceCode = GeneralParam.GetString("ExportFinancialReceptionFiles", "ServiceCode", "320");
            var invoiceAccount = GeneralParam.GetString("ExportFinancialReceptionFiles", "InvoiceAccount", "700000");
            decimal taxRate = GeneralParam.GetDecimal("ExportFinancialReceptionFiles", "IVA", 21);
            decimal priceWithoutVat = price / (1 + taxRate / 100);
            // The posting amount has the opposite sign of the item row: price 121 at 21% gives
            // "-100,00" here against "100,00" in the item row.
            priceWithoutVat = priceWithoutVat * (-1);
            LINE_TYPE = "P";
            INVOICE_NO = invoice_number;
            // This constructor sets row 1 and quantity 1 for each invoice it is given.
            ROW_ID = "1";
            CODE_A = invoiceAccount;
            CODE_B = budgetCode;
            CODE_C = codeC;
            CODE_D = dptCode;
            CODE_E = serviceCode;
            QUANTITY = "1";
            CURR_AMOUNT = priceWithoutVat.ToString("N2", GeneralCulture);
            DOM_AMOUNT = priceWithoutVat.ToString("N2", GeneralCulture);
            INVOICE_TYPE = invoice_type;
        }

        public string LINE_TYPE { get; set; }
        public string INVOICE_NO { get; set; }
        public string ITEM_ID { get; set; }
        public string ROW_ID { get; set; }
        public string CODE_A { get; set; }
        public string CODE_B { get; set; }
        public string CODE_C { get; set; }
        public string CODE_D { get; set; }
        public string CODE_E { get; set; }
        public string CODE_F { get; set; }
        public string CODE_G { get; set; }
        public string CODE_H { get; set; }
        public string CODE_I { get; set; }
        public string CODE_J { get; set; }
        public string QUANTITY { get; set; }
        public string CURR_AMOUNT { get; set; }
        public string DOM_AMOUNT { get; set; }
        public string AUTO_POSTING_PROC_CODE { get; set; }
        public string OPTIONAL_CODE { get; set; }
        public string TEXT { get; set; }
        public string PROJECT_ACTIVITY_ID { get; set; }
        public string INVOICE_TYPE { get; set; }
        public string PARALLEL_AMOUNT { get; set; }
    }
}
