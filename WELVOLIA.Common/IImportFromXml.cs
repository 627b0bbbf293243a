/*
 * Contract for types that import their data from an XML file path.
 */
namespace WELVOLIA.Common
{
    public interface IImportFromXml
    {
        void Import(string xmlPath);
    }
}
