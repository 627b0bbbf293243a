/*
 * Draw outcomes: OK is 1, draw closed or disabled is 2, no winners is 3.
 */
namespace WELVOLIA.Common.ElectronicDrawing.Models
{
  public enum DrawResultCode
  {
    OK = 1,
    CloseOrDisableDraw= 2,
    NotFindWinners = 3
  }
}
