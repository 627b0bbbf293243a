using System;
using System.Runtime.InteropServices;
using Bralavia.Logger;
using CommonBralavia.DataTypes;

namespace CommonBralavia
{
  // CommonBralaviaWrapper: the calls into the native CommonBase library (the software download of the
  // version service).
  public static class CommonBralaviaWrapper
  {
    private static Boolean m_native_available;

    // The native library was found and its functions bound by Initialization.
    public static Boolean IsNativeAvailable
    {
      get { return m_native_available; }
    }

    //------------------------------------------------------------------------------
    // PURPOSE : Binds the native functions once, so a missing CommonBase library is logged at start-up
    //           and not at the first download.
    //
    public static void Initialization()
    {
      try
      {
        Marshal.PrelinkAll(typeof(Ftp));
        m_native_available = true;
      }
      catch (Exception _ex)
      {
        m_native_available = false;
        Log.Warning("CommonBralaviaWrapper.Initialization: native library CommonBase not available: " + _ex.Message);
      }
    } // Initialization

    // The native software download.
    public static class Ftp
    {
      [DllImport("CommonBase", EntryPoint = "Common_ProcessFtpSoft")]
      private static extern Int32 Common_ProcessFtpSoft(ref TYPE_FTP_SOFT_PARAMS pFtpParameters);

      // Downloads the version the parameters name; 0 when it succeeded, else the native error code.
      public static Int32 ProcessFtpSoft(ref TYPE_FTP_SOFT_PARAMS Parameters)
      {
        return Common_ProcessFtpSoft(ref Parameters);
      } // ProcessFtpSoft
    } // Ftp
  } // CommonBralaviaWrapper
}
