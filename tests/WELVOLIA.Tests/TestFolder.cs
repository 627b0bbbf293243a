using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace WELVOLIA.Tests
{
  // The loggers write to "..\LogFiles" from the current folder: each test that logs runs in a
  // folder of its own under the temp folder, and looks for what was written anywhere below it.
  internal static class TestFolder
  {
    private static readonly Object m_lock = new Object();
    private static String m_root;

    public static String Root
    {
      get
      {
        lock (m_lock)
        {
          if (m_root == null)
          {
            m_root = Path.Combine(Path.GetTempPath(), "welvolia-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(m_root, "run"));
            Directory.SetCurrentDirectory(Path.Combine(m_root, "run"));
          }
          return m_root;
        }
      }
    }

    // Waits up to TimeoutMs for a file below the root whose name starts with Prefix and that holds Text.
    public static String WaitForText(String Prefix, String Text, Int32 TimeoutMs = 15000)
    {
      DateTime _until = DateTime.Now.AddMilliseconds(TimeoutMs);
      do
      {
        foreach (String _file in Directory.GetFiles(Root, "*", SearchOption.AllDirectories))
        {
          if (!Path.GetFileName(_file).Replace('\\', '/').Split('/').Last().StartsWith(Prefix)) continue;
          String _content = ReadShared(_file);
          if (_content != null && _content.Contains(Text)) return _content;
        }
        Thread.Sleep(100);
      } while (DateTime.Now < _until);
      return null;
    }

    private static String ReadShared(String File)
    {
      try
      {
        using (FileStream _fs = new FileStream(File, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        using (StreamReader _sr = new StreamReader(_fs))
        {
          return _sr.ReadToEnd();
        }
      }
      catch (IOException)
      {
        return null;
      }
    }
  }
}
