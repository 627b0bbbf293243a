using System;

namespace WELVOLIA.Common.TITO
{
  // Utils: the TITO mode checks that the code names as WELVOLIA.Common.TITO.Utils (IsTitoMode, IsMico2
  // and IsMico3); the ticket address (Utils.TicketAddress.cs) hands on to WELVOLIA.CommonA.TITO.Utils.
  public partial class Utils
  {
    // True if the system is working in TITO mode: TITO, GamingHall or MICO2
    public static Boolean IsTitoMode()
    {
      SYSTEM_MODE _system_mode;

      _system_mode = Misc.SystemMode();

      return _system_mode == SYSTEM_MODE.TITO
          || _system_mode == SYSTEM_MODE.GAMINGHALL
          || _system_mode == SYSTEM_MODE.MICO2;
    } // IsTitoMode

    public static Boolean IsMico2()
    {
      return Misc.SystemMode() == SYSTEM_MODE.MICO2;
    } // IsMico2

    public static Boolean IsMico3()
    {
      return GeneralParam.GetBoolean("MICO3", "Enabled", false) && Misc.SystemMode() == SYSTEM_MODE.MICO2;
    } // IsMico3
  } // Utils
}
