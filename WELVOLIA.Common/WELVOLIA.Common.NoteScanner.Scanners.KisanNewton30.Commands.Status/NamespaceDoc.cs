// Declares the namespace of the KisanNewton30 Status commands, which the scanner's ContextManager imports;
// the code holds no command of this group.
namespace WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Commands.Status
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
