/*
 * Supported note counter models; None is zero and the default.
 */
namespace WELVOLIA.Common.NoteScanner
{
  public enum NoteCounterModel
  {
    None = 0,

    JetScan4091 = 1,
  }
}
