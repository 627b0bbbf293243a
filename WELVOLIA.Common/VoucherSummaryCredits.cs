/*
 * Builds the summary-of-credits voucher. Both constructors load the "VoucherSummaryCredits"
 * template and pass the amounts to LoadVoucherResources. That method sets the voucher type and
 * sequence, header, footer and account lines. It then fills each concept placeholder with an HTML
 * table row or an empty string. The optional total is the sum of the concepts after the draw
 * participation has been negated and an unprinted coupon amount zeroed, so what is summed is what
 * is shown.
 */
using System;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  public class VoucherSummaryCredits : WELVOLIA.CommonA.Voucher
  {
    /// <summary>
    /// Chains to the full constructor with OperationId 0.
    /// </summary>
    public VoucherSummaryCredits(String[] VoucherAccountInfo,
                                        TYPE_SPLITS Splits,
                                        Currency CustomerCredits,
                                        Currency ParticipationDraw,
                                        Currency CustomerCreditsOthers,
                                        Currency CouponPromo,
                                        PrintMode Mode,
                                        SqlTransaction Trx)

      : this(0, VoucherAccountInfo, Splits, CustomerCredits, ParticipationDraw, CustomerCreditsOthers, CouponPromo, Mode, Trx)
    {
    }

    /// <summary>
    /// Unlike the cash-out vouchers, the base constructor gets no operation code here, only the id,
    /// print mode and transaction.
    /// </summary>
    public VoucherSummaryCredits(Int64 OperationId,   
                                        String[] VoucherAccountInfo,   
                                        TYPE_SPLITS Splits,
                                        Currency CustomerCredits,
                                        Currency ParticipationDraw,
                                        Currency CustomerCreditsOthers,
                                        Currency CouponPromo,
                                        PrintMode Mode,
                                        SqlTransaction Trx)

      : base(OperationId, Mode, Trx)
    {
      this.LoadVoucher("VoucherSummaryCredits");

      // The template must already be loaded before the resources that fill its tokens and
      // placeholders are applied.
      LoadVoucherResources(VoucherAccountInfo, Splits, CustomerCredits, ParticipationDraw, CustomerCreditsOthers, CouponPromo);
    }

    /// <summary>
    /// Updates voucher resources to be showed
    /// </summary>
    /// <param name="VoucherAccountInfo"></param>
    /// <param name="Splits"></param>
    /// <param name="CustomerCredits"></param>
    /// <param name="ParticipationDraw"></param>
    /// <param name="CustomerCreditsOthers"></param>
    /// <param name="CouponPromo"></param>
    private void LoadVoucherResources(String[] VoucherAccountInfo,
                                                  TYPE_SPLITS Splits,
                                                  Currency CustomerCredits,
                                                  Currency ParticipationDraw,
                                                  Currency CustomerCreditsOthers,
                                                  Currency CouponPromo)
    {
      // Add Voucher Type
      this.SetValue("CV_TYPE", (Int32)VoucherTypes.SummaryCreditsTicket);

      
      // Summary vouchers take their number from the BankTransaction sequence.
      this.VoucherSequenceId = SequenceId.BankTransaction;

                                                                
                                                            
      // Load Header
      this.LoadHeader(Splits.company_a.header);

      // Load Footer
      this.LoadFooter(Splits.company_a.footer, Splits.company_a.footer_cashin);

      // Load Common Data
      this.LoadVoucherGeneralData(true, false);

      // Insert Account Information
      this.AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherAccountInfo);

      this.AddString("VOUCHER_SPLIT_NAME", Resource.String("STR_VOUCHER_TITLE_SUMMARY_CREDITS"));

      // In TV mode the draw participation is folded into the customer credit row: credits 100 and
      // participation 10 print as one row of 90, and the separate participation placeholder is
      // emptied. Other modes print 100 and a participation row of -10.
      if (WELVOLIA.CommonA.Misc.IsVoucherModeTV())
      {
        // Only a positive participation is negated; 0 leaves the credit row at CustomerCredits,
        // and a negative value is not shown but still enters the total unchanged.
        if (ParticipationDraw > 0)
        {
          // Negative value in TV mode
          ParticipationDraw = -ParticipationDraw;
          Currency _final_amount = CustomerCredits + ParticipationDraw;
          SetParameterValue("@VOUCHER_CONCEPT_CUSTOMER_CREDIT", "<tr><td align=\"left\" width=\"50%\">" + Splits.company_a.name + "</td>" + "<td align=\"right\" width=\"50%\">" + _final_amount + "</td></tr>");
        }
        else
        {
          SetParameterValue("@VOUCHER_CONCEPT_CUSTOMER_CREDIT", "<tr><td align=\"left\" width=\"50%\">" + Splits.company_a.name + "</td>" + "<td align=\"right\" width=\"50%\">" + CustomerCredits + "</td></tr>");
        }
        SetParameterValue("@VOUCHER_CONCEPT_PARTICIPATION_DRAW", "");
      }
      else
      {
        SetParameterValue("@VOUCHER_CONCEPT_CUSTOMER_CREDIT", "<tr><td align=\"left\" width=\"50%\">" + Splits.company_a.name + "</td>"
                                                           + "<td align=\"right\" width=\"50%\">" + CustomerCredits + "</td></tr>");
        
        // Participation
        if (ParticipationDraw > 0)
        {
          // Negative value in TITA and Winpot mode
          ParticipationDraw = -ParticipationDraw;
          SetParameterValue("@VOUCHER_CONCEPT_PARTICIPATION_DRAW", "<tr><td align=\"left\" width=\"50%\">" + Resource.String("STR_FRM_CASH_DESK_DRAW_PARTICIPATION_TITLE") + "</td>"
                                                                  + "<td align=\"right\" width=\"50%\">" + ParticipationDraw + "</td></tr>");
        }
        else
        {
          SetParameterValue("@VOUCHER_CONCEPT_PARTICIPATION_DRAW", "");
        }
      }

      // Gambing tables concepts
      if (CustomerCreditsOthers > 0)
      {
        // The others row is labeled with company A's name followed by the lowercased "others"
        // catalog text, and appears only for a positive amount.
        SetParameterValue("@VOUCHER_CONCEPT_CUSTOMER_OTHERS", "<tr><td align=\"left\" width=\"50%\">" + Splits.company_a.name + " " + Resource.String("STR_GENERAL_CATALOG_REASON_OTHERS").ToLower() + "</td>"
                                                             + "<td align=\"right\" width=\"50%\">" + CustomerCreditsOthers + "</td></tr>");
      }
      else
      { 
        SetParameterValue("@VOUCHER_CONCEPT_CUSTOMER_OTHERS", "");
      }

      // Promotions and coupons
      if (Splits.promo_and_coupon)
      {
        SetParameterValue("@VOUCHER_CONCEPT_COUPON_PROMO", "<tr><td align=\"left\" width=\"50%\">" + Splits.text_promo_and_coupon + "</td>"
                                                         + "<td align=\"right\" width=\"50%\">" + CouponPromo + "</td></tr>");
      }
      else
      {
        // Zeroing keeps the coupon amount out of the total below when no coupon row is printed.
        CouponPromo = 0; //If not Coupon print, value must be zero
        SetParameterValue("@VOUCHER_CONCEPT_COUPON_PROMO", "");
      }
      
      // Insert Total
      Boolean _hide_total;
      Boolean _total_in_letters;
      Currency _total;

      _hide_total = Splits.company_a.hide_total;
      _total_in_letters = Splits.company_a.total_in_letters;
      // The participation has already been negated, so credits 100, participation 10, others 20
      // and coupon 5 total 100 - 10 + 20 + 5 = 115.
      _total = CustomerCredits + ParticipationDraw + CustomerCreditsOthers + CouponPromo;
      if (_hide_total)
      {
        // A hidden total empties the placeholder, and VOUCHER_CARD_ADD_TOTAL_AMOUNT is not filled.
        this.SetParameterValue("@VOUCHER_CARD_ADD_TEXT_TOTAL_AMOUNT", "");
      }
      else
      {
        this.SetParameterValue("@VOUCHER_CARD_ADD_TEXT_TOTAL_AMOUNT", "<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\">" +
                                                                   "<tr>" +
                                                                      "<td align=\"center\">TOTAL</td>" +
                                                                   "</tr>" +
                                                                   "<tr>" +
                                                                      "<td align=\"center\"><B>@VOUCHER_CARD_ADD_TOTAL_AMOUNT</B></td>" +
                                                                   "</tr>" +
                                                                   "</table>" +
                                                                   "<hr noshade size=\"4\">");
        // Fills the @VOUCHER_CARD_ADD_TOTAL_AMOUNT token inside the table just inserted, in
        // letters too when company A asks for it.
        this.AddCurrency("VOUCHER_CARD_ADD_TOTAL_AMOUNT", _total, _total_in_letters);
      }
    } // LoadVoucherResources

  }
}
