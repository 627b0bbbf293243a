// A command of the Glory note counter, run by MethodInvoker on a CommPointContext.
using System;
using System.Collections.Generic;

namespace WELVOLIA.Common.NoteScanner
{
  /// <summary>
  /// Reads the tickets 0 to TicketsCount - 1 into the context's TicketsInfo; ResponseValue is 0 when all
  /// were read, else the index of the first ticket that could not be read plus one.
  /// </summary>
  public class GetTicketInfoCommand : Command
  {
    private readonly int m_tickets_count;

    public GetTicketInfoCommand(CommPointContext context, int TicketsCount) : base(context)
    {
      m_tickets_count = TicketsCount;
    } // GetTicketInfoCommand

    public override void Execute()
    {
      List<CommPointContext.TicketInfo> _tickets;
      short _available;
      int _serial_number;
      string _bar_code;
      int _idx;

      _tickets = new List<CommPointContext.TicketInfo>();
      _context.ResponseValue = 0;
      for (_idx = 0; _idx < m_tickets_count; _idx++)
      {
        _available = 0;
        _serial_number = 0;
        _bar_code = String.Empty;
        if (!_context.LoggerService.Call(_idx, ref _available, ref _serial_number, ref _bar_code, _context.GetTicketInfo))
        {
          _context.ResponseValue = _idx + 1;
          _context.Error = "GetTicketInfo failed at index " + _idx;

          break;
        }
        _tickets.Add(new CommPointContext.TicketInfo { Available = _available, SerialNumber = _serial_number, BarCode = _bar_code });
      }
      _context.TicketsInfo = _tickets;
    } // Execute
  } // GetTicketInfoCommand
}
