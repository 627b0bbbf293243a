// Declares the namespace Bralavia.CashierTerminal.Application.Interfaces that CardData.4, OperationUndo.4 import; they use no type of it.
namespace Bralavia.CashierTerminal.Application.Interfaces
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
