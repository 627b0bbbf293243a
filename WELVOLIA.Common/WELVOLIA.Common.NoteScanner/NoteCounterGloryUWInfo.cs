// Settings of a Glory UW note counter: its serial port (and the sub-device's), the accepted currencies
// and the configured currency.
using System;
using System.Collections.Generic;

namespace WELVOLIA.Common.NoteScanner
{
  public class NoteCounterGloryUWInfo : NoteCounterInfo
  {
    public SerialConfigParams SerialConfig { get; set; }
    public SerialConfigParams SerialConfigSub { get; set; }
    public List<AcceptedCurrencies> CurrenciesAccepted { get; set; }
    public String ConfiguredCurrency { get; set; }

    /// <summary>
    /// The signature CommonScannerFunctions.GetScannerInfo creates every scanner's settings with.
    /// </summary>
    public NoteCounterGloryUWInfo(SerialConfigParams SerialConfig, List<AcceptedCurrencies> CurrenciesAccepted, String ConfiguredCurrency)
    {
      this.SerialConfig = SerialConfig;
      this.CurrenciesAccepted = CurrenciesAccepted;
      this.ConfiguredCurrency = ConfiguredCurrency;
    } // NoteCounterGloryUWInfo
  } // NoteCounterGloryUWInfo
}
