// Declares the namespace Bralavia.CashDesk that CardData imports; it uses no type of it.
namespace Bralavia.CashDesk
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
