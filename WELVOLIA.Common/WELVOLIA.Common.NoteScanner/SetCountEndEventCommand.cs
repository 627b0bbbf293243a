// A command of the Glory note counter, run by MethodInvoker on a CommPointContext.
using System;
using AxCOMMPOINTLib;

namespace WELVOLIA.Common.NoteScanner
{
  /// <summary>
  /// Hooks the control's CountEnd event to the context's OnCountEnd callback.
  /// </summary>
  public class SetCountEndEventCommand : Command
  {
    public SetCountEndEventCommand(CommPointContext context) : base(context) { }

    public override void Execute()
    {
      _context.LoggerService.CallSetEvent("CountEnd", typeof(_DCommPointEvents_CountEndEventHandler), SetEvent);
      _context.ErrorCode = ENUM_RETURN_ERROR.NO_ERROR;
      _context.Error = String.Empty;
    } // Execute

    private void SetEvent()
    {
      _context.CountEnd -= OnCountEnd;
      _context.CountEnd += OnCountEnd;
    } // SetEvent

    private void OnCountEnd(object Sender, _DCommPointEvents_CountEndEvent Event)
    {
      if (_context.OnCountEnd != null)
      {
        _context.OnCountEnd(Event.status);
      }
    } // OnCountEnd
  } // SetCountEndEventCommand
}
