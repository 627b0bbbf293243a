namespace WELVOLIA.Common
{
  /// <summary>
  /// Lazily supplies the national currency data. It is built on first read by the registered
  /// delegate, or by CurrencyExchange.Create when no delegate is set.
  /// </summary>
  public static class LanguageResource
  {
    private static CurrencyExchange m_currency_exchange;

    /// <summary>
    /// A delegate, that is used for creating instances implementing the <see cref=" WELVOLIA.Common.CurrencyExchange"/>
    /// This enables different resource handlers (cashier-, gui-, local-) to create instances of the correct implementation 
    /// of <see cref=" WELVOLIA.Common.CurrencyExchange"/> .
    /// </summary>
    public static CurrencyExchange.CreateCurrencyExchangeDelegate CurrencyExchangeDelegate { get; set; }

    /// <summary>
    /// The national currency details
    /// </summary>
    public static CurrencyExchange NationalCurrencyData
    {
      get
      {
        // The check-then-create has no lock, so concurrent first reads can each create an
        // instance, and the last write wins.
        if (m_currency_exchange == null)
        {
          if (CurrencyExchangeDelegate != null)
          {
            m_currency_exchange = CurrencyExchangeDelegate();
          }
          else
          {
            m_currency_exchange = CurrencyExchange.Create();
          }
        }
        return m_currency_exchange;
      }
      // Assigning null forces recreation on the next read.
      set
      {
        m_currency_exchange = value;
      }
    }
  }


}
