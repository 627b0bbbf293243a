// Declares the namespace Bralavia.CashierTerminal.Application.InternalServices that OperationUndo.4 imports; it uses no type of it.
namespace Bralavia.CashierTerminal.Application.InternalServices
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
