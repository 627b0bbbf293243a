/*
 * Decides whether floor dual currency applies to the running process from two general parameters,
 * TITO mode and the application name; the two checks differ only in which application names they
 * accept.
 */
namespace Bralavia.CommonExtended
{
  using System;
  using Bralavia.Database;
  using WELVOLIA.Common;

  public static partial class CashierInfo
  {
    public static Int32 CashierTerminalId { get; set; }
    public static bool IsFloorDualCurrencyEnabled()
    {
      // Missing FloorDualCurrency.Enabled defaults to false, keeping the feature off.
      bool ticketOrMachinePaidEnabled = WELVOLIA.Common.GeneralParam.GetBoolean("FloorDualCurrency", "Enabled", false) && WELVOLIA.Common.TITO.Utils.IsTitoMode();
      bool isInGuiOrCashier = !string.IsNullOrEmpty(WGDB.GetApplicationName) && (WGDB.GetApplicationName.Equals("CASHIER", StringComparison.OrdinalIgnoreCase) || WGDB.GetApplicationName.Equals("BralaviaGUI", StringComparison.OrdinalIgnoreCase));
      // A missing CurrencyExchange.Enabled defaults to true and negates to false, so dual currency
      // stays off unless currency exchange is explicitly disabled.
      bool checkExpFloorDualCurrencyEnabled = !WELVOLIA.Common.GeneralParam.GetBoolean("CurrencyExchange", "Enabled", true);
      return ticketOrMachinePaidEnabled && isInGuiOrCashier && checkExpFloorDualCurrencyEnabled;
    }

    public static bool IsFloorDualCurrencyEnabledLKT()
    {
      bool ticketOrMachinePaidEnabled = WELVOLIA.Common.GeneralParam.GetBoolean("FloorDualCurrency", "Enabled", false) && WELVOLIA.Common.TITO.Utils.IsTitoMode();
      // Application names match ignoring case; a null or empty name fails before any Equals call.
      bool isInGuiOrCashier = !string.IsNullOrEmpty(WGDB.GetApplicationName) && (WGDB.GetApplicationName.Equals("WCP_Service", StringComparison.OrdinalIgnoreCase) || WGDB.GetApplicationName.Equals("Protocols_Service", StringComparison.OrdinalIgnoreCase) || WGDB.GetApplicationName.Equals("Bralavia.Components.PeriodicTasks", StringComparison.OrdinalIgnoreCase));
      bool checkExpFloorDualCurrencyEnabled = !WELVOLIA.Common.GeneralParam.GetBoolean("CurrencyExchange", "Enabled", true);
      return ticketOrMachinePaidEnabled && isInGuiOrCashier && checkExpFloorDualCurrencyEnabled;
    }

  }
}
