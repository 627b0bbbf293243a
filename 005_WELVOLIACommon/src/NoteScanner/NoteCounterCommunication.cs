/*
 * Note counter link: serial, which is zero and the default, or file.
 */
namespace WELVOLIA.Common.NoteScanner
{
  public enum NoteCounterCommunication
  {
    Serial = 0,
    File = 1,
  }
}
