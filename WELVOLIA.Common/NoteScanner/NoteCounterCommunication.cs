/*
 * Whether a note counter is read over a serial port or from a file.
 */
namespace WELVOLIA.Common.NoteScanner
{
    public enum NoteCounterCommunication
    {
        Serial = 0,
        File = 1
    }
}
