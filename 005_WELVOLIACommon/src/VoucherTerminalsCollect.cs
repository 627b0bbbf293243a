/*
 * Builds the summary voucher for collecting from terminals. The constructor forwards mode, voucher
 * type and transaction to the base class and then calls InitializeVoucher. That method loads the
 * "VoucherTerminalsCollect" template, adds localized labels, and then loads the general voucher
 * data. Only labels are added here.
 */
namespace WELVOLIA.Common
{
  using System;
  using System.Collections.Generic;
  using System.Data.SqlClient;
  using WELVOLIA.Common.GamingHall;

  public class VoucherTerminalsCollect : Voucher
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="VoucherType"></param>
    /// <param name="TerminalsToCollectAndRefill"></param>
    /// <param name="Mode"></param>
    /// <param name="SQLTransaction"></param>
    public VoucherTerminalsCollect(CashierVoucherType VoucherType, List<TerminalCollectRefill> TerminalsToCollectAndRefill, PrintMode Mode, SqlTransaction SQLTransaction)
      : base(Mode, VoucherType, SQLTransaction)
    {
      InitializeVoucher(TerminalsToCollectAndRefill);
    }

    /// <summary>
    /// Initializes the voucher
    /// </summary>
    /// <param name="TerminalsToCollectAndRefill"></param>
    private void InitializeVoucher(List<TerminalCollectRefill> TerminalsToCollectAndRefill)
    {
      // The template is loaded before any label is added, the same order every voucher here
      // follows.
      LoadVoucher("VoucherTerminalsCollect");

      LoadVoucherResources(TerminalsToCollectAndRefill);
      // General data is loaded after the labels, with the same true argument the other vouchers in
      // this document pass.
      LoadVoucherGeneralData(true);
    }

    /// <summary>
    /// Loads voucher's resources.
    /// </summary>
    /// <param name="TerminalsToCollectAndRefill"></param>
    private void LoadVoucherResources(List<TerminalCollectRefill> TerminalsToCollectAndRefill)
    {
      String _str_tmp;

      _str_tmp = "";

      // The title is added without a colon, unlike the field labels below.
      _str_tmp = Resource.String("STR_TERMINAL_COLLECT_TITLE");
      AddString("STR_TERMINAL_COLLECT_TITLE", _str_tmp);

      // Each field label gets a trailing ":" so the template can place the value after it.
      _str_tmp = Resource.String("STR_VOUCHER_SITE_ID") + ":";
      AddString("STR_VOUCHER_SITE_ID", _str_tmp);

      _str_tmp = Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ":";
      AddString("STR_VOUCHER_TERMINAL_USERNAME", _str_tmp);

      _str_tmp = Resource.String("STR_VOUCHER_AUTHORIZED_BY") + ":";
      AddString("STR_VOUCHER_AUTHORIZED_BY", _str_tmp);
      
      _str_tmp = Resource.String("STR_VOUCHER_TERMINAL_ID") + ":";
      AddString("STR_VOUCHER_TERMINAL_ID", _str_tmp);
      
      _str_tmp = Resource.String("STR_VOUCHER_VOUCHER_ID") + ":";
      AddString("STR_VOUCHER_VOUCHER_ID", _str_tmp);
    } // LoadVoucherResources
  } // VoucherTerminalsCollect
} // WELVOLIA.Common
