// Stand-in for the vendor's TITO printer device control (POSPRINTERLib, the COM types of POSPRINTER.ocx).
// It prints nothing: no printer port is ever open here, so every call answers as the control does
// for a port that is not available (port state 0, open/close/send fail with 0, nothing to read).
using System;

namespace POSPRINTERLib
{
  /// <summary>
  /// The device control's class, with the members TitoPrinter_Epic950 calls.
  /// </summary>
  public class POSPrinterClass
  {
    // The control answers 1 for success and 0 for failure
    private const Int32 FAILED = 0;

    public Int32 OpenPort(String Port, String Settings)
    {
      return FAILED;
    } // OpenPort

    public Int32 ClosePort()
    {
      return FAILED;
    } // ClosePort

    public Int32 PortState()
    {
      // 0: port unavailable
      return 0;
    } // PortState

    public Int32 SendString(String Data, Int32 Length)
    {
      return FAILED;
    } // SendString

    public Object ReadDataArr(Int32 MaxLength)
    {
      return new Byte[0];
    } // ReadDataArr
  } // POSPrinterClass
}
