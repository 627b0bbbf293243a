// Stand-in helper for Microsoft.Office.Interop: the error COM gives when the Office application
// asked for is not installed (REGDB_E_CLASSNOTREG).
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop
{
  internal static class NotInstalled
  {
    internal const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);

    internal static COMException Error(String ProgId)
    {
      return new COMException("Retrieving the COM class factory for component " + ProgId +
                              " failed: Class not registered (Office is not installed).", REGDB_E_CLASSNOTREG);
    } // Error
  } // NotInstalled
}
