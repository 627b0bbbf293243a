namespace WELVOLIA.Common
{
  // The providers/terminals a promotion or bonusing game is restricted to (PM_PROVIDER_LIST,
  // BG provider list): the older name of TerminalList, whose XML (FromXml) it reads.
  public class ProviderList : TerminalList
  {
  } // ProviderList
}
