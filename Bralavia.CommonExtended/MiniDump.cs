/*
 * Writes a memory dump of a running process to a file through the native MiniDumpWriteDump
 * function in dbghelp.dll. The nested constants are flag values that CreateMiniDump combines with
 * bitwise OR, here full memory plus ignoring inaccessible memory. CreateMiniDump returns the
 * native result, and returns false for any exception, such as an unknown process id or a file that
 * cannot be created.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace Bralavia.CommonExtended
{
  public class MiniDump
  {
    public static class MINIDUMP_TYPE
    {
      public const int MiniDumpNormal = 0;
      public const int MiniDumpWithDataSegs = 0x00000001;
      public const int MiniDumpWithFullMemory = 0x00000002;
      public const int MiniDumpWithHandleData = 0x00000004;
      public const int MiniDumpFilterMemory = 0x00000008;
      public const int MiniDumpScanMemory = 0x00000010;
      public const int MiniDumpWithUnloadedModules = 0x00000020;
      public const int MiniDumpWithIndirectlyReferencedMemory = 0x00000040;
      public const int MiniDumpFilterModulePaths = 0x00000080;
      public const int MiniDumpWithProcessThreadData = 0x00000100;
      public const int MiniDumpWithPrivateReadWriteMemory = 0x00000200;
      public const int MiniDumpWithoutOptionalData = 0x00000400;
      public const int MiniDumpWithFullMemoryInfo = 0x00000800;
      public const int MiniDumpWithThreadInfo = 0x00001000;
      public const int MiniDumpWithCodeSegs = 0x00002000;
      public const int MiniDumpWithoutAuxiliaryState = 0x00004000;
      public const int MiniDumpWithFullAuxiliaryState = 0x00008000;
      public const int MiniDumpWithPrivateWriteCopyMemory = 0x00010000;
      public const int MiniDumpIgnoreInaccessibleMemory = 0x00020000;
      public const int MiniDumpWithTokenInformation = 0x00040000;
      public const int MiniDumpWithModuleHeaders = 0x00080000;
      public const int MiniDumpFilterTriage = 0x00100000;
      public const int MiniDumpWithAvxXStateContext = 0x00200000;
      public const int MiniDumpWithIptTrace = 0x00400000;
      public const int MiniDumpScanInaccessiblePartialPages = 0x00800000;
      public const int MiniDumpFilterWriteCombinedMemory = 0x01000000;
      public const int MiniDumpValidTypeFlags = 0x01ffffff;
    }

    [DllImport("dbghelp.dll")]
    static extern bool MiniDumpWriteDump(IntPtr hProcess, int ProcessId, IntPtr hFile, int DumpType, IntPtr ExceptionParam, IntPtr UserStreamParam, IntPtr CallackParam);

    public static bool CreateMiniDump(int processId, string dumpFilename)
    {
      try
      {
        // Disposing the Process object releases its handle after the dump is written.
        using (Process process = Process.GetProcessById(processId))
        {
          // FileMode.Create overwrites an existing file of the same name.
          using (FileStream fs = new FileStream(dumpFilename, FileMode.Create))
          {
            // The raw handle stays owned by fs, which remains open until the native call returns.
            // The three trailing null pointers pass no exception, user stream or callback
            // information.
            return MiniDumpWriteDump(process.Handle, process.Id, fs.SafeFileHandle.DangerousGetHandle(), MINIDUMP_TYPE.MiniDumpWithFullMemory | MINIDUMP_TYPE.MiniDumpIgnoreInaccessibleMemory, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
          }
        }
      }
      catch
      {
        // The file may already have been created when a later step fails here.
        return false;
      }
    }

  }
}
