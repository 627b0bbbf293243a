/*
 * Builds the chips swap voucher for TITO tickets exchanged for chips. LoadVoucherResources fills
 * company A's header and footer, general data, account info and the gaming table name. It then
 * lists each ticket with its formatted validation number and amount and prints the total and the
 * difference. Last, it builds a denomination table from the chips with a positive count.
 * IsDealerCopy only decides whether the dealer copy title from the general parameters is shown.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using System.Collections.Generic;
using WELVOLIA.Common;
using Bralavia.CommonExtended;

namespace WELVOLIA.Common
{

  /// <summary>
  /// Class for creating Chips Swap voucher
  /// </summary>
  public class VoucherChipsSwapWithTicketTito : WELVOLIA.CommonA.Voucher
  {
    /// <summary>
    /// Convenience overload that forwards with an operation id of 0.
    /// </summary>
    public VoucherChipsSwapWithTicketTito(String[] VoucherAccountInfo,
                                          TYPE_SPLITS Splits,
                                          FeatureChips.ChipsOperation ChipsOperation,
                                          IDictionary<Int64, decimal> Tickets,
                                          bool IsDealerCopy,
                                          PrintMode Mode,
                                          SqlTransaction Trx)
                                          : this(0,
                                                 VoucherAccountInfo,
                                                 Splits,
                                                 ChipsOperation,
                                                 Tickets,
                                                 IsDealerCopy,
                                                 Mode,
                                                 Trx)
    {
    } 

    public VoucherChipsSwapWithTicketTito(Int64 OperationId,
                                          String[] VoucherAccountInfo,
                                          TYPE_SPLITS Splits,
                                          FeatureChips.ChipsOperation ChipsOperation,
                                          IDictionary<Int64, decimal> Tickets,
                                          bool IsDealerCopy,
                                          PrintMode Mode,
                                          SqlTransaction Trx)
                                          : base(OperationId,
                                                 Mode, 
                                                 Trx)
    {
      // The template is loaded before LoadVoucherResources writes into it.
      LoadVoucher("VoucherChipsSwapWithTicketTito");
      LoadVoucherResources(VoucherAccountInfo,
                           Splits,
                           ChipsOperation,
                           Tickets,
                           IsDealerCopy);
    }

    /// <summary>
    /// Load specific resources of VoucherChipsSwapWithTicketTito
    /// </summary>
    private void LoadVoucherResources(String[] VoucherAccountInfo,
                                      TYPE_SPLITS Splits,
                                      FeatureChips.ChipsOperation ChipsOperation,
                                      IDictionary<Int64, decimal> Tickets,
                                      bool IsDealerCopy)


    {
      String _header;
      StringBuilder _detail;
      StringBuilder _row_denominations;

      StringBuilder _result;
      StringBuilder _column_header;

      _result = new StringBuilder();
      _column_header = new StringBuilder();
      _detail = new StringBuilder();
      _row_denominations = new StringBuilder();
      _header = string.Empty;

      LoadHeader(Splits.company_a.header);
      LoadFooter(Splits.company_a.footer, Splits.company_a.footer_cashin);

      LoadVoucherGeneralData(true, false);

      // Account's id
      AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherAccountInfo);

      // The swap voucher uses its own CV_TYPE, distinct from the sale, purchase and dealer copy
      // values.
      SetValue("CV_TYPE", 34);

      // The type and table names are always joined here, so two empty names produce just " - ".
      AddString("VOUCHER_GAMING_TABLE_NAME", ChipsOperation.SelectedGamingTable.TypeName + " - " + ChipsOperation.SelectedGamingTable.TableName);

      _header = Resource.String("STR_VOUCHER_SWAP_CHIPS_TITLE");
      AddString("STR_VOUCHER_SWAP_CHIPS_TITLE", _header);

      if (!IsDealerCopy)
      {
        AddString("STR_VOUCHER_CASH_CHIPS_DEALER_COPY", String.Empty);
      }
      else
      {
        AddString("STR_VOUCHER_CASH_CHIPS_DEALER_COPY", GeneralParam.GetString("GamingTables", "Cashier.Mode.DealerCopy.Title"));
      }
      

      // A single header row holds the swap subtitle on the left and an empty right cell above the
      // ticket list.
      _column_header.AppendLine("	<tr>  ");
      _column_header.AppendLine("    <td align='left' width='50%'>" + Resource.String("STR_VOUCHER_SWAP_SUBTITLE") + "</td>");
      _column_header.AppendLine("    <td align='right' width='50%'></td>");
      _column_header.AppendLine("	</tr>  ");

      this.SetParameterValue("@VOUCHER_SWAP_TICKETS_HEAD", _column_header.ToString());
     
      // Each key is a ticket id, loaded with Ticket.LoadTicket to get its validation number. Each
      // value is the amount printed, rounded to 2 decimals with decimal.Round's default to-even
      // rule (12.345 becomes 12.34) and formatted with the current culture's "C" format.
      foreach (KeyValuePair<Int64, decimal> _ticket in Tickets)
      {
        Ticket _tck;
        _tck = WELVOLIA.CommonA.Ticket.LoadTicket(_ticket.Key);

        _detail.AppendLine("	<tr>  ");
        _detail.AppendLine("    <td align='left' width='75%'>" + WELVOLIA.CommonA.TITO.ValidationNumberManager.FormatValidationNumber(_tck.ValidationNumber, 2, false, true) + "</td>");
        _detail.AppendLine("    <td align='right' width='25%'>" + (decimal.Round(_ticket.Value, 2)).ToString("C") + "</td>");
        _detail.AppendLine("	</tr>  ");
      }
      this.SetParameterValue("@VOUCHER_SWAP_TICKETS_BODY", _detail.ToString());
    

      _header = Resource.String("STR_VOUCHER_CARD_REDEEM_TOTAL");
      AddString("STR_VOUCHER_CASH_CHIPS_TOTAL", _header);
      AddCurrency("VOUCHER_CASH_CHIPS_TOTAL", ChipsOperation.ChipsAmount);

      // Undo need or output required->'Devuelve'
      _header = Resource.String("STR_VOUCHER_SWAP_DESK_CLOSE_COLL_DIFF_MISSING");
      AddString("STR_VOUCHER_CASH_CHIPS_REFUND", _header);
      // The difference is printed as given under the missing label, through AddCurrency.
      AddCurrency("VOUCHER_CASH_CHIPS_REFUND", ChipsOperation.ChipsDifference);

      // The denomination, quantity and subtotal column header row goes into the description
      // parameter.
      _row_denominations.AppendLine("	<tr>  ");
      _row_denominations.AppendLine("	   <td align='right' width='30%'>" + Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_DENOMINATION") + "</td> ");
      _row_denominations.AppendLine("	   <td align='right' width='30%'>" + Resource.String("STR_VOUCHER_CASH_CHIPS_QUANTITY") + "</td> ");
      _row_denominations.AppendLine("	   <td align='right' width='40%'>" + Resource.String("STR_VOUCHER_CASH_CHIPS_SUBTOTAL") + "</td> ");
      _row_denominations.AppendLine("	</tr> ");

      foreach (KeyValuePair<FeatureChips.Chips.Chip, int> _item in ChipsOperation.ChipsItemsUnits)
      {
        // Only units with a positive count produce rows.
        if (_item.Value > 0)
        {
          _result.AppendLine("	<tr>  ");
          _result.AppendLine("	   <td align='right'  width='30%'>" + ((Currency)_item.Key.Denomination).ToString() + "</td> ");
          _result.AppendLine("	   <td align='right' width='30%'>" + _item.Value + "</td> ");
          // The subtotal is the denomination cast to Currency times the units, e.g. 10 × 3 = 30.
          _result.AppendLine("	   <td align='right' width='40%'>" + (((Currency)_item.Key.Denomination) * _item.Value) + "</td> ");
          _result.AppendLine("	</tr> ");
        }
      }

      _header = "<hr noshade size='2'>";
      // _column_header is reused to hold the thick rule, since the ticket header was already
      // written above.
      _column_header = new StringBuilder("<hr noshade size='4'>");

      SetParameterValue("@STR_HR_SIZE_4", _column_header.ToString());
      SetParameterValue("@STR_HR_SIZE_2", _header);
      SetParameterValue("@VOUCHER_DESCRIPTION_CHIPS", _row_denominations.ToString());
      SetParameterValue("@VOUCHER_DENOMINATION_CHIPS", _result.ToString());
    } 
  }
}
