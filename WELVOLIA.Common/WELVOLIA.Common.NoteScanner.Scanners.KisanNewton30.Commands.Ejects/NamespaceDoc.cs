// Declares the namespace of the KisanNewton30 Ejects commands, which the scanner's ContextManager imports;
// the code holds no command of this group.
namespace WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Commands.Ejects
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
