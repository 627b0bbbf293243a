namespace Bralavia.Constants.Legacy.CustomerNotices
{
  // CustomerNoticesPriorityOptions: the priority a caller asks notices for (sequential options, not bits)
  public enum CustomerNoticesPriorityOptions
  {
    HIGH_PRIORITY = 1,
    NORMAL_PRIORITY = 2,
    LOW_PRIORITY = 3
  } // CustomerNoticesPriorityOptions
}
