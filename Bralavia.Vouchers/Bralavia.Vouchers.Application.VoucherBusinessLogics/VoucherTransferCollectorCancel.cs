/*
 * Builds the voucher printed when a collector transfer between cashier sessions is cancelled. The
 * constructor passes the operation data to the Voucher base, loads the
 * "VoucherTransferCollectorCancel" template, and fills in the title and a block of source and
 * target session lines. The constructor never calls LoadDenominations, so the denomination table
 * is left to the caller after construction. That method renders an HTML table into the template's
 * @VOUCHER_BODY_DENOMINATIONS parameter. SessionUserName supplies a user name even when a session
 * carries no user info.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics
{
  // Cancellation of a collector transfer: the source and target cashier sessions and the
  // denominations given back.
  public class VoucherTransferCollectorCancel : Voucher
  {
    public VoucherTransferCollectorCancel(VoucherTransferCollectorCancelDto VoucherInformation, SqlTransaction SQLTransaction)
      : base(VoucherInformation.OperationId, VoucherInformation.Mode, VoucherInformation.OperationCode, SQLTransaction)
    {
      LoadVoucherTemplate("VoucherTransferCollectorCancel");
      LoadVoucherResources(VoucherInformation);
    } // VoucherTransferCollectorCancel

    // Denomination table of the voucher; a null or empty list leaves the template's parameter as it is.
    public void LoadDenominations(List<CurrencyDenomination> Denominations)
    {
      StringBuilder _denominations;
      Decimal _total_amount;

      if (Denominations == null || Denominations.Count == 0)
      {
        return;
      }

      _total_amount = 0;
      _denominations = new StringBuilder();
      _denominations.AppendLine("<table border='0' cellpadding='0' cellspacing='0' width='100%'>");
      _denominations.AppendLine(" <tr>");
      _denominations.AppendLine("  <td align='center'>" + Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_DENOMINATION") + "</td>");
      _denominations.AppendLine("  <td align='center'>" + Resource.String("STR_VOUCHER_CASH_CHIPS_QUANTITY") + "</td>");
      _denominations.AppendLine("  <td align='right'>" + Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_SUB_TOTAL") + "</td>");
      _denominations.AppendLine(" </tr>");

      foreach (CurrencyDenomination _item in Denominations)
      {
        // A null item, or an item with no Denomination, is skipped entirely: it adds no row and
        // nothing to the total.
        if (_item == null || _item.Denomination == null)
        {
          continue;
        }

        // The footer sums each row's Total as given, not Denominacion times Quantity. For example,
        // a row of 20 with quantity 5 and Total 100, plus a row of 50 with quantity 2 and Total
        // 100, gives a footer of 200.
        _total_amount += _item.Denomination.Total;
        _denominations.AppendLine(" <tr>");
        // The (Currency) casts make the concatenation use Currency's text form rather than the raw
        // number's.
        _denominations.AppendLine("  <td align='center'>" + (Currency)_item.Denomination.Denominacion + "</td>");
        _denominations.AppendLine("  <td align='center'>" + _item.Denomination.Quantity.ToString() + "</td>");
        _denominations.AppendLine("  <td align='right'>" + (Currency)_item.Denomination.Total + "</td>");
        _denominations.AppendLine(" </tr>");
      }

      _denominations.AppendLine(" <tr>");
      _denominations.AppendLine("  <td align='center'><b>" + Resource.String("STR_VOUCHER_TOTAL_AMOUNT") + "</b></td>");
      // The total spans the quantity and subtotal columns, so the footer row still has three
      // cells' width.
      _denominations.AppendLine("  <td align='right' colspan='2'><b>" + (Currency)_total_amount + "</b></td>");
      _denominations.AppendLine(" </tr>");
      _denominations.AppendLine("</table>");

      // Unlike the Add* keys, this parameter name carries the @ prefix.
      SetParameterValue("@VOUCHER_BODY_DENOMINATIONS", _denominations.ToString());
    } // LoadDenominations

    private void LoadVoucherResources(VoucherTransferCollectorCancelDto VoucherInformation)
    {
      List<String> _session_line;

      AddString("STR_VOUCHER_CASHIERS_TRANSFER_CANCEL_TITLE", Resource.String("STR_VOUCHER_CASHIERS_TRANSFER_CANCEL_TITLE"));

      _session_line = new List<String>();
      // Either session may be missing, and then its three lines are simply absent. When both are
      // null, an empty array is passed.
      if (VoucherInformation.SourceCashierSession != null)
      {
        _session_line.Add(Resource.String("STR_VOUCHER_CASHIERS_SOURCE_SESSION_NAME"));
        _session_line.Add("&nbsp;&nbsp;" + Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ": " + SessionUserName(VoucherInformation.SourceCashierSession));
        _session_line.Add("&nbsp;&nbsp;" + Resource.String("STR_VOUCHER_TERMINAL_ID") + ": " + VoucherInformation.SourceCashierSession.TerminalName);
      }
      if (VoucherInformation.TargetCashierSession != null)
      {
        _session_line.Add(Resource.String("STR_VOUCHER_CASHIERS_TARGET_SESSION_NAME"));
        _session_line.Add("&nbsp;&nbsp;" + Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ": " + SessionUserName(VoucherInformation.TargetCashierSession));
        _session_line.Add("&nbsp;&nbsp;" + Resource.String("STR_VOUCHER_TERMINAL_ID") + ": " + VoucherInformation.TargetCashierSession.TerminalName);
      }

      // The source block, when present, always comes before the target block.
      AddMultipleLineString("CASHIER_SESSION_SOURCE_TARGET", _session_line.ToArray(), false);
    } // LoadVoucherResources

    private static String SessionUserName(CashierInformation Session)
    {
      // A null UserInfo gives an empty name, so the line ends after "Username: ". The session
      // itself must be non-null, which both callers check.
      return Session.UserInfo != null ? Session.UserInfo.Name : String.Empty;
    } // SessionUserName
  } // VoucherTransferCollectorCancel
}
