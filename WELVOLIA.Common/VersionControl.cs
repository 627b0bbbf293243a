/*
 * Loads this module's version data from a native library into one static struct and checks it
 * there; the properties then read fields of that struct. IsVersionOk must run first, otherwise the
 * properties return null and 0.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Data.SqlClient;
using System.Runtime.InteropServices;

namespace WELVOLIA.Common
{
  public static class VersionControl
  {
    /// <summary>
    /// Passed by reference to native code, so field order and sizes matter; the three strings are
    /// fixed inline character arrays of 19, 131 and 131 characters, including the terminator.
    /// </summary>
    private struct TYPE_MODULE_ABOUT
    {
      public Int32 m_control_block;
      public Int32 m_client_id;
      public Int32 m_build;
      public Int32 m_database_common_build;
      public Int32 m_database_client_build;

      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 19)]
      public String  m_version;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 131)]
      public String  m_company_name;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 131)]
      public String  m_copyright;
    }

    private static TYPE_MODULE_ABOUT m_module_about;

    //------------------------------------------------------------------------------
    // PURPOSE: DLL Import VersionGetModuleVersion.
    // 
    //  PARAMS:
    //      - INPUT: ModuleName
    //
    //      - OUTPUT: pModuleAbout
    //
    // RETURNS: Error code
    //
    [DllImport("CommonBase")]
    private static extern Int32 CommonBase_VersionGetModuleVersion(String ModuleName, ref TYPE_MODULE_ABOUT pModuleAbout);

    //------------------------------------------------------------------------------
    // PURPOSE: DLL Import VersionCheckModuleVersion.
    // 
    //  PARAMS:
    //      - INPUT: ModuleName
    //
    //      - OUTPUT: pModuleAbout
    //
    // RETURNS: Error code
    //
    [DllImport("CommonBase")]
    private static extern Int32 CommonBase_VersionCheckModuleVersion(String ModuleName, ref TYPE_MODULE_ABOUT pModuleAbout);

    public static String VersionStr
    {
      get { return m_module_about.m_version; }
    }

    public static Int32 ClientId
    {
      get { return m_module_about.m_client_id; }
    }

    public static Int32 BuildId
    {
      get { return m_module_about.m_build; }
    }

    public static Boolean IsVersionOk(String ModuleName)
    {
      Int32  _status_code;

      m_module_about = new TYPE_MODULE_ABOUT();

      // The struct's marshaled size goes in the first field before the native calls.
      m_module_about.m_control_block = Marshal.SizeOf(typeof(TYPE_MODULE_ABOUT));
      // Placeholder text stays visible through the properties wherever the native calls leave a
      // field unchanged.
      m_module_about.m_version       = "Version (?)";
      m_module_about.m_company_name  = "Company (?)";
      m_module_about.m_copyright     = "Copyright (?)";
      m_module_about.m_client_id     = 0;
      m_module_about.m_build         = 0;

      m_module_about.m_database_common_build = 0;
      m_module_about.m_database_client_build = 0;

      _status_code = CommonBase_VersionGetModuleVersion(ModuleName, ref m_module_about);
      if ( _status_code != 0 )
      {
        return false;
      }

      // The check receives the struct filled by the first call; the result is true only when both
      // calls return 0, and the struct keeps whatever they wrote even on failure.
      _status_code = CommonBase_VersionCheckModuleVersion(ModuleName, ref m_module_about);
      if ( _status_code != 0 )
      {
        return false;
      }

      return true;
    }

  } // VersionControl
}// WELVOLIA.Common
