/*
 * Serial speeds are stored as list positions, not as rates: BAUDRATE_75 is 0 and BAUDRATE_9600 is
 * 11, so casting a member to int never gives the rate itself.
 */
namespace WELVOLIA.Common.NoteScanner
{
    public enum NoteCounterBaudrate
    {
        BAUDRATE_75 = 0,
        BAUDRATE_110 = 1,
        BAUDRATE_134 = 2,
        BAUDRATE_150 = 3,
        BAUDRATE_300 = 4,
        BAUDRATE_600 = 5,
        BAUDRATE_1200 = 6,
        BAUDRATE_1800 = 7,
        BAUDRATE_2400 = 8,
        BAUDRATE_4800 = 9,
        BAUDRATE_7200 = 10,
        BAUDRATE_9600 = 11,
        BAUDRATE_14400 = 12,
        BAUDRATE_19200 = 13,
        BAUDRATE_38400 = 14,
        BAUDRATE_57600 = 15,
        BAUDRATE_115200 = 16,
        BAUDRATE_128000 = 17
    }
}
