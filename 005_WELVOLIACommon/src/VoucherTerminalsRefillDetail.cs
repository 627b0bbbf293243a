/*
 * Prints one detail slip per terminal, showing only its name and refill total. It uses the base
 * constructor with no arguments. It shares the terminal and refill placeholders with the collect
 * detail slip.
 */
namespace WELVOLIA.Common
{
  public class VoucherTerminalsRefillDetail : Voucher
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="TerminalName"></param>
    /// <param name="TotalToRefill"></param>
    public VoucherTerminalsRefillDetail(string TerminalName, decimal TotalToRefill)
    {
      LoadVoucher("VoucherTerminalsRefillDetail");

      LoadVoucherResources(TerminalName, TotalToRefill);
    }

    /// <summary>
    /// Loads voucher's resources.
    /// </summary>
    /// <param name="TerminalName"></param>
    /// <param name="TotalToRefill"></param>
    private void LoadVoucherResources(string TerminalName, decimal TotalToRefill)
    {
      string _str_tmp = Resource.String("STR_VOUCHER_TERMINAL_ID") + ":";
      AddString("STR_VOUCHER_TERMINAL_ID", _str_tmp);

      // The name placeholder has the same key as in the collect detail slip.
      AddString("VOUCHER_TERMINAL_COLLECT_REFILL_NAME", TerminalName);

      _str_tmp = Resource.String("STR_LBL_REFILL") + ":";
      AddString("STR_LBL_REFILL", _str_tmp);

      // The refill total goes through AddCurrency as a decimal.
      AddCurrency("VOUCHER_REFILL_AMOUNT", TotalToRefill);
    } //LoadVoucherResources
  } // VoucherTerminalsRefillDetail
} // WELVOLIA.Common
