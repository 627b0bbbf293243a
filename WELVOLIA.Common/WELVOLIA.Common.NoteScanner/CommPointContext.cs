// Context of the Glory note counter: the CommPoint device control together with the state that the
// commands read and write (handles, machine status, last answer and error), the logger and the manager.
using System;
using System.Collections.Generic;
using WELVOLIA.Common.NoteScanner.Scanners.Glory;
using WELVOLIA.Common.NoteScanner.Scanners.Glory.Enums;
using WELVOLIA.Common.NoteScanner.Scanners.Glory.Interfaces;

namespace WELVOLIA.Common.NoteScanner
{
  public class CommPointContext : CommPoint
  {
    /// <summary>
    /// A ticket read by the counter.
    /// </summary>
    public class TicketInfo
    {
      public short Available { get; set; }
      public int SerialNumber { get; set; }
      public string BarCode { get; set; }
    } // TicketInfo

    public ILoggerService LoggerService { get; set; }
    public ContextManager Manager { get; private set; }

    public int HandleDevice { get; set; }
    public int HandleSubDevice { get; set; }
    public string ComPort { get; set; }
    public string SubComPort { get; set; }
    public int StatusMachine { get; set; }
    public object DenomiCount { get; set; }
    public int ResponseValue { get; set; }
    public ENUM_RETURN_ERROR ErrorCode { get; set; }
    public string Error { get; set; }
    public STATUS_CONNECTION StatusConnection { get; set; }
    public STATUS_SUB_CONNECTION StatusSubConnection { get; set; }
    public STATUS_TRANSACTION StatusTransaction { get; set; }
    public IList<TicketInfo> TicketsInfo { get; set; }

    /// <summary>
    /// Called with the device's status when a count ends (hooked by SetCountEndEventCommand).
    /// </summary>
    public Action<short> OnCountEnd { get; set; }

    public CommPointContext(ILoggerService LoggerService)
    {
      this.ComPort = String.Empty;
      this.SubComPort = String.Empty;
      this.Error = String.Empty;
      this.TicketsInfo = new List<TicketInfo>();
      this.Manager = new ContextManager(this);
      this.LoggerService = LoggerService;
      this.LoggerService.Context = this;
    } // CommPointContext
  } // CommPointContext
}
