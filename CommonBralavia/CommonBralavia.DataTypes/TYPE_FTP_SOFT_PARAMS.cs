using System;
using System.Runtime.InteropServices;

namespace CommonBralavia.DataTypes
{
  // TYPE_FTP_SOFT_PARAMS: the parameters of the native software download (Common_ProcessFtpSoft of the
  // CommonBase library). Pack = 1 and the 260-character ANSI strings are the layout the native side reads.
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
  public struct TYPE_FTP_SOFT_PARAMS
  {
    public Int32 m_control_block;          // Control block size (sizeof(TYPE_FTP_SOFT_PARAMS))
    public Int32 m_client_id;              // Client ID (zero to Check only)
    public Int32 m_build;                  // Client Build (zero to Check only)
    public Int32 m_terminal_type;          // Terminal Type
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
    public String m_repository1;           // Repository1 UNC path
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
    public String m_repository2;           // Repository2 UNC path
  } // TYPE_FTP_SOFT_PARAMS
}
