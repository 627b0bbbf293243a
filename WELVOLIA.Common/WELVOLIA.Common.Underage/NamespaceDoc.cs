// Declares the namespace WELVOLIA.Common.Underage that Cashier.4 imports; it uses no type of it.
namespace WELVOLIA.Common.Underage
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
