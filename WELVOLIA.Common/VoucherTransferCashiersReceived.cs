//------------------------------------------------------------------------------
// 
//   MODULE NAME: VoucherTransferCashiersReceived.cs
// 
//   DESCRIPTION: Creates a voucher object for the reception of a transfer between cashier sessions
// 
//-------------------------------------------------------------

using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using static WELVOLIA.Common.Cage;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Voucher printed when a cashier session receives a transfer from another session. It names both
  /// sessions and, if LoadDenominations is called, lists the denominations with their total.
  /// </summary>
  public class VoucherTransferCashiersReceived : WELVOLIA.CommonA.Voucher
  {
    #region Constructor
    /// <summary>
    /// Chains to the main constructor with OperationId 0.
    /// </summary>
    public VoucherTransferCashiersReceived(CashierVoucherType VoucherType, CashierSessionInfo SourceCashierSession, CashierSessionInfo TargetCashierSession, PrintMode Mode, SqlTransaction SQLTransaction)
      : this(0, VoucherType, SourceCashierSession, TargetCashierSession, Mode, SQLTransaction)
    { } // VoucherTransferCashiersReceived

    /// <summary>
    /// Passes the voucher type to the base and fills the template. The constructor does not call
    /// LoadDenominations, so the denomination table is only filled if a caller invokes it
    /// afterwards.
    /// </summary>
    public VoucherTransferCashiersReceived(Int64 OperationId, CashierVoucherType VoucherType, CashierSessionInfo SourceCashierSession, CashierSessionInfo TargetCashierSession, PrintMode Mode, SqlTransaction SQLTransaction) : base(OperationId, Mode, VoucherType, SQLTransaction)
    {
      InitializeVoucher(SourceCashierSession, TargetCashierSession);
    } // VoucherTransferCashiersReceived
    #endregion

    public override void LoadDenominations(List<WELVOLIA.Common.Domain.DTO.CurrencyDenomination> Denominations)
    {
      StringBuilder _denominations;
      String _denominationtSymbol;
      Decimal _total_amount;

      // The total starts at zero and grows by each entry's Total inside the loop.
      _total_amount = 0.00m;

      if (Denominations != null && Denominations.Count > 0)
      {
        _denominations = new StringBuilder();
        _denominationtSymbol = (Denominations[0].Currency).IsoCode;

        // Opens a row and a cell that hold an inner table. Inside come a header row, a rule, one
        // row per denomination, another rule, the total row and a final rule.
        _denominations.AppendLine("<tr>");
        _denominations.AppendLine(" <td>");
        _denominations.AppendLine("   <table border='0' cellpadding='0' cellspacing='0' width='100%'>");

        //Header Table
        _denominations.AppendLine("	    <tr>  ");
        // The four header cells are denomination, type, quantity and subtotal. The subtotal is
        // right-aligned to match the amounts below it.
        _denominations.AppendLine("	      <td align='center'>" + Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_DENOMINATION") + "</td> ");
        _denominations.AppendLine("	      <td align='center'>" + Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_CURRENCY_TYPE") + "</td> ");
        _denominations.AppendLine("	      <td align='center'>" + Resource.String("STR_VOUCHER_CASH_CHIPS_QUANTITY") + "</td> ");
        _denominations.AppendLine("	      <td align='right'>" + Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_SUB_TOTAL") + "</td> ");
        _denominations.AppendLine("	    </tr> ");

        // Line
        _denominations.AppendLine("	    <tr> ");
        _denominations.AppendLine("	      <td colspan='4'> ");
        _denominations.AppendLine("	        <hr noshade size='2'> ");
        _denominations.AppendLine("	      </td> ");
        _denominations.AppendLine("	    </tr> ");

        foreach (WELVOLIA.Common.Domain.DTO.CurrencyDenomination _currency_denomination in Denominations)
        {
          // The total is the plain sum of each entry's Total. For example, bills with Total 60
          // plus coins with Total 10 give 70; quantity and face value are not multiplied here.
          _total_amount += _currency_denomination.Denomination.Total;

          _denominations.AppendLine("	<tr>  ");
          // The face value is cast to Currency so it prints in the same currency format as the
          // subtotal and total.
          _denominations.AppendLine("	   <td align='center'>" + (Currency)_currency_denomination.Denomination.Denominacion + "</td> ");

          // Bills and coins each get their own label; any other cage currency type is shown with
          // the "other" label.
          switch (_currency_denomination.Denomination.Type)
          {
            case Bralavia.Enums.CageCurrencyType.Bill:
              _denominations.AppendLine("	   <td align='center'>" + Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_CURRENCY_TYPE_BILL") + "</td> ");
              break;

            case Bralavia.Enums.CageCurrencyType.Coin:
              _denominations.AppendLine("	   <td align='center'>" + Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_CURRENCY_TYPE_COIN") + "</td> ");
              break;

            default:
              _denominations.AppendLine("	   <td align='center'>" + Resource.String("STR_UC_BANK_OTHER") + "</td> ");
              break;

          } //Switch

          // The quantity is printed as plain number text.
          _denominations.AppendLine("	   <td align='center'>" + _currency_denomination.Denomination.Quantity.ToString() + "</td> ");
          _denominations.AppendLine("	   <td align='right'>" + (Currency)_currency_denomination.Denomination.Total + "</td> ");
          _denominations.AppendLine("	</tr> ");
        }

        // Line
        _denominations.AppendLine("	    <tr> ");
        _denominations.AppendLine("	      <td colspan='4'> ");
        _denominations.AppendLine("	        <hr noshade size='2'> ");
        _denominations.AppendLine("	      </td> ");
        _denominations.AppendLine("	    </tr> ");

        // Total
        _denominations.AppendLine("	<tr>  ");
        _denominations.AppendLine("	   <td align='center'><b>" + Resource.String("STR_VOUCHER_TOTAL_AMOUNT") + "</b></td> ");
        _denominations.AppendLine("	   <td align='center'>&nbsp</td> ");
        // The total spans the last two columns and is printed in bold, right-aligned, after an
        // empty type cell.
        _denominations.AppendLine("	   <td align='right' colspan='2'><b>" + (Currency)_total_amount + "</b></td> ");
        _denominations.AppendLine("	</tr> ");

        // Line
        _denominations.AppendLine("	    <tr> ");
        _denominations.AppendLine("	      <td colspan='4'> ");
        _denominations.AppendLine("	        <hr noshade size='2'> ");
        _denominations.AppendLine("	      </td> ");
        _denominations.AppendLine("	    </tr> ");

	      // Closes the inner table, followed by two line breaks.
	      _denominations.AppendLine("	</table><br><br> ");

        SetParameterValue("@VOUCHER_BODY_DENOMINATIONS", _denominations.ToString());
      }
    }

    /// <summary>
    /// Loads the template first, then the labels and session lines, then the general data.
    /// </summary>
    private void InitializeVoucher(CashierSessionInfo SourceCashierSession, CashierSessionInfo TargetCashierSession)
    {
      //
      // Declarations
      //
      LoadVoucher("VoucherTransferCashiersReceived");

      //
      // Load resources
      //
      LoadVoucherResources(SourceCashierSession, TargetCashierSession);
      LoadVoucherGeneralData(true, false);
    } // InitializeVoucher

    /// <summary>
    /// Load resources
    /// </summary>
    /// <param name="SourceCashierSession"></param>
    /// <param name="TargetCashierSession"></param>
    private void LoadVoucherResources(CashierSessionInfo SourceCashierSession, CashierSessionInfo TargetCashierSession)
    {
      // One variable is reused for each label in turn before that label is added.
      String _voucher_subtitle;

      _voucher_subtitle = "";
      // The title is added without a colon; every other label in this method gets one.
      _voucher_subtitle = Resource.String("STR_VOUCHER_CASHIERS_TRANSFER_IN_TITLE");
      AddString("STR_VOUCHER_CASHIERS_TRANSFER_IN_TITLE", _voucher_subtitle);
      _voucher_subtitle = Resource.String("STR_VOUCHER_SITE_ID") + ":";
      AddString("STR_VOUCHER_SITE_ID", _voucher_subtitle);
      _voucher_subtitle = Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ":";
      AddString("STR_VOUCHER_TERMINAL_USERNAME", _voucher_subtitle);
      _voucher_subtitle = Resource.String("STR_VOUCHER_AUTHORIZED_BY") + ":";
      AddString("STR_VOUCHER_AUTHORIZED_BY", _voucher_subtitle);
      _voucher_subtitle = Resource.String("STR_VOUCHER_TERMINAL_ID") + ":";
      AddString("STR_VOUCHER_TERMINAL_ID", _voucher_subtitle);
      _voucher_subtitle = Resource.String("STR_VOUCHER_VOUCHER_ID") + ":";
      AddString("STR_VOUCHER_VOUCHER_ID", _voucher_subtitle);

      // Line Session Source and Target
      List<String> _session_line = new List<String>();
      // Builds six lines: a heading for the source session, its user and terminal indented by two
      // non-breaking spaces, then the same three lines for the target session.
      _session_line.Add(Resource.String("STR_VOUCHER_CASHIERS_SOURCE_SESSION_NAME"));
      _session_line.Add("&nbsp;&nbsp;" + Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ": " + SourceCashierSession.UserName);
      _session_line.Add("&nbsp;&nbsp;" + Resource.String("STR_VOUCHER_TERMINAL_ID") + ": " + SourceCashierSession.TerminalName);
      _session_line.Add(Resource.String("STR_VOUCHER_CASHIERS_TARGET_SESSION_NAME"));
      _session_line.Add("&nbsp;&nbsp;" + Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ": " + TargetCashierSession.UserName);
      _session_line.Add("&nbsp;&nbsp;" + Resource.String("STR_VOUCHER_TERMINAL_ID") + ": " + TargetCashierSession.TerminalName);

      // The six lines are written as one multi-line slot, with false passed as the third argument.
      AddMultipleLineString("CASHIER_SESSION_SOURCE_TARGET", _session_line.ToArray(), false);
    } // LoadVoucherResources
  }
}
