// Base of the KisanNewton30 commands: frames a command code and its parameters, sends them on the
// context's serial port and reads the counter's answer.
using System;
using System.Text;
using WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Constants;
using WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Enums;
using WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Interfaces;

namespace WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Commands
{
  public abstract class Command : ICommand
  {
    protected CommPointContext _context;

    protected Command(CommPointContext context)
    {
      _context = context;
    } // Command

    /// <summary>
    /// A command without a frame of its own sends nothing: it is logged and reported out of range.
    /// </summary>
    public virtual void Execute()
    {
      _context.ResponseValue = 0;
      _context.ErrorCode = ENUM_RETURN_ERROR.DATA_OUT_OF_RANGE;
      _context.Error = ENUM_RETURN_ERROR.DATA_OUT_OF_RANGE.ToString();
      _context.LoggerService.AppendLine("  Error: { Value:'" + _context.Error + "', Command:'" + this.GetType().Name + "'},");
      _context.LoggerService.AppendLine("},");
    } // Execute

    /// <summary>
    /// Sends the framed command and waits for the answer; a NAK or any other byte throws.
    /// </summary>
    protected void SendCommand(byte Code, char[] Parameters)
    {
      byte[] _frame;
      int _answer;

      _frame = BuildFrame(Code, Parameters);
      _context.LoggerService.AppendLine("  Send: { Code:'" + (char)Code + "', Frame:'" + BitConverter.ToString(_frame) + "'},");
      _context.SerialPort.Write(_frame, 0, _frame.Length);

      _answer = _context.SerialPort.ReadByte();
      _context.LoggerService.AppendLine("  Answer: { Value:'" + _answer.ToString("X2") + "'},");
      CheckAnswer(_answer);
    } // SendCommand

    /// <summary>
    /// STX, code, the parameters as single bytes, ETX and the XOR of every byte from the code to ETX.
    /// </summary>
    public static byte[] BuildFrame(byte Code, char[] Parameters)
    {
      byte[] _params;
      byte[] _frame;
      byte _bcc;
      int _idx;

      _params = Parameters == null ? new byte[0] : Encoding.GetEncoding("ISO-8859-1").GetBytes(Parameters);
      _frame = new byte[_params.Length + 4];
      _frame[0] = CONST_KISAN.FRAME.STX;
      _frame[1] = Code;
      Array.Copy(_params, 0, _frame, 2, _params.Length);
      _frame[_params.Length + 2] = CONST_KISAN.FRAME.ETX;

      _bcc = 0;
      for (_idx = 1; _idx < _frame.Length - 1; _idx++)
      {
        _bcc ^= _frame[_idx];
      }
      _frame[_frame.Length - 1] = _bcc;

      return _frame;
    } // BuildFrame

    /// <summary>
    /// ACK is the only good answer.
    /// </summary>
    public static void CheckAnswer(int Answer)
    {
      if (Answer == CONST_KISAN.FRAME.ACK)
      {
        return;
      }
      if (Answer == CONST_KISAN.FRAME.NAK)
      {
        throw new InvalidOperationException("Command refused by the counter (NAK)");
      }

      throw new InvalidOperationException("Unexpected answer from the counter: " + Answer);
    } // CheckAnswer
  } // Command
}
