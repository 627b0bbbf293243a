namespace WELVOLIA.Common.Jackpot
{
  // ContributionGroupState: whether a contribution rule was read from the database (InUse) or only built in memory
  public enum ContributionGroupState
  {
    NotInUse = 0,
    InUse = 1
  } // ContributionGroupState
}
