/*
 * Enums for customer notices: where a notice shows, numbered 1 to 3 rather than the 1, 2, 4 bits
 * of CustomerNoticesPriorityFlags, the field positions of an option row, active status, and return
 * mode.
 */
namespace WELVOLIA.Common.CustomerNotices
{
  public enum CustomerNoticesPriorityOptions
  {
    ShowInCashier = 1,
    ShowInReception = 2,
    ShowInGamingTables = 3
  }

  public enum CustomerNoticesPriorityOptionField : int
  {
    OptionFieldIdx = 0,
    OptionFieldChecked = 1,
    OptionFieldName = 2
  }

  public enum CustomerNoticesStatus : int
  {
    Inactive = 0,
    Active = 1
  }

  public enum CustomerNoticesReturnMode : int
  {
    ReturnAllNotices = 0,
    ReturnAllNoticesOnlyIfCustomerHasPopups = 1
  }
}
