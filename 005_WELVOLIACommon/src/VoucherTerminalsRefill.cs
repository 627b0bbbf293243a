/*
 * Builds the summary voucher for refilling terminals. It mirrors the collect voucher: the base
 * gets mode, voucher type and transaction, then the "VoucherTerminalsRefill" template is loaded.
 * Localized labels are added and the general data is loaded last.
 */
namespace WELVOLIA.Common
{
  using System.Collections.Generic;
  using System.Data.SqlClient;
  using WELVOLIA.Common.GamingHall;

  public class VoucherTerminalsRefill : Voucher
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="VoucherType"></param>
    /// <param name="TerminalsToRefill"></param>
    /// <param name="Mode"></param>
    /// <param name="SQLTransaction"></param>
    public VoucherTerminalsRefill(CashierVoucherType VoucherType, List<TerminalCollectRefill> TerminalsToRefill, PrintMode Mode, SqlTransaction SQLTransaction)
      : base(Mode, VoucherType, SQLTransaction)
    {
      InitializeVoucher(TerminalsToRefill);
    }

    /// <summary>
    /// Initializes the voucher
    /// </summary>
    /// <param name="TerminalsToRefill"></param>
    private void InitializeVoucher(List<TerminalCollectRefill> TerminalsToRefill)
    {
      // The template must be loaded first so the later label and general-data calls have a voucher
      // to fill.
      LoadVoucher("VoucherTerminalsRefill");

      LoadVoucherResources(TerminalsToRefill);
      // General data is loaded after the labels, with the same flag the collect voucher passes.
      LoadVoucherGeneralData(true);
    }

    /// <summary>
    /// Loads voucher's resources.
    /// </summary>
    /// <param name="TerminalsToRefill"></param>
    private void LoadVoucherResources(List<TerminalCollectRefill> TerminalsToRefill)
    {
      string _str_tmp;

      _str_tmp = "";

      // Only the title differs from the collect voucher; the other labels share their keys.
      _str_tmp = Resource.String("STR_TERMINAL_REFILL_TITLE");
      AddString("STR_TERMINAL_REFILL_TITLE", _str_tmp);

      // Every field label gets a trailing ":" before it is added.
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
  } // VoucherTerminalsRefill
} // WELVOLIA.Common
