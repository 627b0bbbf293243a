// Declares the namespace Bralavia.CashierTerminal.Application.Dtos that OperationUndo.4 imports; it uses no type of it.
namespace Bralavia.CashierTerminal.Application.Dtos
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
