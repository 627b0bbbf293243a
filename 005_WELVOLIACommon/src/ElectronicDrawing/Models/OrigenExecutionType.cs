/*
 * Where a draw execution started: a report is 1, a launch is 2.
 */
namespace WELVOLIA.Common.ElectronicDrawing.Models
{
  public enum OrigenExecutionType
  {
    FromReport = 1,
    FromLaunch = 2
  }
}
