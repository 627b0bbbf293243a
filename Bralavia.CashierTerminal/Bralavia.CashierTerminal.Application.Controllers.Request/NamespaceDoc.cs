// Declares the namespace Bralavia.CashierTerminal.Application.Controllers.Request that Cage_gui.5 imports; it uses no type of it.
namespace Bralavia.CashierTerminal.Application.Controllers.Request
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
