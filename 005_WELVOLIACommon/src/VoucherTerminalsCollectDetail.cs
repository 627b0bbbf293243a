/*
 * Prints one detail slip per terminal, showing its name and its collect and refill totals. It
 * calls the base constructor with no arguments, so it takes no print mode or transaction.
 */
namespace WELVOLIA.Common
{
  public class VoucherTerminalsCollectDetail : Voucher
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="TerminalName"></param>
    /// <param name="TotalToCollect"></param>
    /// <param name="TotalToRefill"></param>
    public VoucherTerminalsCollectDetail(string TerminalName, decimal TotalToCollect, decimal TotalToRefill)
    {
      LoadVoucher("VoucherTerminalsCollectDetail");

      LoadVoucherResources(TerminalName, TotalToCollect, TotalToRefill);
    }

    /// <summary>
    /// Loads voucher's resources.
    /// </summary>
    /// <param name="TerminalName"></param>
    /// <param name="TotalToCollect"></param>
    /// <param name="TotalToRefill"></param>
    private void LoadVoucherResources(string TerminalName, decimal TotalToCollect, decimal TotalToRefill)
    {
      // The terminal label ends with ":"; the name goes into its own placeholder.
      string _str_tmp = Resource.String("STR_VOUCHER_TERMINAL_ID") + ":";
      AddString("STR_VOUCHER_TERMINAL_ID", _str_tmp);

      AddString("VOUCHER_TERMINAL_COLLECT_REFILL_NAME", TerminalName);

      _str_tmp = Resource.String("STR_LBL_REFILL") + ":";
      AddString("STR_LBL_REFILL", _str_tmp);

      // Amounts arrive as decimals and go through AddCurrency rather than AddString, unlike the
      // labels.
      AddCurrency("VOUCHER_REFILL_AMOUNT", TotalToRefill);

      _str_tmp = Resource.String("STR_LBL_COLLECT") + ":";
      AddString("STR_LBL_COLLECT", _str_tmp);

      // Collect is added after refill; the template decides where each one prints.
      AddCurrency("VOUCHER_COLLECT_AMOUNT", TotalToCollect);
    } //LoadVoucherResources
  } // VoucherTerminalsCollectDetail
} // WELVOLIA.Common
