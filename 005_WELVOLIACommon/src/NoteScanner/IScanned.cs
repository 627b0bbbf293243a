/*
 * Scan results expose their kind, so handlers can branch on ScannedType.
 */
namespace WELVOLIA.Common.NoteScanner
{
  public interface IScanned
  {
    ScannedType GetScannedType();
  }
}
