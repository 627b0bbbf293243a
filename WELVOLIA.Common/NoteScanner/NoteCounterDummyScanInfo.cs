/*
 * Carries the dummy scanner's settings: serial parameters, the accepted currency list and the
 * configured currency code. DummyScan reads only the last two, and its constructor prunes the
 * shared list in place.
 */
namespace WELVOLIA.Common.NoteScanner
{
  using System;
  using System.IO.Ports;
  using System.Collections.Generic;
  public class NoteCounterDummyScanInfo : NoteCounterInfo
  {
    private SerialConfigParams m_serial_config;
    private List<AcceptedCurrencies> m_currencies_accepted;
    private String m_configured_currency;
    /// <summary>
    /// Stores the references as given, so the caller's list and this object's list are the same
    /// instance.
    /// </summary>
    public NoteCounterDummyScanInfo(SerialConfigParams SerialConfig,
                                List<AcceptedCurrencies> CurrenciesAccepted,
                                String ConfiguredCurrency)
    {
      m_serial_config = SerialConfig;
      m_currencies_accepted = CurrenciesAccepted;
      m_configured_currency = ConfiguredCurrency;
    }


    public SerialConfigParams SerialConfig
    {
      get { return m_serial_config; }
      set { m_serial_config = value; }
    }

    public List<AcceptedCurrencies> CurrenciesAccepted
    {
      get { return m_currencies_accepted; }
      set { m_currencies_accepted = value; }
    }

    public String ConfiguredCurrency
    {
      get { return m_configured_currency; }
      set { m_configured_currency = value; }
    }
  }
}
