/*
 * Handler signature for scan results delivered as IScanned, used by IScanner's event.
 */
namespace WELVOLIA.Common.NoteScanner
{
  public delegate void NoteCounterReceivedEventHandler(IScanned e);
}
