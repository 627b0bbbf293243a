/*
 * Command objects that each run one named device operation against a shared CommPointContext.
 * Execute passes a label and a context member to LoggerService.Call, or CallSub for the sub-device
 * close, and stores the returned value in ResponseValue. Any value other than NO_ERROR becomes
 * ErrorCode, with its enum name in Error and in the log. On success the error fields are cleared,
 * and some commands also advance a status field. Results are read back from the context rather
 * than returned.
 */
using System;
using WELVOLIA.Common.NoteScanner.Scanners.Glory.Enums;
using WELVOLIA.Common.NoteScanner.Scanners.Glory.Interfaces;

namespace WELVOLIA.Common.NoteScanner
{
  /// <summary>
  /// Holds the context that every subclass reads its operation from and writes its result to; the
  /// constructor stores it without checks.
  /// </summary>
  public abstract class Command : ICommand
  {
    protected CommPointContext _context;

    public abstract void Execute();

    protected Command(CommPointContext context)
    {
      _context = context;
    }
  }

  public class CurrencyUpdateCommand : Command
  {
    public CurrencyUpdateCommand(CommPointContext context) : base(context) { }

    public override void Execute()
    {
      _context.ResponseValue = _context.LoggerService.Call("CurrencyUpdate", _context.CurrencyUpdate);
      if (_context.ResponseValue != (Int32)ENUM_RETURN_ERROR.NO_ERROR)
      {
        // The response is cast straight to the enum, so a value with no named member shows as a
        // number in Error.
        _context.ErrorCode = (ENUM_RETURN_ERROR)_context.ResponseValue;
        _context.Error = ((ENUM_RETURN_ERROR)_context.ResponseValue).ToString();
        _context.LoggerService.AppendLine("  Error: { Value:'" + _context.Error + "'},");
      }
      else
      {
        _context.ErrorCode = ENUM_RETURN_ERROR.NO_ERROR;
        _context.Error = String.Empty;
      }
      // Appended after both branches, so the log gets '},' whether or not the call failed.
      _context.LoggerService.AppendLine("},");
    }
  }

  public class GetCountsCommand : Command
  {
    public GetCountsCommand(CommPointContext context) : base(context) { }

    public override void Execute()
    {
      _context.ResponseValue = _context.LoggerService.Call("GetCounts", _context.GetCounts);
      if (_context.ResponseValue != (Int32)ENUM_RETURN_ERROR.NO_ERROR)
      {
        _context.ErrorCode = (ENUM_RETURN_ERROR)_context.ResponseValue;
        _context.Error = ((ENUM_RETURN_ERROR)_context.ResponseValue).ToString();
        _context.LoggerService.AppendLine("  Error: { Value:'" + _context.Error + "'},");
      }
      else
      {
        _context.ErrorCode = ENUM_RETURN_ERROR.NO_ERROR;
        _context.Error = String.Empty;
        // Only a successful GetCounts marks the transaction ENDED; a failure leaves
        // StatusTransaction as it was.
        _context.StatusTransaction = STATUS_TRANSACTION.ENDED;
      }
      _context.LoggerService.AppendLine("},");
    }
  }

  public class StartCountCommand : Command
  {
    public StartCountCommand(CommPointContext context) : base(context) { }

    public override void Execute()
    {
      _context.ResponseValue = _context.LoggerService.Call("StartCount", _context.StartCount);
      if (_context.ResponseValue != (Int32)ENUM_RETURN_ERROR.NO_ERROR)
      {
        _context.ErrorCode = (ENUM_RETURN_ERROR)_context.ResponseValue;
        _context.Error = ((ENUM_RETURN_ERROR)_context.ResponseValue).ToString();
        _context.LoggerService.AppendLine("  Error: { Value:'" + _context.Error + "'},");
      }
      else
      {
        _context.ErrorCode = ENUM_RETURN_ERROR.NO_ERROR;
        _context.Error = String.Empty;
      }
      _context.LoggerService.AppendLine("},");
    }
  }

  public class StopCountCommand : Command
  {
    public StopCountCommand(CommPointContext context) : base(context) { }

    public override void Execute()
    {
      _context.ResponseValue = _context.LoggerService.Call("StopCount", _context.StopCount);
      if (_context.ResponseValue != (Int32)ENUM_RETURN_ERROR.NO_ERROR)
      {
        _context.ErrorCode = (ENUM_RETURN_ERROR)_context.ResponseValue;
        _context.Error = ((ENUM_RETURN_ERROR)_context.ResponseValue).ToString();
        _context.LoggerService.AppendLine("  Error: { Value:'" + _context.Error + "'},");
      }
      else
      {
        _context.ErrorCode = ENUM_RETURN_ERROR.NO_ERROR;
        _context.Error = String.Empty;
      }
      _context.LoggerService.AppendLine("},");
    }
  }

  public class CloseDeviceCommand : Command
  {
    public CloseDeviceCommand(CommPointContext context) : base(context) { }

    public override void Execute()
    {
      _context.ResponseValue = _context.LoggerService.Call("CloseDevice", _context.CloseDevice);
      if (_context.ResponseValue != (Int32)ENUM_RETURN_ERROR.NO_ERROR)
      {
        _context.ErrorCode = (ENUM_RETURN_ERROR)_context.ResponseValue;
        _context.Error = ((ENUM_RETURN_ERROR)_context.ResponseValue).ToString();
        _context.LoggerService.AppendLine("  Error: { Value:'" + _context.Error + "'},");
      }
      else
      {
        _context.ErrorCode = ENUM_RETURN_ERROR.NO_ERROR;
        _context.Error = String.Empty;
        // A failed close leaves StatusConnection unchanged.
        _context.StatusConnection = STATUS_CONNECTION.CLOSED;
      }
      _context.LoggerService.AppendLine("},");
    }
  }

  public class CloseSubDeviceCommand : Command
  {
    public CloseSubDeviceCommand(CommPointContext context) : base(context) { }

    public override void Execute()
    {
      // Uses CallSub rather than Call, and on success marks only the sub-connection closed.
      _context.ResponseValue = _context.LoggerService.CallSub("CloseSubDevice", _context.CloseSubDevice);
      if (_context.ResponseValue != (Int32)ENUM_RETURN_ERROR.NO_ERROR)
      {
        _context.ErrorCode = (ENUM_RETURN_ERROR)_context.ResponseValue;
        _context.Error = ((ENUM_RETURN_ERROR)_context.ResponseValue).ToString();
        _context.LoggerService.AppendLine("  Error: { Value:'" + _context.Error + "'},");
      }
      else
      {
        _context.ErrorCode = ENUM_RETURN_ERROR.NO_ERROR;
        _context.Error = String.Empty;
        _context.StatusSubConnection = STATUS_SUB_CONNECTION.CLOSED;
      }
      _context.LoggerService.AppendLine("},");
    }
  }
}
