// Declares the namespace WELVOLIA.Common.TaxesReport that Cashier.5 imports; it uses no type of it.
namespace WELVOLIA.Common.TaxesReport
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
