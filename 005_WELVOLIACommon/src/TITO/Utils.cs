using System;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.Common;

namespace WELVOLIA.Common.TITO
{
    public class Utils
    {
    /// <summary>
    /// Returns true if the system is working in TITO mode
    /// </summary>
    /// <returns>True if the system is working in TITO mode: TITO, GamingHall or MICO2</returns>
      public static Boolean IsTitoMode()
      {
      SYSTEM_MODE _system_mode;

      _system_mode = Misc.SystemMode();

      return _system_mode == SYSTEM_MODE.TITO 
          || _system_mode == SYSTEM_MODE.GAMINGHALL 
          || _system_mode == SYSTEM_MODE.MICO2;
      } // IsTitoMode
    /// <summary>
    /// Determines if MICO2 mode is enabled
    /// </summary>
    /// <returns></returns>
    public static Boolean IsMico2 ()
    {
      return Misc.SystemMode () == SYSTEM_MODE.MICO2;
    } // IsMico2
  /// <summary>
  /// Determines if MICO3 mode is enabled
  /// </summary>
  /// <returns></returns>
  public static Boolean IsMico3 ()
    {
      // MICO3 needs MICO2 mode as well; with MICO3.Enabled set in any other mode this returns
      // false.
      return GeneralParam.GetBoolean("MICO3", "Enabled", false) && Misc.SystemMode () == SYSTEM_MODE.MICO2;
    } // IsMico3
  } // class Utils
} // namespace TITO
