// Declares the namespace Bralavia.CashierTerminal.Application.Types that OperationUndo.4 imports; it uses no type of it.
namespace Bralavia.CashierTerminal.Application.Types
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
