/*
 * Development-mode helpers read from environment variables: a flag set by the presence of
 * LKS_VC_DEV, a sorted dump of every variable to the log, two monitor numbers, and moving a form
 * onto a chosen monitor.
 */
using System;
using System.Collections;
using System.Text;
using WELVOLIA.Common;
using System.Windows.Forms;

namespace WELVOLIA.Common
{
  public static class Development
  {
    /// <summary>
    /// Set on the first read of Enabled, so the message is logged at most once while the variable
    /// is still checked on every read.
    /// </summary>
    private static Boolean m_init = false;

    public static Boolean Enabled
    {
      get
      {
        Boolean _enabled;

        _enabled = Environment.GetEnvironmentVariable("LKS_VC_DEV") != null;

        if (!m_init)
        {
          if (_enabled)
          {
            Bralavia.Logger.Log.Message("Development variable defined!");
          }
          m_init = true;
        }

        return _enabled;
      }
    }

    public static void DumpVariables()
    {
      IDictionary _environment_variables;
      StringBuilder _environment_builder;
      String _env_value;

      _environment_builder = new StringBuilder();
      _environment_variables = Environment.GetEnvironmentVariables();

      String[] _list;
      _list = new String[_environment_variables.Keys.Count];
      _environment_variables.Keys.CopyTo(_list, 0);
      // Sorted keys give a stable order; the log gets one block between <ENVIRONMENT> tags with an
      // indented NAME=value line per variable.
      Array.Sort(_list);

      _environment_builder.AppendLine();
      _environment_builder.AppendLine("<ENVIRONMENT>");
      String _identation = "    ";

      foreach (String _key in _list)
      {
        _env_value = (String)_environment_variables[_key];
        _environment_builder.AppendLine(_identation + _key + "=" + _env_value);
      }

      _environment_builder.AppendLine("</ENVIRONMENT>");
      Bralavia.Logger.Log.Message(_environment_builder.ToString());
    }

    private static Int32 GetDevScreen(String EnvironmentVariableName)
    {
      String _env_value;
      Int32 _screen;

      _screen = 0;

      _env_value = Environment.GetEnvironmentVariable(EnvironmentVariableName);
      // Unset, empty or non-numeric values give 0, e.g. "2" returns 2 and "abc" returns 0;
      // negative numbers pass through unchanged.
      if (!String.IsNullOrEmpty(_env_value) && !Int32.TryParse(_env_value, out _screen))
      {
        _screen = 0;
      }

      return _screen;
    }

    public static Int32 GetDevMonitorGUI()
    {
      return GetDevScreen("LKS_VC_DEV_SCREEN_GUI");
    }

    public static Int32 GetDevMonitorCashier()
    {
      return GetDevScreen("LKS_VC_DEV_SCREEN_CASHIER");
    }

    public static void SetFormOnMonitor(Form FormToRelocate, int ShowOnMonitorNumber)
    {
      if (FormToRelocate == null)
      {
        return;
      }

      Screen[] _screens = Screen.AllScreens;
      // With two screens, 2 or -1 becomes 0, the first screen.
      if (ShowOnMonitorNumber < 0 || ShowOnMonitorNumber >= _screens.Length)
      {
        ShowOnMonitorNumber = 0;
      }

      // A maximized form is restored, moved, then maximized again, so it maximizes on the target
      // monitor instead of its old one.
      var _maximize = false;
      if (FormToRelocate.WindowState == FormWindowState.Maximized)
      {
        FormToRelocate.WindowState = FormWindowState.Normal;
        _maximize = true;
      }

      FormToRelocate.StartPosition = FormStartPosition.Manual;
      FormToRelocate.Location = _screens[ShowOnMonitorNumber].WorkingArea.Location;

      if (_maximize)
      {
        FormToRelocate.WindowState = FormWindowState.Maximized;
      }
    }
  }
}
