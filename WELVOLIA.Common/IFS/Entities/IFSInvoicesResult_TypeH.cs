/*
 * Builds the header ("H") row of one invoice for the export file. The constructor maps the payment
 * method to a payment code and fills the invoice number, type, dates and fixed values; every other
 * property stays null and becomes an empty column when ToCSV writes the row.
 */
using System;
using WELVOLIA.Common.IFS.Interfaces;
using WELVOLIA.Common.IFS.Abstract;

namespace WELVOLIA.Common.IFS.Entities
{
    public class IFSInvoicesResult_TypeH : IFSResult, IIFSDataResult
    {
        public IFSInvoicesResult_TypeH(DateTime workingDay, Int32 payment_method, Decimal price, String invoice_type, String invoice_number) : base()
        {
            string way_pay_id = string.Empty; /* para payment_method lo mapeamos. EF == 0, TD == 1, IN */
            // Payment method 0 gives EF, 1 gives TD, and every other value, such as 2 or -1, gives
            // IN.
            if (payment_method == 0) { way_pay_id = "EF"; }
            else if (payment_method == 1) { way_pay_id = "TD"; }
            else { way_pay_id = "IN"; }

            LINE_TYPE = "H";
            IDENTITY = "CR";
            INVOICE_NO = invoice_number;
            // The '/' in a custom date format is the current culture's date separator, so these
            // four dates follow the machine's culture.
            TRANSACTION_DATE = workingDay.ToString("dd/MM/yyyy");
            INVOICE_TYPE = invoice_type;
            INVOICE_DATE = workingDay.ToString("dd/MM/yyyy");
            PAY_TERM_ID = "0";
            CURRENCY = "EUR";
            VOUCHER_TYPE = "IR";
            // Type and number joined by a slash, e.g. REC1 and 123 give "REC1/123".
            TEXT = invoice_type + "/" + invoice_number;
            PAY_TERM_BASE_DATE = workingDay.ToString("dd/MM/yyyy");
            WAY_PAY_ID = way_pay_id;
            DELIVERY_DATE = workingDay.ToString("dd/MM/yyyy");
            DELIVERY_ADDRESS_ID = "PRINCIPAL";
            AFFECT_LINE_POSTINGS = "TRUE";
        }

        /// <summary>
        /// Each property is one CSV column in declaration order; those the constructor leaves
        /// unset, such as DUE_DATE or CURR_RATE, come out as empty fields.
        /// </summary>
        public string LINE_TYPE { get; set; }
        public string IDENTITY { get; set; }
        public string INVOICE_NO { get; set; }
        public string TRANSACTION_DATE { get; set; }
        public string INVOICE_TYPE { get; set; }
        public string INVOICE_DATE { get; set; }
        public string DUE_DATE { get; set; }
        public string PAY_TERM_ID { get; set; }
        public string CURRENCY { get; set; }
        public string CURR_RATE { get; set; }
        public string VOUCHER_TYPE { get; set; }
        public string VOUCHER_NO { get; set; }
        public string TEXT { get; set; }
        public string DIV_FACTOR { get; set; }
        public string CREATORS_REFERENCE { get; set; }
        public string NCF_REFERENCE { get; set; }
        public string PRE_ACC_CODE_B { get; set; }
        public string PRE_ACC_CODE_C { get; set; }
        public string PRE_ACC_CODE_D { get; set; }
        public string PRE_ACC_CODE_E { get; set; }
        public string PRE_ACC_CODE_F { get; set; }
        public string PRE_ACC_CODE_G { get; set; }
        public string PRE_ACC_CODE_H { get; set; }
        public string PRE_ACC_CODE_I { get; set; }
        public string PRE_ACC_CODE_J { get; set; }
        public string PRE_PROJECT_ACTIVITY_ID { get; set; }
        public string BRANCH { get; set; }
        public string DISCOUNT_DATE1 { get; set; }
        public string DISCOUNT_PERC1 { get; set; }
        public string DISCOUNT_CURRAMOUNT1 { get; set; }
        public string DISCOUNT_DOMAMOUNT1 { get; set; }
        public string DISCOUNT_DATE2 { get; set; }
        public string DISCOUNT_PERC2 { get; set; }
        public string DISCOUNT_CURRAMOUNT2 { get; set; }
        public string DISCOUNT_DOMAMOUNT2 { get; set; }
        public string DISCOUNT_DATE3 { get; set; }
        public string DISCOUNT_PERC3 { get; set; }
        public string DISCOUNT_CURRAMOUNT3 { get; set; }
        public string DISCOUNT_DOMAMOUNT3 { get; set; }
        public string PAY_TERM_BASE_DATE { get; set; }
        public string ADVANCE_INVOICE { get; set; }
        public string SERIES_REFERENCE { get; set; }
        public string NUMBER_REFERENCE { get; set; }
        public string WAY_PAY_ID { get; set; }
        public string PAYMENT_ADDRESS_ID { get; set; }
        public string OTHER_PAYER { get; set; }
        public string DELIVERY_DATE { get; set; }
        public string DELIVERY_ADDRESS_ID { get; set; }
        public string CUSTOMER_REFERENCE { get; set; }
        public string AFFECT_LINE_POSTINGS { get; set; }
        public string PROJECT_ID { get; set; }
        public string REMINDER_TEMPLATE { get; set; }
        public string INTEREST_TEMPLATE { get; set; }
        public string ADDITIONAL_REFERENCE { get; set; }
        public string PARALLEL_CURR_RATE { get; set; }
        public string PARALLEL_DIV_FACTOR { get; set; }
        public string INVOICE_ADDRESS_ID { get; set; }
        public string CORRECTION_REASON_ID { get; set; }
        public string CORRECTION_REASON { get; set; }
    }
}
