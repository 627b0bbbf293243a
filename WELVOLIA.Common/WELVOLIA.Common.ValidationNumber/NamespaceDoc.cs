// Declares the namespace WELVOLIA.Common.ValidationNumber that Cashier.5 imports; it uses no type of it.
namespace WELVOLIA.Common.ValidationNumber
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
