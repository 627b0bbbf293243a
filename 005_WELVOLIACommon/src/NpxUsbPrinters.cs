/*
 * Drives a fixed set of USB receipt printers through the native USB32.dll. The constructor
 * registers every known product ID under a single vendor ID, then scans, which ones are attached
 * into ConnectedList. A caller chooses Printer, opens a handle with GetUsbDeviceHandle, and passes
 * that handle to GetStatus, the read and write methods, and ReleaseUsbDeviceHandle. GetStatus
 * returns the raw status text, and ParseStatus decodes it into flag names, a hex byte summary and
 * a PrinterStatus. ParseStatus also stores the firmware field and the per-bit labels in instance
 * arrays, so each call overwrites the last results.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Linq;
using System.Text;
using System.Runtime;

namespace WELVOLIA.Common
{
     internal class NpxUsbPrinters
     {
          /// <summary>
          /// Vendor and product IDs are cast to uint and passed unchanged to the native scan, open
          /// and restart calls; the Invalid members are zero, and the constructor never registers
          /// them.
          /// </summary>
          public enum Vid
          : int
          {
               Invalid = 0x0000,
               Nanoptix = 0x0F0F
          }

          public enum Pid
          : int
          {
               Invalid = 0x0000,
               DownloadMode = 0x6FFF,
               PaycheckDsp = 0x1001,
               PaycheckGds = 0x1002,
               PaycheckIgt = 0x1100,
               SpillProofDsp = 0x2001,
               EzLoadDsp = 0x3001,
               EzTearDsp = 0x5001,
               SpillProofCuts = 0x6000,
               HighSpeedKiosk = 0x7000,
               HighSpeedVL = 0x7001,
               HighSpeedVL_2 = 0x7002,
               PaycheckDesktop2 = 0x1500
          }

          /// <summary>
          /// Native stdcall entry points with integer results; the code below treats a positive
          /// USB_Scan result as a device present, zero from USB_GetPrinterStatusExt as success, and
          /// the USB_Read and USB_Write results as byte counts.
          /// </summary>
          [DllImport("USB32.dll", EntryPoint = "USB_Scan", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
          private static extern int USB_Scan(uint VendorID, uint ProductID);

          [DllImport("USB32.dll", EntryPoint = "USB_GetProductID", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
          private static extern int USB_GetProductID(uint VendorID, uint Device);

          [DllImport("USB32.dll", EntryPoint = "USB_Open", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
          private static extern int USB_Open(uint VendorID, uint ProductID, uint Device);

          [DllImport("USB32.dll", EntryPoint = "USB_Write", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
          private static extern int USB_Write(int MyTwoHandles, byte[] data, uint len);

          [DllImport("USB32.dll", EntryPoint = "USB_Read", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
          private static extern int USB_Read(int MyTwoHandles, byte[] data, uint len, uint timeout);

          [DllImport("USB32.dll", EntryPoint = "USB_Close", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
          private static extern int USB_Close(int MyTwoHandles);

          [DllImport("USB32.dll", EntryPoint = "USB_GetPrinterStatus", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
          private static extern int USB_GetPrinterStatus(int MyTwoHandles);

          [DllImport("USB32.dll", EntryPoint = "USB_GetPrinterStatusExt", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
          private static extern int USB_GetPrinterStatusExt(int MyTwoHandles, byte[] data);

          [DllImport("USB32.dll", EntryPoint = "USB_Restart", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
          private static extern int USB_Restart(uint VendorID, uint Device);

          [DllImport("USB32.dll", EntryPoint = "USB_GetVersion", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
          private static extern int USB_GetVersion(uint VendorID, uint Device);


          private const string USB_DLL_FILE_NAME = "USB32.dll";
          /// <summary>
          /// _ConnectedList holds references to the same NpxUsbPrinter objects as _ValidList, a
          /// subset chosen by Refresh; ConnectedList exposes the live list, so Refresh clears and
          /// refills whatever instance a caller already holds.
          /// </summary>
          private List<NpxUsbPrinter> _ConnectedList = new List<NpxUsbPrinter>();
          private List<NpxUsbPrinter> _ValidList = new List<NpxUsbPrinter>();

          private int _ConnectedCount = 0;
          private int _ValidCount = 0;

          public List<NpxUsbPrinter> ConnectedList
          {
               get
               {
                    return _ConnectedList;
               }
          }
          public List<NpxUsbPrinter> ValidList
          {
               get
               {
                    return _ValidList;
               }
          }

          public int ValidCount
          {
               get { return _ValidCount; }
          }

          public int ConnectedCount
          {
               get { return _ConnectedCount; }
          }

          /// <summary>
          /// GetUsbDeviceHandle and UsbRestart use this device; the setter accepts any value
          /// without checking it against ConnectedList.
          /// </summary>
          private NpxUsbPrinter _curUsbPrinter = new NpxUsbPrinter();
          public NpxUsbPrinter Printer
          {
               get { return _curUsbPrinter; }
               set { _curUsbPrinter = value; }
          }

          /// <summary>
          /// ParseStatus reads NumStatusBytes status bytes from response fields 3 onward, while the
          /// arrays are sized for STATUS_BYTES_MAX; the label table below has rows for five bytes,
          /// matching NumStatusBytes. These fields keep the values of the most recent response.
          /// </summary>
          private const int STATUS_BYTES_MAX = 7;
          private UInt32 NumStatusBytes = 5;
          private String[] lblStatusBytes = new String[STATUS_BYTES_MAX];
          private String[,] lblStatusBits = new String[STATUS_BYTES_MAX, 0x08];
          private String firmwareVersion = "";
          private byte[] statusBytes = new byte[STATUS_BYTES_MAX];

          /// <summary>
          /// Bit labels indexed [bit value, status byte, bit position]: table 0 names a cleared
          /// bit, table 1 a set bit, and position 0 is the most significant bit. The first two
          /// positions of every byte carry "0" or "1", which ParseStatus's ignore list drops.
          /// </summary>
          private string[, ,] stdStatusBitsVal = new string[,,]
          {
               {
                    { "0", "0", "IDLE", "SYS OK", "DRAWER", "PAPERIN", "TPH OK", "VOLTAGE" },
                    { "0", "0", "TEMP", "LIB REF", "PR DATA", "LIBLOAD", "BUFFER", "JOB MEM" },
                    { "0", "0", "CMD OK", "LIB OK", "CHUTE", "FLASH", "ONLINE", "INDEX" },
                    { "0", "0", "RESERVD", "RESERVD", "NTL", "CUTTER", "PAPRJAM", "PAPRLOW" },
                    { "0", "0", "BARCODE", "NOT TOF", "XON", "DOOR", "RESERVD", "RESERVD" }
               },
               {
                    {  "1", "1", "BUSY", "SYS ERR", "DRAWER ", "NOPAPER", "TPH ERR", "VOLTAGE" },
                    {  "1", "1", "TEMP", "LIB REF", "PR DATA", "LIBLOAD", "BUFFER", "JOB MEM" },
                    {  "1", "1", "CMD ERR", "LIB OK", "CHUTE", "FLASH", "OFFLINE", "INDEX" },
                    {  "1", "1", "RESERVD", "RESERVD", "JOURNAL", "CUTTER", "PAPRJAM", "PAPRLOW" },
                    {  "1", "1", "BARCODE", "AT  TOF", "XOFF", "DOOR", "RESERVD", "RESERVD" },
               },
          };

          /// <summary>
          /// Refresh must run after the list is filled, or the scan would find nothing; calling it
          /// here means ConnectedList is populated as soon as the object exists.
          /// </summary>
          public NpxUsbPrinters()
          {
               // Nanoptix Printers
               _ValidList.Add(new NpxUsbPrinter((uint)Vid.Nanoptix, (uint)Pid.DownloadMode, "Download Mode Device"));
               _ValidList.Add(new NpxUsbPrinter((uint)Vid.Nanoptix, (uint)Pid.PaycheckDsp, "Paycheck DSP"));
               _ValidList.Add(new NpxUsbPrinter((uint)Vid.Nanoptix, (uint)Pid.PaycheckIgt, "Paycheck IGT"));
               _ValidList.Add(new NpxUsbPrinter((uint)Vid.Nanoptix, (uint)Pid.PaycheckGds, "Paycheck GDS"));
               _ValidList.Add(new NpxUsbPrinter((uint)Vid.Nanoptix, (uint)Pid.SpillProofDsp, "Spill-Proof DSP"));
               _ValidList.Add(new NpxUsbPrinter((uint)Vid.Nanoptix, (uint)Pid.EzTearDsp, "EZ-Tear DSP"));
               _ValidList.Add(new NpxUsbPrinter((uint)Vid.Nanoptix, (uint)Pid.EzLoadDsp, "EZ-Load / HD Kiosk DSP"));
               _ValidList.Add(new NpxUsbPrinter((uint)Vid.Nanoptix, (uint)Pid.SpillProofCuts, "Spill-Proof Cuts"));
               _ValidList.Add(new NpxUsbPrinter((uint)Vid.Nanoptix, (uint)Pid.HighSpeedKiosk, "High Speed Kiosk / VL"));
               _ValidList.Add(new NpxUsbPrinter((uint)Vid.Nanoptix, (uint)Pid.HighSpeedVL, "High Speed VL"));
               _ValidList.Add(new NpxUsbPrinter((uint)Vid.Nanoptix, (uint)Pid.HighSpeedVL_2, "High Speed VL #2"));
               _ValidList.Add(new NpxUsbPrinter((uint)Vid.Nanoptix, (uint)Pid.PaycheckDesktop2, "Paycheck DSK2"));

               Refresh();
          }

          /// <summary>
          /// Asks the native library about each registered VID/PID pair in registration order and
          /// keeps that order; a printer counts as connected when USB_Scan returns a positive
          /// value.
          /// </summary>
          public void Refresh()
          {
               _ConnectedList.Clear();

               // Scan All Valid USB Printers
               for (int i = 0; i < _ValidList.Count; i++)
               {
                    if (USB_Scan(_ValidList[i].Vid, _ValidList[i].Pid) > 0)
                    {
                         _ConnectedList.Add(_ValidList[i]);
                    }
               }

               _ConnectedCount = _ConnectedList.Count;
          }


          /// <summary>
          /// Polls extended status up to three times and sleeps 50 ms after each non-zero result,
          /// including the last. On success statusString gets all 64 buffer bytes as ASCII,
          /// trailing NULs included, which ParseStatus turns into spaces and trims. A zero handle
          /// skips the native call and reports -1; unlike the read and write methods, negative
          /// handles are passed through.
          /// </summary>
          public bool GetStatus(int handlePrinter, ref string statusString, ref string errorString)
          {
               int returnValue = -1;

               if (handlePrinter != 0)
               {
                    byte[] buffer = new byte[64];

                    for (int retry = 0; retry < 3; retry++)
                    {
                         returnValue = USB_GetPrinterStatusExt(handlePrinter, buffer);

                         if (returnValue == 0)
                         {
                              errorString = String.Empty;
                              statusString = Encoding.ASCII.GetString(buffer, 0, buffer.Length);

                              return true;
                         }
                         else
                         {
                              System.Threading.Thread.Sleep(50);
                         }
                    }
               }

               // Example: handle 1234 with result -1 gives "USB_GetPrinterStatusExt(1234), Error:
               // FFFFFFFF", since X8 prints the int's two's-complement bits; statusString is left
               // untouched.
               errorString = String.Format("{0}({1}), Error: {2:X8}", "USB_GetPrinterStatusExt", handlePrinter, returnValue);

               return false;
          }

          /// <summary>
          /// Opens device index 0 for the current Printer's VID and PID and returns the native
          /// result unchanged; the read, write and release methods accept only positive values as
          /// handles.
          /// </summary>
          public Int32 GetUsbDeviceHandle()
          {
               return USB_Open(this._curUsbPrinter.Vid, this._curUsbPrinter.Pid, 0);
          }

          /// <summary>
          /// Non-positive handles are ignored, and any exception from the native close is
          /// swallowed, so no exception reaches the caller.
          /// </summary>
          public void ReleaseUsbDeviceHandle(Int32 devHandle)
          {
               try
               {
                    if (devHandle > 0)
                    {
                         USB_Close(devHandle);
                    }
               }
               catch
               {
               }
          }

          /// <summary>
          /// Returns the full buffer only when exactly numBytes were read and an empty array on a
          /// short read. With a non-positive handle no read happens and the zero-filled
          /// numBytes-long array is returned, which by length looks like a successful read of
          /// zeros.
          /// </summary>
          public Byte[] ReadUsbBytesFromPrinter(Int32 devHandle, Int32 numBytes, Int32 timeoutMs)
          {
               Byte[] data = new Byte[numBytes];

               int numBytesRead = 0;

               if (devHandle > 0)
               {
                    numBytesRead = USB_Read(devHandle, data, (UInt32)numBytes, (UInt32)timeoutMs);

                    // Define Return Value
                    if (numBytesRead != numBytes)
                    {
                         return new Byte[0];
                    }
               }

               return data;
          }

          /// <summary>
          /// Succeeds only when the native write reports every byte sent. Comparing int with uint
          /// widens both to long, so a negative native result such as -1 never equals the length.
          /// </summary>
          public bool WriteUsbBytesToPrinter(Int32 devHandle, Byte[] data)
          {
               UInt32 numBytesSent = (UInt32)data.Length;

               if (devHandle <= 0)
               {
                    return false;
               }

               Int32 result = USB_Write(devHandle, data, numBytesSent);
               if (result != numBytesSent)
               {
                    return false;
               }

               return true;
          }


          /// <summary>
          /// Restarts device index 0 for the current Printer's vendor ID only; the product ID is
          /// not passed and the native result is discarded.
          /// </summary>
          public void UsbRestart()
          {
               USB_Restart(this._curUsbPrinter.Vid, 0);
          }

          /// <summary>
          /// Empty input yields "Not Connected" with NotOpenPort; a reply not starting with "*S|"
          /// keeps NotOpenPort with the raw response appended; fewer than eight '|' fields gives
          /// Error. Otherwise field 2 is the firmware version, and fields 3 to 7 are one status
          /// character each.
          /// </summary>
          public void ParseStatus(String status, out String strStatus, out PrinterStatus printerStatus)
          {
               String statusByes = String.Empty;

               strStatus = "Not Connected";

               printerStatus = PrinterStatus.NotOpenPort;

               status = status.Replace('\0', ' ');
               status = status.Trim();

               if (String.IsNullOrEmpty(status))
               {
                    return;
               }

               strStatus += " <Status Bytes=\"" + statusByes + "\" Response=\"" + status + "\">";

               // Check if it's ok else we have an error
               if (!status.StartsWith("*S|"))
               {
                    return;
               }

               String[] responseFields = status.Split('|');

               // Fields 3 up to 3 + NumStatusBytes - 1, that is 3 to 7, are indexed below, so
               // eight fields is the minimum; on this path strStatus still holds the "Not
               // Connected" text built above.
               if (responseFields.Length < 8)
               {
                    printerStatus = PrinterStatus.Error;

                    return;
               }

               strStatus = "";


               // Flags left out of the status string
               String[] ignoredFlags = { "0", "1", "RESERVD", "BARCODE", "AT  TOF", "JOURNAL", "CHUTE" };

               // Get firmware version from printer response
               firmwareVersion = responseFields[2];

               // A status field supplies a byte only when it is a single ASCII character; empty or
               // longer fields count as 0. Example: field "D" is 0x44, binary 01000100; the bit at
               // position 1 maps to "1" and is ignored, while position 5 of byte 0 maps to
               // NOPAPER, so strStatus gains "NOPAPER - ".
               for (UInt32 i = 0; i < NumStatusBytes; i++)
               {
                    // Get status bytes from response
                    if (Encoding.ASCII.GetByteCount(responseFields[i + 3]) == 1)
                    {
                         Byte[] asciiBytes = Encoding.ASCII.GetBytes(responseFields[i + 3]);
                         statusBytes[i] = asciiBytes[0];
                    }
                    else
                    {
                         statusBytes[i] = 0;
                    }

                    // Get current status flags
                    for (Int32 k = 0; k < 0x08; k++)
                    {
                         try
                         {
                              // For k from 0 to 7, ~k & 7 equals 7 - k, so k = 0 reads the most
                              // significant bit and k = 7 the least.
                              Int32 shiftAmount = (~k & 7);

                              Byte numVal = (byte)((statusBytes[i] >> shiftAmount) & 0x01);

                              String curStatusValue = stdStatusBitsVal[numVal, i, k];

                              lblStatusBits[i, k] = curStatusValue;

                              // Cleared bits only record their label; only set bits whose names
                              // are not ignored are appended, each followed by " - ".
                              if (numVal == 0) continue;

                              bool ignoreFlag = false;

                              foreach (String tmpIgnoreFlag in ignoredFlags)
                              {
                                   if (tmpIgnoreFlag == curStatusValue)
                                   {
                                        ignoreFlag = true;

                                        break;
                                   }
                              }

                              if (ignoreFlag) continue;

                              strStatus += curStatusValue + " - ";
                         }
                         catch { }
                    }

                    // Get Status Bytes
                    lblStatusBytes[i] = string.Format("{0:X2}", statusBytes[i]);

                    // Full String
                    if (String.IsNullOrEmpty(statusByes))
                    {
                         // Builds the colon-joined hex summary, such as "44:00:20:00:00" for five
                         // bytes.
                         statusByes = lblStatusBytes[i];
                    }
                    else
                    {
                         statusByes = statusByes + ":" + lblStatusBytes[i];
                    }
               }

               // strStatus2 is a scratch copy used for classification. The first match among BUSY,
               // NOPAPER, PAPRJAM and OFFLINE empties it, so later checks fail and the earlier
               // condition wins; fullStatus keeps every flag for the final text.
               String strStatus2 = strStatus;
               String fullStatus = strStatus;

               printerStatus = PrinterStatus.Unknown;

               strStatus = "UNKNOWN";

               if (strStatus2.Contains("BUSY"))
               {
                    strStatus = "BUSY";

                    printerStatus = PrinterStatus.PrinterBusy;

                    strStatus2 = String.Empty;
               }

               if (strStatus2.Contains("NOPAPER"))
               {
                    strStatus = "OUT OF PAPER";

                    printerStatus = PrinterStatus.OutOfPaper;

                    strStatus2 = String.Empty;
               }

               if (strStatus2.Contains("PAPRJAM"))
               {
                    strStatus = "PAPER JAM";

                    printerStatus = PrinterStatus.PaperJam;

                    strStatus2 = String.Empty;
               }

               if (strStatus2.Contains("OFFLINE"))
               {
                    strStatus = "OFFLINE";

                    printerStatus = PrinterStatus.PrinterOffline;

                    strStatus2 = String.Empty;
               }

               // PAPRLOW is reached only if none of the four checks above matched, and it removes
               // just its own name, which leaves text such as " - "; printerStatus is already
               // PaperLow, so the OK test below does not fire.
               if (strStatus2.Contains("PAPRLOW"))
               {
                    strStatus = "PAPER LOW";

                    printerStatus = PrinterStatus.PaperLow;

                    strStatus2 = strStatus2.Replace("PAPRLOW", "");
               }

               // OK needs both an empty flag list and no earlier match. Any other remaining flag,
               // such as "DOOR - ", leaves Unknown, which becomes Error.
               if (String.IsNullOrEmpty(strStatus2) && printerStatus == PrinterStatus.Unknown)
               {
                    strStatus = "OK";

                    printerStatus = PrinterStatus.Ok;
               }

               if (printerStatus == PrinterStatus.Unknown)
               {
                    printerStatus = PrinterStatus.Error;

                    strStatus = "ERROR";
               }

               // Each fully parsed path ends with the summary word followed by the flag list, hex
               // bytes and cleaned response, for example "OUT OF PAPER <Status Flags="NOPAPER - "
               // ...".
               strStatus += " <Status Flags=\"" + fullStatus + "\" Bytes=\"" + statusByes + "\" Response=\"" + status + "\">";
          }

     }
}
