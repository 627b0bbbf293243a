/*
 * Builds the refill voucher for gaming-hall terminals. Both constructors end in the full one,
 * which passes the caller's voucher type and operation code to the base constructor.
 * InitializeVoucher loads the "VoucherTerminalsRefill" template, adds an upper-cased title,
 * colon-ended field labels and the signature text, and then loads the general data. The terminal
 * list is handed to LoadVoucherResources, which writes only label texts.
 */
using System;
using System.Collections.Generic;
using WELVOLIA.Common.GamingHall;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  public partial class VoucherTerminalsRefill : WELVOLIA.CommonA.Voucher
  {
    /// <summary>
    /// Convenience overload that delegates with an operation id of 0.
    /// </summary>
    public VoucherTerminalsRefill(CashierVoucherType VoucherType, OperationCode OperationCode, List<GamingHallTerminalRefill> TerminalsToRefill, PrintMode Mode, SqlTransaction SQLTransaction)
      : this(0, VoucherType, OperationCode, TerminalsToRefill, Mode, SQLTransaction)
    {
    }
    /// <summary>
    /// Unlike VoucherTerminalsCollect, the operation code comes from the caller.
    /// </summary>
    public VoucherTerminalsRefill(Int64 OperationId, CashierVoucherType VoucherType, OperationCode OperationCode, List<GamingHallTerminalRefill> TerminalsToRefill, PrintMode Mode, SqlTransaction SQLTransaction)
      : base(OperationId, Mode, VoucherType, OperationCode, SQLTransaction)
    {
      this.InitializeVoucher(TerminalsToRefill);
    }

    private void InitializeVoucher(List<GamingHallTerminalRefill> TerminalsToRefill)
    {
      this.LoadVoucher("VoucherTerminalsRefill");

      LoadVoucherResources(TerminalsToRefill);
      this.LoadVoucherGeneralData(true);
    }

    /// <summary>
    /// sets values in vouchers
    /// </summary>
    /// <param name="TerminalsToRefill"></param>
    private void LoadVoucherResources(List<GamingHallTerminalRefill> TerminalsToRefill)
    {
      String _str = "";

      _str = Resource.String("STR_TERMINAL_REFILL_TITLE");
      // The title is upper-cased with the current culture's rules before it is added.
      _str = _str.ToUpper();
      AddString("STR_TERMINAL_REFILL_TITLE", _str);

      // Each field label is the resource text followed by a colon. The signature text further down
      // is added unchanged.
      _str = Resource.String("STR_VOUCHER_SITE_ID") + ":";
      AddString("STR_VOUCHER_SITE_ID", _str);

      _str = Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ":";
      AddString("STR_VOUCHER_TERMINAL_USERNAME", _str);

      _str = Resource.String("STR_VOUCHER_AUTHORIZED_BY") + ":";
      AddString("STR_VOUCHER_AUTHORIZED_BY", _str);

      _str = Resource.String("STR_VOUCHER_TERMINAL_ID") + ":";
      AddString("STR_VOUCHER_TERMINAL_ID", _str);

      _str = Resource.String("STR_VOUCHER_VOUCHER_ID") + ":";
      AddString("STR_VOUCHER_VOUCHER_ID", _str);

      AddString("STR_VOUCHER_TERMINALS_REFILL_SIGNATURE", Resource.String("STR_VOUCHER_TERMINALS_REFILL_SIGNATURE"));
    }
  }
}
