/*
 * Marker interface for import notifications, each reporting its kind through GetImportedType, and
 * the delegate that carries them.
 */
using SharedDefinitions = WELVOLIA.Common.Enums.SharedDefinitions;

namespace WELVOLIA.Common.CollectionImport
{
    public interface IImported
    {
        SharedDefinitions.ImportedType GetImportedType();
    }
    public delegate void ImportedReadEventHandler(IImported e);
}
