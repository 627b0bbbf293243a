// Declares the namespace Bralavia.CashierTerminal.Application.Common that Handpays.2 imports; it uses no type of it.
namespace Bralavia.CashierTerminal.Application.Common
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
