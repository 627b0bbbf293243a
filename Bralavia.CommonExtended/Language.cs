/*
 * Maps the language codes stored in general parameters for the GUI and the cashier to
 * LanguageIdentifier values.
 */
using System;
using System.Data.SqlClient;

using WELVOLIA.Common;

namespace Bralavia.CommonExtended
{
  public class Language
  {
    public static String GetBralaviaGUILanguage()
    {
      return GeneralParam.GetString("BralaviaGUI", "Language");
    }

    public static String GetCashierLanguage()
    {
      return GeneralParam.GetString("Cashier", "Language");
    }

    public static LanguageIdentifier GetBralaviaGUILanguageId()
    {
      return GetLanguageId(GetBralaviaGUILanguage());
    }

    public static LanguageIdentifier GetCashierLanguageId()
    {
      return GetLanguageId(GetCashierLanguage());
    }
   
    /// <summary>
    /// Matching lowercases the input first, so EN-US gives English, while unlisted codes such as en
    /// fall to Portuguese; language must not be null.
    /// </summary>
    public static LanguageIdentifier GetLanguageId(String language)
    {
      LanguageIdentifier _culture;
      switch(language.ToLower()) {
        case "es":
          _culture = LanguageIdentifier.Spanish;
          break;
        case "en-us":
          _culture = LanguageIdentifier.English;
          break;
        case "fr":
          _culture = LanguageIdentifier.French;
          break;
        case "uk":
          _culture = LanguageIdentifier.Ukrainian;
          break;
        default:
          _culture = LanguageIdentifier.Portuguese;
          break;
      }
      
      return _culture;
     
    }

  }
}
