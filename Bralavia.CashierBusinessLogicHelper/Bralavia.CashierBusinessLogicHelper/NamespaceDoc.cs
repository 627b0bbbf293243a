// Declares the namespace Bralavia.CashierBusinessLogicHelper that TerminalDraw imports; it uses no type of it.
namespace Bralavia.CashierBusinessLogicHelper
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
