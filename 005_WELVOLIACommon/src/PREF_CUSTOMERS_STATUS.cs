namespace WELVOLIA.Common
{

  /// <summary>
  /// BOTH equals CASHIER plus TABLET (1 + 2 = 3), so the values work as bit flags.
  /// </summary>
  public enum PREF_CUSTOMER_AVAILABLE_IN
  {
    NONE = 0,
    CASHIER = 1,
    TABLET = 2,
    BOTH = 3,
    SiteAndGcm = BOTH // the name the preference list uses: available everywhere
  }

  public enum PREF_CUSTOMERS_STATUS
  {
    DISABLED = 0,
    ENABLED = 1
  }
}
