/*
 * Handler signature for ImportedReadEvent, receiving the IImported item that was read.
 */
namespace WELVOLIA.Common.CollectionImport
{
  public delegate void ImportedReadEventHandler(IImported e);
}
