using System;
using System.Collections.Generic;
using WELVOLIA.Common;

namespace Bralavia.Database
{
  public class Misc_Database
  {
    /// <summary>
    /// Start of the trading day that contains DateTime. Opening 08:30 with 2024-05-10 07:00 gives
    /// 2024-05-09 08:30, and with 09:00 it gives 2024-05-10 08:30. An instant exactly at the
    /// opening time belongs to the new day.
    /// </summary>
    public static DateTime Opening(DateTime DateTime, Int32 OpeningHour, Int32 OpeningMinutes)
    {
      DateTime Opening;

      // Today Opening
      DateTime _aux = DateTime;
      _aux = DateTime;
      // The constructor throws if the hour is outside 0-23 or the minutes are outside 0-59.
      Opening = new DateTime(_aux.Year, _aux.Month, _aux.Day, OpeningHour, OpeningMinutes, 0);
      if (Opening > DateTime)
      {
        Opening = Opening.AddDays(-1);
      }

      return Opening;
    }

    public static DateTime Opening(DateTime DateTime)
    {
      Int32 OpeningHour;
      Int32 OpeningMinutes;

      // The opening time is read from the "ClosingTime" settings. If a value is missing or does
      // not parse, TryParse leaves 0, so the default opening is midnight.
      Int32.TryParse(WELVOLIA.Common.Misc.ReadGeneralParams("BralaviaGUI", "ClosingTime"), out OpeningHour);
      Int32.TryParse(WELVOLIA.Common.Misc.ReadGeneralParams("BralaviaGUI", "ClosingTimeMinutes"), out OpeningMinutes);

      return Opening(DateTime, OpeningHour, OpeningMinutes);
    }

    public static DateTime TodayOpening()
    {
      // Uses database time, not the local clock, so every host agrees on the trading day.
      return Opening(WGDB.Now);
    } // TodayOpening
  
    //------------------------------------------------------------------------------
    // PURPOSE: Return if the current site is a Multi-Site Center
    //
    // RETURNS:
    //      True: Site is Center / False: Site is Member
    //      
    public static Boolean IsCenter()
    {
      return GeneralParam.GetBoolean("MultiSite", "IsCenter", false);
    } // IsCenter

    //------------------------------------------------------------------------------
    // PURPOSE: Returns whether current site is a Multi-Site Member
    //
    // RETURNS:
    //      True: Site is Member / False: Site is Center    
    //      
    public static Boolean IsMultiSiteMember()
    {
      return GeneralParam.GetBoolean("Site", "MultiSiteMember", false);
    } // IsMultiSiteMember

    //------------------------------------------------------------------------------
    // PURPOSE: Returns the site name
    //
    // RETURNS:
    //      the site name
    //      
    public static String SiteName()
    {
      return GeneralParam.GetString("Site", "Name");
    } // SiteName

    //------------------------------------------------------------------------------
    // PURPOSE: Returns whether the Venue functionality is enabled or not
    //
    // RETURNS:
    //      True: Venue is enabled / False: Venue is not enabled
    //      
    public static Boolean IsVenueEnabled()
    {
      return GeneralParam.GetBoolean("Site", "Venue.Enabled", false);
    } // IsVenueEnabled

    //------------------------------------------------------------------------------
    // PURPOSE: Returns whether the Reception functionality is enabled or not
    //
    // RETURNS:
    //      True: Reception functionality is enabled / False: Reception functionality is not enabled
    //      
    public static Boolean IsReceptionEnabled()
    {
      return GeneralParam.GetBoolean("Reception", "Enabled", false);
    } // IsReceptionEnabled


    public static Boolean IsEnableCashDeskDealerTicketsValidation()
    {
      // Needs buy-in mode on and TITO mode off.
      return GeneralParam.GetBoolean("GamingTable.PlayerTracking", "BuyIn.Mode", false) && !WELVOLIA.Common.TITO.Utils.IsTitoMode();
    }

      public static String ConcatProviderAndTerminal(String Provider, String Terminal)
    {
      return Provider + " - " + Terminal;
    }

    public static String TerminalTypeListToString(TerminalTypes [] TerminalList)
    {
      // Joins the numeric enum values, for example "1, 5, 7", for use in lists such as SQL IN
      // clauses. An empty array gives an empty string.
      return String.Join(", ", Array.ConvertAll(TerminalList, item => ((short)item).ToString()));
    }

    public static String GamingTerminalTypeListToString(Boolean ShowGames = true)
    {
      return TerminalTypeListToString(GamingTerminalTypeList(ShowGames));
    }
    
    /// <summary>
    /// With ShowGames set, the last entry depends on the dealer-ticket setting: SPP_TEMPORARY_TITO
    /// replaces TITO, and the two never appear together.
    /// </summary>
    public static WELVOLIA.Common.TerminalTypes[] GamingTerminalTypeList(Boolean ShowGames = true)
    {
      if (ShowGames == true)
      {
        return new List<TerminalTypes>()
        {
          TerminalTypes.T3GS,
          TerminalTypes.SAS_HOST,
          TerminalTypes.OFFLINE,
          TerminalTypes.WIN,
          TerminalTypes.PARIPLAY,
          TerminalTypes.SPP_TITO,
          TerminalTypes.SPP_VOUCHER,
          Misc_Database.IsEnableCashDeskDealerTicketsValidation() ? TerminalTypes.SPP_TEMPORARY_TITO : TerminalTypes.TITO
        }.ToArray();
      }
      else
      {
        return new TerminalTypes[]
        {
          TerminalTypes.T3GS,
          TerminalTypes.SAS_HOST,
          TerminalTypes.OFFLINE,
          TerminalTypes.PARIPLAY
        };
      }
    }

    public static Boolean IsCashlessMode()
    {
      return Misc.SystemMode() == SYSTEM_MODE.CASHLESS;
    } // IsCashlessMode

    //------------------------------------------------------------------------------
    // PURPOSE: Mico2 mode is enabled.
    //
    // RETURNS:
    //      True: MICO2 mode is enabled / False: MICO2 mode is not enabled
    //      
    public static Boolean IsMico2Mode()
    {
      return Misc.SystemMode() == SYSTEM_MODE.MICO2;
    } // IsMico2Mode
    
    //------------------------------------------------------------------------------
    // PURPOSE: check whether the "Credit Line" feature is enabled
    //
    // RETURNS:
    //      True: Credit Line feature is enabled / False: Credit Line feature is not enabled
    //      
    public static Boolean IsCreditLineEnabled()
    {
      return GeneralParam.GetBoolean("CreditLine", "Enabled", false);
    }

    public static Boolean IsChipsValueTypeEnabled()
    {
      return GeneralParam.GetBoolean("FeatureChips", "ValueType.Enabled", false);
    }

    public static Boolean IsChipsNonRedeemableTypeEnabled()
    {
      return GeneralParam.GetBoolean("FeatureChips", "NonRedeemableType.Enabled", false);
    }

    public static Boolean IsChipsColorTypeEnabled()
    {
      return GeneralParam.GetBoolean("FeatureChips", "ColorType.Enabled", false);
    }

    public static Boolean IsGamingTablesEnabled()
    {
      return GeneralParam.GetBoolean("Features", "GamingTables", false);
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Returns if the Cage funcionality is enabled or not
    //
    // RETURNS:
    //      True: Cage is enable / False: Cage is not enable
    //      
    public static Boolean IsCageEnabled()
    { 
      return GeneralParam.GetBoolean("Cage", "Enabled", false);
    }
    
  } // Misc_Database
} // Bralavia.Database
