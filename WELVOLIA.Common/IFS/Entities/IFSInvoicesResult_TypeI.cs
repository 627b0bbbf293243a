/*
 * Builds the item ("I") row of one invoice: it splits the gross price into net amount and VAT
 * using the configured rate and writes both with a comma as decimal separator. The VAT code comes
 * from GetIvaType, and unset properties become empty columns in ToCSV.
 */
using System;
using WELVOLIA.Common.IFS.Interfaces;
using WELVOLIA.Common.IFS.Abstract;

namespace WELVOLIA.Common.IFS.Entities
{
    public class IFSInvoicesResult_TypeI : IFSResult, IIFSDataResult
    {
        public IFSInvoicesResult_TypeI(DateTime workingDay, Int32 payment_method, Decimal price, String invoice_type, String invoice_number) : base()
        {
            // Spanish culture with comma decimals and no grouping, so 1234.5 formats as "1234,50"
            // under N2.
            System.Globalization.CultureInfo GeneralCulture = new System.Globalization.CultureInfo("es", true);
            GeneralCulture.NumberFormat.NumberDecimalSeparator = ",";
            GeneralCulture.NumberFormat.NumberGroupSeparator = "";

            // The rate is a percentage read from general parameters, 21 when not configured.
            decimal taxRate = GeneralParam.GetDecimal("ExportFinancialReceptionFiles", "IVA", 21);
            string vatType = GetIvaType(payment_method, invoice_type);
            // price includes VAT: with price 121 and rate 21, 121 / 1.21 gives net "100,00" and
            // VAT "21,00".
            decimal priceWithoutVat = price / (1 + taxRate / 100);

            LINE_TYPE = "I";
            INVOICE_NO = invoice_number;
            VAT_CODE = vatType;
            // Currency and domestic amounts carry the same value, each rounded to two decimals on
            // its own.
            NET_CURR_AMOUNT = priceWithoutVat.ToString("N2", GeneralCulture);
            NET_DOM_AMOUNT = priceWithoutVat.ToString("N2", GeneralCulture);
            VAT_CURR_AMOUNT = (price - priceWithoutVat).ToString("N2", GeneralCulture);
            VAT_DOM_AMOUNT = (price - priceWithoutVat).ToString("N2", GeneralCulture);
            DELIV_TYPE_ID = "TQ";
            INVOICE_TYPE = invoice_type;
        }

        public string LINE_TYPE { get; set; }
        public string INVOICE_NO { get; set; }
        public string ITEM_ID { get; set; }
        public string VAT_CODE { get; set; }
        public string NET_CURR_AMOUNT { get; set; }
        public string NET_DOM_AMOUNT { get; set; }
        public string VAT_CURR_AMOUNT { get; set; }
        public string VAT_DOM_AMOUNT { get; set; }
        public string REFERENCE { get; set; }
        public string DELIV_TYPE_ID { get; set; }
        public string SERIES_REFERENCE { get; set; }
        public string NUMBER_REFERENCE { get; set; }
        public string MAN_TAX_LIABILITY_DATE { get; set; }
        public string INVOICE_TYPE { get; set; }
        public string VAT_PARALLEL_AMOUNT { get; set; }
        public string NET_PARALLEL_AMOUNT { get; set; }
        public string INCOME_TYPE_ID { get; set; }
        public string CORRECTION_REASON_ID { get; set; }
        public string CORRECTION_REASON { get; set; }
    }
}
