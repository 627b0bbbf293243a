/*
 * A scanner result reports its kind through GetScannedType, so handlers can branch on it.
 */
namespace WELVOLIA.Common.NoteScanner
{
    public interface IScanned
    {
        ScannedType GetScannedType();
    }
}
