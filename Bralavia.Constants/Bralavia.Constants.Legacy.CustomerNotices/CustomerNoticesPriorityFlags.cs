namespace Bralavia.Constants.Legacy.CustomerNotices
{
  // CustomerNoticesPriorityFlags: bits of CUSTOMER_NOTICES_PRIORITY.CNP_FLAGS, one per priority option
  public enum CustomerNoticesPriorityFlags : int
  {
    HighPriority = 0x00000001,
    NormalPriority = 0x00000002,
    LowPriority = 0x00000004
  } // CustomerNoticesPriorityFlags
}
