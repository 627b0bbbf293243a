// Declares the namespace WELVOLIA.Common.PlaySession that Cashier.4 imports; it uses no type of it.
namespace WELVOLIA.Common.PlaySession
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
