/*
 * Application identifiers: cashier is 0, GUI is 2 and SAS host is 5, and other numbers have no
 * name.
 */
namespace WELVOLIA.Common
{
  public enum XMLApp
  {
    CASHIER = 0,
    GUI = 2,
    SAS_HOST = 5,
  }
}
