/*
 * Holds the settings for a JetScan 4091 note counter on top of NoteCounterInfo: its serial port
 * configuration, the currencies it accepts and the currency it is set to. Each setting can be
 * reached both as a public field and through a property over that same field. JetScanInfo only
 * carries an operating mode.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;


namespace WELVOLIA.Common.NoteScanner
{
  public class NoteCounterJetScan4091Info : NoteCounterInfo
  {
    public SerialConfigParams m_serial_config;
    public List<AcceptedCurrencies> m_currencies_accepted;
    public String m_configured_currency;

    /// <summary>
    /// The constructor stores the given references as they are, including the list.
    /// </summary>
    public NoteCounterJetScan4091Info(SerialConfigParams SerialConfig, List<AcceptedCurrencies> CurrenciesAccepted, String ConfiguredCurrency)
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

  class JetScanInfo
  {
    #region Members

    JetScanOperatingMode m_operating_mode;

    #endregion

    #region Properties

    public JetScanOperatingMode OperatingMode
    {
      get { return m_operating_mode; }
      set { m_operating_mode = value; }
    }

    #endregion
  }
}
