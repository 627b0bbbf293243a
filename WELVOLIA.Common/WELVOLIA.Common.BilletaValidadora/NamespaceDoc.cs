// Declares the namespace WELVOLIA.Common.BilletaValidadora that Cashier.4 imports; it uses no type of it.
namespace WELVOLIA.Common.BilletaValidadora
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
