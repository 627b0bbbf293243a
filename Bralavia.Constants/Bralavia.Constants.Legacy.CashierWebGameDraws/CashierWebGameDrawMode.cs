// CashierWebGameDrawMode: where the cashier web game draw is played (CashDesk.Draw / Tablet.GameTerminalMode). The
// numbers of the 005 copy (005 CashierWebGameDraws.cs: GameTerminalSetting 0, TerminalCashierWebGame 1) are kept.
namespace Bralavia.Constants.Legacy.CashierWebGameDraws
{
  public enum CashierWebGameDrawMode
  {
    SETTING_TABLE = 0,
    MODE_WEBGAME = 1,
  } // CashierWebGameDrawMode
}
