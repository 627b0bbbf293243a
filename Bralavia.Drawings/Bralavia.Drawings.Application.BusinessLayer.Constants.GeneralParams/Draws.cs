namespace Bralavia.Drawings.Application.BusinessLayer.Constants.GeneralParams
{
  // Draws: the general-param groups and keys the draw requests are built from.
  public static class Draws
  {
    public const string GroupCashier = "Cashier";
    public const string IgnoreOnlyToday = "Draws.IgnoreOnlyToday";
    public const string HoursBeforeTodayOpening = "Draws.HoursBeforeTodayOpening";
    public const string GroupDrawTicket = "Cashier.DrawTicket";
    public const string MaxTicketsPerOperation = "MaxTicketsPerOperation";
  } // Draws
}
