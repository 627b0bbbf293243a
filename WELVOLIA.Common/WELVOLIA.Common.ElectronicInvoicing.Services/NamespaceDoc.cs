// Declares the namespace WELVOLIA.Common.ElectronicInvoicing.Services that Cashier.4 imports; it uses no type of it.
namespace WELVOLIA.Common.ElectronicInvoicing.Services
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
