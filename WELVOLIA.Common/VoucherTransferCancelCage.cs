/*
 * Builds the cancel-transfer voucher for two cashier sessions. It repeats VoucherTransferCage step
 * for step: the same constructors, the same InitializeVoucher order of LoadVoucher, resources and
 * then LoadVoucherGeneralData, and the same labels and session lines. The differences are that it
 * loads the VoucherTransferCancelCage voucher and adds one more tag, STR_FRM_LAST_UNDO. The two
 * classes share no code, so a change to the labels or session lines in one is not seen by the
 * other.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using static WELVOLIA.Common.Cashier;

namespace WELVOLIA.Common
{
  public class VoucherTransferCancelCage : WELVOLIA.CommonA.Voucher
  {
    /// <summary>
    /// VoucherTransferCancelCage Constructor
    /// </summary>
    /// <param name="CashierVoucherType"></param>
    /// <param name="SourceCashierSession"></param>
    /// <param name="TargetCashierSession"></param>
    /// <param name="Mode"></param>
    /// <param name="SQLTransaction"></param>

    public VoucherTransferCancelCage(CashierVoucherType CashierVoucherType, CashierSessionInfo SourceCashierSession, CashierSessionInfo TargetCashierSession, PrintMode Mode, SqlTransaction SQLTransaction)
      : this(0, CashierVoucherType, SourceCashierSession, TargetCashierSession, Mode, SQLTransaction)
    {
    } // VoucherTransferCancelCage

    /// <summary>
    /// Both sessions must be non-null, because their UserName and TerminalName are read; the
    /// shorter constructor calls this one with OperationId 0.
    /// </summary>
    public VoucherTransferCancelCage(Int64 OperationId, CashierVoucherType CashierVoucherType, CashierSessionInfo SourceCashierSession, CashierSessionInfo TargetCashierSession, PrintMode Mode, SqlTransaction SQLTransaction)
      : base(OperationId, Mode, CashierVoucherType, SQLTransaction)
    {
      InitializeVoucher(SourceCashierSession, TargetCashierSession);
    }  // VoucherTransferCancelCage

    /// <summary>
    /// Initializes voucher ready for save into db or print ticket
    /// </summary>
    /// <param name="SourceCashierSession"></param>
    /// <param name="TargetCashierSession"></param>
    private void InitializeVoucher(CashierSessionInfo SourceCashierSession, CashierSessionInfo TargetCashierSession)
    {
      LoadVoucher("VoucherTransferCancelCage");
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
      // Label texts get a trailing colon; the title and the STR_FRM_LAST_UNDO note are added
      // without one.
      String String;

      String = "";

      // Title
      String = Resource.String("STR_FRM_AMOUNT_INPUT_TRANSF_BETWEEN_CASHIERS");
      // The title reuses the between-cashiers transfer resource used by the transfer voucher.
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

      // Notes
      String = Resource.String("STR_FRM_LAST_UNDO");
      // This is the only tag absent from VoucherTransferCage: the STR_FRM_LAST_UNDO resource text
      // is stored under a tag of the same name.
      AddString("STR_FRM_LAST_UNDO", String);

      List<String> _list;

      _list = new List<string>();

      // Source
      _list.Add(Resource.String("STR_VOUCHER_CASHIERS_SOURCE_SESSION_NAME"));
      // Each indented line is two HTML non-breaking spaces, the label, ': ' and the value, for
      // example '&nbsp;&nbsp;Terminal: CAJA-01' for a terminal named CAJA-01.
      _list.Add("&nbsp;&nbsp;" + Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ": " + SourceCashierSession.UserName);
      _list.Add("&nbsp;&nbsp;" + Resource.String("STR_VOUCHER_TERMINAL_ID") + ": " + SourceCashierSession.TerminalName);

      // Target
      _list.Add(Resource.String("STR_VOUCHER_CASHIERS_TARGET_SESSION_NAME"));
      _list.Add("&nbsp;&nbsp;" + Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ": " + TargetCashierSession.UserName);
      _list.Add("&nbsp;&nbsp;" + Resource.String("STR_VOUCHER_TERMINAL_ID") + ": " + TargetCashierSession.TerminalName);

      // The six lines (the source heading with its user and terminal, then the target's) go to
      // CASHIER_SESSION_SOURCE_TARGET.
      AddMultipleLineString("CASHIER_SESSION_SOURCE_TARGET", _list.ToArray(), false);
    } // LoadVoucherResources
  }
}
