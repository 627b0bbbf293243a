// Declares the namespace Bralavia.CashierTerminal.Application.Helpers that OperationUndo.4 imports; it uses no type of it.
namespace Bralavia.CashierTerminal.Application.Helpers
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
