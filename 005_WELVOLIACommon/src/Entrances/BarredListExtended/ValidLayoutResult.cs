/*
 * Outcomes of a layout check: OK is 1, then bad data, missing mandatory fields, error.
 */
namespace WELVOLIA.Common.Entrances.BarredListExtended
{
  public enum ValidLayoutResult
  {
    Ok = 1,
    ErrorData = 2,
    ErrorMandatoryFields = 3,
    Error = 4
  }
}
