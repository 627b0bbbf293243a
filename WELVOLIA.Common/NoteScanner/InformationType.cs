/*
 * Kinds of information message a note counter can report, starting at zero.
 */
namespace WELVOLIA.Common.NoteScanner
{
    public enum InformationType
    {
        UNDEFINED_CURRENCY = 0,
        NOTECOUNTER_INITIALIZED = 1,
        LABEL_RECEIVED = 2,
        DIRECT_MESSAGE = 3
    }
}
