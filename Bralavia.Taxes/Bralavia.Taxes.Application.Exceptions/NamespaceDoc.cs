// Declares the namespace Bralavia.Taxes.Application.Exceptions that Cashier.4 imports; it uses no type of it.
namespace Bralavia.Taxes.Application.Exceptions
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
