// Runs KisanNewton30 commands on one context, opening the log entry that each command closes.
using WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Interfaces;

namespace WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Services
{
  public class MethodInvoker
  {
    private readonly CommPointContext _context;

    public MethodInvoker(CommPointContext Context)
    {
      _context = Context;
    } // MethodInvoker

    public void Invoke(ICommand Command)
    {
      _context.LoggerService.AppendLine("{ Command:'" + Command.GetType().Name + "',");
      Command.Execute();
    } // Invoke
  } // MethodInvoker
}
