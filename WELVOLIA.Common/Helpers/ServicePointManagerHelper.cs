/*
 * Applies a security protocol, read as a numeric string from general parameters, to the
 * process-wide ServicePointManager setting. ApplySecurityProtocolFromDb feeds
 * GetSecurityProtocolFromDb into ApplySecurityProtocol. That method logs the starting value once
 * per process through the static flag. It assigns the new value only when the string parses as
 * Int32 and differs from the current value.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;

namespace WELVOLIA.Common.Helpers
{
  public static class ServicePointManagerHelper
  {
    public static SecurityProtocolType SecurityProtocol
    {
      get { return ServicePointManager.SecurityProtocol; }
    }

    private static bool _securityProtocolLogged = false;

    public static String GetSecurityProtocolFromDb()
    {
      try
      {
        var _securityProtocol = GeneralParam.GetString("ServicePointManager", "SecurityProtocol", "");

        return _securityProtocol;
      }
      catch
      {
        // A null here makes ApplySecurityProtocol change nothing.
        return null;
      }
    }

    public static void ApplySecurityProtocolFromDb()
    {
      ApplySecurityProtocol(GetSecurityProtocolFromDb());
    }

    public static void ApplySecurityProtocol(String value)
    {
      if (!_securityProtocolLogged)
      {
        _securityProtocolLogged = true;
        Bralavia.Logger.Log.Message(String.Format("Current ServicePointManager.SecurityProtocol = {0}", ServicePointManager.SecurityProtocol));
      }

      Int32 _securityProtocol;
      if (!String.IsNullOrEmpty(value) && Int32.TryParse(value, out _securityProtocol) && _securityProtocol != (Int32)ServicePointManager.SecurityProtocol)
      {
        Bralavia.Logger.Log.Message(String.Format("Applying ServicePointManager.SecurityProtocol = {0} from database", _securityProtocol));

        // If the setter rejects the value, the failure is logged and the previous protocol stays
        // in force. An unparsable string such as "abc" never reaches this point.
        try
        {
          ServicePointManager.SecurityProtocol = (SecurityProtocolType)_securityProtocol;
          Bralavia.Logger.Log.Message(String.Format("Current ServicePointManager.SecurityProtocol = {0}", ServicePointManager.SecurityProtocol));
        }
        catch
        {
          Bralavia.Logger.Log.Message(String.Format("Can not apply value. Current ServicePointManager.SecurityProtocol = {0}", ServicePointManager.SecurityProtocol));
        }
      }
    }

  }
}
