using System;

using System.IO.Ports;

using System.Net.Sockets;
using WELVOLIA.Common;

namespace WELVOLIA.Common.NoteScanner
{
  /// <summary>
  /// Class that holds the serial parameters.
  /// </summary>
  public class SerialConfigParams
  {
    // Attributes
    private string m_com_port;
    /// <summary>
    /// Parity and StopBits use the System.IO.Ports enums; data bits and baud rate use this
    /// library's own enums.
    /// </summary>
    private Parity m_parity;
    private NoteCounterDatabits m_data_bits;
    private StopBits m_stop_bits;
    private NoteCounterBaudrate m_baud_rate;

    /// <summary>
    ///  Constructor.
    /// </summary>
    public SerialConfigParams(String ComPort, Parity Parity, NoteCounterDatabits DataBits, StopBits StopBits, NoteCounterBaudrate BaudRate)
    {
      m_com_port = ComPort;
      m_parity = Parity;
      m_data_bits = DataBits;
      m_stop_bits = StopBits;
      m_baud_rate = BaudRate;
    }

    #region Properties
    /// <summary>
    /// Gets the COM port.
    /// </summary>
    public string ComPort
    {
      get { return m_com_port; }
      set { m_com_port = value; }
    }
    /// <summary>
    /// Gets the parity.
    /// </summary>
    public Parity ParityCom
    {
      get { return m_parity; }
      set { m_parity = value; }
    }
    /// <summary>
    /// Gets the data bits.
    /// </summary>
    public NoteCounterDatabits DataBits
    {
      get { return m_data_bits; }
      set { m_data_bits = value; }
    }
    /// <summary>
    /// Gets the stop bits.
    /// </summary>
    public StopBits StopBits
    {
      get { return m_stop_bits; }
      set { m_stop_bits = value; }
    }
    /// <summary>
    /// Gets the baud rate.
    /// </summary>
    public NoteCounterBaudrate BaudRate
    {
      get { return m_baud_rate; }
      set { m_baud_rate = value; }
    }
    #endregion
  }

  /// <summary>
  /// One accepted denomination: the device id character, its face value, a limit and the currency
  /// ISO code.
  /// </summary>
  public class AcceptedCurrencies
  {
    // Attributes
    string m_id;
    Decimal m_denomination;
    /// <summary>
    /// Limit comes from the denominations XML.
    /// </summary>
    Int32 m_limit;
    string m_currency;

    public AcceptedCurrencies(string Id, Decimal Denomination, Int32 Limit, string Currency)
    {
      m_id = Id;
      m_denomination = Denomination;
      m_limit = Limit;
      m_currency = Currency;
    }

    #region Properties
    /// <summary>
    /// Gets the id.
    /// </summary>
    public String Id
    {
      get { return m_id; }
      set { m_id = value; }
    }
    /// <summary>
    /// Gets the denomination.
    /// </summary>
    public Decimal Denomination
    {
      get { return m_denomination; }
      set { m_denomination = value; }
    }
    /// <summary>
    /// Gets the limit.
    /// </summary>
    public Int32 Limit
    {
      get { return m_limit; }
      set { m_limit = value; }
    }
    /// <summary>
    /// Gets the currency.
    /// </summary>
    public String Currency
    {
      get { return m_currency; }
      set { m_currency = value; }
    }
    #endregion
  }
}
