/*
 * Data bit settings 5 to 8, mapped to the codes 0x0 to 0x3.
 */
namespace WELVOLIA.Common.NoteScanner
{
  public enum NoteCounterDatabits
  {
    DATABITS_5 = 0x0,
    DATABITS_6 = 0x1,
    DATABITS_7 = 0x2,
    DATABITS_8 = 0x3,
  }
}
