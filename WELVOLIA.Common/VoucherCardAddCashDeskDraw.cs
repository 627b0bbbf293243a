/*
 * Two voucher builders for cash desk operations. The participation draw voucher selects its
 * template, then LoadVoucherResources fills the sequence, the header and footer from the first
 * company's split settings, the account lines and the draw amount. It shows or hides a total block
 * according to the split flags. The withdrawal body voucher fills labelled counts and an amount
 * from its three constructor arguments, and each label is a resource string with a colon appended.
 */
using System;
using System.Data.SqlClient;
using System.Drawing.Printing;

using WELVOLIA.Common;

using System.Windows.Forms;

namespace WELVOLIA.Common
{
  public class VoucherCashDeskParticipationDraw : WELVOLIA.CommonA.Voucher
  {

    /// <summary>
    /// Convenience overload that passes operation id 0 to the full constructor.
    /// </summary>
    public VoucherCashDeskParticipationDraw(String[] VoucherAccountInfo
                                      , TYPE_SPLITS Splits
                                      , Currency ParticipationDraw
                                      , PrintMode Mode
                                      , SqlTransaction Trx)
      : this(0, VoucherAccountInfo, Splits, ParticipationDraw, Mode, Trx)
    {
    }

    public VoucherCashDeskParticipationDraw( Int64 OperationId
                                       , String[] VoucherAccountInfo
                                       , TYPE_SPLITS Splits
                                       , Currency ParticipationDraw
                                       , PrintMode Mode
                                       , SqlTransaction Trx)
      : base(OperationId, Mode, Trx)
    {
      // The template is selected before any value is set in LoadVoucherResources.
      LoadVoucher("VoucherParticipationDraw");

      LoadVoucherResources( VoucherAccountInfo
                          , Splits
                          , ParticipationDraw
                          );
    } // VoucherCashDeskParticipationDraw

    private void LoadVoucherResources (String[] VoucherAccountInfo
                                      , TYPE_SPLITS Splits
                                      , Currency ParticipationDraw
                                      )
    {
      // Handle new format of cashier voucher
      SetValue("CV_TYPE", (Int32)CashierVoucherType.CashDeskOverView);

      VoucherSequenceId = CommonA.CASHIER_VOUCHER.SEQUENCE.PARTICIPATION_DRAW;

      // Header and footer are taken only from company_a, with footer_cashin passed as the second
      // footer argument.
      LoadHeader(Splits.company_a.header);

      LoadFooter(Splits.company_a.footer, Splits.company_a.footer_cashin);

      LoadVoucherGeneralData(true, false);
      AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherAccountInfo);

      // The same title resource fills both the split name and the concept.
      AddString("VOUCHER_SPLIT_NAME", Resource.String("STR_FRM_CASH_DESK_DRAW_PARTICIPATION_TITLE"));
      AddString("VOUCHER_CONCEPT", Resource.String("STR_FRM_CASH_DESK_DRAW_PARTICIPATION_TITLE"));

      // ParticipationDraw appears as the amount added and, unless the total is hidden, again as
      // the total.
      AddCurrency("VOUCHER_CARD_ADD_AMOUNT_TO_ADD", ParticipationDraw);

      Boolean _hide_total;
      Boolean _total_in_letters;

      _hide_total = Splits.company_a.hide_total;
      _total_in_letters = Splits.company_a.total_in_letters;

      // When hide_total is set, the total block becomes an empty string and no total amount is
      // added.
      if (_hide_total)
      {
        SetParameterValue("@VOUCHER_CARD_ADD_TEXT_TOTAL_AMOUNT", "");
      }
      else
      {
        // The inserted markup carries the @VOUCHER_CARD_ADD_TOTAL_AMOUNT token, which has the same
        // name as the key AddCurrency sets next, and it ends with a thick rule.
        SetParameterValue("@VOUCHER_CARD_ADD_TEXT_TOTAL_AMOUNT", "<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\">" +
                                                                    "<tr><td align=\"center\">TOTAL</td></tr>" +
                                                                    "<tr><td align=\"center\"><B>@VOUCHER_CARD_ADD_TOTAL_AMOUNT</B></td></tr>" +
                                                                  "</table>" +
                                                                  "<hr noshade size=\"4\">");

        // total_in_letters is passed as the third argument and selects how the total is written.
        AddCurrency("VOUCHER_CARD_ADD_TOTAL_AMOUNT", ParticipationDraw, _total_in_letters);
      }
    } // LoadVoucherResources
  }

  public class VoucherCashDeskWithdrawCardBody : WELVOLIA.CommonA.Voucher
  {

    /// <summary>
    /// No operation id, mode or transaction is passed to the base here.
    /// </summary>
    public VoucherCashDeskWithdrawCardBody(int CountDelivered, int Count, decimal Amount)
    {
      LoadVoucher("VoucherCashDeskWithdrawCardBody");

      LoadVoucherResources(CountDelivered, Count, Amount);
    } // VoucherCashDeskWithdrawCardBody

    private void LoadVoucherResources(int CountDelivered, int Count, decimal Amount)
    {
      CurrencyExchange _exchange;
      String _national_currency;

      _exchange = new CurrencyExchange();
      _national_currency = CurrencyExchange.GetNationalCurrency();

      String _aux_string;

      _aux_string = Resource.String("STR_VOUCHER_CASH_DESK_WITHDRAWAL_COUNT_TITLE") + ":";
      AddString("STR_VOUCHER_CASH_DESK_WITHDRAWAL_COUNT_TITLE", _aux_string);

      // Count goes under the count title and CountDelivered under the given title below. Both are
      // written with ToString, so 3 shows as "3".
      AddString("STR_VOUCHER_CASH_DESK_WITHDRAWAL_COUNT", Count.ToString());

      _aux_string = Resource.String("STR_VOUCHER_CASH_DESK_WITHDRAWAL_AMOUNT_TITLE") + ":";
      AddString("STR_VOUCHER_CASH_DESK_WITHDRAWAL_AMOUNT_TITLE", _aux_string);

      // The amount is the only value added as currency; the other values are plain strings.
      AddCurrency("STR_VOUCHER_CASH_DESK_WITHDRAWAL_AMOUNT", Amount);

      _aux_string = Resource.String("STR_VOUCHER_CASH_DESK_WITHDRAWAL_GIVEN_TITLE") + ":";
      AddString("STR_VOUCHER_CASH_DESK_WITHDRAWAL_GIVEN_TITLE", _aux_string);

      AddString("STR_VOUCHER_CASH_DESK_WITHDRAWAL_GIVEN", CountDelivered.ToString());

      // The three footer labels (signature and the two that follow) also get a colon and carry no
      // value.
      _aux_string = Resource.String("STR_VOUCHER_CASH_DESK_WITHDRAWAL_FOOTER_SIGNATURE") + ":";
      AddString("STR_VOUCHER_CASH_DESK_WITHDRAWAL_FOOTER_SIGNATURE", _aux_string);

      _aux_string = Resource.String("STR_VOUCHER_CASH_DESK_WITHDRAWAL_FOOTER_ANFIT") + ":";
      AddString("STR_VOUCHER_CASH_DESK_WITHDRAWAL_FOOTER_ANFIT", _aux_string);

      _aux_string = Resource.String("STR_VOUCHER_CASH_DESK_WITHDRAWAL_FOOTER_CASHIER") + ":";
      AddString("STR_VOUCHER_CASH_DESK_WITHDRAWAL_FOOTER_CASHIER", _aux_string);

    } // LoadVoucherResources
  }
}
