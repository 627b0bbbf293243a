/*
 * Builds the voucher for a cash transfer between a cashier session and a kiosk, as either a refill
 * or a withdrawal. The constructor sets the refill flag from the operation code and then
 * initializes the voucher. Initialization loads the template, adds the title and labels, adds the
 * source and target session lines for the chosen direction, and loads general data.
 * LoadDenominations overrides the base method. It turns a list of denominations into an HTML table
 * with one row per entry and a summed total, and sets it at the denominations placeholder.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common.Domain.DTO;
using WELVOLIA.CommonA;

namespace WELVOLIA.Common
{
  public class VoucherTransferKioskRedemption : WELVOLIA.CommonA.Voucher
  {
    /// <summary>
    /// This field picks the title and the direction of the source and target lines. It is assigned
    /// in the constructor before InitializeVoucher reads it.
    /// </summary>
    private Boolean IsRefillVoucher = false;

    #region Constructors

    /// <summary>
    /// This convenience overload forwards to the full constructor with operation ID 0.
    /// </summary>
    public VoucherTransferKioskRedemption(CashierSessionInfo SourceCashierSession,
                                          CashierSessionInfo TargetCashierSession,
                                          PrintMode Mode,
                                          SqlTransaction SQLTransaction,
                                          OperationCode KioskOperationCode)
      : this(0, SourceCashierSession, TargetCashierSession, Mode, SQLTransaction, KioskOperationCode)
    { }

    /// <summary>
    /// Passes the kiosk operation code to the base constructor together with the operation ID, mode
    /// and transaction.
    /// </summary>
    public VoucherTransferKioskRedemption(Int64 OperationId,
                                          CashierSessionInfo SourceCashierSession,
                                          CashierSessionInfo TargetCashierSession,
                                          PrintMode Mode,
                                          SqlTransaction SQLTransaction,
                                          OperationCode KioskOperationCode)
      : base(OperationId, Mode, KioskOperationCode, SQLTransaction)
    {
      // Only KIOSK_TRANSFER_KIOSK_REFILL makes this a refill. Any other code produces the withdraw
      // layout.
      IsRefillVoucher = KioskOperationCode == OperationCode.KIOSK_TRANSFER_KIOSK_REFILL;
      InitializeVoucher(SourceCashierSession, TargetCashierSession);
    } //VoucherTransferKioskRedemption 

    #endregion


    #region Private methods

    /// <summary>
    /// Initialize Voucher
    /// </summary>
    private void InitializeVoucher(CashierSessionInfo SourceCashierSession, CashierSessionInfo TargetCashierSession)
    {
      // Loads the template first, then the resources, then the general data.
      LoadVoucher("VoucherTransferKioskRedemption");

      LoadVoucherResources(SourceCashierSession, TargetCashierSession);
      LoadVoucherGeneralData(true, false);
    } //InitializeVoucher

    /// <summary>
    /// Load resources in Voucher
    /// </summary>
    private void LoadVoucherResources(CashierSessionInfo SourceCashierSession, CashierSessionInfo TargetCashierSession)
    {
      String _voucher_title;

      _voucher_title = "";

      // VOUCHER TITLE
      if (IsRefillVoucher)
      {
        _voucher_title = Resource.String("STR_CASHIER_MOVEMENT_KIOSK_REDEMPTION_REFILL");
      }
      else
      {
        _voucher_title = Resource.String("STR_CASHIER_MOVEMENT_KIOSK_REDEMPTION_WITHDRAW");
      }
      this.AddString("VOUCHER_TITLE", _voucher_title);

      // Each field label gets a trailing colon; the values are filled in by other keys.
      this.AddString("STR_VOUCHER_SITE_ID", Resource.String("STR_VOUCHER_SITE_ID") + ":");
      this.AddString("STR_VOUCHER_TERMINAL_USERNAME", Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ":");
      this.AddString("STR_VOUCHER_AUTHORIZED_BY", Resource.String("STR_VOUCHER_AUTHORIZED_BY") + ":");
      this.AddString("STR_VOUCHER_TERMINAL_ID", Resource.String("STR_VOUCHER_TERMINAL_ID") + ":");
      this.AddString("STR_VOUCHER_VOUCHER_ID", Resource.String("STR_VOUCHER_VOUCHER_ID") + ":");

      // The direction decides which side is the cashier and which side is the kiosk in the session
      // lines.
      if (IsRefillVoucher)
      {
        LoadTransferInformationRefill(SourceCashierSession, TargetCashierSession);
      }
      else
      {
        LoadTransferInformationWithdraw(SourceCashierSession, TargetCashierSession);
      }

    } //LoadVoucherResources

    /// <summary>
    /// Does nothing when the list is null or empty, so the denominations placeholder is never set
    /// in that case. The currency name comes only from the first entry's ISO code and type, and
    /// every row is printed under that one name.
    /// </summary>
    public override void LoadDenominations(List<CurrencyDenomination> Denominations)
    {
      StringBuilder _sb_denominations;
      String _iso_type;
      String _currency_description;
      Decimal _total;

      _total = 0;

      if (Denominations != null && Denominations.Count > 0)
      {
        _sb_denominations = new StringBuilder();


        // The description is looked up from the first entry's currency type and ISO code, with an
        // empty string as the third argument.
        _iso_type = Denominations[0].Currency.IsoCode;
        _currency_description = CurrencyExchange.GetDescription(Denominations[0].Currency.Type, _iso_type, String.Empty);
        this.AddString("VOUCHER_COIN_NAME", _currency_description);

        // Opens the nested table and writes the header row of four column titles, followed by a
        // rule that spans all four columns.
        _sb_denominations.AppendLine("<tr>");
        _sb_denominations.AppendLine(" <td>");
        _sb_denominations.AppendLine("   <table border='0' cellpadding='0' cellspacing='0' width='100%'>");

        _sb_denominations.AppendLine("	    <tr>  ");
        _sb_denominations.AppendLine("	      <td align='center'>" + Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_DENOMINATION") + "</td> ");
        _sb_denominations.AppendLine("	      <td align='center'>" + Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_CURRENCY_TYPE") + "</td> ");
        _sb_denominations.AppendLine("	      <td align='center'>" + Resource.String("STR_VOUCHER_CASH_CHIPS_QUANTITY") + "</td> ");
        _sb_denominations.AppendLine("	      <td align='right'>" + Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_SUB_TOTAL") + "</td> ");
        _sb_denominations.AppendLine("	    </tr> ");
        _sb_denominations.AppendLine("	    <tr> ");
        _sb_denominations.AppendLine("	      <td colspan='4'> ");
        _sb_denominations.AppendLine("	        <hr noshade size='2'> ");
        _sb_denominations.AppendLine("	      </td> ");
        _sb_denominations.AppendLine("	    </tr> ");

        foreach (CurrencyDenomination _denomination in Denominations)
        {
          // The grand total is the sum of each entry's Total, not a recomputation of value times
          // quantity. For example, a row of 20 x 3 = 60 and a row of 1 x 5 = 5 give a total of 65.
          _total += _denomination.Denomination.Total;
          _sb_denominations.AppendLine("	<tr>  ");
          _sb_denominations.AppendLine("	   <td align='center'>" + (Currency)_denomination.Denomination.Denominacion + "</td> ");

          // Bill and coin get their own labels, and any other cage currency type is labelled with
          // the generic other text.
          switch (_denomination.Denomination.Type)
          {
            case Bralavia.Enums.CageCurrencyType.Bill:
              _sb_denominations.AppendLine("	   <td align='center'>" + Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_CURRENCY_TYPE_BILL") + "</td> ");
              break;

            case Bralavia.Enums.CageCurrencyType.Coin:
              _sb_denominations.AppendLine("	   <td align='center'>" + Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_CURRENCY_TYPE_COIN") + "</td> ");
              break;

            default:
              _sb_denominations.AppendLine("	   <td align='center'>" + Resource.String("STR_UC_BANK_OTHER") + "</td> ");
              break;
          }

          // The quantity is printed as a plain number, while the denomination and the subtotal are
          // cast to Currency for formatting.
          _sb_denominations.AppendLine("	   <td align='center'>" + _denomination.Denomination.Quantity.ToString() + "</td> ");
          _sb_denominations.AppendLine("	   <td align='right'>" + (Currency)_denomination.Denomination.Total + "</td> ");
          _sb_denominations.AppendLine("	</tr> ");
        }

        _sb_denominations.AppendLine("	    <tr> ");
        _sb_denominations.AppendLine("	      <td colspan='4'> ");
        _sb_denominations.AppendLine("	        <hr noshade size='2'> ");
        _sb_denominations.AppendLine("	      </td> ");
        _sb_denominations.AppendLine("	    </tr> ");

        // The total row leaves the second column blank and spans the total across the last two
        // columns.
        _sb_denominations.AppendLine("	<tr>  ");
        _sb_denominations.AppendLine("	   <td align='center'><b>" + Resource.String("STR_VOUCHER_TOTAL_AMOUNT") + "</b></td> ");
        _sb_denominations.AppendLine("	   <td align='center'>&nbsp</td> ");
        _sb_denominations.AppendLine("	   <td align='right' colspan='2'><b>" + (Currency)_total + "</b></td> ");
        _sb_denominations.AppendLine("	</tr> ");

        _sb_denominations.AppendLine("	    <tr> ");
        _sb_denominations.AppendLine("	      <td colspan='4'> ");
        _sb_denominations.AppendLine("	        <hr noshade size='2'> ");
        _sb_denominations.AppendLine("	      </td> ");
        _sb_denominations.AppendLine("	    </tr> ");
        _sb_denominations.AppendLine("	</table><br><br> ");

        // Replaces the denominations placeholder with the whole generated table.
        this.SetParameterValue("@VOUCHER_BODY_DENOMINATIONS", _sb_denominations.ToString());
      }
    } // LoadDenominations

    /// <summary>
    /// For a refill, the source is the cashier session, shown with user name and terminal, and the
    /// target is the kiosk, shown by terminal name only. The detail lines are indented with
    /// non-breaking spaces.
    /// </summary>
    private void LoadTransferInformationRefill(CashierSessionInfo SourceCashierSession, CashierSessionInfo TargetCashierSession)
    {
      List<String> _info_list;

      _info_list = new List<string>();

      _info_list.Add(Resource.String("STR_VOUCHER_CASHIERS_SOURCE_SESSION_NAME"));
      _info_list.Add("&nbsp;&nbsp;" + Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ": " + SourceCashierSession.UserName);
      _info_list.Add("&nbsp;&nbsp;" + Resource.String("STR_VOUCHER_TERMINAL_ID") + ": " + SourceCashierSession.TerminalName);

      _info_list.Add(Resource.String("STR_VOUCHER_CASHIERS_TARGET_SESSION_NAME"));
      _info_list.Add("&nbsp;&nbsp;" + Resource.String("STR_VOUCHER_KIOSK_TRANSFER_KIOSK") + ": " + TargetCashierSession.TerminalName);

      this.AddMultipleLineString("CASHIER_SESSION_SOURCE_TARGET", _info_list.ToArray(), false);
    }

    /// <summary>
    /// For a withdraw, the roles are reversed: the kiosk is the source, shown by terminal name, and
    /// the cashier session is the target, shown with user name and terminal.
    /// </summary>
    private void LoadTransferInformationWithdraw(CashierSessionInfo SourceCashierSession, CashierSessionInfo TargetCashierSession)
    {
      List<String> _info_list;

      _info_list = new List<string>();

      _info_list.Add(Resource.String("STR_VOUCHER_CASHIERS_SOURCE_SESSION_NAME"));
      _info_list.Add("&nbsp;&nbsp;" + Resource.String("STR_VOUCHER_KIOSK_TRANSFER_KIOSK") + ": " + SourceCashierSession.TerminalName);

      _info_list.Add(Resource.String("STR_VOUCHER_CASHIERS_TARGET_SESSION_NAME"));
      _info_list.Add("&nbsp;&nbsp;" + Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ": " + TargetCashierSession.UserName);
      _info_list.Add("&nbsp;&nbsp;" + Resource.String("STR_VOUCHER_TERMINAL_ID") + ": " + TargetCashierSession.TerminalName);

      this.AddMultipleLineString("CASHIER_SESSION_SOURCE_TARGET", _info_list.ToArray(), false);
    }

    #endregion


  } // VoucherTransferKioskRedemption

}
