/*
 * Contract for anything read during import to report its ImportedType.
 */
namespace WELVOLIA.Common.CollectionImport
{
  public interface IImported
  {
    ImportedType GetImportedType();
  }
}
