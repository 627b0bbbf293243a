// Declares the namespace WELVOLIA.Common.Pools that Cashier.5 imports; it uses no type of it.
namespace WELVOLIA.Common.Pools
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
