/*
 * Serial ports COM1 to COM20, each stored as its port number minus one, so COM1 is 0 and COM20 is
 * 19.
 */
namespace WELVOLIA.Common.NoteScanner
{
    public enum NoteCounterPort
    {
        COM1 = 0,
        COM2 = 1,
        COM3 = 2,
        COM4 = 3,
        COM5 = 4,
        COM6 = 5,
        COM7 = 6,
        COM8 = 7,
        COM9 = 8,
        COM10 = 9,
        COM11 = 10,
        COM12 = 11,
        COM13 = 12,
        COM14 = 13,
        COM15 = 14,
        COM16 = 15,
        COM17 = 16,
        COM18 = 17,
        COM19 = 18,
        COM20 = 19
    }
}
