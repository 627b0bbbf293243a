// Cashier (part): the pin pad settings PinPadExtern reads: the pin pad enabled flag and whether the
// cashier terminal drives an external pin pad (PINPAD_CASHIER_TERMINALS).
using System;
using System.Collections.Generic;
using WELVOLIA.Common.PinPad;

namespace WELVOLIA.Common
{
  public partial class Cashier
  {
    /// <summary>
    /// The pin pad enabled flag (general param PinPad / Enabled), DefaultValue where it is not set
    /// </summary>
    public static Boolean ReadPinPadEnabled(Int32 DefaultValue)
    {
      return GeneralParam.GetInt32("PinPad", "Enabled", DefaultValue) != 0;
    } // ReadPinPadEnabled

    /// <summary>
    /// True when an enabled pin pad of the current cashier terminal is of the external type
    /// </summary>
    public static Boolean IsPinPadExtern()
    {
      PinPadCashierTerminals _pin_pads;

      _pin_pads = new PinPadCashierTerminals();
      _pin_pads.CashierId = CommonCashierInformation.TerminalId;

      foreach (PinPadCashierTerminal _pin_pad in _pin_pads.DB_GetEnabledList())
      {
        if (_pin_pad.Type == PinPadType.EXTERNO)
        {
          return true;
        }
      }

      return false;
    } // IsPinPadExtern
  } // Cashier
}
