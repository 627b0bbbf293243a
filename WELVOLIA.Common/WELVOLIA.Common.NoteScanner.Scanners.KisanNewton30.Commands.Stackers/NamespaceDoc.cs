// Declares the namespace of the KisanNewton30 Stackers commands, which the scanner's ContextManager imports;
// the code holds no command of this group.
namespace WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Commands.Stackers
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
