//------------------------------------------------------------------------------
//   DESCRIPTION: Manage Development emnironment variable
//------------------------------------------------------------------------------

using System;
using System.Text;
using System.Collections;
using System.Windows.Forms;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Development-environment helpers driven by process environment variables: a development flag, a
  /// sorted dump of all variables to the log, monitor numbers per role, and placing a form on a
  /// chosen screen.
  /// </summary>
  public static class Development
  {
    /// <summary>
    /// Set on the first read of Enabled, whatever the result, so the message is logged at most once
    /// and only if the variable existed at that first read.
    /// </summary>
    static Boolean m_init = false;

    public static bool Enabled
    {
      get
      {
        Boolean _enabled;

        // Read again on every access, so only the variable's presence counts, not its value.
        _enabled = (Environment.GetEnvironmentVariable("LKS_VC_DEV") != null);

        if (!m_init)
        {
          if (_enabled)
          {
            Log.Message("Development variable defined!");
          }

          m_init = true;
        }

        return _enabled;
      }
    }

    public static void DumpVariables()
    {
      IDictionary _env_vars;           //For all key-value pairs
      StringBuilder _string_env_vars;  //For print
      String _value;
      const String INDENT = "    ";

      _string_env_vars = new StringBuilder();

      //  Enumerates all the current process environment variables
      _env_vars = Environment.GetEnvironmentVariables();

      // Get the names of the environment variables as a string array.
      String[] _keys = new String[_env_vars.Keys.Count];
      _env_vars.Keys.CopyTo(_keys, 0);

      // Sort the array and retrieve the value of each environment variable.
      Array.Sort(_keys);

      _string_env_vars.AppendLine();

      _string_env_vars.AppendLine("<ENVIRONMENT>");

      foreach (String _key in _keys)
      {
        // Each line is four spaces then KEY=VALUE, in sorted key order, e.g. "    TEMP=value".
        _value = (String)_env_vars[_key];
        _string_env_vars.AppendLine(INDENT + _key + "=" + _value);
      }

      _string_env_vars.AppendLine("</ENVIRONMENT>");

      Log.Message(_string_env_vars.ToString());
    } // DumpVariables

    /// <summary>
    /// Returns 0 when the variable is missing, empty or not an integer, e.g. "2" gives 2 and "two"
    /// gives 0; negative numbers pass through, and SetFormOnMonitor maps them to screen 0.
    /// </summary>
    private static Int32 GetDevScreen(String EnvironmentVariableName)
    {
      String _env_var_value;
      Int32 _env_var_number = 0;

      _env_var_value = Environment.GetEnvironmentVariable(EnvironmentVariableName);

      if (!String.IsNullOrEmpty(_env_var_value))
      {
        if (!Int32.TryParse(_env_var_value, out _env_var_number))
        {
          _env_var_number = 0;
        }
      }

      return _env_var_number;
    }

    public static Int32 GetDevMonitorGUI()
    {
      return GetDevScreen("LKS_VC_DEV_SCREEN_GUI");
    }

    public static Int32 GetDevMonitorCashier()
    {
      return GetDevScreen("LKS_VC_DEV_SCREEN_CASHIER");
    }

    public static void SetFormOnMonitor(Form FormToRelocate, Int32 ShowOnMonitorNumber)
    {
      if (FormToRelocate == null)
      {
        return;
      }

      Screen[] _screens;
      _screens = Screen.AllScreens;

      // Numbers out of range fall back to the first entry of AllScreens, e.g. 5 with three screens
      // becomes 0.
      if (ShowOnMonitorNumber < 0 || ShowOnMonitorNumber >= _screens.Length)
      {
        ShowOnMonitorNumber = 0;
      }

      Boolean _restore_state = false;
      // A maximized form is set to Normal before the move and maximized again afterwards, so it
      // ends maximized at the new location.
      if (FormToRelocate.WindowState == FormWindowState.Maximized)
      {
        FormToRelocate.WindowState = FormWindowState.Normal;
        _restore_state = true;
      }

      // Manual start position makes the form keep the Location set next.
      FormToRelocate.StartPosition = FormStartPosition.Manual;
      FormToRelocate.Location = _screens[ShowOnMonitorNumber].WorkingArea.Location;

      if (_restore_state)
      {
        FormToRelocate.WindowState = FormWindowState.Maximized;
      }
    }
  }
}
