/*
 * Scan result kinds with implicit values 0 to 3, starting at Currencies.
 */
namespace WELVOLIA.Common.NoteScanner
{
    public enum ScannedType
    {
        Currencies,
        Tickets,
        Error,
        Information
    }
}
