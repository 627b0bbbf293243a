// Runs Glory note counter commands on one context; each command logs its own device call.
using WELVOLIA.Common.NoteScanner.Scanners.Glory.Interfaces;

namespace WELVOLIA.Common.NoteScanner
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
      Command.Execute();
    } // Invoke
  } // MethodInvoker
}
