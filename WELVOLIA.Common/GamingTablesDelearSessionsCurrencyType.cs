/*
 * Holds the fills, credits and drop amounts, each as a Currency.
 */
namespace WELVOLIA.Common
{
  public class GamingTablesDelearSessionsCurrencyType
  {
    public Currency FillsAmount;
    public Currency CreditsAmount;
    public Currency DropAmount;
  }
}
