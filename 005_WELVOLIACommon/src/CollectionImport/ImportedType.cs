/*
 * Kinds an IImported item reports: Error is 0, then SoftCount and Event.
 */
namespace WELVOLIA.Common.CollectionImport
{
  public enum ImportedType
  {
    Error,
    SoftCount,
    Event,
  }
}
