// LanguageIdentifier: the language of the GUI and cashier texts (NLS_LANG_ID of the NLS tables). The numbers
// are the Windows primary language ids, as the NLS09 (English) and NLS10 (Spanish) resources show;
// English_US is the en-US locale id and EnglishNeutral, which has no id of its own in the code, follows in order.
namespace WELVOLIA.Common
{
  public enum LanguageIdentifier
  {
    English = 9,
    Spanish = 10,
    French = 12,
    Portuguese = 22,
    Ukrainian = 34,
    EnglishNeutral = 35,
    English_US = 1033
  } // LanguageIdentifier
}
