using WELVOLIA.CommonA;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Provides access to the LanguageResources, CurrencyExchange, etc.
  /// </summary>
  public static class ResourceService
  {
    /// <summary>
    /// Wires the delegates before any member of this class is used, so currency formatting is ready
    /// before the resources load.
    /// </summary>
    static ResourceService()
    {
      LanguageResource.CurrencyExchangeDelegate = WELVOLIA.CommonA.CurrencyExchange.Create;
      Currency.FormatGetFormattedDecimalsDelegate = WELVOLIA.CommonA.Format.GetFormattedDecimals;
    }

    /// <summary>
    /// Shared by Init and InitBralaviaGUI, so whichever runs first fixes the language and the other
    /// becomes a no-op.
    /// </summary>
    public static bool m_init = false;

    /// <summary>
    /// Initializes the Resources
    /// </summary>
    public static void Init()
    {
      if (m_init)
      {
        return;
      }

      m_init = true;

      // Parameters are started first because the language lookups below may read them.
      GeneralParamService.Init();

      LanguageIdentifier _language_id = Language.GetCashierLanguageId();
      string _language_name = Language.GetCashierLanguage();

      Init((int)_language_id, _language_name, false);
    } // Init

    public static void InitBralaviaGUI()
    {
      if (m_init)
      {
        return;
      }

      m_init = true;

      GeneralParamService.Init();

      LanguageIdentifier _language_id = Language.GetBralaviaGUILanguageId();
      string _language_name = Language.GetBralaviaGUILanguage();

      Init((int)_language_id, _language_name, false);
    } // InitBralaviaGUI

    private static void Init(int languageId, string cultureName, bool createFolders)
    {
      // With no configured language name, the current culture of the thread is used instead.
      if (string.IsNullOrEmpty(cultureName))
      {
        cultureName = System.Globalization.CultureInfo.CurrentCulture.Name;
      }

      Resource.Init(languageId, cultureName, createFolders);
    } // Init
  } // ResourceService
}
