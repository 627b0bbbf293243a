/*
 * Builds the tax-custody voucher. The constructor loads the "VoucherTaxCustody" template and then
 * fills it from the first company of the given splits. The filling step sets the movement type and
 * the tax-custody sequence, applies that company's header and footers, and loads the general data.
 * It then adds the account lines, the split name, the concept and the custody amount. A total
 * block is added unless the company hides totals.
 */
using System;
using System.Data.SqlClient;
using Bralavia.Enums;

namespace WELVOLIA.Common
{
  public class VoucherTaxCustody : WELVOLIA.CommonA.Voucher
   {
     #region Constructors

     /// <summary>
     /// Convenience overload that delegates with an operation id of 0.
     /// </summary>
     public VoucherTaxCustody(String[] VoucherAccountInfo
                              , TYPE_SPLITS Splits
                              , Currency TaxCustody
                              , PrintMode Mode
                              , SqlTransaction Trx)
       : this(0, VoucherAccountInfo, Splits, TaxCustody, Mode, Trx)
     {}
     public VoucherTaxCustody(Int64 OperationId
                              , String[] VoucherAccountInfo
                              , TYPE_SPLITS Splits
                              , Currency TaxCustody
                              , PrintMode Mode
                              , SqlTransaction Trx)
       : base(OperationId, Mode, Trx)
     {
       this.LoadVoucher("VoucherTaxCustody");

       LoadVoucherResources(VoucherAccountInfo, Splits, TaxCustody);
     }

     #endregion

     #region Private functions

     private void LoadVoucherResources(string[] VoucherAccountInfo
                                       , TYPE_SPLITS Splits
                                       , Currency TaxCustody)
     {
       // Cashier Voucher Type
       SetValue("CV_TYPE", (Int32)CASHIER_MOVEMENT.TAX_PROVISIONS);

       // Uses the fixed tax-custody sequence.
       VoucherSequenceId = SequenceId.TaxCustodySequenceId;

       LoadHeader(Splits.company_a.header);
       // The company's footer and cash-in footer are the two LoadFooter arguments.
       this.LoadFooter(Splits.company_a.footer, Splits.company_a.footer_cashin);
       this.LoadVoucherGeneralData(true);

       this.AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherAccountInfo);

       this.AddString("VOUCHER_SPLIT_NAME", WELVOLIA.CommonA.Misc.TaxCustodyName());
       this.AddString("VOUCHER_CONCEPT", WELVOLIA.CommonA.Misc.TaxCustodyConcept());
       this.AddCurrency("VOUCHER_CARD_ADD_AMOUNT_TO_ADD", TaxCustody);

       Boolean _hide_total;
       Boolean _total_in_letters;
       // Only company_a settings are read, for both hiding the total and printing it in letters.
       _hide_total = Splits.company_a.hide_total;
       _total_in_letters = Splits.company_a.total_in_letters;
       if (_hide_total)
       {
         // With hide_total set, the whole total block is replaced by an empty string.
         SetParameterValue("@VOUCHER_CARD_ADD_TEXT_TOTAL_AMOUNT", "");
       }
       else
       {
         // The inserted table carries the @VOUCHER_CARD_ADD_TOTAL_AMOUNT placeholder, which the
         // AddCurrency call right after fills with the same custody amount. total_in_letters is
         // passed through to that call.
         SetParameterValue("@VOUCHER_CARD_ADD_TEXT_TOTAL_AMOUNT"
                          , "<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\">" +
                            "<tr><td align=\"center\">TOTAL</td></tr>" +
                            "<tr><td align=\"center\"><B>@VOUCHER_CARD_ADD_TOTAL_AMOUNT</B></td></tr>" +
                            "</table><hr noshade size=\"4\">");
         this.AddCurrency("VOUCHER_CARD_ADD_TOTAL_AMOUNT", TaxCustody, _total_in_letters);
       }
     }
     #endregion

  }
}
