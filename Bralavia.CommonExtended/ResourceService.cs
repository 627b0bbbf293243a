using System;
using System.Globalization;
using WELVOLIA.Common;

namespace Bralavia.CommonExtended
{
  /// <summary>
  /// Initializes the shared resource and general parameter services once per process and sets up
  /// currency formatting delegates.
  /// </summary>
  public static class ResourceService
  {
    public static Boolean  m_init = false;

    static ResourceService()
    {

      // The static constructor runs before any Init call, so the currency and format delegates
      // exist before resources load.
      LanguageResource.CurrencyExchangeDelegate = new CurrencyExchange.CreateCurrencyExchangeDelegate(CurrencyExchange.GetCurrencyExchange);
      Currency.FormatGetFormattedDecimalsDelegate = new Format.GetFormattedDecimalsDelegate(Format.GetFormattedDecimals);
    }


    public static void Init()
    {
      Init(false);
    }
    public static void Init(Boolean isOffline)
    {
      // Only the first time.
      is_Offline = isOffline;
      // The flag check and set are not locked, so two threads calling at the same time could both
      // initialize.
      if (m_init)
      {
        return;
      }
      m_init = true;

      // Init general params from Service
      GeneralParamService.Init();

      String _language = String.Empty;
      LanguageIdentifier _language_identifier = Language.GetCashierLanguageId();

      _language = Language.GetCashierLanguage();

      // Init Resource
      Init((int)_language_identifier, _language, false);

    } // Init

    /// <summary>
    /// Shares the same m_init flag as Init. Whichever runs first decides the language that is used.
    /// </summary>
    public static void InitBralaviaGUI()
    {
      // Only the first time.
      if (m_init)
      {
        return;
      }
      m_init = true;

      // Init general params from Service
      GeneralParamService.Init();

      LanguageIdentifier _language_identifier = Language.GetBralaviaGUILanguageId();
      String _language = Language.GetBralaviaGUILanguage();

      // Init Resource
      Init((int)_language_identifier, _language, false);

    } // InitBralaviaGUI

    //------------------------------------------------------------------------------
    // PURPOSE: Initialized Resource static class.
    //
    //  PARAMS:
    //      - INPUT: 
    //            - LanguageId: ID of language
    //            - CultureName: Name of the culture
    //            - CreateFolders
    //
    private static void Init(int languageId, string cultureName, bool createFolders)
    {
      // An empty language name falls back to the current thread culture.
      if (String.IsNullOrEmpty(cultureName))
      {
        cultureName = System.Globalization.CultureInfo.CurrentCulture.Name;
      }
      
      WELVOLIA.Common.Resource.Init(languageId, cultureName, createFolders);

    } // Init

    public static bool is_Offline;
  }
}
