namespace WELVOLIA.Common
{
  /// <summary>
  /// Language specific resource information
  /// </summary>
  public class LanguageResources
  {
    /// <summary>
    /// Plain holder for the currency and cents names in one language. Nothing here validates or
    /// defaults the values.
    /// </summary>
    private string m_plural_currency;
    private string m_singular_currency;
    private string m_plural_cents;
    private string m_singular_cents;

    /// <summary>
    /// The plural of the currency name, e.g. "euros" in Spanish or "euro's" in Dutch
    /// </summary>
    public string PluralCurrency
    {
      get { return m_plural_currency; }
      set { m_plural_currency = value; }
    }
    /// <summary>
    /// The singular of the currency name, e.g. "euro" in Spanish or "euro" in Dutch
    /// </summary>
    public string SingularCurrency
    {
      get { return m_singular_currency; }
      set { m_singular_currency = value; }
    }
    /// <summary>
    /// The plural of the cents name, e.g. "centavos" in Spanish or "cents" in Dutch
    /// </summary>
    public string PluralCents
    {
      get { return m_plural_cents; }
      set { m_plural_cents = value; }
    }
    /// <summary>
    /// The singular of the cents name, e.g. "centavo" in Spanish or "cent" in Dutch
    /// </summary>
    public string SingularCents
    {
      get { return m_singular_cents; }
      set { m_singular_cents = value; }
    }
  }

}
