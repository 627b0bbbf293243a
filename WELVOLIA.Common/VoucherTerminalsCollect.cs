/*
 * Builds the collection-and-refill receipt voucher for gaming-hall terminals. Every constructor
 * ends in the full one, which passes the fixed TERMINAL_COLLECT_REFILL_RECEIPT operation code to
 * the base constructor. InitializeVoucher then loads the "VoucherTerminalsCollect" template, adds
 * the title, field labels and signature text, and loads the general data. The DTO constructor
 * takes its ids and mode from VoucherTerminalsCollectDto and passes an empty terminal list.
 */
using System;
using System.Collections.Generic;
using WELVOLIA.Common.GamingHall;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Generate the VoucherTerminalsCollect Voucher
  /// </summary>
  public class VoucherTerminalsCollect : WELVOLIA.CommonA.Voucher
  {
    /// <summary>
    /// Convenience overload that delegates with an operation id of 0.
    /// </summary>
    public VoucherTerminalsCollect(CashierVoucherType VoucherType
                             , List<GamingHallTerminalCollect> TerminalsToCollectAndRefill
                             , PrintMode Mode, SqlTransaction SQLTransaction)
      : this(0, VoucherType, TerminalsToCollectAndRefill, Mode, SQLTransaction)
    {
    }
    /// <summary>
    /// The operation code is fixed here, while VoucherTerminalsRefill takes it from its caller.
    /// </summary>
    public VoucherTerminalsCollect(Int64 OperationId
                             , CashierVoucherType VoucherType
                             , List<GamingHallTerminalCollect> TerminalsToCollectAndRefill
                             , PrintMode Mode, SqlTransaction SQLTransaction)
      : base(OperationId, Mode, VoucherType, OperationCode.TERMINAL_COLLECT_REFILL_RECEIPT, SQLTransaction)
    {
      this.InitializeVoucher(TerminalsToCollectAndRefill);
    }

    /// <summary>
    /// From the data VoucherTerminalsCollectFactory fills; the terminals' rows come from the detail
    /// vouchers the caller adds, so no terminal list is handed on.
    /// </summary>
    public VoucherTerminalsCollect(Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos.VoucherTerminalsCollectDto VoucherInformation, SqlTransaction SQLTransaction)
      : this(VoucherInformation.OperationId, VoucherInformation.CashierVoucherType, new List<GamingHallTerminalCollect>(), VoucherInformation.Mode, SQLTransaction)
    {
    }

    private void InitializeVoucher(List<GamingHallTerminalCollect> TerminalsToCollectAndRefill)
    {
      // Here the resources are added before the general data is loaded, the reverse of the
      // reception voucher.
      this.LoadVoucher("VoucherTerminalsCollect");

      LoadVoucherResources(TerminalsToCollectAndRefill);
      this.LoadVoucherGeneralData(true);
    }

    private void LoadVoucherResources(List<GamingHallTerminalCollect> TerminalsToCollectAndRefill)
    {
      String _str  = "";

      _str = Resource.String("STR_TERMINAL_COLLECT_TITLE");
      AddString("STR_TERMINAL_COLLECT_TITLE", _str);

      // Each field label is the resource text followed by a colon, for example the site id label
      // becomes "<label>:".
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

      // The signature line uses the refill signature resource text, with no colon added.
      AddString("STR_VOUCHER_TERMINALS_REFILL_SIGNATURE", Resource.String("STR_VOUCHER_TERMINALS_REFILL_SIGNATURE"));
    }
  }
}
