/*
 * One detail row of a terminal currency: its ISO code, denomination, currency type and cash
 * direction.
 */
namespace WELVOLIA.Common
{
  public class TerminalCurrencyDetailsInfo
  {
    #region Properties

    public int TerminalCurrencyId { get; set; }
    public string IsoCode { get; set; }
    public decimal Denomination { get; set; }
    public CageCurrencyType CurrencyType { get; set; }
    public TerminalCashDirection TerminalCashDirection { get; set; }

    #endregion
  }
}
