/*
 * Fills a voucher for swapping TITO tickets for chips at a gaming table. The constructor loads the
 * template and then calls LoadVoucherResources. It lists each ticket by loading it from its
 * dictionary key to get the validation number, and prints the dictionary value as the amount. Then
 * it adds the total, the difference and a chip denomination table built from the operation's chip
 * counts.
 */
using System;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common.TITO;
using System.Collections.Generic;

namespace WELVOLIA.Common
{
  public class VoucherChipsSwapWithTicketTito : Voucher
  {
    #region Constructor

    /// <summary>
    /// Build voucher for chips swap with TITO tickets
    /// </summary>
    /// <param name="Splits"></param>
    /// <param name="Trx"></param>
    public VoucherChipsSwapWithTicketTito(String[] VoucherAccountInfo, TYPE_SPLITS Splits
                           , FeatureChips.ChipsOperation ChipsOperation
                           , IDictionary<Int64, Decimal> Tickets
                           , Boolean IsDealerCopy
                           , PrintMode Mode
                           , SqlTransaction Trx)
          : base(Mode, Trx)
    {
      LoadVoucher("VoucherChipsSwapWithTicketTito");
      LoadVoucherResources(VoucherAccountInfo, Splits, ChipsOperation, Tickets, IsDealerCopy);
    }// VoucherChipsSwapWithTicketTito

    #endregion

    #region Private

    /// <summary>
    /// Load resources
    /// </summary>
    /// <param name="Splits"></param>
    private void LoadVoucherResources(String[] VoucherAccountInfo, TYPE_SPLITS Splits
                        , FeatureChips.ChipsOperation ChipsOperation
                        , IDictionary<Int64, Decimal> Tickets
                        , Boolean IsDealerCopy)
    {
      String _str;
      String _str_hr_size_2;
      String _str_hr_size_4;
      StringBuilder _str_ticket_in;
      StringBuilder _str_chips_denomination;
      StringBuilder _str_buffer;
      StringBuilder _str_tickets_body;

      _str_hr_size_2 = "";
      _str_hr_size_4 = "";
      _str_ticket_in = new StringBuilder();
      _str_chips_denomination = new StringBuilder();
      _str_buffer = new StringBuilder();
      _str_tickets_body = new StringBuilder();

      // Load this VOUCHER
      LoadHeader(Splits.company_a.header);
      LoadFooter(Splits.company_a.footer, Splits.company_a.footer_cashin);
      LoadVoucherGeneralData(true);//Sets VOUCHER_NUMBER and VOUCHER_TIME on a voucher debit without parameters

      AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherAccountInfo);

      // CV_TYPE marks this as a chip swap with TITO ticket voucher.
      SetValue("CV_TYPE", (Int32)VoucherValidationNumber.ValidationTypes.CHIP_SWAP_WITH_TICKET_TITO_VOUCHER);
      
      // No emptiness check is made here, so empty names still produce " - ".
      AddString("VOUCHER_GAMING_TABLE_NAME", ChipsOperation.SelectedGamingTable.TypeName + " - " + ChipsOperation.SelectedGamingTable.TableName);

      _str = Resource.String("STR_VOUCHER_SWAP_CHIPS_TITLE");
      AddString("STR_VOUCHER_SWAP_CHIPS_TITLE", _str);

      // The dealer-copy title is filled only when IsDealerCopy is true; otherwise it is blank.
      if (!IsDealerCopy)
      {
        AddString("STR_VOUCHER_CASH_CHIPS_DEALER_COPY", string.Empty);
      }
      else
      {
        AddString("STR_VOUCHER_CASH_CHIPS_DEALER_COPY", GeneralParam.GetString("GamingTables", "Cashier.Mode.DealerCopy.Title"));
      }

      // TITLE
      _str_buffer.AppendLine("\t<tr>  ");
      // Heading row with the swap subtitle on the left and an empty right cell.
      _str_buffer.AppendLine("    <td align='left' width='50%'>" + Resource.String("STR_VOUCHER_SWAP_SUBTITLE") + "</td>");
      _str_buffer.AppendLine("    <td align='right' width='50%'></td>");
      _str_buffer.AppendLine("\t</tr>  ");
      SetParameterValue("@VOUCHER_SWAP_TICKETS_HEAD", _str_buffer.ToString());
      
      foreach (var _ticket in Tickets)
      {
        // Each key is loaded as a ticket to read its validation number; the printed amount comes
        // from the dictionary value, not from the loaded ticket.
        Ticket _ticket_tito = Ticket.LoadTicket(_ticket.Key);

        _str_tickets_body.AppendLine("\t<tr>  ");
        _str_tickets_body.AppendLine("    <td align='left' width='75%'>" + ValidationNumberManager.FormatValidationNumber(_ticket_tito.ValidationNumber, 2, false, true) + "</td>");
        // The amount is rounded to two decimals with Decimal.Round's default to-even rule and
        // formatted with "C" under the current culture, so 12.345 prints as 12.34.
        _str_tickets_body.AppendLine("    <td align='right' width='25%'>" + Decimal.Round(_ticket.Value, 2).ToString("C") + "</td>");
        _str_tickets_body.AppendLine("\t</tr>  ");
      }
      SetParameterValue("@VOUCHER_SWAP_TICKETS_BODY", _str_tickets_body.ToString());

      // TOTAL SWAP
      _str = Resource.String("STR_VOUCHER_CARD_REDEEM_TOTAL");
      AddString("STR_VOUCHER_CASH_CHIPS_TOTAL", _str);
      // Total and difference are added as currency values; the difference always carries the
      // missing label, whatever its sign.
      AddCurrency("VOUCHER_CASH_CHIPS_TOTAL", ChipsOperation.ChipsAmount);

      // SWAP DIFFERENCE
      _str = Resource.String("STR_VOUCHER_SWAP_DESK_CLOSE_COLL_DIFF_MISSING");
      AddString("STR_VOUCHER_CASH_CHIPS_REFUND", _str);
      AddCurrency("VOUCHER_CASH_CHIPS_REFUND", ChipsOperation.ChipsDifference);
      
      // CHIP DETAIL
      _str_ticket_in.AppendLine("\t<tr>  ");
      // Column-header row for the chip table, passed to @VOUCHER_DESCRIPTION_CHIPS.
      _str_ticket_in.AppendLine("\t   <td align='right' width='30%'>" + Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_DENOMINATION") + "</td> ");
      _str_ticket_in.AppendLine("\t   <td align='right' width='30%'>" + Resource.String("STR_VOUCHER_CASH_CHIPS_QUANTITY") + "</td> ");
      _str_ticket_in.AppendLine("\t   <td align='right' width='40%'>" + Resource.String("STR_VOUCHER_CASH_CHIPS_SUBTOTAL") + "</td> ");
      _str_ticket_in.AppendLine("\t</tr> ");
      foreach (var _chip in ChipsOperation.ChipsItemsUnits)
      {
        // Only positive counts get a row; the value is the denomination as Currency, and the
        // subtotal is that Currency times the count.
        if (_chip.Value > 0)
        {
          _str_chips_denomination.AppendLine("\t<tr>  ");
          // VALUE
          _str_chips_denomination.AppendLine("\t   <td align='right'  width='30%'>" + ((Currency)_chip.Key.Denomination).ToString() + "</td> ");
          // QUANTITY
          _str_chips_denomination.AppendLine("\t   <td align='right' width='30%'>" + _chip.Value + "</td> ");
          // SUB TOTAL
          _str_chips_denomination.AppendLine("\t   <td align='right' width='40%'>" + ((Currency)_chip.Key.Denomination * _chip.Value) + "</td> ");
          _str_chips_denomination.AppendLine("\t</tr> ");
        }
      }
      // Unlike the denomination table in the sale voucher, these rules are always set.
      _str_hr_size_2 = "<hr noshade size='2'>";
      _str_hr_size_4 = "<hr noshade size='4'>";

      SetParameterValue("@STR_HR_SIZE_4", _str_hr_size_4);
      SetParameterValue("@STR_HR_SIZE_2", _str_hr_size_2);
      SetParameterValue("@VOUCHER_DESCRIPTION_CHIPS", _str_ticket_in.ToString());
      SetParameterValue("@VOUCHER_DENOMINATION_CHIPS", _str_chips_denomination.ToString());
    }//LoadVoucherResources

    #endregion
  }//VoucherChipsSwapWithTicketTito
}//WELVOLIA.Common
