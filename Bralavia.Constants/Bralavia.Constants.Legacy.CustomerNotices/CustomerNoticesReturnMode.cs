namespace Bralavia.Constants.Legacy.CustomerNotices
{
  // CustomerNoticesReturnMode: whether a customer's notices are always returned, or only when one of
  // the chosen priority is active (numbers of the 005 copy)
  public enum CustomerNoticesReturnMode
  {
    DEFAULT = 0,
    POPUPS_ONLY_EXISTENCE = 1
  } // CustomerNoticesReturnMode
}
