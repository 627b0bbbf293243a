/*
 * Builds the voucher for a transfer between two cashier sessions. Both constructors end in
 * InitializeVoucher, which loads the VoucherTransferCage voucher, adds the labels and the source
 * and target session lines, and only then calls LoadVoucherGeneralData, the reverse of the order
 * used by the C2GO vouchers. The voucher type and operation id go to the base constructor, and the
 * sessions are read only to print their user and terminal names.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using static WELVOLIA.Common.Cashier;

namespace WELVOLIA.Common
{
  public class VoucherTransferCage : WELVOLIA.CommonA.Voucher
  {
    /// <summary>
    /// VoucherTransferCage Constructor
    /// </summary>
    /// <param name="CashierVoucherType"></param>
    /// <param name="SourceCashierSession"></param>
    /// <param name="TargetCashierSession"></param>
    /// <param name="Mode"></param>
    /// <param name="SQLTransaction"></param>

    public VoucherTransferCage(CashierVoucherType CashierVoucherType, CashierSessionInfo SourceCashierSession, CashierSessionInfo TargetCashierSession, PrintMode Mode, SqlTransaction SQLTransaction)
      : this(0, CashierVoucherType, SourceCashierSession, TargetCashierSession, Mode, SQLTransaction)
    {
    }

    /// <summary>
    /// Both sessions must be non-null, because LoadVoucherResources reads UserName and TerminalName
    /// from each; the shorter constructor calls this one with OperationId 0.
    /// </summary>
    public VoucherTransferCage(Int64 OperationId, CashierVoucherType CashierVoucherType, CashierSessionInfo SourceCashierSession, CashierSessionInfo TargetCashierSession, PrintMode Mode, SqlTransaction SQLTransaction)
      : base(OperationId, Mode, CashierVoucherType, SQLTransaction)
    {
      InitializeVoucher(SourceCashierSession, TargetCashierSession);
    } // VoucherTransferCage

    /// <summary>
    /// Initializes voucher ready for save into db or print ticket
    /// </summary>
    /// <param name="SourceCashierSession"></param>
    /// <param name="TargetCashierSession"></param>
    private void InitializeVoucher(CashierSessionInfo SourceCashierSession, CashierSessionInfo TargetCashierSession)
    {
      LoadVoucher("VoucherTransferCage");
      LoadVoucherResources(SourceCashierSession, TargetCashierSession);
      LoadVoucherGeneralData(true, false);
    } // InitializeVoucher

    /// <summary>
    /// Load all resources for the voucher
    /// </summary>
    /// <param name="SourceCashierSession"></param>
    /// <param name="TargetCashierSession"></param>
    private void LoadVoucherResources(CashierSessionInfo SourceCashierSession, CashierSessionInfo TargetCashierSession)
    {
      // A single local holds each label text in turn; label texts get a trailing colon, and the
      // title does not.
      String String;

      String = "";

      // Title
      String = Resource.String("STR_FRM_AMOUNT_INPUT_TRANSF_BETWEEN_CASHIERS");
      // The title tag is filled from the amount-input form's between-cashiers transfer resource.
      AddString("STR_VOUCHER_CASHIERS_TRANSFER_IN_TITLE", String);

      // Site ID
      String = Resource.String("STR_VOUCHER_SITE_ID") + ":";
      AddString("STR_VOUCHER_SITE_ID", String);

      // Cashier name
      String = Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ":";
      AddString("STR_VOUCHER_TERMINAL_USERNAME", String);

      // Autorized By
      String = Resource.String("STR_VOUCHER_AUTHORIZED_BY") + ":";
      AddString("STR_VOUCHER_AUTHORIZED_BY", String);

      // Cashier Id
      String = Resource.String("STR_VOUCHER_TERMINAL_ID") + ":";
      AddString("STR_VOUCHER_TERMINAL_ID", String);

      // Voucher Id
      String = Resource.String("STR_VOUCHER_VOUCHER_ID") + ":";
      AddString("STR_VOUCHER_VOUCHER_ID", String);

      List<String> _list;

      _list = new List<string>();

      // Source
      _list.Add(Resource.String("STR_VOUCHER_CASHIERS_SOURCE_SESSION_NAME"));
      // The six lines are the source heading, an indented user line and an indented terminal line,
      // then the same three for the target. Each indented line starts with two HTML non-breaking
      // spaces and joins the label, ': ' and the value, for example '&nbsp;&nbsp;User: cashier1'.
      _list.Add("&nbsp;&nbsp;" + Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ": " + SourceCashierSession.UserName);
      _list.Add("&nbsp;&nbsp;" + Resource.String("STR_VOUCHER_TERMINAL_ID") + ": " + SourceCashierSession.TerminalName);

      // Target
      _list.Add(Resource.String("STR_VOUCHER_CASHIERS_TARGET_SESSION_NAME"));
      _list.Add("&nbsp;&nbsp;" + Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ": " + TargetCashierSession.UserName);
      _list.Add("&nbsp;&nbsp;" + Resource.String("STR_VOUCHER_TERMINAL_ID") + ": " + TargetCashierSession.TerminalName);

      // The six lines go to the CASHIER_SESSION_SOURCE_TARGET tag in source-then-target order.
      AddMultipleLineString("CASHIER_SESSION_SOURCE_TARGET", _list.ToArray(), false);
    } // LoadVoucherResources
  }
}
