/*
 * Registers a window class under the given name and creates one hidden window of that class. The
 * window procedure hands every message to the default handler. The constructor does nothing if a
 * top-level window of that class with an empty title already exists. It accepts a class that is
 * already registered, and throws on any other registration failure. The window handle is not kept
 * and Dispose does nothing, so the window stays until its thread or process ends.
 */
using System;
using System.Runtime.InteropServices;

namespace WELVOLIA.Common
{
  public class CustomWindow : IDisposable
  {
    private const Int32 ERROR_CLASS_ALREADY_EXISTS = 1410;

    [DllImport("user32.dll", SetLastError = true)]
    static extern UInt16 RegisterClassW([In] ref WNDCLASS lpWndClass);

    [DllImport("user32.dll", SetLastError = true)]
    static extern IntPtr CreateWindowExW(
       UInt32 dwExStyle,
        [MarshalAs(UnmanagedType.LPWStr)]
   string lpClassName,
        [MarshalAs(UnmanagedType.LPWStr)]
   string lpWindowName,
        UInt32 dwStyle,
     Int32 x,
     Int32 y,
     Int32 nWidth,
     Int32 nHeight,
 IntPtr hWndParent,
 IntPtr hMenu,
     IntPtr hInstance,
     IntPtr lpParam
    );
    [DllImport("user32.dll", SetLastError = true)]
    static extern IntPtr DefWindowProcW(IntPtr hWnd, UInt32 msg, IntPtr wParam, IntPtr lParam);

    [DllImport("user32.dll", SetLastError = true)]
    static extern bool DestroyWindow(IntPtr hWnd);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr FindWindowEx(IntPtr parentHandle, IntPtr childAfter, string lclassName, string windowTitle);

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct WNDCLASS
    {
      public uint style;

      public WndProc lpfnWndProc;

      public int cbClsExtra;

      public int cbWndExtra;

      public IntPtr hInstance;

      public IntPtr hIcon;

      public IntPtr hCursor;

      public IntPtr hbrBackground;

      [MarshalAs(UnmanagedType.LPWStr)]
      public string lpszMenuName;

      [MarshalAs(UnmanagedType.LPWStr)]
      public string lpszClassName;
    }

    private delegate IntPtr WndProc(IntPtr hWnd, UInt32 msg, IntPtr wParam, IntPtr lParam);
    /// <summary>
    /// Static, so the delegate stays reachable while native code may call the window procedure
    /// through the registered class. A collected delegate would leave the class pointing at freed
    /// code.
    /// </summary>
    private static WndProc _global_wnd_proc = new WndProc(CustomWndProc);

    public CustomWindow(String class_name)
    {

      // IntPtr.Zero as parent searches top-level windows, so constructing again with the same
      // class name returns early and creates no second window.
      if (FindWindowEx(IntPtr.Zero, IntPtr.Zero, class_name, String.Empty) != IntPtr.Zero)
        return;

      WNDCLASS LocalWndClass = new WNDCLASS();
      LocalWndClass.lpszClassName = class_name;
      LocalWndClass.lpfnWndProc = _global_wnd_proc;

      UInt32 atom = RegisterClassW(ref LocalWndClass);

      // Read at once, before another call can overwrite the last error set by RegisterClassW.
      Int32 LastError = Marshal.GetLastWin32Error();

      if (atom == 0 && LastError != ERROR_CLASS_ALREADY_EXISTS)
        throw new System.Exception("Could not register window class");

      // All sizes and styles are zero, and the returned handle is neither kept nor checked.
      CreateWindowExW(
      0,
      class_name,
      String.Empty,
      0,
      0,
      0,
      0,
      0,
      System.IntPtr.Zero,
      System.IntPtr.Zero,
      System.IntPtr.Zero,
      System.IntPtr.Zero
      );

    }

    static IntPtr CustomWndProc(IntPtr hWnd, UInt32 msg, IntPtr wParam, IntPtr lParam)
    {
      return DefWindowProcW(hWnd, msg, wParam, lParam);
    }

    #region IDisposable Members

    public void Dispose()
    {
    }

    #endregion

  }
}
