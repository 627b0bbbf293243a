using System.Transactions;

namespace WELVOLIA.Common.CollectionImport
{
  internal interface IImportCollectionFile
  {
    /// <summary>
    /// Raised for each item read during import, carrying its ImportedType.
    /// </summary>
    event ImportedReadEventHandler ImportedReadEvent;

    /// <summary>
    /// Validate file format
    /// </summary>
    void Validate();

    /// <summary>
    /// Import soft count
    /// </summary>
    bool Import();
  }
}
