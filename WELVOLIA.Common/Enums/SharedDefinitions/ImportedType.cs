/*
 * Kinds of import notification that IImported.GetImportedType returns.
 */
namespace WELVOLIA.Common.Enums.SharedDefinitions
{
  public enum ImportedType
  {
    Error,
    SoftCount,
    Event,
    Warning
  }
}
