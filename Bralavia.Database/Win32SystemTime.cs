using System;
using System.Runtime.InteropServices;

namespace Bralavia.Database
{
  // The Windows SYSTEMTIME structure, with which WGDB and WASDB set the machine's local time to the
  // database time (kernel32 SetLocalTime).
  [StructLayout(LayoutKind.Sequential)]
  public struct Win32SystemTime
  {
    public UInt16 Year;
    public UInt16 Month;
    public UInt16 DayOfWeek;
    public UInt16 Day;
    public UInt16 Hour;
    public UInt16 Minute;
    public UInt16 Second;
    public UInt16 Milliseconds;

    public static Win32SystemTime Create(DateTime Time)
    {
      Win32SystemTime _time;

      _time.Year = (UInt16)Time.Year;
      _time.Month = (UInt16)Time.Month;
      _time.DayOfWeek = (UInt16)Time.DayOfWeek;
      _time.Day = (UInt16)Time.Day;
      _time.Hour = (UInt16)Time.Hour;
      _time.Minute = (UInt16)Time.Minute;
      _time.Second = (UInt16)Time.Second;
      _time.Milliseconds = (UInt16)Time.Millisecond;

      return _time;
    } // Create

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern Boolean SetLocalTime(ref Win32SystemTime Time);
  } // Win32SystemTime
}
