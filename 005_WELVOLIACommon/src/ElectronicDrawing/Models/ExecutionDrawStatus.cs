/*
 * Lifecycle of a draw execution: not existing is 0, then pending, canceled, validated.
 */
namespace WELVOLIA.Common.ElectronicDrawing.Models
{
  public enum ExecutionDrawStatus
  {
    NotExist = 0,
    Pending = 1,
    Canceled = 2,
    Validated = 3
  }
}
