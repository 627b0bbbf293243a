namespace Bralavia.Constants.Legacy.CustomerNotices
{
  // CustomerNoticesStatus: state of a customer notice (CUSTOMER_NOTICES.CN_STATUS); numbers of the 005
  // copy (Inactive 0, Active 1)
  public enum CustomerNoticesStatus
  {
    Deactive = 0,
    Active = 1
  } // CustomerNoticesStatus
}
