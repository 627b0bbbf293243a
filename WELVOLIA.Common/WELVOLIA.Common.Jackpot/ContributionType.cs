namespace WELVOLIA.Common.Jackpot
{
  // ContributionType: how a jackpot contribution rule gives its percentage (JACKPOTS_SETTINGS_CONTRIBUTION.JSC_TYPE)
  public enum ContributionType
  {
    Fixed = 0,
    Weekly = 1
  } // ContributionType
}
