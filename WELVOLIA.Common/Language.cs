namespace WELVOLIA.Common
{
  using System;

  public class Language
  {
    public static String GetBralaviaGUILanguage()
    {
      return GeneralParam.GetString("BralaviaGUI", "Language");
    } // GetBralaviaGUILanguage

    /// <summary>
    /// Return the language set in the cashier
    /// </summary>
    /// <returns> String with language </returns>
    public static String GetCashierLanguage()
    {
      return GeneralParam.GetString("Cashier", "Language");
    } // GetCashierLanguage

    public static LanguageIdentifier GetBralaviaGUILanguageId()
    {
      return GetLanguageId(GetBralaviaGUILanguage());
    } // GetBralaviaGUILanguageId

    /// <summary>
    /// Return the language identifier set in the cashier
    /// </summary>
    /// <returns> LanguageIdentifier </returns>
    public static LanguageIdentifier GetCashierLanguageId()
    {
      return GetLanguageId(GetCashierLanguage());
    } // GetCashierLanguageId

    /// <summary>
    /// Maps a language code, case-insensitively, to its identifier; any unlisted code gives
    /// EnglishNeutral. A null code throws.
    /// </summary>
    public static LanguageIdentifier GetLanguageId(String language)
    {
      LanguageIdentifier _lang_id;

      switch (language.ToLower())
      {
        case "es":
          _lang_id = LanguageIdentifier.Spanish;

          break;
        case "en-us":
          _lang_id = LanguageIdentifier.English;

          break;
        case "fr":
          _lang_id = LanguageIdentifier.French;

          break;
        case "uk":
          _lang_id = LanguageIdentifier.Ukrainian;

          break;
        default:
          _lang_id = LanguageIdentifier.EnglishNeutral;

          break;
      } // End Switch

      return _lang_id;

    } // GetLanguageId
  }
}
