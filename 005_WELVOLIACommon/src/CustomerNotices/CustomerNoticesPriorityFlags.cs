/*
 * Bit flags for where notices show; cashier plus reception combines to 3.
 */
namespace WELVOLIA.Common.CustomerNotices
{
  public enum CustomerNoticesPriorityFlags : int
  {
    FlagShowInCashier = 0x00000001,
    FlagShowInReception = 0x00000002,
    FlagShowInGamingTables = 0x00000004
  }
}
