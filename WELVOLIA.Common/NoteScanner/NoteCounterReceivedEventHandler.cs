/*
 * Callback that hands a scanned result to listeners, which can check its GetScannedType.
 */
namespace WELVOLIA.Common.NoteScanner
{
    public delegate void NoteCounterReceivedEventHandler(IScanned e);
}
