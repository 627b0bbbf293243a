/*
 * Lets the process-wide ServicePointManager.SecurityProtocol be overridden by a general parameter
 * read from the database, and logs the starting value once per process.
 */
namespace WELVOLIA.Common.Helpers
{
  public static class ServicePointManagerHelper
  {
    private static bool _securityProtocolLogged;

    public static System.Net.SecurityProtocolType SecurityProtocol
    {
      get
      {
        return System.Net.ServicePointManager.SecurityProtocol;
      }
    }

    public static string GetSecurityProtocolFromDb()
    {
      try
      {
        return GeneralParam.GetString("ServicePointManager", "SecurityProtocol", "");
      }
      catch
      {
        // Any failure reading the parameter yields null, which ApplySecurityProtocol treats the
        // same as an empty value and ignores.
        return null;
      }
    }

    public static void ApplySecurityProtocolFromDb()
    {
      ApplySecurityProtocol(GetSecurityProtocolFromDb());
    }

    public static void ApplySecurityProtocol(string value)
    {
      if (!_securityProtocolLogged)
      {
        _securityProtocolLogged = true;
        Log.Message("Current ServicePointManager.SecurityProtocol = " + System.Net.ServicePointManager.SecurityProtocol);
      }

      int spm;
      // The value must be the enum's numeric value as a string: names fail int.TryParse and are
      // ignored, as is a value equal to the current setting. If the assignment is rejected, the
      // error is logged and the old setting stays.
      if (!string.IsNullOrEmpty(value)
        && int.TryParse(value, out spm)
        && spm != (int)System.Net.ServicePointManager.SecurityProtocol)
      {
        Log.Message(string.Format("Applying ServicePointManager.SecurityProtocol = {0} from database", spm));

        try
        {
          System.Net.ServicePointManager.SecurityProtocol = (System.Net.SecurityProtocolType)spm;
        }
        catch
        {
          Log.Message("Can not apply value. Current ServicePointManager.SecurityProtocol = " + System.Net.ServicePointManager.SecurityProtocol);
        }
      }
    }
  }
}
