// Declares the namespace Bralavia.CashierTerminal.Application.Services that OperationUndo.4 imports; it uses no type of it.
namespace Bralavia.CashierTerminal.Application.Services
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
