/*
 * Data bit counts are stored as positions, so DATABITS_8 is 3, not 8.
 */
namespace WELVOLIA.Common.NoteScanner
{
    public enum NoteCounterDatabits
    {
        DATABITS_5 = 0,
        DATABITS_6 = 1,
        DATABITS_7 = 2,
        DATABITS_8 = 3
    }
}
