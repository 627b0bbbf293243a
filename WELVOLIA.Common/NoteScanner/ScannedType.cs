/*
 * Kinds of scan result: currencies, tickets, errors or information messages.
 */
namespace WELVOLIA.Common.NoteScanner
{
    public enum ScannedType
    {
        Currencies = 0,
        Tickets = 1,
        Error = 2,
        Information = 3,
    }
}
