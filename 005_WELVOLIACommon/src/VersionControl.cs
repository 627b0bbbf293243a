using System;
using System.Configuration;
using System.Runtime.InteropServices;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Wraps the native CommonBase version calls and caches the returned module data in a static
  /// structure.
  /// </summary>
  public static class VersionControl
  {
    //------------------------------------------------------------------------------
    // TYPE VERSION CONTROL
    //------------------------------------------------------------------------------
    //
    // m_version               : Module version
    // m_company_name          : Module company
    // m_copyright             : Module copyright
    // m_database_common_build : Common database build
    // m_database_client_build : Client database build
    //

    private struct TYPE_MODULE_ABOUT
    {
      // Control block
      public int m_control_block;

      // Configuration
      public int m_client_id;
      public int m_build;

      // Database
      public int m_database_common_build;
      public int m_database_client_build;

      // Strings
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 19)]
      public string m_version;

      /// <summary>
      /// With the default ANSI character set, each ByValTStr is marshalled as a fixed inline array
      /// with the terminator included: at most 130 characters here and 18 for the version.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 131)]
      public string m_company_name;

      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 131)]
      public string m_copyright;
    }

    /// <summary>
    /// Filled only by IsVersionOk; before that, VersionStr is null and the numbers are 0.
    /// </summary>
    static TYPE_MODULE_ABOUT m_module_about;
 
    #region External Functions

    //-----------------------------------------------------------------------------
    // PURPOSE: Get current version and update info into internal structure.
    //
    //  PARAMS:
    //      - INPUT:
    //          - ModuleName
    //      - OUTPUT:
    //          - ModuleAbout
    //
    // RETURNS:
    //      - Error code
    //
    [DllImport("CommonBase", EntryPoint = "CommonBase_VersionGetModuleVersion")]
    private static extern Int32 CommonBase_VersionGetModuleVersion(String ModuleName, ref TYPE_MODULE_ABOUT pModuleAbout);

    //-----------------------------------------------------------------------------
    // PURPOSE: Check if current version match up with vendor requirements
    //
    //  PARAMS:
    //      - INPUT:
    //          - ModuleName
    //
    // RETURNS:
    //      - Error code
    //
    [DllImport("CommonBase", EntryPoint = "CommonBase_VersionCheckModuleVersion")]
    private static extern Int32 CommonBase_VersionCheckModuleVersion(String ModuleName, ref TYPE_MODULE_ABOUT pModuleAbout);

    #endregion

    /// <summary>
    /// These properties reflect the last IsVersionOk call, even a failed one.
    /// </summary>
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

    //-----------------------------------------------------------------------------
    // PURPOSE: Get the module version and check it against vendor requirements
    //  PARAMS:
    //      - INPUT:
    //          - ModuleName
    //      - OUTPUT:
    //
    // RETURNS:
    //      - True if the version is valid, False otherwise
    //
    
    public static Boolean IsVersionOk(String ModuleName)
    {
      // Get current version and update info into internal structure
      m_module_about = new TYPE_MODULE_ABOUT();
      // The first field carries the marshalled size of the structure; Marshal.SizeOf keeps it
      // correct if the field list changes.
      m_module_about.m_control_block = Marshal.SizeOf(typeof(TYPE_MODULE_ABOUT));
      // These texts remain visible if the native call leaves the strings untouched.
      m_module_about.m_version = "Version (?)";
      m_module_about.m_company_name = "Company (?)";
      m_module_about.m_copyright = "Copyright (?)"; ;
      m_module_about.m_client_id = 0;
      m_module_about.m_build = 0;
      m_module_about.m_database_common_build = 0;
      m_module_about.m_database_client_build = 0;


      // A non-zero code is a failure; the structure may then hold placeholders or partial data.
      if (0 != CommonBase_VersionGetModuleVersion(ModuleName, ref m_module_about))
      {
        return false;
      }

      //  Check if current version match up with vendor requirements
      if (0 != CommonBase_VersionCheckModuleVersion(ModuleName, ref m_module_about))
      {
        return false;
      }

      return true;
    }

  }
}
