/*
 * Information message kinds; zero means an undefined currency.
 */
namespace WELVOLIA.Common.NoteScanner
{

  public enum InformationType
  {
    UNDEFINED_CURRENCY = 0,
    NOTECOUNTER_INITIALIZED = 1,
    LABEL_RECEIVED = 2,
  };
}
