namespace Bralavia.Drawings.Application.CashDeskDrawSettings
{
  // CashDeskDrawGroups: the general-param groups of a cash desk draw; draw 0 has no suffix, draw N the suffix ".0N".
  public static class CashDeskDrawGroups
  {
    public const string Draw = "CashDesk.Draw";
    public const string DrawConfiguration = "CashDesk.DrawConfiguration";
  } // CashDeskDrawGroups
}
